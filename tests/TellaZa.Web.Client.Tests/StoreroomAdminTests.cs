/*
 * Tests the storeroom administration pages as an admin: adding a storeroom, listing, filtering and
 * deleting storerooms, and adding and removing storeroom managers. The pages report outcomes
 * through browser alert and confirm calls, which Loose JS interop records and Alerts reads back,
 * while confirm answers are set up per test. Each test checks the page and the server's Store, and
 * several sign the Store out to make a server call fail. RenderManagersOfAcme brings the manager
 * page to Acme's first storeroom for the manager tests.
 */
using Microsoft.AspNetCore.Components;
using TellaZa.Web.Client.Pages;

namespace TellaZa.Web.Client.Tests;

/// <summary>Storeroom administration: add a storeroom, view and delete storerooms, add and remove storeroom managers</summary>
public class StoreroomAdminTests : PortalTest
{
	/// <summary>
	/// The first argument of each alert call, in call order; reading this throws if no alert was
	/// made.
	/// </summary>
	IEnumerable<string?> Alerts => JSInterop.Invocations["alert"].Select(i => i.Arguments[0] as string);

	[Fact]
	public async Task AdminAddsAStoreroomForACustomerAtOneOfItsAddresses()
	{
		await SignInAs("admin");
		var page = Render<AddAStoreroom>();
		// A second render shows that the storerooms have loaded, so later input is not overwritten
		// by the load.
		page.WaitForState(() => page.RenderCount > 1); // the storerooms loaded

		await page.Find("#customerSearch").InputAsync(new ChangeEventArgs { Value = "blue" });
		await Eventually(page, () => Assert.Equal("Bluewater Logistics", page.Find(".autocomplete-items div").TextContent));
		await page.Find(".autocomplete-items div").ClickAsync(new());
		await Eventually(page, () => Assert.Contains("Level 3, 40 Marine Parade - Port Ellis", page.Find("#addressSelect").TextContent));
		await page.Find("#srName").ChangeAsync(new ChangeEventArgs { Value = "Dockside Storeroom" });
		await page.Find("#srDesc").ChangeAsync(new ChangeEventArgs { Value = "Lockers by berth 2" });
		await page.Find("#addressSelect").ChangeAsync(new ChangeEventArgs { Value = "202" });
		await page.Find(".SaveButton").ClickAsync(new());

		// A successful save gives one alert and resets the form: an empty name and only one
		// address option left.
		Assert.Equal("You've added a Storeroom successfully!", Assert.Single(Alerts));
		Assert.True(string.IsNullOrEmpty(page.Find("#srName").GetAttribute("value")));
		Assert.Single(page.FindAll("#addressSelect option"));
		// The new storeroom is the last of customer 2's and holds the name, description, address
		// 202 and customer that were entered, with no stock.
		var added = Store.CustomerStorerooms(2).Last();
		Assert.Equal(("Dockside Storeroom", "Lockers by berth 2", 202, "Bluewater Logistics"), (added.Name, added.Description, added.AddressId, added.CustomerName));
		Assert.Empty(Store.StoreroomStocks(added.Id));
		await Session.SyncSessionData(added.Id);
		Assert.Equal("Dockside Storeroom", Session.CurrentStoreroomName);
	}

	[Fact]
	public async Task SavingAStoreroomNeedsANameACustomerAndAnAddress()
	{
		await SignInAs("admin");
		var page = Render<AddAStoreroom>();
		page.WaitForState(() => page.RenderCount > 1); // the storerooms loaded
		int storerooms = Store.Storerooms.Count;

		// Each save lacks one more field than the next: first the name, then the customer, then
		// the address, giving the three alerts in that order while the Store's storeroom count
		// stays the same.
		await page.Find(".SaveButton").ClickAsync(new());
		await page.Find("#srName").ChangeAsync(new ChangeEventArgs { Value = "Dockside Storeroom" });
		await page.Find(".SaveButton").ClickAsync(new());
		await page.Find("#customerSearch").InputAsync(new ChangeEventArgs { Value = "blue" });
		await Eventually(page, () => page.Find(".autocomplete-items div"));
		await page.Find(".autocomplete-items div").ClickAsync(new());
		await Eventually(page, () => Assert.Equal(3, page.FindAll("#addressSelect option").Count));
		await page.Find(".SaveButton").ClickAsync(new());

		Assert.Equal(new[] { "Storeroom name cannot be empty.", "Please first search and select a customer.", "Please select an address first!" }, Alerts);
		Assert.Equal(storerooms, Store.Storerooms.Count);
	}

