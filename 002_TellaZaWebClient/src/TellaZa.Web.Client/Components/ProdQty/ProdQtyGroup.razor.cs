/*
 * Lists products as a collapsible group with a count of leaf products and their summed quantities.
 * Confirming a row removes that product from the Products list passed in by the parent, and
 * emptying the list raises GroupConfirmed with the super product id of the last removed product.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using TellaZa.Common.Dto;
using TellaZa.Common.Extensions;

namespace TellaZa.Web.Client.Components;

public partial class ProdQtyGroup : ComponentBase
{
	[Parameter] public bool Collapse { get; set; } = true;
	[Parameter] public string ImageSrc { get; set; }
	[Parameter] public string PreTitle { get; set; }
	[Parameter] public string Title { get; set; }
	[Parameter] public required List<Product> Products { get; set; }
	[Parameter] public required Dictionary<int, int> ProductQtys { get; set; }
	[Parameter] public EventCallback<int> GroupConfirmed { get; set; }
	string collapseClass => !Collapse ? "expand" : "collapse";
	bool hasProducts => Products.Count > 0;
	HashSet<Product> leafProducts => Products
		.SelectMany(p => p.IsSuperProduct ? p.ChildProducts : [p])
		.ToHashSet();
	int nChildren => leafProducts.Count;
	/// <summary>
	/// Ids with no entry count as 0, so quantities {5: 2} over leaves 5 and 6 give 2.
	/// </summary>
	int totalQty => leafProducts.Sum(p => ProductQtys.GetValueOrDefault(p.Id));
	void ToggleCollapse()
	{
		Collapse = !Collapse;
	}
	async Task OnQtyConfirmed(int productId)
	{
		var product = Products.FirstOrDefault(p => p.Id == productId);
		if (product == null)
		{
			return;
		}
		Products.Remove(product);
		var superProductId = product.SuperProduct?.Id;
		// Nothing is raised when the last removed product has no super product.
		if (Products.Count == 0 && superProductId != null)
		{
			await GroupConfirmed.InvokeAsync(superProductId.Value);
		}
	}
}
