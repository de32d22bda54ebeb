/*
 * Flat record of a user within an installation with an optional customer and login, a role, a cost
 * code, clothing sizes, a creation date and several flags. Each nullable flag can hold null as a
 * third state apart from false.
 */
using System;

namespace TellaZa.Common.Dto;

public class IsWpUser
{
    public int LInstallationId { get; set; }

    public int LWpUserId { get; set; }

    public int? LCustomerId { get; set; }

    public int? LLoginId { get; set; }

    public string SFirstName { get; set; }

    public string SLastName { get; set; }

    public string SRole { get; set; }

    public bool? BWorkpacksEnabled { get; set; }

    public bool? BCatalogueDisabled { get; set; }

    public string SCostCode { get; set; }

    public bool? BInactive { get; set; }

    public DateTime? BInactiveDate { get; set; }

    public string SHatSize { get; set; }

    public string SShirtSize { get; set; }

    public string STrouserSize { get; set; }

    public string SShoeSize { get; set; }

    public DateTime? DtCreatedDate { get; set; }
}
