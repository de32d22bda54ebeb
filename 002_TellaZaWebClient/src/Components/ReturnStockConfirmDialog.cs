/*
 * Shows a MudBlazor dialog that lists each issue transaction with the quantity to be returned,
 * posts one return request per transaction, and shows progress for each row and for the whole
 * batch. OnParametersSet marks every key of ReturnQtys as Ready before rendering. Confirm or Retry
 * runs ConfirmReturnStock, which blocks closing the dialog (StartSync), sends each unfinished row
 * through ReturnProduct, and records Success or Error with a message. EndSync then sets the
 * overall status and allows closing again. Close hands back the Ids of the rows that succeeded.
 * The dictionaries, comment and globalReturnStatus are the state these methods share.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Net.Http.Json;
using TellaZa.Common.Bto;
using TellaZa.Common.Dto;
using TellaZa.Common.Extensions;

namespace TellaZa.Web.Client.Components
{
	public class ReturnStockConfirmDialog : BaseComponent
	{
		/// <summary>
		/// Progress states for each row and for the whole dialog; Ready is the enum's default
		/// value, so globalReturnStatus starts as Ready and the Cancel and Confirm buttons show
		/// first.
		/// </summary>
		enum ReturnStatus { Ready, Busy, Success, Error }

		private ReturnStatus globalReturnStatus;

		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenComponent<MudDialog>(0);
			__builder.AddAttribute(1, "TitleContent", (RenderFragment)((RenderTreeBuilder __builder2) => {
				__builder2.AddMarkupContent(2, "<h3>Return Stock to Storeroom</h3>");
			}
			));
			__builder.AddAttribute(3, "DialogContent", (RenderFragment)((RenderTreeBuilder __builder2) => {
				__builder2.AddMarkupContent(4, "\r\n\t\tYou are about to return the following stock back to the storeroom inventory.\r\n\r\n");
				// One row per transaction key; the returnStatuses lookups below rely on
				// OnParametersSet having added every key before rendering.
				foreach (var issue in ReturnQtys.Keys)
				{
					var Product = issue.Product;
					__builder2.OpenElement(5, "div");
					__builder2.AddAttribute(6, "class", "ProdMod");
					__builder2.AddAttribute(7, "style", "--box-size: 50px;");
					__builder2.OpenElement(8, "div");
					__builder2.AddAttribute(9, "class", "Header");
					__builder2.OpenElement(10, "div");
					__builder2.AddAttribute(11, "class", "ImgWrapper");
					__builder2.OpenElement(12, "img");
					__builder2.AddAttribute(13, "src", AttachmentExtensions.GetSrc(Product));
					__builder2.CloseElement();
					__builder2.CloseElement();
					__builder2.CloseElement();
					__builder2.AddMarkupContent(14, "\r\n\t\t\t\t");
					__builder2.OpenElement(15, "div");
					__builder2.AddAttribute(16, "class", "Details");
					__builder2.OpenElement(17, "div");
					__builder2.AddAttribute(18, "class", "MiniText");
					__builder2.AddContent(19, Product.ProductCode);
					__builder2.CloseElement();
					__builder2.AddMarkupContent(20, "\r\n\t\t\t\t\t");
					__builder2.OpenElement(21, "div");
					__builder2.AddAttribute(22, "class", "Title");
					__builder2.AddContent(23, Product.Description);
					__builder2.CloseElement();
					__builder2.AddMarkupContent(24, "\r\n\t\t\t\t\t");
					__builder2.OpenElement(25, "div");
					__builder2.AddAttribute(26, "class", "MiniText");
					__builder2.AddContent(27, Product.Color);
					__builder2.AddMarkupContent(28, " • ");
					__builder2.AddContent(29, Product.Size);
					__builder2.CloseElement();
					__builder2.AddMarkupContent(30, "\r\n\t\t\t\t\t");
					__builder2.OpenElement(31, "div");
					__builder2.AddAttribute(32, "class", "MiniText text-muted");
					__builder2.OpenElement(33, "span");
					__builder2.AddContent(34, issue.Qty);
					__builder2.AddContent(35, " issued");
					__builder2.CloseElement();
					// The returned count shows only when part of the issued quantity is no longer
					// returnable, e.g. Qty 10 with ReturnableQty 7 adds the ReturnedQty text.
					if (issue.ReturnableQty != issue.Qty)
					{
						__builder2.OpenElement(36, "span");
						__builder2.AddAttribute(37, "class", "text-info");
						__builder2.AddContent(38, " (");
						__builder2.AddContent(39, issue.ReturnedQty);
						__builder2.AddContent(40, " returned)");
						__builder2.CloseElement();
					}
					__builder2.CloseElement();
					// The message comes from returnErrors, which ConfirmReturnStock fills with the
					// exception text for this row.
					if (returnStatuses[issue] == ReturnStatus.Error)
					{
						__builder2.OpenComponent<MudText>(41);
						__builder2.AddComponentParameter(42, "Color", MudBlazor.Color.Error);
						__builder2.AddAttribute(43, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
							__builder3.AddContent(44, returnErrors[issue]);
						}
						));
						__builder2.CloseComponent();
					}
					__builder2.CloseElement();
					__builder2.AddMarkupContent(45, "\r\n\t\t\t\t");
					__builder2.OpenElement(46, "div");
					__builder2.AddAttribute(47, "class", "Selector");

					// The right-hand cell follows the row status: the quantity to return while
					// Ready, a spinner while its request runs, then a check or error icon.
					if (returnStatuses[issue] == ReturnStatus.Ready)
					{
						__builder2.OpenElement(48, "h3");
						__builder2.AddContent(49, ReturnQtys[issue]);
						__builder2.CloseElement();
					}
					else if (returnStatuses[issue] == ReturnStatus.Busy)
					{
						__builder2.OpenComponent<Loader>(50);
						__builder2.AddComponentParameter(51, "Text", "");
						__builder2.CloseComponent();
					}
					else if (returnStatuses[issue] == ReturnStatus.Success)
					{
						__builder2.OpenComponent<MudIcon>(52);
						__builder2.AddComponentParameter(53, "Icon", Icons.Material.Filled.Check);
						__builder2.AddComponentParameter(54, "Color", MudBlazor.Color.Success);
						__builder2.CloseComponent();
					}
					else if (returnStatuses[issue] == ReturnStatus.Error)
					{
						__builder2.OpenComponent<MudIcon>(55);
						__builder2.AddComponentParameter(56, "Icon", Icons.Material.Filled.Error);
						__builder2.AddComponentParameter(57, "Color", MudBlazor.Color.Error);
						__builder2.CloseComponent();
					}

					__builder2.CloseElement();

					__builder2.CloseElement();
				}
				__builder2.OpenComponent<MudTextField<string?>>(58);
				__builder2.AddComponentParameter(59, "Label", "Comment (Optional)");
				__builder2.AddComponentParameter(60, "Variant", Variant.Outlined);
				__builder2.AddComponentParameter(61, "Lines", 3);
				__builder2.AddComponentParameter(62, "Value", comment);
				// The binding keeps comment current as the user types, and the same comment is
				// sent with every return request.
				__builder2.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<string?>(this, __value => comment = __value));
				__builder2.CloseComponent();
			}
			));
			__builder.AddAttribute(64, "DialogActions", (RenderFragment)((RenderTreeBuilder __builder2) => {
				// The buttons follow the overall status: Confirm starts the returns, Busy shows a
				// disabled spinner button, and after an error Retry runs ConfirmReturnStock again,
				// which skips rows already returned.
				if (globalReturnStatus == ReturnStatus.Ready)
				{
					__builder2.OpenComponent<MudButton>(65);
					__builder2.AddComponentParameter(66, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Close));
					__builder2.AddAttribute(67, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
						__builder3.AddContent(68, "Cancel");
					}
					));
					__builder2.CloseComponent();
					__builder2.AddMarkupContent(69, "\r\n\t\t\t");
					__builder2.OpenComponent<MudButton>(70);
					__builder2.AddComponentParameter(71, "Color", MudBlazor.Color.Primary);
					__builder2.AddComponentParameter(72, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ConfirmReturnStock));
					__builder2.AddAttribute(73, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
						__builder3.AddContent(74, "Confirm");
					}
					));
					__builder2.CloseComponent();
				}
				else if (globalReturnStatus == ReturnStatus.Busy)
				{
					__builder2.OpenComponent<MudButton>(75);
					__builder2.AddComponentParameter(76, "Disabled", true);
					__builder2.AddAttribute(77, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
						__builder3.OpenComponent<Loader>(78);
						__builder3.AddComponentParameter(79, "Text", "Returning Stock");
						__builder3.AddComponentParameter(80, "SpinnerClass", "spinner-border-sm");
						__builder3.CloseComponent();
					}
					));
					__builder2.CloseComponent();
				}
				else if (globalReturnStatus == ReturnStatus.Success)
				{
					__builder2.OpenComponent<MudButton>(81);
					__builder2.AddComponentParameter(82, "Color", MudBlazor.Color.Success);
					__builder2.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Close));
					__builder2.AddAttribute(84, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
						__builder3.AddContent(85, "Close");
					}
					));
					__builder2.CloseComponent();
				}
				else if (globalReturnStatus == ReturnStatus.Error)
				{
					__builder2.OpenComponent<MudButton>(86);
					__builder2.AddComponentParameter(87, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Close));
					__builder2.AddAttribute(88, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
						__builder3.AddContent(89, "Close");
					}
					));
					__builder2.CloseComponent();
					__builder2.AddMarkupContent(90, "\r\n\t\t\t");
					__builder2.OpenComponent<MudButton>(91);
					__builder2.AddComponentParameter(92, "Color", MudBlazor.Color.Error);
					__builder2.AddComponentParameter(93, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ConfirmReturnStock));
					__builder2.AddAttribute(94, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
						__builder3.AddContent(95, "Retry");
					}
					));
					__builder2.CloseComponent();
				}
			}
			));
			__builder.CloseComponent();
		}

		[CascadingParameter] private MudBlazor.MudDialogInstance MudDialog { get; set; }

		/// <summary>
		/// Quantity to return for each issue transaction; its keys also drive the rows, the status
		/// map and the requests.
		/// </summary>
		[Parameter] public required Dictionary<Transaction, int> ReturnQtys { get; set; }

		/// <summary>
		/// Status per transaction, shared by rendering, ConfirmReturnStock, EndSync and Close.
		/// </summary>
		private Dictionary<Transaction, ReturnStatus> returnStatuses = new();

		/// <summary>
		/// Last error message per transaction; an entry is removed once that row succeeds.
		/// </summary>
		private Dictionary<Transaction, string> returnErrors = new();

		private string? comment = "";

		/// <summary>
		/// Marks every row Ready whenever parameters are set, so a new parameter set also resets
		/// rows that had already succeeded.
		/// </summary>
		protected override void OnParametersSet()
		{
			base.OnParametersSet();

			foreach (var issue in ReturnQtys.Keys)
			{
				returnStatuses[issue] = ReturnStatus.Ready;
			}
		}

		/// <summary>
		/// Sends the rows one at a time in key order, awaiting each before the next. Rows already
		/// marked Success are skipped, so a retry does not return them twice. A failure is recorded
		/// for its row and does not stop the loop. Example: three rows where the second fails end
		/// as Success, Error, Success, and Retry posts only the second.
		/// </summary>
		private async Task ConfirmReturnStock()
		{
			StartSync();

			foreach (var issue in ReturnQtys.Keys)
			{
				if (returnStatuses[issue] != ReturnStatus.Success)
				{
					returnStatuses[issue] = ReturnStatus.Busy;
					try
					{
						await ReturnProduct(issue);
						returnStatuses[issue] = ReturnStatus.Success;
						returnErrors.Remove(issue);
					}
					catch (Exception Ex)
					{
						returnStatuses[issue] = ReturnStatus.Error;
						returnErrors[issue] = Ex.Message;
					}
				}
			}

			EndSync();
		}

		/// <summary>
		/// Turns off the close button, backdrop click and Escape key so the dialog stays open until
		/// every request has finished.
		/// </summary>
		private void StartSync()
		{
			globalReturnStatus = ReturnStatus.Busy;

			MudDialog.Options.CloseButton = false;
			MudDialog.Options.BackdropClick = false;
			MudDialog.Options.CloseOnEscapeKey = false;
		}

		private void EndSync()
		{
			// The overall status is Success only when every row succeeded; a single failed row
			// makes it Error, which offers Retry.
			globalReturnStatus = returnStatuses.Values.All(s => s == ReturnStatus.Success) ? ReturnStatus.Success : ReturnStatus.Error;

			MudDialog.Options.CloseButton = true;
			MudDialog.Options.BackdropClick = true;
			MudDialog.Options.CloseOnEscapeKey = true;

			// Requests a render so the final row icons and buttons appear.
			StateHasChanged();
		}

		private async Task ReturnProduct(Transaction transaction)
		{
			var returnQty = ReturnQtys[transaction];

			// A quantity above ReturnableQty is rejected before any request is made, so the row
			// goes to Error with this message and nothing is posted.
			if (returnQty > transaction.ReturnableQty)
			{
				throw new Exception("Cannot return more stock than was issued.");
			}

			var path = "/Transaction/ReturnStock";
			var request = new ReturnRequest
			{
				IssueTransactionId = transaction.Id,
				ReturnQty = ReturnQtys[transaction],
				Comment = comment
			};

			HttpResponseMessage response = await Http.PostAsJsonAsync(path, request);

			// On a non-success status the response body becomes the exception message, which
			// ConfirmReturnStock shows under that row.
			if (!response.IsSuccessStatusCode)
			{
				throw new Exception(await response.Content.ReadAsStringAsync());
			}
		}

		private void Close()
		{
			// The result lists the Ids of the rows that succeeded. It is returned as an Ok result
			// in every case and is empty after Cancel, since every row is then still Ready.
			var results = returnStatuses.Where(kvp => kvp.Value == ReturnStatus.Success).Select(kvp => kvp.Key.Id).ToList();
			MudDialog.Close(DialogResult.Ok(results));
		}
	}
}
