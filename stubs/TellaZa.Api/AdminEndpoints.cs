// Stand-in for the TellaZa API server's customer and storeroom endpoints used by the admin pages
// (the real server is not part of this project).
using TellaZa.Common;
using TellaZa.Common.Bto;
using TellaZa.Common.Dto;
using TellaZa.Common.Enums;

namespace TellaZa.Api;

public static class AdminEndpoints
{
    public static IEndpointRouteBuilder MapAdminEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/Customer/SearchCustomers", SearchCustomers);
        app.MapGet("/Storeroom/GetCustomerStorerooms", GetCustomerStorerooms);
        app.MapGet("/Storeroom/GetStoreroomStatisticInfo", GetStoreroomStatisticInfo);
        return app;
    }

    /// <summary>Customers whose name or code contains the search text (any case); all of them for none.</summary>
    private static IResult SearchCustomers(Store store, string? searchString)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireAdmin(store) is IResult denied)
            {
                return denied;
            }
            string text = searchString?.Trim() ?? "";
            List<Customer> customers = store.Customers
                .Where(c => c.Name.Contains(text, StringComparison.OrdinalIgnoreCase)
                    || c.CustomerCode.Contains(text, StringComparison.OrdinalIgnoreCase))
                .OrderBy(c => c.Name)
                .ToList();
            return Results.Json(customers);
        }
    }

    /// <summary>The customer's storerooms that are not deleted, with CustomerName.</summary>
    private static IResult GetCustomerStorerooms(Store store, int cid)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireAdmin(store) is IResult denied)
            {
                return denied;
            }
            return Results.Json(store.CustomerStorerooms(cid));
        }
    }

    /// <summary>
    /// Figures for one storeroom of the customer, or for all its storerooms when none is given.
    /// An admin may ask about any; a manager about a storeroom they manage.
    /// </summary>
    private static IResult GetStoreroomStatisticInfo(Store store, int customerId, int? storeroomId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireSignedIn(store) is IResult notSignedIn)
            {
                return notSignedIn;
            }
            int loginId = store.SignedInLoginId!.Value;
            if (!store.IsAdmin(loginId) && (storeroomId is not int id || !store.MayUseStoreroom(loginId, id)))
            {
                return ApiResults.Forbidden("Only an administrator or the storeroom's manager may see these figures.");
            }

            Customer? customer = store.FindCustomer(customerId);
            if (customer is null)
            {
                return ApiResults.NotFound($"There is no customer {customerId}.");
            }
            List<Storeroom> customerStorerooms = store.CustomerStorerooms(customerId);
            if (storeroomId is int sid && customerStorerooms.All(s => s.Id != sid))
            {
                return ApiResults.NotFound($"Customer {customerId} has no storeroom {sid}.");
            }
            HashSet<int> scope = storeroomId is int only ? [only] : customerStorerooms.Select(s => s.Id).ToHashSet();

            List<Stock> stocks = store.Stocks.Where(s => scope.Contains(s.StoreroomId) && s.DeleteDt is null).ToList();
            List<ReplenishmentOrder> orders = store.ReplenishmentOrders
                .Where(o => scope.Contains(o.StoreroomId) && o.Status != Constants.RoStatuses.CANCELLED)
                .ToList();
            List<Transaction> transactions = store.Transactions.Where(t => scope.Contains(t.StoreroomId)).ToList();
            int issued = transactions.Where(t => t.TransactionTypeId == (int)TransactionType.Issue).Sum(t => t.Qty);
            int returned = transactions.Where(t => t.TransactionTypeId == (int)TransactionType.Return).Sum(t => t.Qty);

            var statistic = new StoreroomStatisticBto
            {
                CustomerName = customer.Name,
                StoreroomCount = customerStorerooms.Count,
                StoreroomManagerCount = store.StoreroomManagers.Count(m => scope.Contains(m.StoreroomId) && m.DeleteDate is null),
                TotalReplenishmentOrders = orders.Count(o => o.Type == Constants.RoTypes.REPLENISHMENT),
                TotalCustomOrders = orders.Count(o => o.Type == Constants.RoTypes.CUSTOM),
                TotalQueueOrders = orders.Count(o => o.Type == Constants.RoTypes.QUEUE),
                TotalItemsInStock = stocks.Count(s => s.CurrentQty > 0),
                LowStockItemCount = stocks.Count(s => s.AlertQty is int alert && s.CurrentQty < alert),
                OverflowStockItemCount = stocks.Count(s => s.TargetQty is int target && s.CurrentQty > target),
                TotalItemsIssued = issued,
                TotalItemsReturned = returned,
                TotalItemsIssuedNotReturned = issued - returned,
                TotalStockTakes = store.StockTakes.Count(st => scope.Contains(st.StoreroomId)),
                TotalEmailsSent = 0,
            };
            return Results.Json(statistic);
        }
    }
}
