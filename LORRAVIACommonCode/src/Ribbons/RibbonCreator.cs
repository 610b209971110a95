/*
 * Static factories that build ribbon, file menu, quick access and page header item models from
 * command models, plus helpers that place items into the file menu or a tab group. Most factories
 * fall back to the command's own caption when the caption given is null or empty, and set the
 * item's display style after construction. CreateRecentFiles assembles the Open popup: two fixed
 * folder entries, then numbered recent folder and recent file items. The one-based number in each
 * command name is parsed back by those items to pick their entry.
 */
using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode.Recent;
using System;
using System.Collections.Generic;
using System.Linq;
using static LORRAVIA.CommonCode.Ribbons.RibbonPopupFileItemModel;

namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonCreator
    {
        /// <summary>
        /// Adds the items one at a time in list order; menuItemModels must be non-null.
        /// </summary>
        public static void CreateFileMenu(RibbonViewModel ribbonViewModel, List<RibbonItemModel> menuItemModels)
        {
            foreach (RibbonItemModel item in menuItemModels)
            {
                ribbonViewModel.MenuItems.Add(item);
            }
        }

        /*********************** File popup and sub-item creation *****************/

        public static RibbonItemModel CreateFileMenuItem(IUICommandModel uiCommandModel, String header, String alternateCaption = "")
        {
            return new RibbonFileItemModel(uiCommandModel, header, alternateCaption: alternateCaption);
        }

        public static RibbonItemModel CreateFileMenuCheckItem(IUICommandModel uiCommandModel, string caption = "", string alternateCaption = "")
        {
            return new RibbonFileCheckItemModel(uiCommandModel, caption, alternateCaption: alternateCaption);
        }


        /// <summary>
        /// Builds a RibbonPopupNoCommandFileItemModel; null or empty subCommands give a popup with
        /// no children.
        /// </summary>
        public static RibbonItemModel CreateFileMenuPopupItem(IList<RibbonItemModel> subCommands, IUICommandModel uiCommandModel, string caption = "", string alternateCaption = "")
        {
            return new RibbonPopupNoCommandFileItemModel(subCommands, uiCommandModel, caption, alternateCaption: alternateCaption);
        }

        public static RibbonItemModel CreateRecentFileMenuItem(IRecentFileFolders rff, int fileCount, string openFileIcon)
        {
            UICommandModel uiModel = new UICommandModel();
            // The one-based count is embedded in the name, e.g. 3 gives
            // "OpenRecentFile3UICommand", which RibbonRecentFileItemModel parses back to read
            // recent entry index 2.
            uiModel.Name = $"OpenRecentFile{fileCount}UICommand";
            uiModel.Description = "Open a project that was recently viewed";
            uiModel.Caption = "Open Recent Project";
            // The item's own caption comes from the recent list entry at read time, not from
            // uiModel.Caption.
            RibbonItemModel rmic = new RibbonRecentFileItemModel(rff, uiModel);
            if (fileCount == 1)     //just set the first menu item icon
            {
                rmic.Icon = openFileIcon;
            }
            return rmic;
        }

        public static RibbonItemModel CreateRecentFolderMenuItem(IRecentFileFolders rff, int folderCount, string openFolderIcon)
        {
            UICommandModel uiModel = new UICommandModel();
            // Same numbering as for files, e.g. "OpenRecentFolder1UICommand", read back by
            // RibbonRecentFolderItemModel against the folder list.
            uiModel.Name = $"OpenRecentFolder{folderCount}UICommand";
            uiModel.Description = "Open a file from a folder that was recently accessed";
            uiModel.Caption = "Open Recent Folder";
            RibbonItemModel rmic = new RibbonRecentFolderItemModel(rff, uiModel);
            if (folderCount == 1)     //just set the first menu item icon
            {
                rmic.Icon = openFolderIcon;
            }
            return rmic;
        }


        public static RibbonPopupFileItemModel CreateRecentFiles(IRecentFileFolders rff, int numRecentFolders = 10, int numRecentFiles = 10)
        {
            // Two fixed entries with blank command models come first, followed by a separator.
            List<RibbonItemModel> recentFiles = new List<RibbonItemModel>
            {
                { CreateFileMenuItem(new UICommandModel(), "Examples Folder")},
                { CreateFileMenuItem(new UICommandModel(), "Tutorials Folder")},
                (RibbonItemModel)CreateRibbonSeparatorItemModel()
            };
            // Numbered from 1, so with the defaults the popup holds 2 + 1 + 10 + 1 + 10 = 24
            // items; a slot with no recent entry stays in the list but reports itself not visible.
            for (int i = 0; i < numRecentFolders; i++)
            {
                recentFiles.Add(CreateRecentFolderMenuItem(rff, i + 1, "OpenFolder"));
            }
            recentFiles.Add((RibbonItemModel)CreateRibbonSeparatorItemModel());
            for (int i = 0; i < numRecentFiles; i++)
            {
                recentFiles.Add(CreateRecentFileMenuItem(rff, i + 1, "OpenFile"));
            }
            // Only the popup's own command gets a name here, and its caption is fixed to "Open".
            return new RibbonPopupFileItemModel(recentFiles, new UICommandModel() { Name = "OpenFileUICommand" }, caption: "Open");
        }

        /*********************** end File popup and sub-item creation *****************/


        /*********************** Quick Access Toolbar creation *****************/

        public static QuickAccessItemModel CreateQuickAccessItemModel(IUICommandModel uiCommandModel, string caption, string alternateCaption = "")
        {
            // A null or empty caption falls back to the command's caption; the item constructor
            // still reads uiCommandModel.Icon, so a command is still required.
            return new QuickAccessItemModel(uiCommandModel, (caption == null || caption == "") ? uiCommandModel?.Caption : caption, alternateCaption: alternateCaption);
        }

        /*********************** end Quick Access Toolbar creation *****************/

        /************** Page Header toolbar creation *************/

        public static PageHeaderItemModel CreatePageHeaderItemModel(IUICommandModel uiCommandModel, string caption, string alternateCaption = "")
        {
            return new PageHeaderItemModel(uiCommandModel, (caption == null || caption == "") ? uiCommandModel.Caption : caption, alternateCaption: alternateCaption);
        }

        /************ end Page Header Toolbar creation ***********/
        

        public static void AddToGroup(RibbonTabGroupModel group, RibbonItemModel item)
        {
            // A null group, or a group without a Commands collection, leaves the item unplaced
            // without error.
            group?.Commands?.Add(item);
        }

        public static void AddToGroup(RibbonTabGroupModel group, RibbonItemModel item, IList<string> tags)
        {
            // Tags are added even when the group was null and nothing was placed; item itself must
            // be non-null here.
            AddToGroup(group, item);
            item.AddTags(tags);
        }

        /*********************** command creation ************************/

        public static RibbonItemModel CreateRibbonItemModel(IUICommandModel uiCommandModel, string caption, string alternateCaption = "")
        {
            // Example: caption "" with a command captioned "Save" yields an item captioned "Save";
            // a null or empty alternate caption later reads back as that caption.
            return new RibbonItemModel(uiCommandModel, uiCommandModel.Icon, (caption == null || caption == "") ? uiCommandModel.Caption : caption, alternateCaption: alternateCaption);
        }

        public static RibbonSeparatorItemModel CreateRibbonSeparatorItemModel()
        {
            return new RibbonSeparatorItemModel();
        }

        public static RibbonItemModel CreateSmallRibbonItemModel(IUICommandModel uiCommandModel, string ribbonText, string caption, string alternateCaption = "")
        {
            RibbonItemModel item = CreateRibbonItemModel(uiCommandModel, caption, alternateCaption: alternateCaption);
            // ribbonText only chooses the style and is not stored: null or empty gives
            // SmallWithoutText, and anything else gives SmallWithText.
            item.ribbonStyle = String.IsNullOrEmpty(ribbonText) ? RibbonItemStyle.SmallWithoutText : RibbonItemStyle.SmallWithText;
            return item;
        }

        public static RibbonItemModel CreateLargeRibbonItemModel(IUICommandModel uiCommandModel, string caption, string alternateCaption = "")
        {
            RibbonItemModel item = CreateRibbonItemModel(uiCommandModel, caption, alternateCaption: alternateCaption);
            // The style is set after construction because the item constructors take no style
            // argument.
            item.ribbonStyle = RibbonItemStyle.Large;
            return item;
        }

        public static RibbonCheckItemModel CreateRibbonCheckItemModel(IUICommandModel uiCommandModel, string caption, string alternateCaption = "")
        {
            return new RibbonCheckItemModel(uiCommandModel, (caption == null || caption == "") ? uiCommandModel.Caption : caption, alternateCaption: alternateCaption);
        }

        public static RibbonDropdownItemModel CreateRibbonDropdownItemModel(IList<RibbonItemModel> subCommands, IUICommandModel uiCommandModel, string caption = "", string alternateCaption = "")
        {
            // Sub-items are copied into the dropdown's Commands collection, and the style stays at
            // its default.
            return new RibbonDropdownItemModel(subCommands, uiCommandModel, (caption == null || caption == "") ? uiCommandModel.Caption : caption, alternateCaption: alternateCaption);
        }

        public static RibbonDropdownWithButtonItemModel CreateRibbonDropdownWithButtonItemModel(IList<RibbonItemModel> subCommands, IUICommandModel uiCommandModel, string caption = "", string alternateCaption = "")
        {
            // Unlike the plain dropdown, this one is set to Large.
            RibbonDropdownWithButtonItemModel item = new RibbonDropdownWithButtonItemModel(subCommands, uiCommandModel, (caption == null || caption == "") ? uiCommandModel.Caption : caption, alternateCaption: alternateCaption);
            item.ribbonStyle = RibbonItemStyle.Large;
            return item;
        }

        public static RibbonDropdownWithButtonCheckItemModel CreateRibbonDropdownWithButtonCheckItemModel(IList<RibbonItemModel> subCommands, IUICommandModel uiCommandModel, string caption = "", string alternateCaption = "")
        {
            // No style is set, so the item keeps the default style.
            return new RibbonDropdownWithButtonCheckItemModel(subCommands, uiCommandModel, (caption == null || caption == "") ? uiCommandModel.Caption : caption, alternateCaption: alternateCaption);
        }

        public static UndoManagerRibbonItemModel CreateUndoManagerRibbonItemModel(IUICommandModel uiCommandModel, string caption = "", string alternateCaption = "", Func<IUndoRedoManager> getUndoRedoManager = null, IRaiseProjectChanged raiseProjectChanged = null)
        {
            // Without getUndoRedoManager the dropdown list stays empty; with raiseProjectChanged
            // the item re-binds on each active project change and keeps that subscription until it
            // is disposed.
            UndoManagerRibbonItemModel item = new UndoManagerRibbonItemModel(uiCommandModel, (caption == null || caption == "") ? uiCommandModel.Caption : caption, alternateCaption: alternateCaption, getUndoRedoManager: getUndoRedoManager, raiseProjectChanged: raiseProjectChanged);
            item.ribbonStyle = RibbonItemStyle.Large;
            return item;
        }

        public static RedoManagerRibbonItemModel CreateRedoManagerRibbonItemModel(IUICommandModel uiCommandModel, string caption = "", string alternateCaption = "", Func<IUndoRedoManager> getUndoRedoManager = null, IRaiseProjectChanged raiseProjectChanged = null)
        {
            RedoManagerRibbonItemModel item = new RedoManagerRibbonItemModel(uiCommandModel, (caption == null || caption == "") ? uiCommandModel.Caption : caption, alternateCaption: alternateCaption, getUndoRedoManager: getUndoRedoManager, raiseProjectChanged: raiseProjectChanged);
            item.ribbonStyle = RibbonItemStyle.Large;
            return item;
        }
        /********************** end command creation ***********************/
    }
}
