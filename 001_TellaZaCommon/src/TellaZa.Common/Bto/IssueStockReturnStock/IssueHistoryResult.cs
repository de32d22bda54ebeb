/*
 * Holds one row of issue history: transaction id and status, product, workpack, user name,
 * quantity, date text, approving manager, color, size and a Selected flag.
 */
namespace TellaZa.Common.Bto.IssueStockReturnStock;

public class IssueHistoryResult
{
    public int TransactionId { get; set; }
    public string? WorkpackUserName { get; set; }
    public string? ProductCode { get; set; }

    public int ProductId { get; set; }
    public int? WorkpackId { get; set; }
    public string TransactionStatus { get; set; } = null!;
    public string? DateInfo { get; set; }
    public int Qty { get; set; }
    public string? ApprovedManager { get; set; }
    public string? Color { get; set; }
    public string? Size { get; set; }

    public bool Selected { get; set; }


    /// <summary>
    /// Builds a single comma-separated line of label-value pairs; Color, Size and Selected are not
    /// part of it.
    /// </summary>
    public override string ToString()
    {
        return $"TransactionId: {TransactionId}, WorkpackUserName: {WorkpackUserName}, ProductCode: {ProductCode}, " +
               $"ProductId: {ProductId}, WorkpackId: {WorkpackId}, TransactionStatus: {TransactionStatus}, " +
               $"DateInfo: {DateInfo}, Qty: {Qty}, ApprovedManager: {ApprovedManager}";
    }
}
