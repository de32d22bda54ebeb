/*
 * A custom order with an optional storeroom id, optional Pon text and a list of lines that starts
 * empty.
 */
namespace TellaZa.Common.ViewModels;

public class CustomOrderVm
{
    public int? StoreroomId { get; set; }
    public string? Pon { get; set; }

    public List<CustomOrderLineVm> Lines { get; set; } = [];
}
