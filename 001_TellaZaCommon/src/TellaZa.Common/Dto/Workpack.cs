/*
 * A workpack's id, optional code and description, and its products, which start as an empty list.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Dto;

public partial class Workpack
{
    public int Id { get; set; }

    public string? Code { get; set; }

    public string? Description { get; set; }

    public ICollection<Product> Products { get; set; } = new List<Product>();
}
