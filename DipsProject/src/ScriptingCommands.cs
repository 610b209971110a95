using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using Microsoft.Win32;

namespace DipsProject
{
    /// <summary>
    /// Holds all scripting-related commands.
    /// </summary>
    public sealed partial class ScriptingCommands : CommandList
    {
        #region Dependencies

        private IDialogLauncher dialogLauncher;
        private ScriptingStatusVM? scriptingStatusVM;

        #endregion

        /// <summary>
        /// Creates an instance of ScriptingCommands, with the specified dependencies.
        /// </summary>
        /// <param name="avr">Active operation view retriever.</param>
        public ScriptingCommands(IActiveOpViewRetriever avr, IDialogLauncher dialogLauncher, ScriptingStatusVM? scriptingStatusVM) : base(avr)
        {
            this.dialogLauncher = dialogLauncher;
            this.scriptingStatusVM = scriptingStatusVM;
        }

        /// <summary>
        /// Create commands for the command lookup.
        /// </summary>
        /// <param name="lookup">The commmand lookup.</param>
        public override void CreateCommands(Dictionary<string, IUICommandModel> lookup)
        {
            CommandManager.AddCommandToLookup("ManageScriptingServerCommand",
                new UICommandModel(
                    "Manage Scripting Server",
                    "Manage Scripting Server",
                    "Manage Scripting Server",
                    "Manage Scripting Server",
                    DipsIconLibraryMap.ManageScriptingServer.Name,
                    ManageScriptingServerCommand),
                lookup);

            CommandManager.AddCommandToLookup("ManagePythonEnvironmentCommand",
                new UICommandModel(
                    "Manage Python Environment",
                    "Manage Python Environment",
                    "Manage Python Environment",
                    "Manage Python Environment",
                    DipsIconLibraryMap.ManagePythonEnvironment.Name,
                    ManagePythonEnvironmentCommand),
                lookup);

            CommandManager.AddCommandToLookup("LaunchRocScriptEditorCommand",
                new UICommandModel(
                    "Launch RocScript Editor",
                    "Launch RocScript Editor",
                    "Launch RocScript Editor",
                    "Launch RocScript Editor",
                    DipsIconLibraryMap.LaunchSyrotroEditor.Name,
                    LaunchRocScriptEditorCommand),
                lookup);

            CommandManager.AddCommandToLookup("ScriptingReferenceManualCommand",
				new UICommandModel(
					"Scripting Reference Manual",
					"Scripting Reference Manual",
					"Scripting Reference Manual",
					"Scripting Reference Manual",
					DipsIconLibraryMap.ScriptingReferenceManual.Name,
					ScriptingReferenceManualCommand),
				lookup);
		}

		#region Manage Scripting Server

		/// <summary>
		/// Min scripting version for this version of Dips.
		/// </summary>
		private readonly MajorMinorVersion minVer = new MajorMinorVersion(1, 0);

		/// <summary>
		/// Max RocScript version for this version of Dips (higher not supported).
		/// </summary>
		private readonly MajorMinorVersion maxVer = new MajorMinorVersion(6, 0);

		/// <summary>
		/// Opens the Manage Scripting Server dialog to configure the scripting server.
		/// </summary>
		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void ManageScriptingServer()
		{
			// The status VM may be null; it is passed on as is to the dialog.
			var dialogVM = new ManageScriptingServerDialogVM(scriptingStatusVM);
			// All four commands are enabled only while IsIdleState is true.
			dialogLauncher.ShowDialog(dialogVM, true, false);
		}

		/// <summary>
		/// Starts the WinPython command prompt from RocScript's install location.
		/// </summary>
		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void ManagePythonEnvironment()
		{
			string rocScriptInstallLocation = GetRocScriptInstallLocationThisVersion();
			if (String.IsNullOrEmpty(rocScriptInstallLocation))
			{
				// The prompt always names the minimum version, even though any major below maxVer
				// would satisfy the lookup.
				PromptForUpdateHistory(minVer);
				return;
			}

            // The install path is joined with a backslash, so a registry value that already ends
            // in one gives a doubled separator.
            ProcessHelper.StartProcess($"{rocScriptInstallLocation}\\WinPython\\WinPython Command Prompt.exe");
        }

		/// <summary>
		/// Starts RocScript using the executable.
		/// </summary>
		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void LaunchRocScriptEditor()
		{
			string rocScriptInstallLocation = GetRocScriptInstallLocationThisVersion();
			if (String.IsNullOrEmpty(rocScriptInstallLocation))
			{
				PromptForUpdateHistory(minVer);
				return;
			}

            ProcessHelper.StartProcess($"{rocScriptInstallLocation}\\IDE\\RocScript.exe");
        }

