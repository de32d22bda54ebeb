/*
 * Edits the stock settings of one StoreroomProductVm in place and raises OnChange after every
 * change. The alert and target quantities are optional: each shows an "Add" button when absent, or
 * an X button plus a number input when present. Removing a value stores it in prevAlertQty or
 * prevTargetQty, so the matching Add restores it. Before any removal, Add restores 0. Non-super
 * products also show a read-only current quantity and a consigned quantity that only admins can
 * edit.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using TellaZa.Common.ViewModels;

namespace TellaZa.Web.Client.Components
{
	public class StockLevels : BaseComponent
	{
		[Parameter]
		public StoreroomProductVm Product { get; set; } = default!;

		[Parameter]
		public bool SmallInputs { get; set; }


		[Parameter]
		public EventCallback OnChange { get; set; }

		/// <summary>
		/// btnClass applies only to the Add buttons and inputGroupClass to the input groups. The X
		/// buttons keep their normal size either way.
		/// </summary>
		private string btnClass => SmallInputs ? "btn-sm" : "";
		private string inputGroupClass => SmallInputs ? "input-group-sm" : "";

		/// <summary>
		/// Values removed with the X buttons, restored by the Add buttons. For example, AlertQty 5
		/// becomes null on remove with prevAlertQty 5, and Add sets it back to 5.
		/// </summary>
		int prevAlertQty;
		int prevTargetQty;

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			// A missing Product renders only a dash, so the handlers below always see a non-null
			// Product.
			if (Product == null)
			{
				__builder.AddMarkupContent(0, "<div>—</div>");
				return;
			}
			// Super products show only two sections, each col-xl-6, inside a half-width grid.
			// Other products show four col-xl-3 sections across a full-width grid.
			string gridClasses = Product.IsSuperProduct ? "col-xl-6" : "col-xl-12";
			string elementClasses = Product.IsSuperProduct ? "col-xl-6" : "col-xl-3";
			__builder.OpenElement(1, "div");
			__builder.AddAttribute(2, "class", "StockLevels d-flex flex-wrap col-12 " + gridClasses);
			__builder.OpenElement(3, "section");
			__builder.AddAttribute(4, "class", "AlertQty col-12 " + elementClasses);
			// A null AlertQty renders the Add button. Any value, including 0, renders the
			// removable input.
			if (!Product.AlertQty.HasValue)
			{
				__builder.OpenElement(5, "button");
				__builder.AddAttribute(6, "class", "btn btn-outline-success " + btnClass);
				__builder.AddAttribute(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<Task>(AddAlertQty)));
				__builder.AddMarkupContent(8, "\r\n\t\t\t\t\tAdd Alert Threshold\r\n\t\t\t\t");
				__builder.CloseElement();
			}
			else
			{
				__builder.OpenElement(9, "div");
				__builder.AddAttribute(10, "class", "input-group " + inputGroupClass);
				__builder.OpenElement(11, "button");
				__builder.AddAttribute(12, "class", "btn btn-outline-secondary col-2");
				__builder.AddAttribute(13, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<Task>(RemoveAlertQty)));
				__builder.AddContent(14, "X");
				__builder.CloseElement();
				__builder.AddMarkupContent(15, "\r\n\t\t\t\t\t");
				__builder.AddMarkupContent(16, "<span class=\"input-group-text col-5\">\r\n\t\t\t\t\t\tAlert Qty\r\n\t\t\t\t\t</span>\r\n\t\t\t\t\t");
				__builder.OpenElement(17, "input");
				__builder.AddAttribute(18, "class", "form-control col-5");
				__builder.AddAttribute(19, "type", "number");
				__builder.AddAttribute(20, "value", Product.AlertQty);
				// The input is not two-way bound: UpdateAlertQty writes back only text that parses
				// as an int.
				__builder.AddAttribute(21, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new Func<Microsoft.AspNetCore.Components.ChangeEventArgs, Task>(UpdateAlertQty)));
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.AddMarkupContent(22, "\r\n\r\n\t\t");
			__builder.OpenElement(23, "section");
			__builder.AddAttribute(24, "class", "TargetQty col-12 " + elementClasses);
			if (!Product.TargetQty.HasValue)
			{
				__builder.OpenElement(25, "button");
				__builder.AddAttribute(26, "class", "btn btn-outline-success " + btnClass);
				__builder.AddAttribute(27, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<Task>(AddTargetQty)));
				__builder.AddMarkupContent(28, "\r\n\t\t\t\t\tAdd Target Stock\r\n\t\t\t\t");
				__builder.CloseElement();
			}
			else
			{
				__builder.OpenElement(29, "div");
				__builder.AddAttribute(30, "class", "input-group " + inputGroupClass);
				__builder.OpenElement(31, "button");
				__builder.AddAttribute(32, "class", "btn btn-outline-secondary col-2");
				__builder.AddAttribute(33, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<Task>(RemoveTargetQty)));
				__builder.AddContent(34, "X");
				__builder.CloseElement();
				__builder.AddMarkupContent(35, "\r\n\t\t\t\t\t");
				__builder.AddMarkupContent(36, "<span class=\"input-group-text col-5\">\r\n\t\t\t\t\t\tTarget Qty\r\n\t\t\t\t\t</span>\r\n\t\t\t\t\t");
				__builder.OpenElement(37, "input");
				__builder.AddAttribute(38, "class", "form-control col-5");
				__builder.AddAttribute(39, "type", "number");
				__builder.AddAttribute(40, "value", Product.TargetQty);
				__builder.AddAttribute(41, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new Func<Microsoft.AspNetCore.Components.ChangeEventArgs, Task>(UpdateTargetQty)));
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
			// Current and consigned quantities exist only for non-super products.
			if (!Product.IsSuperProduct)
			{
				__builder.OpenElement(42, "section");
				__builder.AddAttribute(43, "class", "CurrentQty col-12 " + elementClasses);
				__builder.OpenElement(44, "div");
				__builder.AddAttribute(45, "class", "input-group " + inputGroupClass);
				__builder.AddMarkupContent(46, "<span class=\"input-group-text col-6\">Current Qty</span>\r\n\t\t\t\t\t");
				__builder.OpenElement(47, "input");
				__builder.AddAttribute(48, "class", "form-control col-6");
				__builder.AddAttribute(49, "type", "number");
				__builder.AddAttribute(50, "value", Product.CurrentQty);
				__builder.AddAttribute(51, "readonly", true);
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.OpenElement(52, "section");
				__builder.AddAttribute(53, "class", "ConsignedQty col-12 " + elementClasses);
				__builder.OpenElement(54, "div");
				__builder.AddAttribute(55, "class", "input-group " + inputGroupClass);
				__builder.AddMarkupContent(56, "<span class=\"input-group-text col-6\">Consigned Qty</span>\r\n\t\t\t\t\t");
				__builder.OpenElement(57, "input");
				__builder.AddAttribute(58, "class", "form-control col-6");
				__builder.AddAttribute(59, "type", "number");
				__builder.AddAttribute(60, "value", Product.ConsignedQty);
				__builder.AddAttribute(61, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new Func<Microsoft.AspNetCore.Components.ChangeEventArgs, Task>(UpdateConsignedQty)));
				// Blazor omits a false boolean attribute, so admins get an editable input and
				// everyone else a read-only one.
				__builder.AddAttribute(62, "readonly", !Session.IsWpAdmin);
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
		}

		#region Events
		async Task AddAlertQty()
		{
			Product.AlertQty = prevAlertQty;
			await OnChange.InvokeAsync();
		}
		async Task AddTargetQty()
		{
			Product.TargetQty = prevTargetQty;
			await OnChange.InvokeAsync();
		}
		async Task RemoveAlertQty()
		{
			// The X is shown only while AlertQty has a value, so the ?? 0 only guards the nullable
			// type.
			prevAlertQty = Product.AlertQty ?? 0;
			Product.AlertQty = null;
			await OnChange.InvokeAsync();
		}
		async Task RemoveTargetQty()
		{
			prevTargetQty = Product.TargetQty ?? 0;
			Product.TargetQty = null;
			await OnChange.InvokeAsync();
		}
		async Task UpdateAlertQty(ChangeEventArgs e)
		{
			// Text that is not an int, such as "" or "2.5", leaves AlertQty unchanged and raises
			// no OnChange. Clearing the box therefore does not remove the threshold; the X button
			// does that.
			if (int.TryParse(e.Value?.ToString(), out int qty))
			{
				Product.AlertQty = qty;
				await OnChange.InvokeAsync();
			}
		}
		async Task UpdateTargetQty(ChangeEventArgs e)
		{
			// Same parsing rule as UpdateAlertQty: unparsable text leaves TargetQty unchanged and
			// raises no OnChange.
			if (int.TryParse(e.Value?.ToString(), out int qty))
			{
				Product.TargetQty = qty;
				await OnChange.InvokeAsync();
			}
		}
		async Task UpdateConsignedQty(ChangeEventArgs e)
		{
			// Fires only from the editable admin input. Unparsable text is ignored as in the other
			// update handlers.
			if (int.TryParse(e.Value?.ToString(), out int qty))
			{
				Product.ConsignedQty = qty;
				await OnChange.InvokeAsync();
			}
		}
		#endregion
	}
}
