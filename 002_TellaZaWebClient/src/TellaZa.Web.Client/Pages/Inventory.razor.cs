/*
 * Blazor page, built by hand with RenderTreeBuilder, that shows the inventory of the session's
 * current storeroom and lets the user add products, edit them, and save or reset.
 * OnParametersSetAsync calls LoadStoreroom, which fetches the storeroom and keeps a clone as the
 * baseline. Edits made through SrInventory and the two pickers change `storeroom` in place, and
 * isDirty compares it with that clone. SyncInventory posts the tracked leaf products and then
 * reloads, which sets a new baseline. The `mode` field picks which picker is shown, and syncTask
 * and syncResponse drive the status alert.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using TellaZa.Common.Bto;
using TellaZa.Common.Dto;
using TellaZa.Common.ViewModels;
using TellaZa.Web.Client.Components;
using TellaZa.Web.Client.Helpers;

namespace TellaZa.Web.Client.Pages
{
	[Route("/inventory")]
	public class Inventory : BaseComponent
	{
		[Inject]
		private IJSRuntime JSRuntime { get; set; } = null!;

		/// <summary>
		/// Baseline copy taken after each successful load and never edited, so isDirty can tell
		/// when the working copy has changed.
		/// </summary>
		private StoreroomWithProductsVm? originalStoreroom;
		private StoreroomWithProductsVm? storeroom;
		private string? error;

		/// <summary>
		/// Last sync response, used only by the status alert. It is cleared when a sync starts and
		/// when the user resets.
		/// </summary>
		private HttpResponseMessage? syncResponse;
		/// <summary>
		/// Kept in a field so isSyncing can check whether the post has finished while SyncInventory
		/// is still awaiting it.
		/// </summary>
		private Task<HttpResponseMessage>? syncTask;

		private string? syncAlertClass;
		private ViewMode mode = ViewMode.Inventory;

		public int? storeroomId => Session.CurrentStoreroomId;
		/// <summary>
		/// False while either copy is null, so Save and Reset stay disabled until data has loaded.
		/// </summary>
		private bool isDirty => storeroom != null 
			&& originalStoreroom != null
			&& storeroom.InventoryEqual(originalStoreroom) == false;
		/// <summary>
		/// Flattens the products into leaves: each super product is replaced by its children and
		/// other products are kept as they are. For example, super A with children A1 and A2 plus
		/// plain B gives {A1, A2, B}. A null storeroom gives an empty set.
		/// </summary>
		private HashSet<StoreroomProductVm> leafProductVms => storeroom?
			.Products
			.SelectMany(p => p.IsSuperProduct ? p.ChildProducts : [p])
			.ToHashSet() ?? [];
		/// <summary>
		/// Passed to both pickers as ExcludeProductIds so they can leave out products already in
		/// the storeroom.
		/// </summary>
		private HashSet<int> leafProductIds => leafProductVms.Select(p => p.ProductId).ToHashSet();
		/// <summary>
		/// True only while a sync task exists and has not completed. With no task yet, this is
		/// false.
		/// </summary>
		private bool isSyncing => syncTask?.IsCompleted == false;
		private bool syncDisabled => isSyncing == true || isDirty == false;

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "Inventory container");
			builder.AddMarkupContent(2, "<div class=\"Title\"><h3>Storeroom Inventory</h3></div>");

			// The branches are checked in order: an error wins, then a missing selection, then the
			// loader while data is still loading.
			if (error != null)
			{
				builder.OpenElement(3, "div");
				builder.AddAttribute(4, "class", "alert alert-danger");
				builder.AddMarkupContent(5, "<p><strong>Error loading storeroom data</strong></p>\r\n\t\t\t");
				builder.OpenElement(6, "p");
				builder.AddAttribute(7, "class", "m-0");
				builder.AddContent(8, error);
				builder.CloseElement();
				builder.CloseElement();
			}
			else if (storeroomId == null)
			{
				builder.AddMarkupContent(9, "<div class=\"alert alert-info\">\r\n\t\t\tNo storeroom selected\r\n\t\t</div>");
			}
			else if (storeroom == null)
			{
				builder.OpenComponent<Loader>(10);
				builder.CloseComponent();
			}
			else
			{
				RenderManagement(builder, storeroom);

				// Each picker has its own sequence numbers (79–84). These differ from the ones
				// RenderManagement uses, so every element keeps a fixed position when renders are
				// compared.
				if (mode == ViewMode.Search)
				{
					builder.OpenComponent<SrInventoryAddProducts>(79);
					builder.AddComponentParameter(80, "ExcludeProductIds", leafProductIds);
					builder.AddComponentParameter(81, "OnSelectionSubmitted",
						EventCallback.Factory.Create<IEnumerable<Product>>(this, AddProducts));
					builder.CloseComponent();
				}

				if (mode == ViewMode.WpImport)
				{
					builder.OpenComponent<SrImportWpProducts>(82);
					builder.AddComponentParameter(83, "ExcludeProductIds", leafProductIds);
					builder.AddComponentParameter(84, "OnSelectionSubmitted",
						EventCallback.Factory.Create<IEnumerable<Product>>(this, AddProducts));
					builder.CloseComponent();
				}
			}

			builder.CloseElement();
		}

		private void RenderManagement(RenderTreeBuilder builder, StoreroomWithProductsVm current)
		{
			builder.OpenElement(11, "section");
			builder.AddAttribute(12, "class", "InventoryManagement");
			builder.AddMarkupContent(13, "<div class=\"Header\"><h2>Inventory Management</h2></div>\r\n\t\t\t");

			builder.OpenElement(14, "div");
			builder.AddAttribute(15, "class", "SubHeader");

			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "Stats");
			builder.OpenElement(18, "div");
			builder.AddAttribute(19, "class", "Stat");
			builder.AddContent(20, current.Products.Count);
			builder.AddMarkupContent(21, " products tracked\r\n\t\t\t\t\t");
			builder.CloseElement();
			builder.AddMarkupContent(22, "\r\n\t\t\t\t\t");
			builder.OpenElement(23, "div");
			builder.AddAttribute(24, "class", "Stat");
			builder.AddContent(25, current.Products.Sum(p => p.TotalVariants));
			builder.AddMarkupContent(26, " total variants\r\n\t\t\t\t\t");
			builder.CloseElement();
			builder.AddMarkupContent(27, "\r\n\t\t\t\t\t");
			builder.OpenElement(28, "div");
			builder.AddAttribute(29, "class", "Stat");
			builder.AddContent(30, current.Products.Sum(p => p.GetTotalStock()));
			builder.AddMarkupContent(31, " total stock\r\n\t\t\t\t\t");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(32, "\r\n\r\n\t\t\t\t");

			builder.OpenElement(33, "div");
			builder.AddAttribute(34, "class", "AddActions Flex");
			builder.OpenElement(35, "button");
			builder.AddAttribute(36, "class", "btn btn-primary");
			// Changing `mode` inside the callback triggers a re-render, which shows the matching
			// picker below the management section.
			builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => mode = ViewMode.Search));
			builder.AddMarkupContent(38, "\r\n\t\t\t\t\t\tAdd Products\r\n\t\t\t\t\t");
			builder.CloseElement();
			builder.AddMarkupContent(39, "\r\n\t\t\t\t\t");
			builder.OpenElement(40, "button");
			builder.AddAttribute(41, "class", "btn btn-primary");
			builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => mode = ViewMode.WpImport));
			builder.AddMarkupContent(43, "\r\n\t\t\t\t\t\tImport Workpack Products\r\n\t\t\t\t\t");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(44, "\r\n\r\n\t\t\t\t");

			builder.OpenElement(45, "div");
			builder.AddAttribute(46, "class", "SyncActions FlexCol");
			// Fills sequence numbers 47–57, which are left free between this element and the next.
			RenderSyncStatus(builder);
			builder.OpenElement(58, "div");
			builder.AddAttribute(59, "class", "Flex");
			builder.OpenElement(60, "button");
			builder.AddAttribute(61, "class", "btn btn-primary");
			builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SyncInventory));
			// Disabled while a save is running or when nothing differs from the baseline. The
			// Reset button follows the same rule.
			builder.AddAttribute(63, "disabled", syncDisabled);
			builder.AddMarkupContent(64, "\r\n\t\t\t\t\t\t\tSave Changes\r\n\t\t\t\t\t\t");
			builder.CloseElement();
			builder.AddMarkupContent(65, "\r\n\t\t\t\t\t\t");
			builder.OpenElement(66, "button");
			builder.AddAttribute(67, "class", "btn btn-secondary");
			builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetChanges));
			builder.AddAttribute(69, "disabled", syncDisabled);
			builder.AddMarkupContent(70, "\r\n\t\t\t\t\t\t\tReset Changes\r\n\t\t\t\t\t\t");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.AddMarkupContent(71, "\r\n\t\t\t");

			builder.OpenElement(72, "div");
			builder.AddAttribute(73, "class", "Body");
			builder.OpenElement(74, "div");
			builder.AddAttribute(75, "class", "InventoryList");
			builder.OpenComponent<SrInventory>(76);
			builder.AddComponentParameter(77, "Products", current.Products);
			// SrInventory changes the shared product objects. Re-rendering here refreshes the
			// stats, isDirty and the button states after each edit.
			builder.AddComponentParameter(78, "OnChange", EventCallback.Factory.Create(this, StateHasChanged));
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
		}

		private void RenderSyncStatus(RenderTreeBuilder builder)
		{
			// Order of priority: saving, then unsaved changes, then a failed response, then
			// success, then idle. A sync reloads and resets the baseline, so the response message
			// shows once isDirty turns false again.
			if (isSyncing)
			{
				builder.OpenElement(47, "div");
				builder.AddAttribute(48, "class", "alert alert-secondary py-1");
				builder.OpenComponent<Loader>(49);
				builder.AddComponentParameter(50, "Text", "Saving...");
				builder.AddComponentParameter(51, "SpinnerClass", "spinner-border-sm");
				builder.CloseComponent();
				builder.CloseElement();
			}
			else if (isDirty)
			{
				builder.AddMarkupContent(52, "<div class=\"alert alert-warning py-1\">\r\n\t\t\t\t\t\t\tYou have unsaved changes\r\n\t\t\t\t\t\t</div>");
			}
			else if (syncResponse?.IsSuccessStatusCode == false)
			{
				builder.OpenElement(53, "div");
				builder.AddAttribute(54, "class", "alert alert-danger py-1");
				// Shows the body text of the failed response as the error message.
				builder.AddContent(55, syncResponse.Content.ReadAsStringAsync().Result);
				builder.CloseElement();
			}
			else if (syncResponse != null)
			{
				builder.AddMarkupContent(56, "<div class=\"alert alert-success py-1\">\r\n\t\t\t\t\t\t\tInventory synced successfully\r\n\t\t\t\t\t\t</div>");
			}
			else
			{
				builder.AddMarkupContent(57, "<div class=\"alert alert-secondary py-1\">\r\n\t\t\t\t\t\t\tNo pending changes\r\n\t\t\t\t\t\t</div>");
			}
		}

		protected override async Task OnParametersSetAsync()
		{
			// Reloads on every parameter set, which replaces any edits not yet saved.
			await LoadStoreroom();
		}

		private async Task LoadStoreroom()
		{
			// With no storeroom selected, the current state is left as it is.
			if (storeroomId == null) return;

			try
			{
				string url = $"/StoreroomStock/GetStoreroomWithProducts?srId={storeroomId}";
				// A null body becomes an exception, so it is caught and reported through `error`
				// like any failed request.
				storeroom = await Http.GetFromJsonAsync<StoreroomWithProductsVm>(url) 
					?? throw new Exception($"No storeroom returned for ID {storeroomId}");
				// Each load resets the baseline, so reloaded data counts as clean.
				originalStoreroom = storeroom.Clone();
				error = null;
			}
			catch (Exception ex)
			{
				// On failure `storeroom` keeps its earlier value, but the error branch renders
				// first.
				error = ex.Message;
			}
		}

		private async Task SyncInventory()
		{
			if (storeroom == null) return;
			
			syncResponse = null;

			// Only untracked leaves that still report stock above zero trigger the browser
			// confirm. Cancelling returns before any request is sent.
			var hasStockRecords = leafProductVms.Where(p => p.Tracked == false).Any(p => p.GetTotalStock() > 0);
			if (hasStockRecords)
			{
				var message = "Warning: Some products have been untracked. All current stock data for untracked items will be lost.";
				var response = await JSRuntime.InvokeAsync<bool>("confirm", message);
				if (response == false) return;
			}

			try
			{
				// Untracked leaves are left out of the body, and each item carries the storeroom
				// id and its quantity settings.
				var body = leafProductVms.Where(p => p.Tracked)
					.Select(p => new StoreroomProductForSync()
					{
						StoreroomId = storeroom.Id,
						ProductId = p.ProductId,
						AlertQty = p.AlertQty,
						TargetQty = p.TargetQty,
						ConsignedQty = p.ConsignedQty,
						Locked = p.Locked
					})
					.ToHashSet();

				string url = "/StoreroomStock/SyncStoreroomProducts";
				// The task is stored before the await, so a render during the wait sees isSyncing
				// and shows "Saving...".
				syncTask = Http.PostAsJsonAsync(url, body);
				syncResponse = await syncTask;
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}

			// Runs even after an exception. It replaces the edited data with the server's, and a
			// successful reload also sets `error` back to null.
			await LoadStoreroom();
		}

		private void AddProducts(IEnumerable<StoreroomProductVm> products)
		{
			if (storeroom == null) return;

			// ToDictionary throws on a duplicate ProductId among the super products, on either
			// side.
			var existingSuperProducts = storeroom.Products
				.Where(p => p.IsSuperProduct)
				.ToDictionary(p => p.ProductId);

			var newSuperProducts = products
				.Where(p => p.IsSuperProduct)
				.ToDictionary(p => p.ProductId);

			// Super products present on both sides are merged rather than added twice. For
			// example, existing S with children [x] plus incoming S with [y] gives S with [x, y],
			// sorted by Description then ProductCode.
			var matchingIds = existingSuperProducts.Keys.Intersect(newSuperProducts.Keys);

			foreach (var id in matchingIds)
			{
				existingSuperProducts[id].ChildProducts = existingSuperProducts[id].ChildProducts
					.Union(newSuperProducts[id].ChildProducts)
					.OrderBy(p => p.Description)
					.ThenBy(p => p.ProductCode)
					.ToList();
			}

			// Everything else is added at the top level, with duplicates removed by Union
			// according to the type's equality. The list is re-sorted the same way.
			var unmatched = products.Where(p => matchingIds.Contains(p.ProductId) == false);

			storeroom.Products = storeroom
				.Products
				.Union(unmatched)
				.OrderBy(p => p.Description)
				.ThenBy(p => p.ProductCode)
				.ToList();

			// Going back to Inventory mode hides the picker that submitted the selection.
			mode = ViewMode.Inventory;
		}

		private void AddProducts(IEnumerable<Product> products)
		{
			// Maps each picker Product to a storeroom view model through StockHelper, then merges
			// them as above.
			AddProducts(products.Select(StockHelper.MapToStoreroomProduct));
		}

		private async Task ResetChanges()
		{
			syncResponse = null;
			// Reloading replaces the edited copy and its baseline with server data, which discards
			// all edits.
			await LoadStoreroom();
		}

		protected override void OnSessionChanged()
		{
			base.OnSessionChanged();
			// This method only requests a re-render, so storeroomId reads the session again. It
			// does not call LoadStoreroom itself.
			StateHasChanged();
		}

		/// <summary>
		/// Selects whether the product search picker, the workpack import picker, or neither is
		/// shown under the management section.
		/// </summary>
		public enum ViewMode
		{
			Inventory,
			Search,
			WpImport
		}
	}
}
