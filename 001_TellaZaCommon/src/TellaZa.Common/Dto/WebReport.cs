/*
 * Describes one web report: display name and description, an optional stored procedure name, the
 * group it belongs to, and its parameters, which start as an empty list.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Dto;

public partial class WebReport
{
    public int Id { get; set; }

    public int WebReportGroupId { get; set; }

    public string Description { get; set; } = null!;

    public string Name { get; set; } = null!;

    public string? StoredProcedureName { get; set; }

    public WebReportGroup WebReportGroup { get; set; } = null!;

    public ICollection<WebReportParameter> WebReportParameters { get; set; } = new List<WebReportParameter>();
}
