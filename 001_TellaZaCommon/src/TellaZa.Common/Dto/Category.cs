/*
 * Describes a product category that can sit under several parent categories and hold child
 * categories and products. Each collection starts empty, never null.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Dto;

public class Category
{
    public int Id { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
    public int? AttachmentId { get; set; }

    public ICollection<Category> SuperCategories { get; set; } = new List<Category>();
    public ICollection<Category> SubCategories { get; set; } = new List<Category>();
    public ICollection<Product> Products { get; set; } = new List<Product>();
}
