/*
 * Exercises the four older issue and return pages against the in-memory Store after sign-in,
 * checking alert text, stock quantities and the transactions that are recorded. The helpers find
 * elements by class and visible text and fire events inside InvokeAsync, so a rerender between the
 * lookup and the event cannot hand them a stale element. Alerts collects the alert calls made
 * through JSInterop in call order, and confirm answers are set up before the action that asks.
 * NewTransactions treats ids above 10 as the ones a test created, so an empty or single result
 * shows how many transactions an action wrote.
 */
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using TellaZa.Common.Bto.IssueStockReturnStock;
using TellaZa.Common.Dto;
using TellaZa.Common.Enums;
using TellaZa.Web.Client.Layout;
using TellaZa.Web.Client.Pages;

namespace TellaZa.Web.Client.Tests;

/// <summary>The older issue and return pages: /issuestock, /issuestockworkpack, /returnstock, /returnstockworkpack</summary>
public class IssueReturnLegacyTests : PortalTest
{
	/// <summary>The element of that class whose text holds <paramref name="text"/></summary>
	static IElement Item<T>(IRenderedComponent<T> cut, string selector, string text) where T : IComponent =>
		cut.FindAll(selector).Single(e => e.TextContent.Contains(text));

	// The page may render again between finding an element and triggering its event: find and trigger on the renderer's thread

	/// <summary>Opens the variants of the product row with that super product code</summary>
	static Task Expand<T>(IRenderedComponent<T> cut, string code) where T : IComponent =>
		cut.InvokeAsync(() => cut.FindAll("div.d-flex.border-bottom").Single(r => r.Children[0].TextContent.Trim() == "Super Product Code: " + code)
			.QuerySelector("button")!.ClickAsync(new()));

	/// <summary>Clicks the first element of that class whose text holds all <paramref name="texts"/></summary>
	static Task Pick<T>(IRenderedComponent<T> cut, string selector, params string[] texts) where T : IComponent =>
		cut.InvokeAsync(() => cut.FindAll(selector).First(e => texts.All(e.TextContent.Contains)).ClickAsync(new()));

	/// <summary>
	/// Sends a change event with a string value; quantity and comment fields are both filled this
	/// way.
	/// </summary>
	static Task Enter<T>(IRenderedComponent<T> cut, string selector, string value) where T : IComponent =>
		cut.InvokeAsync(() => cut.Find(selector).ChangeAsync(new ChangeEventArgs { Value = value }));

	/// <summary>
	/// Unlike the exact match in InventoryTests, this picks the first button whose text only
	/// contains the given text.
	/// </summary>
	static Task Click<T>(IRenderedComponent<T> cut, string text) where T : IComponent => Pick(cut, "button", text);

	/// <summary>
	/// Types into the search box, waits until the suggestions list the name, and then clicks that
	/// suggestion.
	/// </summary>
	async Task PickTeamMember<T>(IRenderedComponent<T> cut, string search, string name) where T : IComponent
	{
		await cut.InvokeAsync(() => cut.Find("#teamMemberSearch").InputAsync(new ChangeEventArgs { Value = search }));
		await Eventually(cut, () => Assert.Contains(name, cut.Find(".autocomplete-items").TextContent));
		await Pick(cut, ".autocomplete-items div", name);
	}

	List<string> Alerts => JSInterop.Invocations["alert"].Select(i => (string)i.Arguments[0]!).ToList();

	/// <summary>
	/// Current quantity of a product at storeroom 1; the null-forgiving operator assumes the stock
	/// row exists.
	/// </summary>
	int Qty(int productId) => Store.FindStock(1, productId)!.CurrentQty;

	List<Transaction> NewTransactions() => Store.Transactions.Where(t => t.Id > 10).ToList();

	// ---- Issue stock to anyone (/issuestock) ----

