/*
 * Shows the latest replenishment order for the session's current storeroom and lets the user save
 * a purchase order number, place the order, or move on to add unlisted items. Loading goes through
 * LoadStoreroomData, which needs a storeroom id from the session and then calls
 * FetchReplenishmentOrder to fill the string fields that BuildRenderTree displays. A failed or
 * empty fetch resets those fields through ClearUi. The doing flag is shared by every server call
 * and shows a fullscreen loader while true, and the roId kept from the last fetch is what the save
 * and place actions send back to the server.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace TellaZa.Web.Client.Pages
{
	using System.Net.Http.Json;
	using Components;
	using MudBlazor;
	using TellaZa.Common.Dto;

    /// <summary>
    /// Reached at /viewro. Session, Configuration, Http, Navigation and urlPrefixConfigKey come
    /// from BaseComponent.
    /// </summary>
    [Route("/viewro")]
    public class ViewRO : BaseComponent
    {
	    [Inject]
	    private IJSRuntime JSRuntime { get; set; }
	    
	    // Form Data
	    public class EnterPonRequest
	    {
		    /// <summary>
		    /// Posted as the JSON body of the EnterPon call. RoId is the loaded order's id, and Pon
		    /// is the text in the PO# input.
		    /// </summary>
		    public int RoId { get; set; }
		    public string Pon { get; set; }
	    }

	    /// <summary>
	    /// The display fields are plain strings. They stay empty until a fetch succeeds and go back
	    /// to empty through ClearUi.
	    /// </summary>
	    private string poNumber = "";
	    private string customerName = "";
	    private string status = "";
        private string originalDueDate = "";
	    private string dueDate = "";

	    // Purchase Order Options
	    private bool doing = false;
	    /// <summary>
	    /// Holds the last fetch result despite the null-forgiving initializer, so it can be null
	    /// after a fetch that returned no order.
	    /// </summary>
	    private ReplenishmentOrder order = null!;

	    // components dynamic params/vars
	    private int storeroomIdGlobal;
	    /// <summary>
	    /// The loaded order's id. It is 0 when none is loaded, and the save and place actions send
	    /// it as-is.
	    /// </summary>
	    private int roId;

	    // Page-level flags
	    private bool isInitialized = false;
	    /// <summary>
	    /// The flag is never reset, so the missing-storeroom alert in LoadStoreroomData fires at
	    /// most once per component instance, however many reloads happen.
	    /// </summary>
	    private bool alertShown = false; // Tracks if the alert has been shown

	    /// <summary>
	    /// Renders the page from the component's fields. Each sequence number passed to the builder
	    /// identifies one frame for diffing, so the numbers must stay unique and unchanged between
	    /// renders.
	    /// </summary>
	    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	    {
		    __builder.AddMarkupContent(0, "<link rel=\"stylesheet\" href=\"https://cdnjs.cloudflare.com/ajax/libs/font-awesome/6.0.0-beta3/css/all.min.css\">\r\n\r\n");
		    __builder.OpenElement(1, "div");
		    __builder.AddAttribute(2, "class", "container");
		    __builder.AddMarkupContent(3, "<div class=\"Title\"><h1>View Replenishment Order</h1></div>\r\n\r\n\t");
		    __builder.OpenElement(4, "div");
		    __builder.AddAttribute(5, "class", "form-group");
		    __builder.AddMarkupContent(6, "<label for=\"poNumberInput\">PO#:</label>\r\n\t\t");
		    __builder.OpenElement(7, "input");
		    __builder.AddAttribute(8, "type", "text");
		    __builder.AddAttribute(9, "class", "form-control");
		    __builder.AddAttribute(10, "id", "poNumberInput");
		    __builder.AddAttribute(11, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(poNumber));
		    // Two-way binding on the input: the value attribute comes from poNumber, and the
		    // change event writes the typed text back, so poNumber updates when the browser
		    // commits the change rather than on each keystroke.
		    __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(12, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => poNumber = __value, poNumber));
		    __builder.SetUpdatesAttributeName("value");
		    __builder.CloseElement();
		    __builder.AddMarkupContent(13, "\r\n\t\t");
		    __builder.OpenElement(14, "button");
		    __builder.AddAttribute(15, "class", "btn btn-success mt-2");
		    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(16, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SavePurchaseOrderNumber));
		    __builder.AddContent(17, "Save Purchase Order Number");
		    __builder.CloseElement();
		    __builder.CloseElement();
		    __builder.AddMarkupContent(18, "\r\n\r\n\t");
		    __builder.OpenElement(19, "div");
		    __builder.AddAttribute(20, "class", "form-group");
		    __builder.AddMarkupContent(21, "<label>Status:</label>\r\n\t\t");
		    __builder.OpenElement(22, "span");
		    __builder.AddAttribute(23, "style", "font-weight: bold; text-transform: uppercase; background-color: green; color: white;");
		    __builder.AddContent(24, status);
		    __builder.CloseElement();
		    __builder.CloseElement();
		    __builder.AddMarkupContent(25, "\r\n\t");
		    __builder.OpenElement(26, "div");
		    __builder.AddAttribute(27, "class", "form-group");
		    __builder.AddMarkupContent(28, "<label>Original Due Date:</label>\r\n\t\t");
		    __builder.OpenElement(29, "span");
		    __builder.AddContent(30, originalDueDate);
		    __builder.CloseElement();
		    __builder.CloseElement();
		    __builder.AddMarkupContent(31, "\r\n\t");
		    __builder.OpenElement(32, "div");
		    __builder.AddAttribute(33, "class", "form-group");
		    __builder.AddMarkupContent(34, "<label>Due Date:</label>\r\n\t\t");
		    __builder.OpenElement(35, "span");
		    __builder.AddContent(36, dueDate);
		    __builder.CloseElement();
		    __builder.CloseElement();
		    __builder.AddMarkupContent(37, "\r\n\r\n\t");
		    __builder.OpenComponent<TellaZa.Web.Client.Components.OrderLinesTable>(38);
		    // OrderLinesTable receives storeroomIdGlobal, which is 0 until a storeroom id has been
		    // read from the session.
		    __builder.AddComponentParameter(39, "StoreroomId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(this.storeroomIdGlobal));
		    __builder.CloseComponent();
		    __builder.AddMarkupContent(40, "\r\n\r\n\t");
		    __builder.OpenElement(41, "button");
		    __builder.AddAttribute(42, "class", "btn btn-success");
		    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(43, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PlaceReplenishmentOrder));
		    __builder.AddContent(44, "Place the Replenishment Order");
		    __builder.CloseElement();
		    __builder.AddMarkupContent(45, "\r\n\t");
		    __builder.OpenElement(46, "button");
		    __builder.AddAttribute(47, "class", "btn btn-success");
		    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(48, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AddItemsToOrder));
		    __builder.AddContent(49, "Order Items Not Listed Here");
		    __builder.CloseElement();
		    __builder.CloseElement();
		    // The loader is drawn over the page only while a server call has doing set.
		    if (doing)
		    {
			    __builder.OpenComponent<TellaZa.Web.Client.Components.LoaderFullscreen>(50);
			    __builder.AddComponentParameter(51, "Text", "Processing");
			    __builder.CloseComponent();
		    }
	    }

	    protected override async Task OnInitializedAsync()
	    {
		    // Blazor also calls OnParametersSetAsync after this on the first render, so the first
		    // display triggers two loads.
		    if (!isInitialized)
		    {
			    await LoadStoreroomData();
			    isInitialized = true; // Mark as initialized
		    }
	    }

	    protected override async Task OnParametersSetAsync()
	    {
		    // Always reload storeroom or data if parameters change
		    await LoadStoreroomData();
	    }
	    
	    /// <summary>
	    /// Re-runs the load when the session changes and forces a re-render. As an async void
	    /// override, its caller cannot await it or observe its exceptions.
	    /// </summary>
	    protected override async void OnSessionChangedAsync()
        {
	        await LoadStoreroomData();
	        StateHasChanged();
        }

	    private async Task LoadStoreroomData()
	    {
		    // A storeroom id is required before any fetch. Without one, the old field values stay
		    // on screen.
		    if (Session.CurrentStoreroomId.HasValue)
		    {
			    storeroomIdGlobal = Session.CurrentStoreroomId.Value;

			    // Fetch the purchase order data
			    await FetchReplenishmentOrder();
		    }
		    else
		    {
			    if (!alertShown)
			    {
				    alertShown = true; // Ensure this alert runs only once
				    // Uses the browser's built-in alert function through JS interop.
				    await JSRuntime.InvokeVoidAsync(
					    "alert",
					    "No storeroom selected, please go to the top right to select a storeroom, then come back here."
				    );
			    }
		    }
	    }
	    
	    private async Task FetchReplenishmentOrder()
	    {
		    // Setting doing and re-rendering before the await lets the loader appear while the
		    // request is in flight.
		    doing = true;
		    StateHasChanged();

		    // The API base address is read from configuration, and the storeroom id goes into the
		    // query string.
		    var baseUrl = Configuration[urlPrefixConfigKey];
		    var apiUrl = $"{baseUrl}/ReplenishmentOrder/GetLatestRoBySrId?srId={storeroomIdGlobal}";

		    try
		    {
			    // Use GetFromJsonAsync for JSON deserialization
			    ReplenishmentOrder? response = await Http.GetFromJsonAsync<ReplenishmentOrder>(apiUrl);

			    // Check if the response contains data
			    order = response!;
			    // GetFromJsonAsync yields null when the body is JSON null, and that case clears
			    // the display like an error does.
			    if (order is not null)
			    {
				    // assign ro id
				    roId = order.Id;
				    
				    // Bind the first record to the properties
				    poNumber = order.PurchaseOrderNumber;
				    customerName = "";
				    status = order.Status;
				    // Dates are shown as a four-digit year, a two-digit month and a two-digit day,
				    // joined by hyphens.
				    originalDueDate = order.OriginalDueDate.ToString("yyyy-MM-dd");
				    dueDate = order.DueDate.ToString("yyyy-MM-dd");
            }
            else
				    ClearUi();
		    }
		    catch (Exception ex)
		    {
			    // Log the exception
			    Console.Error.WriteLine($"Error fetching replenishment orders: {ex.Message}");
			    // A non-success status code or an unreadable JSON body throws from
			    // GetFromJsonAsync and ends here. It is logged to the console, and the fields are
			    // emptied with roId set to 0.
			    ClearUi();
		    }
		    finally
		    {
			    // Runs on every path, so the loader is always removed once the fetch ends.
			    doing = false;
			    StateHasChanged();
		    }
	    }

	    private void ClearUi()
	    {
		    roId = 0;
		    poNumber = "";
		    customerName = "";
		    status = "";
		    originalDueDate = "";
		    dueDate = "";
		    // ClearUi re-renders by itself, so it can be called outside a fetch.
		    StateHasChanged(); // Update the UI after the fetch
	    }
	    
        // Save PO Number
        private async Task SavePurchaseOrderNumber()
        {
	        if (!Session.CurrentStoreroomId.HasValue)
	        {
		        await JSRuntime.InvokeVoidAsync("alert", "No storeroom selected, please go to the top right to select a storeroom, then come back here.");
		        return;
	        }

	        // Sends the current input text against the order id from the last fetch.
	        var request = new EnterPonRequest
	        {
		       RoId = roId,
		       Pon = poNumber
	        }; 
	        
	        doing = true;
		    StateHasChanged();
	        
	        var baseUrl = Configuration[urlPrefixConfigKey];
	        var apiUrl = $"{baseUrl}/ReplenishmentOrder/EnterPon";
	        HttpResponseMessage response;
	        try
	        {
		        response = await Http.PostAsJsonAsync(apiUrl, request);
	        }
	        catch (Exception ex)
	        {
		        // A network failure is only logged to the console and shows no alert to the user.
		        doing = false;
		        Console.Error.WriteLine($"Failed to update PO Number: {ex.Message}");
		        return;
	        }
	        
		    doing = false;
		    StateHasChanged();

		    // The status is captured before the refetch because FetchReplenishmentOrder overwrites
		    // it. If it was MISSINGPON, the user gets the "ready and due" message even though the
		    // status has since changed.
		    var previousStatus = status;
		    if (response.IsSuccessStatusCode)
            {
                // call fetch so the whole page get the updated status
                await FetchReplenishmentOrder();
                
                Console.WriteLine("PO Number updated successfully.");
                if (previousStatus == "MISSINGPON")
                {
                    await JSRuntime.InvokeVoidAsync(
                        "alert",
                        $"PO Number updated successfully. \nThis order is now ready and due, so will be processed shortly." 
                    );
                }
                else
                {
                    await JSRuntime.InvokeVoidAsync(
                        "alert",
                        $"PO Number updated successfully. \nThis order is now ready, it will be processed when due date arrives."
                    );
                }
            }
            else
            {
                // A non-success response only logs the status code, and the page keeps its current
                // values.
                Console.Error.WriteLine($"Failed to update PO Number. Status code: {response.StatusCode}");
			}
        }
        
        // Place Replenishment Order
	    private async Task PlaceReplenishmentOrder()
	    {
		    if (!Session.CurrentStoreroomId.HasValue)
		    {
			    await JSRuntime.InvokeVoidAsync("alert", "No storeroom selected, please go to the top right to select a storeroom, then come back here.");
			    return;
		    }
		    
			doing = true;
		    StateHasChanged();
		    
		    var baseUrl = Configuration[urlPrefixConfigKey];
		    // Placing the order is a GET request with the order id in the query string. With no
		    // order loaded, that id is 0.
		    var apiUrl = $"{baseUrl}/ReplenishmentOrder/PlaceTheReplenishmentOrderNow?roId={roId}";
		    HttpResponseMessage response;
		    try
		    {
			    response = await Http.GetAsync(apiUrl);
		    }
		    catch (Exception ex)
		    {
			    doing = false;
			    // If the request throws, the user sees the exception message and stays on the
			    // page.
			    await JSRuntime.InvokeVoidAsync("alert", "Process Failed. " + ex.Message);
			    return;
		    }
		    
		    doing = false;
		    StateHasChanged();

		    if (response.IsSuccessStatusCode)
		    {
			    string resBody = await response.Content.ReadAsStringAsync();

				// Navigation to the root page happens only after the alert call has completed.
				await JSRuntime.InvokeVoidAsync("alert", "Replenishment order placed successfully. The next replenishment order will be queued automatically within several minutes.");
				Navigation.NavigateTo($"/", forceLoad: false);
		    }
		    else
		    {
				// The server's response body is shown to the user verbatim as the failure reason.
				string responseContent = await response.Content.ReadAsStringAsync();
				Console.Error.WriteLine($"Process Failed. Status code: {response.StatusCode}, Error: {responseContent}");

				await JSRuntime.InvokeVoidAsync("alert", "Process Failed. " + responseContent);
			}
	    }

	    private async Task AddItemsToOrder()
	    {
		    if (!Session.CurrentStoreroomId.HasValue)
		    {
			    await JSRuntime.InvokeVoidAsync("alert", "No storeroom selected, please go to the top right to select a storeroom, then come back here.");
			    return;
		    }
		    
		    Console.WriteLine("Adding Items to Order...");
		    // Only checks for a storeroom and then opens the custom order page. No server call is
		    // made here.
		    Navigation.NavigateTo($"/customorder", forceLoad: false);
	    }
    }
}
