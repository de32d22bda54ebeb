// Stand-in for the TellaZa API server's inventory and storeroom settings endpoints (the real server is not part of this project).
namespace TellaZa.Api;

public static class InventoryEndpoints
{
    public static IEndpointRouteBuilder MapInventoryEndpoints(this IEndpointRouteBuilder app)
    {
        return app;
    }
}