	[Fact]
	public async Task IssueStockIssuesThePickedVariantAndShowsTheLowerStock()
	{
		await SignInAs("manager");
		var page = Render<IssueStock>();
		page.WaitForAssertion(() => Assert.Contains("Work Shirt", page.Markup));
		Assert.Contains("WP-FIELD", page.Markup);

		await Expand(page, "SHIRT-WK");
		// Once expanded, each variant shows its colour and size.
		Assert.Contains("Colour: Navy; Size: S", Item(page, ".ProductSelector", "SHIRT-WK-NAV-S").TextContent);
		await Pick(page, ".ProductSelector", "SHIRT-WK-NAV-S");
		await Enter(page, "#quantity", "2");
		await Enter(page, "#comment", "Visitor");
		await Click(page, "Issue Stock");

		Assert.Equal("Issued 2.", Alerts.Last());
		// The issue of 2 takes SHIRT-WK-NAV-S from 6 down to 4.
		Assert.Equal(4, Qty(101));
		var issue = Assert.Single(NewTransactions());
		// The issue is recorded with the quantity, the comment and the Issue transaction type.
		Assert.Equal((101, 2, "Visitor", (int)TransactionType.Issue), (issue.ProductId, issue.Qty, issue.Comment, issue.TransactionTypeId));
		// The list reloads after an issue, so the row is expanded again to read the new stock
		// level.
		await Expand(page, "SHIRT-WK");
		Assert.Contains("Stock Level: 4", Item(page, ".ProductSelector", "SHIRT-WK-NAV-S").TextContent);
	}

	[Fact]
	public async Task IssueStockShowsTheRefusalOfMoreThanTheStockAndIssuesNothing()
	{
		await SignInAs("manager");
		var page = Render<IssueStock>();
		page.WaitForAssertion(() => Assert.Contains("Baseball Cap", page.Markup));
		await Expand(page, "CAP-01");
		await Pick(page, ".ProductSelector", "CAP-01");
		await Enter(page, "#quantity", "8");
		await Click(page, "Issue Stock");

		// Asking for 8 when 7 are in stock is refused with this message, leaving the quantity at 7
		// and recording nothing.
		Assert.Equal("Not enough stock: 7 of CAP-01 in stock, 8 asked for.", Alerts.Last());
		Assert.Equal(7, Qty(131));
		Assert.Empty(NewTransactions());
	}

	[Fact]
	public async Task IssueStockFollowsAStoreroomSwitchAndIssuesThePickOnceAsTheManagerThere()
	{
		await SignInAs("manager");
		var menu = Render<NavMenu>();
		var page = Render<IssueStock>();
		page.WaitForAssertion(() => Assert.Contains("Baseball Cap", page.Markup));
		menu.WaitForAssertion(() => menu.Find("#storeroomDropdown"));

		// Switching storerooms in the menu dropdown makes the open page reload for storeroom 2.
		await menu.InvokeAsync(() => menu.Find("#storeroomDropdown").ChangeAsync(new ChangeEventArgs { Value = "2" }));

		page.WaitForAssertion(() => Assert.DoesNotContain("Baseball Cap", page.Markup));   // North Site has no caps
		await Expand(page, "HVV-01");
		await Pick(page, ".ProductSelector", "HVV-01");
		await Click(page, "Issue Stock");
		await Click(page, "Issue Stock");   // the list came again: nothing is picked now

		var issue = Assert.Single(NewTransactions());
		// The issue belongs to storeroom 2 and records manager id 2, the manager of that
		// storeroom.
		Assert.Equal((2, 130, 2), (issue.StoreroomId, issue.ProductId, issue.StoreroomManagerId));
	}

	[Theory]
	[InlineData(3, "This storeroom has no product allocated")]
	[InlineData(2, "This storeroom has product in stock but all Qty is 0!")]
	public async Task IssueStockAlertsAStoreroomWithoutProductsOrWithNothingInStock(int storeroomId, string alert)
	{
		// Storeroom 3 has no products, while storeroom 2 has its stock zeroed here, giving the two
		// alerts.
		await SignInAs("admin", storeroomId);
		Store.StoreroomStocks(2).ForEach(s => s.CurrentQty = 0);
		var page = Render<IssueStock>();
		page.WaitForAssertion(() => Assert.Contains(Alerts, a => a.StartsWith(alert)));
	}

	// ---- Issue stock to a team member (/issuestockworkpack) ----

