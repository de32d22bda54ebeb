/*
 * Holds one customer's id and name with three flags: whether a storeroom, a storeroom manager and
 * a replenishment order exist.
 */
namespace TellaZa.Common.Bto;

public class CustomerStoreroomBto
{
    public int LCustomerId { get; set; }
    public string SCustomerName { get; set; }
    public bool HasStoreroom { get; set; }
    public bool HasStoreroomManager { get; set; }
    public bool HasReplenishmentOrder { get; set; }

    /// <summary>
    /// Prints every field on one line as label-value pairs separated by commas, starting "Customer
    /// ID: 7, Customer Name: ...".
    /// </summary>
    public override string ToString()
    {
        return $"Customer ID: {LCustomerId}, " +
               $"Customer Name: {SCustomerName}, " +
               $"Has Storeroom: {HasStoreroom}, " +
               $"Has Storeroom Manager: {HasStoreroomManager}, " +
               $"Has Replenishment Order: {HasReplenishmentOrder}";
    }
}
