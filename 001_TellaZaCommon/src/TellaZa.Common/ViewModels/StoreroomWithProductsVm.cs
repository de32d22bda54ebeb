/*
 * A storeroom with its product view models. InventoryEqual compares two of them product by
 * product, and Clone makes a deep copy.
 */
namespace TellaZa.Common.ViewModels;

public class StoreroomWithProductsVm
{
    public int Id { get; set; }
    public string Name { get; set; }
    
    public ICollection<StoreroomProductVm> Products { get; set; } = new List<StoreroomProductVm>();

    public bool InventoryEqual(StoreroomWithProductsVm otherStoreroom)
    {
        // A different product count ends the comparison at once with false.
        if (Products.Count != otherStoreroom.Products.Count)
            return false;
        
        foreach (var product in Products)
        {
            // Products are matched by ProductId, so their order in either list does not matter.
            // With duplicate ids, the first match is used.
            StoreroomProductVm? otherProduct = otherStoreroom.Products.FirstOrDefault(p => p.ProductId == product.ProductId);
            if (otherProduct is null)
                return false;
            
            if (!product.InventoryEqual(otherProduct))
                return false;
        }

        return true;
    }

    public StoreroomWithProductsVm Clone()
    {
        // Id and Name are copied and each product is cloned, so the copy shares no product objects
        // with the original.
        return new()
        {
            Id = Id,
            Name = Name,
            Products = Products.Select(p => p.Clone()).ToList()
        };
    }
}
