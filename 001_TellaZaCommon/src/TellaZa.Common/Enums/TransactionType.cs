/*
 * Transaction type ids: Issue is 1, Return is 2 and IssuedThenReturned is 3. Transaction checks
 * its type against Issue.
 */
namespace TellaZa.Common.Enums;

public enum TransactionType
{
    Issue = 1,
    Return = 2,
    IssuedThenReturned = 3
}
