/*
 * Names a group of web reports and holds its reports in IsWebReports, which stays null until
 * assigned.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Dto;

public partial class WebReportGroup
{
    public int Id { get; set; }

    public string GroupName { get; set; } = null!;

    public string GroupDescription { get; set; } = null!;

    public ICollection<WebReport> IsWebReports { get; set; } = null!;
}
