/*
 * Lists the products of a stock take for confirmation, one entry per top-level product derived
 * from Stocks. Super products are shown as a ProdQtyGroup of their sorted children, other products
 * as a single ProdQty. Every child shares ProductQtyDict and reports back through OnQtyConfirmed.
 * Each confirmation removes the entry whose Id equals the reported int, and AllConfirmed fires
 * once the list is empty.
 */
using Microsoft.AspNetCore.Components;
using TellaZa.Common.Dto;
using TellaZa.Common.Extensions;

namespace TellaZa.Web.Client.Components
{
	public class StockTakeTable : ComponentBase
	{
		[Parameter]
		public ICollection<Stock>? Stocks { get; set; }

		[Parameter]
		public required Dictionary<int, int> ProductQtyDict { get; set; }

		[Parameter]
		public EventCallback AllConfirmed { get; set; }

		/// <summary>
		/// Working list of unconfirmed top-level products. It shrinks as confirmations arrive.
		/// </summary>
		List<Product> prodGroups = [];

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			foreach (var product in prodGroups)
			{
				if (product.IsSuperProduct)
				{
					var childProducts = product.ChildProducts.OrderBy(cp => cp.Description).ToList();
					__builder.OpenComponent<ProdQtyGroup>(0);
					__builder.AddComponentParameter(1, "ImageSrc", product.GetSrc());
					__builder.AddComponentParameter(2, "PreTitle", product.ProductCode);
					__builder.AddComponentParameter(3, "Title", product.Description);
					__builder.AddComponentParameter(4, "Products", childProducts);
					__builder.AddComponentParameter(5, "ProductQtys", ProductQtyDict);
					__builder.AddComponentParameter(6, "GroupConfirmed", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, new Func<int, Task>(OnQtyConfirmed)));
					__builder.CloseComponent();
				}
				else
				{
					__builder.OpenComponent<ProdQty>(7);
					__builder.AddComponentParameter(8, "Product", product);
					__builder.AddComponentParameter(9, "ProductQtys", ProductQtyDict);
					__builder.AddComponentParameter(10, "ShowConfirm", true);
					__builder.AddComponentParameter(11, "QtyConfirmed", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, new Func<int, Task>(OnQtyConfirmed)));
					__builder.CloseComponent();
				}
			}
		}

		protected override void OnParametersSet()
		{
			// A null Stocks keeps whatever list is already held.
			if (Stocks == null) return;
			// Each stock maps to its super product when it has one, otherwise to its own product.
			// DistinctBy then collapses duplicates. For example, stocks for variants A1 and A2 of
			// A plus product B give [A, B], sorted by description. The list is rebuilt on every
			// parameter update, which brings back entries removed by earlier confirmations.
			prodGroups = Stocks.Select(s => s.Product.SuperProduct ?? s.Product).DistinctBy(p => p.Id).OrderBy(p => p.Description).ToList();
		}

		async Task OnQtyConfirmed(int productId)
		{
			// An int matching no entry removes nothing.
			prodGroups.RemoveAll(p => p.Id == productId);
			// Raised only from a confirmation, so a stock take that starts with no products never
			// raises AllConfirmed.
			if (prodGroups.Count == 0)
				await AllConfirmed.InvokeAsync();
		}
	}
}
