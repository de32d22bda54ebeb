/*
 * Renders the issue history for stock given to anonymous users in the session's current storeroom,
 * and lets a storeroom manager return stock against one of those issues. On initialisation,
 * ProductSearchInput fetches that history from the server into productSearchResults, and
 * BuildRenderTree draws each entry as a clickable card above quantity and comment inputs bound to
 * returnStockInfo. Clicking a card runs SelectProduct, which marks that entry as the only selected
 * one and copies its quantity into the form. HandleSubmit fills the remaining return fields from
 * the session and the selected entry, posts them, alerts the server's reply text and reloads the
 * list. The doing flag shows a fullscreen loader while a request is outstanding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TellaZa.Common.Bto.IssueStockReturnStock;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Pages;

/// <summary>
/// Session, Configuration, Http and urlPrefixConfigKey are not declared in this class, so they come
/// from BaseComponent.
/// </summary>
[Route("/returnstock")]
public class ReturnStock : BaseComponent
{
    /// <summary>
    /// Inserted verbatim at the top of the render tree. BuildRenderTree applies the selected and
    /// disabled classes styled here to each result card, and disabled also turns off pointer events
    /// on that card.
    /// </summary>
    private const string PageHead = """
        <style>
            .ProductSelectorWrapper {
                --box-size: 80px;
                padding: 0.5rem;
                width: 100%;
            }

            .ProductSelector {
                display: flex;
                align-items: center;
                justify-content: space-between;
                border-radius: 1rem;
                border: 1px solid #eee;
                cursor: pointer;
                width: 100%;
            }

                .ProductSelector.selected {
                    background-color: var(--bs-success-bg-subtle);
                }

                .ProductSelector .Selector {
                    width: var(--box-size);
                    height: var(--box-size);
                    display: flex;
                    justify-content: center;
                    align-items: center;
                    font-size: 3rem;
                }

                .ProductSelector.selected .Selector {
                    color: var(--bs-success);
                }

                .ProductSelector.disabled {
                    background-color: lightgray;
                    pointer-events: none;
                }

            .Results {
                max-height: 50vh;
                overflow-y: auto;
            }

            .Product {
                display: flex;
                align-items: center;
                width: 100%;
            }

            .Details {
                margin: 1rem;
                flex-grow: 1;
            }

                .Details .PCode {
                    font-size: 0.8rem;
                }

                .Details .Description {
                    font-size: 1.0rem;
                }

                .Details .Variants {
                    font-size: 0.9rem;
                }

            .Row {
                display: flex;
                flex-wrap: wrap;
                padding: 15px;
            }

            .Col {
                padding: 0.5rem;
            }

            .Col-2 {
                flex: 0 0 16.66667%;
                max-width: 16.66667%;
            }

            .Col-3 {
                flex: 0 0 25%;
                max-width: 25%;
            }

            .Col-1 {
                flex: 0 0 8.33333%;
                max-width: 8.33333%;
            }
        </style>

        <link rel="stylesheet" href="https://cdnjs.cloudflare.com/ajax/libs/font-awesome/6.0.0-beta3/css/all.min.css">

        """;

    [Inject] private IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Makes the missing-manager alert in BuildRenderTree fire once per component instance rather
    /// than on every re-render.
    /// </summary>
    private bool firstRender = true;
    /// <summary>
    /// Cards shown on the page. A non-empty fetch replaces the whole list; a null response or an
    /// error clears it; an empty server list leaves the previous contents untouched.
    /// </summary>
    private List<IssueHistoryResult> productSearchResults = new();
    /// <summary>
    /// The entry the next submit returns against. It is null until a card is clicked, and only a
    /// successful submit resets it.
    /// </summary>
    private IssueHistoryResult selectedProduct = null;
    /// <summary>
    /// Model shared by the quantity and comment bindings and by HandleSubmit, which sets the
    /// remaining fields just before posting. The same instance is reused across submissions, so the
    /// last comment stays in the form.
    /// </summary>
    private ReturnStockInfo returnStockInfo = new();

    /// <summary>
    /// True while an HTTP request is outstanding; BuildRenderTree renders LoaderFullscreen while it
    /// is set.
    /// </summary>
    private bool doing = false;

    /// <summary>
    /// Both properties read through to the session on every access, so a changed storeroom or
    /// manager is seen on the next render or request.
    /// </summary>
    private int? storeroomId
    {
        get { return Session.CurrentStoreroomId; }
    }

    private int? storeroomManagerId
    {
        get { return Session.StoreroomManagerId; }
    }

    /// <summary>
    /// The numeric arguments are render-tree sequence numbers that Blazor uses to diff one render
    /// against the next. Each must stay tied to its call site. Reusing the same numbers inside the
    /// foreach is expected, because each pass of the loop emits the same structure.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, PageHead);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "container");
        builder.AddMarkupContent(3, "<div class=\"Title\"><h1>Return Stock - Anonymous User</h1></div>");

        // Warns once, through a browser alert that is not awaited, when the session has no manager
        // id. Rendering continues so the list is still visible; HandleSubmit blocks the actual
        // return.
        if (!Session.StoreroomManagerId.HasValue && firstRender)
        {
            string message = "You must be assigned as a Storeroom Manager for this storeroom to perform this.";
            _ = JSRuntime.InvokeVoidAsync("alert", message);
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

            if (productSearchResults.Count > 0)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "table-responsive");

                foreach (var item in productSearchResults)
                {
                    // IssuedThenReturned and Returned entries get the disabled class.
                    // SelectProduct repeats this status check, so those entries cannot become the
                    // submit target even if a click reaches them.
                    string selectedClass = item.Selected ? "selected" : "";
                    string selectorMark = item.Selected ? "✓" : "○";
                    string disabledClass = (item.TransactionStatus == "IssuedThenReturned") || (item.TransactionStatus == "Returned") ? "disabled" : "";

                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "ProductSelectorWrapper col-12");
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", $"ProductSelector {selectedClass} {disabledClass}");
                    // The lambda captures this iteration's item, so each card selects its own
                    // entry.
                    builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectProduct(item)));
                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "Product row");

                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "Details col-xl-2 col-5");
                    builder.AddMarkupContent(23, "Approved Manager: ");
                    builder.AddContent(24, item.ApprovedManager);
                    builder.CloseElement();

                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "Details col-xl-2 col-5");
                    builder.AddContent(28, item.DateInfo);
                    builder.CloseElement();

                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "Details col-xl-2 col-5");
                    builder.AddMarkupContent(32, "Product Code: ");
                    builder.AddContent(33, item.ProductCode);
                    builder.CloseElement();

                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "Details col-xl-2 col-5");
                    builder.AddMarkupContent(37, "Status: ");
                    builder.AddContent(38, item.TransactionStatus);
                    builder.CloseElement();

                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "Details col-xl-1 col-5");
                    builder.AddMarkupContent(42, "Qty: ");
                    builder.AddContent(43, item.Qty);
                    builder.CloseElement();

                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "Selector col-xl-1 col-5");
                    // The tick or circle is passed as MarkupString, so it is inserted as raw
                    // markup rather than encoded text.
                    builder.AddContent(47, (MarkupString)selectorMark);
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "mb-3");
            builder.AddMarkupContent(50, "<label for=\"quantity\" class=\"form-label\">Quantity</label>");
            builder.OpenElement(51, "input");
            builder.AddAttribute(52, "type", "number");
            builder.AddAttribute(53, "class", "form-control");
            builder.AddAttribute(54, "id", "quantity");
            // min and required are checked only by the browser. The value posted is whatever the
            // binder last stored in returnStockInfo.Qty.
            builder.AddAttribute(55, "min", "1");
            builder.AddAttribute(56, "required");
            builder.AddAttribute(57, "value", BindConverter.FormatValue(returnStockInfo.Qty, CultureInfo.InvariantCulture));
            // Parses with the invariant culture, so the number is read the same way under any
            // locale. SelectProduct overwrites this value whenever a card is chosen.
            builder.AddAttribute(58, "onchange", EventCallback.Factory.CreateBinder(this, value => returnStockInfo.Qty = value, returnStockInfo.Qty, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "mb-3");
            builder.AddMarkupContent(62, "<label for=\"comment\" class=\"form-label\">Comment (Optional)</label>");
            builder.OpenElement(63, "textarea");
            builder.AddAttribute(64, "class", "form-control");
            builder.AddAttribute(65, "id", "comment");
            builder.AddAttribute(66, "placeholder", "You can add a comment here.");
            builder.AddAttribute(67, "value", BindConverter.FormatValue(returnStockInfo.Comment));
            builder.AddAttribute(68, "onchange", EventCallback.Factory.CreateBinder(this, value => returnStockInfo.Comment = value, returnStockInfo.Comment));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "type", "button");
            builder.AddAttribute(72, "class", "btn btn-primary");
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
            builder.AddContent(74, "Return Stock");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Replaces both the list and the form when the session has no current storeroom.
            builder.AddMarkupContent(75, "<div class=\"alert alert-secondary\">\r\n            No storeroom selected\r\n        </div>");
        }

        builder.CloseElement();

        // The loader is emitted after the closed container, so it sits on top of the page while
        // doing is true.
        if (doing)
        {
            builder.OpenComponent<LoaderFullscreen>(76);
            builder.AddAttribute(77, "Text", "Processing");
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Loads the history once. OnSessionChanged below only re-renders, so choosing a storeroom
    /// later does not by itself fetch results.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await ProductSearchInput();
    }

    protected override void OnSessionChanged()
    {
        StateHasChanged();
    }

    private async Task HandleStoreroomIdSelected(int selectedStoreroomId)
    {
        await ProductSearchInput();
    }

    /// <summary>
    /// Returns without any change when no storeroom is set. Otherwise it builds the URL from the
    /// configured server prefix plus the query path, with srId set to the storeroom; for storeroom
    /// 7 the query ends in srId=7.
    /// </summary>
    private async Task ProductSearchInput()
    {
        if (!storeroomId.HasValue)
        {
            return;
        }
        String serverUrl = Configuration[urlPrefixConfigKey];

        // Request to the anonymous user transaction URL
        String searchUrl = $"{serverUrl}/StoreroomWorkpack/IssueHistoryQuery_AnonymousUser?srId={storeroomId}";

        try
        {
            // doing is set before the await so the loader can show if a render happens while the
            // request is pending.
            doing = true;
            List<IssueHistoryResult> issueHistoryResults = await Http.GetFromJsonAsync<List<IssueHistoryResult>>(searchUrl);
            doing = false;

            if (issueHistoryResults != null)
            {
                // An empty list keeps whatever was shown before and only alerts that there is
                // nothing to return against.
                if (issueHistoryResults.Count == 0)
                {
                    await JSRuntime.InvokeVoidAsync("alert", "In this Storeroom, no previous Issue Stock to Anonymous User Transaction Happened before, so can not Return Stock! You need to first Issue Stock to Anonymous User first and then come back here to Return Stock!");
                }
                else
                {
                    productSearchResults = issueHistoryResults;
                }
            }
            else
            {
                productSearchResults.Clear();
            }
        }
        catch (Exception ex)
        {
            doing = false;
            Console.Error.WriteLine($"Error fetching products: {ex.Message}");
            productSearchResults.Clear();
        }

        // Re-renders so the loader disappears and the new list appears.
        StateHasChanged();
    }

    /// <summary>
    /// Does nothing for entries that are already returned. Otherwise it marks product as the only
    /// Selected entry, comparing by reference, and prefills the quantity with the issued amount; an
    /// issue of 5 sets Qty to 5, which the user can then edit.
    /// </summary>
    private void SelectProduct(IssueHistoryResult product)
    {
        if((product.TransactionStatus == "IssuedThenReturned") || ( product.TransactionStatus == "Returned" ))
        {
            return;
        }
        selectedProduct = product;
        foreach (var item in productSearchResults)
        {
            item.Selected = item == product;
        }
        returnStockInfo.Qty = product.Qty;
    }

    private async Task HandleSubmit()
    {
        // A missing selection is only logged to the console, and no message is shown to the user.
        if (selectedProduct == null)
        {
            Console.Error.WriteLine("No product selected.");
            return;
        }

        if (!storeroomManagerId.HasValue)
        {
            await JSRuntime.InvokeVoidAsync("alert", "You must be assigned as a Storeroom Manager for this storeroom to perform this.");
            return;
        }

        // Throws if the session has no storeroom at submit time. RelatedTransactionId links this
        // return to the chosen issue transaction.
        returnStockInfo.StoreroomId = storeroomId ?? throw new Exception("No storeroomId in Session");
        returnStockInfo.StoreroomManagerId = storeroomManagerId ?? throw new Exception("No storeroomManagerId in Session");
        returnStockInfo.ProductId = selectedProduct.ProductId;
        // The date comes from the client's local clock.
        returnStockInfo.Date = DateTime.Now;
        returnStockInfo.RelatedTransactionId = selectedProduct.TransactionId;

        String serverUrl = Configuration[urlPrefixConfigKey];

        // Only the post itself is guarded. doing is cleared on both paths before any alert, so the
        // loader is not left on the screen behind the dialog.
        doing = true;
        HttpResponseMessage httpResponse;
        try
        {
            httpResponse = await Http.PostAsJsonAsync($"{serverUrl}/StoreroomWorkpack/ReturnProductFromAnonymousUser", returnStockInfo);
        }
        catch (Exception ex)
        {
            doing = false;
            await JSRuntime.InvokeVoidAsync("alert", ex.Message);
            return;
        }
        doing = false;

        // Both outcomes alert the server's response body as-is and reload the list. Only success
        // clears selectedProduct, so after a failure the same entry stays the submit target even
        // though the reloaded cards show no selection.
        if (httpResponse.IsSuccessStatusCode)
        {
            selectedProduct = null;
            var responseText = await httpResponse.Content.ReadAsStringAsync();
            await JSRuntime.InvokeVoidAsync("alert", responseText);
            Console.WriteLine("Stock returned successfully.");
            await RefreshTable();
        }
        else
        {
            var responseText = await httpResponse.Content.ReadAsStringAsync();
            await JSRuntime.InvokeVoidAsync("alert", responseText);
            Console.Error.WriteLine($"Failed to return stock. Status code: {httpResponse.StatusCode}");
            await RefreshTable();
        }
    }

    /// <summary>
    /// Re-runs the storeroom query after a submit.
    /// </summary>
    private async Task RefreshTable()
    {
        await ProductSearchInput();
    }
}
