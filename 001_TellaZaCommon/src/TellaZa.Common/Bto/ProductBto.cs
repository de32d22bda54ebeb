/*
 * Represents a product with its code, description, color, size, price, stock and embroidery flag.
 * It links to categories and workpacks, to child products and to an optional super product.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Bto;

public partial class ProductBto
{
    public int ProductId { get; set; }

    public string? ProductCode { get; set; }

    public string? Description { get; set; }

    public int? AttachmentId { get; set; }

    /// <summary>
    /// ChildProducts, Categories and Workpacks all start as empty lists rather than null.
    /// </summary>
    public ICollection<ProductBto> ChildProducts { get; set; } = new List<ProductBto>();

    public ICollection<CategoryBto> Categories { get; set; } = new List<CategoryBto>();

    public ICollection<WorkpackBto> Workpacks { get; set; } = new List<WorkpackBto>();

    public string? Color { get; set; }

    public string? Size { get; set; }
    public bool Embroiderable { get; set; }

    public double? Price { get; set; }

    public int? InStock { get; set; }

    /// <summary>
    /// IsSuperProduct is a stored flag set on its own; it is not derived from ChildProducts or
    /// SuperProduct.
    /// </summary>
    public bool IsSuperProduct {  get; set; }
    public ProductBto? SuperProduct { get; set; }
}
