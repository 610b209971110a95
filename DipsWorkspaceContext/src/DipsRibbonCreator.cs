/*
 * Builds the application's ribbon view model: a file menu, a single "MAIN" category that holds
 * both permanent and contextual tabs, and a quick access toolbar. Every control is bound to a
 * command model looked up by name in a CommandManager, so the strings here must match names
 * registered elsewhere. An unknown name yields a blank placeholder instead of an error. Contextual
 * tabs start hidden and show only when their visibility updater receives a document whose content
 * view model has the matching type. Recent file and folder slots are built once with fixed command
 * names, and RefreshRecentMenu later updates them in place using the same slot count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsWorkspaceContext;
using CommunityToolkit.Mvvm.Messaging;
using DipsProject;
using DipsProject.Recent;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Ribbons;
using LORRAVIA.IconLibrary;

/// <summary>
/// Every member is static. Deriving from RibbonCreator lets the tab builders call helpers such as
/// AddToGroup, CreateRibbonItemModel and CreateFileMenuItem without qualification.
/// </summary>
public class DipsRibbonCreator : RibbonCreator
{
    /// <summary>
    /// Number of recent-folder slots and also of recent-file slots. It is used when building the
    /// slots (a 0-based loop naming them i + 1) and when refreshing them (a 1-based loop). With 10,
    /// the names run from OpenRecentFile1UICommand to OpenRecentFile10UICommand. Each name needs a
    /// registered command, or its slot is bound to a placeholder.
    /// </summary>
    public static int MAX_NUM_RECENT_FILE = 10;

    /// <summary>
    /// Name of the one category CreateRibbon creates; all tabs, contextual ones included, are added
    /// to it.
    /// </summary>
    public static string CATEGORY_MAIN = "MAIN";
    public static string CATEGORY_CHART = "CHART";

    /// <summary>
    /// Resolves a command model by name. When the name is registered, the dictionary's own instance
    /// is returned, so controls built from the same name on different tabs share one command model
    /// object.
    /// </summary>
    private static IUICommandModel GetCommandModel(CommandManager commandManager, string commandName)
    {
        // TryGetValue keeps a missing name from throwing, as an indexer lookup would; the miss
        // falls through to the placeholder below.
        if (commandManager.Commands.TryGetValue(commandName, out var commandModel))
            return commandModel;

        // On a miss a new, empty UICommandModel is created on each call. A misspelled or
        // unregistered name therefore builds a control bound to nothing, and two misses never
        // share a model.
        var dummyModel = new UICommandModel();

        return dummyModel;
    }

    /// <summary>
    /// Fills ribbonVM in three steps: file menu, then the MAIN category with its tabs, then the
    /// quick access toolbar. The optional arguments default to null. Without recentFilesManager
    /// there is no Recent popup in the file menu, and Home's Open is a plain button. The undo
    /// manager accessor and the change notifier are only passed on to the Home tab's undo and redo
    /// items.
    /// </summary>
    public static void CreateRibbon(RibbonViewModel ribbonVM, CommandManager cm, 
        Func<IUndoRedoManager> getUndoRedoManager = null,
        IRaiseProjectChanged raiseProjectChanged = null,
        DipsRecentFilesManager recentFilesManager = null)
    {

        #region File Menu
        // Children of the Import popup. The same three command names also back the Home tab's
        // Analysis group buttons, so when they are registered both places reach the same command
        // models.
        var importFileSubCommands = new List<RibbonItemModel>
        {
            CreateFileMenuItem(GetCommandModel(cm, "ImportRSLogCommand"), "Import RSLog", ""),
            CreateFileMenuItem(GetCommandModel(cm, "ImportShapeMetriXCommand"), "Import ShapeMetriX File", ""),
            CreateFileMenuItem(GetCommandModel(cm, "ImportCSVCommand"), "Import CSV File", "")
        };

        // Children of the Export popup; these four commands appear only in the file menu.
        var exportFileSubCommands = new List<RibbonItemModel>()
        {
            CreateFileMenuItem(GetCommandModel(cm, "ExportResultsCommand"), "Export Results", ""),
            CreateFileMenuItem(GetCommandModel(cm, "ExportImageCommand"), "Export Image", ""),
            CreateFileMenuItem(GetCommandModel(cm, "ExportProcessedDataCommand"), "Export Processed Pole Data", ""),
            CreateFileMenuItem(GetCommandModel(cm, "ExportDfnGeometryCommand"), "Export DFN", ""),
        };

        // Top part of the file menu, in display order. The Import and Export popups get a
        // UICommandModel built here, with label, tooltip and IconLibraryMap icon name, instead of
        // one from cm. The closing separator divides this block from the Recent section, or from
        // the settings entries when there is no Recent section.
        var items = new List<RibbonItemModel>()
        {
            CreateFileMenuItem(GetCommandModel(cm, "NewFileCommand"), "New Project", ""),
            CreateFileMenuItem(GetCommandModel(cm, "OpenFileCommand"), "Open Project...", ""),
            CreateFileMenuItem(GetCommandModel(cm, "SaveFileCommand"), "Save", ""),
            CreateFileMenuItem(GetCommandModel(cm, "SaveFileAsCommand"), "Save As...", ""),
            CreateFileMenuItem(GetCommandModel(cm, "OpenShapeMetriXCommand"), "Open ShapeMetriX File", ""),
            CreateFileMenuPopupItem(importFileSubCommands, new UICommandModel("Import...", "Import...", "Import a File", "Import a File", IconLibraryMap.FileImport.Name), "Import...", ""),
            CreateFileMenuPopupItem(exportFileSubCommands, new UICommandModel("Export...", "Export...", "Export a File", "Export a File", IconLibraryMap.FileExport.Name), "Export...", ""),
            CreateRibbonSeparatorItemModel()
        };
        #endregion File Menu

        // The Recent section is added only when a manager is supplied. It brings its own trailing
        // separator, so without a manager only one separator sits before Keyboard Shortcuts.
        if (recentFilesManager != null)
        {
            // Builds the fixed slot list: two folder shortcuts, a separator, the folder slots, a
            // separator, then the file slots. That is 24 items when MAX_NUM_RECENT_FILE is 10.
            var recentSubCommands = CreateRecentSubCommands(cm, recentFilesManager);
            // The popup's command model is created inline under the name "RecentPopupUICommand"
            // with the FileOpen icon; it is not looked up in cm. The no-command popup type is used
            // here, while Import and Export use CreateFileMenuPopupItem.
            var recentMenu = new RibbonPopupNoCommandFileItemModel(recentSubCommands, new UICommandModel("RecentPopupUICommand", "Recent", "Recent", "Recent projects and folders", IconLibraryMap.FileOpen.Name), "Recent", "");
            items.Add(recentMenu);
            items.Add(CreateRibbonSeparatorItemModel());
        }

        // These three entries are appended after the optional Recent block, so they always end the
        // menu, with Exit last.
        items.Add(CreateFileMenuItem(GetCommandModel(cm, "KeyboardShortcutsCommand"), "Keyboard Shortcuts...", ""));
        items.Add(CreateFileMenuItem(GetCommandModel(cm, "PreferencesCommand"), "Preferences...", ""));
        items.Add(CreateFileMenuItem(GetCommandModel(cm, "ExitCommand"), "Exit", ""));
        // Installs the file menu from the list once the list is complete and in its final order.
        CreateFileMenu(ribbonVM, items);

        #region Categories
        // Only one category is created. It is added to ribbonVM.Categories before its tabs are
        // filled, and the tabs are then added through the same reference.
        var category_main = new CategoryModel(CATEGORY_MAIN);
        ribbonVM.Categories.Add(category_main);

        // The order of the Add calls is the order of the Tabs collection. Home, Analysis,
        // Scripting and Help are plain tabs with no visibility updater, so they stay present
        // whatever document is active.
        category_main.Tabs.Add(CreateRibbonTab_Home(cm, getUndoRedoManager, raiseProjectChanged, recentFilesManager));
        category_main.Tabs.Add(CreateRibbonTab_Analysis(cm));
        category_main.Tabs.Add(CreateRibbonTab_Scripting(cm));
        category_main.Tabs.Add(CreateRibbonTab_Help(cm));

        // From here on every tab is contextual and starts hidden. Stereonet 2D, Stereonet 3D,
        // Rosette, Rock Mass and Chart each react to a single view type. Tools reacts to two view
        // types.
        category_main.Tabs.Add(CreateRibbonTab_Stereonet2D(cm));
        category_main.Tabs.Add(CreateRibbonTab_Stereonet3D(cm));
        category_main.Tabs.Add(CreateRibbonTab_Rosette(cm));

        category_main.Tabs.Add(CreateRibbonTab_RockMass(cm));

        category_main.Tabs.Add(CreateRibbonTab_Chart(cm));

        // Tools goes last. It is visible alongside either the Stereonet 2D or the Rosette tab.
        category_main.Tabs.Add(CreateRibbonTab_Tools(cm));

        #region Quick Access Toolbar
        // The quick access items use the same command names as the Home tab's Save, Undo and Redo.
        // When those are registered, the toolbar and the Home buttons are bound to the same
        // command models.
        ribbonVM.QuickAccessItems.Add(RibbonCreator.CreateQuickAccessItemModel(GetCommandModel(cm, "SaveFileCommand"), "Save", ""));
        ribbonVM.QuickAccessItems.Add(RibbonCreator.CreateQuickAccessItemModel(GetCommandModel(cm, "UndoCommand"), "Undo", ""));
        ribbonVM.QuickAccessItems.Add(RibbonCreator.CreateQuickAccessItemModel(GetCommandModel(cm, "RedoCommand"), "Redo", ""));
        #endregion Quick Access Toolbar

        #endregion Categories
    }

    #region Sterenoet2D Tab
    /// <summary>
    /// Builds the contextual tab for 2D stereonet views. It has the most groups of any tab here,
    /// and many of its command names are reused by the 3D and Rosette tabs.
    /// </summary>
    public static RibbonTabModel CreateRibbonTab_Stereonet2D(CommandManager cm)
    {
        RibbonContextualTabModel tab = new RibbonContextualTabModel();
        tab.Name = "Stereonet 2D";
        // Visibility rule: the tab shows only when the sender is a DipsDocumentViewModel whose
        // ContentViewModel is a DipsStereonet2DUCViewModel. Any other sender, null included, hides
        // it. The lambda captures tab, so it always updates the instance it was attached to.
        tab.visibilityUpdater += (sender) =>
        {
            if (sender is DipsDocumentViewModel docVM && docVM.ContentViewModel is DipsStereonet2DUCViewModel)
                tab.IsVisible = true;
            else
                tab.IsVisible = false;
        };
        // Hidden until the first visibility update arrives, so the tab does not show before any
        // document is active.
        tab.IsVisible = false;

        var group = new RibbonTabGroupModel();
        group.Name = "Presets"; 
        // The command name is shared with the 3D tab, so both tabs' Vector buttons use one command
        // model when it is registered.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "VectorPresetCommand"), "Vector", "Vector Preset"));
        // Dropdown with a main button. ContourPresetCommand is both the button and the first
        // dropdown entry; Contour Options and Edit Contours can be reached only through the
        // dropdown.
        AddToGroup(group, CreateRibbonDropdownWithButtonItemModel(new List<RibbonItemModel>()
        {
            CreateRibbonItemModel(GetCommandModel(cm, "ContourPresetCommand"), "Contour Preset", "Contour Preset"),
            CreateRibbonItemModel(GetCommandModel(cm, "ContourOptionsCommand"), "Contour Options", "Contour Options"),
            CreateRibbonItemModel(GetCommandModel(cm, "EditContoursCommand"), "Edit Contour", "Edit Contours")
        }, GetCommandModel(cm, "ContourPresetCommand"), "Contour", "Contour Preset"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "MajorPlanesPresetCommand"), "Major Planes", "Major Planes Preset"));
        // Same pattern for the symbolic preset, which appears only on the 2D tab.
        // SymbolicPresetCommand is both the button and the first entry.
        AddToGroup(group, CreateRibbonDropdownWithButtonItemModel(new List<RibbonItemModel>()
        {
            CreateRibbonItemModel(GetCommandModel(cm, "SymbolicPresetCommand"), "Symbolic Preset", "Symbolic Preset"),
            CreateRibbonItemModel(GetCommandModel(cm, "SymbolicOptionsCommand"), "Symbolic Options", "Symbolic Options")
        }, GetCommandModel(cm, "SymbolicPresetCommand"), "Symbolic", "Symbolic Preset"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "User-defined Preset Templates";
        // The preset loader is a custom control item built from the command model alone, with no
        // label or tooltip passed. The template command names carry the view type (Stereonet2D,
        // Stereonet3D, Rosette), so each tab loads and saves its own presets.
        AddToGroup(group, new RibbonLoadPresetUserControlItem(GetCommandModel(cm, "LoadStereonet2DTemplateCommand")));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "SaveStereonet2DTemplateCommand"), "Save Preset", "Save Current Preset"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "Stereonet2DTemplateManagerCommand"), "Preset Manager", "Preset Template Manager"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Selection";
        // A check item, so the control shows an on/off state rather than a plain button.
        AddToGroup(group, CreateRibbonCheckItemModel(GetCommandModel(cm, "TogglePoleSelectionModeCommand"), "Select Poles", "Select Individual Poles"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Weighting";
        // ApplyWeightingCommand is also used by the 3D, Rosette and Chart tabs, so all four check
        // items are bound to one command model when it is registered.
        AddToGroup(group, CreateRibbonCheckItemModel(GetCommandModel(cm, "ApplyWeightingCommand"), "Apply Weighting", "Apply Weighting"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Vector Mode";
        // Pole and dip vector modes are two separate check items. Nothing in this builder makes
        // them exclusive; any such rule lives in the commands.
        AddToGroup(group, CreateRibbonCheckItemModel(GetCommandModel(cm, "PoleVectorModeCommand"), "Pole Vector", "Pole Vector Mode"));
        AddToGroup(group, CreateRibbonCheckItemModel(GetCommandModel(cm, "DipVectorModeCommand"), "Dip Vector", "Dip Vector Mode"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "User Planes";
        // The User Planes command names are repeated on the Rosette tab, which builds its own
        // items for the same commands.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AddUserPlanesCommand"), "Add", "Add User Plane"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "EditUserPlaneCommand"), "Edit", "Edit User Plane"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "DeleteUserPlaneCommand"), "Delete", "Delete User Plane"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "DeleteAllUserPlanesCommand"), "Delete All", "Delete All User Planes"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Sets";
        // Sets group: three ways to draw a set window, two cluster analyses, then edit and delete
        // actions, in that display order.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AddCurvedSetWindowCommand"), "Add Curved", "Add Curved Set Window"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AddCircularSetWindowCommand"), "Add Circular", "Add Circular Set Window"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AddFreehandSetWindowCommand"), "Add Freehand", "Add Freehand Set Window"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ManualClusterAnalysisCommand"), "Set Cluster Analysis", "Add Set(s) from Cluster Analysis"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AutomaticClusterAnalysisCommand"), "Automatic Cluster Analysis", "Add Set(s) from Automatic Cluster Analysis"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "EditSetCommand"), "Edit", "Edit Set"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "DeleteSetCommand"), "Delete", "Delete Set"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "DeleteAllSetsCommand"), "Delete All", "Delete All Sets"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Slope Kinematics";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "SlopeKinematicAnalysisCommand"), "Analysis", "Slope Kinematics Analysis"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "SlopeKinematicSensitivityCommand"), "Sensitivity", "Slope Kinematics Sensitivity"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Fold Analysis";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AddFoldAnalysisCommand"), "Add", "Add Fold Analysis"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "EditFoldAnalysisCommand"), "Edit", "Edit Fold Analysis"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "DeleteFoldAnalysisCommand"), "Delete", "Delete Fold Analysis"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Tools";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "StereonetOverlayOptionsCommand"), "Stereonet Overlay", "Add Stereonet Overlay Tool"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "View";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "NewStereonet2DViewCommand"), "New Stereonet 2D", ""));
        // CloseViewCommand is bound on every contextual tab except Tools. Only the label and
        // tooltip differ between tabs.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "CloseViewCommand"), "Close", ""));
        tab.Groups.Add(group);

        return tab;
    }
    #endregion Sterenoet2D Tab

    #region Stereonet3D Tab
    /// <summary>
    /// Builds the contextual tab for 3D stereonet views. It reuses the 2D tab's Presets (without
    /// Symbolic), Weighting, Vector Mode and Tools groups, and has its own template and View
    /// commands.
    /// </summary>
    public static RibbonTabModel CreateRibbonTab_Stereonet3D(CommandManager cm)
    {
        RibbonContextualTabModel tab = new RibbonContextualTabModel();
        tab.Name = "Stereonet 3D";
        // Shown only for a DipsDocumentViewModel whose content is a DipsStereonet3DUCViewModel;
        // hidden otherwise.
        tab.visibilityUpdater += (sender) =>
        {
            if (sender is DipsDocumentViewModel docVM && docVM.ContentViewModel is DipsStereonet3DUCViewModel)
                tab.IsVisible = true;
            else
                tab.IsVisible = false;
        };
        tab.IsVisible = false;

        var group = new RibbonTabGroupModel();
        group.Name = "Presets"; 
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "VectorPresetCommand"), "Vector", "Vector Preset"));
        // Same contour dropdown as on the 2D tab, built again here, so each tab owns separate item
        // objects bound to the same command models.
        AddToGroup(group, CreateRibbonDropdownWithButtonItemModel(new List<RibbonItemModel>()
        {
            CreateRibbonItemModel(GetCommandModel(cm, "ContourPresetCommand"), "Contour Preset", "Contour Preset"),
            CreateRibbonItemModel(GetCommandModel(cm, "ContourOptionsCommand"), "Contour Options", "Contour Options"),
            CreateRibbonItemModel(GetCommandModel(cm, "EditContoursCommand"), "Edit Contour", "Edit Contours")
        }, GetCommandModel(cm, "ContourPresetCommand"), "Contour", "Contour Preset"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "MajorPlanesPresetCommand"), "Major Planes", "Major Planes Preset"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "User-defined Preset Templates";
        // Template commands named for Stereonet3D, so presets are kept apart from the 2D ones.
        AddToGroup(group, new RibbonLoadPresetUserControlItem(GetCommandModel(cm, "LoadStereonet3DTemplateCommand")));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "SaveStereonet3DTemplateCommand"), "Save Preset", "Save Current Preset"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "Stereonet3DTemplateManagerCommand"), "Preset Manager", "Preset Template Manager"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Weighting";
        AddToGroup(group, CreateRibbonCheckItemModel(GetCommandModel(cm, "ApplyWeightingCommand"), "Apply Weighting", "Apply Weighting"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Vector Mode";
        AddToGroup(group, CreateRibbonCheckItemModel(GetCommandModel(cm, "PoleVectorModeCommand"), "Pole Vector", "Pole Vector Mode"));
        AddToGroup(group, CreateRibbonCheckItemModel(GetCommandModel(cm, "DipVectorModeCommand"), "Dip Vector", "Dip Vector Mode"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Tools";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "StereonetOverlayOptionsCommand"), "Stereonet Overlay", "Add Stereonet Overlay Tool"));
        tab.Groups.Add(group);
        
        group = new RibbonTabGroupModel();
        group.Name = "View";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "NewStereonet3DViewCommand"), "New Stereonet 3D", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "CloseViewCommand"), "Close", ""));
        tab.Groups.Add(group);

        return tab;
    }
    #endregion Stereonet3D Tab

    #region Rosette Tab
    /// <summary>
    /// Builds the contextual tab for rosette views: plot options, rosette presets, weighting, user
    /// planes and view actions.
    /// </summary>
    public static RibbonTabModel CreateRibbonTab_Rosette(CommandManager cm)
    {
        RibbonContextualTabModel tab = new RibbonContextualTabModel();
        tab.Name = "Rosette";
        // Shown only for a DipsDocumentViewModel whose content is a DipsRosetteUCViewModel. The
        // extra braces around the true branch do not change the logic.
        tab.visibilityUpdater += (sender) =>
        {
            if (sender is DipsDocumentViewModel docVM && docVM.ContentViewModel is DipsRosetteUCViewModel)
            {
                tab.IsVisible = true;
            }
            else
                tab.IsVisible = false;
        };
        tab.IsVisible = false;

        var group = new RibbonTabGroupModel();
        group.Name = "Plot"; 
        // Rosette-specific plot options take the place of the stereonet preset buttons.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "RosettePlotOptionsCommand"), "Plot Options", "Rosette Plot Options"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "User-defined Preset Templates";
        // Template commands named for Rosette, separate from both stereonet template sets.
        AddToGroup(group, new RibbonLoadPresetUserControlItem(GetCommandModel(cm, "LoadRosetteTemplateCommand")));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "SaveRosetteTemplateCommand"), "Save Preset", "Save Current Preset"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "RosetteTemplateManagerCommand"), "Preset Manager", "Preset Template Manager"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Weighting";
        AddToGroup(group, CreateRibbonCheckItemModel(GetCommandModel(cm, "ApplyWeightingCommand"), "Apply Weighting", "Apply Weighting"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "User Planes";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AddUserPlanesCommand"), "Add", "Add User Plane"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "EditUserPlaneCommand"), "Edit", "Edit User Plane"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "DeleteUserPlaneCommand"), "Delete", "Delete User Plane"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "DeleteAllUserPlanesCommand"), "Delete All", "Delete All User Planes"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "View";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "NewRosetteViewCommand"), "New Rosette Plot", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "CloseViewCommand"), "Close", ""));
        tab.Groups.Add(group);

        return tab;
    }
    #endregion Rosette Tab

    #region Chart Tab
    /// <summary>
    /// Builds the contextual tab for chart views. Besides visibility, three check items here keep
    /// their checked state in step with the active chart through the messenger.
    /// </summary>
    public static RibbonTabModel CreateRibbonTab_Chart(CommandManager cm)
    {
        var tab = new RibbonContextualTabModel();
        tab.Name = "Chart";
        // Shown only when the active document's content is a DipsChartViewModel; hidden otherwise.
        tab.visibilityUpdater += (sender) =>
        {
            if (sender is DipsDocumentViewModel docVM && docVM.ContentViewModel is DipsChartViewModel)
                tab.IsVisible = true;
            else
                tab.IsVisible = false;
        };
        tab.IsVisible = false;

        var group = new RibbonTabGroupModel();
        group.Name = "Chart Data";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ChangeDataCommand"), "Change Data", "Change Chart Data"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "CopyDataCommand"), "Copy Data", "Copy Chart Data"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ChartInExcelCommand"), "Chart in Excel", "Chart in Excel"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Weighting";
        AddToGroup(group, CreateRibbonCheckItemModel(GetCommandModel(cm, "ApplyWeightingCommand"), "Apply Weighting", "Apply Weighting"));
        tab.Groups.Add(group);        

        group = new RibbonTabGroupModel();
        group.Name = "Chart Options";

        // The checked state of this item is set by the message handler below, not by the
        // visibility updater.
        var showRelativeFrequencyRibbonItemModel = CreateRibbonCheckItemModel(GetCommandModel(cm, "ShowRelativeFrequencyCommand"), "Relative Frequency", "Relative Frequency");       
        // Registers the item itself as recipient for ActiveDocumentViewChangedMessage.
        // WeakReferenceMessenger holds recipients weakly, so this registration does not keep the
        // item alive; the group it is added to does. The handler reads the captured variable
        // rather than the r parameter.
        WeakReferenceMessenger.Default.Register<object, ActiveDocumentViewChangedMessage>(showRelativeFrequencyRibbonItemModel,
        (r, m) => 
        {
            // The guard skips the update when the item has no checkable command attached.
            if (showRelativeFrequencyRibbonItemModel.checkableUICommand != null)
            {
                // The item ends up checked only when the newly active view's content is a
                // DipsHistogramChartUCViewModel with ShowRelativeFrequency set. A null message
                // value or any other view type unchecks it. For example, moving from a histogram
                // with the flag on to a scatter chart clears the check.
                showRelativeFrequencyRibbonItemModel.checkableUICommand.IsChecked = m.Value?.ContentViewModel is DipsHistogramChartUCViewModel viewModel && viewModel.ShowRelativeFrequency;
            }
        });
        AddToGroup(group, showRelativeFrequencyRibbonItemModel);

        // Same pattern as Relative Frequency, driven by the histogram's ShowInputDistribution
        // flag.
        var showInputDistributionRibbonItemModel = CreateRibbonCheckItemModel(GetCommandModel(cm, "ShowInputDistributionCommand"), "Input Distribution", "Input Distribution");        
        WeakReferenceMessenger.Default.Register<object, ActiveDocumentViewChangedMessage>(showInputDistributionRibbonItemModel, 
        (r, m) => 
        {
            if (showInputDistributionRibbonItemModel.checkableUICommand != null)
            {
                // The is-pattern fails for non-histogram views or a null value, which sets the
                // check to false.
                showInputDistributionRibbonItemModel.checkableUICommand.IsChecked = m.Value?.ContentViewModel is DipsHistogramChartUCViewModel viewModel && viewModel.ShowInputDistribution;   
            }
        });
        AddToGroup(group, showInputDistributionRibbonItemModel);

        // This item tracks DipsScatterChartUCViewModel.ShowRegressionLine, so it is checked only
        // while a scatter chart with the line enabled is active.
        var showRegressionLineRibbonItemModel = CreateRibbonCheckItemModel(GetCommandModel(cm, "ShowRegressionLineCommand"), "Regression Line", "Regression Line");
        WeakReferenceMessenger.Default.Register<object, ActiveDocumentViewChangedMessage>(showRegressionLineRibbonItemModel,
        (r, m) => 
        {
            if (showRegressionLineRibbonItemModel.checkableUICommand != null)
            {
                showRegressionLineRibbonItemModel.checkableUICommand.IsChecked = m.Value?.ContentViewModel is DipsScatterChartUCViewModel viewModel && viewModel.ShowRegressionLine;                
            }
        });
        // Filter Distributions is added before the regression line item, so the display order
        // differs from the order the items were created in.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "FilterDistributionsCommand"), "Filter Distributions", "Filter Distributions"));
        AddToGroup(group, showRegressionLineRibbonItemModel);
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "View";
        // The View group here has zoom and image copy, plus the shared CloseViewCommand.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ZoomAllCommand"), "Zoom All", "Zoom All"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "CopyChartImageCommand"), "Copy Chart Image", "Copy Chart Image"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "CloseViewCommand"), "Close", ""));
        tab.Groups.Add(group);

        return tab;
    }
    #endregion Chart Tab

    #region Analysis
    /// <summary>
    /// Builds the permanent Analysis tab. As a plain RibbonTabModel with no visibility updater, it
    /// stays present whatever view is active.
    /// </summary>
    public static RibbonTabModel CreateRibbonTab_Analysis(CommandManager cm)
    {
        var tab = new RibbonTabModel();
        tab.Name = "Analysis";

        var group = new RibbonTabGroupModel();
        group.Name = "Qualitative/Quantitative";
        // The qualitative/quantitative chart command sits in its own group with one button.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ChartQualitativeQuantitativeCommand"), "Chart", "Chart Qualitative / Quantitative"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Jointing Analysis";
        // Jointing spacing, frequency and RQD each have their own command, grouped as Jointing
        // Analysis.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "Jointing_SpacingCommand"), "Spacing", "Jointing Spacing"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "Jointing_FrequencyCommand"), "Frequency", "Jointing Frequency"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "Jointing_RQDCommand"), "RQD", "Jointing RQD"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Statistics";
        // The statistics commands are the entry points for histogram, cumulative and scatter
        // charts; the Chart tab's check items react to two of those view model types.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "Statistics_HistogramCommand"), "Histogram", "Histogram Chart"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "Statistics_CumulativeCommand"), "Cumulative", "Cumulative Chart"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "Statistics_ScatterCommand"), "Scatter", "Scatter Chart"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Weighting";
        // Weighting Options is a plain button here. The Apply Weighting check items live on the
        // contextual tabs.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "WeightingOptionsCommand"), "Weighting Options", "Weighting Options"));
        tab.Groups.Add(group);

        return tab;
    }
    #endregion Analysis

    #region RockMass
    /// <summary>
    /// Builds the contextual tab for rock mass views: DFN creation and editing, DFN export, and
    /// view actions.
    /// </summary>
    public static RibbonTabModel CreateRibbonTab_RockMass(CommandManager cm)
    {
        var tab = new RibbonContextualTabModel();
        tab.Name = "Rock Mass";
        tab.visibilityUpdater += (sender) =>
        {
            {
                // Shown only when the active document's content is a RockMassUCViewModel. The
                // inner braces do not change the logic.
                if (sender is DipsDocumentViewModel docVM && docVM.ContentViewModel is RockMassUCViewModel)
                    tab.IsVisible = true;
                else
                    tab.IsVisible = false;
            }
        };
        tab.IsVisible = false;

        var group = new RibbonTabGroupModel();
        group.Name = "DFN";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AddBaecherDFNCommand"), "Add Baecher DFN", "Add Baecher DFN"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "EditBaecherDFNCommand"), "Edit DFN", "Edit the selected DFN"));
        // Update DFNs uses its own button model type instead of the generic helper, taking the
        // command, the label and a longer tooltip.
        AddToGroup(group, new RibbonUpdateDfnsButtonModel(GetCommandModel(cm, "UpdateDfnsCommand"), "Update DFNs", "Regenerate all DFNs that are out of sync with model data"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Export";
        // ExportBaecherDFNCommand is a different name from the file menu's
        // ExportDfnGeometryCommand, so the two Export DFN entries are bound to separate commands.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ExportBaecherDFNCommand"), "Export DFN", "Export the selected DFN"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "View";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "NewRockMassViewCommand"), "New Rock Mass", ""));
        // Same CloseViewCommand as the other contextual tabs, with a rock-mass-specific label and
        // tooltip.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "CloseViewCommand"), "Close Rock Mass", "Close the current rock mass"));
        tab.Groups.Add(group);

        return tab;
    }
    #endregion RockMass

    #region Tools
    /// <summary>
    /// Builds the contextual Tools tab with stereonet drawing tools, measuring tools and annotation
    /// tools.
    /// </summary>
    public static RibbonTabModel CreateRibbonTab_Tools(CommandManager cm)
    {
        var tab = new RibbonContextualTabModel();
        tab.Name = "Tools";
        tab.visibilityUpdater += (sender) =>
        {
            // Visible when the active content is either a DipsStereonet2DUCViewModel or a
            // DipsRosetteUCViewModel. It stays hidden for 3D stereonet, chart and rock mass views.
            if (sender is DipsDocumentViewModel docVM && (docVM.ContentViewModel is DipsStereonet2DUCViewModel || docVM.ContentViewModel is DipsRosetteUCViewModel))
                tab.IsVisible = true;
            else
                tab.IsVisible = false;
        };
        tab.IsVisible = false;

        var group = new RibbonTabGroupModel();
        group.Name = "Stereonet";
        // Cone dropdown whose main button is bound to the third entry, fixed center and angle. The
        // other two cone variants can be reached only from the dropdown. The tooltip is empty.
        AddToGroup(group, CreateRibbonDropdownWithButtonItemModel(new List<RibbonItemModel>()
        {
            CreateRibbonItemModel(GetCommandModel(cm, "AddConeFixedAngleCommand"), "Cone (Fixed Angle)", "Add Cone (Fixed Angle)"),
            CreateRibbonItemModel(GetCommandModel(cm, "AddConeFixedCenterCommand"), "Cone (Fixed Center)", "Add Cone (Fixed Center)"),
            CreateRibbonItemModel(GetCommandModel(cm, "AddConeFixedCenterAndAngleCommand"), "Cone (Fixed Center and Angle)", "Add Cone (Fixed Center and Angle)"),
        }, GetCommandModel(cm, "AddConeFixedCenterAndAngleCommand"), "Cone", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AddTrendLineCommand"), "Trend Line", "Add Trend Line"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AddPitchGridCommand"), "Pitch Grid", "Add Pitch Grid"));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Measure";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AddMeasureAngleToolCommand"), "Angle", "Angle Tool"));
        // The less frequent measuring tools use the small item helper, which takes an extra
        // trailing string argument.
        AddToGroup(group, CreateSmallRibbonItemModel(GetCommandModel(cm, "AddLineFromTwoPlanesToolCommand"), "Line from Two Planes", "Line from Two Planes Tool", ""));
        AddToGroup(group, CreateSmallRibbonItemModel(GetCommandModel(cm, "AddPlaneFromTwoVectorsToolCommand"), "Plane from Two Vectors", "Plane from Two Vectors Tool", ""));
        tab.Groups.Add(group);

        group = new RibbonTabGroupModel();
        group.Name = "Annotation";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AddTextToolCommand"), "Text", "Text Tool"));
        // These small annotation items are given empty label text and only a tooltip naming the
        // tool.
        AddToGroup(group, CreateSmallRibbonItemModel(GetCommandModel(cm, "AddPolylineToolCommand"), "", "Polyline Tool", ""));
        AddToGroup(group, CreateSmallRibbonItemModel(GetCommandModel(cm, "AddPolygonToolCommand"), "", "Polygon Tool", ""));
        AddToGroup(group, CreateSmallRibbonItemModel(GetCommandModel(cm, "AddLineToolCommand"), "", "Line Tool", ""));
        AddToGroup(group, CreateSmallRibbonItemModel(GetCommandModel(cm, "AddArrowToolCommand"), "", "Arrow Tool", ""));
        AddToGroup(group, CreateSmallRibbonItemModel(GetCommandModel(cm, "AddRectangleToolCommand"), "", "Rectangle Tool", ""));
        AddToGroup(group, CreateSmallRibbonItemModel(GetCommandModel(cm, "AddEllipseToolCommand"), "", "Ellipse Tool", ""));
        // Edit, Delete and Copy act on existing tools and use the standard item size.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "EditToolCommand"), "Edit Tool", "Edit Tool"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "DeleteToolCommand"), "Delete Tool", "Delete Tool"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "CopyToolCommand"), "Copy Tool", "Copy Tool"));
        tab.Groups.Add(group);

        return tab;
    }
    #endregion Tools

    #region Help Tab
    /// <summary>
    /// Builds the permanent Help tab with a help group and an updates dropdown.
    /// </summary>
    public static RibbonTabModel CreateRibbonTab_Help(CommandManager cm)
    {
        var tab = new RibbonTabModel();
        tab.Name = "Help";

        var group = new RibbonTabGroupModel();
        group.Name = "Help";
        // The RSInsight and Technical Support buttons get an empty tooltip string.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "RSInsightCommand"), "Access RSInsight", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "HelpCommand"), "Documentation", "Help Documentation"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "TechnicalSupportCommand"), "Technical Support", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "AboutCommand"), "About", "About"));
        tab.Groups.Add(group);
        
        var updateGroup = new RibbonTabGroupModel();
        updateGroup.Name = "Updates";
        // Updates dropdown. CheckForUpdatesCommand is both the main button and the first entry. It
        // is followed by a check item for automatic checking, a separator, and a separate Dallatix
        // update command.
        AddToGroup(updateGroup, CreateRibbonDropdownWithButtonItemModel
        (new List<RibbonItemModel>()
        {
            CreateRibbonItemModel(GetCommandModel(cm, "CheckForUpdatesCommand"), "Check For Updates", ""),
            CreateRibbonCheckItemModel(GetCommandModel(cm, "CheckForUpdatesAutomaticallyCommand"), "Check For Updates Automatically", ""),
            CreateRibbonSeparatorItemModel(),
            CreateRibbonItemModel(GetCommandModel(cm, "CheckForDallatixUpdatesCommand"), "Check For Dallatix Updates", ""),
        },
            GetCommandModel(cm, "CheckForUpdatesCommand"), "Updates", ""));
        tab.Groups.Add(updateGroup);

        return tab;
    }
    #endregion Help Tab

    #region Scripting
    /// <summary>
    /// Builds the permanent Scripting tab: one group of four buttons for the scripting server, the
    /// Python environment, the script editor and the reference manual.
    /// </summary>
    public static RibbonTabModel CreateRibbonTab_Scripting(CommandManager cm)
    {
        var tab = new RibbonTabModel();
        tab.Name = "Scripting"; 

        var group = new RibbonTabGroupModel();
        group.Name = "Scripting Options"; 
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ManageScriptingServerCommand"), "Manage Scripting Server", "Manage Scripting Server"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ManagePythonEnvironmentCommand"), "Manage Python Environment", "Manage Python Environment"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "LaunchRocScriptEditorCommand"), "Launch RocScript Editor", "Launch RocScript Editor"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ScriptingReferenceManualCommand"), "Scripting Reference Manual", "Scripting Reference Manual"));
        tab.Groups.Add(group);

        return tab;
    }
    #endregion Scripting

    #region Home Tab
    /// <summary>
    /// Builds the permanent Home tab. It takes the same optional arguments as CreateRibbon and uses
    /// them only for the Open dropdown and the undo and redo items.
    /// </summary>
    public static RibbonTabModel CreateRibbonTab_Home(CommandManager cm,
        Func<IUndoRedoManager> getUndoRedoManager = null,
        IRaiseProjectChanged raiseProjectChanged = null,
        DipsRecentFilesManager recentFilesManager = null)
    {
        var tab = new RibbonTabModel();
        tab.Name = "Home";


        #region File Group
        var group = new RibbonTabGroupModel();
        group.Name = "File"; 
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "NewFileCommand"), "New", "New File"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "SaveFileCommand"), "Save", "Save File"));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "SaveFileAsCommand"), "Save As", "Save As"));
        // Looked up once and used either as the dropdown's main button or as a plain button,
        // depending on whether a recent-files manager exists.
        var openCmd = GetCommandModel(cm, "OpenFileCommand");
        
        if (recentFilesManager != null)
        {
            // A second call to CreateRecentSubCommands builds new item objects, separate from the
            // file menu's, bound to the same slot commands. RefreshRecentMenu searches both the
            // ribbon's commands and the menu items for this reason.
            var recentCmds = CreateRecentSubCommands(cm, recentFilesManager);
            var openMenu = CreateRibbonDropdownWithButtonItemModel(recentCmds, openCmd, "Open", "Open File");
            AddToGroup(group, openMenu);
        }
        else
        {
            AddToGroup(group, CreateRibbonItemModel(openCmd, "Open", "Open File"));
        }

        // Undo and redo items come from base helpers that receive the manager as a delegate, so
        // they can fetch it when needed instead of holding a fixed instance. Both the delegate and
        // the change notifier are null when CreateRibbon was called without them.
        var undoModel = CreateUndoManagerRibbonItemModel(GetCommandModel(cm, "UndoCommand"), "Undo", "Undo", getUndoRedoManager, raiseProjectChanged);
        AddToGroup(group, undoModel);
        var redoModel = CreateRedoManagerRibbonItemModel(GetCommandModel(cm, "RedoCommand"), "Redo", "Redo", getUndoRedoManager, raiseProjectChanged);
        AddToGroup(group, redoModel);
        tab.Groups.Add(group);
        #endregion File Group

        #region Display Group
        group = new RibbonTabGroupModel();
        group.Name = "Display";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "DisplayOptionsCommand"), "Display Options", ""));
        // Dark Mode is a check item, so its control shows the current on/off state of
        // ToggleDarkModeCommand.
        AddToGroup(group, CreateRibbonCheckItemModel(GetCommandModel(cm, "ToggleDarkModeCommand"), "Dark Mode", "Dark Mode"));
        
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "CopyBitmapCommand"), "Copy Bitmap", ""));
        
        tab.Groups.Add(group);
        #endregion Display Group

        #region Project Group
        group = new RibbonTabGroupModel();
        group.Name = "Project";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ProjectSettingsCommand"), "Project Settings", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ProjectSummaryCommand"), "Project Summary", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ReportGeneratorCommand"), "Report Generator", ""));
        tab.Groups.Add(group);
        #endregion Project Group

        #region Analysis Group
        group = new RibbonTabGroupModel();
        group.Name = "Analysis";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "OrientationDataCommand"), "Orientation Data", ""));
        // The same import command names as the file menu's Import popup, exposed again as direct
        // buttons.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ImportCSVCommand"), "Import CSV", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ImportRSLogCommand"), "Import RSLog", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ImportShapeMetriXCommand"), "Import ShapeMetriX", ""));
        // A custom control item built with no command model, unlike the other items in this group.
        AddToGroup(group, new RibbonReportingConventionUserControlItem());
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "SyntheticJointsCommand"), "Synthetic Joints", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "RotateDataCommand"), "Rotate Data", ""));

        tab.Groups.Add(group);
        #endregion Analysis Group

        #region New View
        group = new RibbonTabGroupModel();
        group.Name = "New View";
        // The New View buttons share their command names with the View groups of the contextual
        // tabs.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "NewStereonet2DViewCommand"), "New Stereonet 2D", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "NewRosetteViewCommand"), "New Rosette", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "NewStereonet3DViewCommand"), "New Stereonet 3D", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "NewRockMassViewCommand"), "New Rock Mass", ""));
        tab.Groups.Add(group);
        #endregion New View

        #region Window Group
        group = new RibbonTabGroupModel();
        group.Name = "Window";
        // Window layout commands for tiling the open views.
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "TileVerticallyCommand"), "Tile Vertically", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "TileHorizontallyCommand"), "Tile Horizontally", ""));
        tab.Groups.Add(group);
        #endregion Window Group

        return tab;
    }
    #endregion Home Tab

    #region DeveloperTab
    /// <summary>
    /// Builds a Developer tab with three buttons in a Misc group. CreateRibbon does not add it to
    /// the category; a caller must add it to show it.
    /// </summary>
    public static RibbonTabModel CreateRibbonTab_Developer(CommandManager cm)
    {
        var tab = new RibbonTabModel();
        tab.Name = "Developer";
        var group = new RibbonTabGroupModel();
        group.Name = "Misc";
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "SetIdleCommand"), "Set Idle", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "ProgressWindowCommand"), "Progress Window", ""));
        AddToGroup(group, CreateRibbonItemModel(GetCommandModel(cm, "EditCoordinatesWindowCommand"), "Edit Coordinates Window", ""));
        tab.Groups.Add(group);
        return tab;
    }
    #endregion DeveloperTab

    #region RecentSubCommands
    /// <summary>
    /// Builds the fixed list of recent-menu items in this order: Examples Folder, Tutorials Folder,
    /// separator, folder slots, separator, file slots. With MAX_NUM_RECENT_FILE at 10 that is 2 + 1
    /// + 10 + 1 + 10 = 24 items. The slot count does not depend on how many entries the manager
    /// currently holds.
    /// </summary>
    private static List<RibbonItemModel> CreateRecentSubCommands(CommandManager cm, DipsRecentFilesManager recentFilesManager)
    {
        var recentSubCommands = new List<RibbonItemModel>();

        var examplesCommand = CreateFileMenuItem(GetCommandModel(cm, "OpenExamplesFolderCommand"), "Examples Folder", "");
        recentSubCommands.Add(examplesCommand);

        var tutorialsCommand = CreateFileMenuItem(GetCommandModel(cm, "OpenTutorialsFolderCommand"), "Tutorials Folder", "");
        recentSubCommands.Add(tutorialsCommand);

        recentSubCommands.Add(CreateRibbonSeparatorItemModel());

        // Folder slots use 1-based names. For example, i = 0 builds OpenRecentFolder1UICommand and
        // i = 9 builds OpenRecentFolder10UICommand. Each slot item gets the manager together with
        // its own slot command.
        for (int i = 0; i < MAX_NUM_RECENT_FILE; i++)
        {
            string commandName = $"OpenRecentFolder{i + 1}UICommand";
            var command = GetCommandModel(cm, commandName);
            recentSubCommands.Add(new RibbonRecentFolderItemModel(recentFilesManager, command));
        }

        recentSubCommands.Add(CreateRibbonSeparatorItemModel());

        // File slots follow the folder slots, with the same 1-based naming as
        // OpenRecentFile{n}UICommand.
        for (int i = 0; i < MAX_NUM_RECENT_FILE; i++)
        {
            string commandName = $"OpenRecentFile{i + 1}UICommand";
            var command = GetCommandModel(cm, commandName);
            recentSubCommands.Add(new RibbonRecentFileItemModel(recentFilesManager, command));
        }

        return recentSubCommands;
    }

    /// <summary>
    /// Updates the existing recent slots in place instead of rebuilding the menu. It raises updates
    /// on each slot item found by name in both the ribbon's searchable commands and the file menu
    /// items. The cm argument is not read.
    /// </summary>
    public static void RefreshRecentMenu(
        RibbonViewModel ribbonVM, 
        CommandManager cm, 
        DipsRecentFilesManager recentFilesManager)
    {
        // Returns without doing anything when either the ribbon or the manager is null; with no
        // manager, no slot items were built.
        if (ribbonVM == null || recentFilesManager == null)
            return;

        // Only the ribbon's searchable commands are collected here. The next statement casts every
        // file menu item to ISearchableUICommand, which throws when any item does not implement
        // it.
        var searchable = ribbonVM.GetSearchableUICommands();

        // Also get all commands from MenuItems
        var menuItems = ribbonVM.MenuItems.Cast<ISearchableUICommand>().ToList();

        // Refresh the recent files and folders
        for (int i = 1; i <= MAX_NUM_RECENT_FILE; i++)
        {
            // The loop runs from 1 to MAX_NUM_RECENT_FILE inclusive, which matches the i + 1
            // naming used when the slots were built. For example, i = 1 refreshes
            // OpenRecentFile1UICommand and OpenRecentFolder1UICommand.
            string fileCommand = $"OpenRecentFile{i}UICommand";
            // A slot may exist in the Home Open dropdown and in the file menu's Recent popup, so
            // both collections are searched. The null-conditional call skips a lookup that finds
            // nothing.
            ribbonVM.GetRibbonItemModel(fileCommand, searchable)?.RaiseUpdates();
            ribbonVM.GetRibbonItemModel(fileCommand, menuItems)?.RaiseUpdates();

            string folderCommand = $"OpenRecentFolder{i}UICommand";
            // Folder slots are refreshed the same way as file slots, in both collections.
            ribbonVM.GetRibbonItemModel(folderCommand, searchable)?.RaiseUpdates();
            ribbonVM.GetRibbonItemModel(folderCommand, menuItems)?.RaiseUpdates();
        }
    }

    #endregion RecentSubCommands
}
