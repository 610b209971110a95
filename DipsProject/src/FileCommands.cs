/*
 * Builds the file menu's commands and carries them out, mostly by showing a dialog through the
 * injected dialog launcher and then sending a message on the weak-reference messenger for other
 * code to act on. CreateCommands registers every command under a string key, including ten
 * numbered recent-file and ten recent-folder entries that read from a recent-files manager
 * supplied later through SetRecentFilesManager. Most handlers are generated by the toolkit's
 * RelayCommand attribute and are enabled only while IsIdleState allows it. Example and tutorial
 * folders come from a machine-wide registry value, with fallbacks to the application's base
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DipsProject.ViewModels;
using LORRAVIA.IconLibrary;
using LORRAVIA.CommonCode;
using System.IO;
using DipsProject.DataSharing;
using Microsoft.Win32;
using DipsProject.Recent;
using DipsAPI;

namespace DipsProject
{
    public sealed partial class FileCommands : CommandList
    {
        public static string PRODUCT_NAME = "Dips";

        public static string MAJOR_VERSION = "9.0";

        /// <summary>
        /// Besides naming the registry key to read, the last segment of this path is reused to
        /// build the examples subfolder name.
        /// </summary>
        private const string DipsRegistryProgramPath = @"Software\Rocscience\Dips 9.0";
        private const string ExamplesRegistryValueName = "Examples";
        /// <summary>
        /// Takes the last backslash-separated segment of the registry path and appends a space and
        /// the value name; for a path A\B\C this gives "C Examples". Both folder lookups look for
        /// this subfolder under the registry base path.
        /// </summary>
        private static readonly string ExamplesSubfolderName = $"{DipsRegistryProgramPath.Split('\\')[^1]} {ExamplesRegistryValueName}";
        private const string TutorialsSubfolderName = "Tutorials";

        /// <summary>
        /// Every file dialog and error box in this class goes through this launcher.
        /// </summary>
        private readonly IDialogLauncher dialogLauncher;
        /// <summary>
        /// Stays null until SetRecentFilesManager is called, and the recent entries silently do
        /// nothing until then.
        /// </summary>
        private DipsRecentFilesManager? recentFilesManager;

        /// <summary>
        /// The handlers passed in are the command properties the RelayCommand attribute generates
        /// from the private methods below, such as NewFileCommand from NewFile. Each key is used
        /// both as the lookup key and as the model's own identifier.
        /// </summary>
        public override void CreateCommands(Dictionary<string, IUICommandModel> lookup)
        {
            CommandManager.AddCommandToLookup("NewFileCommand", new UICommandModel("NewFileCommand", "New Project", "Create a new project", "Create a new project", IconLibraryMap.FileNew.Name, this.NewFileCommand)
            {
                InputGestureText = "Ctrl + N",
            }, lookup);

            CommandManager.AddCommandToLookup("SaveFileCommand", new UICommandModel("SaveFileCommand", "Save", "Save", "Save project", IconLibraryMap.FileSave.Name, this.SaveFileCommand)
            {
                InputGestureText = "Ctrl + S"
            }, lookup);

            CommandManager.AddCommandToLookup("SaveFileAsCommand", new UICommandModel("SaveFileAsCommand", "Save As", "Save As", "Save project under a new name", IconLibraryMap.FileSaveAs.Name, this.SaveFileAsCommand)
            {
                InputGestureText = "Ctrl + Shift + S"
            }, lookup);

            CommandManager.AddCommandToLookup("OpenFileCommand", new UICommandModel("OpenFileCommand", "Open Project", "Open a project", "Open a project", IconLibraryMap.FileOpen.Name, this.OpenFileCommand)
            {
                InputGestureText = "Ctrl + O"
            }, lookup);

            CommandManager.AddCommandToLookup("ExitCommand", new UICommandModel("ExitCommand", "Exit", "Exit Dips", "Exit Dips", IconLibraryMap.EditCancel.Name, this.ExitCommand) { InputGestureText = "Alt + F4" }, lookup);            

            CommandManager.AddCommandToLookup("KeyboardShortcutsCommand", new UICommandModel("KeyboardShortcutsCommand", "Keyboard Shortcuts",
				"Keyboard Shortcuts", "Edit keyboard shortcuts", IconLibraryMap.ToolGear.Name, this.KeyboardShortcutsCommand), lookup);

			CommandManager.AddCommandToLookup("PreferencesCommand", new UICommandModel("PreferencesCommand", "Preferences", 
				"Preferences", "Change application preferences", IconLibraryMap.FileProjectSettings.Name, this.PreferencesCommand), lookup);
			
			CommandManager.AddCommandToLookup("OpenShapeMetriXCommand", new UICommandModel("OpenShapeMetriXCommand", "Open ShapeMetriX File",
				"Open a ShapeMetriX file in Dips", "Open a ShapeMetriX file in Dips", IconLibraryMap.ShapeMetriXLogo.Name, this.OpenShapeMetriXCommand), lookup);

			CommandManager.AddCommandToLookup("ExportImageCommand", new UICommandModel("ExportImageCommand", "Export Image",
				"Export current view as image", "Export current view as image", IconLibraryMap.FileExport.Name, this.ExportImageCommand), lookup);
				
			CommandManager.AddCommandToLookup("OpenExamplesFolderCommand", new UICommandModel("OpenExamplesFolderCommand", "Open Examples Folder",
				"Open Examples Folder", "Open a file from the examples folder", IconLibraryMap.FileOpen.Name, this.OpenExamplesFolderCommand), lookup);
			
			CommandManager.AddCommandToLookup("OpenTutorialsFolderCommand", new UICommandModel("OpenTutorialsFolderCommand", "Open Tutorials Folder",
				"Open Tutorials Folder", "Open a file from the tutorials folder", IconLibraryMap.FileOpen.Name, this.OpenTutorialsFolderCommand), lookup);
			
			CommandManager.AddCommandToLookup("ExportResultsCommand", new UICommandModel("ExportResultsCommand", "Export Results",
				"Export Dips results", "Export Dips results", IconLibraryMap.FileExport.Name, this.ExportResultsCommand), lookup);

			// Registers entries with 1-based keys, e.g. OpenRecentFile3UICommand for the third;
			// only the first of each kind gets an icon, the others pass an empty icon name.
			// Passing i into a helper gives each lambda its own copy of the number, since lambdas
			// capturing a for-loop variable directly would all see its final value.
			for (var i = 1; i <= 10; i++)
			{
				var key = $"OpenRecentFile{i}UICommand";
				CommandManager.AddCommandToLookup(
					key,
					new UICommandModel(key, "Open Recent Project", "Open recent project", "Open a project that was recently viewed", i == 1 ? IconLibraryMap.AppIcon.Name : string.Empty, GetIndexedRecentFileCommand(i)),
					lookup);

				var folderKey = $"OpenRecentFolder{i}UICommand";
				CommandManager.AddCommandToLookup(
					folderKey,
					new UICommandModel(folderKey, "Open Recent Folder", "Open recent folder", "Open a file from a folder that was recently accessed", i == 1 ? IconLibraryMap.FileOpen.Name : string.Empty, GetIndexedRecentFolderCommand(i)),
					lookup);
			}

		}

		public FileCommands(IActiveOpViewRetriever avr, IDialogLauncher dialogLauncher) : base(avr)
        {
            this.dialogLauncher = dialogLauncher;
        }

		public void SetRecentFilesManager(DipsRecentFilesManager manager)
		{
			this.recentFilesManager = manager;
		}

		[RelayCommand(CanExecute = nameof(IsIdleState))]
        private void NewFile(object param)
        {
            // The new-file request is sent first, and the operation manager is returned to idle
            // afterwards so the idle-gated commands become available again.
            WeakReferenceMessenger.Default.Send<NewFileMessage>(new NewFileMessage());
            avr?.OperationManager?.SetIdleState();
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void SaveFile(object param)
        {
            Project? p = avr?.ActiveDocumentView?.Project as Project;
            if (p is not null)
            {
                // A project that already has a location is saved in place only if its extension
                // matches the current header's file type, compared case-insensitively; any other
                // extension is routed through Save As so the original file stays on disk.
                if (!p.IsNewNoLocation)
                {
                    if (!string.Equals(Path.GetExtension(p.FilePath), $".{DipsFile.Header.fileType}", StringComparison.OrdinalIgnoreCase))
                    {
                        dialogLauncher.ShowErrorMessageBox(
                            "Format Change Required",
                            $"This file uses an older format and will be saved as a new Dips 9 file (.dips9).\nYour original file will remain unchanged as a backup.");
                        SaveFileAs(param);
                        return;
                    }

                    // The version is set before the message is sent, so it is already in place
                    // when any recipient handles the save.
                    p.FileSavedVersion = DipsFile.Header.fileVersion.ToString();
                    WeakReferenceMessenger.Default.Send<SaveFileMessage>(new SaveFileMessage(p.FilePath));
                }
                else
                {
                    SaveFileAs(param);
                }
            }            
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void SaveFileAs(object param)
        {
            Project? p = avr?.ActiveDocumentView?.Project as Project;            
            // If there is no project or the user cancels the dialog, nothing is stamped or sent;
            // the project title is offered as the file name.
            if (p is not null && dialogLauncher.ShowSaveFileDialog(p.Title, $"Dips File|*.{DipsFile.Header.fileType}", out string fileName))
            {
                p.FileSavedVersion = DipsFile.Header.fileVersion.ToString();
                WeakReferenceMessenger.Default.Send<SaveFileMessage>(new SaveFileMessage(fileName));
            }
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void OpenFile()
        {
            // Multiple selection is allowed and each chosen file gets its own open message, in the
            // order the dialog returns them; the filter accepts three older extensions plus the
            // current one.
            if (this.dialogLauncher.ShowOpenFileDialog(out IList<string> fileNames, $"All dips files|*.dips6;*.dips7;*.dips8;*.{DipsFile.Header.fileType}", true))
            {
                foreach (string fileName in fileNames)
                    WeakReferenceMessenger.Default.Send<OpenFileMessage>(new OpenFileMessage(fileName));
            }
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void Exit(object param)
        {
            WeakReferenceMessenger.Default.Send(new ExitProgramMessage());
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
		private void KeyboardShortcuts(object param)
		{
            WeakReferenceMessenger.Default.Send(new KeyboardShortcutsMessage());
		}

		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void Preferences(object param)
		{
			// Preferences are only reachable with an open project; without one the command returns
			// before touching the operation state.
			if (avr?.ActiveDocumentView?.Project is not Project proj)
				return;

			// The operation is set before the dialog opens and cleared in the Closing handler, so
			// the idle-gated commands stay disabled while the dialog is open.
			avr.OperationManager?.SetOperation(new Operation("Edit preferences"));

			// The dialog starts from the project's value, but an accepted change is written to the
			// application-wide preferences rather than to the project.
			var dialogVM = new PreferencesDialogVM(proj.GetAllowAutomaticClusterAnalysisUsageTracking());
			dialogVM.Closing += (object? o, EventArgs e) =>
			{
				if (dialogVM.DialogResult == true)
				{
					var appPreferences = DipsApplicationPreferences.LoadOrCreate();

					bool newSetting = dialogVM.AllowAutomaticClusterAnalysisUsageTracking;
					// Preferences are written to storage only when the value actually changes.
					if (newSetting != appPreferences.AllowAutomaticClusterAnalysisUsageTracking)
					{
						appPreferences.AllowAutomaticClusterAnalysisUsageTracking = newSetting;
						appPreferences.SavePreferences();
					}
				}

				// Runs whether the dialog was accepted or cancelled, so closing the dialog always
				// ends the operation.
				avr.OperationManager?.SetIdleState();
			};
			dialogLauncher.ShowDialog(dialogVM, true);
		}

		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void OpenShapeMetriX(object param)
		{
			// Files of this type go through the same open message as regular projects; only the
			// filter differs.
			if (this.dialogLauncher.ShowOpenFileDialog(out IList<string> fileNames, "ShapeMetriX Dips File|*.3gdps", true))
			{
				foreach (string fileName in fileNames)
				{
					WeakReferenceMessenger.Default.Send<OpenFileMessage>(new OpenFileMessage(fileName));
                }				
			}
		}

		/// <summary>
		/// Gated on whether the active view can capture an image, not on the idle state.
		/// </summary>
		[RelayCommand(CanExecute = nameof(CanExportImage))]
		private void ExportImage()
		{
			if (avr?.ActiveDocumentView?.ContentViewModel is not ISupportsImageCapture captureable)
				return;

			string fileFilter = "PNG Image|*.png|JPEG Image|*.jpg|BMP Image|*.bmp|GIF Image|*.gif";
			if (!this.dialogLauncher.ShowSaveFileDialog("", fileFilter, out string filename))
				return;

			try
			{
				// The stream is sized from the view's estimate up front; WriteImageToStream
				// returning false means nothing is exported and no message is sent.
				using var memoryStream = new MemoryStream(captureable.EstimateImageCapacity());
				if (captureable.WriteImageToStream(memoryStream))
				{
					// The write leaves the position at the end, so the stream is rewound for the
					// recipient to read from the start.
					memoryStream.Seek(0, SeekOrigin.Begin);
					// Send returns after recipients have handled the message, and the using
					// declaration disposes the stream when the try block ends, so a recipient has
					// to consume it inside its handler.
					WeakReferenceMessenger.Default.Send(new ExportImageToFileMessage(stream: memoryStream, filePath: filename));
				}
			}
			catch (Exception ex)
			{
				// Failures from capturing the image or from the recipients' handling of the
				// message both end up here.
				this.dialogLauncher.ShowErrorMessageBox("Export Error", "An error occurred while exporting the image: " + ex.Message);
			}
		}

		private bool CanExportImage()
		{
			return avr?.ActiveDocumentView?.ContentViewModel is ISupportsImageCapture;
		}
		
		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void OpenExamplesFolder()
		{
			// The returned folder is not checked for existence on the fallback path; it is only
			// used as the dialog's starting directory.
			string examplesFolder = GetExamplesFolderFromRegistry();
			
			if (this.dialogLauncher.ShowOpenFileDialog(out IList<string> fileNames, $"All dips files|*.dips6;*.dips7;*.dips8;*.{DipsFile.Header.fileType}", true, examplesFolder))
			{
				foreach (string fileName in fileNames)
					WeakReferenceMessenger.Default.Send<OpenFileMessage>(new OpenFileMessage(fileName));
			}
		}

		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void OpenTutorialsFolder()
		{
			string tutorialsFolder = GetTutorialsFolderFromRegistry();
			
			if (this.dialogLauncher.ShowOpenFileDialog(out IList<string> fileNames, $"All dips files|*.dips6;*.dips7;*.dips8;*.{DipsFile.Header.fileType}", true, tutorialsFolder))
			{
				foreach (string fileName in fileNames)
					WeakReferenceMessenger.Default.Send<OpenFileMessage>(new OpenFileMessage(fileName));
			}
		}

		/// <summary>
		/// Each call creates a new command bound to one 1-based position, enabled under the same
		/// idle rule as the generated commands.
		/// </summary>
		private RelayCommand GetIndexedRecentFileCommand(int index)
		{
			return new RelayCommand(
				execute: () => OpenIndexedRecentFile(index),
				canExecute: () => IsIdleState());
		}

		private RelayCommand GetIndexedRecentFolderCommand(int index)
		{
			return new RelayCommand(
				execute: () => OpenIndexedRecentFolder(index),
				canExecute: () => IsIdleState());
		}

		private void OpenIndexedRecentFile(int index)
		{
			if (recentFilesManager is null)
				return;

			// The menu numbers are 1-based while the manager is indexed from 0, so entry 1 reads
			// position 0; a blank name means there is no file at that position.
			string fileName = recentFilesManager.GetRecentFileName(index - 1);
			if (!string.IsNullOrWhiteSpace(fileName))
				WeakReferenceMessenger.Default.Send(new OpenFileMessage(fileName));
		}

		private void OpenIndexedRecentFolder(int index)
		{
			if (recentFilesManager is null)
				return;

			string initialDirectory = recentFilesManager.GetRecentFolderName(index - 1);
			// A blank folder name means no recent folder at that position, and no dialog is shown.
			if (string.IsNullOrWhiteSpace(initialDirectory))
				return;

			if (this.dialogLauncher.ShowOpenFileDialog(out IList<string> fileNames, $"All dips files|*.dips6;*.dips7;*.dips8;*.{DipsFile.Header.fileType}", true, initialDirectory))
			{
				foreach (string fileName in fileNames)
					WeakReferenceMessenger.Default.Send(new OpenFileMessage(fileName));
			}
		}

		/// <summary>
		/// Resolution order: the dedicated examples subfolder under the registry path if it exists,
		/// else the registry path itself, else an Examples folder beside the application.
		/// </summary>
		private static string GetExamplesFolderFromRegistry()
		{
			string? examplesBasePath = TryGetExamplesBasePathFromRegistry();
			if (!string.IsNullOrWhiteSpace(examplesBasePath))
			{
				string dedicatedExamplesFolder = Path.Combine(examplesBasePath, ExamplesSubfolderName);
				return Directory.Exists(dedicatedExamplesFolder) ? dedicatedExamplesFolder : examplesBasePath;
			}

			// Fall back to local Dips installation folder if registry lookup fails
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ExamplesRegistryValueName);
		}

		/// <summary>
		/// Resolution order: Tutorials inside the examples subfolder, then the examples subfolder,
		/// then the registry path, each checked for existence except the last; without a registry
		/// value it falls back to a Tutorials folder beside the application.
		/// </summary>
		private static string GetTutorialsFolderFromRegistry()
		{
			string? examplesBasePath = TryGetExamplesBasePathFromRegistry();
			if (!string.IsNullOrWhiteSpace(examplesBasePath))
			{
				string examplesFolder = Path.Combine(examplesBasePath, ExamplesSubfolderName);
				string dedicatedTutorialsFolder = Path.Combine(examplesFolder, TutorialsSubfolderName);

				if (Directory.Exists(dedicatedTutorialsFolder))
					return dedicatedTutorialsFolder;

				if (Directory.Exists(examplesFolder))
					return examplesFolder;

				return examplesBasePath;
			}

			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TutorialsSubfolderName);
		}

		/// <summary>
		/// Reads the value from the local machine hive; a missing key, a non-string or blank value,
		/// or any exception while reading all yield null.
		/// </summary>
		private static string? TryGetExamplesBasePathFromRegistry()
		{
			try
			{
				using RegistryKey? key = Registry.LocalMachine.OpenSubKey(DipsRegistryProgramPath);
				if (key?.GetValue(ExamplesRegistryValueName) is string examplesPath && !string.IsNullOrWhiteSpace(examplesPath))
					return examplesPath;
			}
			catch
			{
			}

			return null;
		}

		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void ExportResults()
		{
			// Needs an open project, whose entity manager and engine supply the results.
			if (avr?.ActiveDocumentView?.Project is not Project proj)
				return;

			string fileFilter = $"Dips Results File|*.{DipsResults.fileExtension}";
			// The dialog suggests "Results" as the file name; cancelling ends the command.
			if (!this.dialogLauncher.ShowSaveFileDialog("Results", fileFilter, out string filename))
				return;

			try
			{
				// Asks whatever recipient is registered for a long-action handler; if none
				// responds, the export runs directly on the calling thread instead.
				var lra = WeakReferenceMessenger.Default.Send(new LongActionHandlerRequestMessage()).Response;
				if (lra != null)
				{
					DipsResults? dataToExport = null;
					lra.SetupLongAction("Exporting results...", false, false);
					lra.DoLongAction((sender, args) =>
					{
						dataToExport = DipsResultsDataSharing.GetDipsResults(true, proj.entityManager, proj.dipsEngine);
						// Gathering and writing happen together inside the long action, so the
						// file is written only after the results are built.
						DipsResultsDataSharing.Write(dataToExport, filename);
					}, null);
				}
				else
				{
					// Same two steps as the long-action path, without progress display.
					var dipsResults = DipsResultsDataSharing.GetDipsResults(true, proj.entityManager, proj.dipsEngine);
					DipsResultsDataSharing.Write(dipsResults, filename);
				}
			}
			catch (Exception ex)
			{
				// Errors from gathering or writing on the direct path, or from starting the long
				// action, are reported in a message box.
				this.dialogLauncher.ShowErrorMessageBox("Export Error", "An error occurred while exporting results: " + ex.Message);
			}
		}
		
	}
}
