// Stand-in for the TellaZa API server's report stored procedures (spSrStockTakeHistory, spSrIssuedStock,
// spSrStockLevelsByCustomer; the real server is not part of this project): the report tables computed from the store.
using System.Globalization;
using TellaZa.Common;
using TellaZa.Common.Bto;
using TellaZa.Common.Dto;
using TellaZa.Common.Enums;

namespace TellaZa.Api;

/// <summary>A report's rows, each column name to its value, in column order.</summary>
public class ReportTable : List<Dictionary<string, object?>>;

public partial class Store
{
    /// <summary>The reports a storeroom manager may run; the others are for administrators.</summary>
    public static readonly string[] ManagerReportProcedures = ["spSrStockTakeHistory", "spSrIssuedStock"];

    public List<WebReport> StoreroomReports() =>
        WebReports.Where(r => r.WebReportGroupId == Constants.STOREROOM_WEB_REPORT_GROUP_ID).OrderBy(r => r.Id).ToList();

    /// <summary>The storerooms an administrator's report covers: the one chosen, else the customer's, else every one.</summary>
    public List<int> AdminReportScope(int? customerId, int? storeroomId) =>
        storeroomId is int sid ? [sid]
        : customerId is int cid ? CustomerStorerooms(cid).Select(s => s.Id).ToList()
        : Storerooms.Where(s => s.DeleteDt is null).Select(s => s.Id).ToList();

    /// <summary>The report's rows over those storerooms; throws FormatException for a parameter value of the wrong type.</summary>
    public ReportTable RunReport(WebReport report, ReportRequest request, IReadOnlyCollection<int> storeroomIds) =>
        report.StoredProcedureName switch
        {
            "spSrStockTakeHistory" => StockTakeHistory(storeroomIds, DateParam(request, "@FromDate"), DateParam(request, "@ToDate")),
            "spSrIssuedStock" => IssuedStock(storeroomIds, DateParam(request, "@FromDate"), DateParam(request, "@ToDate"),
                BoolParam(request, "@IncludeReturned")),
            "spSrStockLevelsByCustomer" => StockLevels(storeroomIds, Param(request, "@ProductCode"), IntParam(request, "@MinQty"),
                BoolParam(request, "@LowOnly")),
            _ => throw new InvalidOperationException($"Report {report.Id} has no procedure {report.StoredProcedureName}."),
        };

    /// <summary>Each counted product of the stock takes from one day to the other (both included).</summary>
    private ReportTable StockTakeHistory(IReadOnlyCollection<int> storeroomIds, DateTime? from, DateTime? to)
    {
        var table = new ReportTable();
        foreach (StockTake st in StockTakes.Where(st => storeroomIds.Contains(st.StoreroomId) && InRange(st.Date, from, to)).OrderBy(st => st.Date))
        {
            foreach (StockTakeProduct line in st.StockTakeProducts)
            {
                table.Add(new()
                {
                    ["Stock_Take_Date"] = st.Date,
                    ["Storeroom"] = FindStoreroom(st.StoreroomId, includeDeleted: true)?.Name,
                    ["Manager"] = StoreroomManagers.FirstOrDefault(m => m.Id == st.StoreroomManagerId)?.Name,
                    ["Product_Code"] = line.Product.ProductCode,
                    ["Description"] = line.Product.Description,
                    ["Expected_Qty"] = line.ExpectedQty,
                    ["Counted_Qty"] = line.ActualQty,
                    ["Difference"] = line.ActualQty - line.ExpectedQty,
                    ["Comment"] = line.Comment,
                });
            }
        }
        return table;
    }

