/*
 * Carries one customer address as five free-text lines plus post code and optional country and
 * freight region ids.
 */
using TellaZa.Common.Extensions;

namespace TellaZa.Common.Dto;

public class CustomerAddress
{
    public int LCustomerId { get; set; }

    public int LCustomerAddressId { get; set; }

    public string? SAddressCode { get; set; }

    public string? SAddress1 { get; set; }

    public string? SAddress2 { get; set; }

    public string? SAddress3 { get; set; }

    public string? SAddress4 { get; set; }

    public string? SAddress5 { get; set; }

    public string? SPostCode { get; set; }

    public int? LCountryId { get; set; }

    public int? LFreightRegionId { get; set; }

    /// <summary>
    /// Built again from the five address lines by GetFullAddress on every read and never stored, so
    /// it follows any change to those lines.
    /// </summary>
    public string FullAddress => this.GetFullAddress();
}
