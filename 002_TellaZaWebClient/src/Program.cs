using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;
using TellaZa.Web.Client;
using TellaZa.Web.Client.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddScoped<ISessionService, SessionService>();
builder.Services.AddMudServices();

var host = builder.Build();

// the session is known before the first render, so NavMenu and the pages see it
await host.Services.GetRequiredService<ISessionService>().InitializeAsync();

await host.RunAsync();
