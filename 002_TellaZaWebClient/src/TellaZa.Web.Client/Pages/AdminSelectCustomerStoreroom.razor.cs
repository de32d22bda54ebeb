/*
 * Razor page logic that loads statistics for one storeroom and shows a busy state while loading.
 * On start it loads the session's current storeroom, if one is set. A selection handler reloads
 * the data for another storeroom id. Both paths go through FetchStoreroomInfo, which sets doing,
 * calls the statistic endpoint with the session's customer id and fills storeroomInfo.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json;
using TellaZa.Common.Bto;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Pages;

public partial class AdminSelectCustomerStoreroom : BaseComponent
{
	[Inject]
	private IJSRuntime JSRuntime { get; set; }

	private string displayText = "Will be implemented in Version 2.0";
	private bool doing = false;
	private bool displayVerion2Text = true;
	/// <summary>
	/// Read from Session on every access, so it reflects later session changes; null skips the
	/// initial load.
	/// </summary>
	private int? storeroomId => Session.CurrentStoreroomId;
    private StoreroomStatisticBto storeroomInfo;
	private int storeroomManagerId = 1;

	private Timer _debounceTimer;

	protected override async Task OnInitializedAsync()
	{
        if (storeroomId != null) await FetchStoreroomInfo(storeroomId.Value);
    }

    protected override void OnSessionChanged()
	{
		StateHasChanged();
	}

    private async Task HandleStoreroomIdSelected(int selectedStoreroomId)
    {
        await FetchStoreroomInfo(selectedStoreroomId);
    }

    private async Task FetchStoreroomInfo(int selectedStoreroomId)
    {
        try
        {
            doing = true;
            StateHasChanged();
			
            // A missing customer id throws here and is only logged by the catch below, so
            // storeroomInfo keeps its previous value.
            int customerId = Session.CustomerId ?? throw new InvalidOperationException("Customer ID is not available.");
			string baseUrl = Configuration[urlPrefixConfigKey];
			HttpResponseMessage response = await Http.GetAsync($"{baseUrl}/Storeroom/GetStoreroomStatisticInfo?customerId={customerId}&storeroomId={selectedStoreroomId}");


            if (response.IsSuccessStatusCode)
            {
                string result = await response.Content.ReadAsStringAsync();
                // Case-insensitive matching lets JSON names bind to properties regardless of
                // letter case.
                storeroomInfo = JsonSerializer.Deserialize<StoreroomStatisticBto>(result, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            else
            {
                Console.Error.WriteLine("Failed to fetch storeroom info: " + response.ReasonPhrase);
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("Error fetching storeroom info: " + ex.Message);
        }
        finally
        {
            // Runs after success or failure, so the busy flag is always cleared.
            doing = false;
            StateHasChanged();
        }
    }
}
