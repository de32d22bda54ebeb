/*
 * Collects per-customer storeroom counts: storerooms and managers, orders by kind, stock levels,
 * items issued and returned, stock takes and emails sent.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Bto;

public class StoreroomStatisticBto
{
    /// <summary>
    /// Printed by ToString under the label "Customer Nickname".
    /// </summary>
    public string CustomerName { get; set; } = null!;

    public int StoreroomCount { get; set; }

    // number of manager
    public int StoreroomManagerCount { get; set; }
    public int TotalReplenishmentOrders { get; set; }

    public int TotalCustomOrders { get; set; }

    public int TotalQueueOrders { get; set; }

    public int TotalItemsInStock { get; set; }

    public int LowStockItemCount { get; set; }

    public int OverflowStockItemCount { get; set; }

    public int TotalItemsIssued { get; set; }

    public int TotalItemsIssuedNotReturned { get; set; }

    public int TotalItemsReturned { get; set; }

    public int TotalStockTakes { get; set; }

    public int TotalEmailsSent { get; set; }

    /// <summary>
    /// Writes one label-value pair per line, fourteen lines in all. Lines are joined with "\n"
    /// rather than the platform line ending, and the last line has no newline. For example, the
    /// second line reads "Storeroom Count: 3".
    /// </summary>
    public override string ToString()
    {
        return $"Customer Nickname: {CustomerName}\n" +
               $"Storeroom Count: {StoreroomCount}\n" +
               $"Storeroom Manager Count: {StoreroomManagerCount}\n" +
               $"Total Replenishment Orders: {TotalReplenishmentOrders}\n" +
               $"Total Custom Orders: {TotalCustomOrders}\n" +
               $"Total Queue Orders: {TotalQueueOrders}\n" +
               $"Total Items In Stock: {TotalItemsInStock}\n" +
               $"Low Stock Item Count: {LowStockItemCount}\n" +
               $"Overflow Stock Item Count: {OverflowStockItemCount}\n" +
               $"Total Items Issued: {TotalItemsIssued}\n" +
               $"Total Items Issued Not Returned: {TotalItemsIssuedNotReturned}\n" +
               $"Total Items Returned: {TotalItemsReturned}\n" +
               $"Total Stock Takes: {TotalStockTakes}\n" +
               $"Total Emails Sent: {TotalEmailsSent}";
    }
}
