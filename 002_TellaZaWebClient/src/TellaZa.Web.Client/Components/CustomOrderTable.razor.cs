/*
 * Edits a custom order's product lines and reports every add, removal and quantity edit to the
 * parent through OnChange. Opening the selector clears any earlier selection. Products are fetched
 * only while still unloaded, and a failed fetch leaves them null so the next open tries again.
 */
using Microsoft.AspNetCore.Components;
using TellaZa.Common.Dto;
using TellaZa.Common.ViewModels;

namespace TellaZa.Web.Client.Components;

public partial class CustomOrderTable : BaseComponent
{
	[Parameter] public CustomOrderVm Order { get; set; } = null!;
	[Parameter] public EventCallback OnChange { get; set; }

	bool selectorOpen;
	string? loadError;
	/// <summary>
	/// The customer's priced products, loaded when the selector is first opened
	/// </summary>
	List<Product>? products;
	/// <summary>
	/// Filled in place by the selector's ProdSel items, which compare products by reference
	/// </summary>
	HashSet<Product> selectedProducts = [];

	/// <summary>
	/// Joins only the nonblank parts: colour "Red" with a blank size gives "Red", and with size "M"
	/// gives "Red • M".
	/// </summary>
	static string ColSize(Product? product) =>
		string.Join(" • ", new[] { product?.Color, product?.Size }.Where(s => !string.IsNullOrWhiteSpace(s)));

	async Task OpenSelector()
	{
		selectedProducts = [];
		selectorOpen = true;
		if (products != null)
			return;

		loadError = null;
		try
		{
			products = await GetFromServer<List<Product>>("/Product/GetCustomerProducts")
				?? throw new Exception("Unexpected null result from server");
		}
		catch (Exception ex)
		{
			loadError = ex.Message;
		}
	}

	void CloseSelector()
	{
		selectorOpen = false;
	}

	async Task AddProducts(HashSet<Product> selected)
	{
		foreach (var product in selected)
		{
			// Lines are matched by product Id rather than by reference, so a product already on
			// the order is not added twice.
			if (!Order.Lines.Any(l => l.Product?.Id == product.Id))
				Order.Lines.Add(new CustomOrderLineVm { Product = product, Quantity = 1 });
		}
		selectorOpen = false;
		await Changed();
	}

	async Task RemoveLine(CustomOrderLineVm line)
	{
		Order.Lines.Remove(line);
		await Changed();
	}

	async Task QuantityChanged(CustomOrderLineVm line)
	{
		// A quantity of 0 or -3 is raised to 1 before the parent is notified.
		if (line.Quantity < 1)
			line.Quantity = 1;
		await Changed();
	}

	Task Changed() => OnChange.InvokeAsync();
}
