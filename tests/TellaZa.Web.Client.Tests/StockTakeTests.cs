/*
 * Tests the manual stock take page through its whole flow: getting started, entering counts,
 * reviewing the share of quantities as expected, recounting those that differed, and completing or
 * cancelling. The helpers at the end drive the page's markup: Button finds a button by its text,
 * Count types a quantity for one product, ExpandGroups opens collapsed groups, and CountAndTick
 * loops the three until a section is empty. Results are checked on the page and in the Store,
 * which completion updates.
 */
using Microsoft.AspNetCore.Components;
using TellaZa.Web.Client.Pages;

namespace TellaZa.Web.Client.Tests;

/// <summary>Stock take (/stocktake): count, review, recount and complete</summary>
public class StockTakeTests : PortalTest
{
	[Fact]
	public async Task ManagerCountsAndTicksEveryProductThenCompletesTheStockTake()
	{
		await SignInAs("manager");
		// The seed holds a single stock take, so its date gives the "last stock take" line and, 90
		// days on, the due date.
		var last = Store.StockTakes.Single().Date;
		var counts = Store.StoreroomStocks(1).ToDictionary(s => s.Product.ProductCode!, s => s.CurrentQty);
		// Every product is counted at its current quantity except this one, which is set to 1 so
		// that exactly one quantity differs.
		counts["SHIRT-WK-NAV-M"] = 1;

		var page = Render<ManualStockTake>();
		page.WaitForAssertion(() => Assert.Contains($"Your last stock take was on {last:dd MMMM yyyy}", page.Markup));
		Assert.Contains($"Your next stock take is due on {last.AddDays(90):dd MMMM yyyy}", page.Markup);
		await page.Find(".GettingStarted button").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("0 total quantity added across 4 products", page.Markup));
		await CountAndTick(page, ".EnterQuantities", counts);

