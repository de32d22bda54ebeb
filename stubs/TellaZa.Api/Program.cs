// Stand-in for the TellaZa API server and the Zenritro sign-in (the real ones are not part of this project):
// hosts the built web client and answers its calls from the in-memory Store seeded from seed.json.
using TellaZa.Api;

var builder = WebApplication.CreateBuilder(args);

// Serve the client's framework files and package assets from the build output in every environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.ConfigureHttpJsonOptions(options => ApiJson.Configure(options.SerializerOptions));

// "SignedInLogin" names the login the sign-in stand-in has signed in (empty: nobody);
// e.g. dotnet run --project stubs/TellaZa.Api -- --SignedInLogin=manager
builder.Services.AddSingleton(services => new Store(
    Store.FindSeedFile(services.GetRequiredService<IWebHostEnvironment>().ContentRootPath),
    services.GetRequiredService<IConfiguration>()["SignedInLogin"]));

var app = builder.Build();

// Load the seed now, so a broken seed stops the start.
app.Services.GetRequiredService<Store>();

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

app.MapSessionEndpoints();
app.MapAdminEndpoints();
app.MapInventoryEndpoints();
app.MapIssueReturnEndpoints();
app.MapOlderIssueReturnEndpoints();
app.MapStockTakeEndpoints();
app.MapOrderEndpoints();
app.MapReportEndpoints();

app.MapFallbackToFile("index.html");

app.Run();

public partial class Program { }
