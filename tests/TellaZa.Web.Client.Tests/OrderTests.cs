/*
 * Exercises the replenishment order pages end to end: viewing and placing the current order in
 * both page variants, cancelling, listing orders by type, building custom or queued orders, and
 * receipting shipped deliveries. Each test signs in, renders a page, acts through its markup, and
 * then checks the Store's replenishment orders, orders and stock. The older pages report through
 * browser alerts, which VerifyAlert finds among the recorded JS interop calls; the MudBlazor pages
 * report in dialog or alert markup. Pages that load in both OnInitializedAsync and
 * OnParametersSetAsync are awaited with Settled before their markup is read.
 */
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using TellaZa.Common;
using TellaZa.Common.Dto;
using TellaZa.Web.Client.Components;
using TellaZa.Web.Client.Layout;
using TellaZa.Web.Client.Pages;

namespace TellaZa.Web.Client.Tests;

/// <summary>Replenishment orders, cancelling, the order list, custom orders and receipting deliveries</summary>
public class OrderTests : PortalTest
{
	/// <summary>
	/// Single throws if no order, or more than one, has the Id.
	/// </summary>
	ReplenishmentOrder Ro(int id) => Store.ReplenishmentOrders.Single(r => r.Id == id);

	Stock StockOf(int storeroomId, int productId) => Store.FindStock(storeroomId, productId)!;

	/// <summary>
	/// Matches on contained text and takes the first match, so a short label such as "Save" also
	/// matches a longer one like "Save Purchase Order Number"; the earliest in the markup wins.
	/// </summary>
	static IElement Button<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
		cut.FindAll("button").First(b => b.TextContent.Contains(text));

	/// <summary>
	/// Searches every alert recorded so far and matches on the opening text only, so an earlier
	/// alert with the same start also passes.
	/// </summary>
	void VerifyAlert(string startsWith) =>
		Assert.Contains(JSInterop.Invocations, i => i.Identifier == "alert" && ((string)i.Arguments[0]!).StartsWith(startsWith));

	// ---- /viewromud ----

	[Fact]
	public async Task ViewRoMudSavesThePonAndPlacesTheOrderWithTheQueuedOrders()
	{
		await SignInAs("manager");
		var dialogs = Render<MudDialogProvider>();
		var page = Render<ViewRoMud>();

		page.WaitForAssertion(() => Assert.Contains("Total: $1264.50", page.Markup));
		Assert.Contains("Missingpon", page.Markup);
		Assert.Contains("Please enter a Purchase Order Number before placing the order.", page.Markup);
		// Seven lines in the first table body, the same seven that become order lines once the
		// order is placed.
		Assert.Equal(7, page.FindAll(".mud-table-body").First().QuerySelectorAll("tr").Length);
		Assert.Contains("6 IN STOCK", page.Markup);
		Assert.Contains("10 TARGET", page.Markup);
		// Worked from the line above: 10 target − 6 in stock = 4 to order.
		Assert.Contains("4 to order", page.Markup);
		Assert.Contains("Queued Orders", page.Markup);
		// The second table body lists the queued orders, which include CAP-01.
		Assert.Contains("CAP-01", page.FindAll(".mud-table-body")[1].TextContent);

		// The first input on this page is the purchase order number.
		await page.Find("input").InputAsync(new ChangeEventArgs { Value = "PO-9000" });
		await Button(page, "Save").ClickAsync(new());
		// Save writes the number at once and moves the order from MISSINGPON to PENDING.
		Assert.Equal("PO-9000", Ro(1).PurchaseOrderNumber);
		Assert.Equal(Constants.RoStatuses.PENDING, Ro(1).Status);

		var placing = Button(page, "Place Order Now").ClickAsync(new()); // completes when the dialog closes
		dialogs.WaitForAssertion(() => Assert.Contains("You are about to rush this replenishment order.", dialogs.Markup));
		await Button(dialogs, "Confirm").ClickAsync(new());
		dialogs.WaitForAssertion(() => Assert.Contains("Order placed successfully", dialogs.Markup));
		await Button(dialogs, "Close").ClickAsync(new());
		// Awaited only now, after Close, because the click's task ends when the dialog does.
		await placing;

		Assert.Equal(Constants.RoStatuses.SUBMITTED, Ro(1).Status);
		Assert.Equal(7, Ro(1).Order.OrderLines.Count);
		// Placing the order also completes queued order 3.
		Assert.Equal(Constants.RoStatuses.BUNDLE_COMPLETE, Ro(3).Status);
		// A new pending order takes over, due on order 1's original due date and carrying the
		// purchase order number PO-DEPOT-2025.
		var next = Store.PendingReplenishmentOrder(1)!;
		Assert.Equal(Ro(1).OriginalDueDate, next.DueDate);
		Assert.Equal("PO-DEPOT-2025", next.PurchaseOrderNumber);
		page.WaitForAssertion(() => Assert.Contains("No Queued Orders", page.Markup));
		// The page shows the new order's due date in the long form, e.g. "Mon 3 March 2025".
		Assert.Contains(next.DueDate.ToString("ddd d MMMM yyyy"), page.Markup);
		Assert.Contains("Pending", page.Markup);
	}

