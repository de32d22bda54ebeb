/*
 * Describes the client session: a loading flag, initialization, a sync that can request a
 * storeroom, nullable identity and storeroom values, and a change event.
 */
namespace TellaZa.Web.Client.Services;

public interface ISessionService
{
    event Action? SessionDataChanged;

    bool Loading { get; }

    Task InitializeAsync();

    Task SyncSessionData(int? desiredStoreroomId = null);

    bool HasSessionData { get; }

    int? LoginId { get; }
    int? StoreroomManagerId { get; }
    int? CustomerId { get; }
    string? UserName { get; }
    bool IsWpAdmin { get; }
    int? CurrentStoreroomId { get; }
    string? CurrentStoreroomName { get; }
}