		/// <summary>
		/// Opens scripting reference manual page in web browser.
		/// </summary>
		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void ScriptingReferenceManual()
		{
			// Failure to open the browser is ignored so the command never surfaces an exception to
			// the UI.
			try
			{
				ProcessHelper.StartProcess("https://scripting-docs.example/dips-scripting/");
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns an empty string, never null, when no supported version is registered; callers
		/// test with IsNullOrEmpty.
		/// </summary>
		private string GetRocScriptInstallLocationThisVersion()
		{
			return GetRocScriptInstallLocationAnyVersion(minVer, maxVer);
		}

		private string GetRocScriptInstallLocationAnyVersion(MajorMinorVersion minVersion, MajorMinorVersion maxVersion)
		{
			// Only the 64-bit or native view of HKLM is read here. A missing global key means no
			// supported install and yields an empty string.
			RegistryKey? rocScriptGlobalKey = Registry.LocalMachine.OpenSubKey(@"Software\Dallatix\RocScript Global\");
			if (rocScriptGlobalKey != null)
			{
				MajorMinorVersion version = minVersion;
				// Probes majors minVersion up to but excluding maxVersion, keeping the minor: with
				// 1.0 and 6.0 it tries "1.0", "2.0", "3.0", "4.0", "5.0"; a "6.0" install is never
				// found. The first match wins, so the lowest installed major in range is used.
				while (version < maxVersion)
				{
					// open reg key using version string as subkey key
					var rocScriptKeyThisVersion = rocScriptGlobalKey.OpenSubKey(version.ToString());

					if (rocScriptKeyThisVersion != null)
					{
						// find install location
						var installLocationValue = rocScriptKeyThisVersion.GetValue("Install");
						// The first version subkey found ends the search even when its "Install"
						// value is missing or empty, so a later major is not tried; the caller
						// then treats the empty string as not installed.
						return installLocationValue?.ToString() ?? String.Empty;
					}

					// try the next version up
					version = version.IncrementMajor();
				}
			}

			return "";
		}

		private void PromptForUpdateHistory(MajorMinorVersion requiredVersion)
		{
            string msg = $"An installation of RocScript {requiredVersion.ToString()} (required) was not found." +
                        $"\n\nPlease download version {requiredVersion.ToString()} from the RocScript Update History page." +
                        $"\n\nWould you like to visit the Update History page?";

			// The checkbox state returned by the message box is not used.
			bool state;
			bool doLaunch = dialogLauncher.ShowYesNoMessageBox($"RocScript Not Found", msg, out state, false);
			if (doLaunch)
			{
				// brings user to update history page to install the correct version
				ProcessHelper.StartProcess(@"https://downloads.example/support/program-downloads");
			}
        }

		/// <summary>
		/// Data type that holds major and minor version numbers together.
		/// </summary>
		private readonly struct MajorMinorVersion
		{
			public readonly uint Major;
			public readonly uint Minor;

			public MajorMinorVersion(uint Major, uint Minor)
			{
				this.Major = Major;
				this.Minor = Minor;
			}

			/// <summary>
			/// Converts into string with format something like this: "3.0"
			/// </summary>
			public override string ToString()
			{
				return $"{Major}.{Minor}";
			}

			/// <summary>
			/// Ordering compares Major first and looks at Minor only on a tie, so 2.9 &lt; 3.0
			/// holds.
			/// </summary>
			public static bool operator <(MajorMinorVersion a, MajorMinorVersion b)
			{
				if (a.Major == b.Major)
				{
					return a.Minor < b.Minor;
				}
				return a.Major < b.Major;
			}

			public static bool operator >(MajorMinorVersion a, MajorMinorVersion b)
			{
				if (a.Major == b.Major)
				{
					return a.Minor > b.Minor;
				}
				return a.Major > b.Major;
			}

			public static bool operator <=(MajorMinorVersion a, MajorMinorVersion b)
			{
				if (a.Major == b.Major)
				{
					return a.Minor <= b.Minor;
				}
				return a.Major <= b.Major;
			}

			public static bool operator >=(MajorMinorVersion a, MajorMinorVersion b)
			{
				if (a.Major == b.Major)
				{
					return a.Minor >= b.Minor;
				}
				return a.Major >= b.Major;
			}

			/// <summary>
			/// Creates a new instance of MajorMinorVersion with the major version incremented by 1.
			/// </summary>
			public MajorMinorVersion IncrementMajor()
			{
				// Minor is carried over unchanged, so 1.5 becomes 2.5. Major is uint and wraps to
				// 0 at uint.MaxValue, which the bounded loop above never reaches.
				return new MajorMinorVersion(this.Major + 1, this.Minor);
			}
		}
		#endregion
	}
}
