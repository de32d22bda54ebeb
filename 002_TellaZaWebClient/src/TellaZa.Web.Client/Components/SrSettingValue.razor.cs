/*
 * Picks an input for one storeroom setting and binds it two-way to the setting's string Value. A
 * non-null Options list takes precedence over DataType and yields a dropdown. Otherwise DataType
 * must be exactly "Checkbox", "Number", "Email", "Text" or "Date", compared case-sensitively, and
 * anything else renders an error alert. Every editor is disabled when the setting is locked and
 * the session is not an admin. The checkbox and date inputs convert to and from the stored text
 * through isChecked and SettingDate.
 */
using System.Globalization;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TellaZa.Common.ViewModels;

namespace TellaZa.Web.Client.Components;
public class SrSettingValue : BaseComponent
{
	[Parameter]
	public StoreroomSettingVm? Setting { get; set; }

	/// <summary>
	/// A null or unlocked Setting never counts as read-only, and admins can always edit.
	/// </summary>
	private bool isReadonly => !Session.IsWpAdmin && (Setting?.Locked ?? false);
	/// <summary>
	/// Reads true only for the exact text "True", so "true" or "1" shows unchecked; writing stores
	/// "True" or "False".
	/// </summary>
	private bool isChecked
	{
		get => Setting!.Value == bool.TrueString;
		set => Setting!.Value = value.ToString();
	}

	/// <summary>
	/// An unparseable or empty Value falls back to today, so the date input always shows a date;
	/// writes store the yyyy-MM-dd form the date input uses.
	/// </summary>
	private DateTime SettingDate
	{
		get
		{
			var dtStr = Setting!.Value;
			var date = DateTime.Now;
			// TryParse sets date to its default on failure, so the fallback to now has to be
			// assigned again here.
			if (!DateTime.TryParse(dtStr, out date)) date = DateTime.Now;
			return date;
		}
		set => Setting!.Value = value.ToString("yyyy-MM-dd");
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// Shows a loading indicator until the parent supplies a setting.
		if (Setting is null)
		{
			__builder.OpenComponent<Loader>(0);
			__builder.CloseComponent();
			return;
		}

		if (Setting.Options != null)
		{
			__builder.OpenElement(1, "div");
			__builder.AddAttribute(2, "class", "OptionsWrapper w-100");
			__builder.OpenElement(3, "select");
			__builder.AddAttribute(4, "class", "form-select");
			__builder.AddAttribute(5, "disabled", isReadonly);
			__builder.AddAttribute(6, "value", BindConverter.FormatValue(Setting.Value));
			__builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Setting.Value = value, Setting.Value));
			// Names the attribute the binder updates, so the browser's value stays in step with
			// what the handler stored.
			__builder.SetUpdatesAttributeName("value");
			foreach (var option in Setting.Options)
			{
				__builder.OpenElement(8, "option");
				__builder.AddAttribute(9, "value", option.Value);
				__builder.AddContent(10, option.Label);
				__builder.CloseElement();
			}
			__builder.CloseElement();
			// The hint for the currently selected option appears under the dropdown only when it
			// has visible text.
			if (!string.IsNullOrWhiteSpace(Setting.SelectedOption?.Hint))
			{
				__builder.OpenElement(11, "div");
				__builder.AddAttribute(12, "class", "OptionHint ms-2");
				__builder.OpenElement(13, "small");
				__builder.AddAttribute(14, "class", "text-muted");
				__builder.AddContent(15, Setting.SelectedOption!.Hint);
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
			return;
		}

