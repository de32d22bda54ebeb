// Stand-in for the TellaZa API server's report endpoints (the real server is not part of this project).
using System.Text;
using TellaZa.Common.Bto;
using TellaZa.Common.Dto;

namespace TellaZa.Api;

public static class ReportEndpoints
{
    public static IEndpointRouteBuilder MapReportEndpoints(this IEndpointRouteBuilder app)
    {
        RouteGroupBuilder reports = app.MapGroup("/Report");
        reports.MapGet("/GetStoreroomReports", GetStoreroomReports);
        reports.MapPost("/RunReport", RunReport);
        reports.MapPost("/ExportReportToCsv", ExportReportToCsv);
        return app;
    }

    /// <summary>The storeroom report group's reports with their parameters (the page hides the admin-only ones from managers).</summary>
    private static IResult GetStoreroomReports(Store store)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireSignedIn(store) is IResult denied)
            {
                return denied;
            }
            return ApiResults.WithReferences(store.StoreroomReports());
        }
    }

    /// <summary>The report's rows as a JSON array of row objects.</summary>
    private static IResult RunReport(Store store, ReportRequest request)
    {
        lock (store.Sync)
        {
            return Run(store, request, out ReportTable table) ?? Results.Json(table);
        }
    }

    /// <summary>The report's rows as CSV.</summary>
    private static IResult ExportReportToCsv(Store store, ReportRequest request)
    {
        lock (store.Sync)
        {
            return Run(store, request, out ReportTable table)
                ?? Results.File(Encoding.UTF8.GetBytes(Store.ToCsv(table)), "text/csv", "report.csv");
        }
    }

    /// <summary>
    /// Runs the report over the current storeroom, or for an administrator over the customer (lCustomerId) or
    /// storeroom (lStoreroomId) sent, else every storeroom. Null when it ran, else the refusal to return.
    /// </summary>
    private static IResult? Run(Store store, ReportRequest request, out ReportTable table)
    {
        table = [];
        if (ApiResults.RequireSignedIn(store) is IResult notSignedIn)
        {
            return notSignedIn;
        }
        WebReport? report = store.StoreroomReports().FirstOrDefault(r => r.Id == request.WebReportId);
        if (report is null)
        {
            return ApiResults.NotFound($"There is no report {request.WebReportId}.");
        }

        List<int> storeroomIds;
        if (store.IsSignedInAdmin)
        {
            int? customerId = int.TryParse(request.Parameters.FirstOrDefault(p => p.SqlName == "@lCustomerId")?.Value, out int cid) ? cid : null;
            int? storeroomId = int.TryParse(request.Parameters.FirstOrDefault(p => p.SqlName == "@lStoreroomId")?.Value, out int sid) ? sid : null;
            storeroomIds = store.AdminReportScope(customerId, storeroomId);
        }
        else if (!Store.ManagerReportProcedures.Contains(report.StoredProcedureName))
        {
            return ApiResults.Forbidden($"Only an administrator may run the report {report.Name}.");
        }
        else if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult noStoreroom)
        {
            return noStoreroom;
        }
        else
        {
            storeroomIds = [storeroom.Id];
        }

        try
        {
            table = store.RunReport(report, request, storeroomIds);
            return null;
        }
        catch (FormatException ex)
        {
            return ApiResults.BadRequest(ex.Message);
        }
    }
}
