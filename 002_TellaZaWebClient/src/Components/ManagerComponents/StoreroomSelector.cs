/*
 * Renders a storeroom dropdown from AvailableStorerooms. The select is bound to the
 * selectedStoreroomId property, whose setter stores the new id in SelectedStoreroomId and raises
 * OnChange with the matching Storeroom, or null. A Loader replaces the select while the list is
 * null.
 */
using Microsoft.AspNetCore.Components;
using TellaZa.Common.Dto;

namespace TellaZa.Web.Client.Components
{
	public class StoreroomSelector : BaseComponent
	{
		[Parameter]
		public List<Storeroom> AvailableStorerooms { get; set; } = new();

		[Parameter]
		public int? SelectedStoreroomId { get; set; }

		[Parameter]
		public EventCallback<Storeroom?> OnChange { get; set; }

		/// <summary>
		/// The list defaults to empty, so it is null only when the parent passes null.
		/// </summary>
		bool loadingStorerooms => AvailableStorerooms == null;

		/// <summary>
		/// Bind target for the select. Reads and writes go straight through to the
		/// SelectedStoreroomId parameter, so a later parent render can overwrite the local choice.
		/// </summary>
		int? selectedStoreroomId
		{
			get => this.SelectedStoreroomId;
			set
			{
				this.SelectedStoreroomId = value;
				// Choosing the -1 placeholder, or any id missing from the list, finds no match and
				// sends null to OnChange.
				OnChange.InvokeAsync(AvailableStorerooms.FirstOrDefault(x => x.Id == value));
			}
		}

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "input-group");
			__builder.AddMarkupContent(2, "<div class=\"input-group-text\"><label for=\"StoreroomSelect\">Select Storeroom</label></div>");
			if (loadingStorerooms)
			{
				__builder.OpenElement(3, "div");
				__builder.AddAttribute(4, "class", "input-group-text");
				__builder.OpenComponent<Loader>(5);
				__builder.AddComponentParameter(6, "Text", "Loading storerooms...");
				__builder.CloseComponent();
				__builder.CloseElement();
			}
			else
			{
				__builder.OpenElement(7, "select");
				__builder.AddAttribute(8, "class", "form-select");
				__builder.AddAttribute(9, "id", "StoreroomSelect");
				__builder.AddAttribute(10, "value", BindConverter.FormatValue(selectedStoreroomId));
				// The binder converts the chosen option's value to int? before calling the setter.
				// The placeholder therefore arrives as -1, not null.
				__builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, (int? __value) => selectedStoreroomId = __value, selectedStoreroomId));
				__builder.SetUpdatesAttributeName("value");
				__builder.OpenElement(12, "option");
				// This placeholder value is never a storeroom Id, so selecting it reports null.
				__builder.AddAttribute(13, "value", "-1");
				__builder.AddContent(14, "No Storeroom selected");
				__builder.CloseElement();
				foreach (var storeroom in AvailableStorerooms)
				{
					__builder.OpenElement(15, "option");
					__builder.AddAttribute(16, "value", storeroom.Id);
					__builder.AddContent(17, storeroom.Name);
					__builder.CloseElement();
				}
				__builder.CloseElement();
			}
			__builder.CloseElement();
		}
	}
}