	[Fact]
	public async Task ViewRoMudSaysWhenAllStockIsAtTarget()
	{
		await SignInAs("manager");
		// Raising every stock that has a target to that target leaves nothing to order; stock
		// without a target is left as it is.
		foreach (var stock in Store.StoreroomStocks(1).Where(s => s.TargetQty.HasValue))
			stock.CurrentQty = stock.TargetQty!.Value;

		var page = Render<ViewRoMud>();

		page.WaitForAssertion(() => Assert.Contains("All stock already at target levels.", page.Markup));
		Assert.DoesNotContain("Place Order Now", page.Markup);
	}

	[Fact]
	public async Task TheDialogShowsTheServersRefusalInsteadOfSuccess()
	{
		await SignInAs("manager", storeroomId: 2);
		var dialogs = Render<MudDialogProvider>();
		var page = Render<ViewRoMud>();
		page.WaitForAssertion(() => Assert.Contains("Place Order Now", page.Markup));
		// Cancelled after the page has loaded, so the page still offers to place the order and the
		// server refuses it.
		Ro(6).Status = Constants.RoStatuses.CANCELLED;

		var placing = Button(page, "Place Order Now").ClickAsync(new()); // completes when the dialog closes
		dialogs.WaitForAssertion(() => Assert.Contains("You are about to rush this replenishment order.", dialogs.Markup));
		await Button(dialogs, "Confirm").ClickAsync(new());

		// The error alert shows the server's 400 status in place of the success text.
		dialogs.WaitForAssertion(() => Assert.Contains("400", dialogs.Find(".mud-alert-text-error").TextContent));
		Assert.DoesNotContain("Order placed successfully", dialogs.Markup);
		Assert.Equal(Constants.RoStatuses.CANCELLED, Ro(6).Status);
	}

	// ---- /viewro ----

	[Fact]
	public async Task ViewRoSavesThePonAndPlacesTheOrder()
	{
		await SignInAs("manager");
		var nav = Services.GetRequiredService<NavigationManager>();
		var page = Render<ViewRO>();
		await Settled(page); // it loads the order from OnInitializedAsync and again from OnParametersSetAsync

		page.WaitForAssertion(() => Assert.Contains("Total: $1264.50", page.Markup));
		// Waits until no .FullscreenWrapper element is left before reading or clicking.
		page.WaitForAssertion(() => Assert.Empty(page.FindAll(".FullscreenWrapper")));
		Assert.Contains("Missingpon", page.Markup);
		// This page shows the due date as yyyy-MM-dd, unlike ViewRoMud.
		Assert.Contains(Ro(1).DueDate.ToString("yyyy-MM-dd"), page.Markup);

		await page.Find("#poNumberInput").ChangeAsync(new ChangeEventArgs { Value = "PO-9001" });
		await Button(page, "Save Purchase Order Number").ClickAsync(new());
		VerifyAlert("PO Number updated successfully.");
		Assert.Equal("PO-9001", Ro(1).PurchaseOrderNumber);
		// The status shown moves to Pending once a number is saved.
		page.WaitForAssertion(() => Assert.Contains("Pending", page.Markup));

		await Button(page, "Order Items Not Listed Here").ClickAsync(new());
		// The rendered page is still used after this navigation, for the next click.
		Assert.EndsWith("/customorder", nav.Uri);

		await Button(page, "Place the Replenishment Order").ClickAsync(new());
		VerifyAlert("Replenishment order placed successfully.");
		// After placing, the page navigates to the site root.
		Assert.Equal("http://localhost/", nav.Uri);
		Assert.Equal(Constants.RoStatuses.SUBMITTED, Ro(1).Status);
	}

