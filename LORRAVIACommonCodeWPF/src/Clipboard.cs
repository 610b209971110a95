/*
 * Implements the shared clipboard interface by forwarding clearing, text and formatted data
 * straight to the WPF system clipboard, with no checks of its own.
 */
namespace LORRAVIA.CommonCode_WPF
{
    public class Clipboard : LORRAVIA.CommonCode.IClipboard
    {
        public void Clear()
        {
            System.Windows.Clipboard.Clear();
        }

        public void SetText(string text)
        {
            System.Windows.Clipboard.SetText(text);
        }

        public void SetData(string format, object obj)
        {
            System.Windows.Clipboard.SetData(format, obj);
        }
    }
}
