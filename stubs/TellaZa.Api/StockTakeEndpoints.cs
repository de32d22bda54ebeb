// Stand-in for the TellaZa API server's stock take endpoints (the real server is not part of this project).
namespace TellaZa.Api;

public static class StockTakeEndpoints
{
    public static IEndpointRouteBuilder MapStockTakeEndpoints(this IEndpointRouteBuilder app)
    {
        return app;
    }
}
