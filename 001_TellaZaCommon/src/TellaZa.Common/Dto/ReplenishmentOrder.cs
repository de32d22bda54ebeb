/*
 * Records a replenishment order for one storeroom, linked to an order and optionally to an
 * invoice, with type, status, purchase order number and dates.
 */
using System;

namespace TellaZa.Common.Dto;

public class ReplenishmentOrder
{
    public int InstallationId { get; set; }

    public int Id { get; set; }

    public string Type { get; set; }

    /// <summary>
    /// The DateOnly fields hold no time of day. ActualArriveDate stays null until it is set.
    /// </summary>
    public DateOnly OriginalDueDate { get; set; }

    public DateOnly DueDate { get; set; }

    public DateOnly? ActualArriveDate { get; set; }

    public string Status { get; set; }

    public int OrderId { get; set; }

    public int? InvoiceId { get; set; }

    public int StoreroomId { get; set; }

    public string PurchaseOrderNumber { get; set; }

    public Storeroom Storeroom { get; set; }

    public Order Order { get; set; }
}