	[Fact]
	public async Task AFailedCustomerSearchTakesTheLoaderAway()
	{
		await SignInAs("admin");
		var page = Render<AddAStoreroom>();
		await page.Find("#customerSearch").InputAsync(new ChangeEventArgs { Value = "blue" });
		await Eventually(page, () => page.Find(".autocomplete-items div"));
		// Signing the Store out makes the next customer search fail, which must clear the results
		// and remove the full-screen loader.
		Store.SignOut();

		await page.Find("#customerSearch").InputAsync(new ChangeEventArgs { Value = "blu" });

		await Eventually(page, () => Assert.Empty(page.FindAll(".autocomplete-items div")));
		Assert.Empty(page.FindAll(".FullscreenWrapper"));
	}

	[Fact]
	public async Task AllStoreroomsAreListedAndTheCustomerAndNameFiltersNarrowThem()
	{
		await SignInAs("admin");
		var page = Render<ViewAllStorerooms>();
		string[] Names() => page.FindAll(".Storeroom h5").Select(h => h.TextContent).ToArray();

		// All four storerooms are listed in this order; the fourth is Harbour, shown with its
		// customer, creation date and description.
		page.WaitForAssertion(() => Assert.Equal(new[] { "Main Depot Storeroom", "North Site Storeroom", "Workshop Storeroom", "Harbour Storeroom" }, Names()));
		var harbour = page.FindAll(".Storeroom")[3].TextContent;
		Assert.Contains("Bluewater Logistics", harbour);
		Assert.Contains(Store.FindStoreroom(4)!.CreateDt.ToString("yyyy/MM/dd"), harbour);
		Assert.Contains("Wharf crew lockers", harbour);

		// Customer filter 2 leaves only Harbour; with filter 1 the name filter "north" still
		// matches North Site Storeroom despite the lower case.
		await page.Find("select").ChangeAsync(new ChangeEventArgs { Value = "2" });
		Assert.Equal(new[] { "Harbour Storeroom" }, Names());
		await page.Find("select").ChangeAsync(new ChangeEventArgs { Value = "1" });
		await page.Find(".FilterName input").InputAsync(new ChangeEventArgs { Value = "north" });
		Assert.Equal(new[] { "North Site Storeroom" }, Names());
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public async Task TheBinDeletesAStoreroomOnlyWhenConfirmed(bool confirmed)
	{
		await SignInAs("admin");
		// Confirm answers only for the message "Are you sure?", so a delete asking anything else
		// gets no set result.
		JSInterop.Setup<bool>("confirm", i => (string?)i.Arguments[0] == "Are you sure?").SetResult(confirmed);
		var page = Render<ViewAllStorerooms>();
		page.WaitForAssertion(() => Assert.Equal(4, page.FindAll(".Storeroom").Count));

		// The third storeroom's button is Workshop's, given the order checked above and one button
		// per storeroom.
		await page.FindAll(".Storeroom button")[2].ClickAsync(new());

		page.WaitForAssertion(() => Assert.Equal(confirmed, !page.Markup.Contains("Workshop Storeroom")));
		Assert.Equal(confirmed ? 3 : 4, page.FindAll(".Storeroom").Count);
		Assert.Equal(confirmed, Store.CustomerStorerooms(1).All(s => s.Name != "Workshop Storeroom"));
	}

	/// <summary>Searches and picks the Acme customer, whose first storeroom (Main Depot) is then chosen</summary>
	async Task<IRenderedComponent<AddAStoreroomManager>> RenderManagersOfAcme()
	{
		var page = Render<AddAStoreroomManager>();
		await page.Find("#customerSearch").InputAsync(new ChangeEventArgs { Value = "acme" });
		// The storeroom dropdown selects Acme's first storeroom by default, and the managers
		// heading shows that its managers have loaded.
		await Eventually(page, () => page.Find(".autocomplete-items div"));
		await page.Find(".autocomplete-items div").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("Existing Storeroom Managers", page.Markup));
		return page;
	}

