/*
 * Renders one selectable product card that adds or removes its Product from a HashSet shared with
 * the parent when clicked. Unless AllowSuperProductSelection is set, a super product is not drawn
 * as a card but handed to a ProdSelGroup along with its child products, the same set and the
 * ShowPrice flag. Otherwise the card shows image, code, description, either a variant count or
 * colour/size text, an optional price, and a circle or check icon reflecting membership in the
 * set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using TellaZa.Common.Dto;
using TellaZa.Common.Extensions;

namespace TellaZa.Web.Client.Components
{
	public class ProdSel : ComponentBase
	{
		[Parameter] public required Product Product { get; set; }
		[Parameter] public HashSet<Product> SelectedProducts { get; set; } = [];

		[Parameter] public bool AllowSuperProductSelection { get; set; }
		[Parameter] public bool ShowPrice { get; set; }



		/// <summary>
		/// Reflects the shared set's contents at render time, so entries added by other components
		/// sharing the set also show as selected.
		/// </summary>
		bool isSelected => Product != null && SelectedProducts.Contains(Product);
		string productClass
		{
			get
			{
				if (!isSelected)
					return "";

				return "selected";
			}
		}
		/// <summary>
		/// HTML entity text; it is cast to MarkupString when rendered so the browser shows the
		/// circle or check glyph rather than the literal entity.
		/// </summary>
		string iconSymbol
		{
			get
			{
				if (!isSelected)
					return "&cir;";

				return "&check;";
			}
		}
		string[] colSizeArray => [Product?.Color, Product?.Size];
		/// <summary>
		/// Null and whitespace-only values are dropped, so Color "Red" with Size " " gives "Red",
		/// and Color "Red" with Size "M" gives "Red • M".
		/// </summary>
		string colSizeString => string.Join(" • ", colSizeArray.Where(s => !string.IsNullOrWhiteSpace(s)));
		bool hasColSize => !string.IsNullOrWhiteSpace(colSizeString);

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (Product == null)
			{
				builder.AddMarkupContent(0, "<div class=\"alert alert-secondary\">\r\n\t\tNo product provided\r\n\t</div>");
				return;
			}

			// Without permission to select a super product as a whole, the user picks among its
			// children through the group instead, and nothing below is rendered.
			if (Product.IsSuperProduct && !AllowSuperProductSelection)
			{
				builder.OpenComponent<ProdSelGroup>(1);
				builder.AddComponentParameter(2, "ImageSrc", Product.GetSrc());
				builder.AddComponentParameter(3, "Title", Product.Description);
				builder.AddComponentParameter(4, "Products", Product.ChildProducts);
				builder.AddComponentParameter(5, "SelectedProducts", SelectedProducts);
				builder.AddComponentParameter(6, "ShowPrice", ShowPrice);
				builder.CloseComponent();
				return;
			}

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "ProdMod ProdSelect " + productClass);
			// The whole card is the click target; the callback is bound to this component, so it
			// re-renders after ToggleSelected and the class and icon update.
			builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSelected));

			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "ImgWrapper");
			builder.OpenElement(12, "img");
			builder.AddAttribute(13, "src", Product.GetSrc());
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(14, "\r\n\t\t");

			builder.OpenElement(15, "div");
			builder.AddAttribute(16, "class", "Details");
			builder.OpenElement(17, "div");
			builder.AddAttribute(18, "class", "PCode text-muted");
			builder.AddAttribute(19, "style", "font-size: 0.8rem");
			builder.AddContent(20, Product.ProductCode);
			builder.CloseElement();
			builder.AddMarkupContent(21, "\r\n\t\t\t");
			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "Description");
			builder.AddContent(24, Product.Description);
			builder.CloseElement();
			// A super product that reaches here is selectable as a whole, so it shows how many
			// child products it has instead of colour/size text.
			if (Product.IsSuperProduct)
			{
				builder.OpenElement(25, "div");
				builder.AddAttribute(26, "class", "Note");
				builder.OpenElement(27, "span");
				builder.AddContent(28, Product.ChildProducts.Count);
				builder.AddMarkupContent(29, " variants...\r\n\t\t\t\t\t");
				builder.CloseElement();
				builder.CloseElement();
			}
			else if (hasColSize)
			{
				builder.OpenElement(30, "div");
				builder.AddAttribute(31, "class", "Note");
				builder.OpenElement(32, "span");
				builder.AddContent(33, colSizeString);
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();

			if (ShowPrice)
			{
				builder.OpenElement(34, "div");
				builder.AddAttribute(35, "class", "Price");
				builder.OpenElement(36, "h5");
				// A literal dollar sign followed by the price with two decimals, e.g. 12.5 renders
				// as "$12.50".
				builder.AddContent(37, $"${Product.Price:F2}");
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.OpenElement(38, "div");
			builder.AddAttribute(39, "class", "Selector");
			builder.OpenElement(40, "span");
			builder.AddContent(41, (MarkupString)iconSymbol);
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
		}

		void ToggleSelected()
		{
			if (Product == null)
				return;

			// Edits the shared set in place and raises no callback; the parent sees the change
			// only through the same HashSet instance.
			if (isSelected)
				SelectedProducts.Remove(Product);
			else
				SelectedProducts.Add(Product);
		}
	}
}
