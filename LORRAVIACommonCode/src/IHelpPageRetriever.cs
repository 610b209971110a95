/*
 * Maps a string to a help page and opens help through a given retriever.
 */
namespace LORRAVIA.CommonCode
{
    public interface IHelpPageRetriever
    {
        string get_help_page(string str);

        bool OpenHelp(IHelpPageRetriever helpPageRetriever);
    }
}
