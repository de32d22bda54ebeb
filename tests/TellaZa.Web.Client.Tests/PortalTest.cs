using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using TellaZa.Api;
using TellaZa.Web.Client.Services;

namespace TellaZa.Web.Client.Tests;

/// <summary>
/// Renders the real pages with the services the client's Program.cs registers, their HttpClient
/// reaching the stand-in server (stubs/TellaZa.Api) run in-process on a fresh copy of its seed.
/// </summary>
public abstract class PortalTest : BunitContext, IAsyncLifetime
{
	private WebApplicationFactory<Program>? server;

	protected PortalTest()
	{
		// Matches the five-second window of Eventually, so WaitForAssertion and WaitForState give
		// up at the same point.
		DefaultWaitTimeout = TimeSpan.FromSeconds(5);
		// Loose mode returns default results for JS calls no test set up, such as alert and
		// downloadFileFromByteArray, and still records them for VerifyInvoke and Invocations.
		JSInterop.Mode = JSRuntimeMode.Loose;
		Services.AddMudServices();
	}

	/// <summary>The stand-in's data, to check what the server now holds</summary>
	protected Store Store => server!.Services.GetRequiredService<Store>();

	protected ISessionService Session => Services.GetRequiredService<ISessionService>();

	/// <summary>Starts the stand-in signed in as <paramref name="login"/> and initialises the session, as Program.cs does</summary>
	protected async Task SignInAs(string login, int? storeroomId = null)
	{
		// A new factory per sign-in gives each test a fresh server, and the SignedInLogin setting
		// decides who it treats as signed in. Store and StopServer dereference this field, so
		// SignInAs must run first.
		server = new WebApplicationFactory<Program>()
			.WithWebHostBuilder(b => b.UseSetting("SignedInLogin", login));
		var http = server.CreateClient();
		Services.AddSingleton(http);
		// The empty prefix sends the client's requests to relative paths on the test client's base
		// address. A zero input delay lets typeahead searches start without waiting.
		Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
			.AddInMemoryCollection(new Dictionary<string, string?> { ["HttpApiUrlPrefix"] = "", ["AutoCompleteInputDelay"] = "0" })
			.Build());
		// Everything is registered before the first resolve on the next line. SignInAs is called
		// once per test, before anything is rendered.
		Services.AddScoped<ISessionService, SessionService>();
		await Session.InitializeAsync();
		if (storeroomId.HasValue)
			await Session.SyncSessionData(storeroomId);
	}

	/// <summary>Stops the stand-in: the client's calls then fail as when the server cannot be reached</summary>
	protected void StopServer() => server!.Dispose();

	/// <summary>
	/// Re-renders until the assertion holds: for changes a component makes off the renderer's thread,
	/// which the browser's single thread would have rendered
	/// </summary>
	protected static async Task Eventually<T>(IRenderedComponent<T> cut, Action assertion) where T : IComponent
	{
		// Each pass re-renders and retries every 50 ms. Once the deadline passes, the exception
		// filter no longer matches, so the assertion's own failure reaches the test.
		for (var until = DateTime.Now.AddSeconds(5); ; await Task.Delay(50))
		{
			try
			{
				cut.Render();
				assertion();
				return;
			}
			catch (Exception) when (DateTime.Now < until) { }
		}
	}

	/// <summary>Waits until the component stops re-rendering: for pages that load their data more than once</summary>
	protected static async Task Settled<T>(IRenderedComponent<T> cut) where T : IComponent
	{
		// Returns only after a 300 ms pause with no new render, so a page that keeps re-rendering
		// never lets it return.
		int renders;
		do
		{
			renders = cut.RenderCount;
			await Task.Delay(300);
		}
		while (cut.RenderCount != renders);
	}

	/// <summary>
	/// Nothing to prepare per test; the constructor and SignInAs do the setup.
	/// </summary>
	public Task InitializeAsync() => Task.CompletedTask;

	async Task IAsyncLifetime.DisposeAsync()
	{
		await base.DisposeAsync();
		// Null when the test never signed in.
		server?.Dispose();
	}
}
