/*
 * Shows a report runner page: it loads the available reports, prepares default parameter values,
 * and lets the user run a report or export it as CSV. On start, LoadReports fills availableReports
 * and paramValues, both keyed by id. Typing a customer name starts a debounced search. Picking a
 * customer loads that customer's storerooms. RunReport and CreateCsv both build their request
 * through GetParametersAndValues, which reads the shared selections and paramValues. The report
 * result is a DataTable that the page shows through a paged IQueryable of rows.
 */
using System.Data;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json;
using TellaZa.Common.Bto;
using TellaZa.Common.Dto;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Pages;

[Route("/reports")]
public partial class Reports : BaseComponent
{
	[Inject]
	private IJSRuntime JSRuntime { get; set; }

	private string? error;

	// Fetching reports
	private bool loadingReports = true;
	/// <summary>
	/// Keyed by report Id. If the server returns two reports with the same Id, ToDictionary throws,
	/// and LoadReports shows that as the error.
	/// </summary>
	private Dictionary<int, WebReport> availableReports = new Dictionary<int, WebReport>();
	/// <summary>
	/// The value -1 means no report is selected, so selectedReport is null because
	/// GetValueOrDefault finds no entry.
	/// </summary>
	private int selectedReportId = -1;

	// Parameters and values to send
	private Dictionary<int, ReportRequestParameter> paramValues = new Dictionary<int, ReportRequestParameter>();
	/// <summary>
	/// selectedReportParamaters lists the selected report's parameters by Sequence. It is empty
	/// when no report is selected.
	/// </summary>
	private WebReport? selectedReport => availableReports.GetValueOrDefault(selectedReportId);
	private List<WebReportParameter> selectedReportParamaters => selectedReport?.WebReportParameters.OrderBy(p => p.Sequence).ToList() ?? new();

	// Customers fetched from search
	private string customerSearchString = "";
	private DateTime lastCustomerSearchInput = DateTime.Now;
	/// <summary>
	/// Holds the latest search task. DoCustomerSearch compares against this reference to drop
	/// results from older searches. While it is null, loadingCustomers is false.
	/// </summary>
	private Task? loadCustomersTask;
	private List<Customer> availableCustomers = new List<Customer>();
	private Customer? selectedCustomer;
	private bool loadingCustomers => loadCustomersTask?.IsCompleted == false;
	private string customerSearchClass => selectedCustomer != null ? "bg-success-subtle" : "";

	// Storerooms fetched by choosing a customer
	private Dictionary<int, Storeroom> availableStorerooms = new Dictionary<int, Storeroom>();
	private int selectedStoreroomId = -1;
	private bool loadingStorerooms = false;
	private Storeroom? selectedStoreroom => availableStorerooms.GetValueOrDefault(selectedStoreroomId);

	// Report run
	private bool isRunningReport = false;
	private DataTable? reportResult;
	
	// A succinct version of the results, for the QuickGrid which doesn't respect all metadata
	private IQueryable<DataRow>? qResults => reportResult is null ? null : reportResult.Rows.Cast<DataRow>().AsQueryable();
	/// <summary>
	/// The grid shows 20 rows per page.
	/// </summary>
	private PaginationState pagination = new PaginationState { ItemsPerPage = 20 };

	// CSV create
	private bool isCreatingCsv;

	protected override async Task OnInitializedAsync()
	{
		loadingReports = true;
		await LoadReports();
		loadingReports = false;
	}

	private async Task LoadReports()
	{
		try
		{
			var reports = await GetFromServer<List<WebReport>>("Report/GetStoreroomReports") ?? throw new Exception("Unexpected null result from server when getting reports");
			availableReports = reports.ToDictionary(r => r.Id);

			// Every parameter with both a name and a data type gets an entry, keyed by parameter
			// id across all reports. A blank default is stored as null. Parameters without a name
			// or data type get no entry, so they are never sent.
			foreach (var p in availableReports.Values.SelectMany(r => r.WebReportParameters))
			{
				if (!string.IsNullOrWhiteSpace(p.ParameterName) && !string.IsNullOrWhiteSpace(p.DataType))
				{
					var defaultValue = string.IsNullOrWhiteSpace(p.Default) ? null : p.Default;
					paramValues[p.Id] = new ReportRequestParameter { Name = p.ParameterName, DataType = p.DataType, Value = defaultValue };
				}
			}
		}
		catch (Exception ex)
		{
			error = ex.Message;
		}
	}

	private void OnCustomerSearchInput(ChangeEventArgs e)
	{
		customerSearchString = e.Value?.ToString() ?? "";
		selectedCustomer = null;

		// Debounced auto-complete, only run the search if the customer changes the search term
		lastCustomerSearchInput = DateTime.Now;
		// Each keystroke records its time. The continuation searches only if no newer keystroke
		// came within the delay. For example, with a delay of 400 and keystrokes at 0 ms and 200
		// ms, the first check at 400 ms sees only 200 ms elapsed and skips. The second check at
		// 600 ms sees 400 ms and searches.
		var delay = GetConfigInt("AutoCompleteInputDelay", 400);
		Task.Delay(delay).ContinueWith(t =>
		{
			if (DateTime.Now - lastCustomerSearchInput >= TimeSpan.FromMilliseconds(delay))
			{
				_ = DoCustomerSearch();
			}
		});
	}

