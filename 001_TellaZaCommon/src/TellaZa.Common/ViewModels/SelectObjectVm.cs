/*
 * Pairs any reference-type object with a Selected flag that starts false.
 */
namespace TellaZa.Common.ViewModels;

public class SelectObjectVm<T>
    where T : class
{
    public bool Selected { get; set; }
    public T Object { get; set; }
}
