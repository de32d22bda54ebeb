// Stand-in for the TellaZa API server's issue and return stock endpoints (the real server is not part of this project).
using TellaZa.Common.Bto;
using TellaZa.Common.Bto.IssueStockReturnStock;
using TellaZa.Common.Dto;
using TellaZa.Common.Enums;

namespace TellaZa.Api;

public static class IssueReturnEndpoints
{
    public static IEndpointRouteBuilder MapIssueReturnEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/StoreroomWorkpack/GetStoreroomProducts", GetStoreroomProducts);
        app.MapGet("/StoreroomWorkpack/SearchTeamMembers", SearchTeamMembers);
        app.MapGet("/StoreroomWorkpack/GetTeamMemberProducts", GetTeamMemberProducts);
        app.MapPost("/StoreroomWorkpack/IssueProductToAnonymousUser", IssueProduct);
        app.MapPost("/StoreroomWorkpack/IssueProductsToTeamMember", IssueProduct);
        app.MapGet("/Repo/Branches", GetBranches);
        app.MapGet("/Repo/Workpacks", GetWorkpacks);
        app.MapPost("/TeamMember/AddTeamMember", AddTeamMember);
        app.MapGet("/Transaction/GetIssueHistory", GetIssueHistory);
        app.MapPost("/Transaction/ReturnStock", ReturnStock);
        return app;
    }

    /// <summary>The current storeroom's stocked products, variants under their super product, each with its Stock.</summary>
    private static IResult GetStoreroomProducts(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return ApiResults.WithReferences(store.StockedProducts(storeroom.Id));
        }
    }

    /// <summary>The current customer's team members whose full name contains the search text (any case), with their workpacks.</summary>
    private static IResult SearchTeamMembers(Store store, string? searchString)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            string text = searchString?.Trim() ?? "";
            List<TeamMember> members = store.TeamMembers
                .Where(t => t.CustomerId == storeroom.CustomerId
                    && $"{t.FirstName} {t.LastName}".Contains(text, StringComparison.OrdinalIgnoreCase))
                .OrderBy(t => t.FirstName)
                .ThenBy(t => t.LastName)
                .ToList();
            return ApiResults.WithReferences(members);
        }
    }

    /// <summary>
    /// The current storeroom's stocked products for issuing to the team member: on each product (a super product or
    /// a single product) the member's workpacks that hold it, with the allocation and what the member used this year.
    /// </summary>
    private static IResult GetTeamMemberProducts(Store store, int wpUserId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            TeamMember? member = store.FindTeamMember(wpUserId);
            if (member is null)
            {
                return ApiResults.NotFound($"There is no team member {wpUserId}.");
            }
            List<Product> products = store.StockedProducts(storeroom.Id);
            foreach (Product product in products)
            {
                foreach (Workpack workpack in member.Workpacks)
                {
                    WorkpackItem? item = store.WorkpackItems.FirstOrDefault(i => i.WorkpackId == workpack.Id && i.ProductId == product.Id);
                    if (item is null)
                    {
                        continue;
                    }
                    product.Workpacks.Add(workpack);
                    product.Allocations[workpack.Id] = item.Qty;
                    product.Usages[workpack.Id] = store.WorkpackUsage(member.Id, workpack.Id, product.Id);
                }
            }
            return ApiResults.WithReferences(products);
        }
    }

    /// <summary>Issues stock to anyone by name (IssueProductToAnonymousUser) or to a team member (IssueProductsToTeamMember).</summary>
    private static IResult IssueProduct(Store store, IssueStockInfo info)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out _) is IResult denied)
            {
                return denied;
            }
            return store.IssueStock(info) is string refusal
                ? ApiResults.BadRequest(refusal)
                : Results.Text($"Issued {info.Qty}.");
        }
    }

    /// <summary>The current customer's branches.</summary>
    private static IResult GetBranches(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return ApiResults.WithReferences(store.Branches.Where(b => b.CustomerId == storeroom.CustomerId).ToList());
        }
    }

    /// <summary>The current customer's workpacks.</summary>
    private static IResult GetWorkpacks(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return ApiResults.WithReferences(store.CustomerWorkpacks(storeroom.CustomerId!.Value));
        }
    }

    /// <summary>Adds a team member of the current customer with the chosen branches and workpacks; answers the new Id.</summary>
    private static IResult AddTeamMember(Store store, TeamMember teamMember)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            var member = new TeamMember
            {
                Id = Store.NextId(store.TeamMembers, t => t.Id),
                CustomerId = storeroom.CustomerId,
                FirstName = teamMember.FirstName,
                LastName = teamMember.LastName,
                CostCode = teamMember.CostCode,
                Role = teamMember.Role,
                HatSize = teamMember.HatSize,
                ShirtSize = teamMember.ShirtSize,
                TrouserSize = teamMember.TrouserSize,
                ShoeSize = teamMember.ShoeSize,
                Workpacks = store.CustomerWorkpacks(storeroom.CustomerId!.Value)
                    .Where(w => teamMember.Workpacks.Any(chosen => chosen.Id == w.Id))
                    .ToList(),
                Branches = store.Branches
                    .Where(b => b.CustomerId == storeroom.CustomerId && teamMember.Branches.Any(chosen => chosen.Id == b.Id))
                    .ToList(),
            };
            store.TeamMembers.Add(member);
            return Results.Json(member.Id);
        }
    }

    /// <summary>
    /// The issues of the past month in the current storeroom (of that team member), newest first, each with its
    /// Product and its returns, so that ReturnedQty and ReturnableQty count.
    /// </summary>
    private static IResult GetIssueHistory(Store store, int? teamMemberId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            DateTime since = DateTime.Now.AddMonths(-1);
            List<Transaction> issues = store.Transactions
                .Where(t => t.TransactionTypeId == (int)TransactionType.Issue
                    && t.StoreroomId == storeroom.Id
                    && t.Date >= since
                    && (teamMemberId is null || t.WorkpackUserId == teamMemberId))
                .OrderByDescending(t => t.Date)
                .Select(ServedTransaction)
                .ToList();
            return ApiResults.WithReferences(issues);
        }
    }

    /// <summary>A copy of the transaction without its storeroom, manager and login, with copies of its returns.</summary>
    private static Transaction ServedTransaction(Transaction t) => new()
    {
        Id = t.Id,
        TransactionTypeId = t.TransactionTypeId,
        StoreroomId = t.StoreroomId,
        StoreroomManagerId = t.StoreroomManagerId,
        ProductId = t.ProductId,
        WorkpackId = t.WorkpackId,
        WorkpackUserId = t.WorkpackUserId,
        RelatedTransactionId = t.RelatedTransactionId,
        Date = t.Date,
        Comment = t.Comment,
        Qty = t.Qty,
        IssueTo = t.IssueTo,
        LoginId = t.LoginId,
        Product = t.Product,
        Workpack = t.Workpack,
        TeamMember = t.TeamMember,
        InverseRelatedTransactions = t.InverseRelatedTransactions.Select(ServedTransaction).ToList(),
    };

    /// <summary>Returns stock from an issue of the current storeroom; 400 with the reason when refused.</summary>
    private static IResult ReturnStock(Store store, ReturnRequest request)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            var info = new ReturnStockInfo
            {
                StoreroomId = storeroom.Id,
                StoreroomManagerId = store.CurrentManagerRow?.Id ?? 0,
                ProductId = store.FindTransaction(request.IssueTransactionId)?.ProductId ?? 0,
                RelatedTransactionId = request.IssueTransactionId,
                Date = DateTime.Now,
                Comment = request.Comment,
                Qty = request.ReturnQty,
            };
            return store.ReturnStock(info) is string refusal
                ? ApiResults.BadRequest(refusal)
                : Results.Text($"Returned {request.ReturnQty}.");
        }
    }
}
