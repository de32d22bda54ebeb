/*
 * Carries the inputs for returning stock; unlike IssueStockInfo, the storeroom and manager ids are
 * required ints, and there is no IssueTo or LoginId.
 */
using System;

namespace TellaZa.Common.Bto.IssueStockReturnStock;

public class ReturnStockInfo
{
    public int StoreroomId { get; set; }
    public int StoreroomManagerId { get; set; }
    public int ProductId { get; set; }
    public int? WorkpackId { get; set; }
    public int? WorkpackUserId { get; set; }
    public int? RelatedTransactionId { get; set; }
    public DateTime Date { get; set; }
    public string? Comment { get; set; }
    public int Qty { get; set; }
}
