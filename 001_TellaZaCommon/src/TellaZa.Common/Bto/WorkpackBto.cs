/*
 * A workpack's id, code and description with its products; Products starts as an empty list.
 */
using System.Collections.Generic;


namespace TellaZa.Common.Bto;

public partial class WorkpackBto
{
    public int Id { get; set; }

    public string? Code { get; set; }

    public string? Description { get; set; }

    public ICollection<ProductBto> Products { get; set; } = new List<ProductBto>();



}
