/*
 * A named object whose visibility can be read and set.
 */
namespace LORRAVIA.CommonCode;
public interface IVisibilityObject
{
    bool IsVisible { get; set; }
    string Name { get; }
}
