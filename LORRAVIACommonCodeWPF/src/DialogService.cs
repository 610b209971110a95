/*
 * Shows view models as container dialog windows and docked DevExpress panels, and also shows
 * message boxes and file and folder pickers. It tracks which dialog and panel view models are
 * open. RegisterView turns a view-model/view type pair into an implicit DataTemplate, kept in one
 * shared ResourceDictionary that every dialog window merges. The docking overload also stores the
 * panel width and dock position that ShowPanel requires. Shown view models join an active list and
 * leave it when they raise Closing. Owners come from whichever window is active at call time.
 * FocusExtension adds attached properties that move keyboard focus.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Layout.Core;
using Microsoft.Win32;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Markup;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Forms;
using System.IO;


namespace LORRAVIA.CommonCode_WPF
{
    /// <summary>
    /// One instance owns the template dictionary, the active list and the panel lookup, so views
    /// registered on one instance are unknown to another.
    /// </summary>
    public class DialogService : IDialogLauncher
    {
        /// <summary>
        /// Holds every DataTemplate added by RegisterView, keyed by view-model type. It is merged
        /// into each dialog window, so content controls inside resolve the view for their view
        /// model.
        /// </summary>
        private readonly ResourceDictionary _rd = new ResourceDictionary();
        /// <summary>
        /// View models currently shown by ShowDialog, ShowGroupedProperties or ShowPanel, in show
        /// order. Because it is a list, an instance shown twice appears twice.
        /// </summary>
        private readonly List<DialogViewModelBase> _currentlyActiveViews = new List<DialogViewModelBase>();

        /// <summary>
        /// Source of the main window's dock layout manager and document group. ShowPanel does
        /// nothing while this is null, and the setter lets it be supplied after construction.
        /// </summary>
        public IDockPanels? dockPanels
        {
            get;
            set;
        }

        public IHelpPageRetriever helpPageRetriever { get;}

        // When a new panel is registered for a VM, need to store information about it
        // This includes specific things, like the width of the panel, and in which dockPanel it's docked
        private readonly Dictionary<Type, PanelInformation> _panelInfoLookup = new Dictionary<Type, PanelInformation>();
        /// <summary>
        /// Per view-model-type panel settings recorded by the docking RegisterView overload and
        /// read back by GetPanelInformation.
        /// </summary>
        protected internal struct PanelInformation
        {
            /// <summary>
            /// Zero makes ShowPanel size the panel automatically.
            /// </summary>
            public int panelWidth;              // width of the panel in grid space
            public DockType dockType;           // type of dock for the view

            public PanelInformation(int panelWidth_, DockType dockType_)
            {
                panelWidth = panelWidth_;
                dockType = dockType_;
            }
        }

        /// <summary>
        /// Adapts a WPF window's native handle to the WinForms IWin32Window interface, so the
        /// WinForms FolderBrowserDialog can be shown owned by a WPF window.
        /// </summary>
        private class WindowWrapper : System.Windows.Forms.IWin32Window
        {
            private nint _hwnd;

            public WindowWrapper(nint handle)
            {
                _hwnd = handle;
            }
            public WindowWrapper(System.Windows.Window window)
            {
                // WindowInteropHelper reads the handle at construction, so the wrapper keeps
                // whatever handle the window has at that moment.
                _hwnd = new WindowInteropHelper(window).Handle;
            }
            public nint Handle { get { return _hwnd; } }
        }


        public DialogService(IDockPanels? dockPanels, IHelpPageRetriever helpPageRetriever)
        {
            this.dockPanels = dockPanels;
            this.helpPageRetriever = helpPageRetriever;
        }

        public bool IsViewModelInstanceShowing(DialogViewModelBase vm)
        {
            return _currentlyActiveViews.Contains(vm);
        }

        // Testing whether a viewmodel of the type of vm is being shown
        public bool IsViewModelTypeShowing<T>(T vm)
        {
            return _currentlyActiveViews.OfType<T>().Any();
        }

        // For testing whether a view of a specific type is being shown, regardless of the instance
        public bool IsViewModelTypeShowing<T>()
        {
            // True when any active view model is assignable to T, so passing a base type or
            // interface also matches derived view models.
            return _currentlyActiveViews.OfType<T>().Any();
        }

        // Needed for test purposes
        public IEnumerable<T> GetViewModelsOfType<T>()
        {
            // Returns a deferred query over the live list, so it reflects whatever is active when
            // it is enumerated, not when it is called.
            return _currentlyActiveViews.OfType<T>();
        }

        // Needed for test purposes
        public string GetFirstViewModelTypeShowingName()
        {
            // Returns the ToString text of the first entry still in the active list, which is the
            // earliest-shown view model still open, or an empty string when none is active.
            if (_currentlyActiveViews?.Count > 0)
                return _currentlyActiveViews[0]?.ToString();
            else
                return string.Empty;
        }

        // Supports MessageBox and other dialog workflows where an owner is helpful.
        private Window? GetActiveWindow()
        {
            // Returns the first application window with IsActive set, or null when none is, such
            // as when another application has focus. Callers then fall back to ownerless overloads
            // or no owner.
            return System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
		}

        /// <summary>
        /// View models implementing IOkCancelDialogViewModel get OKCancelDialogContainerView, all
        /// others DialogContainerView, and performValidation goes to the container. With
        /// waitForClose true the call blocks until the window closes; with false it returns at
        /// once.
        /// </summary>
        public void ShowDialog(DialogViewModelBase vm, bool waitForClose = true, bool performValidation = false)
        {
            Window _window;

            // If the viewmodel needs OK/Cancel functionality
            if (vm is IOkCancelDialogViewModel)
            {
                _window = new OKCancelDialogContainerView(vm, performValidation);
            }
            else
            {
                _window = new DialogContainerView(vm, performValidation);
            }

            // Merging the shared dictionary gives this window every registered view-model-to-view
            // template.
            _window.Resources.MergedDictionaries.Add(_rd);
            // The owner is the window active at call time, so a dialog opened from another dialog
            // stacks over its caller.
            _window.Owner = GetActiveWindow();
			_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Cleanup is tied to the window's Closing event, not to the view model's own Closing
            // event.
            _window.Closing += (sender, args) =>
            {
                vm.Cleanup();
            };

            // Registered before showing because ShowDialog blocks until the window closes;
            // registering afterwards would add a view model that is already closed.
            RegisterViewAsActive(vm);

            if (waitForClose == false)
            {
                _window.Show();
            }
            else
            {
                _window.ShowDialog();
            }
        }


        /// <summary>
        /// Wraps each view model in a PropertyListItemGroup (title, icon name, view model) in input
        /// order and hands the groups to vm. It then shows vm in a plain DialogContainerView, the
        /// same way ShowDialog does.
        /// </summary>
        public void ShowGroupedProperties(IEnumerable<DialogViewModelBase> viewModels, GroupedPropertyWindowVM vm, bool waitForClose = true, bool performValidation = false)
        {
            Window _window;
            List<PropertyListItemGroup> grps = new List<PropertyListItemGroup>();
            foreach (var item in viewModels)
            {
                grps.Add(new PropertyListItemGroup(item.Title, item.IconName, item.ViewModel));
            }

            if (vm != null)
            {
                vm.SetItems(grps);
            }

            _window = new DialogContainerView(vm, performValidation);
            _window.Resources.MergedDictionaries.Add(_rd);
            _window.Owner = GetActiveWindow();
			_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            _window.Closing += (sender, args) =>
            {
                vm.Cleanup();
            };

            // Only the grouping view model is tracked as active; the grouped view models are not
            // registered.
            RegisterViewAsActive(vm);

            if (waitForClose == false)
            {
                _window.Show();
            }
            else
            {
                _window.ShowDialog();
            }
        }

        /// <summary>
        /// MessageBox.Show takes the message first and the caption second, the reverse of this
        /// method's parameters.
        /// </summary>
        public void ShowErrorMessageBox(String title, String message)
        {
            Window? activeWindow = GetActiveWindow();
            if (activeWindow == null)
            {
                System.Windows.MessageBox.Show(message, title);
                return;
            }

            System.Windows.MessageBox.Show(activeWindow, message, title);
        }

        /// <summary>
        /// Returns true only for OK; Cancel or closing the box with Escape gives false.
        /// </summary>
        public bool ShowOkCancelErrorMessageBox(String title, String message)
        {
            Window? activeWindow = GetActiveWindow();
            return (activeWindow != null
                ? System.Windows.MessageBox.Show(activeWindow, message, title,System.Windows.MessageBoxButton.OKCancel)
                : System.Windows.MessageBox.Show(message, title,System.Windows.MessageBoxButton.OKCancel))
                   == MessageBoxResult.OK;
        }

        /// <summary>
        /// Builds its own modal window instead of using MessageBox so both button captions can be
        /// set. Returns true only when the affirmative button closes it; Cancel, Escape or the
        /// title-bar close button give false.
        /// </summary>
        public bool ShowAffirmativeCancelMessageBox(string title, string message, string affirmativeButtonText, string cancelButtonText, double minDialogWidth = 360, double maxDialogWidth = 560)
        {
            Window? activeWindow = GetActiveWindow();

            // Allow callers to use either ordering; normalize it here.
            if (maxDialogWidth < minDialogWidth)
            {
                (minDialogWidth, maxDialogWidth) = (maxDialogWidth, minDialogWidth);
            }

            // Lightweight custom modal dialog: allows custom button labels and predictable sizing.
            Window dialog = new Window
            {
                Title = title,
                MinWidth = minDialogWidth,
                MaxWidth = maxDialogWidth,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = activeWindow != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Owner = activeWindow,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = activeWindow == null
            };

            // Two auto-height rows hold the message on top and the buttons below, with a 16-unit
            // margin on every side.
            var content = new System.Windows.Controls.Grid
            {
                Margin = new Thickness(16)
            };

            content.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
            content.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });

            // Subtracts the grid's 16-unit margin on both sides so wrapped text fits the widest
            // dialog; for the default 560 this gives 528. Math.Max keeps it at least 1 for tiny or
            // negative widths.
            double messageMaxWidth = Math.Max(1, maxDialogWidth - 32);

            var messageText = new System.Windows.Controls.TextBlock
            {
                Text = message,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = messageMaxWidth,
                Margin = new Thickness(0, 0, 0, 16)
            };
            System.Windows.Controls.Grid.SetRow(messageText, 0);
            content.Children.Add(messageText);

            var buttonPanel = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };

            // IsCancel lets Escape click this button, and IsDefault below lets Enter click the
            // affirmative one.
            var cancelButton = new System.Windows.Controls.Button
            {
                Content = cancelButtonText,
                MinWidth = 88,
                Margin = new Thickness(0, 0, 8, 0),
                IsCancel = true
            };

            var affirmativeButton = new System.Windows.Controls.Button
            {
                Content = affirmativeButtonText,
                MinWidth = 120,
                IsDefault = true
            };

            // Setting DialogResult on a window opened with ShowDialog closes it and becomes
            // ShowDialog's return value.
            cancelButton.Click += (_, _) => dialog.DialogResult = false;
            affirmativeButton.Click += (_, _) => dialog.DialogResult = true;

            // Cancel is added first, so it sits left of the affirmative button in the
            // right-aligned row.
            buttonPanel.Children.Add(cancelButton);
            buttonPanel.Children.Add(affirmativeButton);
            System.Windows.Controls.Grid.SetRow(buttonPanel, 1);
            content.Children.Add(buttonPanel);

            dialog.Content = content;

            // Null, from a title-bar close, and false both count as not affirmed.
            bool? result = dialog.ShowDialog();
            return result == true;
        }

        /// <summary>
        /// Returns true only for Yes. wasCanceled is true only for a Cancel result, which only the
        /// YesNoCancel box offers, and No sets both results false.
        /// </summary>
        public bool ShowYesNoMessageBox(String title, String message, out bool wasCanceled, bool includeCancel = false)
        {
            wasCanceled = false;
            MessageBoxButton buttonType = includeCancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo;
            Window? activeWindow = GetActiveWindow();
            MessageBoxResult result = activeWindow != null
                ? System.Windows.MessageBox.Show(activeWindow, message, title, buttonType)
                : System.Windows.MessageBox.Show(message, title, buttonType);

            wasCanceled = result == MessageBoxResult.Cancel;
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// On success, filenames holds every selected path (one unless multiSelect is set); on
        /// cancel it is an empty list, never null. filterString uses the dialog's Description|*.ext
        /// pair syntax.
        /// </summary>
        public bool ShowOpenFileDialog(out IList<String> filenames, string filterString, bool multiSelect = false, string initialDir = "")
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = filterString;

            // A null or empty initialDir leaves the starting folder to the dialog.
            if (!string.IsNullOrEmpty(initialDir))
            {
                dialog.InitialDirectory = initialDir;
            }

            dialog.Multiselect = multiSelect;
            if (dialog.ShowDialog(GetActiveWindow()) == true)
            {
                filenames = new List<String>(dialog.FileNames);
                return true;
            }
            else
            {
                filenames = new List<String>();
                return false;
            }
        }

        /// <summary>
        /// AddExtension appends the selected filter's extension when the typed name has none.
        /// filename is the full chosen path, or an empty string on cancel.
        /// </summary>
        public bool ShowSaveFileDialog(String defaultFilename, String filterString, out String filename, string initialDir = "")
        {
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = filterString;
            dialog.FileName = defaultFilename;
            dialog.AddExtension = true;

            if (!string.IsNullOrEmpty(initialDir))
            {
                dialog.InitialDirectory = initialDir;
            }

            if (dialog.ShowDialog(GetActiveWindow()) == true)
            {
                filename = dialog.FileName;
                return true;
            }
            else
            {
                filename = string.Empty;
                return false;
            }
        }
        public bool ShowPickFolderDialog(out String folderPath, string initialDir = "")
        {
            // Uses the WinForms folder browser, which takes an IWin32Window owner; that is why
            // WindowWrapper exists.
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            // Only the root of initialDir is preselected: for C:\Data\Projects the browser starts
            // at C:\.
            if (!string.IsNullOrEmpty(initialDir))
            {
                // Get the root path, if there is one
                fbd.SelectedPath = Directory.GetDirectoryRoot(initialDir);
            }

            System.Windows.Window? owner = GetActiveWindow();
            DialogResult result;
            if (owner != null)
            {
                System.Windows.Forms.IWin32Window ownerWrapper = new WindowWrapper(owner);
                result = fbd.ShowDialog(ownerWrapper);
            }
            else
            {
                result = fbd.ShowDialog();
            }

            // Any result other than OK yields false and an empty path.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                folderPath = fbd.SelectedPath;
                return true;
            }
            else
            {
                folderPath = string.Empty;
                return false;
            }
        }


        /// <summary>
        /// Builds the view-model-to-view template and adds it under its DataTemplateKey, which is
        /// the view-model type. ResourceDictionary.Add throws if that view-model type is already
        /// registered on this instance.
        /// </summary>
        public void RegisterView<VM,V>()
        {
            var template = CreateTemplate(typeof(VM), typeof(V));
            object key = template.DataTemplateKey;
            _rd.Add(key, template);
        }

        /// <summary>
        /// Each registration attaches its own Closing handler, so an instance shown twice gets two
        /// entries and two removals.
        /// </summary>
        private void RegisterViewAsActive(DialogViewModelBase vm)
        {
            _currentlyActiveViews.Add(vm);
            vm.Closing += (o, e) =>
                UnregisterViewAsActive(vm);
        }

        private void UnregisterViewAsActive(DialogViewModelBase vm)
        {
            // List.Remove drops one matching entry and ignores a view model that is no longer
            // listed.
            _currentlyActiveViews.Remove(vm);
        }

        /// <summary>
        /// Parses XAML such as &lt;DataTemplate DataType="{x:Type vm:OrderVM}"&gt;&lt;v:OrderView
        /// /&gt;&lt;/DataTemplate&gt;. The doubled braces escape string.Format, and only the simple
        /// type names are inserted.
        /// </summary>
        public static System.Windows.DataTemplate CreateTemplate(Type viewModelType, Type viewType)
        {
            var xaml = "<DataTemplate DataType=\"{{x:Type vm:{0}}}\">" +
                       "<v:{1} />" +
                       "</DataTemplate>";

            var typedXaml = string.Format(xaml, viewModelType.Name, viewType.Name, viewModelType.Namespace, viewType.Namespace);

            var context = new ParserContext();

            // XamlTypeMapper maps the vm and v mapping names to each type's CLR namespace and
            // assembly. The XmlnsDictionary entries then bind those prefixes to the mapping names,
            // and the default and x prefixes to the standard WPF and XAML namespaces.
            context.XamlTypeMapper = new XamlTypeMapper(new string[0]);
            context.XamlTypeMapper.AddMappingProcessingInstruction("vm", viewModelType.Namespace, viewModelType.Assembly.FullName);
            context.XamlTypeMapper.AddMappingProcessingInstruction("v", viewType.Namespace, viewType.Assembly.FullName);

            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            context.XmlnsDictionary.Add("vm", "vm");
            context.XmlnsDictionary.Add("v", "v");

            return (DataTemplate)System.Windows.Markup.XamlReader.Parse(typedXaml, context);
        }

        /// <summary>
        /// Unregistered types return false with width 0 and DockType.Top. vmType must be the exact
        /// registered type, since each derived type is its own dictionary key.
        /// </summary>
        public bool GetPanelInformation(in Type vmType, out int panelWidth, out DockType dockType)
        {
            panelWidth = 0;
            dockType = DockType.Top;

            bool hasValidType = _panelInfoLookup.ContainsKey(vmType);
            if (hasValidType == false)
                return false;

            PanelInformation panelInfo = _panelInfoLookup[vmType];
            panelWidth = panelInfo.panelWidth;
            dockType = panelInfo.dockType;

            return true;
        }


        /// <summary>
        /// Registers the template as above, then stores the width and dock position under
        /// typeof(VM), which ShowPanel looks up through vm.GetType().
        /// </summary>
        public void RegisterView<VM, V>(DockType dockType, int panelWidth)
        {
            this.RegisterView<VM, V>();


            // Store information about the panel in the panelInfoLookup
            PanelInformation panelInfo = new PanelInformation(panelWidth, dockType);
            _panelInfoLookup[typeof(VM)] = panelInfo;
        }


        /// <summary>
        /// ShowPanel will load and show a new DockPanel in the MainWindow as specified by the parameter vm
        /// vm is the viewmodel that will populate the new DockPanel with data
        /// Use GetPanelInformation to get information about a panel for specific view models
        /// </summary>
        /// <param name="vm"></param>
        public void ShowPanel(DialogViewModelBase vm)
        {
            // Only view models whose exact type was registered with panel settings can be docked.
            // Anything else, or a missing dock panel source, returns silently without marking the
            // view model active.
            if (GetPanelInformation(vm.GetType(), out int panelWidth, out DockType dockType) == false)
                return;
            if (dockPanels == null)
                return;

            // Get the dock layout manager and document group of the main window
            var dm = dockPanels.GetDockLayoutManager();
            var docGroup = dockPanels.GetDocumentGroup();
            if (dm == null || docGroup == null)
                return;

            // Create the new dock panel
            var newPanel = dm.DockController.AddDocumentPanel(docGroup);

            // Associate the data of the vm to the contents of the dock panel
            System.Windows.Controls.ContentControl content = new System.Windows.Controls.ContentControl();
            // A Binding with no path binds Content to the inherited DataContext itself, so the
            // control's content becomes vm once the DataContext below is set.
            System.Windows.Data.Binding contentBinding = new System.Windows.Data.Binding();
            content.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, contentBinding);

            // Make the panel the specified size
            if (panelWidth != 0)
            {
                // A non-zero panelWidth becomes a fixed width in device-independent units; zero
                // gives an Auto width sized to content.
                newPanel.ItemWidth = new GridLength(panelWidth);
            }
            else
            {
                newPanel.ItemWidth = new GridLength(0, GridUnitType.Auto);
            }
            newPanel.Content = content;
            // The caption is copied once from DefaultTitle, not bound, so later changes to it do
            // not update the tab.
            newPanel.Caption = vm.DefaultTitle;

            // Bind the data context of the view within the dock panel
            if (newPanel.Control is FrameworkElement fe) fe.DataContext = vm;
            // The panel's close button asks the view model to close instead of closing the panel
            // directly; the panel itself is closed only by the Closing handler below.
            newPanel.CloseCommand = new RelayCommand(() =>
            {
                vm.Close();
            });

            // When the viewmodel is closed
            // a) Close the document panel
            // b) Activate the panel docgroup panel so the selected tab changes
            vm.Closing += (o, e) =>
            {
                dm.DockController.Close(newPanel);
                dm.Activate(docGroup);
            };
            // Marked active before docking, as in the dialog paths; the Closing handler added
            // inside removes it again.
            RegisterViewAsActive(vm);
            // Docks the new panel at the registered DockType position relative to the main
            // document group.
            dm.DockController.Dock(newPanel, docGroup, dockType);
        }
    }

    /// <summary>
    /// Code to handle the focus of a control which IsFocused attached property is bound to
    /// No idea why it does this instead of directly binding the the IsFocused property, but it's copy/pasted code so I'm leaving it.
    /// </summary>
    public static class FocusExtension
    {
        public readonly static DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached(
        "IsFocused", typeof(bool?), typeof(FocusExtension), new UIPropertyMetadata(false, IsFocusedChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Resetting to false before focusing means a source that sets true again raises another
        /// change and refocuses; the nested change to false does nothing here. Targets that are not
        /// a Control are ignored.
        /// </summary>
        private static void IsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is System.Windows.Controls.Control fe && (bool)e.NewValue)
            {
                OnLostFocus(fe, null);
                fe.Focus(); //Don't care about false values.
            }
        }

        /// <summary>
        /// Clears IsFocused on a Control; IsFocusedChanged calls it directly with no event
        /// arguments.
        /// </summary>
        private static void OnLostFocus(object? sender, RoutedEventArgs? e)
        {
            if (sender != null && sender is System.Windows.Controls.Control fe)
            {
                fe.SetValue(IsFocusedProperty, false);
            }
        }

        /// <summary>
        /// Attached property for a ListBox: while true, the selected item's container takes
        /// keyboard focus after each selection change and whenever the list loads.
        /// </summary>
        public readonly static DependencyProperty FocusSelectedItemProperty = DependencyProperty.RegisterAttached(
            "FocusSelectedItem", typeof(bool), typeof(FocusExtension),
            new PropertyMetadata(false, FocusSelectedItemChanged));

        public static bool GetFocusSelectedItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(FocusSelectedItemProperty);
        }

        public static void SetFocusSelectedItem(DependencyObject obj, bool value)
        {
            obj.SetValue(FocusSelectedItemProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value changes, so setting true again does not attach the
        /// handlers twice.
        /// </summary>
        private static void FocusSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not System.Windows.Controls.ListBox listBox)
                return;

            // true = start listening to changes
            if ((bool)e.NewValue)
            {
                listBox.SelectionChanged += ListBoxOnSelectionChangedForFocus;
                listBox.Loaded += ListBoxOnLoadedForFocus;
                listBox.Unloaded += ListBoxOnUnloadedForFocus;

                // If the listbox was already loaded, focus now so it works
                if (listBox.IsLoaded)
                    FocusSelectedListBoxItem(listBox);
            }
            else // false = stop listening to changes
            {
                listBox.SelectionChanged -= ListBoxOnSelectionChangedForFocus;
                listBox.Loaded -= ListBoxOnLoadedForFocus;
                listBox.Unloaded -= ListBoxOnUnloadedForFocus;
            }
        }

        /// <summary>
        /// Detaches all three handlers on unload, including Loaded, so a list that is loaded again
        /// stops focusing until the property is set afresh.
        /// </summary>
        private static void ListBoxOnUnloadedForFocus(object sender, RoutedEventArgs e)
        {
            var listBox = (System.Windows.Controls.ListBox)sender;
            listBox.SelectionChanged -= ListBoxOnSelectionChangedForFocus;
            listBox.Loaded -= ListBoxOnLoadedForFocus;
            listBox.Unloaded -= ListBoxOnUnloadedForFocus;
        }

        private static void ListBoxOnLoadedForFocus(object sender, RoutedEventArgs e)
        {
            FocusSelectedListBoxItem((System.Windows.Controls.ListBox)sender);
        }
        
        private static void ListBoxOnSelectionChangedForFocus(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            FocusSelectedListBoxItem((System.Windows.Controls.ListBox)sender);
        }

        /// <summary>
        /// Deferred to the dispatcher at Loaded priority so ScrollIntoView and container generation
        /// can finish. If the container still does not exist, a second pass at the lower
        /// ContextIdle priority tries again and finally focuses the ListBox itself.
        /// </summary>
        private static void FocusSelectedListBoxItem(System.Windows.Controls.ListBox listBox)
        {
            // Needed because there's something to do with the listbox not scrolling correctly otherwise. Something to do with the item container not being created yet.
            if (listBox.SelectedItem == null)
                return;

            listBox.Dispatcher.BeginInvoke(new Action(() =>
            {
                listBox.ScrollIntoView(listBox.SelectedItem);

                // get the list box item of the selected item
                var lbi = listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as System.Windows.Controls.ListBoxItem;

                if (lbi != null)
                {
                    lbi.Focus();
                }
                else
                {
                    // The item container may not exist yet, so try once more later.
                    listBox.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The selection may have been cleared between the two passes, in which
                        // case nothing is focused.
                        if (listBox.SelectedItem != null)
                        {
                            // get the list box item of the selected item
                            var w = listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as System.Windows.Controls.ListBoxItem;
                            if (w != null)
                                w.Focus();
                            else
                                listBox.Focus();
                        }
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }
}
