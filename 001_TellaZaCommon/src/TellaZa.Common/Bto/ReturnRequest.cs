/*
 * Asks to return ReturnQty units against the issue transaction IssueTransactionId, with an
 * optional comment.
 */
namespace TellaZa.Common.Bto;

public class ReturnRequest
{
    public int IssueTransactionId { get; set; }
    public int ReturnQty { get; set; }
    public string? Comment { get; set; }
}
