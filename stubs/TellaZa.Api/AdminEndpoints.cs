// Stand-in for the TellaZa API server's customer, storeroom, login and storeroom manager endpoints used by the admin pages
// (the real server is not part of this project).
using TellaZa.Common;
using TellaZa.Common.Auth;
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
        app.MapGet("/Customer/GetCustomerAddresses", GetCustomerAddresses);
        app.MapGet("/Storeroom/GetAllStorerooms", GetAllStorerooms);
        app.MapPost("/Storeroom/AddAStoreroom", AddAStoreroom);
        app.MapPost("/Storeroom/DeleteStoreroom", DeleteStoreroom);
        app.MapGet("/ISLogin/GetLoginsBeginWith", GetLoginsBeginWith);
        app.MapGet("/StoreroomManager/GetSrMgrsInOneSr", GetSrMgrsInOneSr);
        app.MapPost("/StoreroomManager/AddAStoreroomManager", AddAStoreroomManager);
        app.MapPost("/StoreroomManager/DeleteSrMgr", DeleteSrMgr);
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

    /// <summary>The body of DeleteStoreroom (the client may spell it StoreroomID: names bind in any case).</summary>
    public sealed record StoreroomIdBody(int StoreroomId);

    /// <summary>The customer's addresses, each with its full address on one line.</summary>
    private static IResult GetCustomerAddresses(Store store, int customerId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireAdmin(store) is IResult denied)
            {
                return denied;
            }
            List<CustomerUiAddress> addresses = store.CustomerAddresses
                .Where(a => a.LCustomerId == customerId)
                .Select(a => new CustomerUiAddress
                {
                    LCustomerId = a.LCustomerId,
                    LCustomerAddressId = a.LCustomerAddressId,
                    FullAddress = a.FullAddress,
                })
                .ToList();
            return Results.Json(addresses);
        }
    }

    /// <summary>Every storeroom that is not deleted, by id, with CustomerName.</summary>
    private static IResult GetAllStorerooms(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireAdmin(store) is IResult denied)
            {
                return denied;
            }
            return Results.Json(store.Storerooms.Where(s => s.DeleteDt is null).OrderBy(s => s.Id).ToList());
        }
    }

    /// <summary>Adds a storeroom with a name to a customer, at one of that customer's addresses.</summary>
    private static IResult AddAStoreroom(Store store, Storeroom storeroom)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireAdmin(store) is IResult denied)
            {
                return denied;
            }
            if (string.IsNullOrWhiteSpace(storeroom.Name))
            {
                return ApiResults.BadRequest("A storeroom needs a name.");
            }
            if (storeroom.CustomerId is not int customerId || store.FindCustomer(customerId) is not Customer customer)
            {
                return ApiResults.NotFound($"There is no customer {storeroom.CustomerId}.");
            }
            if (!store.CustomerAddresses.Any(a => a.LCustomerId == customerId && a.LCustomerAddressId == storeroom.AddressId))
            {
                return ApiResults.BadRequest($"Customer {customerId} has no address {storeroom.AddressId}.");
            }
            store.AddStoreroom(storeroom, customer);
            return Results.Ok();
        }
    }

    /// <summary>Marks the storeroom deleted: it leaves every list, and nobody may use it any more.</summary>
    private static IResult DeleteStoreroom(Store store, StoreroomIdBody body)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireAdmin(store) is IResult denied)
            {
                return denied;
            }
            Storeroom? storeroom = store.FindStoreroom(body.StoreroomId);
            if (storeroom is null)
            {
                return ApiResults.NotFound($"There is no storeroom {body.StoreroomId}.");
            }
            storeroom.DeleteDt = DateTime.Now;
            return Results.Ok();
        }
    }

    /// <summary>The customer's logins whose login code, nickname or email begins with the text (any case).</summary>
    private static IResult GetLoginsBeginWith(Store store, int customerId, string? beginPartial)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireAdmin(store) is IResult denied)
            {
                return denied;
            }
            string text = beginPartial?.Trim() ?? "";
            List<IsLogin> logins = store.Logins
                .Where(l => l.CustomerId == customerId
                    && new[] { l.LoginCode, l.NickName, l.Email }.Any(s => s?.StartsWith(text, StringComparison.OrdinalIgnoreCase) == true))
                .OrderBy(l => l.LoginCode)
                .Select(l => new IsLogin
                {
                    LCustomerId = l.CustomerId,
                    LLoginId = l.LoginId,
                    SLoginCode = l.LoginCode,
                    SEmail = l.Email!,
                    SNickName = l.NickName!,
                })
                .ToList();
            return Results.Json(logins);
        }
    }

    /// <summary>The storeroom's managers that are not deleted, with Name, Email and Phone.</summary>
    private static IResult GetSrMgrsInOneSr(Store store, int srId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireAdmin(store) is IResult denied)
            {
                return denied;
            }
            return Results.Json(store.StoreroomManagers.Where(m => m.StoreroomId == srId && m.DeleteDate is null).ToList());
        }
    }

    /// <summary>Makes a login a manager of a storeroom; refuses a missing login and one that already manages it.</summary>
    private static IResult AddAStoreroomManager(Store store, StoreroomManager manager)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireAdmin(store) is IResult denied)
            {
                return denied;
            }
            Storeroom? storeroom = store.FindStoreroom(manager.StoreroomId);
            if (storeroom is null)
            {
                return ApiResults.NotFound($"There is no storeroom {manager.StoreroomId}.");
            }
            Login? login = store.FindLogin(manager.LoginId);
            if (login is null)
            {
                return ApiResults.BadRequest("Choose the login of the new storeroom manager.");
            }
            if (store.FindManagerRow(login.LoginId, storeroom.Id) is not null)
            {
                return ApiResults.BadRequest($"{login.LoginCode} already manages {storeroom.Name}.");
            }
            store.AddStoreroomManager(login, storeroom, manager.Description);
            return Results.Ok();
        }
    }

    /// <summary>Marks the manager row deleted: the login no longer manages that storeroom.</summary>
    private static IResult DeleteSrMgr(Store store, DtoWrapper<int> body)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireAdmin(store) is IResult denied)
            {
                return denied;
            }
            StoreroomManager? manager = store.StoreroomManagers.FirstOrDefault(m => m.Id == body.Value && m.DeleteDate is null);
            if (manager is null)
            {
                return ApiResults.NotFound($"There is no storeroom manager {body.Value}.");
            }
            manager.DeleteDate = DateTime.Now;
            return Results.Ok();
        }
    }
}
