/*
 * Tests the reports page end to end against the in-process server: each test signs in, opens a
 * report through OpenReport, runs it or exports it, and checks the page against the data the
 * server's Store holds. IssuesInDefaultRange recomputes the expected Issued Stock rows straight
 * from the Store, so the grid and CSV tests do not hard-code product codes. Refusals are checked
 * by the alert text, which carries the server's own reason.
 */
using System.Text;
using Microsoft.AspNetCore.Components;
using TellaZa.Common.Enums;
using TellaZa.Web.Client.Pages;

namespace TellaZa.Web.Client.Tests;

/// <summary>Reports: choosing a report and its parameters, running it, its CSV, and who may run what</summary>
public class ReportTests : PortalTest
{
	/// <summary>
	/// Signs in, renders the page, and waits until the report dropdown exists, because the page
	/// renders before its report list arrives. The report is then chosen by its id as a string,
	/// which is how a select change arrives.
	/// </summary>
	async Task<IRenderedComponent<Reports>> OpenReport(string login, int reportId)
	{
		await SignInAs(login);
		var page = Render<Reports>();
		page.WaitForAssertion(() => page.Find("#ReportSelect"));
		await page.Find("#ReportSelect").ChangeAsync(new ChangeEventArgs { Value = reportId.ToString() });
		return page;
	}

	/// <summary>The storeroom's issues within the Issued Stock report's default dates</summary>
	List<string> IssuesInDefaultRange(int storeroomId)
	{
		// Report 80002 is Issued Stock, and parameter 3 is its from date, so this reads the same
		// default the page puts in #Param3.
		var report = Store.WebReports.Single(r => r.Id == 80002);
		var from = DateTime.Parse(report.WebReportParameters.Single(p => p.Id == 3).Default!);
		// Only Issue transactions of the given storeroom dated on or after the default from date
		// count, ordered by date, so the result lines up with the grid's row order and the CSV's
		// line order.
		return Store.Transactions
			.Where(t => t.StoreroomId == storeroomId && t.TransactionTypeId == (int)TransactionType.Issue && t.Date >= from)
			.OrderBy(t => t.Date)
			.Select(t => t.Product.ProductCode)
			.ToList();
	}

	[Fact]
	public async Task ManagerSeesThePublicReportsAndTheChosenReportsParametersWithTheirDefaults()
	{
		var page = await OpenReport("manager", 80002);

		var options = page.FindAll("#ReportSelect option").Select(o => o.TextContent).ToList();
		// The first option is the placeholder, and the manager's list stops at two reports: 80003
		// is not offered to a manager.
		Assert.Equal(new[] { "Select report...", "Storeroom Stock Take History", "Issued Stock" }, options);
		var defaults = Store.WebReports.Single(r => r.Id == 80002).WebReportParameters;
		// Parameter 3 shows its stored default, parameter 4 renders as a date input, and parameter
		// 5 is a checkbox that starts checked.
		Assert.Equal(defaults.Single(p => p.Id == 3).Default, page.Find("#Param3").GetAttribute("value"));
		Assert.Equal("date", page.Find("#Param4").GetAttribute("type"));
		Assert.True(page.Find("#Param5").HasAttribute("checked"));
	}

