/*
 * Drives the stock issue and return pages through their rendered markup, then checks both what the
 * page shows and what changed in the Store: stock quantities and the transactions written. The
 * static helpers find a line by CSS selector and visible text, type a quantity into it, or press a
 * button by its label. Qty reads storeroom 1's stock, and NewTransactions keeps only rows whose Id
 * is above the seeded count. MudDialogProvider and MudPopoverProvider are rendered before the page
 * so that its dialogs and autocomplete lists appear in their markup.
 */
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using TellaZa.Common.Bto;
using TellaZa.Common.Dto;
using TellaZa.Common.Enums;
using TellaZa.Web.Client.Components;
using TellaZa.Web.Client.Pages;

namespace TellaZa.Web.Client.Tests;

/// <summary>Issue stock (free and by workpack) and return stock (from anyone and from a team member)</summary>
public class IssueReturnTests : PortalTest
{
	/// <summary>
	/// Single throws when no element, or more than one, contains the text, so the text must pick
	/// out exactly one line; "HVV-01" works only while no other line's text includes it.
	/// </summary>
	static IElement Line<T>(IRenderedComponent<T> cut, string selector, string text) where T : IComponent =>
		cut.FindAll(selector).Single(e => e.TextContent.Contains(text));

	/// <summary>
	/// Takes the first input inside the one matching line and raises a change event with the
	/// quantity as a string, so 3 arrives as "3". The null-forgiving operator means a line without
	/// an input throws rather than skipping.
	/// </summary>
	static Task EnterQty<T>(IRenderedComponent<T> cut, string selector, string text, int qty) where T : IComponent =>
		cut.FindAll(selector).Single(e => e.TextContent.Contains(text)).QuerySelector("input")!
			.ChangeAsync(new ChangeEventArgs { Value = qty.ToString() });

	/// <summary>
	/// Matches the trimmed label exactly and awaits the click's handler. That suits buttons whose
	/// handler returns on its own; page buttons that open a dialog and wait for its result go
	/// through Open instead.
	/// </summary>
	static Task Click<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
		cut.FindAll("button").First(b => b.TextContent.Trim() == text).ClickAsync(new());

	/// <summary>Clicks the page's button that opens a dialog, without waiting for the page to get the dialog's result</summary>
	static void Open<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
		page.FindAll("button").First(b => b.TextContent.Trim() == text).Click();

	/// <summary>
	/// Always reads storeroom 1, and throws if that storeroom has no stock row for the product.
	/// </summary>
	int Qty(int productId) => Store.FindStock(1, productId)!.CurrentQty;

	/// <summary>
	/// Any transaction with an Id above the seeded count is taken to be written by the test, so
	/// with the default of 10 these are Ids 11 onward, in Store order. Tests that compare sequences
	/// depend on that order.
	/// </summary>
	List<Transaction> NewTransactions(int seeded = 10) => Store.Transactions.Where(t => t.Id > seeded).ToList();

	/// <summary>Types into the page's MudAutocomplete and picks the item showing <paramref name="item"/></summary>
	async Task PickTeamMember<T>(IRenderedComponent<T> page, IRenderedComponent<MudPopoverProvider> popovers, string search, string item) where T : IComponent
	{
		// InputAsync raises an input event rather than a change event, which is what makes the
		// autocomplete search while typing.
		await page.Find(".mud-autocomplete input").InputAsync(new ChangeEventArgs { Value = search });
		// The result list renders after the search finishes, so this polls the popover markup
		// until the item shows.
		await Eventually(popovers, () => Assert.Contains(item, popovers.Markup));
		// The items live in the popover provider's markup, not the page's, so they are looked up
		// there.
		await popovers.FindAll(".mud-list-item").First(li => li.TextContent.Contains(item)).ClickAsync(new());
	}

	// ---- Issue stock (/issuestockmud) ----

