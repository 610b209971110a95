// Stands in for DevExpress.Xpf.Controls' Wizard: a WPF Selector that shows its selected page with
// Back, Next, Finish and Cancel buttons (template in Themes/Generic.xaml). Each page container
// says which buttons it shows and allows, and may name the page that Next goes to.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Controls
{
    public class Wizard : Selector
    {
        private static readonly DependencyPropertyKey SelectedPagePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(SelectedPage), typeof(WizardPage), typeof(Wizard), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedPageProperty = SelectedPagePropertyKey.DependencyProperty;

        private readonly Stack<object> _history = new Stack<object>();
        private bool _navigatingBack;

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        /// <summary>Raised before moving forward; setting Cancel keeps the current page.</summary>
        public event CancelEventHandler? Next;

        /// <summary>Raised when Finish is pressed; unless cancelled, the wizard's window then closes.</summary>
        public event CancelEventHandler? Finish;

        /// <summary>The container of the selected page.</summary>
        public WizardPage? SelectedPage => (WizardPage?)GetValue(SelectedPageProperty);

        protected override DependencyObject GetContainerForItemOverride() => new WizardPage();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is WizardPage;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Hook("PART_Back", (_, _) => GoBack());
            Hook("PART_Next", (_, _) => GoForward());
            Hook("PART_Finish", (_, _) => DoFinish());
            Hook("PART_Cancel", (_, _) => Window.GetWindow(this)?.Close());
        }

        private void Hook(string part, RoutedEventHandler handler)
        {
            if (GetTemplateChild(part) is ButtonBase button)
                button.Click += handler;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!_navigatingBack)
            {
                foreach (object old in e.RemovedItems)
                    _history.Push(old);
            }
            UpdateSelectedPage();
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // The first page is shown unless the selection is bound, and so left to the view model.
            if (SelectedIndex < 0 && Items.Count > 0 && !System.Windows.Data.BindingOperations.IsDataBound(this, SelectedItemProperty))
                SelectedIndex = 0;
        }

        private void UpdateSelectedPage()
        {
            // The container may not exist until the items are generated; then this runs again.
            var page = SelectedIndex < 0 ? null : ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as WizardPage;
            if (page == null && SelectedIndex >= 0)
            {
                ItemContainerGenerator.StatusChanged -= OnGeneratorStatusChanged;
                ItemContainerGenerator.StatusChanged += OnGeneratorStatusChanged;
            }
            SetValue(SelectedPagePropertyKey, page);
        }

        private void OnGeneratorStatusChanged(object? sender, System.EventArgs e)
        {
            if (ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                ItemContainerGenerator.StatusChanged -= OnGeneratorStatusChanged;
                UpdateSelectedPage();
            }
        }

        /// <summary>Goes to the page's NextPage when it names one, else to the following page.</summary>
        private void GoForward()
        {
            var args = new CancelEventArgs();
            Next?.Invoke(this, args);
            if (args.Cancel)
                return;
            object? target = SelectedPage?.NextPage;
            if (target != null && Items.Contains(target))
                SelectedItem = target;
            else if (SelectedIndex + 1 < Items.Count)
                SelectedIndex++;
        }

        /// <summary>Returns to the page shown before this one.</summary>
        private void GoBack()
        {
            object? previous = _history.Count > 0 ? _history.Pop() : (SelectedIndex > 0 ? Items[SelectedIndex - 1] : null);
            if (previous == null)
                return;
            _navigatingBack = true;
            try
            {
                SelectedItem = previous;
            }
            finally
            {
                _navigatingBack = false;
            }
        }

        private void DoFinish()
        {
            var args = new CancelEventArgs();
            Finish?.Invoke(this, args);
            if (!args.Cancel)
                Window.GetWindow(this)?.Close();
        }
    }

    /// <summary>
    /// The container of one wizard page: its Header, which buttons it shows and allows, and the
    /// page that Next goes to.
    /// </summary>
    public class WizardPage : HeaderedContentControl
    {
        public static readonly DependencyProperty AllowBackProperty = Register(nameof(AllowBack), true);
        public static readonly DependencyProperty AllowNextProperty = Register(nameof(AllowNext), true);
        public static readonly DependencyProperty AllowFinishProperty = Register(nameof(AllowFinish), true);
        public static readonly DependencyProperty AllowCancelProperty = Register(nameof(AllowCancel), true);
        public static readonly DependencyProperty ShowBackProperty = Register(nameof(ShowBack), true);
        public static readonly DependencyProperty ShowNextProperty = Register(nameof(ShowNext), true);
        public static readonly DependencyProperty ShowFinishProperty = Register(nameof(ShowFinish), true);
        public static readonly DependencyProperty ShowCancelProperty = Register(nameof(ShowCancel), true);

        public static readonly DependencyProperty NextPageProperty =
            DependencyProperty.Register(nameof(NextPage), typeof(object), typeof(WizardPage));

        static WizardPage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardPage), new FrameworkPropertyMetadata(typeof(WizardPage)));
        }

        private static DependencyProperty Register(string name, bool defaultValue) =>
            DependencyProperty.Register(name, typeof(bool), typeof(WizardPage), new PropertyMetadata(defaultValue));

        public bool AllowBack { get => (bool)GetValue(AllowBackProperty); set => SetValue(AllowBackProperty, value); }
        public bool AllowNext { get => (bool)GetValue(AllowNextProperty); set => SetValue(AllowNextProperty, value); }
        public bool AllowFinish { get => (bool)GetValue(AllowFinishProperty); set => SetValue(AllowFinishProperty, value); }
        public bool AllowCancel { get => (bool)GetValue(AllowCancelProperty); set => SetValue(AllowCancelProperty, value); }
        public bool ShowBack { get => (bool)GetValue(ShowBackProperty); set => SetValue(ShowBackProperty, value); }
        public bool ShowNext { get => (bool)GetValue(ShowNextProperty); set => SetValue(ShowNextProperty, value); }
        public bool ShowFinish { get => (bool)GetValue(ShowFinishProperty); set => SetValue(ShowFinishProperty, value); }
        public bool ShowCancel { get => (bool)GetValue(ShowCancelProperty); set => SetValue(ShowCancelProperty, value); }

        public object NextPage
        {
            get => GetValue(NextPageProperty);
            set => SetValue(NextPageProperty, value);
        }
    }
}
