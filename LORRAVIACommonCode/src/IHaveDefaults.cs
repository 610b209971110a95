/*
 * Declares restore_defaults and set_current_defaults for objects that hold default values.
 */
namespace LORRAVIA.CommonCode
{
    public interface IHaveDefaults
    {
        void restore_defaults();
        void set_current_defaults();
    }
}
