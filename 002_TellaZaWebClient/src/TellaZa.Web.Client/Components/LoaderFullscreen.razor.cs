/*
 * Parameters for a fullscreen loader: its text, "Loading..." by default, and the spinner's CSS
 * class.
 */
using Microsoft.AspNetCore.Components;

namespace TellaZa.Web.Client.Components;

public partial class LoaderFullscreen : ComponentBase
{
	[Parameter] public string Text { get; set; } = "Loading...";
	[Parameter] public string SpinnerClass { get; set; } = "";
}
