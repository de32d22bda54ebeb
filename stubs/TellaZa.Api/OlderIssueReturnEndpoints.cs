// Stand-in for the TellaZa API server's endpoints behind the older issue and return pages
// (/issuestock, /issuestockworkpack, /returnstock, /returnstockworkpack; the real server is not part of this project).
// Issuing to anyone or to a team member goes through IssueReturnEndpoints; the rules are Store.IssueStock and Store.ReturnStock.
using TellaZa.Common.Bto.IssueStockReturnStock;
using TellaZa.Common.Dto;

namespace TellaZa.Api;

public static class OlderIssueReturnEndpoints
{
    public static IEndpointRouteBuilder MapOlderIssueReturnEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/StoreroomStock/GetStockStatus", GetStockStatus);
        app.MapGet("/StoreroomWorkpack/CandidateProdSearch_AnonymousUser", CandidateProdSearchAnonymousUser);
        app.MapGet("/StoreroomWorkpack/WpUserSearchByName", WpUserSearchByName);
        app.MapGet("/StoreroomWorkpack/CandidateProdSearch", CandidateProdSearch);
        app.MapGet("/StoreroomWorkpack/IssueHistoryQuery_AnonymousUser", IssueHistoryQueryAnonymousUser);
        app.MapGet("/StoreroomWorkpack/IssueHistoryQuery", IssueHistoryQuery);
        app.MapPost("/StoreroomWorkpack/ReturnProductFromAnonymousUser", ReturnProduct);
        app.MapPost("/StoreroomWorkpack/ReturnProductsFromTeamMember", ReturnProduct);
        return app;
    }

    /// <summary>Whether the storeroom has products and whether any of them is in stock, as text.</summary>
    private static IResult GetStockStatus(Store store, int srId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return Results.Text(store.StockStatus(storeroom.Id));
        }
    }

    /// <summary>The storeroom's stocked products to issue to anyone, variants under their super product.</summary>
    private static IResult CandidateProdSearchAnonymousUser(Store store, int srId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return Results.Json(store.AnonymousCandidates(storeroom.Id));
        }
    }

    /// <summary>The storeroom customer's team members whose first or last name begins with the text, with their issue status.</summary>
    private static IResult WpUserSearchByName(Store store, int srId, string? beginPartial)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return Results.Json(store.TeamMembersByName(storeroom, beginPartial?.Trim() ?? ""));
        }
    }

    /// <summary>The products of the team member's workpacks with their usage, allocation and stock level here.</summary>
    private static IResult CandidateProdSearch(Store store, int srId, int wpUserId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            TeamMember? member = store.FindTeamMember(wpUserId);
            if (member is null || member.CustomerId != storeroom.CustomerId)
            {
                return ApiResults.NotFound($"There is no team member {wpUserId}.");
            }
            return Results.Json(store.TeamMemberCandidates(storeroom.Id, member));
        }
    }

    /// <summary>The storeroom's issues to anyone (not to team members) and their returns.</summary>
    private static IResult IssueHistoryQueryAnonymousUser(Store store, int srId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return Results.Json(store.IssueHistory(storeroom.Id, teamMemberId: null));
        }
    }

    /// <summary>The storeroom's issues to the team member and their returns.</summary>
    private static IResult IssueHistoryQuery(Store store, int srId, int wpUserId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return Results.Json(store.IssueHistory(storeroom.Id, wpUserId));
        }
    }

    /// <summary>Takes stock back from an issue (RelatedTransactionId) of the storeroom; 400 with the reason when refused.</summary>
    private static IResult ReturnProduct(Store store, ReturnStockInfo info)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, info.StoreroomId, out _) is IResult denied)
            {
                return denied;
            }
            return store.ReturnStock(info) is string refusal
                ? ApiResults.BadRequest(refusal)
                : Results.Text($"Returned {info.Qty}.");
        }
    }
}