	[Fact]
	public async Task AdminMakesACustomerLoginManagerOfAStoreroom()
	{
		await SignInAs("admin");
		var page = await RenderManagersOfAcme();
		Assert.Equal(new[] { "Main Depot Storeroom", "North Site Storeroom", "Workshop Storeroom" }, page.FindAll("#storerooms option").Select(o => o.TextContent));
		// Main Depot has one manager, shown with name, email, phone and description.
		var morgan = Assert.Single(page.FindAll(".Storeroom")).TextContent;
		foreach (var shown in new[] { "Morgan Manager", "morgan@acme.example", "03 9555 0101", "Depot storeroom manager" })
			Assert.Contains(shown, morgan);

		await page.Find("#loginCodeSearch").InputAsync(new ChangeEventArgs { Value = "kim" });
		page.WaitForAssertion(() => Assert.Contains("kwong", page.Find("#autocompleteResults").TextContent));
		await page.Find("#autocompleteResults div").ClickAsync(new());
		await page.Find("#srDesc").ChangeAsync(new ChangeEventArgs { Value = "Relief manager" });
		await page.Find(".Footer button").ClickAsync(new());

		Assert.Equal("Storeroom manager added successfully.", Assert.Single(Alerts));
		// The submit button disappears because the form returns to the customer search.
		Assert.Empty(page.FindAll(".Footer button"));   // the form starts again from the customer
		await page.Find("#customerSearch").InputAsync(new ChangeEventArgs { Value = "acme" });
		await Eventually(page, () => page.Find(".autocomplete-items div"));
		await page.Find(".autocomplete-items div").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("Kim Wong", page.Markup));
		Assert.Contains("Relief manager", page.Markup);
		// Signing the server in as the new manager and syncing shows that the session now lands on
		// Main Depot.
		Store.SignIn("kwong");
		await Session.SyncSessionData();
		Assert.Equal("Main Depot Storeroom", Session.CurrentStoreroomName);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public async Task ANextCustomerWithNoStoreroomsOrWhoseStoreroomsFailToLoadKeepsNoneOfTheLastOnes(bool loadFails)
	{
		await SignInAs("admin");
		// Without storeroom 4 Bluewater has no storerooms; with loadFails the Store is signed out
		// so loading them fails, and it is signed back in after the pick.
		if (!loadFails)
			Store.FindStoreroom(4)!.DeleteDt = DateTime.Now;   // Bluewater's only storeroom
		var page = await RenderManagersOfAcme();
		int managers = Store.StoreroomManagers.Count;
		await page.Find("#customerSearch").InputAsync(new ChangeEventArgs { Value = "blue" });
		await Eventually(page, () => Assert.Contains("Bluewater", page.Find(".autocomplete-items div").TextContent));
		if (loadFails)
			Store.SignOut();
		await page.Find(".autocomplete-items div").ClickAsync(new());
		Store.SignIn("admin");

		Assert.Empty(page.FindAll("#storerooms option"));
		Assert.Empty(page.FindAll(".Storeroom"));
		await page.Find("#loginCodeSearch").InputAsync(new ChangeEventArgs { Value = "harb" });
		page.WaitForAssertion(() => page.Find("#autocompleteResults div"));
		await page.Find("#autocompleteResults div").ClickAsync(new());
		await page.Find(".Footer button").ClickAsync(new());

		// Either way the page keeps no storeroom from Acme: the add goes out for storeroom 0, the
		// server refuses it, and no manager is stored.
		Assert.Equal("Error: There is no storeroom 0.", Assert.Single(Alerts));
		Assert.Equal(managers, Store.StoreroomManagers.Count);
	}

	[Fact]
	public async Task TheBinRemovesAStoreroomManager()
	{
		await SignInAs("admin");
		JSInterop.Setup<bool>("confirm", i => (string?)i.Arguments[0] == "Are you sure?").SetResult(true);
		var page = await RenderManagersOfAcme();

		await page.Find(".Storeroom .fa-trash").ClickAsync(new());

		page.WaitForAssertion(() => Assert.Empty(page.FindAll(".Storeroom")));
		// Morgan's Main Depot record is gone, and Store.ManagedStorerooms(2) lists only storeroom
		// 2.
		Assert.Equal(new[] { 2 }, Store.ManagedStorerooms(2).Select(s => s.Id));
	}

	[Theory]
	[InlineData("", "Error: Choose the login of the new storeroom manager.")]
	[InlineData("morgan", "Error: manager already manages Main Depot Storeroom.")]
	public async Task AddingNoLoginOrOneThatAlreadyManagesTheStoreroomIsRefused(string search, string alert)
	{
		await SignInAs("admin");
		var page = await RenderManagersOfAcme();
		int managers = Store.StoreroomManagers.Count;

		// An empty search submits with no login chosen; "morgan" picks a login that already
		// manages Main Depot.
		if (search != "")
		{
			await page.Find("#loginCodeSearch").InputAsync(new ChangeEventArgs { Value = search });
			page.WaitForAssertion(() => page.Find("#autocompleteResults div"));
			await page.Find("#autocompleteResults div").ClickAsync(new());
		}
		await page.Find(".Footer button").ClickAsync(new());

		Assert.Equal(alert, Assert.Single(Alerts));
		// A refused add leaves the Store's manager count and the page's single manager row as they
		// were.
		Assert.Equal(managers, Store.StoreroomManagers.Count);
		Assert.Single(page.FindAll(".Storeroom"));
	}
}
