// Stand-in for the TellaZa API server's report endpoints (the real server is not part of this project).
namespace TellaZa.Api;

public static class ReportEndpoints
{
    public static IEndpointRouteBuilder MapReportEndpoints(this IEndpointRouteBuilder app)
    {
        return app;
    }
}
