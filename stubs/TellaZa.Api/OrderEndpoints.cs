// Stand-in for the TellaZa API server's order endpoints (the real server is not part of this project).
namespace TellaZa.Api;

public static class OrderEndpoints
{
    public static IEndpointRouteBuilder MapOrderEndpoints(this IEndpointRouteBuilder app)
    {
        return app;
    }
}
