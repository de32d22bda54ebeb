/*
 * One choice for a storeroom setting: the stored value, a display label and an optional hint.
 */
namespace TellaZa.Common.ViewModels;

public class SettingOptionVm
{
    public string Value { get; set; }
    public string Label { get; set; }
    public string? Hint { get; set; }
}