	[Fact]
	public async Task IssueStockWorkpackIssuesToTheTeamMemberAndCountsItAsUsed()
	{
		await SignInAs("manager");
		var page = Render<IssueStockWorkpack>();
		await page.InvokeAsync(() => page.Find("#teamMemberSearch").InputAsync(new ChangeEventArgs { Value = "ali" }));
		// Whitespace runs are collapsed because the suggestion text spans several elements.
		await Eventually(page, () => Assert.Contains("Alice Anders has Workpack has Items in Storeroom ready for Issue",
			Regex.Replace(page.Find(".autocomplete-items").TextContent, @"\s+", " ")));
		await Pick(page, ".autocomplete-items div", "Alice Anders");
		page.WaitForAssertion(() => Assert.Contains("Hi-Vis Vest", page.Markup));

		await Expand(page, "SHIRT-WK");
		// A workpack variant that the storeroom does not stock is marked instead of offered.
		Assert.Contains("Prod not in Storeroom", Item(page, ".ProductSelector", "SHIRT-WK-KHA-L").TextContent);
		var shirt = Item(page, ".ProductSelector", "SHIRT-WK-NAV-S").TextContent;
		// Before the issue, 2 of the budget of 5 have been used and 6 are in stock; issuing 2
		// raises the used count to 4.
		Assert.Contains("Used 2; Budget: 5", shirt);
		Assert.Contains("Stock Level: 6", shirt);
		await Pick(page, ".ProductSelector", "SHIRT-WK-NAV-S");
		await Enter(page, "#quantity", "2");
		await Click(page, "Issue Stock");

		Assert.Equal("Issued 2.", Alerts.Last());
		Assert.Equal(4, Qty(101));
		var issue = Assert.Single(NewTransactions());
		// The issue is tied to workpack 1 and to workpack user 1.
		Assert.Equal((101, 2, 1, 1), (issue.ProductId, issue.Qty, issue.WorkpackId, issue.WorkpackUserId));
		await Expand(page, "SHIRT-WK");
		Assert.Contains("Used 4; Budget: 5", Item(page, ".ProductSelector", "SHIRT-WK-NAV-S").TextContent);
	}

	[Fact]
	public async Task IssueStockWorkpackIssuesNothingPickedForTheLastTeamMemberAndIssuesAsTheManagerThere()
	{
		await SignInAs("manager", 2);
		var page = Render<IssueStockWorkpack>();
		await PickTeamMember(page, "ali", "Alice Anders");
		await Expand(page, "HVV-01");
		await Pick(page, ".ProductSelector", "HVV-01");
		// Picking another team member clears the earlier pick, so the next Issue Stock writes
		// nothing.
		await PickTeamMember(page, "chen", "Charlie Chen");

		await Click(page, "Issue Stock");
		Assert.Empty(NewTransactions());

		await Expand(page, "HVV-01");
		await Pick(page, ".ProductSelector", "HVV-01");
		await Click(page, "Issue Stock");
		var issue = Assert.Single(NewTransactions());
		// The second pick issues to user 3, with manager id 2 for storeroom 2.
		Assert.Equal((130, 3, 2), (issue.ProductId, issue.WorkpackUserId, issue.StoreroomManagerId));
	}

	[Fact]
	public async Task IssueStockWorkpackAsksBeforeIssuingOverBudgetAndCancelIssuesNothing()
	{
		await SignInAs("manager");
		// One cap is issued in advance so this user's use reaches the budget of 2, and stock drops
		// from 7 to 6.
		Store.IssueStock(new IssueStockInfo { StoreroomId = 1, ProductId = 131, Qty = 1, WorkpackId = 1, WorkpackUserId = 3, Date = DateTime.Now });
		var confirm = JSInterop.Setup<bool>("confirm", _ => true);
		// The confirm is answered false, so only the advance issue exists afterwards.
		confirm.SetResult(false);
		var page = Render<IssueStockWorkpack>();
		await PickTeamMember(page, "chen", "Charlie Chen");
		page.WaitForAssertion(() => Assert.Contains("Baseball Cap", page.Markup));
		await Expand(page, "CAP-01");
		Assert.Contains("Used 2; Budget: 2", Item(page, ".ProductSelector", "CAP-01").TextContent);
		await Pick(page, ".ProductSelector", "CAP-01");
		await Click(page, "Issue Stock");

		// Issuing over budget asks for confirmation once.
		Assert.Contains("budget is used up", (string)Assert.Single(confirm.Invocations).Arguments[0]!);
		Assert.Equal(6, Qty(131));
		Assert.Single(NewTransactions());
	}

	// ---- Return stock from anyone (/returnstock) ----