	[Theory]
	[InlineData("Save Purchase Order Number")]
	[InlineData("Place the Replenishment Order")]
	public async Task ViewRoStaysUsableWhenTheServerCannotBeReached(string button)
	{
		await SignInAs("manager");
		var page = Render<ViewRO>();
		await Settled(page);
		await page.Find("#poNumberInput").ChangeAsync(new ChangeEventArgs { Value = "PO-9001" });
		// From here on, the click's request cannot be answered.
		StopServer();

		await Button(page, button).ClickAsync(new());

		// After the failed request no .FullscreenWrapper is left, so the page can still be used.
		Assert.Empty(page.FindAll(".FullscreenWrapper"));
	}

	[Fact]
	public async Task AnOrderWithoutPonIsNotPlaced()
	{
		await SignInAs("manager");
		var page = Render<ViewRO>();
		await Settled(page); // it loads the order from OnInitializedAsync and again from OnParametersSetAsync
		page.WaitForAssertion(() => Assert.Contains("Missingpon", page.Markup));
		page.WaitForAssertion(() => Assert.Empty(page.FindAll(".FullscreenWrapper")));

		await Button(page, "Place the Replenishment Order").ClickAsync(new());

		// The server refuses order 1 because it has no purchase order number; its status stays
		// MISSINGPON and order 1001 gets no OrderDate.
		VerifyAlert("Process Failed. Order 1 has no purchase order number");
		Assert.Equal(Constants.RoStatuses.MISSINGPON, Ro(1).Status);
		Assert.Null(Store.Orders.Single(o => o.Id == 1001).OrderDate);
	}

	// ---- /cancelro ----

