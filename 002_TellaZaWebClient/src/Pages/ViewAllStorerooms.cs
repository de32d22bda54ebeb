/*
 * Lists every storeroom and lets the user narrow the list by customer and by name, then delete one
 * after a browser confirmation. All storerooms are fetched on initialization, and the two computed
 * properties rebuild the filtered list and the customer choices from that single list on every
 * access. A delete posts the id and reloads the whole list on success, so both views follow the
 * server.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using TellaZa.Common.Dto;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Pages
{
    [Route("/viewallstorerooms")]
    public partial class ViewAllStorerooms : BaseComponent
    {
        [Inject] IJSRuntime JSRuntime { get; set; } = default!;
        private List<Storeroom>? allStorerooms;
        /// <summary>
        /// A value of -1 means no customer filter.
        /// </summary>
        private int? selectedCustomerId = -1;
        private string searchText = "";

        /// <summary>
        /// With customer 5 and search "north", only storerooms of customer 5 whose name contains
        /// "North" in any case are kept. A null name never matches a non-blank search, and it
        /// yields an empty list before loading.
        /// </summary>
        private List<Storeroom> shownStorerooms =>
            allStorerooms?
                .Where(s => selectedCustomerId != -1
                            ? s.CustomerId == selectedCustomerId
                            : true)
                .Where(s =>
                    string.IsNullOrWhiteSpace(searchText)
                    || (s.Name?.Contains(searchText, StringComparison.OrdinalIgnoreCase) ?? false)
                )
                .ToList()
            ?? new();

        /// <summary>
        /// Each customer id must pair with a single name, because ToDictionary throws on a repeated
        /// key, and a null id throws at .Value.
        /// </summary>
        private Dictionary<int, string> customerDict =>
            allStorerooms?
              .GroupBy(s => new { s.CustomerId, s.CustomerName })
              .ToDictionary(g => g.Key.CustomerId!.Value, g => g.Key.CustomerName!)
            ?? new();

        protected override async Task OnInitializedAsync()
        {
            await LoadStorerooms();
        }

        private async Task LoadStorerooms()
        {
            // Make the request to fetch all storerooms
            var response = await Http.GetAsync("/Storeroom/GetAllStorerooms");

            if (response.IsSuccessStatusCode)
            {
                // On failure allStorerooms keeps its old value, so a failed reload leaves the last
                // list shown.
                allStorerooms = await response.Content.ReadFromJsonAsync<List<Storeroom>>();
            }
            else
            {
                Console.Error.WriteLine($"Failed to load data. Status code: {response.StatusCode}");
            }
        }

        private async Task DeleteStoreroom(int storeroomId)
        {
            // The id is sent as a JSON body with a StoreroomId property.
            var response = await Http.PostAsync("/Storeroom/DeleteStoreroom", JsonContent.Create(new { StoreroomId = storeroomId }));

            if (response.IsSuccessStatusCode)
            {
                await LoadStorerooms();
            }
            else
            {
                Console.Error.WriteLine($"Failed to delete storeroom. Status code: {response.StatusCode}");
            }
        }
        private async Task DeleteSymbol(int storeroomId)
        {
            // Deletion only goes ahead if the user accepts the browser's confirm dialog.
            var confirmed = await JSRuntime.InvokeAsync<bool>("confirm", "Are you sure?");
            if (confirmed)
            {
                await DeleteStoreroom(storeroomId);
            }
        }
    }
}
