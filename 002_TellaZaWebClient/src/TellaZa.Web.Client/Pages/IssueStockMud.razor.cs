/*
 * Renders a page for issuing several products at once from the session's current storeroom. It
 * loads the storeroom's products, renders one ProdIssue component for each top-level product, and
 * passes every one of them the same productQtys dictionary keyed by product id, along with an
 * optional issueTo text. The Issue Stock button opens IssueStockConfirmDialog with issueTo and the
 * quantities rekeyed by Product object. Ids the dialog returns are removed from productQtys before
 * the products are reloaded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

using TellaZa.Common.Dto;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Pages
{
	[Route("/issuestockmud")]
	public class IssueStockMud : BaseComponent
	{
		/// <summary>
		/// True while LoadProducts waits for the server; the product section is replaced by a
		/// loader meanwhile.
		/// </summary>
		private bool loadingProducts;

		/// <summary>
		/// Bound to the text field and passed to the dialog; nothing here clears it after an issue.
		/// </summary>
		private string issueTo { get; set; } = "";

		private List<Product> availableProducts = [];
		/// <summary>
		/// Recomputed on every access: the top-level products plus all their children, with
		/// duplicates dropped by the HashSet. It is used to turn quantity ids back into Product
		/// objects.
		/// </summary>
		private HashSet<Product> allProducts => this.availableProducts.Union(this.availableProducts.SelectMany(p => p.ChildProducts)).ToHashSet();
		/// <summary>
		/// Product id to quantity. The one instance is shared by reference with every ProdIssue,
		/// and LoadProducts does not reset it, so entries survive a reload.
		/// </summary>
		private Dictionary<int, int> productQtys = [];

		[Inject]
		private IDialogService DialogService { get; set; } = null!;

		/// <summary>
		/// The Issue Stock action bar is rendered even when no storeroom is selected.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "container");
			__builder.AddMarkupContent(2, "<div class=\"Title\"><h1>Issue Stock</h1></div>");
			if (this.Session.CurrentStoreroomId.HasValue)
			{
				__builder.OpenElement(3, "div");
				__builder.AddAttribute(4, "class", "Flex mb-4 border border-primary");
				__builder.OpenElement(5, "div");
				__builder.AddAttribute(6, "class", "text-bg-primary p-3");
				__builder.OpenComponent<MudIcon>(7);
				__builder.AddComponentParameter(8, "Icon", Icons.Material.Filled.Person);
				__builder.CloseComponent();
				__builder.AddMarkupContent(9, "\r\n\t\t\t\t");
				__builder.AddMarkupContent(10, "<span>Issue to</span>");
				__builder.CloseElement();
				__builder.AddMarkupContent(11, "\r\n\t\t\t");
				__builder.OpenElement(12, "div");
				__builder.AddAttribute(13, "class", "InputWrapper");
				__builder.AddAttribute(14, "style", "flex-grow:1;");
				__builder.OpenComponent<MudTextField<string>>(15);
				__builder.AddComponentParameter(16, "Placeholder", "Issue to (optional)...");
				__builder.AddComponentParameter(17, "Underline", false);
				__builder.AddComponentParameter(18, "Value", this.issueTo);
				__builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, (string __value) => this.issueTo = __value));
				__builder.CloseComponent();
				__builder.CloseElement();
				__builder.CloseElement();
				if (this.loadingProducts)
				{
					__builder.OpenElement(20, "div");
					__builder.AddAttribute(21, "class", "d-flex justify-content-center align-items-center");
					__builder.OpenComponent<Loader>(22);
					__builder.AddComponentParameter(23, "Text", "Loading Products");
					__builder.CloseComponent();
					__builder.CloseElement();
				}
				else
				{
					__builder.OpenElement(24, "section");
					__builder.AddAttribute(25, "class", "AllProducts Collapsable");
					__builder.AddMarkupContent(26, "<div class=\"Header\"><h3>All Products</h3></div>\r\n\t\t\t\t");
					__builder.OpenElement(27, "div");
					__builder.AddAttribute(28, "class", "Body");
					__builder.OpenElement(29, "div");
					__builder.AddAttribute(30, "class", "Products");
					foreach (var product in this.availableProducts)
					{
						__builder.OpenComponent<ProdIssue>(31);
						__builder.AddComponentParameter(32, "Product", product);
						__builder.AddComponentParameter(33, "ProductQtys", this.productQtys);
						__builder.CloseComponent();
					}
					__builder.CloseElement();
					__builder.CloseElement();
					__builder.CloseElement();
				}
			}
			else
			{
				__builder.OpenComponent<MudAlert>(34);
				__builder.AddComponentParameter(35, "Severity", Severity.Normal);
				__builder.AddAttribute(36, "ChildContent", (RenderFragment)(__builder2 =>
				{
					__builder2.AddMarkupContent(37, "\r\n\t\t\tNo storeroom selected\r\n\t\t");
				}));
				__builder.CloseComponent();
			}
			__builder.CloseElement();
			__builder.AddMarkupContent(38, "\r\n\r\n");
			__builder.OpenElement(39, "div");
			__builder.AddAttribute(40, "class", "ActionBar");
			__builder.OpenComponent<MudButton>(41);
			__builder.AddComponentParameter(42, "Variant", Variant.Filled);
			__builder.AddComponentParameter(43, "Color", Color.Primary);
			__builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenConfirmationDialog));
			__builder.AddAttribute(45, "ChildContent", (RenderFragment)(__builder2 =>
			{
				__builder2.AddContent(46, "Issue Stock");
			}));
			__builder.CloseComponent();
			__builder.CloseElement();
		}

		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync();

			await this.LoadProducts();
		}
		/// <summary>
		/// Does nothing without a current storeroom; otherwise it replaces availableProducts,
		/// treating a null response as an empty list, and re-renders.
		/// </summary>
		private async Task LoadProducts()
		{
			if (!this.Session.CurrentStoreroomId.HasValue)
				return;
			this.loadingProducts = true;
			var products = await this.GetFromServer<List<Product>>("/StoreroomWorkpack/GetStoreroomProducts");
			this.availableProducts = products ?? [];
			this.loadingProducts = false;
			StateHasChanged();
		}
		private async Task OpenConfirmationDialog()
		{
			var options = new DialogOptions()
			{
				CloseOnEscapeKey = true
			};
			// First throws if any id in productQtys has no matching product in allProducts, so
			// every quantity key must belong to a loaded product or one of its children.
			var parameters = new DialogParameters()
			{
				{ "IssueTo", this.issueTo },
				{ "ProductQtys", this.productQtys.ToDictionary(q => this.allProducts.First(p => p.Id == q.Key), q => q.Value) }
			};
			var dialog = await this.DialogService.ShowAsync<IssueStockConfirmDialog>("Issue Stock Confirmation", parameters, options);
			// The dialog's return value is the list of product ids to clear; a null result removes
			// nothing.
			var result = await dialog.GetReturnValueAsync<List<int>>();
			foreach (var id in result ?? new())
				this.productQtys.Remove(id);
			StateHasChanged();

			// Reloads the products after the confirmation completes, whatever the dialog returned.
			await this.LoadProducts();
		}

		[Inject]
		private IJSRuntime JSRuntime { get; set; } = null!;
	}

}
