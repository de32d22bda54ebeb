/*
 * Shows a collapsible header for a list of ProductBto items with an optional image and pre-title,
 * a title and a "selected of total" counter, and when expanded renders each item as a ProdSelect
 * bound to the same SelectedProducts set. OnParametersSet sorts the items by Description whenever
 * parameters arrive, and the counter flattens super products into their children so it counts leaf
 * items rather than list entries. Collapse starts at its parameter value and is then flipped
 * locally by the header button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using TellaZa.Common.Bto;

namespace TellaZa.Web.Client.Components
{
	public class ProdSelectGroup : ComponentBase
	{
		[Parameter] public string ImageSrc { get; set; }
		[Parameter] public string PreTitle { get; set; }
		[Parameter] public string Title { get; set; }
		[Parameter] public ICollection<ProductBto> Products { get; set; } = [];
		[Parameter] public HashSet<ProductBto> SelectedProducts { get; set; } = [];

		/// <summary>
		/// Flipped by ToggleCollapse; if a parent supplies this parameter, a parent re-render sets
		/// it back to the supplied value.
		/// </summary>
		[Parameter] public bool Collapse { get; set; } = true;
		[Parameter] public bool AllowSuperProductSelection { get; set; }



		string collapseClass => Collapse ? "collapse" : "expand";
		bool hasProducts => Products.Count > 0;
		/// <summary>
		/// Flattens one level and removes duplicates; e.g. Products [A, S] where super product S
		/// has children B and C gives {A, B, C}. Each access rebuilds the set.
		/// </summary>
		HashSet<ProductBto> leafProducts => Products
			.SelectMany(p => !p.IsSuperProduct ? [p] : p.ChildProducts)
			.ToHashSet();
		int nTotal => leafProducts.Count;
		/// <summary>
		/// Counts leaf items found in the shared set; with {A, B, C} and A and C selected the
		/// header reads "2 of 3 products selected".
		/// </summary>
		int nSelected => leafProducts.Count(p => SelectedProducts.Contains(p));

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "ProdModGroup ProdSelectGroup");

			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "Header");
			// A null ImageSrc omits the whole image wrapper; a null PreTitle likewise omits its
			// line.
			if (ImageSrc != null)
			{
				builder.OpenElement(4, "div");
				builder.AddAttribute(5, "class", "ImgWrapper");
				builder.OpenElement(6, "img");
				builder.AddAttribute(7, "src", ImageSrc);
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "Details");
			if (PreTitle != null)
			{
				builder.OpenElement(10, "div");
				builder.AddAttribute(11, "class", "MiniText");
				builder.AddContent(12, PreTitle);
				builder.CloseElement();
			}
			builder.OpenElement(13, "h4");
			builder.AddContent(14, Title);
			builder.CloseElement();
			builder.AddMarkupContent(15, "\r\n\r\n\t\t\t");
			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "ProdCount");
			// An empty list shows "No Products" instead of a zero count.
			if (hasProducts)
			{
				builder.OpenElement(18, "span");
				builder.AddAttribute(19, "class", "text-primary");
				builder.AddContent(20, nSelected);
				builder.AddContent(21, " of ");
				builder.AddContent(22, nTotal);
				builder.AddMarkupContent(23, " products selected\r\n\t\t\t\t\t");
				builder.CloseElement();
			}
			else
			{
				builder.AddMarkupContent(24, "<span class=\"text-muted\">\r\n\t\t\t\t\t\tNo Products\r\n\t\t\t\t\t</span>");
			}
			builder.CloseElement();
			builder.CloseElement();

			// The collapse button exists only when there are products, so an empty group stays
			// collapsed.
			if (hasProducts)
			{
				builder.OpenElement(25, "div");
				builder.AddAttribute(26, "class", "CollapseButton");
				builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollapse));
				builder.OpenElement(28, "span");
				builder.AddContent(29, Collapse ? "+" : "-");
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();

			// Children are rendered only while expanded; collapsing removes their components from
			// the tree.
			if (!Collapse)
			{
				builder.OpenElement(30, "div");
				builder.AddAttribute(31, "class", "Body");
				// Every child shares this group's SelectedProducts instance, so child toggles
				// update the count on the group's next render.
				foreach (var child in Products)
				{
					builder.OpenComponent<ProdSelect>(32);
					builder.AddComponentParameter(33, "Product", child);
					builder.AddComponentParameter(34, "SelectedProducts", SelectedProducts);
					builder.AddComponentParameter(35, "AllowSuperProductSelection", AllowSuperProductSelection);
					builder.CloseComponent();
				}
				builder.CloseElement();
			}

			builder.CloseElement();
		}

		protected override void OnParametersSet()
		{
			// ToList builds a new list, so the parent's collection keeps its own order while this
			// group renders children sorted by Description.
			Products = Products
				.OrderBy(p => p.Description)
				.ToList();
		}

		void ToggleCollapse()
		{
			// Runs as the button's event callback, after which this component re-renders with the
			// body shown or hidden.
			Collapse = !Collapse;
		}
	}
}
