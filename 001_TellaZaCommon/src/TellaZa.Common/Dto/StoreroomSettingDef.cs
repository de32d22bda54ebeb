/*
 * Defines one storeroom setting: key, label, hint, display order, data type, unit, options JSON,
 * default value and default lock, and an optional integer range.
 */
namespace TellaZa.Common.Dto;

public partial class StoreroomSettingDef
{
    public int Id { get; set; }

    public string Key { get; set; } = null!;

    public int? Order { get; set; }

    public string? Label { get; set; }

    public string? Hint { get; set; }

    public string DataType { get; set; } = null!;

    public string? Unit { get; set; }

    public string? OptionsJson { get; set; }

    public string DefaultValue { get; set; } = null!;

    public bool DefaultLocked { get; set; }

    /// <summary>
    /// MinValue and MaxValue are both nullable, so either bound may be absent.
    /// </summary>
    public int? MinValue { get; set; }

    public int? MaxValue { get; set; }
}
