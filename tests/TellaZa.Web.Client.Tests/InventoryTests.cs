/*
 * Drives the inventory page and the storeroom settings page as a signed-in manager or admin, then
 * checks both the rendered markup and what the backing Store holds. Most tests follow one path:
 * sign in, render and wait for the first load, act on elements found by CSS class and visible
 * text, save, and read the result back from Store or from a fresh render. Browser alert and
 * confirm calls go through JSInterop, so a test that needs a confirm answer sets it up before the
 * action that asks. The static lookup helpers use First, so a missing match throws and fails the
 * test at the lookup rather than at a later assertion.
 */
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using TellaZa.Web.Client.Layout;
using TellaZa.Web.Client.Pages;

namespace TellaZa.Web.Client.Tests;

/// <summary>Inventory management (/inventory) and storeroom settings (/storeroomsettings)</summary>
public class InventoryTests : PortalTest
{
	/// <summary>
	/// Matches the trimmed text exactly, so a button reading "Save Changes now" would not match
	/// "Save Changes".
	/// </summary>
	static IElement Button(IRenderedComponent<Inventory> cut, string text) =>
		cut.FindAll("button").First(b => b.TextContent.Trim() == text);

	/// <summary>
	/// The description text is compared untrimmed, and the null-conditional lets product rows
	/// without a .Description be skipped instead of throwing.
	/// </summary>
	static IElement Product(IRenderedComponent<Inventory> cut, string description) =>
		cut.FindAll(".Product").First(p => p.QuerySelector(".Description")?.TextContent == description);

	/// <summary>
	/// Size rows exist only after their product has been expanded, which is why the lock and
	/// consigned tests expand Office Polo before calling this.
	/// </summary>
	static IElement Size(IRenderedComponent<Inventory> cut, string size) =>
		cut.FindAll(".ChildWrapper").First(c => c.QuerySelector(".SizeStat")?.TextContent == size);

	/// <summary>
	/// Storeroom 1 is the default; only the Add Products test switches to storeroom 2.
	/// </summary>
	async Task<IRenderedComponent<Inventory>> OpenInventory(string login, int storeroomId = 1)
	{
		await SignInAs(login, storeroomId);
		return RenderInventory();
	}

	IRenderedComponent<Inventory> RenderInventory()
	{
		var page = Render<Inventory>();
		// "products tracked" is part of the stats line, so waiting for it means the load has
		// finished; querying product rows earlier could find none.
		page.WaitForAssertion(() => Assert.Contains("products tracked", page.Markup));
		return page;
	}

	async Task Save(IRenderedComponent<Inventory> page)
	{
		await Button(page, "Save Changes").ClickAsync(new());
		// Waiting for the success banner makes the Store assertions that follow see the saved
		// state. Tests that expect a save to be refused click the button directly instead, because
		// this wait would never pass.
		page.WaitForAssertion(() => Assert.Contains("Inventory synced successfully", page.Markup));
	}

	// ---- Inventory management ----

	[Fact]
	public async Task InventoryListsTheTrackedProductsWithTheirSizesAndCounts()
	{
		var page = await OpenInventory("manager");

		// The three .Stat texts in order, for storeroom 1: 5 products, 11 variants and 63 units in
		// all.
		var stats = page.FindAll(".Stat").Select(s => s.TextContent.Trim()).ToList();
		Assert.Equal(new[] { "5 products tracked", "11 total variants", "63 total stock" }, stats);
		Assert.Equal(new[] { "Baseball Cap", "Cargo Trousers", "Hi-Vis Vest", "Office Polo", "Work Shirt" },
			page.FindAll(".Product .Description").Select(d => d.TextContent));
		// A collapsed product shows only a size-count summary until its sizes are opened.
		Assert.Contains("4 sizes...", Product(page, "Work Shirt").TextContent);
		// The primary button in .SuperActions expands the product; each size row then has its
		// colour and size in .ColorStat and .SizeStat.
		await Product(page, "Work Shirt").QuerySelector(".SuperActions .btn-primary")!.ClickAsync(new());
		Assert.Equal(new[] { "Navy S", "Navy M", "Navy L", "Khaki M" }, page.FindAll(".StatWrapper").Select(s => s.QuerySelector(".ColorStat")!.TextContent + " " + s.QuerySelector(".SizeStat")!.TextContent));
	}

