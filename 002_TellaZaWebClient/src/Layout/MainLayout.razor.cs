/*
 * Renders the application shell: the MudBlazor theme, popover, dialog and snackbar providers, then
 * a MudLayout that holds the navigation menu and a main content area. The main area works as a
 * gate on the injected session service. It shows a loader while the session is loading, a notice
 * when there is no login id, and another notice when the user is neither an admin nor a storeroom
 * manager. Only when all these checks pass does it render the routed page Body. The layout
 * subscribes to SessionDataChanged when it initializes and unsubscribes on Dispose, so each
 * session change re-renders the shell and re-runs the gate.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TellaZa.Web.Client.Components;
using TellaZa.Web.Client.Services;
using MudBlazor;

namespace TellaZa.Web.Client.Layout;

public class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject]
    private ISessionService Session { get; set; }

    /// <summary>
    /// Custom light palette using the same green for primary and primary text, with an orange
    /// secondary. All six heading levels use a serif font stack with fallbacks, H3 is reduced to
    /// 1.5rem, and the overline is tightened.
    /// </summary>
    private MudTheme WpSrTheme = new MudTheme
    {
        PaletteLight = new PaletteLight
        {
            Primary = "#00473d",
            TextPrimary = "#00473d",
            Secondary = Colors.Orange.Default
        },
        Typography = new Typography
        {
            H1 = new H1 { FontFamily = new[] { "tiempos", "Times", "serif" } },
            H2 = new H2 { FontFamily = new[] { "tiempos", "Times", "serif" } },
            H3 = new H3 { FontFamily = new[] { "tiempos", "Times", "serif" }, FontSize = "1.5rem" },
            H4 = new H4 { FontFamily = new[] { "tiempos", "Times", "serif" } },
            H5 = new H5 { FontFamily = new[] { "tiempos", "Times", "serif" } },
            H6 = new H6 { FontFamily = new[] { "tiempos", "Times", "serif" } },
            Overline = new Overline { FontSize = "0.7rem", LetterSpacing = "0", LineHeight = 1.2 }
        }
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The providers are rendered once as siblings ahead of the layout so that MudBlazor
        // popovers, dialogs and snackbars opened from any page have a host.
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddComponentParameter(1, "Theme", WpSrTheme);
        builder.CloseComponent();
        builder.OpenComponent<MudPopoverProvider>(2);
        builder.CloseComponent();
        builder.OpenComponent<MudDialogProvider>(3);
        builder.CloseComponent();
        builder.OpenComponent<MudSnackbarProvider>(4);
        builder.CloseComponent();

        builder.OpenComponent<MudLayout>(5);
        // The lambda receives its own builder, so sequence numbers restart at 0 inside this
        // fragment without clashing with the outer ones.
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<NavMenu>(0);
            layout.CloseComponent();
            layout.OpenComponent<MudMainContent>(1);
            // Passing the method as a fragment means it is evaluated on each render of
            // MudMainContent, so it reads the session state current at that moment.
            layout.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildMainContent);
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildMainContent(RenderTreeBuilder builder)
    {
        // Loading is checked first. With the shown SessionService, LoginId stays null until a sync
        // completes, so this order keeps the not-logged-in notice from flashing during startup.
        if (Session.Loading)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex justify-content-center");
            builder.OpenComponent<Loader>(4);
            builder.AddComponentParameter(5, "Text", "Authenticating...");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!Session.LoginId.HasValue)
        {
            builder.AddMarkupContent(6, NoticeMarkup("You are not logged in. Please return to the Zenritro site and login to access the Storeroom portal."));
        }
        else if (!Session.IsWpAdmin && !Session.StoreroomManagerId.HasValue)
        {
            builder.AddMarkupContent(7, NoticeMarkup("You are not authorised to access any storerooms. Please contact Zenritro to set up your account."));
        }
        else
        {
            builder.AddContent(8, Body);
        }
    }

    private static string NoticeMarkup(string message)
    {
        return $"<div class=\"container\"><div class=\"d-flex justify-content-center\"><div class=\"alert alert-secondary\">{message}</div></div></div>";
    }

    /// <summary>
    /// StateHasChanged matches the Action signature of the event, so it can be attached directly.
    /// Dispose must remove the same handler, or the service would keep calling into a disposed
    /// layout.
    /// </summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Session.SessionDataChanged += StateHasChanged;
    }

    public void Dispose()
    {
        Session.SessionDataChanged -= StateHasChanged;
    }
}
