using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// A wizard dialog: its pages, in order, and the page shown. WizardUC shows it and moves
    /// between the pages.
    /// </summary>
    public partial class WizardUCVM : DialogViewModelBase, IResizableDialogViewModel
    {
        [ObservableProperty]
        private IWizardPageBase? selectedItem;

        /// <summary>
        /// The first page is shown unless the caller selects another.
        /// </summary>
        public WizardUCVM(string title, ObservableCollection<IWizardPageBase> pages)
        {
            Title = title;
            Pages = pages;
            selectedItem = pages.FirstOrDefault();
        }

        public override string DefaultTitle => "Wizard";

        public ObservableCollection<IWizardPageBase> Pages { get; }

        public bool isResizable { get; set; }

        public double DialogWidth { get; set; } = 600;

        public double DialogHeight { get; set; } = 450;

        /// <summary>
        /// The wizard's Next: the page shown may keep the wizard on it (IWizardNext); otherwise the
        /// page it names (GoToPage), or else the one after it, is shown. False when the page kept it.
        /// </summary>
        public bool Next()
        {
            var e = new CancelEventArgs();
            (SelectedItem as IWizardNext)?.OnGoForward(e);
            if (e.Cancel)
                return false;
            int index = SelectedItem is null ? -1 : Pages.IndexOf(SelectedItem);
            if (SelectedItem?.GoToPage is IWizardPageBase target && Pages.Contains(target))
                SelectedItem = target;
            else if (index + 1 < Pages.Count)
                SelectedItem = Pages[index + 1];
            return true;
        }

        /// <summary>
        /// The wizard's Finish: the page shown finishes (IWizardFinish) and may refuse. True when
        /// the wizard may close.
        /// </summary>
        public bool Finish()
        {
            var e = new CancelEventArgs();
            (SelectedItem as IWizardFinish)?.OnFinish(e);
            return !e.Cancel;
        }
    }
}