	[Fact]
	public async Task AddProductsAddsTheChosenProductsTrackedWithNoStock()
	{
		// Storeroom 2 starts without Baseball Cap, so adding it takes the count from 3 to 4
		// products.
		var page = await OpenInventory("manager", storeroomId: 2);
		await Button(page, "Add Products").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("Add Products to Inventory", page.Markup));

		// The filter reacts to input events, not change events; "cap" leaves Baseball Cap as the
		// only candidate.
		await page.Find(".AddProducts .Filter input").InputAsync(new ChangeEventArgs { Value = "cap" });
		page.WaitForAssertion(() => Assert.Equal(new[] { "Baseball Cap" }, page.FindAll(".ProdSelect .Description").Select(d => d.TextContent)));
		await page.Find(".ProdSelect").ClickAsync(new());
		await Button(page, "Submit Selection").ClickAsync(new());

		// Submitting only stages the product in the page; Store has no row for it until Save runs.
		Assert.Contains("You have unsaved changes", page.Markup);
		Assert.Contains("4 products tracked", page.Markup);
		await Save(page);
		var stock = Store.FindStock(2, 131);
		Assert.NotNull(stock);
		// A newly tracked product starts at zero stock with no alert or target threshold.
		Assert.Equal((0, null, null), (stock.CurrentQty, stock.AlertQty, stock.TargetQty));
		// A fresh render reads from Store, so this shows the product survived the save and not
		// just the page's in-memory list.
		var reloaded = RenderInventory();
		Assert.Contains("Baseball Cap", reloaded.Find(".InventoryList").TextContent);
	}

	[Fact]
	public async Task AddProductsSelectAllSelectNoneAndSubmittingNothingAsksForAProduct()
	{
		var page = await OpenInventory("manager");
		await Button(page, "Add Products").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("Add Products to Inventory", page.Markup));

		await Button(page, "Select All").ClickAsync(new());
		// Select All is checked by comparing the count of all candidates with the count carrying
		// the selected class.
		Assert.Equal(page.FindAll(".ProdSelect").Count, page.FindAll(".ProdSelect.selected").Count);
		await Button(page, "Select None").ClickAsync(new());
		Assert.Empty(page.FindAll(".ProdSelect.selected"));
		await Button(page, "Submit Selection").ClickAsync(new());

		// Submitting an empty selection raises an alert and leaves the dialog open instead of
		// closing it.
		Assert.Equal("Please select at least one product to add to inventory.", JSInterop.VerifyInvoke("alert").Arguments[0]);
		Assert.Contains("Add Products to Inventory", page.Markup);
	}

	[Fact]
	public async Task ImportWorkpackProductsAddsAProductOfAWorkpack()
	{
		var page = await OpenInventory("manager");
		await Button(page, "Import Workpack Products").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("Add Workpack Products to Inventory", page.Markup));

		// Candidates are grouped by workpack under h4 headings, in this order.
		Assert.Equal(new[] { "Field crew", "Office staff" }, page.FindAll(".ProdSelectGroup h4").Select(h => h.TextContent));
		var officeStaff = page.FindAll(".ProdSelectGroup").Single(g => g.TextContent.Contains("Office staff"));
		// Groups start collapsed; the Office Polo candidate can only be clicked after its group is
		// opened.
		await officeStaff.QuerySelector(".CollapseButton")!.ClickAsync(new());
		await page.FindAll(".ProdSelect").First(p => p.TextContent.Contains("Office Polo")).ClickAsync(new());
		await Button(page, "Add to Inventory").ClickAsync(new());

		Assert.Contains("You have unsaved changes", page.Markup);
		await Save(page);
		// Stock row 123 exists at storeroom 1 only once the workpack product has been added and
		// saved.
		Assert.NotNull(Store.FindStock(1, 123));
	}

	[Fact]
	public async Task AlertAndTargetQuantitiesAreSetRemovedAndSaved()
	{
		var page = await OpenInventory("manager");

		// Sets the product-level alert threshold to 8 through a change event.
		await Product(page, "Hi-Vis Vest").QuerySelector(".AlertQty input")!.ChangeAsync(new ChangeEventArgs { Value = "8" });
		// The button inside .TargetQty removes the target threshold; the field then offers to add
		// it again.
		await Product(page, "Hi-Vis Vest").QuerySelector(".TargetQty button")!.ClickAsync(new());
		Assert.Contains("Add Target Stock", Product(page, "Hi-Vis Vest").TextContent);
		await Save(page);

		var stock = Store.FindStock(1, 130)!;
		// The alert is saved as 8 and the removed target is saved as null.
		Assert.Equal((8, null), (stock.AlertQty, stock.TargetQty));
		var reloaded = RenderInventory();
		Assert.Equal("8", Product(reloaded, "Hi-Vis Vest").QuerySelector(".AlertQty input")!.GetAttribute("value"));
	}

	[Fact]
	public async Task RemovingAThresholdAloneIsAnUnsavedChange()
	{
		var page = await OpenInventory("manager");

		// Removing a threshold with no other edit must still count as a change and enable Save.
		await Product(page, "Baseball Cap").QuerySelector(".AlertQty button")!.ClickAsync(new());

		Assert.Contains("You have unsaved changes", page.Markup);
		Assert.False(Button(page, "Save Changes").HasAttribute("disabled"));
	}

	[Fact]
	public async Task ApplyToAllSizesAsksWhenSizesDifferAndSetsEverySize()
	{
		var page = await OpenInventory("manager");
		JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);

		// Only the target is edited here; the alert of 3 in the confirm text is the product-level
		// value already shown.
		await Product(page, "Work Shirt").QuerySelector(".TargetQty input")!.ChangeAsync(new ChangeEventArgs { Value = "9" });
		// The outline button applies the product-level thresholds to every size, and it asks first
		// because the sizes currently hold differing values.
		await Product(page, "Work Shirt").QuerySelector(".SuperActions .btn-outline-primary")!.ClickAsync(new());
		Assert.Equal("This will set the Alert Threshold to 3 and set the Target Stock to 9 for all sizes.",
			JSInterop.VerifyInvoke("confirm").Arguments[0]);
		// After the first apply every size agrees, so the second click must not ask again, which
		// the single expected confirm call checks.
		await Product(page, "Work Shirt").QuerySelector(".SuperActions .btn-outline-primary")!.ClickAsync(new());
		JSInterop.VerifyInvoke("confirm", calledTimes: 1);
		await Save(page);

		// Ids 101 to 104 are the four Work Shirt sizes, and each must now hold alert 3 and target
		// 9.
		Assert.All(new[] { 101, 102, 103, 104 }, id => Assert.Equal((3, 9), (Store.FindStock(1, id)!.AlertQty, Store.FindStock(1, id)!.TargetQty)));
	}

	[Fact]
	public async Task ApplyToAllSizesDeclinedChangesNoSize()
	{
		var page = await OpenInventory("manager");
		JSInterop.Setup<bool>("confirm", _ => true).SetResult(false);

		// The confirm is answered false, so no size changes and no pending change is recorded.
		await Product(page, "Work Shirt").QuerySelector(".SuperActions .btn-outline-primary")!.ClickAsync(new());

		Assert.Contains("No pending changes", page.Markup);
	}

	[Fact]
	public async Task UntrackingAProductWithStockWarnsThenDropsItAndRetrackKeepsIt()
	{
		var page = await OpenInventory("manager");
		JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);

		// Hi-Vis Vest has stock, so untracking it triggers the warning on save; Baseball Cap is
		// untracked and then retracked, which cancels that change.
		await Product(page, "Hi-Vis Vest").QuerySelector(".TrackButton button")!.ClickAsync(new());
		await Product(page, "Baseball Cap").QuerySelector(".TrackButton button")!.ClickAsync(new());
		await Product(page, "Baseball Cap").QuerySelector(".TrackButton button")!.ClickAsync(new());
		Assert.Equal("Retrack", Product(page, "Hi-Vis Vest").QuerySelector(".TrackButton")!.TextContent);
		await Save(page);

		Assert.StartsWith("Warning: Some products have been untracked.", (string)JSInterop.VerifyInvoke("confirm").Arguments[0]!);
		// Row 130 is removed from Store, while 131 survives because its untrack was undone before
		// saving.
		Assert.Null(Store.FindStock(1, 130));
		Assert.NotNull(Store.FindStock(1, 131));
		Assert.Contains("4 products tracked", page.Markup);
		// After the save the untracked product is gone from the list and the count drops to 4.
		Assert.DoesNotContain("Hi-Vis Vest", page.Markup);
	}

	[Fact]
	public async Task DecliningTheUntrackWarningSavesNothing()
	{
		var page = await OpenInventory("manager");
		JSInterop.Setup<bool>("confirm", _ => true).SetResult(false);

		await Product(page, "Hi-Vis Vest").QuerySelector(".TrackButton button")!.ClickAsync(new());
		// The Save helper is not used here because, once the warning is declined, its success
		// banner never appears.
		await Button(page, "Save Changes").ClickAsync(new());

		// Declining the warning writes nothing to Store and keeps the edits pending.
		Assert.NotNull(Store.FindStock(1, 130));
		Assert.Contains("You have unsaved changes", page.Markup);
	}

	[Fact]
	public async Task AdminSetsTheConsignedQuantityAndLockOfASize()
	{
		var page = await OpenInventory("admin");
		await Product(page, "Office Polo").QuerySelector(".SuperActions .btn-primary")!.ClickAsync(new());

		// The admin can edit the consigned quantity of size S.
		await Size(page, "S").QuerySelector(".ConsignedQty input")!.ChangeAsync(new ChangeEventArgs { Value = "4" });
		// Size S starts locked and the button shows its current state, so clicking "Locked"
		// unlocks it; the saved row then reads Locked false.
		await Button(page, "Locked").ClickAsync(new());
		Assert.NotNull(Size(page, "S").QuerySelector("button.btn-success"));
		await Save(page);

		var stock = Store.FindStock(1, 121)!;
		Assert.Equal((4, false), (stock.ConsignedQty, stock.Locked));
	}

	[Fact]
	public async Task AManagerSeesConsignedAndLockReadOnlyAndUntrackingALockedSizeIsRefused()
	{
		var page = await OpenInventory("manager");
		JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
		await Product(page, "Office Polo").QuerySelector(".SuperActions .btn-primary")!.ClickAsync(new());

		// A manager sees the consigned quantity as readonly, no lock toggles, and no Untrack
		// option on the locked size S.
		Assert.True(Size(page, "S").QuerySelector(".ConsignedQty input")!.HasAttribute("readonly"));
		Assert.DoesNotContain(page.FindAll(".ChildWrapper button"), b => b.TextContent is "Locked" or "Unlocked");
		Assert.DoesNotContain("Untrack", Size(page, "S").TextContent);
		// Untracking the whole product is still allowed in the page, but the save is refused with
		// an error naming the locked size.
		await Product(page, "Office Polo").QuerySelector(".TrackButton button")!.ClickAsync(new());
		await Button(page, "Save Changes").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Equal("POLO-OFF-WHT-S is locked: only an administrator may untrack it.", page.Find(".alert-danger").TextContent));
		// The refusal leaves both Office Polo sizes, 121 and 122, tracked in Store.
		Assert.NotNull(Store.FindStock(1, 121));
		Assert.NotNull(Store.FindStock(1, 122));
	}

	[Fact]
	public async Task ResetChangesRestoresTheSavedState()
	{
		var page = await OpenInventory("manager");
		await Product(page, "Hi-Vis Vest").QuerySelector(".AlertQty input")!.ChangeAsync(new ChangeEventArgs { Value = "9" });
		await Product(page, "Baseball Cap").QuerySelector(".TrackButton button")!.ClickAsync(new());

		// Reset restores the saved alert of 5 and puts Baseball Cap back to tracked.
		await Button(page, "Reset Changes").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Contains("No pending changes", page.Markup));
		Assert.Equal("5", Product(page, "Hi-Vis Vest").QuerySelector(".AlertQty input")!.GetAttribute("value"));
		Assert.Equal("Untrack", Product(page, "Baseball Cap").QuerySelector(".TrackButton")!.TextContent);
	}

	// ---- Storeroom settings ----

	async Task<IRenderedComponent<StoreroomSettings>> OpenSettings(string login)
	{
		// Settings tests always use storeroom 1.
		await SignInAs(login, 1);
		var page = Render<StoreroomSettings>();
		// The first render is done once all 13 setting rows are present.
		page.WaitForAssertion(() => Assert.Equal(13, page.FindAll(".SettingWrapper").Count));
		await page.InvokeAsync(() => { }); // the load renders twice: let the second render happen first
		return page;
	}

	/// <summary>
	/// Matches the heading text exactly; the null-forgiving operator assumes every setting row has
	/// an h4.
	/// </summary>
	static IElement Setting(IRenderedComponent<StoreroomSettings> page, string label) =>
		page.FindAll(".SettingWrapper").First(s => s.QuerySelector("h4")!.TextContent == label);

	[Fact]
	public async Task EverySettingShowsTheControlItsDataTypeCallsFor()
	{
		var page = await OpenSettings("manager");

		var mode = Setting(page, "Issue stock mode");
		// An enum setting renders as a select with one option per value and a hint for the chosen
		// value.
		Assert.Equal(new[] { "Free Issue", "Workpack Issue", "Both" }, mode.QuerySelectorAll("select option").Select(o => o.TextContent));
		Assert.Equal("Free issue and workpack issue", mode.QuerySelector(".OptionHint")!.TextContent);
		Assert.Equal("checkbox", Setting(page, "Require a purchase order number").QuerySelector(".ValueWrapper input")!.GetAttribute("type"));
		var frequency = Setting(page, "Order frequency").QuerySelector(".ValueWrapper input")!;
		// Order frequency is a number input bounded 7 to 90, with its saved value of 30.
		Assert.Equal(("number", "7", "90", "30"), (frequency.GetAttribute("type"), frequency.GetAttribute("min"), frequency.GetAttribute("max"), frequency.GetAttribute("value")));
		Assert.Equal("days", Setting(page, "Order frequency").QuerySelector(".input-group-text")!.TextContent);
		Assert.Equal("email", Setting(page, "Contact email").QuerySelector(".ValueWrapper input")!.GetAttribute("type"));
		Assert.Equal("text", Setting(page, "Default purchase order number").QuerySelector(".ValueWrapper input")!.GetAttribute("type"));
		Assert.Equal("date", Setting(page, "Default purchase order expiry").QuerySelector(".ValueWrapper input")!.GetAttribute("type"));

		// Setting the value to 1 turns the unit label from the plural to "day".
		await Setting(page, "Missing purchase order alert").QuerySelector(".ValueWrapper input")!.ChangeAsync(new ChangeEventArgs { Value = "1" });
		Assert.Equal("day", Setting(page, "Missing purchase order alert").QuerySelector(".input-group-text")!.TextContent);
	}

	[Fact]
	public async Task SavedSettingsAreReadBackAndTheIssueStockModeChangesTheMenu()
	{
		var page = await OpenSettings("admin");
		var menu = Render<NavMenu>();
		// The menu's initial markup reflects the free-issue mode and is checked before anything
		// changes.
		menu.WaitForAssertion(() => Assert.Contains("issuestockmud", menu.Markup));

		await Setting(page, "Contact email").QuerySelector(".ValueWrapper input")!.ChangeAsync(new ChangeEventArgs { Value = "stores@acme.example" });
		// The checkbox is sent a bool, which Store saves as the string "False".
		await Setting(page, "Require a purchase order number").QuerySelector(".ValueWrapper input")!.ChangeAsync(new ChangeEventArgs { Value = false });
		await Setting(page, "Default purchase order expiry").QuerySelector(".ValueWrapper input")!.ChangeAsync(new ChangeEventArgs { Value = "2027-03-31" });
		// The select takes the enum member name as its value.
		await Setting(page, "Issue stock mode").QuerySelector("select")!.ChangeAsync(new ChangeEventArgs { Value = "WorkpackIssue" });
		await page.Find(".SaveWrapper button").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Equal("Storeroom settings saved successfully.", page.Find(".alert-success").TextContent));
		Assert.Equal(new[] { "stores@acme.example", "False", "2027-03-31", "WorkpackIssue" },
			new[] { 1, 4, 6, 13 }.Select(id => Store.GetSettingValue(1, id)));
		var reloaded = Render<StoreroomSettings>();
		reloaded.WaitForAssertion(() => Assert.Equal("stores@acme.example", Setting(reloaded, "Contact email").QuerySelector(".ValueWrapper input")!.GetAttribute("value")));
		Assert.Equal("Issue to team members within their workpack allocations", Setting(reloaded, "Issue stock mode").QuerySelector(".OptionHint")!.TextContent);
		// The menu does not refresh by itself after a save; syncing the session on the menu's
		// renderer thread lets it pick up the new mode.
		await menu.InvokeAsync(() => Session.SyncSessionData());
		await Eventually(menu, () => Assert.DoesNotContain("issuestockmud", menu.Markup));
		Assert.Contains("issuestockworkpackmud", menu.Markup);
	}

	[Fact]
	public async Task ALockedSettingIsReadOnlyForAManager()
	{
		var page = await OpenSettings("manager");

		// Locked settings are disabled for a manager while unlocked ones such as Contact email
		// stay editable.
		Assert.True(Setting(page, "Order frequency").QuerySelector(".ValueWrapper input")!.HasAttribute("disabled"));
		Assert.True(Setting(page, "Issue stock mode").QuerySelector("select")!.HasAttribute("disabled"));
		Assert.False(Setting(page, "Contact email").QuerySelector(".ValueWrapper input")!.HasAttribute("disabled"));
		// Every lock checkbox is disabled for a manager, whatever its state.
		Assert.All(page.FindAll(".CheckLock"), c => Assert.True(c.HasAttribute("disabled")));
	}

	[Fact]
	public async Task TheAdminLocksAndUnlocksSettings()
	{
		var page = await OpenSettings("admin");

		// The admin locks Contact email (setting 1) and unlocks Order frequency (setting 2), and
		// both are checked in Store after the save.
		await Setting(page, "Contact email").QuerySelector(".CheckLock")!.ChangeAsync(new ChangeEventArgs { Value = true });
		await Setting(page, "Order frequency").QuerySelector(".CheckLock")!.ChangeAsync(new ChangeEventArgs { Value = false });
		await page.Find(".SaveWrapper button").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Contains("Storeroom settings saved successfully.", page.Markup));
		Assert.True(Store.IsSettingLocked(1, 1));
		Assert.False(Store.IsSettingLocked(1, 2));
	}

	[Fact]
	public async Task AManagersChangeToASettingLockedMeanwhileIsRefused()
	{
		var page = await OpenSettings("manager");
		// The lock is set in Store after the page has loaded, so the page still offers the field
		// as editable and only the save finds it locked.
		Store.FindSetting(1, 1)!.Locked = true;

		await Setting(page, "Contact email").QuerySelector(".ValueWrapper input")!.ChangeAsync(new ChangeEventArgs { Value = "me@acme.example" });
		await page.Find(".SaveWrapper button").ClickAsync(new());

		page.WaitForAssertion(() => Assert.StartsWith("Failed to save settings:", page.Find(".alert-danger").TextContent));
		// After the refused save the stored value is unchanged.
		Assert.Equal("depot.orders@acme.example", Store.GetSettingValue(1, 1));
	}
}
