/*
 * Renders a page where the user picks a customer, picks one of that customer's storerooms, finds a
 * login to make its manager, adds an optional comment and posts the new manager. It also lists the
 * storeroom's existing managers, each with a delete action. The steps must run in order: choosing
 * a customer sets selectedCustomerId, which shows the storeroom and manager sections and is
 * required by the login search. The shared srMgr object collects StoreroomId, LoginId and
 * Description from separate handlers until HandleSubmit posts it. While the doing flag is true, a
 * fullscreen loader covers the page.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json.Serialization;
using TellaZa.Common.Dto;
using System.Text.Json;
using System.Net.Http.Json;
using Humanizer;
using Microsoft.JSInterop;
using System.Runtime.CompilerServices;
using TellaZa.Web.Client.Components;
using System.Collections.Generic;
using TellaZa.Common.Extensions;

namespace TellaZa.Web.Client.Pages;

/// <summary>
/// Http, Configuration, urlPrefixConfigKey and GetFromServer are not declared in this class, so
/// they come from BaseComponent.
/// </summary>
[Route("/addastoreroommanager")]
public class AddAStoreroomManager : BaseComponent
{
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// Set around each server call so the render tree adds the fullscreen loader while a request is
    /// pending.
    /// </summary>
    private bool doing = false;

    // Customer search state
    private string customerSearchString = "";
    /// <summary>
    /// Filled by the debounced customer search and cleared when a customer is picked, which empties
    /// the dropdown under the search box.
    /// </summary>
    private List<Customer> customerSearchResults = new List<Customer>();

    // Storeroom selection state
    private List<KeyValuePair<string, int>> storeroomOptions = new List<KeyValuePair<string, int>>();
    /// <summary>
    /// Holds the storeroom name (the option Key) or a status text, while srMgr.StoreroomId holds
    /// the numeric id that the other methods use.
    /// </summary>
    private string selectedStoreroom { get; set; } = "Default";
    /// <summary>
    /// Null until a customer is clicked; it gates the storeroom, new-manager and existing-manager
    /// sections, and any new customer search resets it to null.
    /// </summary>
    private int? selectedCustomerId = null;

    // Login code search state
    private string loginCodeSearchString = "";
    /// <summary>
    /// Suggestions from the login search; clicking one copies its id into srMgr and clears this
    /// list.
    /// </summary>
    private List<IsLogin> loginCodeSearchResults = new List<IsLogin>();

    // Storeroom Manager state
    private StoreroomManager srMgr = new StoreroomManager();
    /// <summary>
    /// Null means no list has loaded yet, so the page shows "Loading..."; an empty array shows an
    /// empty card instead.
    /// </summary>
    private StoreroomManager[]? srListJsonRtn;
    /// <summary>
    /// Only one pending timer is kept, so a new keystroke cancels the previous scheduled search.
    /// </summary>
    private System.Threading.Timer? _debounceTimer;

    /// <summary>
    /// The sequence numbers are fixed literals, so the diff can match elements across renders; loop
    /// bodies reuse the same numbers for each item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Provides the "fa fa-trash" icon classes used on each manager's delete button.
        builder.AddMarkupContent(0, "<link rel=\"stylesheet\" href=\"https://cdnjs.cloudflare.com/ajax/libs/font-awesome/6.0.0-beta3/css/all.min.css\">");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "container");
        builder.AddMarkupContent(3, "<div class=\"Title\"><h1>Add a Storeroom Manager</h1></div>");

        // Customer search
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "CustomerSelect");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "input-group");
        builder.AddMarkupContent(8, "<label for=\"customerSearch\" class=\"input-group-text\"><i class=\"bi bi-person-fill fs-3 me-2\"></i><span>Search <br> Customers</span></label>");
        builder.OpenElement(9, "input");
        builder.AddAttribute(10, "type", "text");
        builder.AddAttribute(11, "class", "form-control");
        builder.AddAttribute(12, "id", "customerSearch");
        builder.AddAttribute(13, "autocomplete", "off");
        // Typing goes through the debounce timer instead of searching on each keystroke; onchange
        // below only keeps customerSearchString in step with the box.
        builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, DebouncedCustomerSearchInput));
        // Because the value comes from customerSearchString, setting that field in SelectCustomer
        // puts the chosen name into the box on the next render.
        builder.AddAttribute(15, "value", BindConverter.FormatValue(customerSearchString));
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, value => customerSearchString = value, customerSearchString));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "autocomplete-items position-absolute w-100 mt-1");
        builder.AddAttribute(20, "style", "z-index: 200;");
        // The dropdown container is always rendered, but it only has rows while search results
        // exist.
        if (customerSearchResults.Count > 0)
        {
            foreach (var customer in customerSearchResults)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "p-2 bg-light border");
                // The foreach variable is a new variable each iteration, so each row's lambda
                // selects its own customer.
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCustomer(customer)));
                builder.AddContent(24, customer.Name);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Storeroom selection
        if (selectedCustomerId is not null)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "form-group");
            builder.AddMarkupContent(27, "<label for=\"storerooms\">Storerooms Belong to Above Customer</label>");
            builder.OpenElement(28, "select");
            builder.AddAttribute(29, "class", "form-control");
            builder.AddAttribute(30, "id", "storerooms");
            builder.AddAttribute(31, "value", selectedStoreroom);
            // Option values are storeroom ids, so HandleStoreroomChange receives an id string
            // here, not a name.
            builder.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleStoreroomChange));
            foreach (var option in storeroomOptions)
            {
                builder.OpenElement(33, "option");
                builder.AddAttribute(34, "value", option.Value);
                builder.AddContent(35, option.Key);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // New manager details
        if (selectedCustomerId is not null && selectedStoreroom != null)
        {
            builder.OpenElement(36, "section");
            builder.AddMarkupContent(37, "<div class=\"Header\"><h2>New Manager Details</h2></div>");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "Body");

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "form-group");
            builder.AddMarkupContent(42, "<label for=\"loginCodeSearch\">Search Name or Email of new Storeroom Manager</label>");
            builder.OpenElement(43, "input");
            builder.AddAttribute(44, "type", "text");
            builder.AddAttribute(45, "class", "form-control");
            builder.AddAttribute(46, "id", "loginCodeSearch");
            builder.AddAttribute(47, "autocomplete", "off");
            // Unlike the customer box, this search runs on every input event with no debounce.
            builder.AddAttribute(48, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, LoginCodeSearchInput));
            builder.AddAttribute(49, "value", BindConverter.FormatValue(loginCodeSearchString));
            builder.AddAttribute(50, "onchange", EventCallback.Factory.CreateBinder(this, value => loginCodeSearchString = value, loginCodeSearchString));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "id", "autocompleteResults");
            builder.AddAttribute(54, "class", "autocomplete-items");
            if (loginCodeSearchResults.Count > 0)
            {
                foreach (var login in loginCodeSearchResults)
                {
                    builder.OpenElement(55, "div");
                    builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectLoginCode(login)));
                    builder.AddContent(57, login.SLoginCode);
                    // Non-breaking spaces keep a visible gap between the login code and the
                    // nickname, because HTML would collapse ordinary spaces.
                    builder.AddContent(58, " \u00A0 \u00A0 ");
                    builder.AddContent(59, login.SNickName);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "form-group");
            builder.AddMarkupContent(63, "<label for=\"srDesc\">Comment (optional)</label>");
            builder.OpenElement(64, "input");
            builder.AddAttribute(65, "type", "text");
            builder.AddAttribute(66, "class", "form-control");
            builder.AddAttribute(67, "id", "srDesc");
            builder.AddAttribute(68, "placeholder", "");
            builder.AddAttribute(69, "value", BindConverter.FormatValue(srMgr.Description));
            // The comment text goes directly into srMgr.Description, so it is posted with the rest
            // of srMgr on submit.
            builder.AddAttribute(70, "onchange", EventCallback.Factory.CreateBinder(this, value => srMgr.Description = value, srMgr.Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "Footer");
            builder.OpenElement(74, "button");
            builder.AddAttribute(75, "class", "btn btn-primary");
            // The submit button posts whatever srMgr holds at that moment, which includes a
            // LoginId only if a suggestion was clicked.
            builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
            builder.AddContent(77, "Add A Storeroom Manager");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Existing managers
        if (selectedCustomerId is not null && selectedStoreroom != null)
        {
            // srListJsonRtn stays null until LoadStoreroomManagers first runs, and again if the
            // server returns JSON null.
            if (srListJsonRtn == null)
            {
                builder.AddMarkupContent(78, "<p><em>Loading...</em></p>");
            }
            else
            {
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "card mt-4");
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "card-body");
                builder.AddMarkupContent(83, "<h3 class=\"card-title\">Existing Storeroom Managers</h3>");
                foreach (var srJson in srListJsonRtn)
                {
                    builder.OpenElement(84, "div");
                    builder.AddAttribute(85, "class", "Storeroom row border p-3 m-2 align-items-center");
                    builder.AddAttribute(86, "style", "gap: 1rem 0");

                    builder.OpenElement(87, "div");
                    builder.AddAttribute(88, "class", "visually-hidden");
                    builder.AddContent(89, srJson.Id);
                    builder.CloseElement();

                    builder.OpenElement(91, "div");
                    builder.AddAttribute(92, "class", "col-12 col-xl-5");
                    builder.OpenElement(93, "h5");
                    builder.AddContent(94, "Name: ");
                    builder.AddContent(95, srJson.Name);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(97, "div");
                    builder.AddAttribute(98, "class", "col-12 col-xl-2");
                    builder.AddMarkupContent(99, "<small class=\"text-muted\">Email: </small><br>");
                    builder.OpenElement(100, "small");
                    builder.AddContent(101, srJson.Email);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(103, "div");
                    builder.AddAttribute(104, "class", "col-12 col-xl-2");
                    builder.AddMarkupContent(105, "<small class=\"text-muted\">Phone: </small><br>");
                    builder.OpenElement(106, "small");
                    builder.AddContent(107, srJson.Phone);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(109, "div");
                    builder.AddAttribute(110, "class", "col-12 col-xl-2");
                    builder.OpenElement(111, "span");
                    builder.AddAttribute(112, "class", "text-muted");
                    builder.AddContent(113, srJson.Description);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(115, "div");
                    builder.AddAttribute(116, "class", "col-12 col-xl-1");
                    builder.OpenElement(117, "span");
                    builder.AddAttribute(118, "class", "fa fa-trash d-flex justify-content-center align-items-center");
                    // Deletion goes through DeleteSymbol so the user must confirm first.
                    builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteSymbol(srJson.Id)));
                    builder.AddAttribute(120, "style", "cursor: pointer; background-color: #00473d; color: white; height: 45px; width: 45px; display: flex; font-size:20px;");
                    builder.AddAttribute(121, "onmouseover", "this.style.backgroundColor='#cccccc';");
                    builder.AddAttribute(122, "onmouseout", "this.style.backgroundColor='#00473d';");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // Rendered after the container closes so the loader sits on top of the whole page.
        if (doing)
        {
            builder.OpenComponent<LoaderFullscreen>(123);
            builder.AddComponentParameter(124, "Text", "Processing");
            builder.CloseComponent();
        }
    }

    private string customerSearchClass => selectedCustomerId is null ? "" : "bg-success-subtle";
    /// <summary>
    /// Each keystroke disposes the pending one-shot timer and starts a new 400 ms one;
    /// Timeout.Infinite means it fires once. Typing "abc" quickly therefore sends a single search
    /// for "abc", 400 ms after the last key. The timer callback runs off the render thread, so
    /// InvokeAsync moves the search back onto the component's dispatcher.
    /// </summary>
    private void DebouncedCustomerSearchInput(ChangeEventArgs e)
    {
        _debounceTimer?.Dispose();
        _debounceTimer = new System.Threading.Timer(async _ => await InvokeAsync(() => CustomerSearchInput(e)), null, 400, Timeout.Infinite);
    }
    /// <summary>
    /// Clearing selectedCustomerId hides the dependent sections until a result is picked again; an
    /// empty box still sends a request with an empty searchString.
    /// </summary>
    private async Task CustomerSearchInput(ChangeEventArgs e)
    {
        var value = e.Value?.ToString() ?? string.Empty;
        selectedCustomerId = null;
        // EscapeDataString keeps spaces and '&' in the typed text from breaking the query string.
        string apiPath = "Customer/SearchCustomers?searchString=" + Uri.EscapeDataString(value);

        try
        {
            doing = true;
            var results = await GetFromServer<List<Customer>>(apiPath);
            doing = false;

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
            Console.Error.WriteLine($"Error fetching customers: {ex.Message}");
            customerSearchResults.Clear();
        }

        // This method runs from the timer through InvokeAsync, not from a UI event, so nothing
        // re-renders unless StateHasChanged is called.
        StateHasChanged();
    }
    /// <summary>
    /// Fills the storeroom dropdown for the chosen customer, selects the first storeroom and loads
    /// its managers so that the form and list show straight away.
    /// </summary>
    private async Task SelectCustomer(Customer customer)
    {
        // Set the customer ID and name
        selectedCustomerId = customer.Id;
        customerSearchString = customer.Name ?? "";
        customerSearchResults.Clear(); // Clear search results

        // Fetch storerooms for the selected customer
        int cid = customer.Id;
        doing = true;

        try
        {
            // A null body is turned into an exception so that it takes the same error path as a
            // failed request.
            var storerooms = await GetFromServer<List<Storeroom>>($"/Storeroom/GetCustomerStorerooms?cid={cid}") 
                ?? throw new Exception("Unexpected null response from server");

            // Clear existing options
            storeroomOptions.Clear();

            // Check if storerooms are returned
            if (storerooms.Any())
            {
                // Add storerooms to the options list
                foreach (var storeroom in storerooms)
                {
                    // Key is the display name (null names become ""), Value is the id that the
                    // select posts back.
                    storeroomOptions.Add(new KeyValuePair<string, int>(storeroom.Name ?? "", storeroom.Id));
                }

                // Set the default selected storeroom
                selectedStoreroom = storeroomOptions.FirstOrDefault().Key;
                srMgr.StoreroomId = storeroomOptions.FirstOrDefault().Value;

                // Load managers for the selected storeroom
                await LoadStoreroomManagers(srMgr.StoreroomId);
            }
            else
            {
                // Handle the case where no storerooms are found
                selectedStoreroom = "No storerooms found";
                srMgr.StoreroomId = 0;
                srListJsonRtn = Array.Empty<StoreroomManager>();
            }
        }
        catch (Exception ex)
        {
            // Log the error
            Console.Error.WriteLine($"Failed to fetch storerooms. Status code: {ex.Message}");

            // Update the UI with an error message
            selectedStoreroom = $"Error: {ex.Message}";
            storeroomOptions.Clear();
            srMgr.StoreroomId = 0;
            srListJsonRtn = Array.Empty<StoreroomManager>();
            StateHasChanged();
        }
        finally
        {
            // Ensure the loading state is reset
            doing = false;

            // Refresh the UI
            StateHasChanged();
        }
    }
    /// <summary>
    /// Returns the integer between the first '&lt;' and the first '&gt;', or 0 when either is
    /// missing, the brackets are empty or the text is not a number. Example: "Acme &lt;42&gt;"
    /// gives startIndex 6 and endIndex 8, so the substring is "42" and the result is 42. With no
    /// '&lt;', IndexOf returns -1, startIndex becomes 0 and the method returns 0.
    /// </summary>
    private int ParseCustomerId(string input)
    {
        // Find the start and end index of the ID within the angle brackets
        int startIndex = input.IndexOf('<') + 1;
        int endIndex = input.IndexOf('>');

        if (startIndex <= 0 || endIndex <= startIndex)
        {
            return 0;
        }

        // Extract the substring containing the ID
        string idString = input.Substring(startIndex, endIndex - startIndex);

        // Parse the extracted string to an integer
        int id;
        if (int.TryParse(idString, out id))
        {
            return id;
        }

        // If parsing fails, return 0
        return 0;
    }
    /// <summary>
    /// A value that does not parse as an int is ignored, leaving the current storeroom and list
    /// unchanged.
    /// </summary>
    private async Task HandleStoreroomChange(ChangeEventArgs e)
    {
        if (int.TryParse(e.Value?.ToString(), out var storeroomId))
        {
            srMgr.StoreroomId = storeroomId;
            await LoadStoreroomManagers(srMgr.StoreroomId);
        }
    }
    /// <summary>
    /// Throws if no customer is chosen, because the lookup is limited to that customer's logins;
    /// the input is only rendered once a customer is set.
    /// </summary>
    private async Task LoginCodeSearchInput(ChangeEventArgs e)
    {
        if (selectedCustomerId is null)
        {
            throw new Exception("Cannot search for managers without selecting a customer");
        }

        loginCodeSearchString = e.Value?.ToString() ?? string.Empty;
        Console.WriteLine($"Searching for logins with '{loginCodeSearchString}'");

        // Only fetch suggestions if at least 1 character is entered
        if (loginCodeSearchString.Length < 1)
        {
            loginCodeSearchResults.Clear();
            return;
        }

        // Construct the API URL
        string apiUrl = $"ISLogin/GetLoginsBeginWith?customerId={selectedCustomerId}&beginPartial={Uri.EscapeDataString(loginCodeSearchString)}";

        try
        {
            doing = true;
            // Fetch the login suggestions from the API
            var results = await Http.GetFromJsonAsync<List<IsLogin>>(apiUrl);
            doing = false;

            if (results != null)
            {
                loginCodeSearchResults = results;
                Console.WriteLine($"Got response with {results.Count} results");
            }
            else
            {
                loginCodeSearchResults.Clear();
                Console.WriteLine("Got response with no results");
            }
        }
        catch (Exception ex)
        {
            doing = false;
            Console.Error.WriteLine($"Error fetching login codes: {ex.Message}");
            loginCodeSearchResults.Clear();
        }

        StateHasChanged();
    }
    /// <summary>
    /// Puts the chosen login code in the box and stores the login's id in srMgr, which is what
    /// HandleSubmit sends.
    /// </summary>
    private async Task SelectLoginCode(IsLogin login)
    {
        loginCodeSearchString = login.SLoginCode;
        loginCodeSearchResults.Clear();
        srMgr.LoginId = login.LLoginId;
    }
    /// <summary>
    /// Same parsing as ParseCustomerId: the integer between the first '&lt;' and the first '&gt;',
    /// or 0 when missing or invalid.
    /// </summary>
    int ParseLoginId(string input)
    {
        // Find the start and end index of the ID within the angle brackets
        int startIndex = input.IndexOf('<') + 1;
        int endIndex = input.IndexOf('>');

        if (startIndex <= 0 || endIndex <= startIndex)
        {
            return 0;
        }

        // Extract the substring containing the ID
        string idString = input.Substring(startIndex, endIndex - startIndex);

        // Parse the extracted string to an integer
        int id;
        if (int.TryParse(idString, out id))
        {
            return id;
        }

        // If parsing fails, return 0
        return 0;
    }
    /// <summary>
    /// Posts srMgr, holding the storeroom id, login id and comment gathered by the other handlers,
    /// to the configured base URL. A thrown request error is shown in an alert and ends the method
    /// with the form unchanged.
    /// </summary>
    private async Task HandleSubmit()
    {
        var baseUrl = Configuration[urlPrefixConfigKey];
        doing = true;
        HttpResponseMessage httpResponse;
        try
        {
            httpResponse = await Http.PostAsJsonAsync($"{baseUrl}/StoreroomManager/AddAStoreroomManager", srMgr);
        }
        catch (Exception ex)
        {
            doing = false;
            await JSRuntime.InvokeVoidAsync("alert", $"Error: {ex.Message}");
            return;
        }
        doing = false;

        if (httpResponse.IsSuccessStatusCode)
        {
            // Show a success popup
            await JSRuntime.InvokeVoidAsync("alert", "Storeroom manager added successfully.");

            // Reset the form or refresh the page
            await LoadStoreroomManagers(srMgr.StoreroomId);
            srMgr = new StoreroomManager();
            // Clearing the customer hides the storeroom and manager sections, so the user starts
            // over from the customer search.
            selectedCustomerId = null;
            customerSearchString = "";
            loginCodeSearchString = "";
            storeroomOptions.Clear();
            selectedStoreroom = "Default";
            StateHasChanged(); // Re-render the component
        }
        else
        {
            // Log the error and show an error popup
            var errorMessage = await httpResponse.Content.ReadAsStringAsync();
            await JSRuntime.InvokeVoidAsync("alert", $"Error: {errorMessage}");
            Console.Error.WriteLine($"Failed to bind Sr Mgr to existing user. Status code: {httpResponse.StatusCode}. Error: {errorMessage}");
        }
    }
    /// <summary>
    /// Fetches the managers of one storeroom into srListJsonRtn, using an empty array on a
    /// non-success status. It does not re-render; its callers are event handlers or call
    /// StateHasChanged. Network exceptions propagate to the caller.
    /// </summary>
    private async Task LoadStoreroomManagers(int storeroomId)
    {
        var baseUrl = Configuration[urlPrefixConfigKey];
        var httpResponse = await Http.GetAsync($"{baseUrl}/StoreroomManager/GetSrMgrsInOneSr?srId={storeroomId}");
        if (httpResponse.IsSuccessStatusCode)
        {
            srListJsonRtn = await httpResponse.Content.ReadFromJsonAsync<StoreroomManager[]>();
        }
        else
        {
            srListJsonRtn = Array.Empty<StoreroomManager>();
            Console.Error.WriteLine($"Failed to load data. Status code: {httpResponse.StatusCode}");
        }
    }
    /// <summary>
    /// Posts the manager id wrapped in DtoWrapper&lt;int&gt;, then on success reloads the list for
    /// the storeroom currently held in srMgr.StoreroomId.
    /// </summary>
    private async Task DeleteStoreroomManager(int srMgrId)
    {
        var baseUrl = Configuration[urlPrefixConfigKey];
        var apiUrl = $"{baseUrl}/StoreroomManager/DeleteSrMgr";
        var content = JsonContent.Create(new TellaZa.Common.Auth.DtoWrapper<int>(srMgrId));
        var httpResponse = await Http.PostAsync(apiUrl,content);

        if (httpResponse.IsSuccessStatusCode)
        {
            await LoadStoreroomManagers(srMgr.StoreroomId);
        }
        else
        {
            Console.Error.WriteLine($"Failed to delete storeroom. Status code: {httpResponse.StatusCode}");
        }
    }
    /// <summary>
    /// The browser confirm dialog returns true only on OK, and only then is the delete request
    /// sent.
    /// </summary>
    private async Task DeleteSymbol(int srMgrId)
    {
        var confirmed = await JSRuntime.InvokeAsync<bool>("confirm", "Are you sure?");
        if (confirmed)
        {
            await DeleteStoreroomManager(srMgrId);
        }
    }
}
