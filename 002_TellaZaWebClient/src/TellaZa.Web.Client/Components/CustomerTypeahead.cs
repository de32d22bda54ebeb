/*
 * An input box that searches customers on the server as the user types and lists the matches for
 * selection. Each keystroke records its time and schedules a delayed check. DoCustomerSearch runs
 * only if no newer keystroke came within the delay, so fast typing sends one request.
 * loadCustomersTask both decides whether the dropdown shows and marks which search is current; a
 * result is applied only if its task is still the current one. Picking a customer or clicking the
 * clear button fills the input, hides the list and raises OnChange with the customer or null.
 */
namespace TellaZa.Web.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TellaZa.Common.Dto;

public class CustomerTypeahead : BaseComponent
{
	[Parameter]
	public int? SelectedCustomerId { get; set; }

	[Parameter]
	public EventCallback<Customer> OnChange { get; set; }

	private string customerSearchString		= "";
	/// <summary>
	/// Time of the latest keystroke, compared by each delayed check to tell whether newer input
	/// arrived.
	/// </summary>
	private DateTime lastCustomerSearchInput= DateTime.Now;
	/// <summary>
	/// Null hides the dropdown; an unfinished task shows the loader; a finished one shows the
	/// results.
	/// </summary>
	private Task? loadCustomersTask			= null;
	private List<Customer> availableCustomers= new List<Customer>();
	private Customer? selectedCustomer		= null;


	/**
	 *	RENDERING
	 */
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "input-group");
		builder.AddMarkupContent(2, "<div class=\"input-group-text\"><label for=\"CustomerSelect\">Select Customer</label></div>\r\n\t");
		builder.OpenElement(3, "input");
		// Green shading appears only while a customer is selected; any typing clears the selection
		// and the shading.
		builder.AddAttribute(4, "class", "form-control " + customerSearchClass);
		builder.AddAttribute(5, "id", "CustomerSelect");
		builder.AddAttribute(6, "value", customerSearchString);
		builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCustomerSearchInput));
		builder.AddAttribute(8, "autocomplete", "off");
		builder.AddAttribute(9, "placeholder", "All Customers");
		builder.CloseElement();

		if (loadCustomersTask != null)
		{
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "AutoCompleteList");
			if (loadCustomersTask.IsCompleted)
			{
				if (availableCustomers.Count == 0)
				{
					builder.AddMarkupContent(12, "<div class=\"alert alert-secondary\">\r\n\t\t\t\t\t\tNo customers found\r\n\t\t\t\t\t</div>");
				}
				else
				{
					foreach (var customer in availableCustomers)
					{
						builder.OpenElement(13, "div");
						builder.AddAttribute(14, "class", "AutoCompleteItem");
						// foreach gives each pass its own variable, so each item's click selects
						// its own customer.
						builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCustomer(customer)));
						builder.OpenElement(16, "span");
						builder.AddAttribute(17, "class", "Code");
						builder.AddContent(18, customer.CustomerCode);
						builder.CloseElement();
						builder.AddMarkupContent(19, "\r\n\t\t\t\t\t\t\t");
						builder.OpenElement(20, "span");
						builder.AddAttribute(21, "class", "Name");
						builder.AddContent(22, customer.Name);
						builder.CloseElement();
						builder.CloseElement();
					}
				}
			}
			else
			{
				builder.OpenComponent<Loader>(23);
				builder.AddComponentParameter(24, "Text", "Searching...");
				builder.CloseComponent();
			}
			builder.CloseElement();
		}

		builder.OpenElement(25, "button");
		builder.AddAttribute(26, "class", "btn btn-outline-secondary");
		// Clearing goes through SelectCustomer(null), which empties the input and tells the parent
		// nothing is selected.
		builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCustomer(null)));
		builder.AddMarkupContent(28, "<i class=\"bi bi-x\"></i>");
		builder.CloseElement();
		builder.CloseElement();
	}

	/**
	 *	PROPERTIES
	 */
	private bool loadingCustomers => loadCustomersTask?.IsCompleted == false;
	private string customerSearchClass => selectedCustomer != null ? "bg-success-subtle" : ""; 

	/**
	 *	EVENT HANDLERS
	 */
	private void OnCustomerSearchInput(ChangeEventArgs e)
	{
		customerSearchString = e.Value?.ToString() ?? "";
		selectedCustomer = null;
		lastCustomerSearchInput = DateTime.Now;
		// 400 is passed as the default delay in milliseconds.
		int delay = GetConfigInt("AutoCompleteInputDelay", 400);
		Task.Delay(delay)
			.ContinueWith(_ =>
			{
				// With a 400 ms delay, keystrokes at 0 and 300 ms start two checks; the one at 400
				// ms sees only 100 ms since the last input and stops, and the one at 700 ms
				// searches. The check runs off the render thread, so rendering goes through
				// InvokeAsync.
				if (DateTime.Now - lastCustomerSearchInput >= TimeSpan.FromMilliseconds(delay))
				{
					_ = DoCustomerSearch();
				}
			});
	}

	private async Task DoCustomerSearch()
	{
		// Empty input clears the results and hides the dropdown without calling the server.
		if (string.IsNullOrEmpty(customerSearchString))
		{
			availableCustomers.Clear();
			loadCustomersTask = null;
			await InvokeAsync(StateHasChanged);
			return;
		}

		var taskInstance = SearchCustomers(customerSearchString);
		loadCustomersTask = taskInstance;
		// Renders the loader before waiting for the response.
		await InvokeAsync(StateHasChanged);
		var result = await taskInstance;
		// If a newer search or a selection has replaced loadCustomersTask meanwhile, this older
		// result is dropped.
		if (loadCustomersTask == taskInstance)
		{
			availableCustomers = result;
			StateHasChanged();
		}
	}

	private async Task<List<Customer>> SearchCustomers(string searchString)
	{
		// The search text is URL-escaped; a null response becomes an exception instead of an empty
		// list.
		return await GetFromServer<List<Customer>>($"Customer/SearchCustomers?searchString={Uri.EscapeDataString(searchString)}")
			?? throw new Exception("Unexpected null result from server when searching customers");
	}


	private void SelectCustomer(Customer? customer)
	{
		selectedCustomer = customer;
		// The input shows the chosen customer's name, or goes blank when cleared.
		customerSearchString = customer?.Name ?? "";
		loadCustomersTask = null;
		availableCustomers.Clear();
		OnChange.InvokeAsync(customer);
	}
}