	private async Task DoCustomerSearch()
	{
		Console.WriteLine($"Doing CustomerSearch({customerSearchString})");
		// An empty search clears the list and nulls the task, so the loading state ends without a
		// request.
		if (string.IsNullOrEmpty(customerSearchString))
		{
			availableCustomers.Clear();
			loadCustomersTask = null;
			await InvokeAsync(StateHasChanged);
			return;
		}

		var localTask = SearchCustomers(customerSearchString);
		// Publishing the task before awaiting it marks this search as the latest one. Any later
		// keystroke search replaces the task, and this search's results are then discarded.
		loadCustomersTask = localTask;
		await InvokeAsync(StateHasChanged);
		var customers = await localTask;

		// If a new search has been done, ignore these results
		if (loadCustomersTask == localTask)
		{
			availableCustomers = customers;
			StateHasChanged();
		}
	}

	private async Task<List<Customer>> SearchCustomers(string searchString)
	{
		// The search term is escaped so that characters such as & or spaces stay in the one query
		// value. A null body throws.
		return await GetFromServer<List<Customer>>($"Customer/SearchCustomers?searchString={Uri.EscapeDataString(searchString ?? "")}") ?? throw new Exception("Unexpected null result from server when getting customers");
	}

	private void SelectCustomer(Customer? customer)
	{
		Console.WriteLine("Selecting customer '"+(customer?.Name??"NULL")+"'");

		selectedCustomer = customer;
		customerSearchString = customer?.Name ?? "";
		loadCustomersTask = null;
		availableCustomers.Clear();
		LoadStorerooms();
	}

	private async Task LoadStorerooms()
	{
		Console.WriteLine("Loading storerooms...");
		// The storeroom selection is reset first, so a storeroom from the previous customer is
		// never sent with the new one.
		selectedStoreroomId = -1;
		availableStorerooms.Clear();
		if (selectedCustomer != null)
		{
			loadingStorerooms = true;
			try
			{
				var storerooms = await GetFromServer<List<Storeroom>>($"Storeroom/GetCustomerStorerooms?cid={selectedCustomer.Id}") ?? throw new Exception("Unexpected null result from server");
				availableStorerooms = storerooms.ToDictionary(s => s.Id);
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
		}
		loadingStorerooms = false;
		StateHasChanged();
	}

	private async Task RunReport()
	{
		isRunningReport = true;
		error = null;

		try
		{
			var request = new ReportRequest
			{
				WebReportId = selectedReportId,
				Parameters = GetParametersAndValues(),
			};

			// A non-success response's body text becomes the shown error message.
			var response = await Http.PostAsJsonAsync("Report/RunReport", request) ?? throw new Exception("Unexpected null result from server when running report");

			if (!response.IsSuccessStatusCode)
			{
				throw new Exception(await response.Content.ReadAsStringAsync());
			}

			var content = await response.Content.ReadAsStringAsync();

			reportResult = JsonConvert.DeserializeObject<DataTable>(content);

			// change underscores to spaces in column names
			foreach (DataColumn dc in reportResult.Columns)
			{
				dc.ColumnName = dc.ColumnName.Replace('_', ' ');
			}
		}
		catch (Exception ex)
		{
			error = ex.Message;
		}

		// Reached on both success and failure, because the catch block does not rethrow.
		isRunningReport = false;
	}

	private List<ReportRequestParameter> GetParametersAndValues()
	{
		if (selectedReport is null)
		{
			return new();
		}

		// Customer and storeroom ids are added first, and only for admins. After them come the
		// report's own parameters, in the order of WebReportParameters, not sorted by Sequence.
		List<ReportRequestParameter> luParameters = new();


		// Add custom client parameters here
		if (Session.IsWpAdmin)
		{
			if (selectedCustomer is not null)
			{
				luParameters.Add(new ReportRequestParameter
				{
					Name = "lCustomerId",
					DataType = "I",
					Value = selectedCustomer.Id.ToString()
				});
			}
			if (selectedStoreroom is not null)
			{
				// Here selectedStoreroomId is the key that produced the selectedStoreroom value
				// checked above.
				luParameters.Add(new ReportRequestParameter
				{
					Name = "lStoreroomId",
					DataType = "I",
					Value = selectedStoreroomId.ToString()
				});
			}
		}


		// Add report parameters
		foreach (var pId in selectedReport.WebReportParameters.Select(p => p.Id))
		{
			// Parameters that got no entry in LoadReports are left out of the request.
			if (paramValues.TryGetValue(pId, out var p))
			{
				luParameters.Add(p);
			}
		}

		return luParameters;
	}

	private async Task CreateCsv()
	{
		isCreatingCsv = true;

		try
		{
			var request = new ReportRequest
			{
				WebReportId = selectedReportId,
				Parameters = GetParametersAndValues(),
			};

			// Sends the same request shape as RunReport to the CSV export endpoint.
			var response = await Http.PostAsJsonAsync("Report/ExportReportToCsv", request);
			if (response.IsSuccessStatusCode)
			{
				var csvBytes = await response.Content.ReadAsByteArrayAsync();
				// The returned bytes go to the page's JavaScript function, which saves them under
				// the fixed name report.csv.
				await JSRuntime.InvokeVoidAsync("downloadFileFromByteArray", csvBytes, "report.csv");
			}
			else
			{
				// On failure only the status code is shown. The response body is not read.
				error = $"Failed to download the CSV: {response.StatusCode}";
			}
		}
		catch (Exception ex)
		{
			error = "Error generating CSV: " + ex.Message;
		}

		isCreatingCsv = false;
	}
}
