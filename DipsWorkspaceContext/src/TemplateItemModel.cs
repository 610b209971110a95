/*
 * Ribbon item pairing a command with an icon and caption; the ObservableProperty attributes make
 * the CommunityToolkit source generator emit Icon and Caption properties with change notification,
 * which requires the class to be partial.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode.Ribbons;

namespace DipsWorkspaceContext
{
    public partial class TemplateItemModel : ObservableObject
    {
        public RibbonItemStyle ribbonStyle { get; set; } = RibbonItemStyle.Default;

        public TemplateItemModel(IRelayCommand relayCommand, string icon, string caption)
        {
            this.relayCommand = relayCommand;
            this.Icon = icon;
            this.Caption = caption;
        }

        public IRelayCommand relayCommand { get; }

        [ObservableProperty]
        private string icon;

        [ObservableProperty]
        private string caption;
    }
}
