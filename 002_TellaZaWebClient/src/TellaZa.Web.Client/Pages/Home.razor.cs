/*
 * Renders the portal home page: a browser tab title, a style block, a centred heading and three
 * link tiles for issuing stock, replenishment orders and storeroom settings. Before the page
 * renders, OnInitialized reads the Session inherited from BaseComponent. If no storeroom is
 * selected, it redirects the user to the storeroom selection page.
 */
using MudBlazor;
using TellaZa.Common;
using TellaZa.Web.Client.Components;
using TellaZa.Web.Client.Services;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.JSInterop;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.AspNetCore.Components.Forms;
using System.Security.Cryptography;

namespace TellaZa.Web.Client.Pages
{
    /// <summary>
    /// Mapping to "/" makes this the page shown at the site root.
    /// </summary>
    [Route("/")]
    public class Home : BaseComponent
    {
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        /// <summary>
        /// The numeric first arguments are sequence numbers that Blazor uses to match frames
        /// between renders. Keep them fixed and increasing in source order when editing.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            // PageTitle receives its text as a ChildContent render fragment. The inner builder
            // continues the same sequence with number 2.
            __builder.AddAttribute(1, "ChildContent", ((Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "TellaZa Management");
            }
            )));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n\r\n");
            // These rules target the mb-home-tile class used by each tile below, setting link
            // colour, removing underlines and enlarging the h5 captions.
            __builder.AddMarkupContent(4, "<style>\r\n\t.mb-home-tile {\r\n\t\ttext-align: center;\r\n\t}\r\n\r\n\t\t.mb-home-tile a {\r\n\t\t\tcolor: #00473d;\r\n\t\t\ttext-decoration: none;\r\n\t\t}\r\n\r\n\t\t\t.mb-home-tile a h5 {\r\n\t\t\t\tfont-size: 26px;\r\n\t\t\t}\r\n</style>\r\n\r\n");
            __builder.AddMarkupContent(5, "<div class=\"container mt-5\"><div class=\"row\"><div class=\"col-md-12\"><h1 style=\"text-align: center;\">TellaZa Portal</h1></div></div></div>\r\n\r\n<hr>\r\n\r\n\r\n");
            __builder.AddMarkupContent(6, "<div class=\"container mt-5 mb-5\"><div class=\"row\"><div class=\"col-md-4\"><div class=\"mb-home-tile\"><a href=\"/issuestock\"><span class=\"img-wrapper\"><img class=\"img-icon\" src=\"https://assets.example/userfiles/Icons/Zenritro_Icons/Icons100/Embroidery.png\" data-src alt></span>\r\n\r\n\t\t\t\t\t<h5>Issue stock</h5></a></div></div>\r\n\r\n\t\t<div class=\"col-md-4\"><div class=\"mb-home-tile\"><a href=\"/viewro\"><span class=\"img-wrapper\"><img class=\"img-icon\" src=\"https://assets.example/userfiles/Icons/Zenritro_Icons/Icons100/mobile.png\" data-src alt></span>\r\n\r\n\t\t\t\t\t<h5>Replenishment Order</h5></a></div></div>\r\n\r\n\t\t<div class=\"col-md-4\"><div class=\"mb-home-tile\"><a href=\"/storeroomsettings\"><span class=\"img-wrapper\"><img class=\"img-icon\" src=\"https://assets.example/userfiles/Icons/Zenritro_Icons/Icons100/Desktop.png\" data-src alt></span>\r\n\r\n\t\t\t\t\t<h5>Settings</h5></a></div></div></div></div>");
        }
        protected override void OnInitialized()
        {
            // The base call comes first, so BaseComponent's own initialization runs before Session
            // is checked.
            base.OnInitialized();
            //Check if a storeroom has been selected
            if (!Session.CurrentStoreroomId.HasValue)
            {
                // A missing CurrentStoreroomId sends the user to pick a storeroom before any tile
                // is used.
                NavigationManager.NavigateTo("/selectstoreroom");
            }
        }
    }
}
