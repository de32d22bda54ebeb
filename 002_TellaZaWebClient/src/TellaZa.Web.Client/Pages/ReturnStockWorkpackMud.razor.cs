/*
 * Lets a user find a team member through a server-side search, shows that member's issue
 * transactions newest first, and collects per-transaction return quantities for a confirmation
 * dialog to act on. Choosing a member starts the history load. After the dialog closes, the
 * transaction ids it returns are dropped from the quantities and the history is reloaded.
 */
using System.Net.Http.Json;
using System.Text.Json;
using TellaZa.Web.Client.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using TellaZa.Common.Dto;

namespace TellaZa.Web.Client.Pages
{
	[Route("/returnstockworkpackmud")]
	public partial class ReturnStockWorkpackMud : BaseComponent
	{
		[Inject] private IDialogService DialogService { get; set; }
		[Inject] private IJSRuntime JSRuntime { get; set; }

		private string currentSearchTerm = "";
		private TeamMember selectedTeamMember { get; set; }
		private TeamMember SelectedTeamMember
		{
			get => selectedTeamMember;
			// Starts the history load without awaiting it, so the setter returns before the list
			// is filled; setting null skips the load and leaves the previous history in place.
			set
			{
				selectedTeamMember = value;
				if (selectedTeamMember != null)
				{
					LoadIssueHistory();
				}
			}
		}

		private List<Transaction> issueHistory = new();
		/// <summary>
		/// Return quantity keyed by transaction Id; every key must match a transaction in
		/// issueHistory for the dialog mapping to succeed.
		/// </summary>
		private Dictionary<int, int> returnQtys = new();
		private bool loadingIssueHistory;

		private string fullName
		{
			get
			{
				if (selectedTeamMember == null) return "";
				return selectedTeamMember.FirstName + " " + selectedTeamMember.LastName;
			}
		}


		private async Task LoadIssueHistory()
		{
			if (selectedTeamMember == null)
			{
				issueHistory = new List<Transaction>();
				return;
			}

			loadingIssueHistory = true;

			var url = $"/Transaction/GetIssueHistory?teamMemberId={selectedTeamMember.Id}";

			var issueHistoryResult = await GetFromServer<List<Transaction>>(url);

			// A null server result becomes an empty list, and ordering by Date descending puts the
			// latest issue first.
			issueHistory = (issueHistoryResult ?? new List<Transaction>()).OrderByDescending(t => t.Date).ToList();
			
			loadingIssueHistory = false;

			StateHasChanged();
		}

		private async Task<IEnumerable<TeamMember>> SearchTeamMembers(string searchString, CancellationToken token)
		{
			currentSearchTerm = searchString;

			// The search text is escaped so characters such as & or spaces don't break the query
			// string.
			var response = await GetFromServer<List<TeamMember>>($"/StoreroomWorkpack/SearchTeamMembers?searchString={Uri.EscapeDataString(searchString)}", token);

			return response ?? new List<TeamMember>();
		}

		private async Task OpenConfirmationDialog()
		{
			var options = new DialogOptions() { CloseOnEscapeKey = true };
			var parameters = new DialogParameters();
			// Rekeys the quantities by transaction object; First throws if a key has no matching
			// transaction in issueHistory.
			parameters.Add("ReturnQtys", returnQtys.ToDictionary(q => issueHistory.First(p => p.Id == q.Key), q => q.Value));

			var dialogRef = await DialogService.ShowAsync<ReturnStockConfirmDialog>("Return Stock Confirmation", parameters, options);
			
			var result = await dialogRef.GetReturnValueAsync<List<int>>();
			
			// A null return value removes nothing.
			var transactionIdsToRemove = result ?? new List<int>();

			foreach (var id in transactionIdsToRemove)
			{
				returnQtys.Remove(id);
			}

			StateHasChanged();

			await LoadIssueHistory();
		}

		private static string GetTeamMemberString(TeamMember teamMember)
		{
			return teamMember.FirstName + " " + teamMember.LastName;
		}
	}
}
