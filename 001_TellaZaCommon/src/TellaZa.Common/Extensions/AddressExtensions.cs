/*
 * Joins the five address lines of a CustomerAddress into one display string.
 */
using TellaZa.Common.Dto;

namespace TellaZa.Common.Extensions;

public static class AddressExtensions
{
    public static string GetFullAddress(this CustomerAddress address)
    {
        var l = new List<string?>
        {
            address.SAddress1,
            address.SAddress2,
            address.SAddress3,
            address.SAddress4,
            address.SAddress5
        };

        // Null, empty and whitespace-only lines are dropped before joining, so "1 Main St", null
        // and "Springfield" give "1 Main St - Springfield". If every line is blank, the result is
        // an empty string.
        return string.Join(" - ", l.Where(addr => !string.IsNullOrWhiteSpace(addr)));
    }
}
