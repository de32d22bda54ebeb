/*
 * Shows a super product as a collapsible group and reads its allocation and usage for the selected
 * workpack from lookups keyed by workpack id; both stay null when no workpack is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using TellaZa.Common.Dto;
using TellaZa.Common.Extensions;

namespace TellaZa.Web.Client.Components;

public partial class ProdIssueGroup : ComponentBase
{
	[Parameter] public bool Collapse { get; set; } = true;
	[Parameter] public required Product SuperProduct { get; set; }
	[Parameter] public required Dictionary<int, int> ProductQtys { get; set; }
	[Parameter] public EventCallback<int> GroupConfirmed { get; set; }
	[Parameter] public int? WorkpackId { get; set; }
	int? allocation => WorkpackId != null ? SuperProduct.Allocations.GetValueOrDefault(WorkpackId.Value) : null;
	int? usage => WorkpackId != null ? SuperProduct.Usages.GetValueOrDefault(WorkpackId.Value) : null;
	string collapseClass => !Collapse ? "expand" : "collapse";
	bool hasProducts => SuperProduct.ChildProducts.Count > 0;

	/// <summary>
	/// Flattens only one level: child super products are replaced by their own children, and the
	/// set drops any product that appears more than once.
	/// </summary>
	HashSet<Product> leafProducts => SuperProduct.ChildProducts
		.SelectMany(p => p.IsSuperProduct ? p.ChildProducts : [p])
		.ToHashSet();

	void ToggleCollapse()
	{
		Collapse = !Collapse;
	}
}
