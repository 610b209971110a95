/*
 * Header bar item models. The help item gets a generated HelpCommand whose CanHelp check always
 * allows it. Running the command asks the supplied page retriever to open help, passing the
 * retriever itself, and does nothing when no retriever was given.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace LORRAVIA.CommonCode
{
    public abstract class BaseHeaderItemModel : ObservableObject
    {
        /// <summary>
        /// Virtual so that subclasses can compute visibility instead of storing it.
        /// </summary>
        public virtual bool IsVisible { get; set; } = true;
        public string ToolTip { get; set; } = string.Empty;
        public string ResourceKey { get; set; } = string.Empty;
    }

    //Help
    public partial class HelpHeaderItemModel : BaseHeaderItemModel
    {
        public IHelpPageRetriever? helpPageRetriever { get; set; }
        public HelpHeaderItemModel(IHelpPageRetriever? helpPageRetriever)
        {
            ResourceKey = "HelpHeaderItem";
            ToolTip = "Launch online help";
            this.helpPageRetriever = helpPageRetriever;
        }

        public bool CanHelp()
        {
            return true;
        }

        [RelayCommand(CanExecute = "CanHelp")]
        void Help()
        {
            helpPageRetriever?.OpenHelp(helpPageRetriever);
        }
        public string ImageSource { get; set; } = string.Empty;
    }
}