	[Fact]
	public async Task IssueStockIssuesTheEnteredQuantitiesToTheNamedPerson()
	{
		await SignInAs("manager");
		var dialogs = Render<MudDialogProvider>();
		var page = Render<IssueStockMud>();
		// Waits for the product list to load before touching any line.
		page.WaitForAssertion(() => Assert.Contains("Work Shirt", page.Markup));
		Assert.Contains("20 in stock", Line(page, ".ProdIssue", "HVV-01").TextContent);

		// The first input control on this page is the issue-to name field.
		await page.Find(".mud-input-control input").ChangeAsync(new ChangeEventArgs { Value = "Pat Visitor" });
		await EnterQty(page, ".ProdIssue", "HVV-01", 3);
		// The Work Shirt group starts collapsed, and its size lines only exist in the markup after
		// its collapse button is pressed.
		await page.FindAll(".ProdIssueGroup").Single(g => g.TextContent.Contains("Work Shirt")).QuerySelector(".CollapseButton")!.ClickAsync(new());
		Assert.Contains("6 in stock", Line(page, ".ProdIssue", "SHIRT-WK-NAV-S").TextContent);
		await EnterQty(page, ".ProdIssue", "SHIRT-WK-NAV-S", 2);
		// Opened without awaiting, because the page's handler waits on the dialog that Confirm and
		// Close drive below.
		Open(page, "Issue Stock");
		dialogs.WaitForAssertion(() => Assert.Contains("Issue Stock to Pat Visitor", dialogs.Markup));
		await Click(dialogs, "Confirm");

		// The action button changing to Close marks the end of the issue request.
		dialogs.WaitForAssertion(() => Assert.Equal("Close", dialogs.Find(".mud-dialog-actions button").TextContent.Trim()));
		// One success marker for each of the two lines issued.
		Assert.Equal(2, dialogs.FindAll(".mud-success-text").Count);
		// HVV-01 is product 130 and goes from 20 to 17; SHIRT-WK-NAV-S is product 101 and goes
		// from 6 to 4.
		Assert.Equal(17, Qty(130));
		Assert.Equal(4, Qty(101));
		// Every new row records the person's name, storeroom manager 1, login 2 and the Issue
		// type.
		Assert.All(NewTransactions(), t => Assert.Equal(("Pat Visitor", 1, 2, (int)TransactionType.Issue), (t.IssueTo, t.StoreroomManagerId, t.LoginId, t.TransactionTypeId)));
		Assert.Equal(new[] { (130, 3), (101, 2) }, NewTransactions().Select(t => (t.ProductId, t.Qty)));
		await Click(dialogs, "Close");

		// After Close the page reloads its stock, showing 17 and resetting the entered quantity to
		// 0.
		page.WaitForAssertion(() => Assert.Contains("17 in stock", Line(page, ".ProdIssue", "HVV-01").TextContent));
		Assert.Equal("0", Line(page, ".ProdIssue", "HVV-01").QuerySelector("input")!.GetAttribute("value"));
	}

