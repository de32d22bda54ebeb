/*
 * Builds a custom replenishment order for the session's storeroom and sends it either as a
 * standalone order or as a bundle order. The order's storeroom id follows the session, both at
 * start and on each session change. Both send paths reject an order with no lines, strip product
 * links through CleanOrder, post the order, and show the server's reply text in a browser alert.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using TellaZa.Common.Dto;
using TellaZa.Common.ViewModels;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Pages
{
	[Route("/customorder/")]
	public partial class CustomOrder : BaseComponent
	{
		[Inject] private IJSRuntime JSRuntime { get; set; }
		CustomOrderVm order = new();
		private bool doing;

		/// <summary>
		/// True when the purchase order number is empty or whitespace, and also when order is null.
		/// </summary>
		private bool missingPon => string.IsNullOrWhiteSpace(order?.Pon);

		protected override void OnInitialized()
		{
			base.OnInitialized();
			if (Session.CurrentStoreroomId.HasValue)
				order.StoreroomId = Session.CurrentStoreroomId.Value;
		}

		protected override void OnSessionChanged()
		{
			// Copies the nullable id as is, so clearing the session's storeroom clears it on the
			// order too.
			order.StoreroomId = Session.CurrentStoreroomId;
		}

		async Task OrderNow()
		{
			if (!Session.CurrentStoreroomId.HasValue)
			{
				await JSRuntime.InvokeVoidAsync("alert", "No storeroom selected, please go to the top right to select a storeroom, then come back here.");
				return;
			}
			if (order.Lines == null || order.Lines.Count == 0)
			{
				await JSRuntime.InvokeVoidAsync("alert", "No products in this order. You need to add some products before placing the order.");
				return;
			}
			// Runs only after the Lines check, because CleanOrder loops over Lines without a null
			// test.
			CleanOrder(order);
			var uri = $"/ReplenishmentOrder/PlaceStandaloneOrder";
			doing = true;
			HttpResponseMessage response;
			try
			{
				response = await Http.PostAsJsonAsync(uri, order);
			}
			catch (Exception ex)
			{
				doing = false;
				await JSRuntime.InvokeVoidAsync("alert", "Process Failed. " + ex.Message);
				return;
			}
			doing = false;
			StateHasChanged();
			if (response.IsSuccessStatusCode)
			{
				string message = await response.Content.ReadAsStringAsync();
				await JSRuntime.InvokeVoidAsync("alert", $"Process Complete. {message}");
				// After success a fresh order starts for the same storeroom; the storeroom was
				// checked at the top of this method.
				order = new CustomOrderVm { StoreroomId = Session.CurrentStoreroomId.Value };
			}
			else
			{
				var errorContent = await response.Content.ReadAsStringAsync();
				Console.Error.WriteLine($"Failed to place order. Status code: {response.StatusCode}, Error: {errorContent}");
				await JSRuntime.InvokeVoidAsync("alert", $"Process Failed. {errorContent}");
			}
		}

		async Task QueueOrder()
		{
			// Unlike OrderNow, this path needs no selected storeroom and keeps the current order
			// after success.
			if (order.Lines == null || order.Lines.Count == 0)
			{
				await JSRuntime.InvokeVoidAsync("alert", "No products in this order. You need to add some products before queuing the order.");
				return;
			}
			CleanOrder(order);
			var uri = $"/ReplenishmentOrder/PlaceBundleOrder";
			doing = true;
			HttpResponseMessage response;
			try
			{
				response = await Http.PostAsJsonAsync(uri, order);
			}
			catch (Exception ex)
			{
				doing = false;
				await JSRuntime.InvokeVoidAsync("alert", "Process Failed. " + ex.Message);
				return;
			}
			doing = false;
			StateHasChanged();
			if (response.IsSuccessStatusCode)
			{
				string message = await response.Content.ReadAsStringAsync();
				await JSRuntime.InvokeVoidAsync("alert", $"Process Complete. {message}");
			}
			else
			{
				var errorContent = await response.Content.ReadAsStringAsync();
				Console.Error.WriteLine($"Failed to queue order. Status code: {response.StatusCode}, Error: {errorContent}");
				await JSRuntime.InvokeVoidAsync("alert", $"Process Failed. {errorContent}");
			}
		}

		static void CleanOrder(CustomOrderVm order)
		{
			// Clears each product's parent and swaps its children for an empty list, so the JSON
			// body carries no linked products; this edits the order on screen, not a copy.
			foreach(var line in order.Lines)
			{
				if (line.Product != null)
				{
					line.Product.SuperProduct = null;
					line.Product.ChildProducts = new List<Product>();
				}
			}
		}
	}
}
