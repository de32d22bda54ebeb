/*
 * Lets the user choose a storeroom and reports the choice to the parent. Admins first pick a
 * customer in a CustomerTypeahead, and that customer's storerooms are then fetched. Other users
 * get the storerooms tied to their login. The starting customer and storeroom come from Session.
 * When a storeroom is picked, the session is synced first and then OnStoreroomIdSelected is raised
 * with its Id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using TellaZa.Common.Dto;

namespace TellaZa.Web.Client.Components
{
	public class AdminSrSelector : BaseComponent
	{
		[Inject]
		private IJSRuntime JSRuntime { get; set; } = default!;

		[Parameter]
		public EventCallback<int> OnStoreroomIdSelected { get; set; }

		/// <summary>
		/// Null hides the whole storeroom area. For non-admins it can only come from
		/// Session.CustomerId, because they never see the typeahead.
		/// </summary>
		int? selectedCustomerId;
		int? selectedStoreroomId;
		/// <summary>
		/// Null means a fetch is pending and the Loader is shown. An empty list shows the "no
		/// available storerooms" alert.
		/// </summary>
		List<Storeroom>? availableStorerooms;

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "StoreroomSelector");
			__builder.OpenElement(3, "div");
			__builder.AddAttribute(4, "class", "Controls FlexCol");
			__builder.AddAttribute(5, "style", "gap:1rem;");
			// Only admins can switch customer.
			if (Session.IsWpAdmin)
			{
				__builder.OpenComponent<CustomerTypeahead>(7);
				__builder.AddComponentParameter(8, "OnChange", EventCallback.Factory.Create<Customer>(this, new Func<Customer, Task>(ChangeCustomer)));
				__builder.AddComponentParameter(9, "SelectedCustomerId", selectedCustomerId);
				__builder.CloseComponent();
			}
			if (selectedCustomerId.HasValue)
			{
				if (availableStorerooms == null)
				{
					__builder.OpenComponent<Loader>(10);
					__builder.AddComponentParameter(11, "Text", "Loading storerooms");
					__builder.CloseComponent();
				}
				else if (!availableStorerooms.Any())
				{
					__builder.AddMarkupContent(12, "<div class=\"alert alert-secondary\">\r\n\t\t\t\t\tNo available storerooms for customer. Click here to <a href=\"/addastoreroom\">add a new storeroom</a> now.\r\n\t\t\t\t</div>");
				}
				else
				{
					__builder.OpenComponent<StoreroomSelector>(13);
					__builder.AddComponentParameter(14, "OnChange", EventCallback.Factory.Create<Storeroom>(this, new Func<Storeroom, Task>(ChangeStoreroom)));
					__builder.AddComponentParameter(15, "AvailableStorerooms", availableStorerooms);
					__builder.AddComponentParameter(16, "SelectedStoreroomId", selectedStoreroomId);
					__builder.CloseComponent();
				}
			}
			__builder.CloseElement();
			__builder.CloseElement();
		}

		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync();

			selectedCustomerId = Session.CustomerId;
			selectedStoreroomId = Session.CurrentStoreroomId;

			if (selectedCustomerId.HasValue)
			{
				await LoadStorerooms();
			}
		}

		async Task ChangeCustomer(Customer customer)
		{
			// Picking the same customer again returns early, so the list is not refetched and the
			// current storeroom choice is kept. A cleared typeahead gives null, which matches an
			// already-null id.
			if (selectedCustomerId == customer?.Id)
				return;

			selectedCustomerId = customer?.Id;
			// The old storeroom belonged to the previous customer, so the choice is reset before
			// the new list loads.
			selectedStoreroomId = null;
			await LoadStorerooms();
			StateHasChanged();
		}

		async Task ChangeStoreroom(Storeroom? storeroom)
		{
			// StoreroomSelector passes null for the "No Storeroom selected" option (-1) or any id
			// not in its list, so those choices are ignored here.
			if (storeroom == null) return;
			selectedStoreroomId = storeroom.Id;
			StateHasChanged();
			// The callback runs only after the sync completes, so the parent is notified after the
			// session already holds the new storeroom.
			await Session.SyncSessionData(selectedStoreroomId);
			await OnStoreroomIdSelected.InvokeAsync(selectedStoreroomId.Value);
		}

		async Task LoadStorerooms()
		{
			// Admins need a chosen customer: without one the list becomes empty instead of being
			// requested. Non-admins always fetch by login.
			if (Session.IsWpAdmin)
			{
				if (!selectedCustomerId.HasValue)
				{
					availableStorerooms = new();
					return;
				}
				// Clearing first means a render during the pending request shows the Loader rather
				// than the previous customer's storerooms.
				availableStorerooms = null;
				availableStorerooms = await GetFromServer<List<Storeroom>>($"Storeroom/GetCustomerStorerooms?cid={selectedCustomerId}");
			}
			else
				availableStorerooms = await GetFromServer<List<Storeroom>>("StoreroomManager/GetStoreroomsByLoginId");
		}
	}
}
