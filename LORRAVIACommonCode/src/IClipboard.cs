/*
 * Clipboard abstraction: clear it, put text, or put data under a format name.
 */
namespace LORRAVIA.CommonCode
{
    public interface IClipboard
    {
        void Clear();
        void SetText(string text);
        void SetData(string format, object obj);
    }
}
