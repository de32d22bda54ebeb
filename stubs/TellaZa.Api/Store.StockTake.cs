// Stand-in for the TellaZa API server's database: the stock take data of a storeroom
// (the real server is not part of this project).
using TellaZa.Common.Dto;
using SettingDefId = TellaZa.Common.Enums.StoreroomSettingDef;

namespace TellaZa.Api;

public partial class Store
{
    /// <summary>The storeroom's latest stock take, or null when it has had none.</summary>
    public StockTake? LastStockTake(int storeroomId) =>
        StockTakes.Where(st => st.StoreroomId == storeroomId).MaxBy(st => st.Date);

    /// <summary>The last stock take (or the storeroom's creation) plus the StockTakeFrequency setting in days.</summary>
    public DateTime NextStockTakeDueDate(Storeroom storeroom) =>
        (LastStockTake(storeroom.Id)?.Date ?? storeroom.CreateDt)
            .AddDays(GetSettingInt(storeroom.Id, SettingDefId.StockTakeFrequency, 90));

    /// <summary>
    /// The storeroom's stock rows to count, each with a copy of its product. The variants of one super product
    /// share one copy of it whose ChildProducts are the variants stocked here (the store's own list holds every variant).
    /// </summary>
    public List<Stock> StockTakeStocks(int storeroomId)
    {
        Dictionary<int, Product> superProducts = [];
        List<Stock> stocks = [];
        foreach (Stock s in StoreroomStocks(storeroomId).OrderBy(s => s.ProductId))
        {
            Product product = CopyProduct(s.Product);
            if (s.Product.SuperProduct is Product super)
            {
                if (!superProducts.TryGetValue(super.Id, out Product? superCopy))
                {
                    superCopy = superProducts[super.Id] = CopyProduct(super);
                }
                product.SuperProduct = superCopy;
                superCopy.ChildProducts.Add(product);
            }
            stocks.Add(new Stock
            {
                StoreroomId = s.StoreroomId,
                ProductId = s.ProductId,
                AlertQty = s.AlertQty,
                TargetQty = s.TargetQty,
                CurrentQty = s.CurrentQty,
                ConsignedQty = s.ConsignedQty,
                Locked = s.Locked,
                CreateDt = s.CreateDt,
                ModifyDt = s.ModifyDt,
                DeleteDt = s.DeleteDt,
                Product = product,
            });
        }
        return stocks;
    }

    /// <summary>Stores the stock take under the next id with its lines joined, and makes each counted quantity the stock.</summary>
    public StockTake AddStockTake(StockTake stockTake)
    {
        stockTake.Id = NextId(StockTakes, st => st.Id);
        foreach (StockTakeProduct line in stockTake.StockTakeProducts)
        {
            line.StockTakeId = stockTake.Id;
            line.StockTake = stockTake;
            line.Product = FindProduct(line.ProductId)!;
            Stock stock = FindStock(stockTake.StoreroomId, line.ProductId)!;
            stock.CurrentQty = line.ActualQty;
            stock.ModifyDt = stockTake.Date;
        }
        StockTakes.Add(stockTake);
        return stockTake;
    }
}
