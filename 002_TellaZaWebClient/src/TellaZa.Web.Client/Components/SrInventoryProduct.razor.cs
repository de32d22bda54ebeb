/*
 * Renders one storeroom product as a card showing its image, code and description, with a button
 * that toggles tracking. While the product is tracked, the card also shows a StockLevels editor.
 * For products with child sizes it adds bulk actions and a per-size list. Every user action
 * mutates the StoreroomProductVm passed in and then raises OnChange, so the parent owns saving and
 * any follow-up. Tracked, IsSuperProduct and ExpandChildren decide which parts appear, and
 * Session.IsWpAdmin decides whether locked sizes can be edited or relocked.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TellaZa.Common.ViewModels;

namespace TellaZa.Web.Client.Components;

public class SrInventoryProduct : BaseComponent
{
	/// <summary>
	/// Used only to show the browser confirm dialog before child thresholds are overwritten in
	/// bulk.
	/// </summary>
	[Inject]
	private IJSRuntime JsRuntime { get; set; } = null!;

	/// <summary>
	/// Edited in place by the handlers below; a null value renders a placeholder instead of the
	/// card.
	/// </summary>
	[Parameter]
	public StoreroomProductVm Product { get; set; } = null!;

	/// <summary>
	/// Raised with no arguments after every mutation, including changes reported by nested
	/// StockLevels editors.
	/// </summary>
	[Parameter]
	public EventCallback OnChange { get; set; }

	/// <summary>
	/// Untracked products get the muted "text-bg-secondary" background; tracked ones get an empty
	/// suffix, giving "Product " with a trailing space.
	/// </summary>
	private string prodClass
	{
		get
		{
			if (Product.Tracked) return "";
			return "text-bg-secondary";
		}
	}

	/// <summary>
	/// Tracked products show a grey (secondary) Untrack button and untracked ones a blue (primary)
	/// Retrack button.
	/// </summary>
	private string trackBtnClass
	{
		get
		{
			if (Product.Tracked) return "secondary";
			return "primary";
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// Checked before any member of Product is read, since the class properties above
		// dereference it.
		if (Product is null)
		{
			__builder.AddMarkupContent(0, "<div class=\"Product alert alert-secondary\">\r\n\t\tNo product provided\r\n\t</div>");
			return;
		}

		// Each builder call takes a fixed sequence number tied to its position in the code, not a
		// running counter. Frames repeated in loops reuse the same numbers, and these must stay
		// constant so the renderer's diffing can match frames between renders.
		__builder.OpenElement(1, "div");
		__builder.AddAttribute(2, "class", "Product " + prodClass);

		__builder.OpenElement(3, "div");
		__builder.AddAttribute(4, "class", "ProductHeader");

		__builder.OpenElement(5, "div");
		__builder.AddAttribute(6, "class", "ImgWrapper");
		__builder.OpenElement(7, "img");
		__builder.AddAttribute(8, "src", Product.GetSrc());
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(9, "\r\n\t\t\t");

		__builder.OpenElement(10, "div");
		__builder.AddAttribute(11, "class", "Details");
		__builder.OpenElement(12, "div");
		__builder.AddAttribute(13, "class", "PCode text-muted");
		__builder.AddAttribute(14, "style", "font-size: 0.8rem");
		__builder.AddContent(15, Product.ProductCode);
		__builder.CloseElement();
		__builder.AddMarkupContent(16, "\r\n\t\t\t\t");
		__builder.OpenElement(17, "div");
		__builder.AddAttribute(18, "class", "Description");
		__builder.AddContent(19, Product.Description);
		__builder.CloseElement();
		// For a parent product the header shows how many sizes it has; four children render "4
		// sizes...".
		if (Product.IsSuperProduct)
		{
			__builder.OpenElement(20, "div");
			__builder.AddAttribute(21, "class", "text-primary");
			__builder.AddContent(22, Product.ChildProducts.Count);
			__builder.AddMarkupContent(23, " sizes...\r\n\t\t\t\t\t");
			__builder.CloseElement();
		}
		__builder.CloseElement();
		__builder.AddMarkupContent(24, "\r\n\t\t\t");

		__builder.OpenElement(25, "div");
		__builder.AddAttribute(26, "class", "TrackButton");
		__builder.OpenElement(27, "button");
		__builder.AddAttribute(28, "class", "btn btn-" + trackBtnClass);
		// The lambda captures Product at render time, so the click toggles the product this render
		// showed.
		__builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTracking(Product)));
		__builder.AddContent(30, Product.Tracked ? "Untrack" : "Retrack");
		__builder.CloseElement();
		__builder.CloseElement();

		__builder.CloseElement();

		// Untracked products show only the header; stock levels and size controls stay hidden
		// until retracked.
		if (Product.Tracked)
		{
			__builder.OpenElement(31, "div");
			__builder.AddAttribute(32, "class", "ProductBody");

			__builder.OpenComponent<StockLevels>(33);
			__builder.AddComponentParameter(34, "Product", Product);
			__builder.AddComponentParameter(35, "OnChange", EventCallback.Factory.Create(this, StockLevelsChanged));
			__builder.CloseComponent();

			if (Product.IsSuperProduct)
			{
				// The toggle is grey while expanded and blue while collapsed.
				var expandBtnClass = Product.ExpandChildren ? "btn-secondary" : "btn-primary";

				__builder.OpenElement(36, "div");
				__builder.AddAttribute(37, "class", "SuperActions col-12 col-xl-6");

				__builder.OpenElement(38, "div");
				__builder.AddAttribute(39, "class", "col-12 col-xl-6 px-1");
				__builder.OpenElement(40, "button");
				__builder.AddAttribute(41, "class", "btn btn-outline-primary col-12");
				__builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApplyStockThresholdsToChildren(Product)));
				__builder.AddMarkupContent(43, "\r\n\t\t\t\t\t\t\t\tApply To All Sizes\r\n\t\t\t\t\t\t\t");
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(44, "\r\n\r\n\t\t\t\t\t\t");

				__builder.OpenElement(45, "div");
				__builder.AddAttribute(46, "class", "col-12 col-xl-6 px-1");
				__builder.OpenElement(47, "button");
				__builder.AddAttribute(48, "class", "btn col-12 " + expandBtnClass);
				// Only flips the view model's expansion flag and does not raise OnChange; the
				// redraw comes from this component being the callback receiver.
				__builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Product.ToggleExpansion));
				if (Product.ExpandChildren)
				{
					__builder.AddMarkupContent(50, "<span>Collapse All Sizes &#9650;</span>");
				}
				else
				{
					__builder.AddMarkupContent(51, "<span>Show All Sizes &#9660;</span>");
				}
				__builder.CloseElement();
				__builder.CloseElement();

				__builder.CloseElement();

				if (Product.ExpandChildren)
				{
					__builder.OpenElement(52, "div");
					__builder.AddAttribute(53, "class", "ChildProducts col-12");
					// Each iteration gets its own child variable, so the click lambdas below each
					// act on their own size.
					foreach (var child in Product.ChildProducts)
					{
						__builder.OpenElement(54, "div");
						__builder.AddAttribute(55, "class", "ChildWrapper");

						__builder.OpenElement(56, "div");
						__builder.AddAttribute(57, "class", "StatWrapper col-xl-2");
						__builder.OpenElement(58, "div");
						__builder.AddAttribute(59, "class", "ColorStat");
						__builder.AddContent(60, child.Color);
						__builder.CloseElement();
						__builder.AddMarkupContent(61, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder.OpenElement(62, "div");
						__builder.AddAttribute(63, "class", "SizeStat");
						__builder.AddContent(64, child.Size);
						__builder.CloseElement();
						__builder.CloseElement();

						// A locked size seen by a non-admin gets the stock editor only, with no
						// Untrack or lock button, in the wider col-xl-10 column. This branch is
						// taken whether or not the child is tracked.
						if (child.Locked && !Session.IsWpAdmin)
						{
							__builder.OpenElement(65, "div");
							__builder.AddAttribute(66, "class", "LevelsWrapper col-xl-10");
							__builder.OpenComponent<StockLevels>(67);
							__builder.AddComponentParameter(68, "Product", child);
							__builder.AddComponentParameter(69, "SmallInputs", true);
							__builder.AddComponentParameter(70, "OnChange", EventCallback.Factory.Create(this, StockLevelsChanged));
							__builder.CloseComponent();
							__builder.CloseElement();
						}
						else if (child.Tracked)
						{
							__builder.OpenElement(71, "div");
							__builder.AddAttribute(72, "class", "LevelsWrapper col-xl-9");
							__builder.OpenComponent<StockLevels>(73);
							__builder.AddComponentParameter(74, "Product", child);
							__builder.AddComponentParameter(75, "SmallInputs", true);
							__builder.AddComponentParameter(76, "OnChange", EventCallback.Factory.Create(this, StockLevelsChanged));
							__builder.CloseComponent();
							__builder.CloseElement();
							__builder.AddMarkupContent(77, "\r\n\t\t\t\t\t\t\t\t\t\t\t");

							__builder.OpenElement(78, "div");
							__builder.AddAttribute(79, "class", "ActionsWrapper col-xl-1");
							__builder.OpenElement(80, "button");
							__builder.AddAttribute(81, "class", "btn btn-sm btn-secondary");
							__builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTracking(child)));
							__builder.AddMarkupContent(83, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tUntrack\r\n\t\t\t\t\t\t\t\t\t\t\t\t");
							__builder.CloseElement();
							// Admins get a lock toggle next to Untrack, red "Locked" or green
							// "Unlocked" for the current state.
							if (Session.IsWpAdmin)
							{
								var lockBtnClass = child.Locked ? "btn-danger" : "btn-success";
								var lockLabel = child.Locked ? "Locked" : "Unlocked";
								__builder.OpenElement(84, "button");
								__builder.AddAttribute(85, "class", "btn btn-sm " + lockBtnClass);
								__builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleLocked(child)));
								__builder.AddContent(87, lockLabel);
								__builder.CloseElement();
							}
							__builder.CloseElement();
						}
						else
						{
							// An untracked size replaces its editor with a notice and offers only
							// Retrack.
							__builder.AddMarkupContent(88, "<div class=\"LevelsWrapper col-xl-9\"><div class=\"alert alert-secondary my-0 mx-2\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tProduct will be untracked\r\n\t\t\t\t\t\t\t\t\t\t\t\t</div></div>\r\n\t\t\t\t\t\t\t\t\t\t\t");
							__builder.OpenElement(89, "div");
							__builder.AddAttribute(90, "class", "ActionsWrapper col-xl-1");
							__builder.OpenElement(91, "button");
							__builder.AddAttribute(92, "class", "btn btn-sm btn-primary");
							__builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTracking(child)));
							__builder.AddMarkupContent(94, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tRetrack\r\n\t\t\t\t\t\t\t\t\t\t\t\t");
							__builder.CloseElement();
							__builder.CloseElement();
						}

						__builder.CloseElement();
					}
					__builder.CloseElement();
				}
			}

			__builder.CloseElement();
		}

		__builder.CloseElement();
	}

	/// <summary>
	/// Shared by the main button and each size's button; the view model decides what toggling
	/// means, then OnChange lets the parent react.
	/// </summary>
	private async Task ToggleTracking(StoreroomProductVm product)
	{
		product.ToggleTracking();
		await OnChange.InvokeAsync();
	}

	private async Task ToggleLocked(StoreroomProductVm product)
	{
		product.ToggleLocked();
		await OnChange.InvokeAsync();
	}

	private async Task ApplyStockThresholdsToChildren(StoreroomProductVm product)
	{
		// Confirmation is needed only if some child differs from the parent in either threshold.
		// If all children already match, or there are none, the values are applied without a
		// prompt.
		var needsConfirmation = product.ChildProducts.Any(c => c.AlertQty != product.AlertQty || c.TargetQty != product.TargetQty);
		if (needsConfirmation)
		{
			// A null threshold on the parent is described as removal: AlertQty 5 and TargetQty
			// null give "This will set the Alert Threshold to 5 and remove target stock for all
			// sizes."
			var alertAction = (product.AlertQty.HasValue ? $"set the Alert Threshold to {product.AlertQty}" : "remove alerts");
			var targetAction = (product.TargetQty.HasValue ? $"set the Target Stock to {product.TargetQty}" : "remove target stock");

			var message = $"This will {alertAction} and {targetAction} for all sizes.";
			// Cancelling the dialog returns false and leaves the children unchanged and OnChange
			// unraised.
			if (!(await JsRuntime.InvokeAsync<bool>("confirm", message))) return;
		}

		product.ApplyStockThresholdsToChildren();
		await OnChange.InvokeAsync();
	}

	/// <summary>
	/// Relays any StockLevels edit, so the parent hears about parent and child threshold changes
	/// through the same OnChange.
	/// </summary>
	private async Task StockLevelsChanged()
	{
		await OnChange.InvokeAsync();
	}
}
