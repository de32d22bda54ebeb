// Stand-in for the TellaZa API server's issue and return stock endpoints (the real server is not part of this project).
namespace TellaZa.Api;

public static class IssueReturnEndpoints
{
    public static IEndpointRouteBuilder MapIssueReturnEndpoints(this IEndpointRouteBuilder app)
    {
        return app;
    }
}
