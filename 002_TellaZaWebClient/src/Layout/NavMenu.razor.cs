/*
 * Builds the top navigation bar. When a login id is present, it shows three dropdowns, a Reports
 * link and a tail with the user name, a storeroom picker and logout. When there is none, it shows
 * only a return button. Which Issue Stock entries appear depends on issueStockMode, a setting
 * fetched from the server whenever a current storeroom exists. Admin-only entries are gated on
 * IsWpAdmin. Initialization loads the login's storerooms and then the setting. Session changes
 * trigger a re-render and a settings reload. Picking a storeroom in the select asks the session
 * service to sync with that id.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using TellaZa.Common.Dto;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Layout;

public class NavMenu : BaseComponent
{
	private bool collapseNavMenu = true;

	private List<Storeroom> storerooms = new List<Storeroom>();

	/// <summary>
	/// Holds the setting string from the server. "WorkpackIssue", "FreeIssue" or "Both" enable the
	/// matching menu groups; null or any other value hides both, leaving only Stock Take.
	/// </summary>
	private string issueStockMode;

	private bool workpackIssue => (issueStockMode == "WorkpackIssue" || issueStockMode == "Both");

	private bool freeIssue => (issueStockMode == "FreeIssue" || issueStockMode == "Both");

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.AddMarkupContent(0, "<div class=\"custom-top\"><h4>Welcome to Zenritro EasyStore</h4></div>");
		builder.OpenElement(1, "header");
		builder.OpenElement(2, "nav");
		builder.AddAttribute(3, "class", "navbar navbar-expand-xl");
		builder.AddMarkupContent(4, "<a class=\"navbar-brand\" href=\"#\"><img src=\"https://www.zenritro.example/userfiles/Icons/Zenritro_Icons/EasyStore.png\" alt=\"Zenritro EasyStore\" style=\"height:80px;\"></a>");
		builder.AddMarkupContent(5, "<button class=\"navbar-toggler\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#navbarNavDropdown\" aria-controls=\"navbarNavDropdown\" aria-expanded=\"false\" aria-label=\"Toggle navigation\"><span class=\"navbar-toggler-icon\"></span></button>");
		builder.OpenElement(6, "div");
		builder.AddAttribute(7, "class", "collapse navbar-collapse");
		builder.AddAttribute(8, "id", "navbarNavDropdown");

		if (Session.LoginId.HasValue)
		{
			builder.OpenElement(9, "ul");
			builder.AddAttribute(10, "class", "navbar-nav me-auto");

			// Each helper call opens a region at its own outer sequence number (11 to 14), so
			// numbering inside every helper can start at 0 without colliding.
			AddDropdown(builder, 11, "navbarDropdownMenuLink", "Issue Stock", items =>
			{
				if (freeIssue)
				{
					// Each entry keeps a fixed sequence number, so an item hidden by a condition
					// does not shift the positions of the items that follow it when the tree is
					// diffed.
					AddNavItem(items, 0, "issuestockmud", "Issue Stock");
					AddNavItem(items, 1, "returnstockmud", "Return Stock");
				}
				if (workpackIssue)
				{
					// The suffix only distinguishes the two groups when both are visible. "Both"
					// yields "Issue Stock" and "Issue Stock (Workpack)", while "WorkpackIssue"
					// alone yields plain labels.
					string suffix = freeIssue ? " (Workpack)" : "";
					AddNavItem(items, 2, "issuestockworkpackmud", "Issue Stock" + suffix);
					AddNavItem(items, 3, "returnstockworkpackmud", "Return Stock" + suffix);
				}
				AddNavItem(items, 4, "stocktake", "Stock Take");
			});

			AddDropdown(builder, 12, "navbarDropdownMenuLink2", "Orders", items =>
			{
				AddNavItem(items, 0, "viewromud", "View Current Order");
				if (Session.IsWpAdmin)
				{
					AddNavItem(items, 1, "cancelro", "Cancel Order");
				}
				AddNavItem(items, 2, "viewallorders", "View All Orders");
				AddNavItem(items, 3, "customorder", "Custom Order");
				AddNavItem(items, 4, "receipt", "Receipt Delivery");
			});

			AddDropdown(builder, 13, "navbarDropdownMenuLink3", "Settings", items =>
			{
				if (Session.IsWpAdmin)
				{
					AddNavItem(items, 0, "addastoreroom", "Add a Storeroom");
					AddNavItem(items, 1, "viewallstorerooms", "View All Storerooms");
					AddNavItem(items, 2, "addastoreroommanager", "Add a Storeroom Manager");
				}
				AddNavItem(items, 3, "storeroomsettings", "Storeroom Settings");
				AddNavItem(items, 4, "inventory", "Inventory Management");
			});

			// This is a top-level link rather than a dropdown entry, so it overrides the default
			// dropdown-item class with nav-item and nav-link.
			AddNavItem(builder, 14, "reports", "Reports", itemClass: "nav-item", linkClass: "nav-link");
			builder.CloseElement();

			BuildMenuTail(builder, 15);
		}
		else
		{
			// When logged out, the bar shows no menu or storeroom picker, only this button.
			builder.AddMarkupContent(16, "<div class=\"menu-tail\"><div class=\"action-buttons\"><button class=\"btn btn-primary\">Return to Zenritro</button></div></div>");
		}

		// Closes the collapse div, the nav and the header, in that order.
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}

	private void BuildMenuTail(RenderTreeBuilder builder, int sequence)
	{
		builder.OpenRegion(sequence);
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "menu-tail");
		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "user-info nav-item");
		builder.OpenElement(4, "div");
		builder.AddContent(5, Session.UserName);
		builder.CloseElement();

		// Admins choose a storeroom on a separate page through the link. Other users choose from
		// the storerooms loaded for their login, and an empty list shows a warning instead.
		if (Session.IsWpAdmin)
		{
			bool hasStoreroom = Session.CurrentStoreroomId.HasValue;
			builder.OpenElement(6, "div");
			builder.AddContent(7, hasStoreroom ? Session.CurrentStoreroomName : "No Storeroom Selected Yet");
			builder.CloseElement();
			builder.OpenElement(8, "a");
			builder.AddAttribute(9, "class", "btn btn-sm btn-outline-primary");
			builder.AddAttribute(10, "href", "/selectstoreroom");
			builder.AddContent(11, hasStoreroom ? "Change Storeroom" : "Select Storeroom");
			builder.CloseElement();
		}
		else if (storerooms.Any())
		{
			builder.OpenElement(12, "select");
			builder.AddAttribute(13, "id", "storeroomDropdown");
			// EventCallback.Factory ties the handler to this component, so Blazor re-renders it
			// after ChangeStoreroom completes.
			builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeStoreroom));
			foreach (Storeroom storeroom in storerooms)
			{
				builder.OpenElement(15, "option");
				builder.AddAttribute(16, "value", storeroom.Id);
				// In Blazor a false boolean attribute is omitted, so only the option matching the
				// current storeroom is marked selected.
				builder.AddAttribute(17, "selected", storeroom.Id == Session.CurrentStoreroomId);
				builder.AddContent(18, storeroom.Name);
				builder.CloseElement();
			}
			builder.CloseElement();
		}
		else
		{
			builder.AddMarkupContent(19, "<div class=\"alert alert-danger p-1 m-0\"><small>No Storerooms Available</small></div>");
		}

		// Closes the user-info div; the logout button is added as its sibling inside menu-tail,
		// which the next CloseElement ends.
		builder.CloseElement();
		builder.AddMarkupContent(20, "<div class=\"action-buttons\"><a class=\"btn btn-primary\" href=\"logout\">Logout <i class=\"bi bi-box-arrow-right\"></i></a></div>");
		builder.CloseElement();
		builder.CloseRegion();
	}

	/// <summary>
	/// Emits a list item holding a toggle anchor and a menu list filled by items. The same linkId
	/// serves as the anchor id and the list's aria-labelledby value, which links the two.
	/// </summary>
	private static void AddDropdown(RenderTreeBuilder builder, int sequence, string linkId, string title, RenderFragment items)
	{
		builder.OpenRegion(sequence);
		builder.OpenElement(0, "li");
		builder.AddAttribute(1, "class", "nav-item dropdown");
		builder.AddMarkupContent(2, $"<a class=\"nav-link dropdown-toggle\" href=\"#\" id=\"{linkId}\" role=\"button\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\">{title}</a>");
		builder.OpenElement(3, "ul");
		builder.AddAttribute(4, "class", "dropdown-menu");
		builder.AddAttribute(5, "aria-labelledby", linkId);
		builder.AddContent(6, items);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseRegion();
	}

	/// <summary>
	/// A null itemClass leaves the li without a class, which suits dropdown entries. NavLink
	/// renders the anchor and adds an active class when href matches the current URL.
	/// </summary>
	private static void AddNavItem(RenderTreeBuilder builder, int sequence, string href, string text, string? itemClass = null, string linkClass = "dropdown-item")
	{
		builder.OpenRegion(sequence);
		builder.OpenElement(0, "li");
		if (itemClass is not null)
		{
			builder.AddAttribute(1, "class", itemClass);
		}
		builder.OpenComponent<NavLink>(2);
		builder.AddComponentParameter(3, "class", linkClass);
		builder.AddComponentParameter(4, "href", href);
		builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseRegion();
	}

	/// <summary>
	/// Storerooms are loaded before settings. Both read session values that may still be null if
	/// the session has not yet synced.
	/// </summary>
	protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
		await LoadStorerooms();
		await LoadSettings();
    }

	private async Task LoadStorerooms()
	{
        if (Session.LoginId is not null)
        {
			string endpoint = $"/StoreroomManager/GetStoreroomsByLoginId?loginId={Session.LoginId}";
			// A null JSON body falls back to an empty list, which the tail shows as "No Storerooms
			// Available".
			storerooms = await Http.GetFromJsonAsync<List<Storeroom>>(endpoint) ?? new List<Storeroom>();
        }
    }

	private async Task LoadSettings()
	{
		// With no current storeroom, the mode is cleared, so both issue groups disappear from the
		// menu.
		if (Session.CurrentStoreroomId is null)
		{
			issueStockMode = null;
			return;
		}

        int id = (int)TellaZa.Common.Enums.StoreroomSettingDef.IssueStockMode;
        string endpoint = $"/Repo/SettingValue?settingDefId={id}";

		issueStockMode = await GetFromServer<string>(endpoint);

		// An explicit re-render is needed because this method also runs from
		// OnSessionChangedAsync, an async void method the renderer does not await.
		StateHasChanged();
     }

	private async Task ChangeStoreroom(ChangeEventArgs e)
	{
        // Null or non-numeric option values are ignored and leave the session unchanged.
        if (e.Value is null) return;
        if (!int.TryParse(e.Value.ToString(), out int storeroomId)) return;

		await Session.SyncSessionData(desiredStoreroomId: storeroomId);
    }

	/// <summary>
	/// These two methods manage what happens when the session data is changed.
	/// </summary>
    protected override void OnSessionChanged()
    {
        // Re-renders so that login, admin and storeroom changes show up in the menu right away.
        StateHasChanged();
    }
    protected override async void OnSessionChangedAsync()
    {
		// Reloads the issue mode, which depends on the current storeroom and may change with it.
		await LoadSettings();
    }

    private void ToggleNavMenu()
	{
		collapseNavMenu = !collapseNavMenu;
	}
}
