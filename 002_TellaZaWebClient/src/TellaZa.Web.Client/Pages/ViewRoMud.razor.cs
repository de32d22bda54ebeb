/*
 * Loads the pending replenishment order from the server and then fetches its calculated lines and
 * queued orders in parallel. Each fetch keeps its own error message, so one failure does not hide
 * the rest. Users can edit and save the purchase order number, or confirm a rush order in a
 * dialog, after which the whole page reloads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System.Net.Http.Json;
using TellaZa.Common;
using TellaZa.Common.Dto;
using TellaZa.Web.Client.Components;
using TellaZa.Common.Extensions;

namespace TellaZa.Web.Client.Pages;

[Route("/ViewRoMud")]
public partial class ViewRoMud : BaseComponent
{
	[Inject] IDialogService DialogService { get; set; } = default!;
	[Inject] IJSRuntime JSRuntime { get; set; } = default!;

	string? roError;
	string? calculateError;
	string? queueError;
	string? saveError;
	ReplenishmentOrder? ro;
	string ponInput = "";
	List<OrderLine>? calculatedLines;
	List<Order>? queuedOrders;

	/// <summary>
	/// A missing order or PON counts as "", so an empty input on a freshly loaded order is not
	/// dirty.
	/// </summary>
	bool ponDirty => ponInput != (ro?.PurchaseOrderNumber ?? "");

	/// <summary>
	/// A pending order shows as success; any other status, including no order at all, shows as a
	/// warning.
	/// </summary>
	Severity statusSeverity => ro?.Status == Constants.RoStatuses.PENDING ? Severity.Success : Severity.Warning;

	protected override async Task OnInitializedAsync()
	{
		await LoadReplenishmentOrder();
	}

	async Task LoadReplenishmentOrder()
	{
		roError = null;
		ro = null;

		try
		{
			// A null response is turned into an exception so that its message lands in roError
			// like any other fetch error.
			ro = await GetFromServer<ReplenishmentOrder>("ReplenishmentOrder/GetPending") ?? throw new Exception("There is no pending replenishment order.");
			ponInput = ro.PurchaseOrderNumber ?? "";
		}
		catch (System.Exception ex)
		{
			roError = ex.Message;
		}

		// The two requests run concurrently, and each one sets only its own list and error field.
		if (ro != null)
		{
			var calculatedLinesTask = LoadCalculatedLines();
			var queuedTask = LoadQueuedOrders();

			await Task.WhenAll(calculatedLinesTask, queuedTask);
		}
	}

	async Task LoadCalculatedLines()
	{
		calculateError = null;
		calculatedLines = null;
		try
		{
			calculatedLines = await GetFromServer<List<OrderLine>>("ReplenishmentOrder/CalculateLines");
		}
		catch (Exception ex)
		{
			calculateError = ex.Message;
		}
	}

	async Task LoadLinePrices()
	{
	}

	async Task LoadQueuedOrders()
	{
		queueError = null;
		queuedOrders = null;
		try
		{
			queuedOrders = await GetFromServer<List<Order>>("ReplenishmentOrder/GetQueuedOrders");
		}
		catch (Exception ex)
		{
			queueError = ex.Message;
		}
	}

	async Task SavePon()
	{
		saveError = null;
		try
		{
			var result = await Http.PostAsJsonAsync("ReplenishmentOrder/SavePon", ponInput);

			result.EnsureSuccessStatusCode();

			// The local PON is updated only after a success status, which makes ponDirty false
			// again.
			ro.PurchaseOrderNumber = ponInput;
		}
		catch (Exception ex)
		{
			saveError = "Unable to update PON. " + ex.Message;
		}
	}

	async Task OpenConfirmationDialog()
	{
		var parameters = new DialogParameters
		{
			{ "Ro", ro }
		};

		// Set the dialog options
		var options = new DialogOptions
		{
			CloseOnEscapeKey = true,
		};

		// Show the dialog
		var dialog = DialogService.Show<ConfirmRushRoDialog>("Place Order Now", parameters, options);

		var result = await dialog.Result;

		// Only a confirmed dialog reloads the page; cancelling or pressing Escape leaves the
		// current state as it is.
		if (!result.Canceled)
		{
			await LoadReplenishmentOrder();
		}

	}
}
