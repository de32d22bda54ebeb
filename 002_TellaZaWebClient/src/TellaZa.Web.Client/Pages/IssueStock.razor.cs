/*
 * Renders a page for issuing one child product from the session's current storeroom. On
 * initialization and on every session change it first asks the server for the storeroom's stock
 * status, raising a browser alert for two specific replies, and then loads the candidate products
 * into productSearchResults. Each parent product is listed with a toggle that expands its child
 * products, and clicking a child makes it the single selected one and stores it in
 * selectedProduct. The quantity and comment inputs bind into issueStockInfo, which HandleSubmit
 * fills out and posts before it reloads the list whatever the outcome. The doing flag overlays a
 * fullscreen loader while requests are in flight.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Text.Json;
using TellaZa.Common.Bto.IssueStockReturnStock;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Pages
{
    /// <summary>
    /// Served at /issuestock; Session, Configuration, Http, urlPrefixConfigKey and the
    /// session-change hooks come from the base component.
    /// </summary>
    [Route("/issuestock")]
    public class IssueStock : BaseComponent
    {
        /// <summary>
        /// Used here only to call the browser's alert function with a message.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        /// <summary>
        /// Stays true until the missing-manager alert has been raised once, so later renders of the
        /// same instance do not raise it again; it is never set false when a manager id is present.
        /// </summary>
        private bool firstRender = true;
        /// <summary>
        /// Set true before each server call and back to false on both the success and the exception
        /// path; any render that happens while it is true appends the LoaderFullscreen overlay.
        /// </summary>
        private bool doing;

        /// <summary>
        /// Parent candidates for the current storeroom; replaced with a new list on each successful
        /// load and cleared in place when the server returns null or the request fails.
        /// </summary>
        private List<CandidateProductToBeIssued> productSearchResults = [];
        /// <summary>
        /// The same instance is reused across submits: Qty and Comment keep their last values after
        /// a post, while StoreroomId, StoreroomManagerId, ProductId and Date are overwritten by
        /// HandleSubmit each time.
        /// </summary>
        private IssueStockInfo issueStockInfo = new IssueStockInfo { Qty = 1 }; // Default quantity is 1
        /// <summary>
        /// Read from the session on every access; it can be null, and HandleSubmit copies it into
        /// the request as it is.
        /// </summary>
        private int? storeroomManagerId => this.Session.StoreroomManagerId;

        /// <summary>
        /// The child product the user last clicked; ProductSearchInput resets it to null on every
        /// call, so a selection can never point at an object from a list that has since been
        /// replaced.
        /// </summary>
        private CandidateProductToBeIssued? selectedProduct;

		/// <summary>
		/// Emits the styles, the title, then either the product list and issue form (when a
		/// storeroom is current) or a notice, and finally the loader. Each builder call carries a
		/// fixed sequence number that Blazor uses to diff renders, so a call site must keep its
		/// number when code is moved or added.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Styles for the selectable child-product cards rendered below, plus the icon
            // stylesheet that supplies the fas chevron classes on the expand buttons.
            __builder.AddMarkupContent(0, "<style>\r\n    .ProductSelectorWrapper {\r\n        --box-size: 80px;\r\n        padding: 0.5rem;\r\n        width: 100%;\r\n    }\r\n\r\n    .ProductSelector {\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: space-between;\r\n        border-radius: 1rem;\r\n        border: 1px solid #eee;\r\n        cursor: pointer;\r\n        width: 100%;\r\n    }\r\n\r\n        .ProductSelector.selected {\r\n            background-color: var(--bs-success-bg-subtle);\r\n        }\r\n\r\n        .ProductSelector .Selector {\r\n            width: var(--box-size);\r\n            height: var(--box-size);\r\n            display: flex;\r\n            justify-content: center;\r\n            align-items: center;\r\n            font-size: 3rem;\r\n        }\r\n\r\n        .ProductSelector.selected .Selector {\r\n            color: var(--bs-success);\r\n        }\r\n\r\n    .Results {\r\n        max-height: 50vh;\r\n        overflow-y: auto;\r\n    }\r\n\r\n    .Product {\r\n        display: flex;\r\n        align-items: center;\r\n        width: 100%;\r\n    }\r\n\r\n    .ImgWrapper {\r\n        width: var(--box-size);\r\n        height: var(--box-size);\r\n        position: relative;\r\n        display: flex;\r\n        justify-content: center;\r\n        align-items: center;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n        .ImgWrapper img {\r\n            max-width: 100%;\r\n            max-height: 100%;\r\n        }\r\n\r\n    .Details {\r\n        margin: 1rem;\r\n        flex-grow: 1;\r\n    }\r\n\r\n        .Details .PCode {\r\n            font-size: 0.8rem;\r\n        }\r\n\r\n        .Details .Description {\r\n            font-size: 1.0rem;\r\n        }\r\n\r\n        .Details .Variants {\r\n            font-size: 0.9rem;\r\n        }\r\n</style>\r\n\r\n<link rel=\"stylesheet\" href=\"https://cdnjs.cloudflare.com/ajax/libs/font-awesome/6.0.0-beta3/css/all.min.css\">\r\n\r\n");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "container");
            __builder.AddMarkupContent(3, "<div class=\"Title\"><h1>Issue Stock - Anonymous User</h1></div>");

			// Raises the alert during rendering but does not stop it: the list and form are still
			// built, and a submit sends a null manager id.
			if (!this.Session.StoreroomManagerId.HasValue && this.firstRender)
			{
				var notManagerMessage = "You must be assigned as a Storeroom Manager for this storeroom to perform this.";
				this.JSRuntime.InvokeVoidAsync("alert", new[] { notManagerMessage });

				this.firstRender = false;
			}

            // Checked against the session on each render, so the content switches as soon as a
            // session change triggers a re-render.
            if (storeroomId.HasValue)
            {
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "container-fluid mt-4");
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "row justify-content-center");
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "card shadow");
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "card-body");
                // With an empty result list only this block is skipped; the quantity, comment and
                // submit controls below still render.
                if (productSearchResults.Count > 0)
                {
                    __builder.OpenElement(12, "div");
                    __builder.AddAttribute(13, "class", "table-responsive");
                    // Each parent row shows code, description, workpack and an expand button; its
                    // children render in a separate block straight after the row.
                    foreach (var product in productSearchResults)
                    {
                        __builder.OpenElement(14, "div");
                        __builder.AddAttribute(15, "class", "d-flex p-2 border-bottom align-items-start row");
                        __builder.AddAttribute(16, "style", "padding-left: 50px; padding-top: 15px");
                        __builder.OpenElement(17, "div");
                        __builder.AddAttribute(18, "class", "col-xl-2 col-12");
                        __builder.AddMarkupContent(19, "Super Product Code: <br>");
                        __builder.AddContent(20, product.ProductCode);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(21, "\r\n                                        ");
                        __builder.OpenElement(22, "div");
                        __builder.AddAttribute(23, "class", "col-xl-5 col-12");
                        __builder.AddMarkupContent(24, "Super Product Description: <br>");
                        __builder.AddContent(25, product.ProductDescription);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(26, "\r\n                                        ");
                        __builder.OpenElement(27, "div");
                        __builder.AddAttribute(28, "class", "col-xl-3 col-12");
                        __builder.AddMarkupContent(29, "Work Pack: <br>");
                        // A null WorkpackCode is shown as the fallback label instead of an empty
                        // cell.
                        __builder.AddContent(30, product.WorkpackCode != null ? product.WorkpackCode : "Prod in Storeroom, Not in Workpack");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(31, "\r\n\r\n                                        ");
                        __builder.OpenElement(32, "div");
                        __builder.AddAttribute(33, "class", "col-xl-1 col-12");
                        __builder.OpenElement(34, "button");
                        __builder.AddAttribute(35, "type", "button");
                        __builder.AddAttribute(36, "class", "btn btn-primary");
                        // C# foreach gives each iteration its own product variable, so every
                        // button's lambda toggles the product of its own row; Blazor re-renders
                        // after the click handler returns.
                        __builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleChildProducts(product)));
                        // The chevron points up while the children are expanded and down while
                        // they are collapsed.
                        if (product.ShowChildProducts)
                        {
                            __builder.AddMarkupContent(38, "<i class=\"fas fa-chevron-up\"></i>");
                        }
                        else
                        {
                            __builder.AddMarkupContent(39, "<i class=\"fas fa-chevron-down\"></i>");
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();

                        // The child block is emitted only when the parent is expanded and actually
                        // has children, so expanding an empty parent changes nothing but the
                        // chevron.
                        if (product.ShowChildProducts && product.ChildProducts.Count > 0)
                        {
                            __builder.OpenElement(40, "div");
                            __builder.AddAttribute(41, "class", "bg-light p-2 border-bottom");
                            foreach (var child in product.ChildProducts)
                            {
                                // The selected CSS class and the mark both come from
                                // child.Selected, which SelectProduct keeps true for at most one
                                // child across all parents.
                                bool selected = child.Selected;
                                string? selectedClass = selected ? "selected" : "";
                                string? selectorMark = selected ? "✓" : "○";
                                __builder.OpenElement(42, "div");
                                __builder.AddAttribute(43, "class", "ProductSelectorWrapper col-12 col-lg-6");
                                __builder.OpenElement(44, "div");
                                __builder.AddAttribute(45, "class", "ProductSelector " + selectedClass);
                                // The whole card is the click target; as with the toggle button,
                                // each lambda captures its own child.
                                __builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectProduct(child)));
                                __builder.OpenElement(47, "div");
                                __builder.AddAttribute(48, "class", "Product row");
                                __builder.AddAttribute(49, "style", "padding-left: 50px; padding-top: 15px");
                                __builder.OpenElement(50, "div");
                                __builder.AddAttribute(51, "class", "col-xl-5 col-12");
                                __builder.OpenElement(52, "div");
                                __builder.AddAttribute(53, "class", "PCode text-muted");
                                __builder.AddMarkupContent(54, "\r\n                                                                    Child Product Code: ");
                                __builder.AddContent(55, child.ProductCode);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(56, "\r\n                                                                ");
                                __builder.OpenElement(57, "div");
                                __builder.AddAttribute(58, "class", "Description");
                                __builder.AddMarkupContent(59, "\r\n                                                                    Colour: ");
                                __builder.AddContent(60, child.Color);
                                __builder.AddContent(61, "; Size: ");
                                __builder.AddContent(62, child.Size);
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.AddMarkupContent(63, "\r\n                                                            ");
                                __builder.OpenElement(64, "div");
                                __builder.AddAttribute(65, "class", "col-xl-5 col-9");
                                __builder.OpenElement(66, "div");
                                __builder.AddMarkupContent(67, "\r\n                                                                    Used ");
                                __builder.AddContent(68, child.QtyCurrUsed);
                                __builder.AddContent(69, "; Budget: ");
                                __builder.AddContent(70, child.QtyTotallyAllocated);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(71, "\r\n                                                                ");
                                __builder.OpenElement(72, "div");
                                __builder.AddMarkupContent(73, "\r\n                                                                    Stock Level: ");
                                // A null stock level is shown as not stocked in this storeroom,
                                // whereas a level of 0 is shown as 0.
                                __builder.AddContent(74, child.StoreroomStockLevel.HasValue ? child.StoreroomStockLevel.Value.ToString() : "Prod not in Storeroom");
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.AddMarkupContent(75, "\r\n                                                            ");
                                __builder.OpenElement(76, "div");
                                __builder.AddAttribute(77, "class", "col-xl-2 col-3");
                                __builder.OpenElement(78, "div");
                                __builder.AddAttribute(79, "class", "Selector");
                                // The mark is added as raw markup; it is one of the two fixed
                                // characters chosen above.
                                __builder.AddContent(80, (MarkupString)selectorMark);
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                }
                // The form renders for any current storeroom even when no product is loaded or
                // selected; HandleSubmit handles the missing selection.
                __builder.OpenElement(81, "div");
                __builder.AddAttribute(82, "class", "mb-3");
                __builder.AddMarkupContent(83, "<label for=\"quantity\" class=\"form-label\">Quantity</label>\r\n                            ");
                __builder.OpenElement(84, "input");
                __builder.AddAttribute(85, "type", "number");
                __builder.AddAttribute(86, "class", "form-control");
                __builder.AddAttribute(87, "id", "quantity");
                // min and required are browser-side hints only; HandleSubmit sends Qty as bound
                // without checking it again.
                __builder.AddAttribute(88, "min", "1");
                __builder.AddAttribute(89, "required", true);
                __builder.AddAttribute(90, "value", BindConverter.FormatValue(issueStockInfo.Qty, System.Globalization.CultureInfo.InvariantCulture));
                // On change the binder parses the input as an int with the invariant culture and
                // writes it to issueStockInfo.Qty; text that does not parse leaves Qty unchanged.
                __builder.AddAttribute(91, "onchange", EventCallback.Factory.CreateBinder<int>(this, __value => issueStockInfo.Qty = __value, issueStockInfo.Qty, System.Globalization.CultureInfo.InvariantCulture));
                // Marks value as the attribute the browser event updates, so the renderer's diff
                // stays in step with what the user typed.
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(92, "\r\n\r\n                        ");
                __builder.OpenElement(93, "div");
                __builder.AddAttribute(94, "class", "mb-3");
                __builder.AddMarkupContent(95, "<label for=\"comment\" class=\"form-label\">Comment (Optional)</label>\r\n                            ");
                __builder.OpenElement(96, "textarea");
                __builder.AddAttribute(97, "class", "form-control");
                __builder.AddAttribute(98, "id", "comment");
                __builder.AddAttribute(99, "placeholder", "You can add a comment here.");
                __builder.AddAttribute(100, "value", BindConverter.FormatValue(issueStockInfo.Comment));
                // The comment binds as a plain string, so no culture is involved; a null Comment
                // shows as an empty box.
                __builder.AddAttribute(101, "onchange", EventCallback.Factory.CreateBinder<string>(this, __value => issueStockInfo.Comment = __value, issueStockInfo.Comment));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(102, "\r\n\r\n                        ");
                __builder.OpenElement(103, "button");
                __builder.AddAttribute(104, "type", "button");
                __builder.AddAttribute(105, "class", "btn btn-primary");
                // HandleSubmit runs asynchronously; Blazor re-renders when it yields and again
                // when it completes.
                __builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
                __builder.AddContent(107, "Issue Stock");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(108, "<div class=\"alert alert-secondary\">\r\n            No storeroom selected\r\n        </div>");
            }
            __builder.CloseElement();

            // Appended after the container so the overlay sits above the whole page.
            if (doing)
            {
                __builder.OpenComponent<TellaZa.Web.Client.Components.LoaderFullscreen>(109);
                __builder.AddComponentParameter(110, "Text", "Processing");
                __builder.CloseComponent();
            }
        }
        /// <summary>
        /// Read live from the session; every request method returns early when it is null.
        /// </summary>
        private int? storeroomId => this.Session.CurrentStoreroomId;
        /// <summary>
        /// Stock status is checked before the list is loaded, so its alerts appear before the
        /// products do.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            
            await CheckStockStatus();
            await ProductSearchInput();
        }
        /// <summary>
        /// Only re-renders, so the storeroom and manager checks in BuildRenderTree pick up the new
        /// session values.
        /// </summary>
        protected override void OnSessionChanged()
        {
            this.StateHasChanged();
        }
        /// <summary>
        /// Repeats the initialization sequence for the storeroom now in the session.
        /// </summary>
        protected override async void OnSessionChangedAsync()
        {
            await CheckStockStatus();
            await ProductSearchInput();
        }

        /// <summary>
        /// Fetches a plain-text status for the current storeroom. Only two exact replies lead to an
        /// alert; any other reply is ignored, and request failures are written to the console
        /// rather than shown.
        /// </summary>
        private async Task CheckStockStatus()
        {
            // Only proceed if a storeroom is selected
            if (!storeroomId.HasValue)
                return;

            // The server base address is read from configuration on each call, under the key
            // supplied by the base component.
            var serverUrl = this.Configuration[urlPrefixConfigKey];
            var url = $"{serverUrl}/StoreroomStock/GetStockStatus?srId={storeroomId}";

            try
            {
                doing = true;
                var result = await Http.GetStringAsync(url);
                doing = false;

                // Exact, case-sensitive string comparisons against the server's reply; any other
                // text, including an empty reply, produces no alert.
                if (result == "Product Emtpy")
                {
                    await JSRuntime.InvokeVoidAsync("alert", "This storeroom has no product allocated, please go to Settings - Assign Products to add product first!");
                }
                else if (result == "Product Ready Qty 0")
                {
                    await JSRuntime.InvokeVoidAsync("alert", "This storeroom has product in stock but all Qty is 0! Please add Stock Level and then come back here to Issue Stock!");
                }
            }
            catch (Exception ex)
            {
                doing = false;
                // Log errors to the browser console
                Console.Error.WriteLine("Error fetching stock status: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the selection, then returns early when no storeroom is current (leaving the list
        /// as it is), otherwise fetches the candidate list as JSON and replaces or clears
        /// productSearchResults. It ends with StateHasChanged because it is also called from the
        /// session-change path, outside any UI event.
        /// </summary>
        private async Task ProductSearchInput()
        {
            selectedProduct = null;
            if (!storeroomId.HasValue)
                return;

            var serverUrl = this.Configuration[urlPrefixConfigKey];
            var url = $"{serverUrl}/StoreroomWorkpack/CandidateProdSearch_AnonymousUser?srId={storeroomId}";
            
            try
            {
                doing = true;
                var results = await Http.GetFromJsonAsync<List<CandidateProductToBeIssued>>(url);
                doing = false;

                // A null result comes from a JSON null body and empties the list instead of
                // keeping stale entries.
                if (results != null)
                {
                    productSearchResults = results;
                }
                else
                {
                    productSearchResults.Clear();
                }
            }
            catch (Exception ex)
            {
                doing = false;
                // Log errors silently to the browser console
                Console.Error.WriteLine("Error fetching products: " + ex.Message);
                // On any failure the list is emptied, so the page never shows products from a
                // previous storeroom.
                productSearchResults.Clear();
            }

            StateHasChanged();
        }

        /// <summary>
        /// Keeps a single selection across all parents: every child of every parent is visited and
        /// only the clicked one stays marked. Example: children A and B under P1 and C under P2;
        /// clicking C sets A and B to false and C to true, and selectedProduct becomes C.
        /// </summary>
        private void SelectProduct(CandidateProductToBeIssued product)
        {
            selectedProduct = product;

            foreach(var s in this.productSearchResults)
            {
                foreach (var p in s.ChildProducts)
                {
                    // Compares with ==, so the match is against the exact object that was clicked.
                    p.Selected = p == product;
                }
            }
        }

        /// <summary>
        /// Only flips the flag; the re-render after the click shows or hides the children.
        /// </summary>
        private void ToggleChildProducts(CandidateProductToBeIssued product)
        {
            product.ShowChildProducts = !product.ShowChildProducts;
        }

        /// <summary>
        /// Checks for a storeroom and a selection, copies the storeroom, manager, product and
        /// current time into issueStockInfo, posts it, shows the server's reply text in an alert
        /// whatever the status, and then reloads the list.
        /// </summary>
        private async Task HandleSubmit()
        {
            
            if (!storeroomId.HasValue)
            {
                // A missing storeroom throws out of the click handler instead of returning
                // quietly.
                throw new Exception("Unable to issue stock: No storeroom selected");
            }

            if (selectedProduct == null)
            {
                // Log error to the console instead of alert.
                Console.Error.WriteLine("No product selected.");
                // Without a selection nothing is sent and the user gets no message apart from the
                // console line.
                return;
            }

            // Update the issueStockInfo from the selected product and other fields
            issueStockInfo.StoreroomId = storeroomId.Value;
            issueStockInfo.StoreroomManagerId = storeroomManagerId;
            issueStockInfo.ProductId = selectedProduct.ProductId;
            // Uses the client's local time, not UTC.
            issueStockInfo.Date = DateTime.Now;


			var serverUrl = this.Configuration[urlPrefixConfigKey];
            // Send the POST request to the server.
            doing = true;
            HttpResponseMessage httpResponse;
            try
            {
                // Only transport failures throw here; an HTTP error status returns normally and
                // goes to the else branch below.
                httpResponse = await Http.PostAsJsonAsync($"{serverUrl}/StoreroomWorkpack/IssueProductToAnonymousUser", issueStockInfo);
            }
            catch (Exception ex)
            {
                doing = false;
                await JSRuntime.InvokeVoidAsync("alert", ex.Message);
                return;
            }
            doing = false;
            if (httpResponse.IsSuccessStatusCode)
            {
                var returnedString = await httpResponse.Content.ReadAsStringAsync();
                await JSRuntime.InvokeVoidAsync("alert", returnedString);
                Console.WriteLine("Stock issued successfully.");

                // Reloading also resets selectedProduct to null, so every further issue needs a
                // fresh pick.
                await RefreshTable();
            }
            else
            {
                var returnedString = await httpResponse.Content.ReadAsStringAsync();
                await JSRuntime.InvokeVoidAsync("alert", returnedString);
                Console.Error.WriteLine($"Failed to issue stock. Status code: {httpResponse.StatusCode}");
                // The failure path reloads too, so quantities shown after a rejected issue also
                // come from the server.
                await RefreshTable();
            }
        }

        /// <summary>
        /// Delegates to ProductSearchInput, which re-renders the page itself.
        /// </summary>
        private async Task RefreshTable()
        {
            // Re-query the database regardless of success or failure
            await ProductSearchInput();
        }
    }
}
