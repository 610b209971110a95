/*
 * Exposes a read-only title string for any implementing object.
 */
namespace LORRAVIA.CommonCode
{
    public interface ITitleProvider
    {
        string Title { get; }
    }
}
