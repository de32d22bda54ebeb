/*
 * Loads the shipped orders from the server when the page initializes, lets the user pick one, and
 * posts its id to receipt it. On success the order leaves the local list and the selection is
 * cleared. A non-empty response body is shown as a warning, an empty one as success. Failed
 * responses and thrown exceptions are shown as errors through the alert.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using TellaZa.Common.Dto;
using TellaZa.Common.Extensions;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Pages;

public partial class ReceiptDelivery : BaseComponent
{
	private List<Order>? shippedOrders;
	private Order? selectedOrder;
	private SimpleAlert? receiptResultAlert;
	private bool processingOrder;
	
	private int? srId => Session.CurrentStoreroomId;

	/// <summary>
	/// With no selection this yields an empty queryable rather than null.
	/// </summary>
	private IQueryable<OrderLine> orderLines => selectedOrder?.OrderLines.AsQueryable() ?? new List<OrderLine>().AsQueryable();
	
	protected override async Task OnInitializedAsync() => await LoadOrders();

	// Data Loaders
	private async Task LoadOrders()
	{
		// Nulling first makes the list read as not yet loaded while the request is pending.
		shippedOrders = null;
		shippedOrders = await GetFromServer<List<Order>>("/Order/GetShippedOrders") ?? throw new Exception("Unexpected null result from server");
	}

	// Interaction Functions
	private void SelectOrder(Order order) => selectedOrder = order;

	private async Task ReceiptSelectedOrder()
	{
		processingOrder = true;
		receiptResultAlert?.ClearMessageOverride();
		try
		{
			if (shippedOrders == null) throw new Exception("No order selected for receipting.");
			if (selectedOrder == null) throw new Exception("No order selected for receipting.");

			var response = await Http.PostAsJsonAsync("/Order/ReceiptOrder", selectedOrder.Id);

			if (response.IsSuccessStatusCode)
			{
				shippedOrders.Remove(selectedOrder);
				selectedOrder = null;
				
				var content = await response.Content.ReadAsStringAsync();
				if (string.IsNullOrWhiteSpace(content))
					receiptResultAlert?.Success("Delivery receipted successfully");
				else
					receiptResultAlert?.Warning(content);
			}
			else
				receiptResultAlert?.Error(await response.Content.ReadAsStringAsync());
		}
		catch (Exception e)
		{
			receiptResultAlert?.Error(e.Message);
		}
		
		// Reached on every path, because the catch handles all exceptions.
		processingOrder = false;
	}
}
