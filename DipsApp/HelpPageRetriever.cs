using System.Diagnostics;
using System.IO;
using LORRAVIA.CommonCode;

namespace DipsApp;

/// <summary>
/// The program's help: pages are HTML files of a Help folder beside the program, named by their
/// key; opening help shows the start page (index.html) with the system's browser.
/// </summary>
public sealed class HelpPageRetriever : IHelpPageRetriever
{
   private static readonly string HelpFolder = Path.Combine(AppContext.BaseDirectory, "Help");

   public string get_help_page(string str) =>
      Path.Combine(HelpFolder, (string.IsNullOrEmpty(str) ? "index" : str) + ".html");

   public bool OpenHelp(IHelpPageRetriever helpPageRetriever)
   {
      string page = helpPageRetriever.get_help_page(string.Empty);
      if (!File.Exists(page))
         return false;
      Process.Start(new ProcessStartInfo(page) { UseShellExecute = true });
      return true;
   }
}
