/*
 * One product's line in a stock take, holding the expected quantity beside the counted actual
 * quantity, with a comment.
 */
namespace TellaZa.Common.Dto;

public class StockTakeProduct
{
    public int StockTakeId { get; set; }

    public int ProductId { get; set; }

    public int ExpectedQty { get; set; }

    public int ActualQty { get; set; }

    public string Comment { get; set; }

    public Product Product { get; set; }

    public StockTake StockTake { get; set; }
}