	[Fact]
	public async Task IssuingMoreThanTheStockIsRefusedAndRetryRetriesOnlyTheFailedLines()
	{
		await SignInAs("manager");
		var dialogs = Render<MudDialogProvider>();
		var page = Render<IssueStockMud>();
		page.WaitForAssertion(() => Assert.Contains("CAP-01", page.Markup));
		await EnterQty(page, ".ProdIssue", "HVV-01", 8);   // 20 in stock
		await EnterQty(page, ".ProdIssue", "CAP-01", 5);   // 7 in stock, but another issue takes 3 first
		await page.FindAll(".ProdIssueGroup").Single(g => g.TextContent.Contains("Work Shirt")).QuerySelector(".CollapseButton")!.ClickAsync(new());
		await EnterQty(page, ".ProdIssue", "SHIRT-WK-NAV-M", 3);   // 2 in stock
		// Product 131 is CAP-01; lowering it from 7 to 4 after the quantity is entered plays the
		// part of the other issue in the comment above.
		Store.FindStock(1, 131)!.CurrentQty = 4;
		Open(page, "Issue Stock");
		await Click(dialogs, "Confirm");

		// Retry appears in place of Close when any line failed.
		dialogs.WaitForAssertion(() => Assert.Contains("Retry", dialogs.Find(".mud-dialog-actions").TextContent));
		Assert.Contains("Not enough stock available", Line(dialogs, ".ProdMod", "SHIRT-WK-NAV-M").TextContent);
		// The server's own reason carries the numbers: 4 in stock against 5 asked.
		Assert.Contains("Not enough stock: 4 of CAP-01 in stock, 5 asked for.", Line(dialogs, ".ProdMod", "CAP-01").TextContent);
		// Only HVV-01 went through (20 − 8 = 12); CAP-01 stays at 4 and SHIRT-WK-NAV-M (product
		// 102) stays at 2.
		Assert.Equal((12, 4, 2), (Qty(130), Qty(131), Qty(102)));

		// Putting CAP-01 back to 7 lets the retried 5 succeed, leaving 2.
		Store.FindStock(1, 131)!.CurrentQty = 7;
		await Click(dialogs, "Retry");

		dialogs.WaitForAssertion(() => Assert.DoesNotContain("Not enough stock:", dialogs.Markup));
		Assert.Contains("Not enough stock available", Line(dialogs, ".ProdMod", "SHIRT-WK-NAV-M").TextContent);
		// HVV-01 still reads 12, which shows the retry did not send the line that had already
		// succeeded.
		Assert.Equal((12, 2, 2), (Qty(130), Qty(131), Qty(102)));
		// Exactly two issue rows, HVV-01 from the first attempt and CAP-01 from the retry.
		Assert.Equal(new[] { (130, 8), (131, 5) }, NewTransactions().Select(t => (t.ProductId, t.Qty)));
	}

	[Fact]
	public async Task IssueAndReturnOfLessThanOneAreRefusedByTheServer()
	{
		await SignInAs("manager");
		var dialogs = Render<MudDialogProvider>();
		// The confirm dialogs are opened straight from IDialogService so that they can be given
		// quantities of 0 and -1 without going through the pages.
		var dialogService = Services.GetRequiredService<IDialogService>();
		// Stands in for CAP-01 with the same Id, code and quantity as storeroom 1's stock.
		var cap = new Product { Id = 131, ProductCode = "CAP-01", Stock = new Stock { CurrentQty = 7 } };
		var issue = Store.FindTransaction(1)!;
		// Id 1 and the product of stored transaction 1 tie this return to the issue of 2
		// SHIRT-WK-NAV-S used by the return tests below.
		var issued = new Transaction { Id = 1, TransactionTypeId = 1, Qty = 2, Product = issue.Product };

		// InvokeAsync runs ShowAsync on the renderer's dispatcher, as component calls require.
		await dialogs.InvokeAsync(() => dialogService.ShowAsync<IssueStockConfirmDialog>("", new DialogParameters { { "IssueTo", "Pat" }, { "ProductQtys", new Dictionary<Product, int> { [cap] = 0 } } }));
		await Click(dialogs, "Confirm");
		dialogs.WaitForAssertion(() => Assert.Contains("The quantity to issue must be at least 1.", dialogs.Markup));
		await Click(dialogs, "Close");
		await dialogs.InvokeAsync(() => dialogService.ShowAsync<ReturnStockConfirmDialog>("", new DialogParameters { { "ReturnQtys", new Dictionary<Transaction, int> { [issued] = -1 } } }));
		await Click(dialogs, "Confirm");

		dialogs.WaitForAssertion(() => Assert.Contains("The quantity to return must be at least 1.", dialogs.Markup));
		// CAP-01 is still 7 and SHIRT-WK-NAV-S still 6, so neither refused request touched stock.
		Assert.Equal((7, 6), (Qty(131), Qty(101)));
		Assert.Empty(NewTransactions());
	}

	// ---- Issue stock to a team member by workpack (/issuestockworkpackmud) ----

