/*
 * Code-behind for the product selection dialog. On each parameter update it sorts the products and
 * links them to shared workpack objects. It collects their distinct categories and resolves the
 * grouping mode. Confirm and cancel are passed to the parent through the OnConfirm and OnCanceled
 * callbacks, with the current SelectedProducts set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using TellaZa.Common.Dto;
using TellaZa.Common.Extensions;

namespace TellaZa.Web.Client.Components;

public partial class ProductsSelector
{
	[Parameter] public GroupModes GroupMode { get; set; } = GroupModes.Auto;
	[Parameter] public string Title { get; set; } = "Select Products";
	[Parameter] public string ConfirmButtonText { get; set; } = "Confirm Selection";
	[Parameter] public bool ShowFilter { get; set; } = true;
	[Parameter] public ICollection<Product> Products { get; set; } = new List<Product>();
	[Parameter] public HashSet<Product> SelectedProducts { get; set; } = new ();
	[Parameter] public bool ShowPrice { get; set; } = true;
	[Parameter] public bool AllowSuperProductSelection { get; set; } = false;
	[Parameter] public EventCallback OnCanceled { get; set; }
	[Parameter] public EventCallback<HashSet<Product>> OnConfirm { get; set; }
	List<Category> categories = new ();
	List<Workpack> workpacks = new ();
	/// <summary>
	/// This is the resolved mode, so the GroupMode parameter can stay Auto and be re-evaluated on
	/// later updates.
	/// </summary>
	GroupModes groupMode;

	int nTotal => Products.Count;
	/// <summary>
	/// Counts the whole selected set, including entries not in Products.
	/// </summary>
	int nSelected => SelectedProducts.Count;
	
	protected override void OnParametersSet()
	{
		Products = Products.OrderBy(p => p.Description).ToList();
		workpacks = MapWorkpacks(Products);
		categories = Products.SelectMany(p => p.Categories).Distinct().OrderBy(c => c.Name).ToList();
		groupMode = GroupMode;
		// Auto prefers workpacks, then categories. For example, one workpack and three categories
		// gives Categories.
		if (GroupMode == GroupModes.Auto)
		{
			if (workpacks.Count > 1)
				groupMode = GroupModes.Workpacks;
			else if (categories.Count > 1)
				groupMode = GroupModes.Categories;
			else
				groupMode = GroupModes.None;
		}
	}
	

	/// <summary>
	/// Deduplicates workpacks by Id, then rewires each product to the shared instances and fills
	/// each workpack's Products. Both the products and the workpacks are changed in place.
	/// </summary>
	List<Workpack> MapWorkpacks(IEnumerable<Product> products)
	{
		Dictionary<int, Workpack> wpDict = products.SelectMany(p => p.Workpacks).DistinctBy(w => w.Id).ToDictionary(w => w.Id);
		foreach (Workpack workpack in wpDict.Values)
		{
			// Clears links left from earlier calls before rebuilding them.
			workpack.Products = new HashSet<Product>();
		}
		foreach (Product product in products)
		{
			// Every Id is present, because the dictionary was built from these same products.
			HashSet<Workpack> thisProductsWorkpacks = product.Workpacks.Select(w => wpDict[w.Id]).ToHashSet();
			product.Workpacks = thisProductsWorkpacks;
			foreach (Workpack thisProductsWorkpack in thisProductsWorkpacks)
			{
				thisProductsWorkpack.Products.Add(product);
			}
		}

		return wpDict.Values.OrderBy(w => w.Description).ToList();
	}
	
	private async Task ConfirmSelection()
	{
		await OnConfirm.InvokeAsync(SelectedProducts);
	}

	private async Task Cancel()
	{
		await OnCanceled.InvokeAsync();
	}

	public enum GroupModes
	{
		Auto,
		None,
		Categories,
		Workpacks,
	}
}
