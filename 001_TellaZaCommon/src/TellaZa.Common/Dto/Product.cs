/*
 * Describes a product with its code, description, colour, size, price and stock. A super product
 * groups child variants through ChildProducts, and each child points back through SuperProduct.
 * The product also carries its categories and workpacks.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Dto;

public class Product
{
    public int Id { get; set; }

    public string? ProductCode { get; set; }

    public string? Description { get; set; }

    public int? AttachmentId { get; set; }

    public string? Color { get; set; }

    public string? Size { get; set; }

    public bool Embroiderable { get; set; }

    public decimal? Price { get; set; }

    public string? PriceCalcType { get; set; }

    public int? InStock { get; set; }

    public bool IsSuperProduct { get; set; }

    public ICollection<Product> ChildProducts { get; set; } = new List<Product>();

    public Product? SuperProduct { get; set; }

    public ICollection<Category> Categories { get; set; } = new List<Category>();

    public ICollection<Workpack> Workpacks { get; set; } = new List<Workpack>();

    /// <summary>
    /// Both integer-keyed maps start empty. Allocation values are nullable, while usage values are
    /// not.
    /// </summary>
    public Dictionary<int, int?> Allocations { get; set; } = new();
    
    public Dictionary<int, int> Usages { get; set; } = new();
    
    public Stock? Stock { get; set; }
}
