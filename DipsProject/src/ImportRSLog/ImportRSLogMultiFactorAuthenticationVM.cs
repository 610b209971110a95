/*
 * Dialog view model that finishes an account login by sending a multi-factor code along with the
 * credentials captured at construction. Submit keeps the dialog open with an error on failure and
 * calls OkayAction on success. ResendCode repeats the plain login request.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using LORRAVIA.CommonCode;

using System;

namespace DipsProject.ImportRSLog {
    public partial class ImportRSLogMultiFactorAuthenticationVM : DialogViewModelBase {
        private IDialogLauncher _dialogLauncher = WeakReferenceMessenger.Default.Send( new DialogLauncherRequestMessage() ).Response!;

        public ImportRSLogMultiFactorAuthenticationVM ( string rsLogServer, string tenant, string company, string username, string password ) {
            this.rsLogServer = rsLogServer;
            this.tenant = tenant;
            this.company = company;
            this.username = username;
            this.password = password;
        }

        private string _mfaCode = string.Empty;

        public override string DefaultTitle => "Multi-Factor Authentication";

        public string MFACode {
            get => _mfaCode;
            set {
                // SetProperty returns true only when the value changed; editing the code then
                // clears both messages and refreshes CanSubmit.
                if ( SetProperty( ref _mfaCode, value ) ) {
                    ErrorMessage = string.Empty;
                    CodeSentMessage = string.Empty;
                    OnPropertyChanged( nameof( CanSubmit ) );
                }

            }
        }

        public bool CanSubmit => !string.IsNullOrEmpty( MFACode );

        public RSLogLogin? LoginResponse { get; private set; } = null;

        private readonly string company;
        private readonly string tenant;
        private readonly string username;
        private readonly string password;
        private readonly string rsLogServer;

        [RelayCommand]
        public void Submit () {
            try {
                // Blocks until the request ends; any exception keeps the dialog open with
                // ErrorMessage set, and LoginResponse keeps its previous value.
                LoginResponse = RSLogAPIClient.RequestLoginTwoFactorAuthentication( rsLogServer, tenant, company, username, password, MFACode ).GetAwaiter().GetResult();
            }
            catch ( Exception ) {
                ErrorMessage = "Incorrect code. Try again or get a new code.";
                return;
            }

            // Only reached when the request returned; the import-method page reads LoginResponse
            // after the dialog closes.
            OkayAction();
        }

        [ObservableProperty]
        private string errorMessage = string.Empty;

        [ObservableProperty]
        private string codeSentMessage = string.Empty;

        [RelayCommand]
        public void ResendCode () {
            try {
                // The response is discarded and only the request itself matters; failures go to a
                // message box rather than to ErrorMessage.
                RSLogAPIClient.RequestLogin( rsLogServer, tenant, company, username, password ).GetAwaiter().GetResult();
                CodeSentMessage = "Code sent.";
            }
            catch ( Exception e ) {
                _dialogLauncher.ShowErrorMessageBox( "Import RSLog", e.Message );
            }

        }
    }
}
