// Stand-in for the TellaZa API server's order rules (the real server is not part of this project):
// replenishment lines, the current and next replenishment order, and the order views the client reads.
using TellaZa.Common;
using TellaZa.Common.Dto;
using SettingDefId = TellaZa.Common.Enums.StoreroomSettingDef;

namespace TellaZa.Api;

public partial class Store
{
    public static DateOnly Today => DateOnly.FromDateTime(DateTime.Today);

    public List<ReplenishmentOrder> StoreroomOrders(int storeroomId) =>
        ReplenishmentOrders.Where(ro => ro.StoreroomId == storeroomId).ToList();

    public static bool IsOpenReplenishment(ReplenishmentOrder ro) =>
        ro.Type == Constants.RoTypes.REPLENISHMENT
        && ro.Status is Constants.RoStatuses.PENDING or Constants.RoStatuses.MISSINGPON;

    /// <summary>The storeroom's next replenishment order: Pending or Missingpon, the earliest due.</summary>
    public ReplenishmentOrder? PendingReplenishmentOrder(int storeroomId) =>
        StoreroomOrders(storeroomId).Where(IsOpenReplenishment).OrderBy(ro => ro.DueDate).ThenBy(ro => ro.Id).FirstOrDefault();

    /// <summary>The storeroom's current replenishment order: the pending one, else the latest due.</summary>
    public ReplenishmentOrder? CurrentReplenishmentOrder(int storeroomId) =>
        PendingReplenishmentOrder(storeroomId)
        ?? StoreroomOrders(storeroomId)
            .Where(ro => ro.Type == Constants.RoTypes.REPLENISHMENT)
            .OrderByDescending(ro => ro.DueDate).ThenByDescending(ro => ro.Id)
            .FirstOrDefault();

    /// <summary>Orders queued (Bundle Pending) to go with the storeroom's next replenishment order.</summary>
    public List<ReplenishmentOrder> QueuedOrders(int storeroomId) =>
        StoreroomOrders(storeroomId)
            .Where(ro => ro.Type == Constants.RoTypes.QUEUE && ro.Status == Constants.RoStatuses.BUNDLE_PENDING)
            .OrderBy(ro => ro.Id)
            .ToList();

    /// <summary>A line per stocked product under its target: quantity = target - current.</summary>
    public List<OrderLine> CalculateReplenishmentLines(int storeroomId)
    {
        int lineNumber = 0;
        return StoreroomStocks(storeroomId)
            .Where(s => s.TargetQty is int target && s.CurrentQty < target)
            .Select(s => new OrderLine
            {
                LineNumber = ++lineNumber,
                ProductId = s.ProductId,
                Qty = s.TargetQty!.Value - s.CurrentQty,
                Product = s.Product,
            })
            .ToList();
    }

    /// <summary>The first date after today on the storeroom's order schedule: the base date (else its creation) plus OrderFrequency days.</summary>
    public DateOnly NextDueDate(Storeroom storeroom)
    {
        DateOnly due = GetSettingDate(storeroom.Id, SettingDefId.OrderBaseDate) ?? DateOnly.FromDateTime(storeroom.CreateDt);
        int frequency = Math.Max(1, GetSettingInt(storeroom.Id, SettingDefId.OrderFrequency, 28));
        while (due <= Today)
        {
            due = due.AddDays(frequency);
        }
        return due;
    }

    /// <summary>Stores a new order with its replenishment order, joined, under the next ids.</summary>
    public ReplenishmentOrder AddOrder(Storeroom storeroom, string type, string status, DateOnly dueDate, string? pon, List<OrderLine> lines)
    {
        var order = new Order
        {
            Id = NextId(Orders, o => o.Id),
            CustomerId = storeroom.CustomerId ?? 0,
            OrderNumber = "",
            ReplenishmentOrders = [],
        };
        foreach (OrderLine line in lines)
        {
            line.OrderId = order.Id;
            line.Order = order;
            order.OrderLines.Add(line);
        }
        var ro = new ReplenishmentOrder
        {
            InstallationId = storeroom.InstallationId,
            Id = NextId(ReplenishmentOrders, r => r.Id),
            Type = type,
            Status = status,
            OriginalDueDate = dueDate,
            DueDate = dueDate,
            StoreroomId = storeroom.Id,
            Storeroom = storeroom,
            OrderId = order.Id,
            Order = order,
            PurchaseOrderNumber = pon ?? "",
        };
        order.ReplenishmentOrders.Add(ro);
        Orders.Add(order);
        ReplenishmentOrders.Add(ro);
        return ro;
    }

