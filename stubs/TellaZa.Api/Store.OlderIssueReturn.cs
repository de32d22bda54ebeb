// Stand-in for the TellaZa API server's queries behind the older issue and return pages (the real server is not part of this project):
// the storeroom's stock status, the products that can be issued, the team members found by name and the issue history.
using System.Globalization;
using TellaZa.Common.Bto;
using TellaZa.Common.Bto.IssueStockReturnStock;
using TellaZa.Common.Dto;
using TellaZa.Common.Enums;

namespace TellaZa.Api;

public partial class Store
{
    /// <summary>"Product Emtpy" (no stock rows), "Product Ready Qty 0" (all quantities 0), else "Product Ready".</summary>
    public string StockStatus(int storeroomId)
    {
        List<Stock> stocks = StoreroomStocks(storeroomId);
        if (stocks.Count == 0)
        {
            return "Product Emtpy";
        }
        return stocks.All(s => s.CurrentQty == 0) ? "Product Ready Qty 0" : "Product Ready";
    }

    /// <summary>
    /// The storeroom's stocked products to issue to anyone: one row per super product (a single product is its own
    /// only child) with the first workpack that holds it, the stocked variants as children with their stock level.
    /// </summary>
    public List<CandidateProductToBeIssued> AnonymousCandidates(int storeroomId) =>
        StockedProducts(storeroomId)
            .Select(top =>
            {
                Workpack? workpack = FindProduct(top.Id)!.Workpacks.OrderBy(w => w.Id).FirstOrDefault();
                List<Product> leaves = top.ChildProducts.Count > 0 ? top.ChildProducts.ToList() : [top];
                return Candidate(top, workpack, leaves.Select(leaf => Candidate(leaf, workpack, [])).ToList());
            })
            .ToList();

    /// <summary>
    /// The products of the team member's workpacks, one row per workpack and product, every variant as a child with
    /// what the member used of the product this year under that workpack, its allocation and the storeroom's
    /// stock level (null when not stocked here).
    /// </summary>
    public List<CandidateProductToBeIssued> TeamMemberCandidates(int storeroomId, TeamMember member)
    {
        var rows = new List<CandidateProductToBeIssued>();
        foreach (Workpack workpack in member.Workpacks)
        {
            foreach (WorkpackItem item in WorkpackItems.Where(i => i.WorkpackId == workpack.Id))
            {
                Product product = FindProduct(item.ProductId)!;
                int used = WorkpackUsage(member.Id, workpack.Id, product.Id);
                List<Product> leaves = product.ChildProducts.Count > 0 ? product.ChildProducts.ToList() : [product];
                List<CandidateProductToBeIssued> children = leaves
                    .Select(leaf => Candidate(leaf, workpack, [], item, used, FindStock(storeroomId, leaf.Id)?.CurrentQty))
                    .ToList();
                rows.Add(Candidate(product, workpack, children, item, used));
            }
        }
        return rows;
    }

    private static CandidateProductToBeIssued Candidate(Product product, Workpack? workpack, List<CandidateProductToBeIssued> children,
        WorkpackItem? item = null, int? used = null, int? stockLevel = null) => new()
    {
        WorkpackItemId = item?.Id ?? 0,
        ProductLevel = children.Count > 0 ? "SuperProduct" : "ChildProduct",
        ProductId = product.Id,
        SuperProductId = product.SuperProduct?.Id,
        ProductCode = product.ProductCode!,
        ProductDescription = product.Description!,
        WorkpackId = workpack?.Id,
        WorkpackCode = workpack?.Code!,
        WorkpackDescription = workpack?.Description!,
        QtyCurrUsed = used,
        QtyTotallyAllocated = item?.Qty,
        StoreroomStockLevel = stockLevel ?? product.Stock?.CurrentQty,
        Color = product.Color,
        Size = product.Size,
        ChildProducts = children,
    };

    /// <summary>
    /// The customer's team members whose first or last name begins with the text (any case): whether they have a
    /// workpack, whether the storeroom stocks anything of their workpacks, and whether any of it is in stock.
    /// </summary>
    public List<WpUserWithIssueStatus> TeamMembersByName(Storeroom storeroom, string beginPartial) =>
        TeamMembers
            .Where(t => t.CustomerId == storeroom.CustomerId
                && ((t.FirstName ?? "").StartsWith(beginPartial, StringComparison.OrdinalIgnoreCase)
                    || (t.LastName ?? "").StartsWith(beginPartial, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(t => t.FirstName)
            .ThenBy(t => t.LastName)
            .Select(t =>
            {
                List<Stock> stocks = StoreroomStocks(storeroom.Id)
                    .Where(s => WorkpackItems.Any(i => t.Workpacks.Any(w => w.Id == i.WorkpackId)
                        && (i.ProductId == s.ProductId || i.ProductId == s.Product.SuperProduct?.Id)))
                    .ToList();
                return new WpUserWithIssueStatus
                {
                    LInstallationId = storeroom.InstallationId,
                    LWpUserId = t.Id,
                    LCustomerId = t.CustomerId,
                    LLoginId = t.LoginId,
                    SFirstName = t.FirstName,
                    SLastName = t.LastName,
                    SRole = t.Role,
                    SCostCode = t.CostCode,
                    SHatSize = t.HatSize,
                    SShirtSize = t.ShirtSize,
                    STrouserSize = t.TrouserSize,
                    SShoeSize = t.ShoeSize,
                    HasWorkpack = t.Workpacks.Count > 0,
                    HasItemsInStoreroomStock = stocks.Count > 0,
                    ReadyForIssue = stocks.Any(s => s.CurrentQty > 0),
                };
            })
            .ToList();

    /// <summary>
    /// The storeroom's issues to anyone (no team member given) or to that team member, with their returns, newest
    /// first. An issue that can still be returned is "Issued" with the quantity still out, one fully returned
    /// "IssuedThenReturned" with the quantity issued, a return "Returned" with the quantity returned.
    /// </summary>
    public List<IssueHistoryResult> IssueHistory(int storeroomId, int? teamMemberId) =>
        Transactions
            .Where(t => t.StoreroomId == storeroomId
                && (t.TransactionTypeId == (int)TransactionType.Issue ? t : t.RelatedTransaction) is Transaction issue
                && issue.TransactionTypeId == (int)TransactionType.Issue
                && issue.WorkpackUserId == teamMemberId)
            .OrderByDescending(t => t.Date)
            .Select(t => new IssueHistoryResult
            {
                TransactionId = t.Id,
                WorkpackUserName = t.TeamMember is TeamMember member ? $"{member.FirstName} {member.LastName}" : t.IssueTo,
                ProductCode = t.Product.ProductCode,
                ProductId = t.ProductId,
                WorkpackId = t.WorkpackId,
                TransactionStatus = t.TransactionTypeId != (int)TransactionType.Issue ? "Returned"
                    : t.ReturnableQty > 0 ? "Issued" : "IssuedThenReturned",
                DateInfo = t.Date.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                Qty = t.TransactionTypeId == (int)TransactionType.Issue && t.ReturnableQty > 0 ? t.ReturnableQty.Value : t.Qty,
                ApprovedManager = t.Manager?.Name,
                Color = t.Product.Color,
                Size = t.Product.Size,
            })
            .ToList();
}
