namespace LORRAVIA.CommonCode;

/// <summary>
///     A dynamic value that can be written.
///     Useful for when in between another dynamic and a third part.
/// </summary>
/// <typeparam name="T"></typeparam>
public class WriteableDynamicValue<T> : DynamicValue<T>
{
    private T value;

    public WriteableDynamicValue(T initialVal)
    {
        value = initialVal;
    }

    public T Value
    {
        get => value;
        // Raises ValueChanged on every assignment, even when the new value equals the old one.
        set
        {
            this.value = value;
            ValueChanged?.Invoke(Value);
        }
    }

    public event Action<T> ValueChanged;
}
