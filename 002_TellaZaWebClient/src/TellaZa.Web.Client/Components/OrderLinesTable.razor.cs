using Microsoft.AspNetCore.Components;
using TellaZa.Common.Dto;

namespace TellaZa.Web.Client.Components;

public partial class OrderLinesTable : BaseComponent
{
	/// <summary>
	/// The storeroom whose next replenishment lines are shown; the server answers for the session's current storeroom
	/// </summary>
	[Parameter] public int StoreroomId { get; set; }

	List<OrderLine>? lines;
	string? loadError;
	int loadedStoreroomId;

	protected override async Task OnParametersSetAsync()
	{
		if (StoreroomId <= 0 || StoreroomId == loadedStoreroomId)
			return;

		int storeroomId = StoreroomId;
		loadedStoreroomId = storeroomId;
		lines = null;
		loadError = null;
		try
		{
			var calculated = await GetFromServer<List<OrderLine>>("ReplenishmentOrder/CalculateLines");
			if (storeroomId == loadedStoreroomId)
				lines = calculated ?? [];
		}
		catch (Exception ex)
		{
			if (storeroomId == loadedStoreroomId)
				loadError = ex.Message;
		}
	}
}
