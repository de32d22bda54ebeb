/*
 * A Blazor page for issuing stock from the current storeroom to one team member. It builds its
 * markup by hand in BuildRenderTree and handles all events in this class. Typing in the team
 * member box starts a debounced name search against the API. Picking a suggestion loads that
 * member's candidate products. Expanding a product shows its child variants, and clicking a child
 * makes it the product to issue. Submitting posts the shared issueStockInfo object and then
 * reloads the candidate list for the same member. Shared fields carry the selection state between
 * steps, and the `doing` flag shows a fullscreen loader while a request is running.
 */
using System;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using TellaZa.Common.Bto.IssueStockReturnStock;
using TellaZa.Common.Bto;
using Microsoft.JSInterop;
using TellaZa.Web.Client.Components;
using System.Text.Json.Nodes;

namespace TellaZa.Web.Client.Pages
{
    /// <summary>
    /// Session, Http, Configuration, urlPrefixConfigKey and the session-change hooks are not
    /// declared here, so they come from the base class.
    /// </summary>
    [Route("/issuestockworkpack")]
    public class IssueStockWorkpack : BaseComponent
    {
        /// <summary>
        /// The page uses this for the browser's alert and confirm dialogs.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// This reads the session on every access, so a storeroom switch in the session takes
        /// effect without a stored copy. When it is null, the page renders only the "No storeroom
        /// selected" notice, and every API method returns before making a request.
        /// </summary>
        private int? storeroomId => Session.CurrentStoreroomId;