		// 10 as expected out of 11 counted gives 10 / 11 = 90.91%.
		page.WaitForAssertion(() => Assert.Contains("90.91%", page.Markup));
		Assert.Contains("10 quantities as expected", page.Markup);
		Assert.Contains("1 quantities differed", page.Markup);
		await page.Find("textarea").ChangeAsync(new ChangeEventArgs { Value = "Quarter end" });
		await Button(page, "Complete Stock Take").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Contains("Stock take has been completed successfully.", page.Markup));
		var taken = Store.LastStockTake(1)!;
		// The completed stock take must carry the comment, today's date and all 11 counted
		// products.
		Assert.Equal(("Quarter end", DateTime.Today, 11), (taken.Comment, taken.Date.Date, taken.StockTakeProducts.Count));
		// Completing sets each stock line's current quantity to the count, so the stock now equals
		// the counts dictionary, including 1 for SHIRT-WK-NAV-M.
		Assert.Equal(counts, Store.StoreroomStocks(1).ToDictionary(s => s.Product.ProductCode!, s => s.CurrentQty));
		var again = Render<ManualStockTake>();
		again.WaitForAssertion(() => Assert.Contains($"Your last stock take was on {DateTime.Today:dd MMMM yyyy}", again.Markup));
	}

	[Fact]
	public async Task FirstStockTakeIsDueFromCreationAndRecountListsOnlyTheProductsThatDiffered()
	{
		await SignInAs("manager", storeroomId: 2);
		var created = Store.FindStoreroom(2)!.CreateDt;

		var page = Render<ManualStockTake>();
		page.WaitForAssertion(() => Assert.Contains("This is your first stock take.", page.Markup));
		// With no earlier stock take, the due date is 60 days after the storeroom's creation, not
		// 90 days after a last stock take.
		Assert.Contains($"Your next stock take was due on {created.AddDays(60):dd MMMM yyyy}", page.Markup);
		await page.Find(".GettingStarted button").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("HVV-01", page.Markup));
		await ExpandGroups(page, ".EnterQuantities");
		await Count(page, "HVV-01", 9);
		await Count(page, "SHIRT-WK-NAV-S", 3);
		await Button(page, "Continue").ClickAsync(new());

		// Two products were counted off and one unchanged product matched, so 1 of 3 is 33.33%.
		Assert.Contains("33.33%", page.Markup);
		Assert.Contains("1 quantities as expected", page.Markup);
		Assert.Contains("2 quantities differed", page.Markup);
		await Button(page, "Recount Differed Products").ClickAsync(new());
		await ExpandGroups(page, ".Recount");
		// Only the two products that differed are offered for recount, in the order shown.
		Assert.Equal(new[] { "TRS-CARGO-BLK-32", "HVV-01" }, page.FindAll(".Recount .ProdQty .MiniText").Select(e => e.TextContent.Trim()));
		await CountAndTick(page, ".Recount", new() { ["TRS-CARGO-BLK-32"] = 2, ["HVV-01"] = 10 });

		// Recounting both at the expected quantities makes all 3 as expected, so 100% and no
		// further recount button.
		page.WaitForAssertion(() => Assert.Contains("100%", page.Markup));
		Assert.Contains("3 quantities as expected", page.Markup);
		Assert.DoesNotContain("Recount Differed Products", page.Markup);
	}

	[Fact]
	public async Task CancellingForgetsTheCountsAndTheCommentOfThatStockTake()
	{
		await SignInAs("manager", storeroomId: 2);
		var page = Render<ManualStockTake>();
		page.WaitForAssertion(() => Assert.Contains("Get Started", page.Markup));
		await page.Find(".GettingStarted button").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("HVV-01", page.Markup));
		await ExpandGroups(page, ".EnterQuantities");
		await Count(page, "HVV-01", 10);
		await Button(page, "Continue").ClickAsync(new());
		Assert.Contains("1 quantities as expected", page.Markup);
		await page.Find("textarea").ChangeAsync(new ChangeEventArgs { Value = "Half done" });

		// After cancelling, starting again and continuing at once must find none of the earlier
		// counts and an empty comment.
		await Button(page, "Cancel Stock Take").ClickAsync(new());
		await page.Find(".GettingStarted button").ClickAsync(new());
		await Button(page, "Continue").ClickAsync(new());

		Assert.Contains("0 quantities as expected", page.Markup);
		Assert.True(string.IsNullOrEmpty(page.Find("textarea").GetAttribute("value")));
	}

	[Theory]
	[InlineData("admin", 1, "You must be assigned as a storeroom manager for this storeroom to perform a stock take.")]
	[InlineData("workshop", null, "No stock items found in this storeroom.")]
	public async Task NoStockTakeWithoutAManagerOrWithoutStock(string login, int? storeroomId, string expected)
	{
		await SignInAs(login, storeroomId);

		var page = Render<ManualStockTake>();
		page.WaitForAssertion(() => Assert.DoesNotContain("Loading Stock Take Data", page.Markup));
		// Getting Started is clicked only when shown, because one case's message appears before it
		// and the other's after it.
		if (page.FindAll(".GettingStarted button").Count > 0)
			await page.Find(".GettingStarted button").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Contains(expected, page.Markup));
	}

	[Fact]
	public async Task CompletingIsRefusedOnceTheLoginNoLongerManagesTheStoreroom()
	{
		await SignInAs("manager", storeroomId: 2);
		var page = Render<ManualStockTake>();
		page.WaitForAssertion(() => Assert.Contains("Get Started", page.Markup));
		await page.Find(".GettingStarted button").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("HVV-01", page.Markup));
		await Button(page, "Continue").ClickAsync(new());

		// The login's manager record for storeroom 2 is marked deleted between review and
		// completion, so the server refuses with 403; no stock take is stored and product 130's
		// stock stays at 10.
		Store.StoreroomManagers.Single(m => m.Id == 2).DeleteDate = DateTime.Now;
		await Button(page, "Complete Stock Take").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Contains("403", page.Find(".alert-danger").TextContent));
		Assert.Empty(Store.StockTakes.Where(st => st.StoreroomId == 2));
		Assert.Equal(10, Store.FindStock(2, 130)!.CurrentQty);
	}

	/// <summary>
	/// Single throws if no button or more than one button has this exact text, so the test fails on
	/// an ambiguous label.
	/// </summary>
	static AngleSharp.Dom.IElement Button(IRenderedComponent<ManualStockTake> page, string text) =>
		page.FindAll("button").Single(b => b.TextContent.Trim() == text);

	static async Task Count(IRenderedComponent<ManualStockTake> page, string code, int qty)
	{
		// The product must be visible and unique; one inside a collapsed group is not found, so
		// groups are expanded first.
		var product = page.FindAll(".ProdQty").Single(p => p.QuerySelector(".MiniText")!.TextContent.Trim() == code);
		await product.QuerySelector("input")!.ChangeAsync(new ChangeEventArgs { Value = $"{qty}" });
	}

	static async Task ExpandGroups(IRenderedComponent<ManualStockTake> page, string section)
	{
		// The buttons are looked up again after each click, because a click re-renders the page
		// and earlier elements go stale; the loop ends when no button reads "+".
		while (page.FindAll($"{section} .CollapseButton").FirstOrDefault(b => b.TextContent.Trim() == "+") is { } collapsed)
			await collapsed.ClickAsync(new());
	}

	/// <summary>
	/// Enters the count of the first product listed and ticks it, until none is left; opens the groups each time
	/// (the groups are not keyed, so ticking a single product moves their open state)
	/// </summary>
	static async Task CountAndTick(IRenderedComponent<ManualStockTake> page, string section, Dictionary<string, int> counts)
	{
		// A section is done once it shows neither products nor groups; the cap of 30 rounds stops
		// the test if a tick never removes a product.
		for (var i = 0; i < 30 && page.FindAll($"{section} .ProdQty, {section} .ProdQtyGroup").Count > 0; i++)
		{
			await ExpandGroups(page, section);
			var code = page.Find($"{section} .ProdQty .MiniText").TextContent.Trim();
			// The code on screen must be a key of counts, or the lookup throws.
			await Count(page, code, counts[code]);
			await page.Find($"{section} .ProdQty .ConfirmBtn").ClickAsync(new());
		}
	}
}
