/*
 * Draws one selectable ProductBto card and toggles that product in a HashSet shared with its
 * parent when clicked. Unless AllowSuperProductSelection is set, a super product is drawn as a
 * ProdSelectGroup of its children instead, and that group renders a ProdSelect for each child with
 * the same set, so selections at every nesting level land in one set. The card itself shows image,
 * code, description, a variant count or colour/size text, and a circle or check icon for
 * membership.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using TellaZa.Common.Bto;
using TellaZa.Common.Extensions;

namespace TellaZa.Web.Client.Components
{
    public class ProdSelect : ComponentBase
    {
		[Parameter] public ProductBto Product { get; set; }
		[Parameter] public HashSet<ProductBto> SelectedProducts { get; set; } = [];
		
		[Parameter] public bool AllowSuperProductSelection { get; set; }



		/// <summary>
		/// True only for a non-null Product that the shared set contains at render time.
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
		/// Only null values are dropped before joining, so Color "Red" with Size "M" gives "Red •
		/// M" and Color "Red" alone gives "Red".
		/// </summary>
		string colSizeString => string.Join(" • ", colSizeArray.Where(s => s != null));
		bool hasColSize => !string.IsNullOrWhiteSpace(colSizeString);

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (Product == null)
			{
				builder.AddMarkupContent(0, "<div class=\"alert alert-secondary\">\r\n\t\tNo product provided\r\n\t</div>");
				return;
			}

			// Super products become a ProdSelectGroup here; the group receives no
			// AllowSuperProductSelection value, so its own default of false applies to the
			// children it renders.
			if (Product.IsSuperProduct && !AllowSuperProductSelection)
			{
				builder.OpenComponent<ProdSelectGroup>(1);
				builder.AddComponentParameter(2, "ImageSrc", Product.GetSrc());
				builder.AddComponentParameter(3, "Title", Product.Description);
				builder.AddComponentParameter(4, "Products", Product.ChildProducts);
				builder.AddComponentParameter(5, "SelectedProducts", SelectedProducts);
				builder.CloseComponent();
				return;
			}

			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "ProdMod ProdSelect " + productClass);
			// Clicking anywhere on the card toggles membership; the callback targets this
			// component, so it re-renders and the class and icon follow the set.
			builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSelected));

			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "ImgWrapper");
			builder.OpenElement(11, "img");
			builder.AddAttribute(12, "src", Product.GetSrc());
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(13, "\r\n\t\t");

			builder.OpenElement(14, "div");
			builder.AddAttribute(15, "class", "Details");
			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "PCode text-muted");
			builder.AddAttribute(18, "style", "font-size: 0.8rem");
			builder.AddContent(19, Product.ProductCode);
			builder.CloseElement();
			builder.AddMarkupContent(20, "\r\n\t\t\t");
			builder.OpenElement(21, "div");
			builder.AddAttribute(22, "class", "Description");
			builder.AddContent(23, Product.Description);
			builder.CloseElement();
			// Shows the child count in place of colour/size for a super product that is selectable
			// as a whole.
			if (Product.IsSuperProduct)
			{
				builder.OpenElement(24, "div");
				builder.AddAttribute(25, "class", "Note");
				builder.OpenElement(26, "span");
				builder.AddContent(27, Product.ChildProducts.Count);
				builder.AddMarkupContent(28, " variants...\r\n\t\t\t\t\t");
				builder.CloseElement();
				builder.CloseElement();
			}
			else if (hasColSize)
			{
				builder.OpenElement(29, "div");
				builder.AddAttribute(30, "class", "Note");
				builder.OpenElement(31, "span");
				builder.AddContent(32, colSizeString);
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(33, "\r\n\t\t");

			builder.OpenElement(34, "div");
			builder.AddAttribute(35, "class", "Selector");
			builder.OpenElement(36, "span");
			// Cast to MarkupString so the entity is emitted as markup and displays as a glyph
			// instead of escaped text.
			builder.AddContent(37, (MarkupString)iconSymbol);
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
		}

		void ToggleSelected()
		{
			if (Product == null)
				return;

			// Changes the shared set in place without notifying the parent; anything reading the
			// set sees the new state directly.
			if (isSelected)
				SelectedProducts.Remove(Product);
			else
				SelectedProducts.Add(Product);
		}
	}
}