	[Fact]
	public async Task IssueByWorkpackRecordsTheIssueAgainstTheMemberAndTheUsageRises()
	{
		await SignInAs("manager");
		var popovers = Render<MudPopoverProvider>();
		var dialogs = Render<MudDialogProvider>();
		var page = Render<IssueStockWorkpackMud>();

		// The list item label carries the member's workpack code.
		await PickTeamMember(page, popovers, "ali", "Alice Anders (WP-FIELD)");
		page.WaitForAssertion(() => Assert.Contains("Alice Anders • Field crew", page.Markup));
		// The page shows only the member's workpack products: four of them, without Office Polo.
		Assert.Contains("WP-FIELD Field crew (4 Products)", page.Markup);
		Assert.DoesNotContain("Office Polo", page.Markup);
		// A function rather than a variable, because each render replaces the elements and a held
		// reference would go stale.
		var shirt = () => page.FindAll(".ProdIssueGroup").Single(g => g.TextContent.Contains("Work Shirt"));
		// Reads the usage before issuing, e.g. "2 of 5 used this year" gives 2, so 3 is expected
		// afterwards.
		int usedBefore = int.Parse(Regex.Match(shirt().TextContent, @"(\d+) of 5 used this year").Groups[1].Value);
		await shirt().QuerySelector(".CollapseButton")!.ClickAsync(new());
		await EnterQty(page, ".ProdIssue", "SHIRT-WK-NAV-S", 1);
		Open(page, "Issue Stock");
		dialogs.WaitForAssertion(() => Assert.Contains("Issue Stock to Alice Anders", dialogs.Markup));
		await Click(dialogs, "Confirm");
		dialogs.WaitForAssertion(() => Assert.Contains("Close", dialogs.Find(".mud-dialog-actions").TextContent));
		await Click(dialogs, "Close");

		await Eventually(page, () => Assert.Contains($"{usedBefore + 1} of 5 used this year", shirt().TextContent));
		var t = Assert.Single(NewTransactions());
		// Product 101 (SHIRT-WK-NAV-S), quantity 1, charged to workpack user 1 and workpack 1,
		// with the member's name as IssueTo.
		Assert.Equal((101, 1, 1, 1, "Alice Anders"), (t.ProductId, t.Qty, t.WorkpackUserId, t.WorkpackId, t.IssueTo));
		// 6 − 1 = 5.
		Assert.Equal(5, Qty(101));
	}

	[Fact]
	public async Task AMemberWithoutWorkpacksIsIssuedWithoutWorkpackAndWarnedThatUsageIsNotTracked()
	{
		await SignInAs("manager");
		var popovers = Render<MudPopoverProvider>();
		var page = Render<IssueStockWorkpackMud>();

		await PickTeamMember(page, popovers, "dana", "Dana Dunn (No Workpacks)");

		// A member with no workpack gets a header without a workpack name, a warning, the full
		// product list including Office Polo, and no usage counters.
		page.WaitForAssertion(() => Assert.Contains("Dana Dunn • No Workpack", page.Markup));
		Assert.Contains("Budget Usage will not be tracked", page.Markup);
		Assert.Contains("Office Polo", page.Markup);
		Assert.DoesNotContain("used this year", page.Markup);
	}

