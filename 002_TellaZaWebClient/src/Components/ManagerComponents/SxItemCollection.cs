using Microsoft.AspNetCore.Components;
using TellaZa.Common.Dto;


namespace TellaZa.Web.Client.Components
{
	public class SxItemCollection : ComponentBase
	{
		[Parameter]
		public ICollection<Product> Products { get; set; } = new List<Product>();

		/// <summary>
		/// Stores the currently selected <see cref="Product"/>s by their Id.
		/// </summary>
		[Parameter]
		public Dictionary<int, Product> Selection { get; set; }

		/// <summary>
		/// The html to be contained within the component.
		/// </summary>
		[Parameter]
		public RenderFragment ChildContent { get; set; }

		/// <summary>
		/// Controls whether super products are directly selectable, or whether only their children are.
		/// </summary>
		[Parameter]
		public SuperProductSelection SelectSuperProducts { get; set; } = SuperProductSelection.Direct;


		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			// An empty Products collection renders only a notice.
			if (Products.Count == 0)
			{
				__builder.AddMarkupContent(0, "<div class=\"alert alert-secondary\">\r\n\t\tNo items to display\r\n\t</div>");
				return;
			}
			__builder.OpenElement(1, "div");
			__builder.AddAttribute(2, "class", "ItemCollection");
			foreach (var product in Products)
			{
			}
			__builder.CloseElement();
		}

		/// <summary>
		/// Values for SelectSuperProducts. Direct lets super products be selected directly, and
		/// Direct is the default.
		/// </summary>
		public enum SuperProductSelection
		{
			None, Direct, Cascade
		};
	}
}
