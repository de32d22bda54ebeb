/*
 * Drives a page that finds a customer, loads their storerooms and the replenishment orders of a
 * chosen storeroom, then cancels the loaded order. Typing feeds a debounced customer search.
 * Picking a customer fills the storeroom options and auto-selects the first, which loads orders
 * through HandleStoreroomChange and FetchReplenishmentOrders. The first returned order's id is
 * kept in roId, and HandleSubmit needs it to be non-zero before it posts a cancel and reloads that
 * storeroom's orders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Threading;
using TellaZa.Common.Auth;
using TellaZa.Common.Dto;
using TellaZa.Common.ViewModels;
using TellaZa.Web.Client.Components;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;
using System.Text.Json;

namespace TellaZa.Web.Client.Pages
{
	[Route("/cancelro")]
	public partial class CancelAnRO : BaseComponent
	{
		[Inject] private IConfiguration Configuration { get; set; }
		private string customerSearchString = "";
		private List<Customer> customerSearchResults = new List<Customer>();
		private List<KeyValuePair<string, int>> storeroomOptions = new List<KeyValuePair<string, int>>();
		private string selectedStoreroom { get; set; } = "Default";
		private System.Threading.Timer _debounceTimer;
		private bool doing;
		private string poNumber = "";
		private string customerName = "";
		private string status = "";

		private void DebouncedCustomerSearchInput(ChangeEventArgs e)
		{
			// Disposing the previous timer drops its pending search, so only input followed by 400
			// ms without another keystroke reaches the server; typing "ab" quickly runs one search
			// for "ab", not one for "a".
			_debounceTimer?.Dispose();
			// Timeout.Infinite makes the timer fire once; InvokeAsync moves the callback from the
			// timer thread onto the component's dispatcher, so state changes and rendering happen
			// there.
			_debounceTimer = new System.Threading.Timer(async _ => await InvokeAsync(() => CustomerSearchInput(e)), null, 400, Timeout.Infinite);
		}

		private async Task CustomerSearchInput(ChangeEventArgs e)
		{
			string input = e.Value?.ToString() ?? string.Empty;
			string searchUri = $"/Customer/SearchCustomers?searchString={Uri.EscapeDataString(input)}";
			try
			{
				doing = true;
				var results = await GetFromServer<List<TellaZa.Common.Dto.Customer>>(searchUri);
				doing = false;
				// A null result empties the list rather than keeping stale matches.
				if (results != null)
				{
					customerSearchResults = results;
				}
				else
				{
					customerSearchResults.Clear();
				}
			}
			catch (Exception ex)
			{
				doing = false;
				Console.Error.WriteLine("Error fetching customers: " + ex.Message);
				customerSearchResults.Clear();
			}
			StateHasChanged();
		}

		private async Task SelectCustomer(Customer customer)
		{
			// Puts the chosen name in the search box and hides the results;
			// FetchReplenishmentOrders later copies this text into customerName.
			customerSearchString = customer.Name ?? "";
			customerSearchResults.Clear();
			int customerId = customer.Id;
			doing = true;

			try
			{
				var storerooms = await GetFromServer<List<Storeroom>>($"/Storeroom/GetCustomerStorerooms?cid={customerId}");
				if (storerooms != null && storerooms.Any())
				{
					storeroomOptions.Clear();
					foreach (var storeroom in storerooms)
					{
						storeroomOptions.Add(new KeyValuePair<string, int>(storeroom.Name ?? "", storeroom.Id));
					}

					// The options are non-empty here, so the first storeroom is selected and its
					// orders load at once; its id is stored as text to match the select's value.
					selectedStoreroom = storeroomOptions.FirstOrDefault().Value.ToString();
					await HandleStoreroomChange(storeroomOptions.FirstOrDefault().Value);
				}
				else
				{
					storeroomOptions.Clear();
					// selectedStoreroom also holds messages, so it is not always a numeric id.
					selectedStoreroom = "No storerooms found";
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("Failed to fetch storerooms. Message: " + ex.Message);
				selectedStoreroom = "Error: " + ex.Message;
				StateHasChanged();
			}
			finally
			{
				doing = false;
				StateHasChanged();
			}
		}

		private int ParseCustomerId(string input)
		{
			// Reads the integer between the first '<' and the first '>': for "Acme <42>"
			// startIndex is 6 and endIndex is 8, so the substring "42" gives 42. With no '<',
			// startIndex is 0; that case, a '>' before the '<', or non-numeric text all return 0.
			int startIndex = input.IndexOf('<') + 1;
			int endIndex = input.IndexOf('>');
			if (startIndex > 0 && endIndex > startIndex && int.TryParse(input.Substring(startIndex, endIndex - startIndex), out int customerId))
			{
				return customerId;
			}
			return 0;
		}

		private async Task OnStoreroomSelected(ChangeEventArgs e)
		{
			if (int.TryParse(e.Value.ToString(), out int storeroomId))
			{
				await HandleStoreroomChange(storeroomId);
			}
			else
			{
				Console.Error.WriteLine("Failed to parse storeroom ID from selected option.");
			}
		}

		private async Task HandleStoreroomChange(int storeroomId)
		{
			Console.WriteLine("Selected Storeroom ID: " + storeroomId);
			await FetchReplenishmentOrders(storeroomId);
		}

		private async Task FetchReplenishmentOrders(int storeroomId)
		{
			// This call builds its URL from a configured prefix, unlike the other calls here,
			// which pass relative paths.
			var apiUrl = Configuration[urlPrefixConfigKey];
			var url = $"{apiUrl}/ReplenishmentOrder/GetAllROsInOneSr?srId={storeroomId}";
			try
			{
				doing = true;
				var orders = await Http.GetFromJsonAsync<List<ReplenishmentOrder>>(url);
				doing = false;

				// Only the first order of the storeroom is kept, and its id becomes roId, which
				// enables HandleSubmit.
				if (orders != null && orders.Count > 0)
				{
					var firstOrder = orders.First();
					roId = firstOrder.Id;
					poNumber = firstOrder.PurchaseOrderNumber;
					customerName = customerSearchString;
					status = firstOrder.Status;
					StateHasChanged();
				}
				else
				{
					Console.WriteLine("No orders found for the selected storeroom.");
					// Zeroing roId on an empty list or an error makes HandleSubmit refuse to
					// cancel an order that is no longer shown.
					roId = 0;
					poNumber = "";
					customerName = "";
					status = "";
				}
			}
			catch (Exception ex)
			{
				doing = false;
				roId = 0;
				poNumber = "";
				customerName = "";
				status = "";
				Console.Error.WriteLine("Error fetching replenishment orders: " + ex.Message);
			}
		}
		[Inject] private IJSRuntime JSRuntime { get; set; }
		[Inject] private HttpClient Http { get; set; }
		private int roId;
		private async Task HandleSubmit()
		{
			// roId stays 0 until FetchReplenishmentOrders loads an order, so this blocks a cancel
			// before any search.
			if (roId == 0)
			{
				await JSRuntime.InvokeVoidAsync("alert", $"You must search for a Replenishment Order first then cancel it!");
				return;
			}
			var apiUrl = "/ReplenishmentOrder/cancelRO";
			try
			{
				// Request body
				var newRoDto = new DtoWrapper<string>(roId.ToString());

				// Send POST request with the ROId
				var response = await Http.PostAsJsonAsync(apiUrl, newRoDto);
				if (response.IsSuccessStatusCode)
				{
					// Parse the response
					var cancelledOrder = await response.Content.ReadFromJsonAsync<ReplenishmentOrder>();

					// Update the UI with the cancelled order information
					await FetchReplenishmentOrders(cancelledOrder.StoreroomId);
					await JSRuntime.InvokeVoidAsync("alert", "Status changed to : " + cancelledOrder.Status);

				}
				else
				{
					Console.Error.WriteLine($"Failed to cancel order. Status code: {response.StatusCode}");
					await JSRuntime.InvokeVoidAsync("alert", "Failed to cancel the order.");
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("Error cancelling the order: " + ex.Message);
				await JSRuntime.InvokeVoidAsync("alert", "Error occurred while trying to cancel the order.");
			}

			StateHasChanged();
		}
	}
}
