/*
 * Holds one product's quantities in one storeroom (current, consigned, alert and target) plus a
 * Locked flag.
 */
namespace TellaZa.Common.Bto;

public class StoreroomProductForSync
{
    public int StoreroomId { get; set; }

    public int ProductId { get; set; }

    public int? AlertQty { get; set; }

    public int? TargetQty { get; set; }

    public int CurrentQty { get; set; }

    public int ConsignedQty { get; set; }

    public bool Locked { get; set; }
}
