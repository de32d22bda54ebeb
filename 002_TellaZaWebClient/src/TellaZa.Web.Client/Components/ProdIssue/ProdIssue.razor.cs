/*
 * Edits one product's quantity in a ProductQtys dictionary keyed by product id. The dictionary is
 * passed in by the parent and shared, so entries written here are seen by the parent and by
 * sibling components.
 */
using Microsoft.AspNetCore.Components;
using TellaZa.Common.Dto;
using TellaZa.Common.Extensions;

namespace TellaZa.Web.Client.Components;

public partial class ProdIssue : ComponentBase
{
	[Parameter] public required Product Product { get; set; }
	[Parameter] public int? WorkpackId { get; set; }
	[Parameter] public Dictionary<int, int> ProductQtys { get; set; } = [];
	[Parameter] public bool ShowImage { get; set; } = true;
	bool hasQty => ProductQtys.ContainsKey(Product.Id);
	string productClass => hasQty ? ("selected") : ("");
	string[] colSizeArray => [Product?.Color, Product?.Size];
	string colSizeString => string.Join(" • ", colSizeArray.Where(s => s != null));
	bool hasColSize => !string.IsNullOrWhiteSpace(colSizeString);

	void ChangeQty(ChangeEventArgs args)
	{
		// A failed parse leaves qty at 0, so typing "x" or clearing the box removes the entry,
		// while a negative number changes nothing.
		int.TryParse($"{args.Value}", out var qty);

		if (qty == 0 && hasQty)
		{
			ProductQtys.Remove(Product.Id);
			return;
		}
		if (qty > 0)
		{
			ProductQtys[Product.Id] = qty;
		}
	}
}
