/*
 * Backs the first wizard page, where the user chooses between importing through an RSLog account
 * on a server and importing a local JSON project file. The property setters keep the two choices
 * mutually exclusive and raise CanNext notifications on each edit. When the wizard moves forward,
 * OnGoForward checks the chosen path. For an account, it checks the fields, tests connectivity,
 * resolves the company, logs in (through a multi-factor dialog when asked), stores the resulting
 * Login and saves preferences; for a file, it checks the extension. It then defers to the
 * OnLoadProjects handler, whose result decides whether the page advances, and the constructor
 * restores the saved server, company and username.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using Newtonsoft.Json.Linq;

using LORRAVIA.CommonCode;

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;


namespace DipsProject.ImportRSLog {
    public partial class ImportRSLogImportMethodVM : ObservableObject, IWizardPageBase, IWizardNext {
        /// <summary>
        /// Created in the constructor from the system information returned over the messenger; read
        /// there to prefill fields and written at the end of a successful account login.
        /// </summary>
        private readonly RSLogPreferences _preferences;
        #region IWizardPageButton

        public string Description => "Select the import method";

        public string Header => "Import Method";
        public bool CanBack => false;
        public bool CanCancel => true is true;
        public bool CanFinish => !true is true;
        public bool CanNext => true is true;
        public bool ShowBack => !true is true;
        public bool ShowCancel => true is true;
        public bool ShowFinish => !true is true;
        public bool ShowNext => true is true;

        #endregion

        #region IWizardGoForward

        /// <summary>
        /// Mirrors CanNext, so forward navigation is not blocked by this page's state; validation
        /// happens in OnGoForward instead.
        /// </summary>
        public bool CanGoForward => CanNext;

        public object GoToPage { get; set; } = default!;

        #endregion

        private bool _useCustomServer = false;
        public bool UseCustomServer {
            get => _useCustomServer;
            set {
                if ( _useCustomServer != value ) {
                    _useCustomServer = value;
                    // Turning the custom server off restores the default address; OnGoForward
                    // passes CustomServer as the server address in both modes.
                    if ( !value )
                        CustomServer = RSLogAPIClient.DefaultRSLogServer;
                    OnPropertyChanged( nameof( UseCustomServer ) );
                    OnPropertyChanged( nameof( CanNext ) );
                }
            }
        }

        private string _customServer = RSLogAPIClient.DefaultRSLogServer;
        public string CustomServer {
            get => _customServer;
            set {
                if ( _customServer != value ) {
                    _customServer = value;
                    OnPropertyChanged( nameof( CustomServer ) );
                    OnPropertyChanged( nameof( CanNext ) );
                }
            }
        }

        private bool _importFromRSLogAccount = true;
        public bool ImportFromRSLogAccount {
            get => _importFromRSLogAccount;
            set {
                if ( _importFromRSLogAccount != value ) {
                    _importFromRSLogAccount = value;
                    // Selecting one import source clears the other; the mutual calls stop because
                    // each setter only acts when the value changes.
                    if ( value )
                        ImportFromRSLogProjectFile = false;
                    OnPropertyChanged( nameof( ImportFromRSLogAccount ) );
                    OnPropertyChanged( nameof( CanNext ) );
                }
            }
        }

        private bool _importFromRSLogProjectFile = false;
        public bool ImportFromRSLogProjectFile {
            get => _importFromRSLogProjectFile;
            set {
                if ( _importFromRSLogProjectFile != value ) {
                    _importFromRSLogProjectFile = value;
                    // Mirror of the rule in ImportFromRSLogAccount; clearing either flag on its
                    // own leaves both false.
                    if ( value )
                        ImportFromRSLogAccount = false;

                    OnPropertyChanged( nameof( ImportFromRSLogProjectFile ) );
                    OnPropertyChanged( nameof( CanNext ) );
                }
            }
        }

        private string _company = string.Empty;
        public string Company {
            get => _company;
            set {
                if ( _company != value ) {
                    _company = value;
                    OnPropertyChanged( nameof( Company ) );
                    OnPropertyChanged( nameof( CanNext ) );
                }
            }
        }

        private string _username = string.Empty;
        public string Username {
            get => _username;
            set {
                if ( _username != value ) {
                    _username = value;
                    OnPropertyChanged( nameof( Username ) );
                    OnPropertyChanged( nameof( CanNext ) );
                }
            }
        }

        private string _password = string.Empty;
        public string Password {
            get => _password;
            set {
                if ( _password != value ) {
                    _password = value;
                    OnPropertyChanged( nameof( Password ) );
                    OnPropertyChanged( nameof( CanNext ) );
                }
            }

        }

        /// <summary>
        /// Requested once per instance from the default WeakReferenceMessenger; the response is
        /// used as non-null, so a recipient must answer the request before this page is built.
        /// </summary>
        private IDialogLauncher _dialogLauncher = WeakReferenceMessenger.Default.Send( new DialogLauncherRequestMessage() ).Response!;

        [RelayCommand]
        public void OpenFile () {
            string filter = "JSON files (*.JSON)|*.JSON|All Files (*.*)|*.*";
            // Multi-select is off (false), so one name is expected; Filename is only updated when
            // the dialog reports success.
            if ( _dialogLauncher.ShowOpenFileDialog( out var filenames, filter, false ) ) {
                Filename = filenames.First();
            }
        }



        private string _filename = string.Empty;
        public string Filename {
            get => _filename;
            set {
                if ( _filename != value ) {
                    _filename = value;
                    OnPropertyChanged( nameof( Filename ) );
                    OnPropertyChanged( nameof( CanNext ) );
                }
            }
        }

        /// <summary>
        /// Raised only after validation passes; the handler's true or false return decides whether
        /// the page advances.
        /// </summary>
        public event Func<bool> OnLoadProjects;

        /// <summary>
        /// Each failed check shows an error, sets e.Cancel and returns, so the checks run in order
        /// and stop at the first failure: custom server, company, username, password, connectivity,
        /// company lookup, login, then saving preferences.
        /// </summary>
        public void OnGoForward ( CancelEventArgs e ) {
            if ( ImportFromRSLogAccount ) {
                if ( UseCustomServer && string.IsNullOrEmpty( CustomServer ) ) {
                    _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Please enter a custom server." );
                    e.Cancel = true;
                    return;
                }
                else if ( string.IsNullOrEmpty( Company ) ) {
                    _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Please enter a company." );
                    e.Cancel = true;
                    return;
                }
                else if ( string.IsNullOrEmpty( Username ) ) {
                    _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Please enter a username." );
                    e.Cancel = true;
                    return;
                }
                else if ( string.IsNullOrEmpty( Password ) ) {
                    _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Please enter a password." );
                    e.Cancel = true;
                    return;
                }


                // Has server, username and password values
                try {
                    // TestConnectivity gets its own HttpClient; GetAwaiter().GetResult() blocks
                    // the calling thread until the request ends and rethrows its exception
                    // directly, which the catch below turns into a message.
                    var client = new HttpClient();
                    if ( !RSLogAPIClient.TestConnectivity( CustomServer, client ).GetAwaiter().GetResult() ) {
                        _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Cannot connect to server. Check server address and internet connection." );
                        e.Cancel = true;
                        return;
                    }
                }
                catch ( Exception ) {
                    _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Cannot connect to server." );
                    e.Cancel = true;
                    return;
                }

                RSLogCompany company;
                try {
                    // Both a thrown exception and a null result mean the company name was not
                    // resolved; the company's TenantId is needed for the login request.
                    company = RSLogAPIClient.RequestCompany( CustomServer, Company ).GetAwaiter().GetResult();
                }
                catch ( Exception ) {
                    _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Invalid company name." );
                    e.Cancel = true;
                    return;
                }

                if ( company == null ) {
                    _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Invalid company name." );
                    e.Cancel = true;
                    return;
                }

                // Use the tenant to now login
                (RSLogLogin? login, bool isTwoFactorAuthenticationNeeded) response;
                try {
                    response = RSLogAPIClient.RequestLogin( CustomServer, company.TenantId, Company, Username, Password ).GetAwaiter().GetResult();
                    // When two-factor authentication is required, the first response's login is
                    // not used; the modal dialog repeats the login with a code, and Login is taken
                    // from its LoginResponse only if the dialog reports success.
                    if ( response.isTwoFactorAuthenticationNeeded ) {
                        // Show Multi-factor Authentication dialog.
                        // Sets Login when successful.
                        var mfaVM = new ImportRSLogMultiFactorAuthenticationVM( CustomServer, company.TenantId, Company, Username, Password );
                        _dialogLauncher.ShowDialog( mfaVM, waitForClose: true );
                        if ( mfaVM.DialogResult ) {
                            Login = mfaVM.LoginResponse;
                        }
                        else {
                            e.Cancel = true;
                            return;
                        }

                    }
                    else if ( response.login == null ) {
                        _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Invalid username and/or password." );
                        e.Cancel = true;
                        return;
                    }
                    else {
                        Login = response.login;
                    }
                }
                catch ( Exception ) {
                    _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Invalid username and/or password." );
                    e.Cancel = true;
                    return;
                }

                // Write to RSLog preferences
                _preferences.SaveServerCompanyAndUserName = SaveServerCompanyAndUserName;
                _preferences.UseCustomServer = UseCustomServer;
                // With saving turned off, the text fields are stored as empty strings while both
                // flags are still written; the password is not among the saved values.
                _preferences.CustomServer = SaveServerCompanyAndUserName ? CustomServer : string.Empty;
                _preferences.Company = SaveServerCompanyAndUserName ? Company : string.Empty;
                _preferences.Username = SaveServerCompanyAndUserName ? Username : string.Empty;
                _preferences.SavePreferences();
            }
            else if ( ImportFromRSLogProjectFile ) {
                // The extension check ignores case, so data.JSON passes; the file's content is not
                // read here.
                if ( string.IsNullOrEmpty( Filename ) || !Path.GetExtension( Filename ).Equals( ".json", StringComparison.OrdinalIgnoreCase ) ) {
                    // show error message
                    _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Incorrect file extension. Please select a JSON (.json) file." );
                    e.Cancel = true;
                    return;
                }
            }


            // Reached after either branch passes, or when neither source is selected; a missing
            // handler gives null, which is not true, so the page stays.
            e.Cancel = OnLoadProjects?.Invoke() != true;

        }

        /// <summary>
        /// Assigned only in OnGoForward on the account path; stays null for file imports.
        /// </summary>
        public RSLogLogin? Login { get; private set; }

        /// <summary>
        /// Fields are prefilled only when preferences exist and saving was enabled; otherwise they
        /// keep their defaults (default server, empty text).
        /// </summary>
        public ImportRSLogImportMethodVM () {
            var sysInfo = WeakReferenceMessenger.Default.Send( new SystemInformationRequestMessage() ).Response!;
            _preferences = new RSLogPreferences( sysInfo );
            if ( _preferences.PreferencesExist() ) {
                _preferences.LoadPreferences();
                SaveServerCompanyAndUserName = _preferences.SaveServerCompanyAndUserName;
                if ( SaveServerCompanyAndUserName ) {
                    Company = _preferences.Company;
                    Username = _preferences.Username;
                    UseCustomServer = _preferences.UseCustomServer;
                    CustomServer = _preferences.CustomServer;
                }
            }
        }

        /// <summary>
        /// The toolkit source generator turns this field into the SaveServerCompanyAndUserName
        /// property with change notification; OnGoForward reads it to decide what to persist.
        /// </summary>
        [ObservableProperty]
        private bool saveServerCompanyAndUserName = false;
    }
}
