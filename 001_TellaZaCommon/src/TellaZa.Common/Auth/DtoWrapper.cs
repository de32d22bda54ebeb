/*
 * Wraps one value of any type in a settable property.
 */
namespace TellaZa.Common.Auth;

public class DtoWrapper<T>
{
    public DtoWrapper(T value)
    {
        Value = value;
    }

    public T Value { get; set; }
}