	[Fact]
	public async Task AddTeamMemberFromAnUnmatchedSearchAddsAndSelectsThem()
	{
		await SignInAs("manager");
		var popovers = Render<MudPopoverProvider>();
		var dialogs = Render<MudDialogProvider>();
		var snackbars = Render<MudSnackbarProvider>();
		var page = Render<IssueStockWorkpackMud>();
		await page.Find(".mud-autocomplete input").InputAsync(new ChangeEventArgs { Value = "Zed Zulu" });
		// An unmatched search shows the empty message together with the Add Team Member... item.
		await Eventually(popovers, () => Assert.Contains("No team members found", popovers.Markup));

		// Clicked without awaiting, because its handler opens a dialog and waits on it.
		popovers.FindAll(".mud-list-item").Single(li => li.TextContent.Contains("Add Team Member...")).Click();
		await Eventually(dialogs, () => Assert.Contains("Add New Team Member", dialogs.Markup));
		// The searched text "Zed Zulu" is split into the first and last name fields of the new
		// member dialog.
		var names = dialogs.FindAll(".mud-dialog input").Take(2).Select(i => i.GetAttribute("value"));
		Assert.Equal(new[] { "Zed", "Zulu" }, names);
		// The last select in the dialog is the workpack picker; clicking it opens its list in the
		// popover provider.
		await dialogs.FindAll(".mud-input-control.mud-select").Last().ClickAsync(new());
		await Eventually(popovers, () => Assert.Contains("[WP-OFFICE] Office staff", popovers.Markup));
		await popovers.FindAll(".mud-list-item").Single(li => li.TextContent.Contains("[WP-OFFICE] Office staff")).ClickAsync(new());
		await Click(dialogs, "Save");

		// After Save, the page selects the new member and shows the chosen workpack's name.
		await Eventually(page, () => Assert.Contains("Zed Zulu • Office staff", page.Markup));
		Assert.Contains("Team Member 'Zed Zulu' added and assigned to workpack 'WP-OFFICE'", snackbars.Markup);
		// The new member is appended last, under customer 1, with WP-OFFICE as its only workpack.
		var added = Store.TeamMembers.Last();
		Assert.Equal(("Zed", "Zulu", 1, "WP-OFFICE"), (added.FirstName, added.LastName, added.CustomerId, Assert.Single(added.Workpacks).Code));
		Assert.Contains("Office Polo", page.Markup);
	}

	// ---- Return stock (/returnstockmud) ----

	[Fact]
	public async Task ReturnStockReturnsTwoIssuesAndTheHistoryShowsWhatCameBack()
	{
		await SignInAs("manager");
		var dialogs = Render<MudDialogProvider>();
		var page = Render<ReturnStockMud>();
		// Six issues are listed to begin with.
		page.WaitForAssertion(() => Assert.Equal(6, page.FindAll(".ProdReturn").Count));
		Assert.Contains("CAP-01", page.Find(".ProdReturn").TextContent);   // newest first

		// The first input control here is the search filter; typing into it narrows the list at
		// once, without a server call being awaited.
		await page.Find(".mud-input-control input").InputAsync(new ChangeEventArgs { Value = "zzz" });
		Assert.Contains("No matching stock issues found", page.Markup);
		// "sam" leaves only the SHIRT-WK-NAV-S issue.
		await page.Find(".mud-input-control input").InputAsync(new ChangeEventArgs { Value = "sam" });
		Assert.Contains("SHIRT-WK-NAV-S", Assert.Single(page.FindAll(".ProdReturn")).TextContent);
		// A quantity entered while the list is filtered is kept after the filter is cleared, so
		// both lines are returned together.
		await EnterQty(page, ".ProdReturn", "SHIRT-WK-NAV-S", 1);
		await page.Find(".mud-input-control input").InputAsync(new ChangeEventArgs { Value = "" });
		await EnterQty(page, ".ProdReturn", "HVV-01", 1);
		Open(page, "Return Stock");
		dialogs.WaitForAssertion(() => Assert.Contains("Return Stock to Storeroom", dialogs.Markup));
		await Click(dialogs, "Confirm");
		dialogs.WaitForAssertion(() => Assert.Contains("Close", dialogs.Find(".mud-dialog-actions").TextContent));
		await Click(dialogs, "Close");

		// Once the dialog closes, the page reloads its issues and shows how much of each came
		// back.
		page.WaitForAssertion(() => Assert.Contains("(1 returned)", Line(page, ".ProdReturn", "HVV-01").TextContent));
		Assert.Contains("2 issued (1 returned)", Line(page, ".ProdReturn", "SHIRT-WK-NAV-S").TextContent);
		// SHIRT-WK-NAV-S (101) goes from 6 to 7, and HVV-01 (130) from 20 to 21.
		Assert.Equal((7, 21), (Qty(101), Qty(130)));
		// Return rows point at issue 1 (SHIRT-WK-NAV-S) and issue 5 (HVV-01), one unit each, in
		// that order.
		Assert.Equal(new[] { (1, 1), (5, 1) }, NewTransactions().Select(t => (t.RelatedTransactionId!.Value, t.Qty)));
		Assert.All(NewTransactions(), t => Assert.Equal((int)TransactionType.Return, t.TransactionTypeId));
	}

