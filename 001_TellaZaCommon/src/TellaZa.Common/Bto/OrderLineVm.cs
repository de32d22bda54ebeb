/*
 * Holds one order line: product id, code and description, quantity, unit price and line price,
 * with every number nullable.
 */
namespace TellaZa.Common.Bto;

public class OrderLineVm
{
    public int? ProdId { get; set; } = null!;

    public string ProdCode { get; set; } = null!;

    public string ProdDescription { get; set; } = null!;

    public int? Qty { get; set; }

    public int? PricePerUnit { get; set; }

    public int? LinePrice { get; set; }

    /// <summary>
    /// Formats all six fields as one comma-separated line; a null number prints as empty text, e.g.
    /// "Qty: ,".
    /// </summary>
    public override string ToString()
    {
        return $"ProdId: {ProdId}, ProdCode: {ProdCode}, ProdDescription: {ProdDescription}, " +
               $"Qty: {Qty}, PricePerUnit: {PricePerUnit}, LinePrice: {LinePrice}";
    }
}
