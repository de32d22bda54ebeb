/*
 * Issues each product in ProductQtys through one POST per product and tracks a status and an error
 * message for each. ConfirmIssueStock first locks the dialog's close options through BeforeSync,
 * then posts every product not yet issued, in turn. AfterSync then sets the overall status and
 * unlocks closing. A retry skips products that already succeeded, and Close returns their ids as
 * the dialog result.
 */
using Microsoft.AspNetCore.Components;
using TellaZa.Common.Dto;
using MudBlazor;
using TellaZa.Common.Bto.IssueStockReturnStock;
using TellaZa.Common.Extensions;
using System.Net.Http.Json;

namespace TellaZa.Web.Client.Components;

public partial class IssueStockConfirmDialog : BaseComponent
{
	enum IssueStatus
	{
		Ready,
		Busy,
		Success,
		Error
	}

	Dictionary<Product, IssueStatus> productsIssueStatuses = new Dictionary<Product, IssueStatus>();
	Dictionary<Product, string> productIssueErrors = new Dictionary<Product, string>();
	string comment = "";
	IssueStatus globalIssueStatus;

	[CascadingParameter] MudDialogInstance MudDialog { get; set; } = null!;
	[Parameter] public TeamMember? TeamMember { get; set; }
	[Parameter] public string? IssueTo { get; set; }
	[Parameter, EditorRequired] public required Dictionary<Product, int> ProductQtys { get; set; }
	[Parameter] public int? WorkpackId { get; set; }

	/// <summary>
	/// Uses IssueTo only when no TeamMember is set, so IssueTo must be given in that case.
	/// </summary>
	string fullName => TeamMember == null ? IssueTo! : $"{TeamMember.FirstName} {TeamMember.LastName}";

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

		foreach (var prod in ProductQtys.Keys)
		{
			productsIssueStatuses[prod] = IssueStatus.Ready;
		}
    }

    async Task ConfirmIssueStock()
	{
		BeforeSync();

		foreach (var prod in ProductQtys.Keys)
		{
			//Skip products that have already issued successfully
			if (productsIssueStatuses[prod] == IssueStatus.Success) continue;

			productsIssueStatuses[prod] = IssueStatus.Busy;
			try
			{
				await IssueProduct(prod);
				productsIssueStatuses[prod] = IssueStatus.Success;
				productIssueErrors.Remove(prod);
			}
			catch (Exception ex)
			{
				productsIssueStatuses[prod] = IssueStatus.Error;
				productIssueErrors[prod] = ex.Message;
			}
		}

		AfterSync();
	}

	void BeforeSync()
	{
		globalIssueStatus = IssueStatus.Busy;

        // Closing is turned off while posts run, so the dialog can't be dismissed partway through.
        if (MudDialog != null)
        {
            MudDialog.Options.CloseButton = false;
            MudDialog.Options.BackdropClick = false;
            MudDialog.Options.CloseOnEscapeKey = false;
        }
    }

    void AfterSync()
	{
        // Any product not in Success makes the whole run Error; for example, two successes and one
        // failure give Error.
        globalIssueStatus = productsIssueStatuses.Values.All(s => s == IssueStatus.Success) ? IssueStatus.Success : IssueStatus.Error;

        if (MudDialog != null)
        {
            MudDialog.Options.CloseButton = true;
            MudDialog.Options.BackdropClick = true;
            MudDialog.Options.CloseOnEscapeKey = true;
        }

		StateHasChanged();
    }

	async Task IssueProduct(Product prod)
	{
		// Throwing here lands in the catch in ConfirmIssueStock, so the message is shown for this
		// product alone.
		if (ProductQtys[prod] > prod.Stock!.CurrentQty) throw new Exception("Not enough stock available");


		// Without a TeamMember the anonymous endpoint is used, and IssueTo carries the recipient's
		// name.
		var endpoint = TeamMember == null ?
			"/StoreroomWorkpack/IssueProductToAnonymousUser" :
			"/StoreroomWorkpack/IssueProductsToTeamMember";

		var issueStockInfo = new IssueStockInfo {
			StoreroomId = Session.CurrentStoreroomId,
			StoreroomManagerId = Session.StoreroomManagerId,
			ProductId = prod.Id,
			Qty = ProductQtys[prod],
			Comment = comment,
			Date = DateTime.Now,
			WorkpackId = WorkpackId,
			WorkpackUserId = TeamMember?.Id,
			IssueTo = fullName,
			LoginId = Session.LoginId
		};

		var response = await Http.PostAsJsonAsync(endpoint, issueStockInfo);
		// The response body becomes the error message stored for this product.
		if (!response.IsSuccessStatusCode) throw new Exception(await response.Content.ReadAsStringAsync());
    }

	void Close()
	{
		// Only Success entries are returned, so a partial run reports just the products actually
		// issued.
		List<int> issuedProdIds = productsIssueStatuses
			.Where(kvp => kvp.Value == IssueStatus.Success)
			.Select(kvp => kvp.Key.Id)
			.ToList();

		MudDialog.Close(DialogResult.Ok(issuedProdIds));
	}
}
