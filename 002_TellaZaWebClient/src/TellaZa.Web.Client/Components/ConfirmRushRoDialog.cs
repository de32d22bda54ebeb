/*
 * Shows a MudBlazor dialog that asks the user to confirm rushing a replenishment order, then asks
 * the server to place it. Two flags pick what renders: the prompt with Cancel and Confirm, a
 * disabled "Submitting" button while the request runs, or a success alert with a Close button.
 * ConfirmOrder wraps the HTTP call between BeforeSubmit and AfterSubmit. These set the flags and
 * turn off the dialog's own close controls while the request runs. A failed request brings the
 * prompt back with the exception message, so the user can confirm again.
 */
namespace TellaZa.Web.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using TellaZa.Common.Dto;
using TellaZa.Common.Extensions;

public class ConfirmRushRoDialog : BaseComponent
{
	/// <summary>
	/// Cascaded from the MudBlazor dialog host; it may be null when rendered outside one, so every
	/// use checks it first.
	/// </summary>
	[CascadingParameter]
	private MudDialogInstance? MudDialog { get; set; }

	[Parameter]
	public required ReplenishmentOrder Ro { get; set; }

	/// <summary>
	/// submitting and submitted choose which content and action branch renders; error keeps the
	/// last failure message.
	/// </summary>
	private bool submitting = false;
	private bool submitted = false;
	private string? error;

	/// <summary>
	/// Sequence numbers are fixed literals so Blazor's diffing can match each call site between
	/// renders.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudDialog>(0);
		builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
		{
			title.AddMarkupContent(2, "<h3>Place Replenishment Order Now</h3>");
		}));
		builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
		{
			// Once the order is placed, only the success alert shows; the return skips the prompt
			// and any error.
			if (submitted)
			{
				content.OpenComponent<MudAlert>(4);
				content.AddComponentParameter(5, "Severity", Severity.Success);
				content.AddAttribute(6, "ChildContent", (RenderFragment)(alert =>
				{
					alert.AddMarkupContent(7, "\r\n\t\t\t\tOrder placed successfully\r\n\t\t\t");
				}));
				content.CloseComponent();
				return;
			}

			content.AddMarkupContent(8, "<p>You are about to rush this replenishment order.</p>\r\n\t\t\t");
			content.OpenElement(9, "p");
			content.AddContent(10, "This will order the items immediately. The following replenishment order will still occur on ");
			// Formats as short weekday, day with no leading zero, full month name and four-digit
			// year, in the current culture.
			content.AddContent(11, Ro.DueDate.ToString("ddd d MMMM yyyy"));
			content.AddContent(12, ".");
			content.CloseElement();

			if (error.HasContent())
			{
				content.OpenComponent<MudAlert>(13);
				content.AddComponentParameter(14, "Severity", Severity.Error);
				content.AddAttribute(15, "ChildContent", (RenderFragment)(alert =>
				{
					alert.AddContent(16, error);
				}));
				content.CloseComponent();
			}
		}));
		builder.AddAttribute(17, "DialogActions", (RenderFragment)(actions =>
		{
			if (submitted)
			{
				actions.OpenComponent<MudButton>(18);
				actions.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
				actions.AddComponentParameter(20, "Size", Size.Large);
				actions.AddAttribute(21, "ChildContent", (RenderFragment)(button =>
				{
					button.AddMarkupContent(22, "\r\n\t\t\t\tClose\r\n\t\t\t");
				}));
				actions.CloseComponent();
				return;
			}

			// While the request runs, one disabled button with a spinner replaces Cancel and
			// Confirm, so Confirm cannot be clicked twice.
			if (submitting)
			{
				actions.OpenComponent<MudButton>(23);
				actions.AddComponentParameter(24, "Disabled", true);
				actions.AddComponentParameter(25, "Size", Size.Large);
				actions.AddAttribute(26, "ChildContent", (RenderFragment)(button =>
				{
					button.OpenComponent<MudProgressCircular>(27);
					button.AddComponentParameter(28, "Class", "ms-n1");
					button.AddComponentParameter(29, "Indeterminate", true);
					button.CloseComponent();
					button.AddMarkupContent(30, "\r\n\t\t\t\t");
					button.OpenComponent<MudText>(31);
					button.AddComponentParameter(32, "Class", "ms-2");
					button.AddAttribute(33, "ChildContent", (RenderFragment)(text =>
					{
						text.AddContent(34, "Submitting");
					}));
					button.CloseComponent();
				}));
				actions.CloseComponent();
				return;
			}

			actions.OpenComponent<MudButton>(35);
			actions.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
			actions.AddComponentParameter(37, "Size", Size.Large);
			actions.AddAttribute(38, "ChildContent", (RenderFragment)(button =>
			{
				button.AddMarkupContent(39, "\r\n\t\t\t\tCancel\r\n\t\t\t");
			}));
			actions.CloseComponent();

			actions.OpenComponent<MudButton>(40);
			actions.AddComponentParameter(41, "Color", Color.Primary);
			actions.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmOrder));
			actions.AddComponentParameter(43, "Variant", Variant.Filled);
			actions.AddComponentParameter(44, "Size", Size.Large);
			actions.AddAttribute(45, "ChildContent", (RenderFragment)(button =>
			{
				button.AddMarkupContent(46, "\r\n\t\t\t\tConfirm\r\n\t\t\t");
			}));
			actions.CloseComponent();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// A network failure, or a non-success status raised by EnsureSuccessStatusCode, lands in
	/// error; finally makes AfterSubmit run either way so the dialog is unlocked again.
	/// </summary>
	private async Task ConfirmOrder()
	{
		BeforeSubmit();
		try
		{
			(await Http.GetAsync($"/ReplenishmentOrder/PlaceTheReplenishmentOrderNow?roId={Ro.Id}"))
				.EnsureSuccessStatusCode();
		}
		catch (Exception e)
		{
			error = e.Message;
		}
		finally
		{
			AfterSubmit();
		}
	}

	/// <summary>
	/// Clears any earlier error so a retry starts clean, and turns off the close button, backdrop
	/// click and Escape until the request finishes.
	/// </summary>
	private void BeforeSubmit()
	{
		error = null;
		submitted = false;
		submitting = true;

		if (MudDialog != null)
		{
			MudDialog.Options.CloseButton = false;
			MudDialog.Options.BackdropClick = false;
			MudDialog.Options.CloseOnEscapeKey = false;
		}
	}

	private void AfterSubmit()
	{
		submitting = false;
		// submitted becomes true only when no exception was recorded; otherwise the prompt returns
		// showing the error and Confirm.
		submitted = error == null;

		if (MudDialog != null)
		{
			MudDialog.Options.CloseButton = true;
			MudDialog.Options.BackdropClick = true;
			MudDialog.Options.CloseOnEscapeKey = true;
		}

		StateHasChanged();
	}

	/// <summary>
	/// Cancel gives the caller a canceled dialog result; Close, used after success, gives a normal
	/// one.
	/// </summary>
	private void Cancel()
	{
		MudDialog?.Cancel();
	}

	private void Close()
	{
		MudDialog?.Close();
	}
}
