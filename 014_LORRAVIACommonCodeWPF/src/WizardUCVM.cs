using System.Collections.ObjectModel;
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

        public WizardUCVM(string title, ObservableCollection<IWizardPageBase> pages)
        {
            Title = title;
            Pages = pages;
        }

        public override string DefaultTitle => "Wizard";

        public ObservableCollection<IWizardPageBase> Pages { get; }

        public bool isResizable { get; set; }

        public double DialogWidth { get; set; } = 600;

        public double DialogHeight { get; set; } = 450;
    }
}
