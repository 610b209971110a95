/*
 * A key identified by an integer value and a name.
 */
namespace LORRAVIA.CommonCode.KeyboardShortcuts;
public interface IKeyModel
{
    public int keyVal { get; }
    public string keyName { get; }
}