	[Fact]
	public async Task ReturnStockReturnsAWholeIssueWhichThenCanNoLongerBePicked()
	{
		await SignInAs("manager");
		var page = Render<ReturnStock>();
		page.WaitForAssertion(() => Assert.Contains("HVV-01", page.Markup));
		var line = Item(page, ".ProductSelector", "HVV-01").TextContent;
		Assert.Contains("Approved Manager: Morgan Manager", line);
		Assert.Contains("Status: Issued", line);
		// Only issues to anyone are listed, so a cap issued to a team member does not appear.
		Assert.DoesNotContain("CAP-01", page.Markup);   // issued to a team member

		await Pick(page, ".ProductSelector", "HVV-01");
		// The quantity defaults to what is still returnable on the issue, here 1.
		Assert.Equal("1", page.Find("#quantity").GetAttribute("value"));
		await Click(page, "Return Stock");

		Assert.Equal("Returned 1.", Alerts.Last());
		Assert.Equal(21, Qty(130));
		var back = Assert.Single(NewTransactions());
		// The return links back to issue 5 and brings stock from 20 to 21.
		Assert.Equal((TransactionType.Return, 5, 1), ((TransactionType)back.TransactionTypeId, back.RelatedTransactionId, back.Qty));
		// A fully returned issue stays listed with a disabled class, and clicking it selects
		// nothing.
		var returned = page.FindAll(".ProductSelector").Single(e => e.TextContent.Contains("HVV-01") && e.TextContent.Contains("IssuedThenReturned"));
		Assert.Contains("disabled", returned.ClassName);
		await Pick(page, ".ProductSelector", "HVV-01", "IssuedThenReturned");
		Assert.Empty(page.FindAll(".ProductSelector.selected"));
	}

	[Fact]
	public async Task ReturnStockShowsTheRefusalOfMoreThanIsReturnable()
	{
		await SignInAs("manager");
		var page = Render<ReturnStock>();
		page.WaitForAssertion(() => Assert.Contains("SHIRT-WK-NAV-S", page.Markup));
		// Both texts are needed because the same variant can appear on more than one issue line.
		await Pick(page, ".ProductSelector", "SHIRT-WK-NAV-S", "Status: Issued");
		await Enter(page, "#quantity", "3");
		await Click(page, "Return Stock");

		// Only 2 were issued, so asking to return 3 is refused and stock stays at 6.
		Assert.Equal("Only 2 of the 2 issued can still be returned.", Alerts.Last());
		Assert.Equal(6, Qty(101));
		Assert.Empty(NewTransactions());
	}

	[Fact]
	public async Task ReturnStockAlertsAStoreroomWithoutIssuesToAnyone()
	{
		await SignInAs("manager", 2);
		// Storeroom 2 has no anonymous issues, so the page alerts as soon as it loads.
		Render<ReturnStock>().WaitForAssertion(() => Assert.Contains(Alerts, a => a.StartsWith("In this Storeroom, no previous Issue Stock to Anonymous User")));
	}

	// ---- Return stock from a team member (/returnstockworkpack) ----

	[Fact]
	public async Task ReturnStockWorkpackReturnsTheRestOfATeamMembersIssue()
	{
		await SignInAs("manager");
		var page = Render<ReturnStockWorkpack>();
		// The search "and" matches the team member's surname.
		await PickTeamMember(page, "and", "Alice Anders");
		page.WaitForAssertion(() => Assert.Contains("SHIRT-WK-NAV-M", page.Markup));
		var issue = page.FindAll(".ProductSelector").Single(e => e.TextContent.Contains("SHIRT-WK-NAV-M") && e.TextContent.Contains("Status: Issued"));
		Assert.Contains("Assignee: Alice Anders", issue.TextContent);
		Assert.Contains("Navy; M", issue.TextContent);

		await Pick(page, ".ProductSelector", "SHIRT-WK-NAV-M", "Status: Issued");
		// The quantity is left at its default, so the whole remaining 2 is returned and stock goes
		// from 2 to 4.
		await Click(page, "Return Stock");

		Assert.Equal("Returned 2.", Alerts.Last());
		Assert.Equal(4, Qty(102));
		var back = Assert.Single(NewTransactions());
		// The return links to issue 3 and carries the same workpack and workpack user as that
		// issue.
		Assert.Equal((3, 2, 1, 1), (back.RelatedTransactionId, back.Qty, back.WorkpackId, back.WorkpackUserId));
		Assert.Contains(page.FindAll(".ProductSelector.disabled"), e => e.TextContent.Contains("SHIRT-WK-NAV-M") && e.TextContent.Contains("IssuedThenReturned"));
	}
}