		if (Setting.DataType == "Checkbox")
		{
			__builder.OpenElement(16, "div");
			__builder.AddAttribute(17, "class", "form-check form-switch");
			__builder.OpenElement(18, "input");
			__builder.AddAttribute(19, "class", "form-check-input");
			__builder.AddAttribute(20, "type", "checkbox");
			__builder.AddAttribute(21, "disabled", isReadonly);
			__builder.AddAttribute(22, "style", "transform:scale(1.6)");
			// The enlarged switch reads and writes through isChecked, which converts to and from
			// the stored text.
			__builder.AddAttribute(23, "checked", BindConverter.FormatValue(isChecked));
			__builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => isChecked = value, isChecked));
			__builder.SetUpdatesAttributeName("checked");
			__builder.CloseElement();
			__builder.CloseElement();
			return;
		}

		if (Setting.DataType == "Number")
		{
			__builder.OpenElement(25, "div");
			__builder.AddAttribute(26, "class", "input-group");
			__builder.OpenElement(27, "input");
			__builder.AddAttribute(28, "class", "form-control");
			__builder.AddAttribute(29, "type", "number");
			__builder.AddAttribute(30, "disabled", isReadonly);
			// min and max come straight from the setting and constrain only what the browser
			// accepts.
			__builder.AddAttribute(31, "min", Setting.MinValue);
			__builder.AddAttribute(32, "max", Setting.MaxValue);
			// Invariant culture keeps the decimal separator a dot whatever the user's locale, so
			// the stored text does not depend on culture.
			__builder.AddAttribute(33, "value", BindConverter.FormatValue(Setting.Value, CultureInfo.InvariantCulture));
			__builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Setting.Value = value, Setting.Value, CultureInfo.InvariantCulture));
			__builder.SetUpdatesAttributeName("value");
			__builder.CloseElement();
			if (!string.IsNullOrWhiteSpace(Setting.Unit))
			{
				// The unit is singular only when Value is exactly "1": with Unit "day", "1" gives
				// "day" while "3" or "1.0" gives "days" via Humanizer.
				var unitLabel = Setting.Value == "1" ? Setting.Unit : Setting.Unit.Pluralize();
				__builder.OpenElement(35, "span");
				__builder.AddAttribute(36, "class", "input-group-text");
				__builder.AddAttribute(37, "style", "width:50%");
				__builder.AddContent(38, unitLabel);
				__builder.CloseElement();
			}
			__builder.CloseElement();
			return;
		}

		if (Setting.DataType == "Email")
		{
			__builder.OpenElement(39, "input");
			__builder.AddAttribute(40, "class", "form-control");
			__builder.AddAttribute(41, "type", "email");
			__builder.AddAttribute(42, "disabled", isReadonly);
			__builder.AddAttribute(43, "value", BindConverter.FormatValue(Setting.Value));
			__builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Setting.Value = value, Setting.Value));
			__builder.SetUpdatesAttributeName("value");
			__builder.CloseElement();
			return;
		}

		if (Setting.DataType == "Text")
		{
			__builder.OpenElement(45, "input");
			__builder.AddAttribute(46, "class", "form-control");
			__builder.AddAttribute(47, "type", "text");
			__builder.AddAttribute(48, "disabled", isReadonly);
			__builder.AddAttribute(49, "value", BindConverter.FormatValue(Setting.Value));
			__builder.AddAttribute(50, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Setting.Value = value, Setting.Value));
			__builder.SetUpdatesAttributeName("value");
			__builder.CloseElement();
			return;
		}

		if (Setting.DataType == "Date")
		{
			__builder.OpenElement(51, "input");
			__builder.AddAttribute(52, "class", "form-control");
			__builder.AddAttribute(53, "type", "date");
			__builder.AddAttribute(54, "disabled", isReadonly);
			// The date input needs yyyy-MM-dd, and binding through SettingDate makes invalid
			// stored text display as today.
			__builder.AddAttribute(55, "value", BindConverter.FormatValue(SettingDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
			__builder.AddAttribute(56, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => SettingDate = value, SettingDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
			__builder.SetUpdatesAttributeName("value");
			__builder.CloseElement();
			return;
		}

		__builder.OpenElement(57, "div");
		__builder.AddAttribute(58, "class", "alert alert-danger");
		// Unknown types, including case variants such as "number", end here and show the raw
		// DataType.
		__builder.AddMarkupContent(59, "\r\n\t\tUnrecognised Data Type '");
		__builder.AddContent(60, Setting.DataType);
		__builder.AddMarkupContent(61, "'\r\n\t");
		__builder.CloseElement();
	}
}
