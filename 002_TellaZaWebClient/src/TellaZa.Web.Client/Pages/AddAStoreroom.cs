/*
 * Renders a routed Blazor page for creating a storeroom. The user types into a customer box, picks
 * a customer from debounced search results, chooses one of that customer's addresses, names the
 * storeroom and saves it with an HTTP POST. BuildRenderTree draws the markup by hand from the
 * component's fields, and the event handlers change those fields, which then show on the next
 * render. LoadStorerooms fetches the list of existing storerooms into srListJsonRtn on first load
 * and again after each successful save or delete. The doing flag is set around network calls and
 * overlays a fullscreen loader.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using TellaZa.Common.Bto;
using TellaZa.Common.Dto;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Pages
{
    /// <summary>
    /// Maps this component to the /addastoreroom path, so the router renders it as a page.
    /// </summary>
    [Route("/addastoreroom")]
	public class AddAStoreroom: BaseComponent
	{
		#region variables
        /// <summary>
        /// Each request reads its URL prefix from this configuration under the key held in
        /// urlPrefixConfigKey.
        /// </summary>
        [Inject]
        private IConfiguration Configuration { get; set; }
        /// <summary>
        /// Used only to call the browser's built-in alert and confirm dialogs.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private HttpClient Http { get; set; }
        /// <summary>
        /// While true, BuildRenderTree appends the LoaderFullscreen overlay after all other markup.
        /// </summary>
        private bool doing = false;
        private Storeroom storeroom = new Storeroom();  // Initialize with na object
        private string customerSearchString = "";
        /// <summary>
        /// Rendered as a clickable dropdown under the search box whenever it holds at least one
        /// entry; clearing it hides the dropdown.
        /// </summary>
        private List<CustomerUi> customerSearchResults = new List<CustomerUi>();
        /// <summary>
        /// Filled by LoadCustomerAddresses, with one select option per entry; emptied after a
        /// successful save.
        /// </summary>
        private List<CustomerUiAddress> customerAddresses = new List<CustomerUiAddress>();
        /// <summary>
        /// Stays null until the first successful GetAllStorerooms call, and the existing-storerooms
        /// card is only built when it is non-null.
        /// </summary>
        private Storeroom[] srListJsonRtn = null;
        /// <summary>
        /// Zero means no address chosen; HandleSubmit refuses to save while it is zero.
        /// </summary>
        private int selectedCustomerAddressId;
        /// <summary>
        /// Set only by SelectCustomer; zero means no customer picked and blocks saving.
        /// </summary>
        private int selectedCustomerId; 
        /// <summary>
        /// Holds the pending one-shot search timer, so each keystroke can cancel the previous one.
        /// </summary>
        private System.Threading.Timer _debounceTimer;

        #endregion variables

        #region markup

        /// <summary>
        /// The integer passed to each builder call is a sequence number that Blazor's diffing
        /// matches between renders. It must stay fixed for each source position, which is why the
        /// loops reuse the same numbers on every iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Loads the icon font that the fa fa-trash class on each delete icon relies on.
            builder.AddMarkupContent(0, "<link rel=\"stylesheet\" href=\"https://cdnjs.cloudflare.com/ajax/libs/font-awesome/6.0.0-beta3/css/all.min.css\">\r\n\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "container");
            builder.AddMarkupContent(3, "<div class=\"Title\"><h1>Add A Storeroom</h1></div>\r\n\r\n    ");

            // Customer search
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "CustomerSelect");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "input-group");
            builder.AddMarkupContent(8, "<label for=\"customerSearch\" class=\"input-group-text\"><i class=\"bi bi-person-fill fs-3 me-2\"></i>\r\n                <span>Select <br> Customer</span></label>\r\n            ");
            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "type", "text");
            builder.AddAttribute(11, "class", "form-control");
            builder.AddAttribute(12, "id", "customerSearch");
            builder.AddAttribute(13, "autocomplete", "off");
            // Each keystroke goes through the debounce handler instead of searching straight away.
            builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, DebouncedCustomerSearchInput));
            builder.AddAttribute(15, "value", BindConverter.FormatValue(customerSearchString));
            // The change binder writes the text back into customerSearchString when the box loses
            // focus. Because the value attribute is rendered from that field, SelectCustomer can
            // put the chosen name into the box.
            builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => customerSearchString = value, customerSearchString));
            // Tells the renderer that the onchange handler updates the value attribute, so its
            // record of the DOM value stays consistent with what the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n\r\n            ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "autocomplete-items position-absolute w-100 mt-1");
            builder.AddAttribute(20, "style", "z-index: 200;");
            if (customerSearchResults.Count > 0)
            {
                foreach (var customer in customerSearchResults)
                {
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "p-2 bg-light border");
                    // The foreach variable is a fresh variable on each iteration, so each lambda
                    // captures its own customer and a click selects that row's customer.
                    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCustomer(customer)));
                    builder.AddContent(24, customer.Name);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n\r\n    ");

            // New storeroom form
            builder.OpenElement(26, "section");
            builder.AddAttribute(27, "class", "StoreroomInfo");
            builder.AddMarkupContent(28, "<div class=\"Header\"><h2>New Storeroom Information</h2></div>\r\n\r\n        ");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "Body");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "Form row");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "StoreroomName col-12 col-xl-4");
            builder.AddMarkupContent(35, "<label for=\"srName\" class=\"form-label\">\r\n                        Storeroom Name\r\n                    </label>\r\n                    ");
            builder.OpenElement(36, "input");
            builder.AddAttribute(37, "type", "text");
            builder.AddAttribute(38, "class", "form-control");
            builder.AddAttribute(39, "id", "srName");
            builder.AddAttribute(40, "required");
            // Two-way binding of the name; HandleSubmit checks it for blank or whitespace itself
            // before saving.
            builder.AddAttribute(41, "value", BindConverter.FormatValue(storeroom.Name));
            builder.AddAttribute(42, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => storeroom.Name = value, storeroom.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n\r\n                ");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "Description col-12 col-xl-8");
            builder.AddMarkupContent(46, "<label for=\"srDesc\" class=\"form-label\">Storeroom Description (Optional)</label>\r\n                    ");
            builder.OpenElement(47, "input");
            builder.AddAttribute(48, "type", "textarea");
            builder.AddAttribute(49, "class", "form-control");
            builder.AddAttribute(50, "id", "srDesc");
            builder.AddAttribute(51, "placeholder", "Describe the storeroom...");
            builder.AddAttribute(52, "value", BindConverter.FormatValue(storeroom.Description));
            builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => storeroom.Description = value, storeroom.Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(54, "\r\n            ");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "Form row");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "col-12 col-xl-12");
            builder.AddMarkupContent(59, "<label for=\"addressSelect\" class=\"form-label\">Select Address</label>\r\n                    ");
            builder.OpenElement(60, "select");
            builder.AddAttribute(61, "id", "addressSelect");
            builder.AddAttribute(62, "class", "form-control");
            // Binds the selected option to an int field; the value of the chosen option is parsed
            // back into selectedCustomerAddressId on change.
            builder.AddAttribute(63, "value", BindConverter.FormatValue(selectedCustomerAddressId));
            builder.AddAttribute(64, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => selectedCustomerAddressId = value, selectedCustomerAddressId));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(65, "option");
            // The placeholder option has no value, while selectedCustomerAddressId starts at 0,
            // which HandleSubmit reads as no address chosen.
            builder.AddAttribute(66, "value");
            builder.AddContent(67, "Select an Address");
            builder.CloseElement();
            foreach (var address in customerAddresses)
            {
                builder.OpenElement(68, "option");
                // Each option's value is the address id, so picking an option stores that id
                // rather than the displayed text.
                builder.AddAttribute(69, "value", address.LCustomerAddressId);
                builder.AddContent(70, address.FullAddress);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(71, "\r\n\r\n        ");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "Footer");
            builder.OpenElement(74, "button");
            builder.AddAttribute(75, "class", "SaveButton btn btn-primary");
            // The button is not inside a form element, so saving happens only through
            // HandleSubmit's own checks and POST.
            builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
            builder.AddContent(77, "Save");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(78, "\r\n\r\n    ");

            // Existing storerooms
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "d-none row justify-content-center");
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "col-md-11");
            if (srListJsonRtn != null)
            {
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "card mt-4");
                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "card-body");
                builder.AddMarkupContent(87, "<h3 class=\"card-title\">Existing Storerooms</h3>");
                foreach (var srJson in srListJsonRtn)
                {
                    builder.OpenElement(88, "div");
                    builder.AddAttribute(89, "class", "Storeroom row border p-3 m-2 align-items-center");
                    builder.AddAttribute(90, "style", "gap: 1rem 0");
                    builder.OpenElement(91, "div");
                    builder.AddAttribute(92, "class", "visually-hidden");
                    // The id is written into the markup but hidden from view; the delete icon
                    // below gets the id from its closure, not from this element.
                    builder.AddContent(93, srJson.Id);
                    builder.CloseElement();
                    builder.AddMarkupContent(94, "\r\n                                ");
                    builder.OpenElement(95, "div");
                    builder.AddAttribute(96, "class", "col-12 col-xl-5");
                    builder.OpenElement(97, "h5");
                    builder.AddContent(98, srJson.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(99, "\r\n                                ");
                    builder.OpenElement(100, "div");
                    builder.AddAttribute(101, "class", "col-12 col-xl-2");
                    builder.AddMarkupContent(102, "<small class=\"text-muted\">Owned by</small>\r\n                                    <br>\r\n                                    ");
                    builder.OpenElement(103, "small");
                    builder.AddContent(104, srJson.CustomerName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(105, "\r\n                                ");
                    builder.OpenElement(106, "div");
                    builder.AddAttribute(107, "class", "col-12 col-xl-2");
                    builder.AddMarkupContent(108, "<small class=\"text-muted\">Created on</small>\r\n                                    <br>\r\n                                    ");
                    builder.OpenElement(109, "small");
                    // In a custom format string, "/" is replaced by the current culture's date
                    // separator, so the separator can differ between cultures.
                    builder.AddContent(110, srJson.CreateDt.ToString("yyyy/MM/dd"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(111, "\r\n                                ");
                    builder.OpenElement(112, "div");
                    builder.AddAttribute(113, "class", "col-12 col-xl-2");
                    builder.OpenElement(114, "span");
                    builder.AddAttribute(115, "class", "text-muted");
                    builder.AddContent(116, srJson.Description);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(117, "\r\n                                ");
                    builder.OpenElement(118, "div");
                    builder.AddAttribute(119, "class", "col-12 col-xl-1");
                    builder.OpenElement(120, "span");
                    builder.AddAttribute(121, "class", "fa fa-trash d-flex justify-content-center align-items-center");
                    // Like the customer rows, each icon's lambda captures its own srJson, so
                    // clicking asks to confirm deleting that row's storeroom id.
                    builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteSymbol(srJson.Id)));
                    builder.AddAttribute(123, "style", "cursor: pointer; background-color: #00473d; color: white; height: 45px; width: 45px; display: flex; font-size:20px;");
                    builder.AddAttribute(124, "onmouseover", "this.style.backgroundColor='#cccccc';");
                    builder.AddAttribute(125, "onmouseout", "this.style.backgroundColor='#00473d';");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The overlay is emitted last so it sits after the page content it covers.
            if (doing)
            {
                builder.OpenComponent<LoaderFullscreen>(126);
                builder.AddComponentParameter(127, "Text", "Processing");
                builder.CloseComponent();
            }
        }

        #endregion markup

        #region init and setups

        protected override async Task OnInitializedAsync()
        {
            // Runs once when the component is first initialized, so the list is fetched before the
            // user does anything.
            await LoadStorerooms();
        }
        private async Task LoadStorerooms()
        {
            var urlPrefix = Configuration[urlPrefixConfigKey];
            var response = await Http.GetAsync($"{urlPrefix}/Storeroom/GetAllStorerooms");
            // On a failed status the old list is kept (null on first load), and only the status
            // code is written to the console.
            if (response.IsSuccessStatusCode)
            {
                srListJsonRtn = await response.Content.ReadFromJsonAsync<Storeroom[]>();
            }
            else
            {
                Console.Error.WriteLine($"Failed to load data. Status code: {response.StatusCode}");
            }
        }
        #endregion init and setups

    #region UI Stuffs
    //Functions that respond to events triggered by user interactioons. And other functions that serves UI needs。
    private async Task HandleSubmit()
        {
            // Check if the storeroom name is null or whitespace
            if (string.IsNullOrWhiteSpace(storeroom.Name))
            {
                // The checks run in order (name, then customer, then address), and each shows an
                // alert and returns, so the user only sees the first problem.
                await JSRuntime.InvokeVoidAsync("alert", "Storeroom name cannot be empty.");
                return;
            }

            // Check if the customer and customer address is selected
            if (selectedCustomerId == 0)
            {
                await JSRuntime.InvokeVoidAsync("alert", "Please first search and select a customer.");
                return;
            }

            // Reached only once a customer is chosen; 0 here means the select was never changed
            // from its placeholder.
            if(selectedCustomerAddressId==0)
            {
                await JSRuntime.InvokeVoidAsync("alert", "Please select an address first!");
                return;
            }

            // The selections live in separate fields and are copied onto the storeroom just before
            // posting.
            storeroom.CustomerId = selectedCustomerId;
            storeroom.AddressId = selectedCustomerAddressId;

            //Send data back
            var urlPrefix = Configuration[urlPrefixConfigKey];
            // An event handler re-renders when its task first yields, so the loader shows while
            // the POST is in flight.
            doing = true;
            HttpResponseMessage response;
            try
            {
                // PostAsJsonAsync serializes the whole storeroom object, including the copied
                // customer and address ids, as the request body.
                response = await Http.PostAsJsonAsync($"{urlPrefix}/Storeroom/AddAStoreroom", storeroom);
            }
            catch (Exception ex)
            {
                // A thrown exception such as a network failure clears the loader and leaves the
                // form as it is, so the user can try again.
                doing = false;
                Console.Error.WriteLine("Failed to add storeroom: " + ex.Message);
                return;
            }
            doing = false;
            // A non-success status is only logged; the entered data is kept in the form.
            if (response.IsSuccessStatusCode)
            {
                // Clear items that was just added, re-initialize
                storeroom = new Storeroom();
                // Replacing storeroom with a new object and resetting these fields makes the next
                // render show empty inputs and an address select with only the placeholder.
                customerAddresses.Clear();
                customerSearchString = "";
                selectedCustomerAddressId = 0;

                // Notify the user of successful save
                await JSRuntime.InvokeVoidAsync("alert", "You've added a Storeroom successfully!");
                // Refreshes the existing-storerooms list so it includes the storeroom just saved.
                await LoadStorerooms();
            }
            else
            {
                Console.Error.WriteLine($"Failed to add storeroom. Status code: {response.StatusCode}");
            }
        }
        /// <summary>
        /// Runs synchronously from a dropdown click. The name, id and cleared results are rendered
        /// when the click's handler returns, but the address load started at the end finishes later
        /// on its own.
        /// </summary>
        private void SelectCustomer(CustomerUi customer)
        {
            // Update the search field with the selected customer's name
            customerSearchString = customer.Name;
            // Record customer's Id into webserver side variable
            selectedCustomerId = customer.Id;
            // Clear the search results
            customerSearchResults.Clear();
            // Load the customer's addresses and populate addressSelect
            LoadCustomerAddresses(customer.Id);
        }

        //.........Helper method to load customer addresses
        private async Task LoadCustomerAddresses(int customerId)
        {
            // Because SelectCustomer does not await this method, it has to call StateHasChanged
            // itself once the addresses arrive.
            var urlPrefix = Configuration[urlPrefixConfigKey];

            var apiUrl = $"{urlPrefix}/Customer/GetCustomerAddresses?customerId={customerId}";

            try
            {
                // GetFromJsonAsync throws on a non-success status, so an HTTP error ends up in the
                // catch and leaves the select with only the placeholder.
                var addresses = await Http.GetFromJsonAsync<List<CustomerUiAddress>>(apiUrl);
                // A JSON null body also clears the list rather than keeping the previous
                // customer's addresses.
                if (addresses != null)
                {
                    customerAddresses = addresses;
                }
                else
                {
                    customerAddresses.Clear();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error fetching addresses: " + ex.Message);
                customerAddresses.Clear();
            }

            // Refresh the UI with the new addresses
            StateHasChanged();
        }

        /// <summary>
        /// Debounces typing: every keystroke disposes the pending timer and starts a new one-shot
        /// 400 ms timer. For example, typing "abc" with under 400 ms between keys sends a single
        /// search for "abc" 400 ms after the last key.
        /// </summary>
        private void DebouncedCustomerSearchInput(ChangeEventArgs e)
        {
            // The null-conditional covers the first keystroke, when no timer exists yet.
            _debounceTimer?.Dispose(); // Cancel any previous timer
            // Start a new timer with a delay of 400 ms before calling CustomerSearchInput
            _debounceTimer = new System.Threading.Timer(
                _ => InvokeAsync(() => CustomerSearchInput(e)),
                null,
                400, // Delay in milliseconds
                Timeout.Infinite  // Timer does not repeat
            );
        }
        /// <summary>
        /// Runs on the component's dispatcher through InvokeAsync, because the timer callback fires
        /// on a thread-pool thread and component state must not be touched from there.
        /// </summary>
        private async Task CustomerSearchInput(ChangeEventArgs e)
        {
            // A null input value is treated as an empty string.
            string searchString = e.Value?.ToString() ?? string.Empty;

            // Only proceed with an API call if there is at least 1 character in the search string
            if (searchString.Length < 1)
            {
                // An empty box clears the dropdown without any request; StateHasChanged is called
                // because this path runs from the timer rather than as an event handler.
                customerSearchResults.Clear();
                StateHasChanged();
                return;
            }

            // Construct the URL with the search string as a query parameter
            var apiUrl = $"/Customer/SearchCustomers?searchString={Uri.EscapeDataString(searchString)}";

            // The search text is passed through Uri.EscapeDataString, so for example "A&B" is sent
            // as "A%26B" and its ampersand cannot split the query string.
            try
            {
                doing = true; 

                // The relative path is handed to GetFromServer, and a null result clears the
                // dropdown in the same way as an empty match.
                var tmpResults = await GetFromServer<List<CustomerUi>>(apiUrl);
                doing = false;
                if (tmpResults != null)
                {
                    customerSearchResults = tmpResults;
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

            // Refresh the UI with the new search results
            StateHasChanged();
        }
        /// <summary>
        /// Sends the id as a JSON body with a single StoreroomID property, and reloads the list
        /// only when the server answers with a success status.
        /// </summary>
        private async Task DeleteStoreroom(int storeroomId)
        {
            var urlPrefix = Configuration[urlPrefixConfigKey];

            // Create a content for the POST request
            var jsonContent = JsonContent.Create(new { StoreroomID = storeroomId });
            // The loader is shown around the POST and cleared on both the exception path and the
            // normal path.
            doing = true;
            HttpResponseMessage response;
            try
            {
                response = await Http.PostAsync($"{urlPrefix}/Storeroom/DeleteStoreroom", jsonContent);
            }
            catch (Exception ex)
            {
                doing = false;
                Console.Error.WriteLine("Failed to delete storeroom: " + ex.Message);
                return;
            }
            doing = false;
            // A success status refetches the list so the deleted storeroom no longer shows.
            if (response.IsSuccessStatusCode)
            {
                // Update your UI or do something after successful deletion
                await LoadStorerooms(); // Assuming this method reloads the storeroom list
            }
            else
            {
                Console.Error.WriteLine($"Failed to delete storeroom. Status code: {response.StatusCode}");
            }
        }
        /// <summary>
        /// Click handler for the trash icon, which asks the user to confirm before anything is
        /// sent.
        /// </summary>
        private async Task DeleteSymbol(int storeroomId){
            // The browser's confirm returns true only when the user presses OK; cancelling returns
            // without sending a request.
            bool confirmed = await JSRuntime.InvokeAsync<bool>("confirm", "Are you sure?");
            if (confirmed)
            {
                // User clicked 'OK', call DeleteStoreroom
                await DeleteStoreroom(storeroomId);
            }
        }

        #endregion UI
	}//end of class
}//end of namespace
