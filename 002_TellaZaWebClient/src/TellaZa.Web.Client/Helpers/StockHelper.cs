/*
 * Converts a Product into a storeroom view model and recurses through ChildProducts for super
 * products; only non-super products get stock quantities, lock state, colour and size.
 */
using TellaZa.Common.Dto;
using TellaZa.Common.ViewModels;

namespace TellaZa.Web.Client.Helpers;

public static class StockHelper
{
	public static StoreroomProductVm MapToStoreroomProduct(Product productData)
	{
		ArgumentNullException.ThrowIfNull(productData, nameof(productData));
		bool isSuperProduct = productData.IsSuperProduct;
		var vm = new StoreroomProductVm()
		{
			ProductId = productData.Id,
			ProductCode = productData.ProductCode,
			Description = productData.Description,
			AttachmentId = productData.AttachmentId,
			IsSuperProduct = isSuperProduct
		};
		
		if (isSuperProduct)
		{
			vm.ChildProducts = productData.ChildProducts.Select(MapToStoreroomProduct).ToList();
		}
		else
		{
			// With no Stock, alert and target quantities stay null, while current and consigned
			// become 0 and Locked becomes false.
			Stock? stock = productData.Stock;
			vm.AlertQty = stock?.AlertQty;
			vm.TargetQty = stock?.TargetQty;
			vm.CurrentQty = stock?.CurrentQty ?? 0;
			vm.ConsignedQty = stock?.ConsignedQty ?? 0;
			vm.Locked = stock?.Locked ?? false;
			vm.Color = productData.Color;
			vm.Size = productData.Size;
		}

		return vm;
	}
}