	[Fact]
	public async Task ManagerRunsIssuedStockAndSeesTheCurrentStoreroomsIssuesInTheGrid()
	{
		var page = await OpenReport("manager", 80002);

		await page.Find(".RunReport").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Contains("Sam Temp", page.Find(".ReportResults").TextContent));
		var titles = page.FindAll(".ReportResults th").Select(th => th.TextContent.Trim()).ToList();
		Assert.Contains("Issued To", titles);
		Assert.Contains("Returned Qty", titles);
		// The third cell of each row holds the product code, and empty cells are dropped so that
		// blank filler rows do not count; the codes must match the Store's issues for storeroom 1
		// in order.
		Assert.Equal(IssuesInDefaultRange(1), page.FindAll(".ReportResults tbody tr").Select(tr => tr.Children[2].TextContent).Where(c => c != "").ToList());
		Assert.NotNull(page.Find("#ItemsPerPage"));
	}

	[Fact]
	public async Task ManagerRunsStockTakeHistoryAndSeesTheCountedProductsWithTheirDifferences()
	{
		var page = await OpenReport("manager", 80001);

		await page.Find(".RunReport").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Contains("One missing", page.Find(".ReportResults").TextContent));
		var row = page.FindAll(".ReportResults tbody tr").Single(tr => tr.TextContent.Contains("SHIRT-WK-NAV-M"));
		// For this product the sixth to eighth cells read 6, 5 and -1, so the difference is the
		// second number minus the first.
		Assert.Equal(new[] { "6", "5", "-1" }, row.Children.Skip(5).Take(3).Select(td => td.TextContent));
		Assert.Equal(Store.StockTakes.Single().StockTakeProducts.Count, page.FindAll(".ReportResults tbody tr").Count(tr => tr.TextContent != ""));
	}

	[Fact]
	public async Task AChangedDateParameterNarrowsTheReport()
	{
		var page = await OpenReport("manager", 80002);

		// A from date of tomorrow lies after every issue, so the run must return no row with any
		// text.
		await page.Find("#Param3").ChangeAsync(new ChangeEventArgs { Value = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") });
		await page.Find(".RunReport").ClickAsync(new());

		page.WaitForAssertion(() => page.Find(".ReportResults"));
		Assert.DoesNotContain(page.FindAll(".ReportResults tbody tr"), tr => tr.TextContent != "");
	}

	[Fact]
	public async Task CreateCsvDownloadsTheSameRowsAsReportCsv()
	{
		var page = await OpenReport("manager", 80002);

		await page.Find(".CreateCsv").ClickAsync(new());

		// VerifyInvoke fails unless the page made the download call; its first argument is the
		// file's bytes and its second is the file name.
		var download = JSInterop.VerifyInvoke("downloadFileFromByteArray");
		Assert.Equal("report.csv", download.Arguments[1]);
		// TrimEnd drops the final line break so that splitting on CRLF leaves no empty last line.
		var lines = Encoding.UTF8.GetString((byte[])download.Arguments[0]!).TrimEnd().Split("\r\n");
		Assert.StartsWith("Date,Storeroom,Product_Code,Description,Qty,Issued_To,Workpack,Manager,Returned_Qty", lines[0]);
		// The product code is the third comma-separated field, so this holds only while the Date
		// and Storeroom values contain no comma.
		Assert.Equal(IssuesInDefaultRange(1), lines.Skip(1).Select(l => l.Split(',')[2]).ToList());
	}

	[Fact]
	public async Task AdminSeesEveryReportAndNarrowsItToTheChosenCustomerAndStoreroom()
	{
		// Report 80003 is missing from the manager's list, yet an admin finds it in the dropdown.
		var page = await OpenReport("admin", 80003);
		Assert.Contains("Stock Levels By Customer", page.Find("#ReportSelect").TextContent);

		// Customer and storeroom are chosen as on the storeroom selection page: type into the
		// typeahead, pick the match, then choose storeroom 2 once its options have loaded.
		await page.Find("#CustomerSelect").InputAsync(new ChangeEventArgs { Value = "acme" });
		await Eventually(page, () => Assert.Contains("Acme Field Services", page.Find(".AutoCompleteList").TextContent));
		await page.Find(".AutoCompleteItem").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("North Site", page.Find("#StoreroomSelect").TextContent));
		await page.Find("#StoreroomSelect").ChangeAsync(new ChangeEventArgs { Value = "2" });
		await page.Find(".RunReport").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Contains("Current Qty", page.Find(".ReportResults").TextContent));
		var rows = page.FindAll(".ReportResults tbody tr").Where(tr => tr.TextContent != "").ToList();
		// The report is narrowed to storeroom 2, so it shows one row per stock line the Store
		// holds there.
		Assert.Equal(Store.StoreroomStocks(2).Count, rows.Count);
		Assert.All(rows, tr => Assert.Equal("North Site Storeroom", tr.Children[1].TextContent));
	}

	/// <summary>
	/// Id -1 does not exist and 80003 is admin-only; either way the page shows its own error
	/// heading followed by the server's reason.
	/// </summary>
	[Theory]
	[InlineData("manager", -1, "There is no report -1.")]
	[InlineData("manager", 80003, "Only an administrator may run the report Stock Levels By Customer.")]
	public async Task RunReportRefusedShowsTheServersReason(string login, int reportId, string reason)
	{
		var page = await OpenReport(login, reportId);

		await page.Find(".RunReport").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Contains("Error running report", page.Find(".alert-danger").TextContent));
		Assert.Contains(reason, page.Find(".alert-danger").TextContent);
	}
}
