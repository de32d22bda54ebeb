// Stand-in for the TellaZa API server's session endpoints and the Zenritro sign-out
// (the real server is not part of this project).
using TellaZa.Common.Dto;

namespace TellaZa.Api;

public static class SessionEndpoints
{
    public static IEndpointRouteBuilder MapSessionEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/Session/SyncSessionData", SyncSessionData);
        app.MapGet("/StoreroomManager/GetStoreroomsByLoginId", GetStoreroomsByLoginId);
        app.MapGet("/Repo/SettingValue", GetSettingValue);
        app.MapGet("/logout", Logout);
        return app;
    }

    /// <summary>The session of the signed-in login, switched to the desired storeroom when it may use it.</summary>
    private static IResult SyncSessionData(Store store, int? desiredStoreroomId)
    {
        lock (store.Sync)
        {
            if (desiredStoreroomId is int storeroomId && !store.TrySwitchStoreroom(storeroomId))
            {
                return ApiResults.Forbidden($"The signed-in login may not use storeroom {storeroomId}.");
            }
            return Results.Json(store.GetSessionData());
        }
    }

    /// <summary>The storerooms (not deleted) that login manages; by default the signed-in login.</summary>
    private static IResult GetStoreroomsByLoginId(Store store, int? loginId)
    {
        lock (store.Sync)
        {
            int? id = loginId ?? store.SignedInLoginId;
            List<Storeroom> storerooms = id is int lid ? store.ManagedStorerooms(lid) : [];
            return Results.Json(storerooms);
        }
    }

    /// <summary>The current storeroom's value of a setting (or the definition's default), as a JSON string.</summary>
    private static IResult GetSettingValue(Store store, int settingDefId)
    {
        lock (store.Sync)
        {
            if (ApiResults.RequireCurrentStoreroom(store, out Storeroom storeroom) is IResult denied)
            {
                return denied;
            }
            string? value = store.GetSettingValue(storeroom.Id, settingDefId);
            return value is null
                ? ApiResults.NotFound($"There is no setting definition {settingDefId}.")
                : Results.Json(value);
        }
    }

    /// <summary>Signs out of the sign-in stand-in and goes back to the start page.</summary>
    private static IResult Logout(Store store)
    {
        store.SignOut();
        return Results.Redirect("/");
    }
}
