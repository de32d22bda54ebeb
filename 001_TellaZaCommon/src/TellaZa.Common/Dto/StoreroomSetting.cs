/*
 * One setting value of a storeroom, tied to its definition and readable as an enum through the
 * definition id.
 */
using TellaZa.Common.Enums;

namespace TellaZa.Common.Dto;

public partial class StoreroomSetting
{
    public int StoreroomId { get; set; }

    public int SettingDefId { get; set; }

    /// <summary>
    /// Inside this namespace the bare name StoreroomSettingDef means the Dto class, so the enum
    /// needs the Enums prefix. An id with no enum member still casts without error.
    /// </summary>
    public Enums.StoreroomSettingDef SettingDefEnum => (Enums.StoreroomSettingDef)this.SettingDefId;

    public string Value { get; set; } = null!;

    public bool Locked { get; set; }
    public StoreroomSettingDef SettingDef { get; set; } = null!;
}
