/*
 * Lets an element update its own visibility based on a given object.
 */
namespace LORRAVIA.CommonCode.Ribbons;
public interface IContextuallyVisible
{
    void UpdateVisibility(object obj);
}