        /// <summary>
        /// Each element and attribute has a fixed sequence number tied to its place in the source.
        /// Elements emitted inside loops reuse the same numbers on every pass and carry no keys.
        /// The diff therefore matches repeated rows by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The chevron icons on the product toggle buttons depend on the classes from the
            // stylesheet linked in this markup block.
            builder.AddMarkupContent(0, "<style>\r\n\t.ProductSelectorWrapper {\r\n\t\t--box-size: 80px;\r\n\t\tpadding: 0.5rem;\r\n\t\twidth: 100%;\r\n\t}\r\n\r\n\t.ProductSelector {\r\n\t\tdisplay: flex;\r\n\t\talign-items: center;\r\n\t\tjustify-content: space-between;\r\n\t\tborder-radius: 1rem;\r\n\t\tborder: 1px solid #eee;\r\n\t\tcursor: pointer;\r\n\t\twidth: 100%;\r\n\t}\r\n\r\n\t\t.ProductSelector.selected {\r\n\t\t\tbackground-color: var(--bs-success-bg-subtle);\r\n\t\t}\r\n\r\n\t\t.ProductSelector .Selector {\r\n\t\t\twidth: var(--box-size);\r\n\t\t\theight: var(--box-size);\r\n\t\t\tdisplay: flex;\r\n\t\t\tjustify-content: center;\r\n\t\t\talign-items: center;\r\n\t\t\tfont-size: 3rem;\r\n\t\t}\r\n\r\n\t\t.ProductSelector.selected .Selector {\r\n\t\t\tcolor: var(--bs-success);\r\n\t\t}\r\n\r\n\t.Results {\r\n\t\tmax-height: 50vh;\r\n\t\toverflow-y: auto;\r\n\t}\r\n\r\n\t.Product {\r\n\t\tdisplay: flex;\r\n\t\talign-items: center;\r\n\t\twidth: 100%;\r\n\t}\r\n\r\n\t.ImgWrapper {\r\n\t\twidth: var(--box-size);\r\n\t\theight: var(--box-size);\r\n\t\tposition: relative;\r\n\t\tdisplay: flex;\r\n\t\tjustify-content: center;\r\n\t\talign-items: center;\r\n\t\tflex-shrink: 0;\r\n\t}\r\n\r\n\t\t.ImgWrapper img {\r\n\t\t\tmax-width: 100%;\r\n\t\t\tmax-height: 100%;\r\n\t\t}\r\n\r\n\t.Details {\r\n\t\tmargin: 1rem;\r\n\t\tflex-grow: 1;\r\n\t}\r\n\r\n\t\t.Details .PCode {\r\n\t\t\tfont-size: 0.8rem;\r\n\t\t}\r\n\r\n\t\t.Details .Description {\r\n\t\t\tfont-size: 1.0rem;\r\n\t\t}\r\n\r\n\t\t.Details .Variants {\r\n\t\t\tfont-size: 0.9rem;\r\n\t\t}\r\n</style>\r\n\r\n<link rel=\"stylesheet\" href=\"https://cdnjs.cloudflare.com/ajax/libs/font-awesome/6.0.0-beta3/css/all.min.css\">\r\n\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "container");
            builder.AddMarkupContent(3, "<div class=\"Title\"><h1>Issue Stock - Team Member</h1></div>");

            // BuildRenderTree is synchronous, so the alert is fire-and-forget and rendering
            // continues underneath it. firstRender is cleared only when the alert is shown. If a
            // manager id exists on the first render and later becomes null, the alert still
            // appears once at that point. The check runs whether or not a storeroom is selected.
            if (!Session.StoreroomManagerId.HasValue && firstRender)
            {
                string notManagerMessage = "You must be assigned as a Storeroom Manager for this storeroom to perform this.";
                _ = JSRuntime.InvokeVoidAsync("alert", notManagerMessage);
                firstRender = false;
            }

            if (storeroomId.HasValue)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "container-fluid mt-4");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "row justify-content-center");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "card shadow");
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "card-body");

                // Team member search
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "mb-3 position-relative");
                builder.AddMarkupContent(14, "<label for=\"teamMemberSearch\" class=\"form-label\">Team Member</label>\r\n\t\t\t\t\t\t\t");
                builder.OpenElement(15, "input");
                builder.AddAttribute(16, "type", "text");
                builder.AddAttribute(17, "class", "form-control");
                builder.AddAttribute(18, "id", "teamMemberSearch");
                builder.AddAttribute(19, "autocomplete", "off");
                // Every keystroke goes to the debounce handler, which restarts a 400 ms timer.
                // Only the text present after a pause is searched, and it is read from the event's
                // value.
                builder.AddAttribute(20, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, DebouncedTeamMemberSearchInput));
                builder.AddAttribute(21, "placeholder", "Start typing Team Member's name to search");
                builder.AddAttribute(22, "value", BindConverter.FormatValue(teamMemberSearchString));
                // This binder updates teamMemberSearchString only on the change event, such as
                // blur or Enter, not on each keystroke. SelectTeamMember sets it directly so the
                // chosen name appears in the box.
                builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => teamMemberSearchString = value, teamMemberSearchString));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(24, "\r\n\t\t\t\t\t\t\t");
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "autocomplete-items position-absolute w-100 mt-1");
                builder.AddAttribute(27, "style", "z-index: 200;");
                // The suggestion list is cleared when a member is selected or the text is emptied,
                // which closes the dropdown.
                if (teamMemberSearchResults.Count > 0)
                {
                    foreach (var member in teamMemberSearchResults)
                    {
                        string workpackClass = member.HasWorkpack ? "text-success fw-bold" : "text-secondary";
                        builder.OpenElement(28, "div");
                        builder.AddAttribute(29, "class", "p-2 bg-light border");
                        // A C# foreach creates a fresh loop variable on each pass, so each row's
                        // lambda selects its own member.
                        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTeamMember(member)));
                        builder.AddContent(31, member.SFirstName);
                        builder.AddContent(32, " ");
                        builder.AddContent(33, member.SLastName);
                        builder.AddMarkupContent(34, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
                        builder.OpenElement(35, "span");
                        builder.AddAttribute(36, "class", "ms-2 " + workpackClass);
                        builder.AddContent(37, member.HasWorkpack ? "has Workpack" : "no Workpack");
                        builder.CloseElement();
                        builder.AddMarkupContent(38, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
                        builder.OpenElement(39, "span");
                        builder.AddAttribute(40, "class", "ms-2");
                        // The inline colour and weight are chosen per flag: green and bold when
                        // the server reports true, grey and normal when it reports false.
                        builder.AddAttribute(41, "style", "color:" + (member.HasItemsInStoreroomStock ? "green" : "grey") + "; font-weight:" + (member.HasItemsInStoreroomStock ? "bold" : "normal"));
                        builder.AddContent(42, member.HasItemsInStoreroomStock ? "has Items in Storeroom" : "no Items in Storeroom");
                        builder.CloseElement();
                        builder.AddMarkupContent(43, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
                        builder.OpenElement(44, "span");
                        builder.AddAttribute(45, "class", "ms-2");
                        builder.AddAttribute(46, "style", "color:" + (member.ReadyForIssue ? "green" : "grey") + "; font-weight:" + (member.ReadyForIssue ? "bold" : "normal"));
                        builder.AddContent(47, member.ReadyForIssue ? "ready for Issue" : "not ready for Issue");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.CloseElement();

                // Candidate products
                if (productSearchResults.Count > 0)
                {
                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "table-responsive");
                    foreach (var product in productSearchResults)
                    {
                        builder.OpenElement(50, "div");
                        builder.AddAttribute(51, "class", "d-flex p-2 border-bottom align-items-start row");
                        builder.AddAttribute(52, "style", "padding-left: 50px; padding-top: 15px");
                        builder.OpenElement(53, "div");
                        builder.AddAttribute(54, "class", "col-xl-2 col-12");
                        builder.AddMarkupContent(55, "Super Product Code: <br>");
                        builder.AddContent(56, product.ProductCode);
                        builder.CloseElement();
                        builder.AddMarkupContent(57, "\r\n\t\t\t\t\t\t\t\t\t\t");
                        builder.OpenElement(58, "div");
                        builder.AddAttribute(59, "class", "col-xl-5 col-12");
                        builder.AddMarkupContent(60, "Super Product Description: <br>");
                        builder.AddContent(61, product.ProductDescription);
                        builder.CloseElement();
                        builder.AddMarkupContent(62, "\r\n\t\t\t\t\t\t\t\t\t\t");
                        builder.OpenElement(63, "div");
                        builder.AddAttribute(64, "class", "col-xl-3 col-12");
                        builder.AddMarkupContent(65, "Work Pack: <br>");
                        // A null workpack code means the product is in the storeroom but not in
                        // the member's workpack, and this text is shown instead.
                        builder.AddContent(66, product.WorkpackCode ?? "Prod in Storeroom, Not in Workpack");
                        builder.CloseElement();
                        builder.AddMarkupContent(67, "\r\n\r\n\t\t\t\t\t\t\t\t\t\t");
                        builder.OpenElement(68, "div");
                        builder.AddAttribute(69, "class", "col-xl-1 col-12");
                        builder.OpenElement(70, "button");
                        builder.AddAttribute(71, "type", "button");
                        builder.AddAttribute(72, "class", "btn btn-primary");
                        // The toggle flips a flag on the result object itself, and the event
                        // callback triggers a re-render that swaps the chevron. A refresh replaces
                        // the list with newly deserialized objects, so expansion state is not kept
                        // across refreshes.
                        builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleChildProducts(product)));
                        if (product.ShowChildProducts)
                        {
                            builder.AddMarkupContent(74, "<i class=\"fas fa-chevron-up\"></i>");
                        }
                        else
                        {
                            builder.AddMarkupContent(75, "<i class=\"fas fa-chevron-down\"></i>");
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();

                        if (product.ShowChildProducts && product.ChildProducts.Count > 0)
                        {
                            builder.OpenElement(76, "div");
                            builder.AddAttribute(77, "class", "bg-light p-2 border-bottom");
                            foreach (var child in product.ChildProducts)
                            {
                                // child.Selected controls both the highlight class and the tick
                                // mark. SelectProduct rewrites it on every child of every parent.
                                string selectedClass = child.Selected ? "selected" : "";
                                string selectorMark = child.Selected ? "✓" : "○";
                                builder.OpenElement(78, "div");
                                builder.AddAttribute(79, "class", "ProductSelectorWrapper col-12 col-lg-6");
                                builder.OpenElement(80, "div");
                                builder.AddAttribute(81, "class", "ProductSelector " + selectedClass);
                                // Only child rows can be selected. The selected child supplies the
                                // ProductId, WorkpackId, used count and budget that HandleSubmit
                                // relies on.
                                builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectProduct(child)));
                                builder.OpenElement(83, "div");
                                builder.AddAttribute(84, "class", "Product row");
                                builder.AddAttribute(85, "style", "padding-left: 50px; padding-top: 15px");
                                builder.OpenElement(86, "div");
                                builder.AddAttribute(87, "class", "col-xl-5 col-12");
                                builder.OpenElement(88, "div");
                                builder.AddAttribute(89, "class", "PCode text-muted");
                                builder.AddMarkupContent(90, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tChild Product Code: ");
                                builder.AddContent(91, child.ProductCode);
                                builder.CloseElement();
                                builder.AddMarkupContent(92, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
                                builder.OpenElement(93, "div");
                                builder.AddAttribute(94, "class", "Description");
                                builder.AddMarkupContent(95, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tColour: ");
                                builder.AddContent(96, child.Color);
                                builder.AddContent(97, "; Size: ");
                                builder.AddContent(98, child.Size);
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(99, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
                                builder.OpenElement(100, "div");
                                builder.AddAttribute(101, "class", "col-xl-5 col-9");
                                builder.OpenElement(102, "div");
                                builder.AddMarkupContent(103, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tUsed ");
                                // These used and budget figures are the same two values
                                // HandleSubmit compares before asking for over-budget
                                // confirmation.
                                builder.AddContent(104, child.QtyCurrUsed);
                                builder.AddContent(105, "; Budget: ");
                                builder.AddContent(106, child.QtyTotallyAllocated);
                                builder.CloseElement();
                                builder.AddMarkupContent(107, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
                                builder.OpenElement(108, "div");
                                builder.AddMarkupContent(109, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tStock Level: ");
                                // A null stock level means the child product is not held in this
                                // storeroom.
                                builder.AddContent(110, child.StoreroomStockLevel.HasValue ? child.StoreroomStockLevel.Value.ToString() : "Prod not in Storeroom");
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(111, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
                                builder.OpenElement(112, "div");
                                builder.AddAttribute(113, "class", "col-xl-2 col-3");
                                builder.OpenElement(114, "div");
                                builder.AddAttribute(115, "class", "Selector");
                                // The mark is a fixed symbol chosen above. Wrapping it in
                                // MarkupString makes the renderer emit it as raw markup.
                                builder.AddContent(116, new MarkupString(selectorMark));
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                }

                // Quantity
                builder.OpenElement(117, "div");
                builder.AddAttribute(118, "class", "mb-3");
                builder.AddMarkupContent(119, "<label for=\"quantity\" class=\"form-label\">Quantity</label>\r\n\t\t\t\t\t\t\t");
                builder.OpenElement(120, "input");
                builder.AddAttribute(121, "type", "number");
                builder.AddAttribute(122, "class", "form-control");
                builder.AddAttribute(123, "id", "quantity");
                builder.AddAttribute(124, "min", "1");
                builder.AddAttribute(125, "required");
                // The value is formatted and parsed with the invariant culture, so the browser
                // locale does not change how the number is read. If parsing fails, the binder does
                // not call the setter and Qty keeps its previous value. Qty starts at 1 from the
                // field initializer.
                builder.AddAttribute(126, "value", BindConverter.FormatValue(issueStockInfo.Qty, CultureInfo.InvariantCulture));
                builder.AddAttribute(127, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => issueStockInfo.Qty = value, issueStockInfo.Qty, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(128, "\r\n\r\n\t\t\t\t\t\t");

                // Comment
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "mb-3");
                builder.AddMarkupContent(131, "<label for=\"comment\" class=\"form-label\">Comment (Optional)</label>\r\n\t\t\t\t\t\t\t");
                builder.OpenElement(132, "textarea");
                builder.AddAttribute(133, "class", "form-control");
                builder.AddAttribute(134, "id", "comment");
                builder.AddAttribute(135, "placeholder", "You can add a comment here.");
                builder.AddAttribute(136, "value", BindConverter.FormatValue(issueStockInfo.Comment));
                // The comment is optional and goes straight into the shared request object, where
                // it stays between submits.
                builder.AddAttribute(137, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => issueStockInfo.Comment = value, issueStockInfo.Comment));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(138, "\r\n\r\n\t\t\t\t\t\t");

                builder.OpenElement(139, "button");
                builder.AddAttribute(140, "type", "button");
                builder.AddAttribute(141, "class", "btn btn-primary");
                builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
                builder.AddContent(143, "Issue Stock");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(144, "<div class=\"alert alert-secondary\">\r\n\t\t\tNo storeroom selected\r\n\t\t</div>");
            }
            builder.CloseElement();

            // The loader is rendered outside the container, so it overlays the whole page whenever
            // a render happens while a request is in flight.
            if (doing)
            {
                builder.OpenComponent<LoaderFullscreen>(145);
                builder.AddComponentParameter(146, "Text", "Processing");
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Runs the stock status check first. It then runs the search with the current text, which
        /// is "" at start-up, so that call only clears the suggestion list and re-renders.
        /// </summary>
        protected override async Task OnInitializedAsync() {
            await CheckStockStatus();
            await TeamMemberSearchInput(new ChangeEventArgs { Value = teamMemberSearchString });
        }

        /// <summary>
        /// Re-renders so that a changed storeroom or manager in the session is reflected in the
        /// form and the manager check.
        /// </summary>
        protected override void OnSessionChanged()
        {
            StateHasChanged();
        }

        /// <summary>
        /// Re-checks stock for the new storeroom and reloads products. The selected member is kept,
        /// so the same workpack user id is queried against the new storeroom id.
        /// </summary>
        protected override async void OnSessionChangedAsync()
        {
            await CheckStockStatus();
            await RefreshTable();
        }

        /// <summary>
        /// This only gates the one-time manager alert. It is not Blazor's own first-render flag.
        /// </summary>
        private bool firstRender  = true;
        private string teamMemberSearchString = "";
        private List<WpUserWithIssueStatus> teamMemberSearchResults = [];
        private List<CandidateProductToBeIssued> productSearchResults = [];
        /// <summary>
        /// One instance is reused for every submit. HandleSubmit overwrites the ids and the date
        /// each time, while Qty and Comment keep whatever the user last entered.
        /// </summary>
        private IssueStockInfo issueStockInfo = new IssueStockInfo { Qty = 1 };
        /// <summary>
        /// Set just before and cleared just after each HTTP call. The loader is visible only if a
        /// render happens in between, such as the automatic render at an event handler's first
        /// await.
        /// </summary>
        private bool doing = false;
        private int? storeroomManagerId => Session.StoreroomManagerId;
        private WpUserWithIssueStatus? selectedTeamMember;
        private CandidateProductToBeIssued? selectedProduct;
        /// <summary>
        /// A copy of the chosen member's LWpUserId, used both in the candidate-product URL and in
        /// the issue request.
        /// </summary>
        private int selectedWpUserId ;

        /// <summary>
        /// Fetches a plain status string and compares it against two exact literals, each of which
        /// raises its own alert. Any other string leads to no action. Request failures are only
        /// written to the error console.
        /// </summary>
        private async Task CheckStockStatus() {
            if (!storeroomId.HasValue) {return;}
            // Every endpoint URL on this page is built by appending a path to this configured host
            // prefix.
            string apiHost = Configuration[urlPrefixConfigKey];
            string url = $"{apiHost}/StoreroomStock/GetStockStatus?srId={storeroomId}";
            try
            {
                doing = true;
                string originalStatus = await Http.GetStringAsync(url);
                doing = false;
                if (originalStatus == "Product Emtpy") {
                    await JSRuntime.InvokeVoidAsync("alert", "This storeroom has no product allocated, please go to Settings - Assign Products to add product first!");
                    return;
                }
                if  (originalStatus == "Product Ready Qty 0") {
                    await JSRuntime.InvokeVoidAsync("alert", "This storeroom has product in stock but all Qty is 0! Please add Stock Level and then come back here to Issue Stock!");
                    return;
                }
            }
            catch (Exception ex)
            {
                doing = false;
                Console.Error.WriteLine($"Error fetching stock status: {ex.Message}");
            }
        }

        private Timer _debounceTimer;
        /// <summary>
        /// Disposing the previous timer stops a search that has not fired yet, and the new timer
        /// fires once after 400 ms because its period is infinite. For example, typing "J" then "o"
        /// within 400 ms searches only "Jo". The callback runs on a timer thread, so InvokeAsync
        /// moves the work back onto the component's dispatcher before any state is touched.
        /// </summary>
        private void DebouncedTeamMemberSearchInput(ChangeEventArgs e)
        {
            _debounceTimer?.Dispose();
            _debounceTimer = new Timer(async _ => await InvokeAsync(async () => 
            {
                await TeamMemberSearchInput(e);
            }), null, 400, Timeout.Infinite); // 400ms delay
        }
        /// <summary>
        /// Empty text clears the suggestions without a request. A null result or an exception also
        /// clears them. The explicit StateHasChanged is needed because on the timer path this is
        /// not an event callback, so Blazor does not re-render on its own.
        /// </summary>
        private async Task TeamMemberSearchInput(ChangeEventArgs e)
        {
            if (!storeroomId.HasValue) {return;}
            var workpackUserSearchString = e.Value?.ToString() ?? string.Empty;

            if (workpackUserSearchString.Length < 1)
            {
                teamMemberSearchResults.Clear();
                StateHasChanged();
                return;
            }

            // Fetch team member suggestions from API
            string apiHost = Configuration[urlPrefixConfigKey];
            // The partial name is escaped for the query string. For example, "Jo Sm" is sent as
            // "Jo%20Sm".
            var wpUserSearchUrl = $"{apiHost}/StoreroomWorkpack/WpUserSearchByName?srId={storeroomId}&beginPartial={Uri.EscapeDataString(workpackUserSearchString)}";
            try
            {
                doing = true;
                var results = await Http.GetFromJsonAsync<List<WpUserWithIssueStatus>>(wpUserSearchUrl);
                doing = false;
                if (results != null)
                    teamMemberSearchResults = results;
                else
                    teamMemberSearchResults.Clear();
            }
            catch (Exception ex)
            {
                doing = false;
                Console.Error.WriteLine($"Error fetching team members: {ex.Message}");
                teamMemberSearchResults.Clear();
            }

            StateHasChanged();
        }

        /// <summary>
        /// The selected member must be stored before ProductSearchInput runs, because that method
        /// does nothing while selectedTeamMember is null.
        /// </summary>
        private async Task SelectTeamMember(WpUserWithIssueStatus teamMember)
        {
            teamMemberSearchString = $"{teamMember.SFirstName} {teamMember.SLastName}";
            selectedTeamMember = teamMember;
            teamMemberSearchResults.Clear();
            selectedWpUserId = teamMember.LWpUserId;
            
            // when a team member is selected, go get their products to get issued!
            await ProductSearchInput();
        }

        /// <summary>
        /// selectedProduct is cleared first, so a child from the previous list can never be
        /// submitted. With no storeroom or no member selected, the method returns and leaves the
        /// current list unchanged. A null response or an error empties the list.
        /// </summary>
        private async Task ProductSearchInput()
        {
            selectedProduct = null;
            if (!storeroomId.HasValue) {return;}
            if (selectedTeamMember is not null) {
                string apiHost = Configuration[urlPrefixConfigKey];
                var candPdtSrchUrl = $"{apiHost}/StoreroomWorkpack/CandidateProdSearch?srId={storeroomId}&wpUserId={selectedWpUserId}";
                try
                {
                    doing = true;
                    var candPdtSrchRslts = await Http.GetFromJsonAsync<List<CandidateProductToBeIssued>>(candPdtSrchUrl);
                    doing = false;
                    if (candPdtSrchRslts != null)
                        productSearchResults = candPdtSrchRslts;
                    else
                        productSearchResults.Clear();
                }
                catch (Exception ex)
                {
                    doing = false;
                    Console.Error.WriteLine($"Error fetching products: {ex.Message}");
                    productSearchResults.Clear();
                }

                StateHasChanged();
            }
        }

        /// <summary>
        /// Every child under every parent is compared with the clicked one, and only the match gets
        /// Selected set to true. The highlight therefore follows the last click, even across
        /// different parents.
        /// </summary>
        private void SelectProduct(CandidateProductToBeIssued product)
        {
            selectedProduct = product;
            
            // Update selection status for all children
            foreach (var parent in productSearchResults)
            {
                foreach (var child in parent.ChildProducts)
                {
                    child.Selected = (child == product);
                }
            }
        }

        private void ToggleChildProducts(CandidateProductToBeIssued product)
        {
            product.ShowChildProducts = !product.ShowChildProducts;
        }

        /// <summary>
        /// The checks run in order. A missing storeroom throws, a missing child selection only logs
        /// and returns, and a used-up budget asks for confirmation. The budget test compares only
        /// the used count with the budget: Used 5 and Budget 5 prompts, Used 4 and Budget 5 does
        /// not. Qty is not part of the test.
        /// </summary>
        private async Task HandleSubmit()
        {
            if (!storeroomId.HasValue)
            {
                throw new Exception("Unable to issue stock: No storeroom selected");
            }

            if (selectedProduct == null)
            {
                Console.Error.WriteLine("No product selected.");
                return;
            }

            if  (selectedProduct.QtyCurrUsed >= selectedProduct.QtyTotallyAllocated)
            {
                if (!await JSRuntime.InvokeAsync<bool>("confirm", "The budget is used up. Do you really want to issue the stock over budget?")) 
                {
                    return;
                }
            }

            // The request takes its ids from the session and the selected child. The manager id
            // may be null, and the date is the client's local time.
            issueStockInfo.StoreroomId = storeroomId.Value;
            issueStockInfo.StoreroomManagerId = storeroomManagerId;
            issueStockInfo.ProductId = selectedProduct.ProductId;
            issueStockInfo.WorkpackId = selectedProduct.WorkpackId;
            issueStockInfo.WorkpackUserId = selectedWpUserId;
            issueStockInfo.Date = DateTime.Now;


            string apiHost = Configuration[urlPrefixConfigKey];
            doing = true;
            HttpResponseMessage httpResponse;
            // Only transport failures reach the catch block. They alert the exception message and
            // stop without refreshing. Non-success status codes are handled below.
            try
            {
                httpResponse = await Http.PostAsJsonAsync($"{apiHost}/StoreroomWorkpack/IssueProductsToTeamMember", issueStockInfo);
            }
            catch (Exception ex)
            {
                doing = false;
                await JSRuntime.InvokeVoidAsync("alert", ex.Message);
                return;
            }
            doing = false;

            // Both outcomes show the server's response text in an alert and reload the candidates,
            // so the used and stock figures reflect the attempt. Qty and Comment stay filled in.
            if (httpResponse.IsSuccessStatusCode){
                var issueStockResult = await httpResponse.Content.ReadAsStringAsync();
                await JSRuntime.InvokeVoidAsync("alert", issueStockResult);
                Console.WriteLine("Stock issued successfully.");
                await RefreshTable();
            }
            else {
                var issueStockResult = await httpResponse.Content.ReadAsStringAsync();
                await JSRuntime.InvokeVoidAsync("alert", issueStockResult);
                Console.Error.WriteLine($"Failed to issue stock. Status code: {httpResponse.StatusCode}");
                await RefreshTable();
            }
        }

        /// <summary>
        /// Reloads the candidates only when a member is selected. Because the reload clears
        /// selectedProduct, a child must be picked again before the next submit.
        /// </summary>
        private async Task RefreshTable()
        {
            // Refresh the product table based on the selected team member
            if (selectedTeamMember is not null)
            {
                await ProductSearchInput(); // Refresh the product table
            }

        }

        /// <summary>
        /// Returns the search, selection and request fields to their start values, with Qty back at
        /// 1. It does not re-render by itself.
        /// </summary>
        private void ResetForm()
        {
            teamMemberSearchString = "";
            teamMemberSearchResults.Clear();
            selectedTeamMember = null;
            productSearchResults.Clear();
            selectedProduct = null;
            issueStockInfo = new IssueStockInfo { Qty = 1 };
        }
        /// <summary>
        /// Gives the same "selected" CSS class the child rows use, based on the product's Selected
        /// flag, or an empty string when it is false.
        /// </summary>
        private string GetRowClass(CandidateProductToBeIssued product)
        {
            return product.Selected ? "selected" : string.Empty;
        }

    }
}
