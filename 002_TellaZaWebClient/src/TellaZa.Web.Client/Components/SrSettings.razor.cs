/*
 * Lists storeroom settings, one row each with a lock checkbox, label, hint and a SrSettingValue
 * editor bound to the same StoreroomSettingVm. The lock checkbox writes straight into
 * setting.Locked, which SrSettingValue reads to make the editor read-only for non-admins. Only
 * admins can change it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TellaZa.Common.ViewModels;

namespace TellaZa.Web.Client.Components;
public class SrSettings : BaseComponent
{
	[Parameter]
	public IEnumerable<StoreroomSettingVm>? Settings { get; set; }

	/// <summary>
	/// Non-admins see each lock state but cannot change it.
	/// </summary>
	private bool lockedDisabled => !Session.IsWpAdmin;

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// A null list shows a loader, while an empty list renders an empty SettingList.
		if (Settings == null)
		{
			__builder.OpenComponent<Loader>(0);
			__builder.CloseComponent();
			return;
		}

		__builder.OpenElement(1, "div");
		__builder.AddAttribute(2, "class", "SettingList");
		foreach (var setting in Settings)
		{
			__builder.OpenElement(3, "div");
			__builder.AddAttribute(4, "class", "SettingWrapper");

			__builder.OpenElement(5, "div");
			__builder.AddAttribute(6, "class", "LabelWrapper col-12 col-lg-6 col-xl-4 d-flex align-items-center");

			__builder.OpenElement(7, "div");
			__builder.AddAttribute(8, "class", "LockedWrapper me-3");
			__builder.OpenElement(9, "input");
			__builder.AddAttribute(10, "class", "CheckLock");
			__builder.AddAttribute(11, "type", "checkbox");
			__builder.AddAttribute(12, "disabled", lockedDisabled);
			// The "cl-" id ties the label below to this checkbox, so clicking the padlock graphic
			// toggles it. Two settings with the same DefId would make both labels point at the
			// first checkbox.
			__builder.AddAttribute(13, "id", "cl-" + setting.DefId.ToString());
			__builder.AddAttribute(14, "checked", BindConverter.FormatValue(setting.Locked));
			// Edits the view model in place; nothing is saved here.
			__builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => setting.Locked = value, setting.Locked));
			__builder.SetUpdatesAttributeName("checked");
			__builder.CloseElement();
			__builder.AddMarkupContent(16, "\r\n\t\t\t\t\t\t");
			__builder.OpenElement(17, "label");
			__builder.AddAttribute(18, "for", "cl-" + setting.DefId.ToString());
			__builder.AddAttribute(19, "style", "--size:3rem");
			// The padlock is static markup inside the label, so clicking anywhere on it toggles
			// the checkbox.
			__builder.AddMarkupContent(20, "<div class=\"LockWrapper\"><div class=\"Lock\"><div class=\"KeyholeTop\"></div>\r\n\t\t\t\t\t\t\t\t\t<div class=\"KeyholeBot\"></div></div>\r\n\t\t\t\t\t\t\t\t<div class=\"Shackle\"></div></div>");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(21, "\r\n\r\n\t\t\t\t\t");

			__builder.OpenElement(22, "h4");
			__builder.AddAttribute(23, "class", "m-0");
			__builder.AddContent(24, setting.Label);
			__builder.CloseElement();

			__builder.CloseElement();
			__builder.AddMarkupContent(25, "\r\n\t\t\t\t");

			__builder.OpenElement(26, "div");
			__builder.AddAttribute(27, "class", "HintWrapper col-12 col-lg-6 col-xl-4 d-flex align-items-center");
			__builder.AddContent(28, setting.Hint);
			__builder.CloseElement();
			__builder.AddMarkupContent(29, "\r\n\t\t\t\t");

			__builder.OpenElement(30, "div");
			__builder.AddAttribute(31, "class", "ValueWrapper col-12 col-lg-6 col-xl-4 d-flex align-items-center justify-content-center");
			// Passing the same instance means lock and value edits act on one shared object.
			__builder.OpenComponent<SrSettingValue>(32);
			__builder.AddComponentParameter(33, "Setting", setting);
			__builder.CloseComponent();
			__builder.CloseElement();

			__builder.CloseElement();
		}
		__builder.CloseElement();
	}
}
