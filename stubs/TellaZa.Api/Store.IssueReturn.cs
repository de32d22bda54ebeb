// Stand-in for the TellaZa API server's issue and return rules on its database (the real server is not part of this project):
// what a storeroom has on its shelves, taking stock out to someone and taking it back.
using TellaZa.Common.Bto.IssueStockReturnStock;
using TellaZa.Common.Dto;
using TellaZa.Common.Enums;

namespace TellaZa.Api;

public partial class Store
{
    /// <summary>
    /// The storeroom's stocked products as fresh copies (the stored ones stay as they are): single products and
    /// super products with their stocked variants (SuperProduct joined), each stocked product with its Stock.
    /// </summary>
    public List<Product> StockedProducts(int storeroomId)
    {
        var tops = new Dictionary<int, Product>();
        foreach (Stock stock in StoreroomStocks(storeroomId).OrderBy(s => s.ProductId))
        {
            Product leaf = CopyProduct(stock.Product);
            leaf.Stock = CopyStock(stock);
            if (stock.Product.SuperProduct is not Product super)
            {
                tops[leaf.Id] = leaf;
                continue;
            }
            if (!tops.TryGetValue(super.Id, out Product? group))
            {
                group = CopyProduct(super);
                tops[group.Id] = group;
            }
            leaf.SuperProduct = group;
            group.ChildProducts.Add(leaf);
        }
        return tops.Values.OrderBy(p => p.Description).ToList();
    }

    private static Product CopyProduct(Product p) => new()
    {
        Id = p.Id,
        ProductCode = p.ProductCode,
        Description = p.Description,
        AttachmentId = p.AttachmentId,
        Color = p.Color,
        Size = p.Size,
        Embroiderable = p.Embroiderable,
        Price = p.Price,
        PriceCalcType = p.PriceCalcType,
        InStock = p.InStock,
        IsSuperProduct = p.IsSuperProduct,
    };

    private static Stock CopyStock(Stock stock) => new()
    {
        StoreroomId = stock.StoreroomId,
        ProductId = stock.ProductId,
        AlertQty = stock.AlertQty,
        TargetQty = stock.TargetQty,
        CurrentQty = stock.CurrentQty,
        ConsignedQty = stock.ConsignedQty,
        Locked = stock.Locked,
        CreateDt = stock.CreateDt,
        ModifyDt = stock.ModifyDt,
    };

    /// <summary>
    /// What the team member has used this year of a product (a super product: any of its variants) under that
    /// workpack, in any storeroom: the quantities issued less those returned.
    /// </summary>
    public int WorkpackUsage(int teamMemberId, int workpackId, int productId) =>
        Transactions
            .Where(t => t.TransactionTypeId == (int)TransactionType.Issue
                && t.WorkpackUserId == teamMemberId
                && t.WorkpackId == workpackId
                && t.Date.Year == DateTime.Today.Year
                && (t.ProductId == productId || t.Product.SuperProduct?.Id == productId))
            .Sum(t => t.ReturnableQty ?? 0);

    /// <summary>
    /// Issues stock: lowers the storeroom's stock of the product and records the issue.
    /// Without StoreroomId the signed-in login's current storeroom, without LoginId the signed-in login.
    /// Null when issued, else why not.
    /// </summary>
    public string? IssueStock(IssueStockInfo info)
    {
        lock (Sync)
        {
            int? storeroomId = info.StoreroomId ?? CurrentStoreroom?.Id;
            Stock? stock = storeroomId is int srId ? FindStock(srId, info.ProductId) : null;
            if (stock is null)
            {
                return $"Product {info.ProductId} is not stocked in this storeroom.";
            }
            if (info.Qty < 1)
            {
                return "The quantity to issue must be at least 1.";
            }
            if (info.Qty > stock.CurrentQty)
            {
                return $"Not enough stock: {stock.CurrentQty} of {stock.Product.ProductCode} in stock, {info.Qty} asked for.";
            }

            stock.CurrentQty -= info.Qty;
            stock.ModifyDt = DateTime.Now;
            AddTransaction(new Transaction
            {
                TransactionTypeId = (int)TransactionType.Issue,
                StoreroomId = stock.StoreroomId,
                StoreroomManagerId = info.StoreroomManagerId ?? 0,
                ProductId = info.ProductId,
                WorkpackId = info.WorkpackId,
                WorkpackUserId = info.WorkpackUserId,
                Date = info.Date,
                Comment = info.Comment,
                Qty = info.Qty,
                IssueTo = info.IssueTo,
                LoginId = info.LoginId ?? SignedInLoginId ?? 0,
            });
            return null;
        }
    }

    /// <summary>
    /// Takes stock back from an issue of that storeroom (RelatedTransactionId): raises the stock of the issued
    /// product and records the return against the issue, for the same team member and workpack.
    /// Null when returned, else why not.
    /// </summary>
    public string? ReturnStock(ReturnStockInfo info)
    {
        lock (Sync)
        {
            Transaction? issue = info.RelatedTransactionId is int issueId ? FindTransaction(issueId) : null;
            if (issue is null || issue.TransactionTypeId != (int)TransactionType.Issue || issue.StoreroomId != info.StoreroomId)
            {
                return $"There is no issue {info.RelatedTransactionId} in this storeroom.";
            }
            if (info.Qty < 1)
            {
                return "The quantity to return must be at least 1.";
            }
            if (info.Qty > issue.ReturnableQty)
            {
                return $"Only {issue.ReturnableQty} of the {issue.Qty} issued can still be returned.";
            }
            Stock? stock = FindStock(issue.StoreroomId, issue.ProductId);
            if (stock is null)
            {
                return $"{issue.Product.ProductCode} is no longer stocked in this storeroom.";
            }

            stock.CurrentQty += info.Qty;
            stock.ModifyDt = DateTime.Now;
            AddTransaction(new Transaction
            {
                TransactionTypeId = (int)TransactionType.Return,
                StoreroomId = issue.StoreroomId,
                StoreroomManagerId = info.StoreroomManagerId,
                ProductId = issue.ProductId,
                WorkpackId = issue.WorkpackId,
                WorkpackUserId = issue.WorkpackUserId,
                RelatedTransactionId = issue.Id,
                Date = info.Date,
                Comment = info.Comment,
                Qty = info.Qty,
                IssueTo = issue.IssueTo,
                LoginId = SignedInLoginId ?? 0,
            });
            return null;
        }
    }
}
