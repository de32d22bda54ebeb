/*
 * Holds an order header with its lines and any replenishment orders tied to it.
 */
using System.Linq;

namespace TellaZa.Common.Dto;

public class Order
{
    public int Id { get; set; }

    public int CustomerId { get; set; }

    public DateTime? OrderDate { get; set; }

    public string OrderNumber { get; set; }
    public ICollection<ReplenishmentOrder>? ReplenishmentOrders { get; set; }

    /// <summary>
    /// Null when the collection is null or empty; with several entries, the collection's own order
    /// decides which comes first.
    /// </summary>
    public ReplenishmentOrder? ReplenishmentOrder => ReplenishmentOrders?.FirstOrDefault();
    public ICollection<OrderLine> OrderLines { get; set; } = new List<OrderLine>();
}
