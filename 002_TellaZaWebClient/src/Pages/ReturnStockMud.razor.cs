/*
 * Shows the current storeroom's issue transactions, filtered by recipient as the user types, and
 * collects per-transaction return quantities through ProdReturn child components into one
 * dictionary keyed by transaction id. LoadIssueHistory fetches the history at initialisation and
 * again after each confirmation dialog. BuildRenderTree filters and sorts it in memory on every
 * render, and shows a Return Stock button while any quantity is pending. OpenConfirmationDialog
 * resolves the pending ids to their transactions, shows ReturnStockConfirmDialog, drops the ids
 * the dialog returns, then reloads.
 */
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TellaZa.Common.Bto;
using TellaZa.Common.Bto.IssueStockReturnStock;
using TellaZa.Common.Dto;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Pages;

[Route("/returnstockmud")]
public class ReturnStockMud : BaseComponent
{
    private const string FilterIcon = Icons.Material.Filled.PersonSearch;

    [Inject] private IDialogService DialogService { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }

    private string issueToFilter { get; set; } = "";
    /// <summary>
    /// An IQueryable over an in-memory list, so Count and First run against that list. It starts
    /// empty until LoadIssueHistory replaces it.
    /// </summary>
    private IQueryable<Transaction> issueHistory = Enumerable.Empty<Transaction>().AsQueryable();
    /// <summary>
    /// Maps transaction id to the quantity to return. The same instance is handed to every
    /// ProdReturn; this page only reads it and removes entries. Entries survive reloads and
    /// filtering until the dialog returns their ids.
    /// </summary>
    private Dictionary<int, int> returnQtys = new Dictionary<int, int>();
    private bool loadingIssueHistory;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container");
        builder.AddMarkupContent(2, "<div class=\"Title\"><h1>Return Stock</h1></div>");

        if (Session.CurrentStoreroomId.HasValue)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "Flex mb-4 border border-primary");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "text-bg-primary p-3");
            builder.OpenComponent<MudIcon>(7);
            builder.AddAttribute(8, "Icon", FilterIcon);
            builder.CloseComponent();
            builder.AddMarkupContent(10, "<span>Filter Stock Issues</span>");
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "InputWrapper");
            builder.AddAttribute(14, "style", "flex-grow:1;");
            builder.OpenComponent<MudTextField<string>>(15);
            // Immediate makes the field report each keystroke, so the list re-filters while the
            // user types.
            builder.AddAttribute(16, "Immediate", true);
            builder.AddAttribute(17, "Label", "");
            builder.AddAttribute(18, "Placeholder", "Start typing to filter results...");
            builder.AddAttribute(19, "Underline", false);
            builder.AddAttribute(20, "Value", issueToFilter);
            builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => issueToFilter = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            if (loadingIssueHistory)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "d-flex justify-content-center align-items-center");
                builder.OpenComponent<Loader>(24);
                builder.AddAttribute(25, "Text", "Loading Issue History...");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (issueHistory.Count() == 0)
            {
                builder.OpenComponent<MudAlert>(26);
                builder.AddAttribute(27, "Severity", Severity.Normal);
                builder.AddAttribute(28, "ChildContent", (RenderFragment)(content => content.AddContent(29, "No issue history found for the past month")));
                builder.CloseComponent();
            }
            else
            {
                // Filtered with MatchesFilter and ordered newest first, recomputed on every
                // render.
                List<Transaction> filteredIssues = issueHistory
                    .AsEnumerable()
                    .Where(MatchesFilter)
                    .OrderByDescending(t => t.Date)
                    .ToList();

                builder.OpenElement(30, "section");
                builder.AddMarkupContent(31, "<div class=\"Header\"><h3>Issue History</h3></div>");
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "Body");
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "Transactions");

                if (filteredIssues.Count == 0)
                {
                    builder.OpenComponent<MudAlert>(36);
                    builder.AddAttribute(37, "Severity", Severity.Normal);
                    builder.AddAttribute(38, "ChildContent", (RenderFragment)(content => content.AddContent(39, "No matching stock issues found")));
                    builder.CloseComponent();
                }
                else
                {
                    foreach (var transaction in filteredIssues)
                    {
                        builder.OpenComponent<ProdReturn>(40);
                        builder.AddAttribute(41, "Transaction", transaction);
                        builder.AddAttribute(42, "ReturnQtys", returnQtys);
                        // The child calls back after a quantity change so this page re-renders and
                        // the button below can appear or disappear.
                        builder.AddAttribute(43, "OnQtyChange", EventCallback.Factory.Create(this, StateHasChanged));
                        builder.CloseComponent();
                    }
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenComponent<MudAlert>(44);
            builder.AddAttribute(45, "Severity", Severity.Normal);
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, "No storeroom selected")));
            builder.CloseComponent();
        }

        builder.CloseElement();

        // Sits outside the storeroom check, so pending quantities keep the button visible even
        // when no storeroom is selected.
        if (returnQtys.Count > 0)
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "ActionBar");
            builder.OpenComponent<MudButton>(50);
            builder.AddAttribute(51, "Variant", Variant.Filled);
            builder.AddAttribute(52, "Color", Color.Primary);
            builder.AddAttribute(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenConfirmationDialog));
            builder.AddAttribute(54, "ChildContent", (RenderFragment)(content => content.AddContent(55, "Return Stock")));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        await LoadIssueHistory();
    }

    private async Task LoadIssueHistory()
    {
        loadingIssueHistory = true;
        // A null response is treated as an empty history.
        issueHistory = ((await GetFromServer<List<Transaction>>($"/Transaction/GetIssueHistory")) ?? new List<Transaction>()).AsQueryable();
        loadingIssueHistory = false;
        StateHasChanged();
    }

    private async Task OpenConfirmationDialog()
    {
        DialogOptions options = new()
        {
            CloseOnEscapeKey = true
        };

        var dialogParameters = new DialogParameters
        {
            {
                "ReturnQtys",
                returnQtys.ToDictionary(
                    q => issueHistory.First(p => p.Id == q.Key),
                    q => q.Value
                )
            }
        };

        IDialogReference dialog = await DialogService.ShowAsync<ReturnStockConfirmDialog>("Return Stock Confirmation", dialogParameters, options);

        // Ids the dialog reports are removed from the pending quantities; a null result removes
        // nothing.
        var idsToRemove = await dialog.GetReturnValueAsync<List<int>>() ?? new List<int>();
        foreach (var id in idsToRemove)
        {
            returnQtys.Remove(id);
        }
        StateHasChanged();

        // Reloads afterwards so the list reflects any returns the dialog made.
        await LoadIssueHistory();
    }

    /// <summary>
    /// A blank filter matches everything. Otherwise it does a case-insensitive substring test on
    /// IssueTo, so "ann" matches "Joanne", and a null IssueTo never matches.
    /// </summary>
    private bool MatchesFilter(Transaction transaction)
    {
        if (string.IsNullOrWhiteSpace(issueToFilter))
        {
            return true;
        }

        return transaction.IssueTo?.Contains(issueToFilter, StringComparison.OrdinalIgnoreCase) ?? false;
    }
}
