/*
 * Checks a web endpoint for a newer program version and keeps per-user update preferences under
 * registryInfo.RegistryProgramPath in the current user's registry. The public entry points open
 * that key and pass it to check_for_updates(RegistryKey, bool). That method builds a URL from
 * GetWebUpdateQueryString and starts a BackgroundWorker: getUpdateExistsFromWeb fetches the reply
 * on the worker thread, and handleUpdateMessageFromWeb reads it on completion to show the update
 * window, report a result or postpone. Two binary registry values are shared state: a 4-byte
 * automatic-check flag and a 16-byte date before which automatic checks are skipped, and every
 * write of the flag deletes the date.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using System.Text;

namespace LORRAVIA.CommonCode.CheckForUpdates
{
    public class CheckForUpdates
    {
        /// <summary>
        /// Supplied by the constructor: licenseInfo gives the web-update program name and URLs,
        /// registryInfo the key path and version, and dialogLauncher shows every window and
        /// message.
        /// </summary>
        private ILicenseData licenseInfo;
        private IDialogLauncher dialogLauncher;
        private IRegistryInfo registryInfo;

        /// <summary>
        /// Days that an automatic check is postponed after the server replies with the NO marker.
        /// </summary>
        public const int CHECK_FOR_UPDATE_DEFAULT_NUM_DAYS_UNTIL_NEXT = 1;
        /// <summary>
        /// Reply markers are matched as substrings by handleUpdateMessageFromWeb, tested in the
        /// order YES, NO, NOT_FOUND, so a reply containing several is treated by the first one
        /// found.
        /// </summary>
        public const string CHECK_FOR_UPDATE_RESPONSE_YES = "YES_UPDATE";
        public const string CHECK_FOR_UPDATE_RESPONSE_NO = "NO_UPDATE";
        public const string CHECK_FOR_UPDATE_RESPONSE_NOT_FOUND = "NOT_FOUND";
        /// <summary>
        /// Holds the 16-byte postpone date written by setUpdateNotifyDateInRegistry; only its first
        /// 8 bytes are read back.
        /// </summary>
        public const string CHECK_FOR_UPDATE_REGISTRY_NAME_DATE_TIME = "CheckWebDateTime";
        /// <summary>
        /// Holds the automatic-check flag as a 4-byte integer, 1 for on and 0 for off.
        /// </summary>
        public const string CHECK_FOR_UPDATE_REGISTRY_NAME_AUTOMATIC = "CheckWebAutomatic";

        /// <summary>
        /// Returned by ReadRocUpdatePathFromRegistry when no install path can be read from the
        /// local machine registry.
        /// </summary>
        public const string DEFAULT_ROCUPDATE_PATH = @"C:\Program Files (x86)\Rocscience\RocActivate\UpdateDallatix.exe";

        public CheckForUpdates(ILicenseData licenseInfo, IRegistryInfo registryInfo, IDialogLauncher dialogLauncher) {
            this.licenseInfo = licenseInfo;
            this.registryInfo = registryInfo;
            this.dialogLauncher = dialogLauncher;
            // Creates the per-user program key if it is missing, so the later OpenSubKey calls
            // with write access can find it.
            var key = registryInfo.RegistryProgramPath;
            var reg = Registry.CurrentUser?.OpenSubKey(key, true);
            if (reg == null)
            {
                Registry.CurrentUser?.CreateSubKey(key, true);
            }
        }

        /// <summary>
        /// Builds the web update query string from the program name and the version stored in the registry.
        /// </summary>
        /// <returns></returns>
        public string GetWebUpdateQueryString(bool includeMinorVersion, bool zipped)
        {
            // Stays empty when the registry version is null or empty; in that case the program
            // name is not read at all.
            string programName = "";

            // first attempt to retrieve it from the registry.
            string regProgramName = registryInfo.VersionFromRegistry;

            if (!String.IsNullOrEmpty(regProgramName))
            {
                programName = licenseInfo.programNameWebUpdate.Replace(" ", "-");
                // For programNameWebUpdate "My Prog" and version "2.1": includeMinorVersion gives
                // "My-Prog_2.1_" and ignores zipped, while zipped alone gives "My-Progz".
                if (includeMinorVersion)
                {
                    programName = programName + "_" + regProgramName + "_";
                }
                else if (zipped)
                {
                    programName += "z";
                }
            }
            return programName;
        }

        /// <summary>
        /// To be called at the program initialization. 
        /// Checks the local registry to see if updates should be made. 
        /// If so, checks on webpage to determine if new version is available
        /// </summary>
        public void automatic_check_for_updates()
        {
            var key = registryInfo.RegistryProgramPath;
            var reg = Registry.CurrentUser?.OpenSubKey(key, true);

            if (reg != null)
            {
                // A missing flag is first written as on, which also deletes any stored date, so
                // the first run is always due for a check.
                if (!getAutomaticCheckExistsInRegistry(reg))
                {
                    setAutomaticCheckInRegistry(reg, true);
                }
                // Runs only when the flag is on and the postpone date is missing, malformed or not
                // in the future; errors are not shown in this case.
                if(getAutomaticCheckInRegistry(reg) && get_past_no_notify_date_in_registry(reg))
                {
                    check_for_updates(reg, false);
                }
            }
        }

        public void toggle_automatic_check_for_updates()
        {
            var key = registryInfo.RegistryProgramPath;
            var reg = Registry.CurrentUser?.OpenSubKey(key, true);

            if (reg != null)
            {
                // A missing flag is set to on rather than flipped, even though
                // getAutomaticCheckInRegistry would already report on for a missing value.
                if (!getAutomaticCheckExistsInRegistry(reg))
                {
                    setAutomaticCheckInRegistry(reg, true);
                }
                else
                {
                    // This overload reopens the key itself; either way the write deletes the
                    // postpone date.
                    setAutomaticCheckInRegistry(!getAutomaticCheckInRegistry(reg));
                }
                // Turning checks on starts an immediate check, without consulting a postpone date,
                // because the write above has just removed it.
                if (getAutomaticCheckInRegistry(reg))
                {
                    check_for_updates(reg, false);
                }
            }
        }

        /// <summary>
        /// Intended to be called while the program is running.
        /// </summary>
        public void check_for_updates(bool showErrors)
        {
            var key = registryInfo.RegistryProgramPath;
            var reg = Registry.CurrentUser?.OpenSubKey(key, true);

            // Does nothing when the key cannot be opened.
            if (reg != null)
            {
                check_for_updates(reg, showErrors);
            }
        }

        public void check_for_updates(RegistryKey regUserKey, bool showErrors)
        {
            // The query includes the version, e.g. "My-Prog_2.1_".
            string programName = GetWebUpdateQueryString(true, true);
            string updateCheckURL = WebURL.CHECK_FOR_UPDATE_URL + programName;

            // The web call runs on a worker thread, and RunWorkerCompleted calls
            // handleUpdateMessageFromWeb, which opens the dialogs.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(getUpdateExistsFromWeb);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(handleUpdateMessageFromWeb);
            // This one object is passed as Argument to DoWork and returned as Result, so the
            // registry key and showErrors reach the completion handler.
            UpdateFromWebThreadArguments args = new UpdateFromWebThreadArguments();
            args.regUserKey = regUserKey;
            args.showErrors = showErrors;
            args.urlToCheck = updateCheckURL;
            bw.RunWorkerAsync(args);
        }

        /// <summary>
        /// Carries state from the caller through the worker to the completion handler;
        /// responseMessage is filled on the worker thread.
        /// </summary>
        private class UpdateFromWebThreadArguments {
            public RegistryKey regUserKey;
            public bool showErrors;
            public string urlToCheck;
            public string responseMessage;
        }

        /// <summary>
        /// Function that performs a synchronous web call and checks if an update for the current verrsion exists.
        /// This function is run in the background thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void getUpdateExistsFromWeb(object sender, DoWorkEventArgs args)
        {
            // A null argument leaves the URL null, so no request is made and the response stays
            // null.
            string updateCheckURL = ((UpdateFromWebThreadArguments)args.Argument)?.urlToCheck;
            string responseMessage = null;
            try
            {
                if (updateCheckURL != null)
                {
                    WebRequest requestPage = WebRequest.Create(updateCheckURL);
                    using (WebResponse responsePage = requestPage.GetResponse())
                    {
                        using (Stream stream = responsePage.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                // Read the entire response as a string
                                responseMessage = reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure to create, send or read the request leaves the response null, and
                // then the completion handler does nothing.
                responseMessage = null;
            }

            var data = args.Argument as UpdateFromWebThreadArguments;
            if (data != null)
            {
                data.responseMessage = responseMessage;
            }
            // Result is set to the same argument object so the completion handler can read the
            // response and the key.
            args.Result = args.Argument;
        }

        public virtual void LaunchUpdateWindow(RegistryKey regKey = null)
        {
            // The download URL omits the version, e.g. "My-Progz" for programNameWebUpdate "My
            // Prog".
            string programName = GetWebUpdateQueryString(false, true);
            string updateDownloadURL = WebURL.CHECK_FOR_UPDATE_DOWNLOAD_URL + programName;

            string mPlusExpiredUrl = licenseInfo.webUpdatesMPlusExpiredUrl;

            bool isMPlusExpired = GetIsMPlusExpired();
            DateTime mPlusExpiryDate = GetMPlusExpiryDate();
            string webUpdatesUrl = licenseInfo.webUpdatesURL;

            NotifyTime notifyTime = NotifyTime.Day1;
            UpdateOptionsResult updateResult = UpdateOptionsResult.NOTIFY_LATER;

            // Both URIs below come from webUpdatesURL; a value that is not an absolute URI leaves
            // the matching view model property unset.
            var viewModel = new UpdateOptionsWindowViewModel(licenseInfo);

            // Set More Info URI
            if (Uri.TryCreate(webUpdatesUrl, UriKind.Absolute, out Uri moreInfoUri))
            {
                viewModel.MoreInfoURI = moreInfoUri;
            }

            // Set Check Updates URI
            if (Uri.TryCreate(webUpdatesUrl, UriKind.Absolute, out Uri checkUpdatesUri))
            {
                viewModel.CheckUpdatesURI = checkUpdatesUri;
            }

            // Set Defaults
            viewModel.NotifyFutureDays = notifyTime;
            // If the dialog leaves UpdateResult unchanged, the NOTIFY_LATER branch runs with the
            // Day1 default.
            viewModel.UpdateResult = updateResult;

            // Show Dialog
            dialogLauncher.ShowDialog(viewModel, true, false);

            // regKey defaults to null; in that case NOTIFY_LATER and DONT_SHOW_AGAIN write
            // nothing, because both setters ignore a null key.
            switch (viewModel.UpdateResult)
            {
                case UpdateOptionsResult.DOWNLOAD:
                    ProcessHelper.StartProcess(updateDownloadURL);
                    break;
                case UpdateOptionsResult.NOTIFY_LATER:
                    // Only the whole-day part of the TimeSpan is used, so any partial day is
                    // dropped.
                    long time = Convert.ToInt64(viewModel.NotifyFutureDays.Time.Days);
                    setUpdateNotifyDateInRegistry(regKey, time);
                    break;
                case UpdateOptionsResult.DONT_SHOW_AGAIN:
                    // Turning automatic checks off also deletes the postpone date.
                    setAutomaticCheckInRegistry(regKey, false);
                    break;
            }
        }

        private void handleUpdateMessageFromWeb(object sender, RunWorkerCompletedEventArgs args)
        {
            // An exception thrown in DoWork, or a cancellation, skips all handling.
            if (args != null && args.Error == null && !args.Cancelled)
            {
                var data = args.Result as UpdateFromWebThreadArguments;
                if (data != null && data.responseMessage != null)
                {
                    if (-1 != data.responseMessage.IndexOf(CHECK_FOR_UPDATE_RESPONSE_YES))
                    {
                        LaunchUpdateWindow(data.regUserKey);
                    }
                    else if (-1 != data.responseMessage.IndexOf(CHECK_FOR_UPDATE_RESPONSE_NO))
                    {
                        // A manual check reports the result, while an automatic one quietly
                        // postpones the next check by one day.
                        if (data.showErrors)
                        {
                            dialogLauncher.ShowErrorMessageBox("Error", "This is the latest version available");
                        }
                        else
                        {
                            setUpdateNotifyDateInRegistry(data.regUserKey, CHECK_FOR_UPDATE_DEFAULT_NUM_DAYS_UNTIL_NEXT);
                        }
                    }
                    else if (-1 != data.responseMessage.IndexOf(CHECK_FOR_UPDATE_RESPONSE_NOT_FOUND))
                    {
                        // NOT_FOUND is reported only for manual checks, and nothing is postponed.
                        if (data.showErrors)
                        {
                            dialogLauncher.ShowErrorMessageBox("Error", "Unable to determine update status\nPlease visit the Dallatix Website to determine\nif updates are available");
                        }
                    }
                    else
                    {
                        // Any other non-null reply counts as an error, shown only for manual
                        // checks.
                        if (data.showErrors)
                        {
                            dialogLauncher.ShowErrorMessageBox("Error", "Error\nPlease contact technical support");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the key cannot be opened.
        /// </summary>
        public void setAutomaticCheckInRegistry(bool new_state)
        {
            var key = registryInfo.RegistryProgramPath;
            var reg = Registry.CurrentUser?.OpenSubKey(key, true);

            if (reg != null)
            {
                setAutomaticCheckInRegistry(reg, new_state);
            }
        }
        public void setAutomaticCheckInRegistry(RegistryKey regUserKey, bool new_state)
        {
            if (regUserKey != null)
            {
                int num = 0;
                if (new_state)
                {
                    num = 1;
                }
                // BitConverter gives 4 bytes in machine byte order, the layout
                // getAutomaticCheckInRegistry reads back.
                byte[] buffer = BitConverter.GetBytes(num);
                regUserKey.SetValue(CHECK_FOR_UPDATE_REGISTRY_NAME_AUTOMATIC, buffer, RegistryValueKind.Binary);
                // Deleting the date value, without throwing if it is absent, clears any
                // postponement whenever the flag is written.
                regUserKey.DeleteValue(CHECK_FOR_UPDATE_REGISTRY_NAME_DATE_TIME, false);
            }
        }

        public bool getAutomaticCheckInRegistry()
        {
            // Returns false when the key cannot be opened, although the key overload defaults to
            // true.
            bool state = false;

            var key = registryInfo.RegistryProgramPath;
            var regUserKey = Registry.CurrentUser?.OpenSubKey(key, true);

            if (regUserKey != null)
            {
                state = getAutomaticCheckInRegistry(regUserKey);
            }
            return state;
        }
        public bool getAutomaticCheckInRegistry(RegistryKey regUserKey)
        {
            // Defaults to true for a null key, a missing value or a value that isn't 4 bytes long;
            // of the stored integers, only 1 means on.
            bool state = true;
            if (regUserKey != null)
            {
                byte[] buffer = (byte[])regUserKey.GetValue(CHECK_FOR_UPDATE_REGISTRY_NAME_AUTOMATIC, null);
                if (buffer != null)
                {
                    if (buffer.Length == 4)
                    {
                        int num = BitConverter.ToInt32(buffer, 0);
                        state = (num == 1);
                    }
                }
            }
            return state;
        }

        public bool getAutomaticCheckExistsInRegistry(RegistryKey regUserKey)
        {
            bool state = false;
            if (regUserKey != null)
            {
                // Tests presence only, so a value of any type or length counts.
                state = regUserKey.GetValue(CHECK_FOR_UPDATE_REGISTRY_NAME_AUTOMATIC) != null;
            }
            return state;
        }

        public bool get_past_no_notify_date_in_registry(RegistryKey regUserKey)
        {
            // The default of true means a check is due when the key is null, the value is missing
            // or its length isn't 16.
            bool past_date = true;

            if (regUserKey != null)
            {
                DateTime x = DateTime.Now;

                byte[] buffer = (byte[])regUserKey?.GetValue(CHECK_FOR_UPDATE_REGISTRY_NAME_DATE_TIME, null);

                if (buffer != null)
                {
                    if (buffer.Length == 16)
                    {
                        byte[] buffer2 = new byte[8];
                        for (int i = 0; i < buffer2.Length; i++)
                        {
                            buffer2[i] = buffer[i];
                        }
                        // The first 8 bytes hold DateTime.ToBinary data, which keeps the
                        // DateTimeKind, so the date is restored as local time for comparison with
                        // DateTime.Now.
                        DateTime y = DateTime.FromBinary(BitConverter.ToInt64(buffer2, 0));
                        // A date equal to now counts as past.
                        past_date = y <= x;
                    }
                }
            }
            return past_date;
        }

        /// <summary>
        /// Stores in the local registry the date after which update notifications are shown again.
        /// </summary>
        /// <param name="num_days"></param>
        public void setUpdateNotifyDateInRegistry(RegistryKey regUserKey, long num_days)
        {
            if (regUserKey == null)
            {
                return;
            }

            // For example, num_days 1 at 10:00 stores 10:00 the next day.
            DateTime now = DateTime.Now;

            // create a date from present date and num_days (variable)
            now = now.AddDays((double)num_days);

            byte[] buffer = BitConverter.GetBytes(now.ToBinary());
            // Padded to 16 bytes with zeros, because get_past_no_notify_date_in_registry accepts
            // only that length.
            byte[] dateValue = new byte[16];

            // copy the first 8 bytes
            for (int i = 0; i < buffer.Length; i++)
            {
                dateValue[i] = buffer[i];
            }

            // fill the rest with redundant bytes
            for (int copy_ptr = buffer.Length; copy_ptr < dateValue.Length; copy_ptr++)
            {
                dateValue[copy_ptr] = 0;
            }

            try
            {
                regUserKey.SetValue(CHECK_FOR_UPDATE_REGISTRY_NAME_DATE_TIME, dateValue, RegistryValueKind.Binary);
            }
            catch (Exception)
            {
                // Just try again next time we'll open the dialog.
            }
        }

        /// <summary>
        /// Gets the MPlus expiry date
        /// </summary>
        /// <returns></returns>
        public DateTime GetMPlusExpiryDate()
        {
            return licenseInfo.mPlusExpiryDate;
        }

        /// <summary>
        /// Gets whether MPlus has expired
        /// </summary>
        /// <returns></returns>
        public bool GetIsMPlusExpired()
        {
            return licenseInfo.isMplusExpired;
        }

        /// <summary>
        /// Gets whether the license is a Trial License
        /// </summary>
        /// <returns></returns>
        public bool GetIsTrialLicense()
        {
            return licenseInfo.isTrialLicense;
        }

        /// <summary>
        /// Determines whether MPlus is expiring soon (less than 30 days)
        /// </summary>
        /// <returns></returns>
        public bool IsMPlusExpiringSoon()
        {
            //        This is using the Expiry date from the license
            TimeSpan timeSpanDiff = this.GetMPlusExpiryDate().Subtract(DateTime.Now);
            // TimeSpan.Days truncates toward zero, so 29.9 days gives 29 and counts as soon; an
            // expiry already passed gives zero or a negative number and also returns true.
            return (timeSpanDiff.Days < 30);
        }

        public string ReadRocUpdatePathFromRegistry()
        {
            // read the new roc update path
            string new_roc_update_path = null;
            // The root is joined directly to "RocActivate" with no separator, so it must end with
            // a backslash to name the subkey.
            string rocsciRegistryRoot = registryInfo.DallatixRegistryRoot;
            var rocActivateRegKey = Registry.LocalMachine.OpenSubKey(rocsciRegistryRoot + "RocActivate");
            if (rocActivateRegKey != null)
            {
                string installPath;
                try
                {
                    installPath = rocActivateRegKey?.GetValue("Install")?.ToString();
                }
                catch (Exception)
                {
                    installPath = null;
                }
                if (installPath != null)
                {
                    // A read error, a missing key or a missing Install value falls through to
                    // DEFAULT_ROCUPDATE_PATH.
                    new_roc_update_path = installPath + @"\UpdateDallatix.exe";
                }
            }
            if (new_roc_update_path == null)
            {
                new_roc_update_path = DEFAULT_ROCUPDATE_PATH;
            }
            return new_roc_update_path;
        }
    }
}
