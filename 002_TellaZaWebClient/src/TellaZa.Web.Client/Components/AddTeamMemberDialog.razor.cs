/*
 * Backs a dialog that posts a new team member to the server, stores the returned id on it, shows a
 * success snackbar naming any assigned workpacks, and closes the dialog with the member as its
 * result. The branch and workpack selections are read and written straight through TeamMember's
 * own collections, so the object that is posted and returned is the one the dialog edits. On
 * failure the dialog stays open and saveError holds the message.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Linq;
using System.Text.Json;
using TellaZa.Common.Dto;
using TellaZa.Web.Client.Infrastructure;

namespace TellaZa.Web.Client.Components;

public partial class AddTeamMemberDialog: BaseComponent
{
	[CascadingParameter] private MudDialogInstance? MudDialog { get; set; }
	[Inject] private ISnackbar Snackbar { get; set; } = null!;
	[Parameter] public TeamMember TeamMember { get; set; } = new();
	[Parameter] public ICollection<Branch> AvailableBranches { get; set; } = [];
	[Parameter] public ICollection<Workpack> AvailableWorkpacks { get; set; } = [];
	public bool saving = false;
	public string? saveError = null;

	/// <summary>
	/// The setter casts the incoming sequence back to a collection and stores it on TeamMember, so
	/// the selection and the member hold the same object.
	/// </summary>
	private IEnumerable<Branch> selectedBranches
	{
		get { return TeamMember.Branches; }
		set { TeamMember.Branches = (ICollection<Branch>)value; }
	}
	private IEnumerable<Workpack> selectedWorkpacks
	{
		get { return TeamMember.Workpacks; }
		set { TeamMember.Workpacks = (ICollection<Workpack>)value; }
	}
	private async Task Save()
	{
		try
		{
			saving = true;
			saveError = null;
			TeamMember.Id = await PostToServer<TeamMember, int>("/TeamMember/AddTeamMember", TeamMember);

			string message = $"Team Member '{TeamMember.FirstName} {TeamMember.LastName}' added";
			if (selectedWorkpacks.Any())
			{
				var wps = string.Join(", ", selectedWorkpacks.Select(wp => $"'{wp.Code}'"));
				// For example, codes A and B give "... added and assigned to workpacks 'A', 'B'",
				// and a single code drops the s.
				string plural = selectedWorkpacks.Count() > 1 ? "s" : "";
				message += $" and assigned to workpack{plural} {wps}";
			}
			else
			{
				message += " with no workpacks assigned.";
			}

			Snackbar.Add(message, Severity.Success);
			MudDialog.Close(DialogResult.Ok(TeamMember));
		}
		catch (Exception ex)
		{
			saveError = "Failed to save team member: " + ex.Message;
		}
		finally
		{
			// This runs after both success and failure, so saving is always reset.
			saving = false;
		}
	}

	private string BranchesToString(List<string> branches)
		=> string.Join(", ", selectedBranches.Select(b => b.Name));

	private string WorkpacksToString(List<string> workpacks)
		=> $"{selectedWorkpacks.Count()} workpacks selected";

	private void CloseWpChip(MudChip<Workpack> chip)
	{
		if (chip.Value != null)
		{
			TeamMember.Workpacks.Remove(chip.Value);
		}
	}
}
