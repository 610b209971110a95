/*
 * Backs the wizard page that lists projects and lets the user pick one to import. The list is
 * filled either from the web, with a server address and login, or from a JSON file parsed with the
 * ImportRSLog helpers. Each fill clears the list first and shows a message box on failure. Next is
 * enabled only when a selected project has test holes, and moving forward defers to the
 * OnLoadTestHoles handler.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using Newtonsoft.Json.Linq;

using LORRAVIA.CommonCode;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace DipsProject.ImportRSLog {
    public partial class ImportRSLogProjectSelectionVM : ObservableObject, IWizardPageBase, IWizardNext {
        #region IWizardPageButton

        public string Description => "Select a project to import";

        public string Header => "Projects";
        public bool CanBack => true;
        public bool CanCancel => true;
        public bool CanFinish => !true is true;
        /// <summary>
        /// Example: a selected project with TotalTestholes 0, or no selection (null compared with 0
        /// gives false), disables Next.
        /// </summary>
        public bool CanNext => ProjectList.Any() && SelectedProject?.TotalTestholes > 0;
        public bool ShowBack => true;
        public bool ShowCancel => true;
        public bool ShowFinish => !true is true;
        public bool ShowNext => true;
        #endregion

        #region IWizardGoForward

        public bool CanGoForward => CanNext;

        public object GoToPage { get; set; } = default!;

        #endregion

        public ObservableCollection<RSLogProject> ProjectList { get; private set; } = new();


        private RSLogProject? _selectedProject = default;
        /// <summary>
        /// No equality check, so every assignment, even of the same project, refreshes the label
        /// and both navigation flags.
        /// </summary>
        public RSLogProject? SelectedProject {
            get => _selectedProject;
            set {
                _selectedProject = value;
                OnPropertyChanged( nameof( SelectedProject ) );
                OnPropertyChanged( nameof( NumberOfTestHolesLabel ) );
                OnPropertyChanged( nameof( CanNext ) );
                OnPropertyChanged( nameof( CanGoForward ) );
            }
        }

        private IDialogLauncher _dialogLauncher = WeakReferenceMessenger.Default.Send( new DialogLauncherRequestMessage() ).Response!;

        /// <summary>
        /// With projects listed but none selected, the label shows the prefix followed by nothing,
        /// since null concatenates as empty.
        /// </summary>
        public string NumberOfTestHolesLabel =>
            ProjectList.Any() ? "Number of test holes defined: " + SelectedProject?.TotalTestholes : "No projects listed.";

        public bool _showOnlyProjectsWithTestHoles = true;

        public bool ShowOnlyProjectsWithTestHoles {
            get => _showOnlyProjectsWithTestHoles;
            set {
                if ( _showOnlyProjectsWithTestHoles != value ) {
                    _showOnlyProjectsWithTestHoles = value;
                    OnPropertyChanged( nameof( ShowOnlyProjectsWithTestHoles ) );
                    // Filtering is done by the OnApplyFilter subscriber; this class only signals
                    // the change.
                    OnApplyFilter?.Invoke();
                }
            }
        }

        public event Action? OnApplyFilter;


        public event Func<bool>? OnLoadTestHoles;
        public void OnGoForward ( System.ComponentModel.CancelEventArgs e ) {
            // Same pattern as the import-method page: no handler, or a false result, cancels the
            // move.
            e.Cancel = OnLoadTestHoles?.Invoke() != true;
        }

        public ImportRSLogProjectSelectionVM () {
        }

        public bool UpdateProjectListFromWeb ( string rsLogServer, RSLogLogin? login ) {
            // Cleared before any check, so every failure path leaves the list empty.
            ProjectList.Clear();
            if ( login == null ) {
                _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Null login response" );
                return false;
            }

            IList<RSLogProject> projects;
            try {
                // Blocks until the request completes; the login's token type and access token
                // authorize it.
                projects = RSLogAPIClient.RequestProjectList( rsLogServer, login.TokenType, login.AccessToken ).GetAwaiter().GetResult();
            }
            catch ( Exception ) {
                _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Could not obtain project list." );
                return false;
            }

            if ( projects == null || !projects.Any() ) {
                _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "No projects defined." );
                return false;
            }

            foreach ( var project in projects ) {
                ProjectList.Add( project );
            }

            // Picks the first project, which may have no test holes and so leave Next disabled.
            SelectedProject = ProjectList.FirstOrDefault();

            OnPropertyChanged( nameof( NumberOfTestHolesLabel ) );
            OnPropertyChanged( nameof( CanNext ) );
            OnPropertyChanged( nameof( CanGoForward ) );
            return true;
        }

        /// <summary>
        /// Any exception, whether from reading the file, parsing JSON that is not an array, or
        /// converting a project section, aborts the whole load with one message.
        /// </summary>
        public bool UpdateProjectListFromFile ( string filename ) {
            ProjectList.Clear();

            List<RSLogProject> projects = new();
            try {
                var jsonArray = ImportRSLog.ReadJSONParseTokenArray( filename );

                foreach ( var parentToken in jsonArray ) {
                    // Elements without a project section give null and are skipped rather than
                    // failing the load.
                    var projectToken = ImportRSLog.GetProjectSection( parentToken );

                    var project = ImportRSLog.ParseProjectFromProjectToken( projectToken );
                    if ( project != null ) {
                        projects.Add( project );
                    }
                }
            }
            catch ( Exception ) {
                _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "Unexpected file format encountered. Could not obtain project list." );
                return false;
            }


            if ( !projects.Any() ) {
                _dialogLauncher.ShowErrorMessageBox( "Import RSLog", "No projects defined." );
                return false;
            }
            foreach ( var p in projects ) {
                ProjectList.Add( p );
            }


            // SelectedProject is not assigned by this method.
            OnPropertyChanged( nameof( CanNext ) );
            OnPropertyChanged( nameof( CanGoForward ) );
            OnPropertyChanged( nameof( NumberOfTestHolesLabel ) );
            return true;
        }

    }
}
