/*
 * Computes prices for single order lines and for whole orders.
 */
using TellaZa.Common.Dto;

namespace TellaZa.Common.Extensions;

public static class OrderExtensions
{
    public static decimal GetLinePrice(this OrderLine ol)
    {
        // A null quantity, product or price each count as zero, so Qty 2 at price 4.50 gives 9.00,
        // and a line with no product gives 0.
        return (ol.Qty ?? 0) * (ol.Product?.Price ?? 0);
    }

    public static decimal GetTotalPrice(this Order order)
    {
        return order.OrderLines.Sum(ol => ol.GetLinePrice());
    }
}
