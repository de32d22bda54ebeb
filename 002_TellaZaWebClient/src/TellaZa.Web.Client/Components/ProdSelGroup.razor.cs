/*
 * Code-behind for one collapsible group in a product picker. It sorts its products by description
 * and toggles between the "collapse" and "expand" CSS classes. It reports how many selectable
 * products the group holds and how many of them are in the shared SelectedProducts set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using TellaZa.Common.Dto;

namespace TellaZa.Web.Client.Components;

public partial class ProdSelGroup
{
	[Parameter] public string? ImageSrc { get; set; }
	[Parameter] public string? PreTitle { get; set; }
	[Parameter] public string? Title { get; set; }
	[Parameter] public bool AllowSuperProductSelection { get; set; } = false;
	[Parameter] public bool ShowPrice { get; set; } = false;
	[Parameter] public ICollection<Product> Products { get; set; } = new List<Product>();
	[Parameter] public HashSet<Product> SelectedProducts { get; set; } = new ();
	[Parameter] public bool Collapse { get; set; } = true;

	string collapseClass => Collapse ? "collapse" : "expand";
	bool hasProducts => Products.Count != 0;
	/// <summary>
	/// Unless super products can be selected, each super product is replaced by its children. For
	/// example, super A with children B and C plus product D gives {B, C, D}.
	/// </summary>
	HashSet<Product> leafProducts => AllowSuperProductSelection ? Products.ToHashSet() : Products.SelectMany(p => p.IsSuperProduct ? p.ChildProducts : [p]).ToHashSet();
	int nTotal => leafProducts.Count;
	int nSelected => leafProducts.Count(SelectedProducts.Contains);
	
	protected override void OnParametersSet()
	{
		// This runs on every parameter update, so Products is replaced by a freshly sorted list
		// each time.
		Products = Products.OrderBy(p => p.Description).ToList();
	}

	void ToggleCollapse()
	{
		Collapse = !Collapse;
	}
}
