/*
 * Carries the id returned in a sales-order save response.
 */
namespace TellaZa.Common.Bto;

public class SaveSalesOrderResponseData
{
    public int Id { get; set; }
}
