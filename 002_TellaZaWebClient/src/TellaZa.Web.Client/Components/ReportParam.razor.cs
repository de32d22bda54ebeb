/*
 * Renders one report parameter as a labelled input chosen by its data type code: text for S,
 * number for I, date for D, and checkbox for B, with a notice for anything else. Every input binds
 * to a private typed property that converts to and from the single string Value. Each property
 * setter funnels into SetValue, which stores the new string and raises ValueChanged with a
 * ReportRequestParameter carrying the parameter's name, type code and value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;
using TellaZa.Common.Bto;
using TellaZa.Common.Dto;

namespace TellaZa.Web.Client.Components
{
	public class ReportParam : ComponentBase
	{
		[Parameter]
		public required WebReportParameter Parameter { get; set; }

		[Parameter]
		public EventCallback<ReportRequestParameter> ValueChanged { get; set; }

		[Parameter]
		public string? Value { get; set; }

		// Now convenience properties to make things more readable
		private int id { get { return Parameter.Id; } }
		private string myType { get { return Parameter.DataType; } }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "input-group");

			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "input-group-text");
			builder.OpenElement(4, "label");
			// The label's for attribute and the input's id are both built as Param plus the
			// parameter Id, for example Param7, which ties the label to its input.
			builder.AddAttribute(5, "for", "Param" + id.ToString());
			builder.AddContent(6, Parameter.Label);
			builder.CloseElement();
			builder.CloseElement();

			if (myType == "S")
			{
				builder.OpenElement(7, "input");
				builder.AddAttribute(8, "class", "form-control");
				builder.AddAttribute(9, "id", "Param" + id.ToString());
				builder.AddAttribute(10, "value", BindConverter.FormatValue(stringValue));
				// The binder converts the change event's text and calls the property setter.
				// SetUpdatesAttributeName then tells the renderer that this handler updates value,
				// so the element's current value stays in step.
				builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, (string? newValue) => stringValue = newValue, stringValue));
				builder.SetUpdatesAttributeName("value");
				builder.CloseElement();
			}
			else if (myType == "I")
			{
				builder.OpenElement(12, "input");
				builder.AddAttribute(13, "class", "form-control");
				builder.AddAttribute(14, "id", "Param" + id.ToString());
				builder.AddAttribute(15, "type", "number");
				// Invariant culture keeps the number text independent of the user's locale.
				builder.AddAttribute(16, "value", BindConverter.FormatValue(intValue, CultureInfo.InvariantCulture));
				builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, (int? newValue) => intValue = newValue, intValue, CultureInfo.InvariantCulture));
				builder.SetUpdatesAttributeName("value");
				builder.CloseElement();
			}
			else if (myType == "D")
			{
				builder.OpenElement(18, "input");
				builder.AddAttribute(19, "class", "form-control");
				builder.AddAttribute(20, "id", "Param" + id.ToString());
				builder.AddAttribute(21, "type", "date");
				// The date input exchanges values as yyyy-MM-dd, so formatting and parsing both
				// use that fixed pattern.
				builder.AddAttribute(22, "value", BindConverter.FormatValue(dateValue, "yyyy-MM-dd", CultureInfo.InvariantCulture));
				builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? newValue) => dateValue = newValue, dateValue, "yyyy-MM-dd", CultureInfo.InvariantCulture));
				builder.SetUpdatesAttributeName("value");
				builder.CloseElement();
			}
			else if (myType == "B")
			{
				builder.OpenElement(24, "input");
				builder.AddAttribute(25, "class", "form-check");
				builder.AddAttribute(26, "id", "Param" + id.ToString());
				builder.AddAttribute(27, "type", "checkbox");
				builder.AddAttribute(28, "checked", BindConverter.FormatValue(boolValue));
				builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, (bool newValue) => boolValue = newValue, boolValue));
				builder.SetUpdatesAttributeName("checked");
				builder.CloseElement();
			}
			else
			{
				builder.AddMarkupContent(30, "<div class=\"input-group-text\"><div class=\"alert alert-secondary\">\r\n\t\t\t\tUnknown parameter type\r\n\t\t\t</div></div>");
			}

			builder.CloseElement();
		}

		/// <summary>
		/// Returns void so the property setters can call it directly. The equality check drops a
		/// value equal to the current one, so ValueChanged is raised only when the string actually
		/// changes.
		/// </summary>
		private async void SetValue(string? newValue)
		{
			if (Value == newValue)
			{
				return;
			}

			Value = newValue;

			ReportRequestParameter nrp = new()
			{
				Name = Parameter.ParameterName,
				DataType = myType,
				Value = Value
			};
			await ValueChanged.InvokeAsync(nrp);
		}

		// value as string
		private string? stringValue
		{
			get { return Value; }
			set { SetValue(value); }
		}

		// value as int?
		private int? intValue
		{
			// Null or text that is not an integer reads as null, so the number box shows empty.
			get { return int.TryParse(Value, out var i) ? i : null; }
			set { SetValue(value?.ToString()); }
		}

		// value as DateTime?
		private DateTime? dateValue
		{
			// Parsing uses the current culture, as does the setter's ToString. A picked date is
			// therefore stored as that culture's full date and time text, including a midnight
			// time part, and reads back as the same date.
			get { return DateTime.TryParse(Value, out var d) ? d : null; }
			set { SetValue(value?.ToString()); }
		}

		// value as bool
		private bool boolValue
		{
			// bool.TryParse ignores case, so the True or False text written by the setter reads
			// back. Null or any other text reads as unchecked.
			get { return bool.TryParse(Value, out var b) ? b : false; }
			set { SetValue($"{value}"); }
		}
	}
}
