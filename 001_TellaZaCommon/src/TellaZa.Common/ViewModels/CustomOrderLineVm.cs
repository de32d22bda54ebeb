/*
 * One line of a custom order: a product, a quantity and optional embroidery text.
 */
namespace TellaZa.Common.ViewModels;

public class CustomOrderLineVm
{
    public Dto.Product Product { get; set; }
    public int Quantity { get; set; }
    public string? Embroidery { get; set; }

    public decimal? LinePrice
    {
        // Null when there is no product or no price, so price 12.00 with quantity 3 gives 36.00.
        get { return this.Product?.Price * this.Quantity; }
    }
}
