/*
 * Combines a workpack user's record with three issue flags that default to false. The record
 * covers ids, names, role, cost code, inactive state, clothing sizes and creation date.
 */
using System;

namespace TellaZa.Common.Bto;

public class WpUserWithIssueStatus
{
    public int LInstallationId { get; set; }

    public int LWpUserId { get; set; }

    public int? LCustomerId { get; set; }

    public int? LLoginId { get; set; }

    public string? SFirstName { get; set; }

    public string? SLastName { get; set; }

    public string? SRole { get; set; }

    public bool? BWorkpacksEnabled { get; set; }

    public bool? BCatalogueDisabled { get; set; }

    public string? SCostCode { get; set; }

    public bool? BInactive { get; set; }

    public DateTime? BInactiveDate { get; set; }

    public string? SHatSize { get; set; }

    public string? SShirtSize { get; set; }

    public string? STrouserSize { get; set; }

    public string? SShoeSize { get; set; }

    public DateTime? DtCreatedDate { get; set; }

    /// <summary>
    /// HasWorkpack, HasItemsInStoreroomStock and ReadyForIssue are plain settable flags. Nothing
    /// here derives them, and ReadyForIssue is not computed from the other two.
    /// </summary>
    public bool HasWorkpack { get; set; } = false;
    public bool HasItemsInStoreroomStock { get; set; } = false;
    public bool ReadyForIssue { get; set; } = false;

    /// <summary>
    /// Lists every field as label-value pairs. Both dates print as yyyy-MM-dd with the time
    /// dropped, and a null date prints empty. Unlike the other ToString methods here, the text ends
    /// with "\n".
    /// </summary>
    public override string ToString()
    {
        return $"LInstallationId: {LInstallationId}, LWpUserId: {LWpUserId}, LCustomerId: {LCustomerId}, " +
               $"LLoginId: {LLoginId}, SFirstName: {SFirstName}, SLastName: {SLastName}, SRole: {SRole}, " +
               $"BWorkpacksEnabled: {BWorkpacksEnabled}, BCatalogueDisabled: {BCatalogueDisabled}, SCostCode: {SCostCode}, " +
               $"BInactive: {BInactive}, BInactiveDate: {BInactiveDate?.ToString("yyyy-MM-dd")}, SHatSize: {SHatSize}, " +
               $"SShirtSize: {SShirtSize}, STrouserSize: {STrouserSize}, SShoeSize: {SShoeSize}, " +
               $"DtCreatedDate: {DtCreatedDate?.ToString("yyyy-MM-dd")}, " +
               $"HasWorkpack: {HasWorkpack}, HasItemsInStoreroomStock: {HasItemsInStoreroomStock}, ReadyForIssue: {ReadyForIssue}\n";
    }
}
