/*
 * Runs a page where a storeroom manager returns stock that was issued to a team member. A
 * debounced name search lists workpack users for the current storeroom. Choosing one loads that
 * user's issue history, and choosing an eligible row copies its quantity into the return form.
 * Submitting posts the form, built from session ids and the chosen row, shows the server's reply
 * text in a browser alert, and then reloads the history. The `doing` flag is set while the search,
 * history and submit requests are in flight.
 */
using TellaZa.Common.Bto.IssueStockReturnStock;
using TellaZa.Common.Dto;
using TellaZa.Web.Client.Components;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace TellaZa.Web.Client.Pages
{
    public partial class ReturnStockWorkpack
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        
        private bool firstRender = true;
        private string teamMemberSearchString = "";
        /// <summary>
        /// The response replaces these lists outright; an error or a null response clears them
        /// instead.
        /// </summary>
        private List<IsWpUser> teamMemberSearchResults = new List<IsWpUser>();
        private List<IssueHistoryResult> productSearchResults = new List<IssueHistoryResult>();

        private bool doing = false;
        private IsWpUser selectedTeamMember;
        private IssueHistoryResult selectedProduct;

        /// <summary>
        /// Copied from the chosen user's LWpUserId and reused by both issue-history queries and the
        /// submit body.
        /// </summary>
        private int selectedWpUserId;

        /// <summary>
        /// Form model: SelectProduct sets Qty, HandleSubmit fills every other field, and ResetForm
        /// swaps in a fresh instance.
        /// </summary>
        private ReturnStockInfo returnStockInfo = new ReturnStockInfo();

        /// <summary>
        /// Read from Session on every access, so it can be null; a null id interpolates as an empty
        /// srId value in the query strings.
        /// </summary>
        private int? storeroomId
        {
            get { return Session.CurrentStoreroomId; }
        }
        
        private int? storeroomManagerId
        {
            get { return Session.StoreroomManagerId; }
        }
        
        protected override async Task OnInitializedAsync()
        {
            // The search string starts empty, so this only clears the results and sends no
            // request.
            await TeamMemberSearchInput(new ChangeEventArgs { Value = teamMemberSearchString });
        }

        private System.Threading.Timer _debounceTimer;
        /// <summary>
        /// Each call disposes the pending timer, so only the last input within 400 ms triggers a
        /// search. The timer fires once because its period is Infinite. InvokeAsync moves the
        /// thread-pool callback back onto the component's dispatcher before state is touched.
        /// </summary>
        private void DebouncedTeamMemberSearchInput(ChangeEventArgs e)
        {
            _debounceTimer?.Dispose();
            _debounceTimer = new System.Threading.Timer(async _ =>
            {
                await InvokeAsync(() => TeamMemberSearchInput(e));
            }, null, 400, System.Threading.Timeout.Infinite);
        }
        
        
        private async Task TeamMemberSearchInput(ChangeEventArgs e)
        {
            // A null input value is treated as an empty search, which clears the list.
            string searchString = e.Value?.ToString() ?? string.Empty;
            if (searchString.Length == 0)
            {
                teamMemberSearchResults.Clear();
                StateHasChanged();
                return;
            }

            string url = Configuration[urlPrefixConfigKey];
            // The text is URL-escaped, so "Ann Lee" is sent as beginPartial=Ann%20Lee.
            string searchUrl = $"{url}/StoreroomWorkpack/WpUserSearchByName?srId={storeroomId}&beginPartial={Uri.EscapeDataString(searchString)}";
            try
            {
                doing = true;
                var httpResponse = await Http.GetFromJsonAsync<List<IsWpUser>>(searchUrl);
                doing = false;

                if (httpResponse != null)
                {
                    teamMemberSearchResults = httpResponse;
                }
                else
                {
                    teamMemberSearchResults.Clear();
                }
            }
            catch (Exception ex)
            {
                // Resets the flag here too, so a failed request does not leave it set.
                doing = false;
                Console.Error.WriteLine($"Error fetching team members: {ex.Message}");
                teamMemberSearchResults.Clear();
            }

            StateHasChanged();
        }

        private async Task SelectTeamMember(IsWpUser teamMember)
        {
            // Puts the full name in the search box and hides the suggestions, then loads that
            // member's issue history.
            teamMemberSearchString = teamMember.SFirstName + " " + teamMember.SLastName;
            selectedTeamMember = teamMember;
            teamMemberSearchResults.Clear();
            
            selectedWpUserId = teamMember.LWpUserId;
            await ProductSearchInput();
        }

        private async Task ProductSearchInput()
        {
            if (selectedTeamMember == null)
            {
                return;
            }

            string url = Configuration[urlPrefixConfigKey];
            string searchUrl = $"{url}/StoreroomWorkpack/IssueHistoryQuery?srId={storeroomId}&wpUserId={selectedWpUserId}";

            try
            {
                doing = true;
                var httpResponse = await Http.GetFromJsonAsync<List<IssueHistoryResult>>(searchUrl);
                doing = false;

                if (httpResponse != null)
                {
                    // The alert is only a notice; the empty list is still assigned, so the table
                    // ends up empty.
                    if (httpResponse.Count == 0)
                    {
                        await JSRuntime.InvokeVoidAsync("alert", "In this Storeroom, no previous Issue Stock to Team Member Transaction Happened before, so can not Return Stock! You need to first Issue Stock to Team Member first and then come back here to Return Stock!");
                    }
                    productSearchResults = httpResponse;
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

            StateHasChanged();
        }

        private void SelectProduct(IssueHistoryResult product)
        {
            // Rows that are already returned cannot be picked; the click is ignored and any
            // earlier selection stays.
            if (product.TransactionStatus == "IssuedThenReturned" || product.TransactionStatus == "Returned")
                return;

            selectedProduct = product;

            foreach (var item in productSearchResults)
            {
                // Compares by reference, so exactly the clicked row is marked Selected and every
                // other row is unmarked.
                item.Selected = item == product;
            }

            // The quantity defaults to the quantity recorded on the selected history row.
            returnStockInfo.Qty = product.Qty;
        }

        private async Task HandleSubmit()
        {
            if (selectedProduct == null)
            {
                Console.Error.WriteLine("No product selected.");
                return;
            }

            // Shows an alert and stops when no manager id is in the session, so the throw for a
            // missing manager id below is not reached through this path. A missing storeroom id
            // still throws.
            if (!storeroomManagerId.HasValue)
            {
                await JSRuntime.InvokeVoidAsync("alert", "You must be assigned as a Storeroom Manager for this storeroom to perform this.");
                return;
            }

            returnStockInfo.StoreroomId = storeroomId ?? throw new Exception("No storeroomId in Session");
            returnStockInfo.StoreroomManagerId = storeroomManagerId ?? throw new Exception("No storeroomManagerId in Session");
            returnStockInfo.ProductId = selectedProduct.ProductId;
            returnStockInfo.WorkpackId = selectedProduct.WorkpackId;
            returnStockInfo.WorkpackUserId = selectedWpUserId;
            // Uses the browser's local clock, not UTC.
            returnStockInfo.Date = DateTime.Now;
            // Links the return to the issue transaction it reverses.
            returnStockInfo.RelatedTransactionId = selectedProduct.TransactionId;

            string url = Configuration[urlPrefixConfigKey];
            doing = true;
            HttpResponseMessage httpResponse;
            try
            {
                httpResponse = await Http.PostAsJsonAsync(url + "/StoreroomWorkpack/ReturnProductsFromTeamMember", returnStockInfo);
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
                // Clearing the selection means a repeated submit stops at the null check until
                // another row is chosen.
                selectedProduct = null;
                var successMessage = await httpResponse.Content.ReadAsStringAsync();
                await JSRuntime.InvokeVoidAsync("alert", successMessage);
                Console.WriteLine("Stock returned successfully.");
                await RefreshTable();
            }
            else
            {
                var errorMessage = await httpResponse.Content.ReadAsStringAsync();
                await JSRuntime.InvokeVoidAsync("alert", errorMessage);
                Console.Error.WriteLine($"Failed to return stock. Status code: {httpResponse.StatusCode}");
                // The table is reloaded on failure as well, so row statuses match the server
                // either way.
                await RefreshTable();
            }
        }

        /// <summary>
        /// Repeats the ProductSearchInput query but leaves the `doing` flag alone and gives no
        /// alert on an empty result. It does nothing when no team member is selected.
        /// </summary>
        private async Task RefreshTable()
        {
            if (selectedTeamMember != null)
            {
                string url = Configuration[urlPrefixConfigKey];
                string searchUrl = $"{url}/StoreroomWorkpack/IssueHistoryQuery?srId={storeroomId}&wpUserId={selectedWpUserId}";

                try
                {
                    var httpResponse = await Http.GetFromJsonAsync<List<IssueHistoryResult>>(searchUrl);
                    if (httpResponse != null)
                    {
                        productSearchResults = httpResponse;
                    }
                    else
                    {
                        productSearchResults.Clear();
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"Error fetching products: {ex.Message}");
                    productSearchResults.Clear();
                }

                StateHasChanged();
            }
        }

        /// <summary>
        /// Clears the history list and the selection, and replaces the form model so no earlier ids
        /// or quantity carry over.
        /// </summary>
        private void ResetForm()
        {
            productSearchResults.Clear();
            selectedProduct = null;
            returnStockInfo = new ReturnStockInfo();
        }
    }
}
