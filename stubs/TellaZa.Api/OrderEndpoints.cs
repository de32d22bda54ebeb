// Stand-in for the TellaZa API server's order endpoints (the real server is not part of this project).
using Microsoft.AspNetCore.Mvc;
using TellaZa.Common;
using TellaZa.Common.Auth;
using TellaZa.Common.Dto;
using TellaZa.Common.ViewModels;

namespace TellaZa.Api;

public static class OrderEndpoints
{
    public static IEndpointRouteBuilder MapOrderEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/ReplenishmentOrder/GetPending", GetPending);
        app.MapGet("/ReplenishmentOrder/CalculateLines", CalculateLines);
        app.MapGet("/ReplenishmentOrder/GetQueuedOrders", GetQueuedOrders);
        app.MapPost("/ReplenishmentOrder/SavePon", SavePon);
        app.MapGet("/ReplenishmentOrder/PlaceTheReplenishmentOrderNow", PlaceTheReplenishmentOrderNow);
        app.MapGet("/ReplenishmentOrder/GetLatestRoBySrId", GetLatestRoBySrId);
        app.MapPost("/ReplenishmentOrder/EnterPon", EnterPon);
        app.MapGet("/ReplenishmentOrder/GetAllROsInOneSr", GetAllROsInOneSr);
        app.MapPost("/ReplenishmentOrder/cancelRO", CancelRo);
        app.MapGet("/ReplenishmentOrder/GetAllROsInOneSrByType", GetAllROsInOneSrByType);
        app.MapGet("/Product/GetCustomerProducts", GetCustomerProducts);
        app.MapPost("/ReplenishmentOrder/PlaceStandaloneOrder", PlaceStandaloneOrder);
        app.MapPost("/ReplenishmentOrder/PlaceBundleOrder", PlaceBundleOrder);
        app.MapGet("/Order/GetShippedOrders", GetShippedOrders);
        app.MapPost("/Order/ReceiptOrder", ReceiptOrder);
        return app;
    }

    public sealed class EnterPonRequest
    {
        public int RoId { get; set; }
        public string? Pon { get; set; }
    }

    /// <summary>Sets the purchase order number of an open replenishment order: with one it is Pending, without Missingpon.</summary>
    private static IResult SetPon(ReplenishmentOrder ro, string? pon)
    {
        if (!Store.IsOpenReplenishment(ro))
        {
            return ApiResults.BadRequest($"Order {ro.Id} is {ro.Status}: only a pending replenishment order takes a purchase order number.");
        }
        ro.PurchaseOrderNumber = pon?.Trim() ?? "";
        ro.Status = Store.PonStatus(ro.PurchaseOrderNumber);
        return Results.Ok();
    }

    /// <summary>The current storeroom's next replenishment order.</summary>
    private static IResult GetPending(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            ReplenishmentOrder? ro = store.PendingReplenishmentOrder(storeroom.Id);
            return ro is null
                ? ApiResults.NotFound($"{storeroom.Name} has no pending replenishment order.")
                : ApiResults.WithReferences(Store.RoView(ro));
        }
    }

    /// <summary>The lines the current storeroom's next replenishment order would hold.</summary>
    private static IResult CalculateLines(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            List<OrderLine> lines = store.CalculateReplenishmentLines(storeroom.Id)
                .Select(l => store.OrderLineView(l, storeroom.Id))
                .ToList();
            return ApiResults.WithReferences(lines);
        }
    }

    /// <summary>The orders queued for the current storeroom's next replenishment order.</summary>
    private static IResult GetQueuedOrders(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            List<Order> orders = store.QueuedOrders(storeroom.Id).Select(ro => store.OrderView(ro.Order, storeroom.Id)).ToList();
            return ApiResults.WithReferences(orders);
        }
    }

    /// <summary>Stores the purchase order number on the current storeroom's pending replenishment order.</summary>
    private static IResult SavePon(Store store, [FromBody] string? pon)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            ReplenishmentOrder? ro = store.PendingReplenishmentOrder(storeroom.Id);
            return ro is null
                ? ApiResults.NotFound($"{storeroom.Name} has no pending replenishment order.")
                : SetPon(ro, pon);
        }
    }

    /// <summary>
    /// Places a pending replenishment order now: Submitted with the calculated lines, the queued orders bundled
    /// with it (Bundle complete), and the next replenishment order due by the storeroom's order schedule.
    /// </summary>
    private static IResult PlaceTheReplenishmentOrderNow(Store store, int roId)
    {
        lock (store.Sync)
        {
            ReplenishmentOrder? ro = store.ReplenishmentOrders.FirstOrDefault(r => r.Id == roId);
            if (ro is null)
            {
                return ApiResults.NotFound($"There is no replenishment order {roId}.");
            }
            if (ApiResults.RequireStoreroom(store, ro.StoreroomId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            if (ro.Type != Constants.RoTypes.REPLENISHMENT || ro.Status != Constants.RoStatuses.PENDING)
            {
                return ApiResults.BadRequest(ro.Status == Constants.RoStatuses.MISSINGPON
                    ? $"Order {ro.Id} has no purchase order number: enter one before placing it."
                    : $"Order {ro.Id} is {ro.Status}: only a pending replenishment order can be placed.");
            }
            List<OrderLine> lines = store.CalculateReplenishmentLines(storeroom.Id);
            List<ReplenishmentOrder> queued = store.QueuedOrders(storeroom.Id);
            if (lines.Count == 0 && queued.Count == 0)
            {
                return ApiResults.BadRequest($"Nothing to order: all stock of {storeroom.Name} is at target and no orders are queued.");
            }

            foreach (OrderLine line in lines)
            {
                line.OrderId = ro.OrderId;
                line.Order = ro.Order;
            }
            ro.Order.OrderLines = lines;
            ro.DueDate = Store.Today;
            Store.PlaceOrder(ro);
            foreach (ReplenishmentOrder q in queued)
            {
                q.Status = Constants.RoStatuses.BUNDLE_COMPLETE;
                q.Order.OrderDate ??= DateTime.Now;
            }
            ReplenishmentOrder next = store.AddNextReplenishmentOrder(storeroom);
            return Results.Text($"Order {ro.Id} placed with {lines.Count} lines and {queued.Count} queued orders; the next replenishment order is due {next.DueDate:yyyy-MM-dd}.");
        }
    }

    /// <summary>The storeroom's current replenishment order (plain JSON).</summary>
    private static IResult GetLatestRoBySrId(Store store, int srId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            ReplenishmentOrder? ro = store.CurrentReplenishmentOrder(storeroom.Id);
            return ro is null
                ? ApiResults.NotFound($"{storeroom.Name} has no replenishment order.")
                : Results.Json(Store.RoView(ro));
        }
    }

    /// <summary>Stores the purchase order number on that replenishment order.</summary>
    private static IResult EnterPon(Store store, EnterPonRequest request)
    {
        lock (store.Sync)
        {
            ReplenishmentOrder? ro = store.ReplenishmentOrders.FirstOrDefault(r => r.Id == request.RoId);
            if (ro is null)
            {
                return ApiResults.NotFound($"There is no replenishment order {request.RoId}.");
            }
            return ApiResults.RequireStoreroom(store, ro.StoreroomId, out _) ?? SetPon(ro, request.Pon);
        }
    }

    /// <summary>The storeroom's orders, its current replenishment order first, then the latest due first (plain JSON).</summary>
    private static IResult GetAllROsInOneSr(Store store, int srId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            ReplenishmentOrder? current = store.CurrentReplenishmentOrder(storeroom.Id);
            List<ReplenishmentOrder> orders = store.StoreroomOrders(storeroom.Id)
                .OrderByDescending(ro => ro == current)
                .ThenByDescending(ro => ro.DueDate).ThenByDescending(ro => ro.Id)
                .Select(Store.RoView)
                .ToList();
            return Results.Json(orders);
        }
    }

    /// <summary>
    /// An administrator cancels an order that has not been placed yet (Pending, Missingpon or Bundle Pending);
    /// answers the cancelled order (plain JSON).
    /// </summary>
    private static IResult CancelRo(Store store, DtoWrapper<string> request)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireAdmin(store) is IResult denied)
            {
                return denied;
            }
            ReplenishmentOrder? ro = int.TryParse(request.Value, out int roId)
                ? store.ReplenishmentOrders.FirstOrDefault(r => r.Id == roId)
                : null;
            if (ro is null)
            {
                return ApiResults.NotFound($"There is no replenishment order {request.Value}.");
            }
            if (ro.Status is not (Constants.RoStatuses.PENDING or Constants.RoStatuses.MISSINGPON or Constants.RoStatuses.BUNDLE_PENDING))
            {
                return ApiResults.BadRequest($"Order {ro.Id} is {ro.Status} and can no longer be cancelled.");
            }
            ro.Status = Constants.RoStatuses.CANCELLED;
            return Results.Json(Store.RoView(ro));
        }
    }

    /// <summary>The storeroom's orders of one type (or All), the latest due first (plain JSON).</summary>
    private static IResult GetAllROsInOneSrByType(Store store, int srId, string? orderType)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            string type = string.IsNullOrWhiteSpace(orderType) ? "All" : orderType;
            if (type is not ("All" or Constants.RoTypes.QUEUE or Constants.RoTypes.REPLENISHMENT or Constants.RoTypes.CUSTOM))
            {
                return ApiResults.BadRequest($"Unknown order type {type}: All, Queue, Replenishment or Custom.");
            }
            List<ReplenishmentOrder> orders = store.StoreroomOrders(storeroom.Id)
                .Where(ro => type == "All" || ro.Type == type)
                .OrderByDescending(ro => ro.DueDate).ThenByDescending(ro => ro.Id)
                .Select(Store.RoView)
                .ToList();
            return Results.Json(orders);
        }
    }

    /// <summary>The current storeroom's customer's products with their prices, super products with their variants.</summary>
    private static IResult GetCustomerProducts(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return ApiResults.WithReferences(store.CustomerProducts(storeroom.CustomerId ?? 0)
                .Select(p => Store.CatalogueProductView(p))
                .ToList());
        }
    }

    /// <summary>A custom order, placed now: Submitted.</summary>
    private static IResult PlaceStandaloneOrder(Store store, CustomOrderVm order) =>
        PlaceCustomOrder(store, order, Constants.RoTypes.CUSTOM);

    /// <summary>A custom order queued (Bundle Pending) to be placed with the next replenishment order.</summary>
    private static IResult PlaceBundleOrder(Store store, CustomOrderVm order) =>
        PlaceCustomOrder(store, order, Constants.RoTypes.QUEUE);

    private static IResult PlaceCustomOrder(Store store, CustomOrderVm request, string type)
    {
        lock (store.Sync)
        {
            IResult? denied = request.StoreroomId is int srId
                ? ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom)
                : ApiResults.RequireCurrentStoreroom(store, out storeroom);
            if (denied is not null)
            {
                return denied;
            }
            if (string.IsNullOrWhiteSpace(request.Pon))
            {
                return ApiResults.BadRequest("A purchase order number is required.");
            }
            if (request.Lines.Count == 0)
            {
                return ApiResults.BadRequest("The order has no products.");
            }
            var lines = new List<OrderLine>();
            foreach (CustomOrderLineVm line in request.Lines)
            {
                Product? product = line.Product is null ? null : store.FindProduct(line.Product.Id);
                if (product is null || product.IsSuperProduct || store.ProductCustomerIds[product.Id] != storeroom.CustomerId)
                {
                    return ApiResults.BadRequest($"{line.Product?.ProductCode ?? "A line"} is not a product this storeroom can order.");
                }
                if (line.Quantity < 1)
                {
                    return ApiResults.BadRequest($"{product.ProductCode}: the quantity must be at least 1.");
                }
                lines.Add(new OrderLine
                {
                    LineNumber = lines.Count + 1,
                    ProductId = product.Id,
                    Qty = line.Quantity,
                    LineComment1 = string.IsNullOrWhiteSpace(line.Embroidery) ? null : $"Embroider: {line.Embroidery.Trim()}",
                    Product = product,
                });
            }

            if (type == Constants.RoTypes.CUSTOM)
            {
                ReplenishmentOrder ro = store.AddOrder(storeroom, type, Constants.RoStatuses.SUBMITTED, Store.Today, request.Pon.Trim(), lines);
                Store.PlaceOrder(ro);
                return Results.Text($"Custom order {ro.Id} placed with {lines.Count} lines.");
            }
            DateOnly due = store.PendingReplenishmentOrder(storeroom.Id)?.DueDate ?? store.NextDueDate(storeroom);
            ReplenishmentOrder queued = store.AddOrder(storeroom, type, Constants.RoStatuses.BUNDLE_PENDING, due, request.Pon.Trim(), lines);
            queued.Order.OrderDate = DateTime.Now;
            return Results.Text($"Order {queued.Id} queued with {lines.Count} lines for the replenishment order due {due:yyyy-MM-dd}.");
        }
    }

    /// <summary>The current storeroom's dispatched orders with their lines.</summary>
    private static IResult GetShippedOrders(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            List<Order> orders = store.StoreroomOrders(storeroom.Id)
                .Where(ro => ro.Status == Constants.RoStatuses.DISPATCHED)
                .OrderBy(ro => ro.DueDate).ThenBy(ro => ro.Id)
                .Select(ro => store.OrderView(ro.Order, storeroom.Id))
                .ToList();
            return ApiResults.WithReferences(orders);
        }
    }

    /// <summary>
    /// Receipts a dispatched order into its storeroom: each line's quantity is added to the stock and the order is
    /// Finalised. Empty for success; lines whose product the storeroom does not track are left out and named in a warning.
    /// </summary>
    private static IResult ReceiptOrder(Store store, [FromBody] int orderId)
    {
        lock (store.Sync)
        {
            ReplenishmentOrder? ro = store.ReplenishmentOrders.FirstOrDefault(r => r.OrderId == orderId);
            if (ro is null)
            {
                return ApiResults.NotFound($"There is no order {orderId}.");
            }
            if (ApiResults.RequireStoreroom(store, ro.StoreroomId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            if (ro.Status != Constants.RoStatuses.DISPATCHED)
            {
                return ApiResults.BadRequest($"Order {orderId} is {ro.Status}: only a dispatched order can be receipted.");
            }
            var untracked = new List<string>();
            foreach (OrderLine line in ro.Order.OrderLines)
            {
                Stock? stock = line.ProductId is int productId ? store.FindStock(storeroom.Id, productId) : null;
                if (stock is null)
                {
                    untracked.Add($"{line.Product?.ProductCode} x {line.Qty:0.##}");
                    continue;
                }
                stock.CurrentQty += (int)(line.Qty ?? 0);
                stock.ModifyDt = DateTime.Now;
            }
            ro.Status = Constants.RoStatuses.FINALISED;
            ro.ActualArriveDate = Store.Today;
            return untracked.Count == 0
                ? Results.Ok()
                : Results.Text($"Order receipted, but {storeroom.Name} does not track these products, so they were not added to its stock: {string.Join(", ", untracked)}.");
        }
    }
}
