/*
 * View model of a product held in a storeroom, with stock counts and thresholds. It may be a super
 * product that groups child variants. For a super product, Locked and Tracked read as true when
 * any child is set, writes to them cascade to the children, and total stock sums the children.
 * InventoryEqual compares two instances for differences in counts, thresholds and flags. Clone
 * makes a deep copy that can later be compared this way.
 */
namespace TellaZa.Common.ViewModels;

public class StoreroomProductVm
{
    public int StoreroomId { get; set; }
    public int ProductId { get; set; }
    public string ProductCode { get; set; }
    public string? Description { get; set; }
    public int? AttachmentId { get; set; }
    public string Color { get; set; }
    public string Size { get; set; }
    public int? AlertQty { get; set; }
    public int? TargetQty { get; set; }
    public int CurrentQty { get; set; }
    public int ConsignedQty { get; set; }
    
    /// <summary>
    /// Backing value used when the product is not a super product. A super product still stores the
    /// last value written but ignores it on read.
    /// </summary>
    private bool locked = false;
    public bool Locked
    {
        get
        {
            // One locked child makes the whole group read as locked, so children false, true,
            // false read true.
            if (IsSuperProduct)
                return ChildProducts.Any(c => c.Locked);
            return locked;
        }
        set
        {
            locked = value;
            // The write goes through each child's setter, so nested super products pass the value
            // down every level.
            if (IsSuperProduct)
                foreach (var c in ChildProducts)
                    c.Locked = value;
        }
    }
    public bool IsSuperProduct { get; set; }
    
    /// <summary>
    /// Starts true, so a new product reads as tracked until it is changed.
    /// </summary>
    private bool tracked = true;
    public bool Tracked
    {
        get
        {
            // Reads the children's backing field, not their Tracked property, so a child that is
            // itself a super product counts by its own stored value, not by its children's.
            if (IsSuperProduct)
                return ChildProducts.Any(cp => cp.tracked);

            return tracked;
        }
        set
        {
            tracked = value;

            // Unlike the read, the write goes through each child's property and so reaches all
            // levels.
            if (IsSuperProduct)
                foreach (var cp in ChildProducts)
                    cp.Tracked = value;
        }
    }
    
    public bool ExpandChildren { get; set; }
    public ICollection<StoreroomProductVm> ChildProducts { get; set; } = new List<StoreroomProductVm>();

    public void ToggleExpansion() => ExpandChildren = !ExpandChildren;
    /// <summary>
    /// On a super product with only some children tracked, Tracked reads true, so toggling untracks
    /// every child. ToggleLocked behaves the same way.
    /// </summary>
    public void ToggleTracking() => Tracked = !Tracked;
    public void ToggleLocked() => Locked = !Locked;

    /// <summary>
    /// Copies this product's alert and target levels onto each direct child, overwriting theirs
    /// even when the copied value is null. Grandchildren are left unchanged.
    /// </summary>
    public void ApplyStockThresholdsToChildren()
    {
        foreach (var c in ChildProducts)
        {
            c.AlertQty = this.AlertQty;
            c.TargetQty = this.TargetQty;
        }
    }
    
    /// <summary>
    /// Inits the Alert and Target quantities from the most common value of its children
    /// </summary>
    public void InitialiseThresholdsFromChildren()
    {
        // With no children, FirstOrDefault gives null. Null counts as a value of its own, so
        // children 5, 5 and 10 give 5. On a tie the value met first in ChildProducts wins, because
        // GroupBy keeps first-seen order and OrderByDescending is stable.
        AlertQty = ChildProducts.GroupBy(c => c.AlertQty).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
        TargetQty = ChildProducts.GroupBy(c => c.TargetQty).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
    }

    /// <summary>
    /// A null AttachmentId leaves an empty segment in the address.
    /// </summary>
    public string GetSrc() => $"https://www.shop.example/imagecache/ii_1_{this.AttachmentId}_5.png";
    
    public int GetTotalStock()
    {
        // A plain product returns its own count. A super product ignores its own CurrentQty and
        // sums the direct children's CurrentQty, not their totals, so children with 3, 0 and 7
        // give 10.
        if (!IsSuperProduct)
            return CurrentQty;
        
        return ChildProducts.Sum(c => c.CurrentQty);
    }

    public bool InventoryEqual(StoreroomProductVm otherProduct)
    {
        // Products with different ids are never equal, whatever their contents.
        if (ProductId != otherProduct.ProductId)
            return false;
        // For a super product only the children are compared, matched by ProductId. The parent's
        // own counts, thresholds and flags are not checked.
        if (IsSuperProduct)
        {
            // Equal counts, plus every child found in the other list, make the two sets the same
            // when ProductIds are unique within ChildProducts.
            if (ChildProducts.Count != otherProduct.ChildProducts.Count)
                return false;
            foreach (var childProd in ChildProducts)
            {
                StoreroomProductVm? o = otherProduct.ChildProducts.FirstOrDefault(cp => cp.ProductId == childProd.ProductId);
                if (o is null)
                    return false;

                if (!childProd.InventoryEqual(o))
                    return false;
            }
        }
        else
        {
            // This branch runs only for non-super products, so Locked and Tracked here return the
            // plain backing values.
            if (CurrentQty != otherProduct.CurrentQty)
                return false;
            
            if (ConsignedQty != otherProduct.ConsignedQty)
                return false;
            
            if (AlertQty != otherProduct.AlertQty)
                return false;
            
            if (TargetQty != otherProduct.TargetQty)
                return false;
            
            if (Locked != otherProduct.Locked)
                return false;
            
            if (Tracked != otherProduct.Tracked)
                return false;
        }

        return true;
    }
    
    /// <summary>
    /// Counts direct children only, so a super product with no children reports 0.
    /// </summary>
    public int TotalVariants => IsSuperProduct ? ChildProducts.Count : 1;
    
    /// <summary>
    /// Children are cloned recursively, and every field copied is a value or a string, so edits to
    /// the copy do not reach the original.
    /// </summary>
    public StoreroomProductVm Clone()
    {
        // Initializer assignments run in order. Locked is set before IsSuperProduct, and Tracked
        // before ChildProducts is replaced, so neither write cascades into the cloned children,
        // which keep their own values. The copy's backing fields take the original's computed
        // reads, so a super product with one locked child stores true.
        return new()
        {
            StoreroomId = StoreroomId,
            ProductId = ProductId,
            ProductCode = ProductCode,
            Description = Description,
            AttachmentId = AttachmentId,
            Color = Color,
            Size = Size,
            AlertQty = AlertQty,
            TargetQty = TargetQty,
            CurrentQty = CurrentQty,
            ConsignedQty = ConsignedQty,
            Locked = Locked,
            IsSuperProduct = IsSuperProduct,
            Tracked = Tracked,
            ExpandChildren = ExpandChildren,
            ChildProducts = ChildProducts.Select(cp => cp.Clone()).ToList()
        };
    }
}
