/*
 * A project that exposes only its title.
 */
namespace LORRAVIA.CommonCode
{
    public interface IProject
    {
        string Title { get; }
    }
}
