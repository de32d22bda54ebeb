/*
 * Tests what a user meets first: the main layout's sign-in gate, the navigation menu, the home
 * page, and the admin's choice of customer and storeroom. Each test signs in as a seeded login,
 * renders one component, and checks its markup, the session service and, where a choice is made,
 * the server's Store. Typeahead results are awaited with Eventually, because they change the
 * component off the renderer's thread.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TellaZa.Web.Client.Components;
using TellaZa.Web.Client.Layout;
using TellaZa.Web.Client.Pages;

namespace TellaZa.Web.Client.Tests;

/// <summary>Sign-in gate, navigation, home and storeroom selection</summary>
public class StartTests : PortalTest
{
	/// <summary>
	/// Marker content for the layout's Body, so a test can tell whether the gate let the page
	/// through.
	/// </summary>
	static RenderFragment PageBody => b => b.AddContent(0, "PAGE BODY");

	/// <summary>
	/// A manager gets the page, a signed-in login with no storerooms is told so, and an empty login
	/// counts as not signed in.
	/// </summary>
	[Theory]
	[InlineData("manager", "PAGE BODY")]
	[InlineData("nobody", "You are not authorised to access any storerooms")]
	[InlineData("", "You are not logged in")]
	public async Task SignInGateShowsThePageOnlyToAManagerOrAdmin(string login, string expected)
	{
		await SignInAs(login);

		var layout = Render<MainLayout>(p => p.Add(l => l.Body, PageBody));

		layout.WaitForAssertion(() => Assert.Contains(expected, layout.Markup));
		// The marker must appear in the manager case and in no other, so a message cannot show
		// alongside the page.
		Assert.Equal(expected == "PAGE BODY", layout.Markup.Contains("PAGE BODY"));
	}

	[Fact]
	public async Task AfterLogoutTheUserIsNotLoggedIn()
	{
		await SignInAs("admin");
		// The logout request goes straight through the shared HttpClient, then the session is
		// synced, so the layout renders from the signed-out state and needs no wait.
		await Services.GetRequiredService<HttpClient>().GetAsync("/logout");
		await Session.SyncSessionData();

		var layout = Render<MainLayout>(p => p.Add(l => l.Body, PageBody));

		Assert.Contains("You are not logged in", layout.Markup);
	}

	[Fact]
	public async Task ManagerSwitchesStoreroomAndTheMenuFollowsItsIssueStockMode()
	{
		await SignInAs("manager");
		var menu = Render<NavMenu>();
		menu.WaitForAssertion(() => Assert.Contains("Issue Stock (Workpack)", menu.Markup));
		Assert.DoesNotContain("Add a Storeroom", menu.Markup);
		Assert.DoesNotContain("Cancel Order", menu.Markup);

		// Choosing storeroom 2 must update the session, record 2 in the Store's LastStoreroomIds
		// under key 2, and switch the Issue Stock link from the Workpack entry to issuestockmud.
		await menu.Find("#storeroomDropdown").ChangeAsync(new ChangeEventArgs { Value = "2" });

		Assert.Equal(2, Session.CurrentStoreroomId);
		Assert.Equal(2, Store.LastStoreroomIds[2]);
		menu.WaitForAssertion(() => Assert.DoesNotContain("(Workpack)", menu.Markup));
		Assert.Contains("issuestockmud", menu.Markup);
		Assert.Equal("2", menu.Find("#storeroomDropdown option[selected]").GetAttribute("value"));
	}

	[Fact]
	public async Task AdminSeesTheAdminMenuAndTheCurrentStoreroom()
	{
		// Starting in storeroom 1 lets the menu show its name, Main Depot, next to the admin-only
		// items.
		await SignInAs("admin", storeroomId: 1);

		var menu = Render<NavMenu>();

		menu.WaitForAssertion(() => Assert.Contains("Main Depot", menu.Markup));
		Assert.Contains("Change Storeroom", menu.Markup);
		foreach (var item in new[] { "Add a Storeroom", "View All Storerooms", "Add a Storeroom Manager", "Cancel Order" })
			Assert.Contains(item, menu.Markup);
	}

	[Fact]
	public async Task HomeShowsTheTilesAndSendsAnAdminWithoutStoreroomToSelectOne()
	{
		await SignInAs("admin");
		var nav = Services.GetRequiredService<NavigationManager>();

		// With no storeroom chosen the admin still gets the three tiles, and the page also sends
		// the admin on to /selectstoreroom.
		var home = Render<Home>();

		var links = home.FindAll(".mb-home-tile a").Select(a => a.GetAttribute("href")).ToList();
		Assert.Equal(new[] { "/issuestock", "/viewro", "/storeroomsettings" }, links);
		Assert.EndsWith("/selectstoreroom", nav.Uri);
	}

	[Fact]
	public async Task AdminSelectsACustomerAndOneOfItsStorerooms()
	{
		await SignInAs("admin");
		var page = Render<AdminSelectCustomerStoreroom>();

		await page.Find("#CustomerSelect").InputAsync(new ChangeEventArgs { Value = "acme" });
		// Eventually re-renders the typeahead component itself, because its search results arrive
		// off the renderer's thread.
		await Eventually(page.FindComponent<CustomerTypeahead>(), () => Assert.Contains("Acme Field Services", page.Find(".AutoCompleteList").TextContent));
		await page.Find(".AutoCompleteItem").ClickAsync(new());
		page.WaitForAssertion(() => Assert.Contains("North Site", page.Find("#StoreroomSelect").TextContent));
		await page.Find("#StoreroomSelect").ChangeAsync(new ChangeEventArgs { Value = "2" });

		page.WaitForAssertion(() => Assert.Contains("North Site Storeroom", page.Find(".session-info").TextContent));
		Assert.Equal(2, Session.CurrentStoreroomId);
		Assert.Contains("Acme Field Services", page.Find(".session-info").TextContent);
	}

	[Fact]
	public async Task CustomerSearchWithoutMatchSaysSo()
	{
		await SignInAs("admin");
		var page = Render<AdminSelectCustomerStoreroom>();

		await page.Find("#CustomerSelect").InputAsync(new ChangeEventArgs { Value = "zzz" });

		await Eventually(page.FindComponent<CustomerTypeahead>(), () => Assert.Contains("No customers found", page.Markup));
	}
}
