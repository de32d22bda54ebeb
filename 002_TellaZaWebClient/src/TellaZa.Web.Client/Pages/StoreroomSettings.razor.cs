/*
 * Loads the settings of the session's current storeroom whenever parameters are set or the session
 * changes, and posts the edited object back on save. Load and save each report failures through
 * their own message fields instead of letting exceptions escape.
 */
using System.Net.Http.Json;
using System.Text.Json;
using TellaZa.Common.ViewModels;
using TellaZa.Web.Client.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;

namespace TellaZa.Web.Client.Pages
{
	[Route("/storeroomsettings")]
	public partial class StoreroomSettings : BaseComponent
	{
		[Inject] private IJSRuntime JSRuntime { get; set; }


		private StoreroomWithSettingsVm? storeroom;
		private string? storeroomLoadError;
		
		private bool saving;
		private string? saveSuccessMsg;
		private string? saveErrorMsg;

		public int? storeroomId => Session.CurrentStoreroomId;

		protected override async Task OnParametersSetAsync()
		{
			await LoadStoreroom();
		}

		protected override async void OnSessionChangedAsync()
		{
			await LoadStoreroom();
			StateHasChanged();
		}

		private async Task LoadStoreroom()
		{
			// With no current storeroom nothing is fetched, and any storeroom already loaded stays
			// shown.
			if (!storeroomId.HasValue)
			{
				return;
			}
			
			storeroomLoadError = null;
			try
			{
				var url = "/StoreroomSetting/GetStoreroomWithSettings";
				var result = await GetFromServer<StoreroomWithSettingsVm>(url);

				// Turning a null response into an exception routes it to storeroomLoadError like
				// any other failure.
				storeroom = result ?? throw new Exception("Unexpected null response from server");
			}
			catch (Exception ex)
			{
				storeroomLoadError = ex.Message;
			}
			finally
			{
				StateHasChanged();
			}
		}

		private async Task SaveSettings()
		{
			try
			{
				saving = true;

				// Both messages are cleared first, so only the outcome of this attempt is shown.
				saveErrorMsg = null;
				saveSuccessMsg = null;

				var url = "/StoreroomSetting/SaveStoreroomSettings";

				var response = await Http.PostAsJsonAsync(url, storeroom);
				// Throws on a non-success status, so the catch below sets saveErrorMsg.
				response.EnsureSuccessStatusCode();

				saveSuccessMsg = "Storeroom settings saved successfully.";
			}
			catch (Exception ex)
			{
				saveErrorMsg = "Failed to save settings: " + ex.Message;
			}
			finally
			{
				// Cleared in finally, so the flag resets whether the post succeeded or failed.
				saving = false;
			}
		}
	}
}