	[Fact]
	public async Task ReturningMoreThanIsStillReturnableShowsTheReasonAndStaysForRetry()
	{
		await SignInAs("manager");
		var dialogs = Render<MudDialogProvider>();
		var page = Render<ReturnStockMud>();
		page.WaitForAssertion(() => Assert.Equal(6, page.FindAll(".ProdReturn").Count));
		await EnterQty(page, ".ProdReturn", "HVV-01", 2);          // 1 issued
		await EnterQty(page, ".ProdReturn", "SHIRT-WK-NAV-S", 2);  // 2 issued, but 1 comes back first
		// Returns 1 of issue 1 through the API behind the page's back, so the page still believes
		// 2 can be returned; this is the single new transaction checked below.
		await Services.GetRequiredService<HttpClient>().PostAsJsonAsync("/Transaction/ReturnStock", new ReturnRequest { IssueTransactionId = 1, ReturnQty = 1 });
		Open(page, "Return Stock");
		await Click(dialogs, "Confirm");

		dialogs.WaitForAssertion(() => Assert.Contains("Retry", dialogs.Find(".mud-dialog-actions").TextContent));
		// HVV-01: 2 asked for, only 1 ever issued.
		Assert.Contains("Cannot return more stock than was issued.", Line(dialogs, ".ProdMod", "HVV-01").TextContent);
		// SHIRT-WK-NAV-S: 2 asked for, 1 left after the return made above.
		Assert.Contains("Only 1 of the 2 issued can still be returned.", Line(dialogs, ".ProdMod", "SHIRT-WK-NAV-S").TextContent);
		// SHIRT-WK-NAV-S rose from 6 to 7 only because of the direct return; HVV-01 stays at 20.
		Assert.Equal((7, 20), (Qty(101), Qty(130)));
		Assert.Single(NewTransactions());
	}

	// ---- Return stock from a team member (/returnstockworkpackmud) ----

	[Fact]
	public async Task ReturnFromATeamMemberReturnsOneOfTheirIssues()
	{
		await SignInAs("manager");
		var popovers = Render<MudPopoverProvider>();
		var dialogs = Render<MudDialogProvider>();
		var page = Render<ReturnStockWorkpackMud>();

		// Any search that lists the member works; "al" is enough.
		await PickTeamMember(page, popovers, "al", "Alice Anders");
		page.WaitForAssertion(() => Assert.Contains("Alice Anders • Issue History", page.Markup));
		// Alice has two issues, newest first, so SHIRT-WK-NAV-M leads the list.
		Assert.Equal(2, page.FindAll(".ProdReturn").Count);
		Assert.Contains("SHIRT-WK-NAV-M", page.Find(".ProdReturn").TextContent);
		await EnterQty(page, ".ProdReturn", "TRS-CARGO-BLK-32", 1);
		Open(page, "Return Stock");
		await Click(dialogs, "Confirm");
		dialogs.WaitForAssertion(() => Assert.Contains("Close", dialogs.Find(".mud-dialog-actions").TextContent));
		await Click(dialogs, "Close");

		// The reloaded history shows the trousers' single unit as returned.
		await Eventually(page, () => Assert.Contains("1 issued (1 returned)", Line(page, ".ProdReturn", "TRS-CARGO-BLK-32").TextContent));
		Assert.Equal(6, Qty(111));
		var t = Assert.Single(NewTransactions());
		// The return refers to issue 2 and carries the member's workpack user and workpack, 1 and
		// 1.
		Assert.Equal((2, 1, 1, 1), (t.RelatedTransactionId!.Value, t.Qty, t.WorkpackUserId!.Value, t.WorkpackId!.Value));
	}
}
