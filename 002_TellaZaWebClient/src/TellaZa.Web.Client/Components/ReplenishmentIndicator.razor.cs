/*
 * Renders how far a stock item is from its replenishment target. With no stock, or no target set,
 * it shows a plain alert. When the current quantity already meets the target, it shows a success
 * alert. Otherwise it shows the held and target counts, two side-by-side progress bars whose
 * widths split 100 percent between stock held and stock missing, and the quantity to order.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using TellaZa.Common.Dto;

namespace TellaZa.Web.Client.Components
{
	public class ReplenishmentIndicator : ComponentBase
	{
		/// <summary>
		/// Optional; a null value is handled by the first branch of the render instead of throwing.
		/// </summary>
		[Parameter]
		public Stock? Stock { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Each branch uses its own range of sequence numbers, which Blazor's diffing relies on
			// to match output between renders, and returns early so only one layout is emitted.
			if (Stock == null)
			{
				builder.OpenComponent<MudAlert>(0);
				builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
				{
					content.AddMarkupContent(2, "\r\n\t\tNo stock information available.\r\n\t");
				}));
				builder.CloseComponent();
				return;
			}

			// A missing target is shown as replenishment being disabled, with only the current
			// quantity.
			if (!Stock.TargetQty.HasValue)
			{
				builder.OpenComponent<MudAlert>(3);
				builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
				{
					content.AddMarkupContent(5, "\r\n\t\tAuto-replenishment is disabled (");
					content.AddContent(6, Stock.CurrentQty);
					content.AddMarkupContent(7, " in stock).\r\n\t");
				}));
				builder.CloseComponent();
				return;
			}

			// Equal counts count as met: 40 held against a target of 40 gives the success alert,
			// not a bar with 0 to order.
			if (Stock.CurrentQty >= Stock.TargetQty)
			{
				builder.OpenComponent<MudAlert>(8);
				builder.AddComponentParameter(9, "Severity", Severity.Success);
				builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
				{
					content.AddMarkupContent(11, "\r\n\t\tStock levels (");
					content.AddContent(12, Stock.CurrentQty);
					content.AddContent(13, ") are already at or above target (");
					content.AddContent(14, Stock.TargetQty);
					content.AddMarkupContent(15, ").\r\n\t");
				}));
				builder.CloseComponent();
				return;
			}

			int target = Stock.TargetQty.Value;
			int current = Stock.CurrentQty;
			int required = target - current;
			// The percent is truncated toward zero, and the remaining percent is derived from it
			// so both widths always add to 100. For example, 10 of 40 gives 25 and 75, and 1 of 3
			// gives 33 and 67 with 2 to order.
			int currentPercent = (int)((double)current / target * 100);
			int remainingPercent = 100 - currentPercent;
			string currentStyle = $"width: {currentPercent}%;";
			string remainingStyle = $"width: {remainingPercent}%;";

			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "d-flex flex-wrap");
			builder.AddAttribute(18, "style", "min-width: 160px");

			builder.OpenElement(19, "div");
			builder.AddAttribute(20, "class", "w-100 d-flex justify-content-between");
			builder.OpenComponent<MudText>(21);
			builder.AddComponentParameter(22, "Typo", Typo.overline);
			builder.AddAttribute(23, "ChildContent", (RenderFragment)(content =>
			{
				content.AddContent(24, current);
				content.AddContent(25, " IN STOCK");
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(26, "\r\n\t\t\t");
			builder.OpenComponent<MudText>(27);
			builder.AddComponentParameter(28, "Typo", Typo.overline);
			builder.AddAttribute(29, "ChildContent", (RenderFragment)(content =>
			{
				content.AddContent(30, target);
				content.AddContent(31, " TARGET");
				// Bootstrap's d-none d-md-inline classes hide the word STOCK below the medium
				// breakpoint, keeping the label short on narrow screens.
				content.AddMarkupContent(32, "<span class=\"d-none d-md-inline\"> STOCK</span>");
			}));
			builder.CloseComponent();
			builder.CloseElement();

			builder.AddMarkupContent(33, "\r\n\t\t");
			builder.OpenComponent<MudProgressLinear>(34);
			builder.AddComponentParameter(35, "Color", Color.Primary);
			builder.AddComponentParameter(36, "Size", Size.Large);
			// The bars carry fixed values, 0 here and 100 on the striped one below, so what each
			// shows is set by the width styles computed above.
			builder.AddComponentParameter(37, "Value", 0d);
			builder.AddComponentParameter(38, "Style", currentStyle);
			builder.CloseComponent();

			builder.AddMarkupContent(39, "\r\n\t\t");
			builder.OpenComponent<MudProgressLinear>(40);
			builder.AddComponentParameter(41, "Color", Color.Primary);
			builder.AddComponentParameter(42, "Striped", true);
			builder.AddComponentParameter(43, "Size", Size.Large);
			builder.AddComponentParameter(44, "Value", 100d);
			builder.AddComponentParameter(45, "Style", remainingStyle);
			builder.CloseComponent();

			builder.AddMarkupContent(46, "\r\n\t\t");
			builder.OpenElement(47, "div");
			builder.AddAttribute(48, "class", "w-100 d-flex justify-content-center");
			builder.OpenComponent<MudText>(49);
			builder.AddComponentParameter(50, "Typo", Typo.button);
			builder.AddComponentParameter(51, "Color", Color.Primary);
			builder.AddAttribute(52, "ChildContent", (RenderFragment)(content =>
			{
				content.AddContent(53, required);
				content.AddMarkupContent(54, " to order\r\n\t\t\t");
			}));
			builder.CloseComponent();
			builder.CloseElement();

			builder.CloseElement();
		}
	}
}