    /// <summary>Marks the order placed: dated now, given its order number.</summary>
    public static void PlaceOrder(ReplenishmentOrder ro)
    {
        ro.Status = Constants.RoStatuses.SUBMITTED;
        ro.Order.OrderDate = DateTime.Now;
        ro.Order.OrderNumber = $"SO-{ro.OrderId}";
    }

    /// <summary>The next replenishment order, due by the schedule, with the default purchase order number while it has not expired.</summary>
    public ReplenishmentOrder AddNextReplenishmentOrder(Storeroom storeroom)
    {
        DateOnly due = NextDueDate(storeroom);
        string? defaultPon = GetSettingValue(storeroom.Id, SettingDefId.DefaultPo);
        DateOnly? expiry = GetSettingDate(storeroom.Id, SettingDefId.DefaultPoExpiryDate);
        string pon = string.IsNullOrWhiteSpace(defaultPon) || expiry < due ? "" : defaultPon.Trim();
        return AddOrder(storeroom, Constants.RoTypes.REPLENISHMENT, PonStatus(pon), due, pon, []);
    }

    public static string PonStatus(string? pon) =>
        string.IsNullOrWhiteSpace(pon) ? Constants.RoStatuses.MISSINGPON : Constants.RoStatuses.PENDING;

    // ---- Views: copies without back references, for the client to read ----

    /// <summary>The replenishment order alone (no Storeroom, no Order).</summary>
    public static ReplenishmentOrder RoView(ReplenishmentOrder ro) => new()
    {
        InstallationId = ro.InstallationId,
        Id = ro.Id,
        Type = ro.Type,
        OriginalDueDate = ro.OriginalDueDate,
        DueDate = ro.DueDate,
        ActualArriveDate = ro.ActualArriveDate,
        Status = ro.Status,
        OrderId = ro.OrderId,
        InvoiceId = ro.InvoiceId,
        StoreroomId = ro.StoreroomId,
        PurchaseOrderNumber = ro.PurchaseOrderNumber,
    };

    /// <summary>The product's own fields with its price and the storeroom's stock row.</summary>
    public Product OrderProductView(Product p, int storeroomId)
    {
        Product view = CopyProduct(p);
        view.Stock = FindStock(storeroomId, p.Id) is Stock stock ? CopyStock(stock) : null;
        return view;
    }

    /// <summary>
    /// The product as the customer's price list shows it: its own fields with the price and categories, a super product
    /// with its variants (each joined to it); no workpacks, allocations or stock.
    /// </summary>
    public static Product CatalogueProductView(Product p, Product? superProduct = null)
    {
        Product view = CopyProduct(p);
        view.SuperProduct = superProduct;
        view.Categories = p.Categories.ToList();
        view.ChildProducts = p.ChildProducts.Select(c => CatalogueProductView(c, view)).ToList();
        return view;
    }

    public OrderLine OrderLineView(OrderLine line, int storeroomId) => new()
    {
        OrderId = line.OrderId,
        LineNumber = line.LineNumber,
        ProductId = line.ProductId,
        Qty = line.Qty,
        QtyBackOrdered = line.QtyBackOrdered,
        QtySupplied = line.QtySupplied,
        QtyInvoiced = line.QtyInvoiced,
        LineComment1 = line.LineComment1,
        LineComment2 = line.LineComment2,
        Product = line.Product is null ? null! : OrderProductView(line.Product, storeroomId),
    };

    /// <summary>The order with its replenishment orders and its lines (products priced, with the storeroom's stock).</summary>
    public Order OrderView(Order order, int storeroomId) => new()
    {
        Id = order.Id,
        CustomerId = order.CustomerId,
        OrderDate = order.OrderDate,
        OrderNumber = order.OrderNumber,
        ReplenishmentOrders = order.ReplenishmentOrders?.Select(RoView).ToList(),
        OrderLines = order.OrderLines.OrderBy(l => l.LineNumber).Select(l => OrderLineView(l, storeroomId)).ToList(),
    };
}
