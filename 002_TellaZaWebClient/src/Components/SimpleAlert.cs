/*
 * Shows an alert box whose Bootstrap-style class comes from Class and whose text is
 * MessageOverride when it is set, or otherwise the child content; nothing renders while Visible is
 * false. Show, Hide and the shortcut methods change these values directly and call
 * StateHasChanged, so a parent holding a reference can drive the alert without passing new
 * parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TellaZa.Common.Enums;

namespace TellaZa.Web.Client.Components
{
	public class SimpleAlert : ComponentBase
	{
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			if (Visible)
			{
				__builder.OpenElement(0, "div");
				__builder.AddAttribute(1, "class", "alert " + htmlClass);

				if (MessageOverride != null)
				{
					__builder.AddContent(2, MessageOverride);
				}
				else
				{
					__builder.AddContent(3, ChildContent);
				}

				__builder.CloseElement();
			}
		}

		#region Properties

		[Parameter] public bool Visible { get; set; } = false;

		[Parameter] public RenderFragment ChildContent { get; set; }

		[Parameter] public AlertClass Class { get; set; } = AlertClass.Secondary;

		/// <summary>
		/// This is not a parameter, so it is set only through Show and cleared by
		/// ClearMessageOverride.
		/// </summary>
		public string? MessageOverride { get; set; }

		#endregion

		#region Property Accessors

		/// <summary>
		/// Any value not listed falls back to alert-secondary.
		/// </summary>
		private string htmlClass => Class switch
		{
			AlertClass.Primary => "alert-primary",
			AlertClass.Secondary => "alert-secondary",
			AlertClass.Success => "alert-success",
			AlertClass.Danger => "alert-danger",
			AlertClass.Warning => "alert-warning",
			AlertClass.Info => "alert-info",
			AlertClass.Light => "alert-light",
			AlertClass.Dark => "alert-dark",
			_ => "alert-secondary"
		};

		#endregion

		#region Methods

		/// <summary>
		/// A null argument keeps the current value, so Show() with no arguments shows the last
		/// class and override again.
		/// </summary>
		public void Show(AlertClass? alertClass = null, string? message = null)
		{
			if (alertClass.HasValue) { Class = alertClass.Value; }
			if (message != null) { MessageOverride = message; }

			Visible = true;

			StateHasChanged();
		}

		public void Hide()
		{
			Visible = false;
			StateHasChanged();
		}

		public void ClearMessageOverride()
		{
			MessageOverride = null;

			Hide();
		}

		public void Success(string message) => Show(AlertClass.Success, message);

		public void Error(string message) => Show(AlertClass.Danger, message);

		public void Warning(string message) => Show(AlertClass.Warning, message);

		#endregion
	}
}