    /// <summary>The issues from one day to the other (both included), with the quantity returned since when asked.</summary>
    private ReportTable IssuedStock(IReadOnlyCollection<int> storeroomIds, DateTime? from, DateTime? to, bool includeReturned)
    {
        var table = new ReportTable();
        foreach (Transaction t in Transactions
            .Where(t => t.TransactionTypeId == (int)TransactionType.Issue && storeroomIds.Contains(t.StoreroomId) && InRange(t.Date, from, to))
            .OrderBy(t => t.Date))
        {
            var row = new Dictionary<string, object?>
            {
                ["Date"] = t.Date,
                ["Storeroom"] = t.Storeroom.Name,
                ["Product_Code"] = t.Product.ProductCode,
                ["Description"] = t.Product.Description,
                ["Qty"] = t.Qty,
                ["Issued_To"] = t.TeamMember is TeamMember tm ? $"{tm.FirstName} {tm.LastName}" : t.IssueTo,
                ["Workpack"] = t.Workpack?.Code,
                ["Manager"] = t.Manager?.Name,
            };
            if (includeReturned)
            {
                row["Returned_Qty"] = t.ReturnedQty;
            }
            table.Add(row);
        }
        return table;
    }

    /// <summary>The stock rows whose product code contains the text, with at least that quantity, and under their alert when asked.</summary>
    private ReportTable StockLevels(IReadOnlyCollection<int> storeroomIds, string? productCode, int? minQty, bool lowOnly)
    {
        var table = new ReportTable();
        foreach (Stock s in Stocks
            .Where(s => s.DeleteDt is null && storeroomIds.Contains(s.StoreroomId)
                && (productCode is null || s.Product.ProductCode.Contains(productCode, StringComparison.OrdinalIgnoreCase))
                && (minQty is null || s.CurrentQty >= minQty)
                && (!lowOnly || s.AlertQty is int alert && s.CurrentQty < alert))
            .OrderBy(s => s.StoreroomId).ThenBy(s => s.Product.ProductCode))
        {
            Storeroom storeroom = FindStoreroom(s.StoreroomId, includeDeleted: true)!;
            table.Add(new()
            {
                ["Customer"] = storeroom.CustomerName,
                ["Storeroom"] = storeroom.Name,
                ["Product_Code"] = s.Product.ProductCode,
                ["Description"] = s.Product.Description,
                ["Current_Qty"] = s.CurrentQty,
                ["Alert_Qty"] = s.AlertQty,
                ["Target_Qty"] = s.TargetQty,
            });
        }
        return table;
    }

    private static bool InRange(DateTime date, DateTime? from, DateTime? to) =>
        (from is null || date >= from.Value.Date) && (to is null || date < to.Value.Date.AddDays(1));

    /// <summary>The value sent for that parameter (named with or without @), null when empty or not sent.</summary>
    private static string? Param(ReportRequest request, string sqlName) =>
        request.Parameters.FirstOrDefault(p => p.SqlName == sqlName)?.Value is string value && !string.IsNullOrWhiteSpace(value) ? value.Trim() : null;

    private static DateTime? DateParam(ReportRequest request, string sqlName) =>
        Param(request, sqlName) is string value
            ? DateTime.TryParse(value, CultureInfo.InvariantCulture, out DateTime date) ? date : throw new FormatException($"{sqlName} '{value}' is not a date.")
            : null;

    private static int? IntParam(ReportRequest request, string sqlName) =>
        Param(request, sqlName) is string value
            ? int.TryParse(value, CultureInfo.InvariantCulture, out int number) ? number : throw new FormatException($"{sqlName} '{value}' is not a whole number.")
            : null;

    private static bool BoolParam(ReportRequest request, string sqlName) =>
        Param(request, sqlName) is string value && bool.TryParse(value, out bool flag) && flag;

    /// <summary>The table as CSV: a header line of the column names, then one line a row.</summary>
    public static string ToCsv(ReportTable table)
    {
        List<string> columns = table.SelectMany(row => row.Keys).Distinct().ToList();
        var lines = new List<string> { string.Join(",", columns.Select(CsvField)) };
        foreach (Dictionary<string, object?> row in table)
        {
            lines.Add(string.Join(",", columns.Select(c => CsvField(row.GetValueOrDefault(c) switch
            {
                DateTime date => date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                IFormattable value => value.ToString(null, CultureInfo.InvariantCulture),
                object value => value.ToString(),
                null => "",
            }))));
        }
        return string.Join("\r\n", lines) + "\r\n";
    }

    private static string CsvField(string? text) =>
        text is not null && text.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text ?? "";
}
