/*
 * Dialog view model holding one editable integer seed, set from the caller's value. The
 * ObservableProperty attribute generates the Seed property and its change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.BaecherDFNWizard
{
    public partial class EditRandomSeedDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        public override string DefaultTitle => "Edit random seed";

        [ObservableProperty]
        private int seed;

        public EditRandomSeedDialogVM(int initialSeed)
        {
            this.Seed = initialSeed;
        }
    }
}
