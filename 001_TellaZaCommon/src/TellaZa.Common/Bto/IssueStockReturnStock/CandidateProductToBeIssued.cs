/*
 * Describes a product that may be issued, with its workpack, used and allocated quantities,
 * storeroom stock level, color and size. ChildProducts can hold further candidates, so candidates
 * form a tree.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Bto.IssueStockReturnStock;

public class CandidateProductToBeIssued
{
    public int WorkpackItemId { get; set; }
    public string ProductLevel { get; set; } = null!;
    public int ProductId { get; set; }
    public int? SuperProductId { get; set; }
    public string ProductCode { get; set; } = null!;
    public string ProductDescription { get; set; } = null!;
    public int? WorkpackId { get; set; }
    public string WorkpackCode { get; set; } = null!;
    public string WorkpackDescription { get; set; } = null!;
    public int? QtyCurrUsed { get; set; }
    public int? QtyTotallyAllocated { get; set; }
    public int? StoreroomStockLevel { get; set; }
    public string? Color { get; set; }
    public string? Size { get; set; }
    public bool Selected { get; set; }
    /// <summary>
    /// True exactly when WorkpackId is set; it is computed on each read and cannot be assigned.
    /// </summary>
    public bool IsWpProduct => WorkpackId != null;
    public bool ShowChildProducts { get; set; }
    /// <summary>
    /// Starts as an empty list, so code walking the tree can recurse without null checks.
    /// </summary>
    public List<CandidateProductToBeIssued> ChildProducts { get; set; } = new List<CandidateProductToBeIssued>();
}
