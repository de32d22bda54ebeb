/*
 * Records one stock movement: its type id, storeroom, manager, product, optional workpack and
 * user, quantity, date and login, with navigation to related entities. An issue's related
 * transactions sit in InverseRelatedTransactions, and the two computed quantities are summed from
 * that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TellaZa.Common.Dto;

public partial class Transaction
{
    public int Id { get; set; }

    public int TransactionTypeId { get; set; }

    public int StoreroomId { get; set; }

    public int StoreroomManagerId { get; set; }

    public int ProductId { get; set; }

    public int? WorkpackId { get; set; }

    public int? WorkpackUserId { get; set; }

    public int? RelatedTransactionId { get; set; }

    public DateTime Date { get; set; }

    public string? Comment { get; set; }

    public int Qty { get; set; }

    public string? IsWpWorkpackItemUserStatQtyModifyLog { get; set; }

    public string? IsSrStoreroomStockQtyModifyLog { get; set; }

    public string? IssueTo { get; set; }

    public int LoginId { get; set; }

    public virtual Storeroom Storeroom { get; set; } = null!;
    public virtual StoreroomManager Manager { get; set; } = null!;
    public virtual Product Product { get; set; } = null!;
    public virtual Transaction? RelatedTransaction { get; set; }
    /// <summary>
    /// Null for any type but Issue. Otherwise it is the sum of Qty over InverseRelatedTransactions,
    /// which is 0 when that list is empty.
    /// </summary>
    public int? ReturnedQty
    {
        get
        {
            if (TransactionTypeId != (int)Enums.TransactionType.Issue) { return null; }
            return InverseRelatedTransactions.Sum(t => t.Qty);
        }
    }

    /// <summary>
    /// Also null unless the type is Issue; otherwise it is Qty minus the returned sum. For example,
    /// Qty 10 with related quantities 3 and 2 gives 5. Every entry is summed whatever its type, and
    /// while the list is empty the result equals Qty.
    /// </summary>
    public int? ReturnableQty {
        get
        {
            if (TransactionTypeId != (int)Enums.TransactionType.Issue) { return null; }
            int returnedQty = InverseRelatedTransactions.Sum(t => t.Qty);
            return this.Qty - returnedQty;

        }
    }
    public virtual ICollection<Transaction> InverseRelatedTransactions { get; set; } = new List<Transaction>();

    public virtual Workpack? Workpack { get; set; } = null!;
    public virtual TeamMember? TeamMember { get; set; }
    public virtual Login Login { get; set; } = null!;

}
