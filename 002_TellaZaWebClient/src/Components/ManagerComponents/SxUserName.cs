/*
 * Shows the session's user name, or the login id when there is no name, with a hover title
 * summarising the session's ids. Clicking the name asks the session to resync. A
 * SessionDataChanged subscription, added in OnInitialized and removed in Dispose, re-renders the
 * component whenever session data changes.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using TellaZa.Web.Client.Services;


namespace TellaZa.Web.Client.Components
{
	public class SxUserName : ComponentBase, IDisposable
	{
		[Inject]
		private ISessionService Session { get; set; } = default!;

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "span");
			__builder.AddAttribute(1, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(Update)));
			__builder.AddAttribute(2, "title", title);
			__builder.AddContent(3, Session.UserName ?? Session.LoginId?.ToString());
			__builder.CloseElement();
		}


		/// <summary>
		/// Rebuilt on every access, so the title always reflects the current session. Null ids
		/// interpolate to empty strings and are dropped by title.
		/// </summary>
		private Dictionary<string, string?> titleParts => new() {
			{ "ID", $"{Session.LoginId}" },
			{ "Name", Session.UserName ?? "" },
			{ "^", Session.IsWpAdmin ? "Admin" : "" },
			{ "Mgr", $"{Session.StoreroomManagerId}" },
			{ "Cust", $"{Session.CustomerId}" },
			{ "SrId", $"{Session.CurrentStoreroomId}" },
			{ "SR", Session.CurrentStoreroomName ?? "" },

		};

		/// <summary>
		/// Only non-blank entries are joined. For example, login 7 as an admin with customer 3 and
		/// nothing else set gives "ID:7 • ^:Admin • Cust:3".
		/// </summary>
		private string title
			=> string.Join(" • ", titleParts.Where(p => !string.IsNullOrWhiteSpace(p.Value)).Select(p => $"{p.Key}:{p.Value}"));

		protected override void OnInitialized()
		{
			// Without the matching unsubscribe in Dispose, the session would keep calling
			// StateHasChanged on this component after it is removed.
			Session.SessionDataChanged += StateHasChanged;
		}


		public void Dispose()
		{
			Session.SessionDataChanged -= StateHasChanged;
		}

		async Task Update()
		{
			await Session.SyncSessionData();
		}
	}
}
