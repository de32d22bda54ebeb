/*
 * Base for client components that supplies injected navigation, configuration, HTTP and session
 * services, plus JSON GET and POST helpers. OnInitialized records the current URI and its parts
 * and subscribes two overridable session-change hooks, which Dispose detaches again. Both helpers
 * return default if the passed token is cancelled by the time the request returns. On any
 * non-success status they throw an Exception carrying the status code and response body. The GET
 * overloads that take QueryParameter values build the query string and then delegate to the plain
 * GET.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using TellaZa.Web.Client.Infrastructure;

namespace TellaZa.Web.Client.Components;

public class BaseComponent: ComponentBase, IDisposable
{
	[Inject] protected NavigationManager Navigation { get; set; } = null!;
	[Inject] protected IConfiguration Configuration { get; set; } = null!;
	[Inject] protected HttpClient Http { get; set; } = null!;
	[Inject] protected Services.ISessionService Session { get; set; } = null!;

	/// <summary>
	/// Preserve lets GET responses that use $id/$ref metadata deserialize into shared or cyclic
	/// references.
	/// </summary>
	readonly JsonSerializerOptions opts = new()
	{
		ReferenceHandler = ReferenceHandler.Preserve
	};

	protected string currentUri = null!;
	protected string baseUri = null!;
	protected string host = null!;
	protected string path = null!;
	protected string queryString = null!;
	protected string urlPrefixConfigKey = null!;

	protected override void OnInitialized()
	{
		Session.SessionDataChanged += OnSessionChanged!;
		Session.SessionDataChanged += OnSessionChangedAsync!;
		currentUri = Navigation.Uri;
		baseUri = Navigation.BaseUri;
		var uri = new Uri(currentUri);
		host = uri.Host;
		path = uri.AbsolutePath;
		queryString = uri.Query;
		urlPrefixConfigKey = "HttpApiUrlPrefix";
	}
	protected async Task<T?> GetFromServer<T>(string routeUrl, CancellationToken? token = null)
	{
		var response = token == null
			? await Http.GetAsync(routeUrl)
			: await Http.GetAsync(routeUrl, (CancellationToken)token);

		// This is checked after the request completes, so a token cancelled by then yields default
		// rather than deserialized content.
		if (token?.IsCancellationRequested == true)
		{
			return default;
		}

		if (!response.IsSuccessStatusCode)
		{
			var contentError = await response.Content.ReadAsStringAsync();
			throw new Exception($"[{response.StatusCode}] {contentError}");
		}
		return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(), opts);
	}
	protected async Task<T?> GetFromServer<T>(string routeUrl, IEnumerable<QueryParameter> parameters, CancellationToken? token = null)
	{
		// For example, "/x" plus b=2 gives "/x?b=2", while "/x?a=1" gives "/x?a=1&b=2"; p.Value
		// throws for a parameter with zero or several values.
		bool startQuestionMark = !routeUrl.Contains('?');
		var queryStrings = string.Join('&', parameters.Select(p => p.Name + "=" + p.Value));
		string url = routeUrl + (startQuestionMark ? "?" : "&") + queryStrings;
		return await GetFromServer<T?>(url, token);
	}
	protected async Task<T?> GetFromServer<T>(string routeUrl, QueryParameter parameter, CancellationToken? token = null)
	{
		return await GetFromServer<T>(routeUrl, new List<QueryParameter> { parameter }, token);
	}
	protected async Task<TResponse?> PostToServer<TValue, TResponse>(string routeUrl, TValue value, CancellationToken? token = null)
	{
		var response = token == null
			? await Http.PostAsJsonAsync<TValue>(routeUrl, value)
			: await Http.PostAsJsonAsync<TValue>(routeUrl, value, (CancellationToken)token);
		
		if (token?.IsCancellationRequested == true)
		{
			return default;
		}

		if (!response.IsSuccessStatusCode)
		{
			var contentError = await response.Content.ReadAsStringAsync();
			string status = $"Error {response.StatusCode}";
			throw new Exception($"[{status}] {contentError}");
		}
		var responseBody = await response.Content.ReadAsStringAsync();
		return JsonSerializer.Deserialize<TResponse>(responseBody);
	}

	protected virtual void OnSessionChanged() { }
	/// <summary>
	/// This default does nothing; subclasses override it to react to session data changes.
	/// </summary>
	protected virtual async void OnSessionChangedAsync()
	{
		await Task.CompletedTask;
	}

	/// <summary>
	/// A missing key and text that does not parse as an int, such as "abc", both yield the supplied
	/// default.
	/// </summary>
	protected int GetConfigInt(string key, int @default)
	{
		return int.TryParse(Configuration[key], out int result) ? result : @default;
	}
	public void Dispose()
	{
		Session.SessionDataChanged -= OnSessionChanged!;
		Session.SessionDataChanged -= OnSessionChangedAsync!;
	}
}
