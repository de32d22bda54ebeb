// Stand-in for the TellaZa API server's conventions (the real server is not part of this project):
// how answers are written as JSON and how refusals are told to the web client.
using System.Text.Json;
using System.Text.Json.Serialization;
using TellaZa.Common.Dto;

namespace TellaZa.Api;

public static class ApiJson
{
    /// <summary>
    /// The options every endpoint writes with: property names as the C# names (the client's GetFromServer
    /// reads case-sensitively) and shared objects seen again on the same path left out instead of throwing.
    /// </summary>
    public static void Configure(JsonSerializerOptions options)
    {
        options.PropertyNamingPolicy = null;
        options.ReferenceHandler = ReferenceHandler.IgnoreCycles;
    }

    /// <summary>
    /// For graphs that share objects (a variant and its SuperProduct with ChildProducts) read by GetFromServer,
    /// which joins them again from $id/$ref. Not for callers that read with web defaults (GetFromJsonAsync).
    /// </summary>
    public static readonly JsonSerializerOptions Preserve = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = null,
        ReferenceHandler = ReferenceHandler.Preserve,
    };
}

public static class ApiResults
{
    /// <summary>Writes the value with $id/$ref metadata (see <see cref="ApiJson.Preserve"/>).</summary>
    public static IResult WithReferences<T>(T value) => Results.Json(value, ApiJson.Preserve);

    /// <summary>A refusal whose body the client shows as text.</summary>
    public static IResult Forbidden(string message) => Results.Text(message, statusCode: StatusCodes.Status403Forbidden);

    public static IResult NotFound(string message) => Results.Text(message, statusCode: StatusCodes.Status404NotFound);

    public static IResult BadRequest(string message) => Results.Text(message, statusCode: StatusCodes.Status400BadRequest);

    public static IResult NotSignedIn() => Results.Text("Nobody is signed in.", statusCode: StatusCodes.Status401Unauthorized);

    /// <summary>Null when someone is signed in, else the refusal to return.</summary>
    public static IResult? RequireSignedIn(Store store) => store.SignedInLoginId is null ? NotSignedIn() : null;

    /// <summary>Null when the signed-in login is an administrator, else the refusal to return.</summary>
    public static IResult? RequireAdmin(Store store) =>
        RequireSignedIn(store) ?? (store.IsSignedInAdmin ? null : Forbidden("Only an administrator may do this."));

    /// <summary>The signed-in login's current storeroom, or the refusal to return when there is none.</summary>
    public static IResult? RequireCurrentStoreroom(Store store, out Storeroom storeroom)
    {
        storeroom = store.CurrentStoreroom!;
        if (RequireSignedIn(store) is IResult denied)
        {
            return denied;
        }
        return storeroom is null ? NotFound("No storeroom is selected.") : null;
    }

    /// <summary>Null when the signed-in login may use the storeroom, else the refusal to return.</summary>
    public static IResult? RequireStoreroom(Store store, int storeroomId, out Storeroom storeroom)
    {
        storeroom = store.FindStoreroom(storeroomId)!;
        if (RequireSignedIn(store) is IResult denied)
        {
            return denied;
        }
        if (storeroom is null)
        {
            return NotFound($"There is no storeroom {storeroomId}.");
        }
        return store.MayUseStoreroom(store.SignedInLoginId!.Value, storeroomId)
            ? null
            : Forbidden($"The signed-in login may not use storeroom {storeroomId}.");
    }
}
