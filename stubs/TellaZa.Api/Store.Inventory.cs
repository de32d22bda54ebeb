// Stand-in for the TellaZa API server's database (not part of this project): how a storeroom's tracked products,
// the customer's products without their prices and a storeroom's settings are read from the in-memory data.
using TellaZa.Common.Dto;
using TellaZa.Common.ViewModels;

namespace TellaZa.Api;

public partial class Store
{
    /// <summary>
    /// The storeroom's tracked products: a super product holds its tracked variants (with the most common
    /// alert and target quantities of them), a single product stands alone; by description and code.
    /// </summary>
    public StoreroomWithProductsVm StoreroomWithProducts(Storeroom storeroom)
    {
        List<Stock> stocks = StoreroomStocks(storeroom.Id).OrderBy(s => s.ProductId).ToList();
        var products = new List<StoreroomProductVm>();
        foreach (Stock stock in stocks.Where(s => s.Product.SuperProduct is null))
        {
            products.Add(ToStoreroomProductVm(stock.Product, stock, storeroom.Id));
        }
        foreach (IGrouping<Product, Stock> variants in stocks.Where(s => s.Product.SuperProduct is not null).GroupBy(s => s.Product.SuperProduct!))
        {
            StoreroomProductVm superVm = ToStoreroomProductVm(variants.Key, null, storeroom.Id);
            superVm.ChildProducts = variants.Select(s => ToStoreroomProductVm(s.Product, s, storeroom.Id)).ToList();
            superVm.InitialiseThresholdsFromChildren();
            products.Add(superVm);
        }
        return new StoreroomWithProductsVm
        {
            Id = storeroom.Id,
            Name = storeroom.Name!,
            Products = products.OrderBy(p => p.Description).ThenBy(p => p.ProductCode).ToList(),
        };
    }

    private static StoreroomProductVm ToStoreroomProductVm(Product product, Stock? stock, int storeroomId) => new()
    {
        StoreroomId = storeroomId,
        ProductId = product.Id,
        ProductCode = product.ProductCode!,
        Description = product.Description,
        AttachmentId = product.AttachmentId,
        Color = product.Color!,
        Size = product.Size!,
        AlertQty = stock?.AlertQty,
        TargetQty = stock?.TargetQty,
        CurrentQty = stock?.CurrentQty ?? 0,
        ConsignedQty = stock?.ConsignedQty ?? 0,
        Locked = stock?.Locked ?? false,
        IsSuperProduct = product.IsSuperProduct,
    };

    /// <summary>A copy of the product (and its variants) without price, sharing its categories, workpacks and allocations.</summary>
    public static Product WithoutPricing(Product product, Product? superProduct = null)
    {
        var copy = new Product
        {
            Id = product.Id,
            ProductCode = product.ProductCode,
            Description = product.Description,
            AttachmentId = product.AttachmentId,
            Color = product.Color,
            Size = product.Size,
            Embroiderable = product.Embroiderable,
            InStock = product.InStock,
            IsSuperProduct = product.IsSuperProduct,
            SuperProduct = superProduct,
            Categories = product.Categories,
            Workpacks = product.Workpacks,
            Allocations = product.Allocations,
        };
        copy.ChildProducts = product.ChildProducts.Select(c => WithoutPricing(c, copy)).ToList();
        return copy;
    }

    /// <summary>The customer's products (super or single) that its workpacks hold.</summary>
    public List<Product> CustomerWorkpackProducts(int customerId)
    {
        HashSet<int> workpackIds = CustomerWorkpacks(customerId).Select(w => w.Id).ToHashSet();
        return WorkpackItems
            .Where(i => workpackIds.Contains(i.WorkpackId))
            .Select(i => i.ProductId)
            .Distinct()
            .Select(id => FindProduct(id)!)
            .ToList();
    }

    /// <summary>One setting per definition, by its order: the storeroom's value and lock, else the definition's defaults.</summary>
    public StoreroomWithSettingsVm StoreroomWithSettings(Storeroom storeroom) => new()
    {
        Id = storeroom.Id,
        Name = storeroom.Name!,
        Settings = SettingDefs
            .OrderBy(d => d.Order)
            .Select(d => new StoreroomSettingVm
            {
                DefId = d.Id,
                DataType = d.DataType,
                Label = d.Label!,
                Hint = d.Hint,
                Unit = d.Unit,
                OptionsJson = d.OptionsJson,
                Value = GetSettingValue(storeroom.Id, d.Id),
                Locked = IsSettingLocked(storeroom.Id, d.Id),
                MinValue = d.MinValue,
                MaxValue = d.MaxValue,
            })
            .ToList(),
    };
}
