/*
 * Records one stock take of a storeroom by a storeroom manager on a given date. It has an optional
 * supervisor login, a comment and a list of per-product count lines.
 */
using System;
using System.Collections.Generic;

namespace TellaZa.Common.Dto;

public class StockTake
{
    public int Id { get; set; }

    public int StoreroomId { get; set; }

    public int StoreroomManagerId { get; set; }

    public DateTime Date { get; set; }

    public int? SupervisorLoginId { get; set; }

    public string Comment { get; set; }

    public virtual ICollection<StockTakeProduct> StockTakeProducts { get; set; } = new List<StockTakeProduct>();
}
