/*
 * Shows the replenishment orders of the storeroom currently chosen in the session, filtered by an
 * order type picked on the page. The first render, any parameter change and any session change all
 * run LoadStoreroomData. It copies the session's storeroom id into storeroomIdGlobal and then
 * calls FetchOrders. FetchOrders builds a query from that id and selectedOrderType, and the doing
 * flag brackets the request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Net.Http.Json;
using TellaZa.Common;
using TellaZa.Common.Dto;
using TellaZa.Web.Client.Components;
namespace TellaZa.Web.Client.Pages
{
    [Route("/viewallorders")]
    public partial class ViewAllOrders : BaseComponent
    {
        [Inject] IConfiguration Configuration { get; set; } = default!;
        [Inject] IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] HttpClient Http { get; set; } = default!;

        /// <summary>
        /// True only while FetchOrders waits on the request, so the markup can show a busy state.
        /// </summary>
        private bool doing = false;
        private string selectedOrderType = "All"; // Default option
        private List<ReplenishmentOrder> orders = new List<ReplenishmentOrder>();

        /// <summary>
        /// Zero means no storeroom has been taken from the session yet, and FetchOrders skips the
        /// request until then.
        /// </summary>
        int storeroomIdGlobal = 0;

        protected override async Task OnInitializedAsync()
        {
            await LoadStoreroomData();
        }

        protected override async Task OnParametersSetAsync()
        {
            await LoadStoreroomData();
        }

        /// <summary>
        /// Keeps the no-storeroom alert to one per page instance, since initialization and
        /// parameter setting both run LoadStoreroomData on the first render.
        /// </summary>
        bool alertShown = false;

        protected async override void OnSessionChangedAsync()
        {
            await LoadStoreroomData();
            // The no-storeroom path never reaches FetchOrders, so this render makes that case show
            // too.
            StateHasChanged();
        }

        private async Task LoadStoreroomData()
        {
            if (Session.CurrentStoreroomId.HasValue)
            {
                storeroomIdGlobal = Session.CurrentStoreroomId.Value;
                await FetchOrders();
            }
            else
            {
                if (!alertShown)
                {
                    alertShown = true;
                    await JSRuntime.InvokeVoidAsync("alert", "No storeroom selected, please go to the top right to select a storeroom, then come back here.");
                }
            }
        }

        private async Task FetchOrders()
        {
            // A "0" id or an empty type gives no usable query, so the current list is left as it
            // is.
            if (storeroomIdGlobal == 0 || string.IsNullOrEmpty(selectedOrderType))
                return;

            doing = true;
            // Renders now so the busy state shows before the await.
            StateHasChanged();

            string baseUrl = Configuration[urlPrefixConfigKey] ?? "";
            string endpoint = $"{baseUrl}/ReplenishmentOrder/GetAllROsInOneSrByType?srId={storeroomIdGlobal}&orderType={selectedOrderType}";

            try
            {
                var result = await Http.GetFromJsonAsync<List<ReplenishmentOrder>>(endpoint);
                // A null JSON body becomes an empty list, so the markup never sees null orders.
                orders = result ?? new List<ReplenishmentOrder>();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error fetching orders: {ex.Message}");
                await JSRuntime.InvokeVoidAsync("alert", $"Error fetching orders: {ex.Message}");
                // A failed request clears the list rather than leaving the previous storeroom's or
                // type's orders on screen.
                orders = new List<ReplenishmentOrder>();
            }
            finally
            {
                doing = false;
                StateHasChanged();
            }
        }

        private async Task OrderTypeChanged(ChangeEventArgs e)
        {
            // Assumes the select always sends a value and takes its text as the new order type.
            selectedOrderType = e.Value!.ToString()!;
            await FetchOrders();
        }
    }
}
