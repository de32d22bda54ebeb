/*
 * Links a customer id and one of its address ids to the full address text.
 */
namespace TellaZa.Common.Bto;

public class CustomerUiAddress
{
    public int LCustomerId { get; set; }

    public int LCustomerAddressId { get; set; }
    public string FullAddress { get; set; } = null!;
}