	async Task<IRenderedComponent<CancelAnRO>> CancelPageForAcme()
	{
		await SignInAs("admin");
		var page = Render<CancelAnRO>();
		// InputAsync makes the customer search list its matches in .autocomplete-items.
		await page.Find("#customerSearch").InputAsync(new ChangeEventArgs { Value = "acme" });
		await Eventually(page, () => Assert.Contains("Acme Field Services", page.Find(".autocomplete-items").TextContent));
		// Picks the first suggestion, which fills the storeroom select.
		await page.Find(".autocomplete-items div").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("North Site Storeroom", page.Find("#storerooms").TextContent));
		return page;
	}

	[Fact]
	public async Task AdminCancelsAStoreroomsCurrentOrder()
	{
		var page = await CancelPageForAcme();
		// Storeroom 1 is selected first, showing its order that has no purchase order number.
		Assert.Equal("1", page.Find("#storerooms").GetAttribute("value"));
		Assert.Contains("Missingpon", page.Markup);

		// Storeroom 2's current order is order 6, pending with PO-2002.
		await page.Find("#storerooms").ChangeAsync(new ChangeEventArgs { Value = "2" });
		page.WaitForAssertion(() => Assert.Contains("PO-2002", page.Markup));
		Assert.Contains("Acme Field Services", page.Markup);
		Assert.Contains("Pending", page.Markup);

		// The .fa-ban icon is the cancel control.
		await page.Find(".fa-ban").ClickAsync(new());

		VerifyAlert("Status changed to : Cancelled");
		Assert.Equal(Constants.RoStatuses.CANCELLED, Ro(6).Status);
		page.WaitForAssertion(() => Assert.Contains("Cancelled", page.Markup));
	}

	[Fact]
	public async Task CancelNeedsAnOrderThatIsNotPlacedYet()
	{
		var page = await CancelPageForAcme();

		// Storeroom 3 has no current order to show, so cancelling asks for a search first.
		await page.Find("#storerooms").ChangeAsync(new ChangeEventArgs { Value = "3" });
		await page.Find(".fa-ban").ClickAsync(new());
		VerifyAlert("You must search for a Replenishment Order first then cancel it!");

		// Once order 6 is SUBMITTED, it has already been placed and the server refuses to cancel
		// it.
		Ro(6).Status = Constants.RoStatuses.SUBMITTED;
		await page.Find("#storerooms").ChangeAsync(new ChangeEventArgs { Value = "2" });
		await page.Find(".fa-ban").ClickAsync(new());
		VerifyAlert("Failed to cancel the order.");
		Assert.Equal(Constants.RoStatuses.SUBMITTED, Ro(6).Status);
	}

	// ---- /viewallorders ----

	[Fact]
	public async Task ViewAllOrdersListsTheStoreroomsOrdersByType()
	{
		await SignInAs("manager");
		var page = Render<ViewAllOrders>();
		await Settled(page); // it loads its orders from OnInitializedAsync and again from OnParametersSetAsync
		// Seven orders, each row with a View Order link.
		Assert.Equal(7, page.FindAll(".OrdersList .border-bottom").Count);
		Assert.Equal(7, page.FindAll(".OrdersList a").Count(a => a.TextContent.Contains("View Order")));

		await page.Find("#orderTypeSelect").ChangeAsync(new ChangeEventArgs { Value = "Custom" });

		var rows = page.FindAll(".OrdersList .border-bottom");
		// The first column holds the order Id, newest first (9 then 5); the second holds the type.
		Assert.Equal(new[] { "9", "5" }, rows.Select(r => r.Children[0].TextContent));
		Assert.All(rows, r => Assert.Equal("Custom", r.Children[1].TextContent));
	}

	[Fact]
	public async Task ViewAllOrdersSaysWhenATypeHasNone()
	{
		await SignInAs("manager", storeroomId: 2);
		var page = Render<ViewAllOrders>();
		await Settled(page); // it loads its orders from OnInitializedAsync and again from OnParametersSetAsync

		// Storeroom 2 has no Queue orders, so the empty message shows.
		await page.Find("#orderTypeSelect").ChangeAsync(new ChangeEventArgs { Value = "Queue" });

		page.WaitForAssertion(() => Assert.Contains("No orders found.", page.Markup));
	}

	// ---- /customorder ----

	/// <summary>Opens the selector, expands every group and selects the products with those codes</summary>
	static async Task AddProducts(IRenderedComponent<CustomOrder> page, params string[] codes)
	{
		await Button(page, "Add Products").ClickAsync(new());
		page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".ProductsSelector .CollapseButton")));
		// Re-queries on each pass, because every click re-renders the selector; it stops once no
		// collapse button shows "+".
		while (page.FindAll(".CollapseButton").FirstOrDefault(b => b.TextContent.Trim() == "+") is IElement collapsed)
			await collapsed.ClickAsync(new());
		foreach (var code in codes)
			await page.FindAll(".ProdSelect").First(p => p.QuerySelector(".PCode")!.TextContent == code).ClickAsync(new());
		await Button(page, "Add to Order").ClickAsync(new());
	}

	static IElement Row(IRenderedComponent<CustomOrder> page, string code) =>
		page.FindAll(".CustomOrderTable tbody tr").First(r => r.TextContent.Contains(code));

	[Fact]
	public async Task CustomOrderBuildsItsLinesAndIsPlacedNow()
	{
		await SignInAs("manager");
		var page = Render<CustomOrder>();

		await AddProducts(page, "HVV-01", "CAP-01", "SHIRT-WK-NAV-M");
		// Sets HVV-01's quantity to 4.
		await Row(page, "HVV-01").QuerySelector("input[type=number]")!.ChangeAsync(new ChangeEventArgs { Value = "4" });
		// The text box becomes the line comment "Embroider: DEPOT" once the order is placed.
		await Row(page, "CAP-01").QuerySelector("input[type=text]")!.ChangeAsync(new ChangeEventArgs { Value = "DEPOT" });
		// The row's button removes SHIRT-WK-NAV-M, leaving two rows.
		await Row(page, "SHIRT-WK-NAV-M").QuerySelector("button")!.ClickAsync(new());

		Assert.Equal(2, page.FindAll(".CustomOrderTable tbody tr").Count);
		Assert.Contains("$50.00", Row(page, "HVV-01").TextContent);
		// $50.00 for HVV-01 (4 × $12.50) plus $9.90 for one CAP-01 gives $59.90.
		Assert.Contains("$59.90", page.Find(".CustomOrderTable tfoot").TextContent);
		// Place Order stays disabled until a purchase order number is entered.
		Assert.True(page.Find("button.PlaceOrder").HasAttribute("disabled"));
		await page.Find(".OrderActions input").ChangeAsync(new ChangeEventArgs { Value = "PO-C1" });
		Assert.False(page.Find("button.PlaceOrder").HasAttribute("disabled"));

		await page.Find("button.PlaceOrder").ClickAsync(new());

		// The new order takes Id 10, and the page then clears its lines.
		VerifyAlert("Process Complete. Custom order 10 placed");
		Assert.Contains("No products in this order yet.", page.Markup);
		var placed = Ro(10);
		Assert.Equal((Constants.RoTypes.CUSTOM, Constants.RoStatuses.SUBMITTED, "PO-C1", 1), (placed.Type, placed.Status, placed.PurchaseOrderNumber, placed.StoreroomId));
		// HVV-01 has no comment, so its text ends in a space after the quantity.
		Assert.Equal(new[] { "HVV-01 4 ", "CAP-01 1 Embroider: DEPOT" },
			placed.Order.OrderLines.Select(l => $"{l.Product.ProductCode} {l.Qty} {l.LineComment1}"));

		var list = Render<ViewAllOrders>();
		await Settled(list);
		await list.Find("#orderTypeSelect").ChangeAsync(new ChangeEventArgs { Value = "Custom" });
		// The new order tops the Custom list.
		Assert.Equal("10", list.Find(".OrdersList .border-bottom").Children[0].TextContent);
	}

	[Fact]
	public async Task ACustomOrderGoesToTheStoreroomSwitchedTo()
	{
		await SignInAs("manager");
		var menu = Render<NavMenu>();
		var page = Render<CustomOrder>();
		menu.WaitForAssertion(() => menu.Find("#storeroomDropdown"));
		// Switching storeroom in the nav menu changes where the custom order is sent.
		await menu.Find("#storeroomDropdown").ChangeAsync(new ChangeEventArgs { Value = "2" });

		await AddProducts(page, "HVV-01");
		await page.Find(".OrderActions input").ChangeAsync(new ChangeEventArgs { Value = "PO-C2" });
		await page.Find("button.PlaceOrder").ClickAsync(new());

		VerifyAlert("Process Complete. Custom order 10 placed");
		Assert.Equal(2, Ro(10).StoreroomId);
	}

	[Fact]
	public async Task AQueuedCustomOrderShowsUnderQueuedOrders()
	{
		await SignInAs("manager");
		var page = Render<CustomOrder>();
		await AddProducts(page, "POLO-OFF-WHT-L");
		await page.Find(".OrderActions input").ChangeAsync(new ChangeEventArgs { Value = "PO-Q1" });

		await page.Find("button.QueueOrder").ClickAsync(new());

		VerifyAlert("Process Complete. Order 10 queued");
		// A queued order is typed QUEUE, starts at BUNDLE_PENDING and shares the current order's
		// due date.
		Assert.Equal((Constants.RoTypes.QUEUE, Constants.RoStatuses.BUNDLE_PENDING, Ro(1).DueDate), (Ro(10).Type, Ro(10).Status, Ro(10).DueDate));
		var ro = Render<ViewRoMud>();
		// ViewRoMud lists it in its third table body.
		ro.WaitForAssertion(() => Assert.Contains("POLO-OFF-WHT-L", ro.FindAll(".mud-table-body")[2].TextContent));
		Assert.Contains("The following orders have been queued", ro.Markup);
	}

	// ---- /receipt ----

	[Fact]
	public async Task ReceiptingADispatchedOrderAddsItsLinesToStock()
	{
		await SignInAs("manager");
		Render<MudPopoverProvider>();
		var page = Render<ReceiptDelivery>();
		// Storeroom 1 has two shipped orders to choose from.
		page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".Order").Count));

		// Selecting PO-7781 (order 2) shows its lines, line totals and order total.
		await page.FindAll(".Order").First(o => o.TextContent.Contains("PO-7781")).ClickAsync(new());
		Assert.Contains("SHIRT-WK-NAV-M", page.Find(".OrderLines").TextContent);
		Assert.Contains("$399.50", page.Find(".OrderLines").TextContent);
		Assert.Contains("Total: $701.70", page.Markup);

		await Button(page, "Receipt Order").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Contains("Delivery receipted successfully", page.Markup));
		// The receipted order leaves the list, and its lines are added to storeroom 1's stock for
		// products 102, 103 and 130.
		Assert.Single(page.FindAll(".Order"));
		Assert.Equal((8, 10, 25), (StockOf(1, 102).CurrentQty, StockOf(1, 103).CurrentQty, StockOf(1, 130).CurrentQty));
		Assert.Equal(Constants.RoStatuses.FINALISED, Ro(2).Status);
	}

	[Fact]
	public async Task AReceiptedLineTheStoreroomDoesNotTrackIsNamedInAWarning()
	{
		await SignInAs("manager");
		Render<MudPopoverProvider>();
		var page = Render<ReceiptDelivery>();
		page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".Order").Count));

		await page.FindAll(".Order").First(o => o.TextContent.Contains("PO-7790")).ClickAsync(new());
		await Button(page, "Receipt Order").ClickAsync(new());

		// POLO-OFF-WHT-L has no stock row in storeroom 1, so it is named in a warning instead of
		// being added.
		page.WaitForAssertion(() => Assert.Contains("POLO-OFF-WHT-L", page.Find(".alert-warning").TextContent));
		Assert.Equal(5, StockOf(1, 121).CurrentQty);
		// No stock row is created for product 123, yet the order is still finalised.
		Assert.Null(Store.FindStock(1, 123));
		Assert.Equal(Constants.RoStatuses.FINALISED, Ro(9).Status);
	}

	[Fact]
	public async Task AReceiptTheServerRefusesSaysWhy()
	{
		await SignInAs("manager");
		Render<MudPopoverProvider>();
		var page = Render<ReceiptDelivery>();
		page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".Order").Count));
		await page.FindAll(".Order").First(o => o.TextContent.Contains("PO-7781")).ClickAsync(new());
		Ro(2).Status = Constants.RoStatuses.FINALISED;   // receipted meanwhile elsewhere

		await Button(page, "Receipt Order").ClickAsync(new());

		// The reason the server gives is shown in the danger alert.
		page.WaitForAssertion(() => Assert.Contains("only a dispatched order can be receipted", page.Find(".alert-danger").TextContent));
	}

	[Fact]
	public async Task ReceiptSaysWhenNoOrderIsShipped()
	{
		await SignInAs("manager", storeroomId: 2);

		var page = Render<ReceiptDelivery>();

		// Storeroom 2 has no shipped orders.
		page.WaitForAssertion(() => Assert.Contains("There are no shipped orders for your storeroom.", page.Markup));
	}
}
