/*
 * Holds the stock of one product in one storeroom: current and consigned counts, optional alert
 * and target levels, a lock flag, and create, modify and delete timestamps.
 */
using System;

namespace TellaZa.Common.Dto;

public class Stock
{
    public int StoreroomId { get; set; }

    public int ProductId { get; set; }

    public int? AlertQty { get; set; }

    public int? TargetQty { get; set; }

    public int CurrentQty { get; set; }

    public int ConsignedQty { get; set; }

    public bool Locked { get; set; }

    public DateTime CreateDt { get; set; }

    public DateTime? ModifyDt { get; set; }

    public DateTime? DeleteDt { get; set; }

    public Product Product { get; set; }
}
