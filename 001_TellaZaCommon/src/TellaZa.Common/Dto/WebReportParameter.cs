/*
 * Defines one input of a web report: label, parameter name, data type, validation, source and
 * default, plus two ordering numbers and mandatory, hidden and autocomplete flags.
 */
namespace TellaZa.Common.Dto;

public partial class WebReportParameter
{
    public int Id { get; set; }

    public int WebReportId { get; set; }

    public string Label { get; set; } = null!;

    public string ParameterName { get; set; } = null!;

    public string? DataType { get; set; }

    public string? DataValidation { get; set; }

    public string? DataSource { get; set; }

    public string? Default { get; set; }

    /// <summary>
    /// Sequence and SortSeq are separate integers; neither is derived from the other.
    /// </summary>
    public int Sequence { get; set; }

    public int SortSeq { get; set; }

    public bool Mandatory { get; set; }

    public bool Hidden { get; set; }

    public bool AutoComplete { get; set; }

    public WebReport WebReport { get; set; } = null!;
}
