// Stand-in for the TellaZa API server's inventory and storeroom settings endpoints (the real server is not part of this project).
using TellaZa.Common.Bto;
using TellaZa.Common.Dto;
using TellaZa.Common.ViewModels;

namespace TellaZa.Api;

public static class InventoryEndpoints
{
    public static IEndpointRouteBuilder MapInventoryEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/StoreroomStock/GetStoreroomWithProducts", GetStoreroomWithProducts);
        app.MapPost("/StoreroomStock/SyncStoreroomProducts", SyncStoreroomProducts);
        app.MapGet("/Product/GetCustomerProductsWithoutPricing", GetCustomerProductsWithoutPricing);
        app.MapGet("/Product/GetWorkpackProductsWithoutPricing", GetWorkpackProductsWithoutPricing);
        app.MapGet("/StoreroomSetting/GetStoreroomWithSettings", GetStoreroomWithSettings);
        app.MapPost("/StoreroomSetting/SaveStoreroomSettings", SaveStoreroomSettings);
        return app;
    }

    /// <summary>The storeroom's tracked products, for a login that may use it.</summary>
    private static IResult GetStoreroomWithProducts(Store store, int srId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, srId, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return Results.Json(store.StoreroomWithProducts(storeroom));
        }
    }

    /// <summary>
    /// Makes the sent products the current storeroom's tracked ones: their alert, target and consigned quantities
    /// and lock are stored, their current quantity kept (0 for a product newly tracked), and the stock rows of the
    /// products left out are dropped. Only an administrator may change a consigned quantity or a lock, or untrack
    /// a locked product.
    /// </summary>
    private static IResult SyncStoreroomProducts(Store store, HashSet<StoreroomProductForSync> products)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            bool isAdmin = store.IsSignedInAdmin;
            List<Stock> stocks = store.StoreroomStocks(storeroom.Id);
            foreach (StoreroomProductForSync line in products)
            {
                Product? product = store.FindProduct(line.ProductId);
                if (line.StoreroomId != storeroom.Id || product is null || product.IsSuperProduct
                    || store.ProductCustomerIds[product.Id] != storeroom.CustomerId)
                {
                    return ApiResults.BadRequest($"Product {line.ProductId} cannot be tracked in {storeroom.Name}.");
                }
                Stock? stock = stocks.FirstOrDefault(s => s.ProductId == line.ProductId);
                if (!isAdmin && (line.ConsignedQty != (stock?.ConsignedQty ?? 0) || line.Locked != (stock?.Locked ?? false)))
                {
                    return ApiResults.Forbidden($"Only an administrator may change the consigned quantity or the lock of {product.ProductCode}.");
                }
            }
            HashSet<int> keptIds = products.Select(p => p.ProductId).ToHashSet();
            List<Stock> dropped = stocks.Where(s => !keptIds.Contains(s.ProductId)).ToList();
            if (!isAdmin && dropped.FirstOrDefault(s => s.Locked) is Stock locked)
            {
                return ApiResults.Forbidden($"{locked.Product.ProductCode} is locked: only an administrator may untrack it.");
            }

            DateTime now = DateTime.Now;
            foreach (Stock stock in dropped)
            {
                stock.DeleteDt = now;
            }
            foreach (StoreroomProductForSync line in products)
            {
                Stock? stock = stocks.FirstOrDefault(s => s.ProductId == line.ProductId);
                if (stock is null)
                {
                    stock = new Stock { StoreroomId = storeroom.Id, ProductId = line.ProductId, CreateDt = now, Product = store.FindProduct(line.ProductId)! };
                    store.Stocks.Add(stock);
                }
                else
                {
                    stock.ModifyDt = now;
                }
                stock.AlertQty = line.AlertQty;
                stock.TargetQty = line.TargetQty;
                stock.ConsignedQty = line.ConsignedQty;
                stock.Locked = line.Locked;
            }
            return Results.Ok();
        }
    }

    /// <summary>The current storeroom's customer's products, super products with their variants, without prices.</summary>
    private static IResult GetCustomerProductsWithoutPricing(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            List<Product> products = store.CustomerProducts(storeroom.CustomerId!.Value)
                .OrderBy(p => p.Description)
                .Select(p => Store.WithoutPricing(p))
                .ToList();
            return ApiResults.WithReferences(products);
        }
    }

    /// <summary>The products the current storeroom's customer's workpacks hold, each with its workpacks, without prices.</summary>
    private static IResult GetWorkpackProductsWithoutPricing(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            HashSet<Product> products = store.CustomerWorkpackProducts(storeroom.CustomerId!.Value)
                .Select(p => Store.WithoutPricing(p))
                .ToHashSet();
            return ApiResults.WithReferences(products);
        }
    }

    /// <summary>Every setting of the current storeroom.</summary>
    private static IResult GetStoreroomWithSettings(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            return Results.Json(store.StoreroomWithSettings(storeroom));
        }
    }

    /// <summary>
    /// Stores the sent values and locks of the storeroom's settings. Only an administrator may lock or unlock
    /// a setting or change a locked one.
    /// </summary>
    private static IResult SaveStoreroomSettings(Store store, StoreroomWithSettingsVm storeroomWithSettings)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireStoreroom(store, storeroomWithSettings.Id, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            bool isAdmin = store.IsSignedInAdmin;
            foreach (StoreroomSettingVm setting in storeroomWithSettings.Settings)
            {
                if (store.FindSettingDef(setting.DefId) is not StoreroomSettingDef def)
                {
                    return ApiResults.BadRequest($"There is no setting definition {setting.DefId}.");
                }
                bool locked = store.IsSettingLocked(storeroom.Id, def.Id);
                if (!isAdmin && (setting.Locked != locked || (locked && setting.Value != store.GetSettingValue(storeroom.Id, def.Id))))
                {
                    return ApiResults.Forbidden($"\"{def.Label}\" is locked: only an administrator may change it.");
                }
            }
            foreach (StoreroomSettingVm setting in storeroomWithSettings.Settings)
            {
                StoreroomSetting? stored = store.FindSetting(storeroom.Id, setting.DefId);
                if (stored is null)
                {
                    stored = new StoreroomSetting { StoreroomId = storeroom.Id, SettingDefId = setting.DefId, SettingDef = store.FindSettingDef(setting.DefId)! };
                    store.Settings.Add(stored);
                }
                stored.Value = setting.Value ?? "";
                stored.Locked = setting.Locked;
            }
            return Results.Ok();
        }
    }
}
