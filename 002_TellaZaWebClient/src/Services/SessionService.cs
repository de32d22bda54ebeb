using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using TellaZa.Common.Bto;
using TellaZa.Common.Exceptions;
using TellaZa.Web.Client.Layout;

namespace TellaZa.Web.Client.Services;

public class SessionService : ISessionService
{
    /// <summary>
    /// A SessionData object, which contains login and storeroom information
    /// </summary>
    private SessionData? sessionData = null;

    /// <summary>
    /// An event that is emitted when the value of <c>sessionData</c> is changed
    /// </summary>
    public event Action? SessionDataChanged;

    /// <summary>
    /// Bool indicating whether the ISessionService is currently loading
    /// </summary>
    public bool Loading { get; private set; }

    /// <summary>
    /// HTTP Client object
    /// </summary>
    private HttpClient http;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="http">HTTP client</param>
    /// <param name="config">IConfiguration object</param>
    public SessionService(HttpClient http, IConfiguration config)
    {
        // Loading is set true before any sync has run, so the layout shows the loader rather than
        // the not-logged-in notice.
        this.http = http;

        // set loading to true by default
        Loading = true;
    }

    /// <summary>
    /// Initializes sessionData, meant to be called after instantiation
    /// </summary>
    /// <returns></returns>
    public async Task InitializeAsync()
    {
        await SyncSessionData();
    }

    /// <summary>
    /// Syncrhonise session data with the server
    /// </summary>
    /// <param name="desiredStoreroomId">The Id of the desired storeroomId. If null, the server will return the most recently used storeroom</param>
    /// <returns></returns>
    public async Task SyncSessionData(int? desiredStoreroomId = null)
    {
        // No event is raised here. Listeners only see Loading true on their next render.
        Loading = true;

        // Any failure, including a forbidden storeroom change, leaves result null. The current
        // session is then cleared and LoginId reads as null.
        SessionData? result = null;

        try {
            result = await SyncSessionDataWithServer(desiredStoreroomId);
        }
        catch (ForbiddenException ex) {
            Console.WriteLine(ex.Message);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error syncing session data: {ex.Message}");
        }
        finally
        {
            // Reset before the event is raised, so handlers render with Loading false.
            Loading = false;
        }

        // Note that using this logic the event will not be emitted if result and sessionData are both null
        if (result != sessionData) {
            // Assigned before invoking, so handlers read the new values.
            sessionData = result;
            SessionDataChanged?.Invoke();
        }
    }

    /// <summary>
    /// Calls the server endpoint to sync session data
    /// </summary>
    /// <param name="desiredStoreroomId">The Id of the desired storeroomId. If null, the server will return the most recently used storeroom</param>
    /// <returns></returns>
    private async Task<SessionData> SyncSessionDataWithServer(int? desiredStoreroomId)
    {
        // For example, 7 gives "Session/SyncSessionData?desiredStoreroomId=7", and null gives no
        // query string. The path is relative to the HttpClient's base address.
        string queryString = desiredStoreroomId.HasValue ? $"?desiredStoreroomId={desiredStoreroomId}" : "";
        string endpoint = "Session/SyncSessionData" + queryString;

        HttpResponseMessage response = await http.GetAsync(endpoint);

        // Checked before the general success test, so a 403 surfaces as a ForbiddenException
        // rather than a generic one.
        if (response.StatusCode == HttpStatusCode.Forbidden)
        {
            throw new ForbiddenException("Logged in user does not have access to the requested storeroom");
        }
        if (!response.IsSuccessStatusCode)
        {
            throw new Exception("Failed to get session data from server: " + response.ReasonPhrase);
        }

        // A null body is turned into an exception, so callers never get a null SessionData from
        // this method.
        return await response.Content.ReadFromJsonAsync<SessionData>()
                ?? throw new Exception("Unexpected null response from server");
    }
    
    /// <summary>
    /// Whether session data has been loaded from the server
    /// </summary>
    public bool HasSessionData => sessionData != null;

    /// <summary>
    /// Properties for accessing the elements of the session data
    /// </summary>
    public int? LoginId => sessionData?.LoginId;
    public int? StoreroomManagerId => sessionData?.StoreroomManagerId;
    public int? CustomerId => sessionData?.CustomerId;
    public string? UserName => sessionData?.UserName;
    /// <summary>
    /// Reads false, not null, when no session data is loaded.
    /// </summary>
    public bool IsWpAdmin => (sessionData?.IsWpAdmin ?? false);
    public int? CurrentStoreroomId => sessionData?.CurrentStoreroomId;
    public string? CurrentStoreroomName => sessionData?.CurrentStoreroomName;
}
