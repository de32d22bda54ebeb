// Stand-in for the TellaZa API server's stock take endpoints (the real server is not part of this project).
using TellaZa.Common.Dto;

namespace TellaZa.Api;

public static class StockTakeEndpoints
{
    public static IEndpointRouteBuilder MapStockTakeEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/StockTake/GetLastStockTake", GetLastStockTake);
        app.MapGet("/StockTake/GetNextDueDate", GetNextDueDate);
        app.MapGet("/StockTake/GetStoreroomStocks", GetStoreroomStocks);
        app.MapPost("/StockTake/SubmitStockTake", SubmitStockTake);
        return app;
    }

    /// <summary>The storeroom's latest stock take, or JSON null when it has had none.</summary>
    private static IResult GetLastStockTake(Store store, int srId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out _) is IResult denied)
            {
                return denied;
            }
            // Results.Json writes no body at all for null, which the client cannot read.
            return store.LastStockTake(srId) is StockTake last
                ? ApiResults.WithReferences(last)
                : Results.Text("null", "application/json");
        }
    }

    /// <summary>When the storeroom's next stock take is (or was) due.</summary>
    private static IResult GetNextDueDate(Store store, int srId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return Results.Json(store.NextStockTakeDueDate(storeroom));
        }
    }

    /// <summary>The storeroom's stock rows with their products, variants joined under their super product.</summary>
    private static IResult GetStoreroomStocks(Store store, int srId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out _) is IResult denied)
            {
                return denied;
            }
            return ApiResults.WithReferences(store.StockTakeStocks(srId));
        }
    }

    /// <summary>
    /// Records a stock take by a manager of the storeroom; each counted quantity becomes the product's stock.
    /// Refuses products not stocked in the storeroom and counts under 0.
    /// </summary>
    private static IResult SubmitStockTake(Store store, StockTake stockTake)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, stockTake.StoreroomId, out _) is IResult denied)
            {
                return denied;
            }
            StoreroomManager? manager = store.FindManagerRow(store.SignedInLoginId!.Value, stockTake.StoreroomId);
            if (manager is null)
            {
                return ApiResults.Forbidden("Only a manager of the storeroom may submit its stock take.");
            }
            foreach (StockTakeProduct line in stockTake.StockTakeProducts)
            {
                if (store.FindStock(stockTake.StoreroomId, line.ProductId) is null)
                {
                    return ApiResults.BadRequest($"Product {line.ProductId} is not stocked in this storeroom.");
                }
                if (line.ActualQty < 0)
                {
                    return ApiResults.BadRequest($"The count of product {line.ProductId} is under 0.");
                }
            }
            stockTake.StoreroomManagerId = manager.Id;
            stockTake.Date = DateTime.Now;
            store.AddStockTake(stockTake);
            return Results.Ok();
        }
    }
}
