/*
 * One numbered line of an order with an optional product and nullable ordered, back-ordered,
 * supplied and invoiced quantities. OrderExtensions prices the line and counts a null quantity or
 * price as zero.
 */
namespace TellaZa.Common.Dto;

public class OrderLine
{
    public int OrderId { get; set; }

    public int LineNumber { get; set; }

    public int? ProductId { get; set; }

    public decimal? Qty { get; set; }

    public decimal? QtyBackOrdered { get; set; }

    public decimal? QtySupplied { get; set; }

    public decimal? QtyInvoiced { get; set; }

    public string? LineComment1 { get; set; }

    public string? LineComment2 { get; set; }

    public Order Order { get; set; }

    public Product Product { get; set; }
}
