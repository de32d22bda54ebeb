using Microsoft.AspNetCore.Components;

namespace TellaZa.Web.Client.Components;

public partial class Loader : ComponentBase
{
	/// <summary>
	/// If set, <see cref="Text"/> will be ignored and this will be rendered instead
	/// </summary>
	[Parameter] public RenderFragment? ChildContent { get; set; }
	/// <summary>
	/// Default label, used when ChildContent is not supplied.
	/// </summary>
	[Parameter] public string Text { get; set; } = "Loading...";
	/// <summary>
	/// Empty by default.
	/// </summary>
	[Parameter] public string SpinnerClass { get; set; } = "";
}
