/*
 * Carries a category's code, description and optional attachment id, plus the products in it;
 * Products starts as an empty list, never null.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Bto;

public partial class CategoryBto
{
    public int Id { get; set; }

    public string CategoryCode { get; set; } = null!;

    public string Description { get; set; } = null!;

    public string? AttachmentId { get; set; }

    public ICollection<ProductBto> Products { get; set; } = new List<ProductBto>();
}
