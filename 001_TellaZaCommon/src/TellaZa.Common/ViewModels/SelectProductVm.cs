/*
 * Pairs a storeroom product view model, passed in at construction, with a Selected flag that
 * starts false.
 */
namespace TellaZa.Common.ViewModels;

public class SelectProductVm
{
    public SelectProductVm(StoreroomProductVm product)
    {
        this.Product = product;
    }

    public bool Selected { get; set; }
    
    public StoreroomProductVm Product { get; set; }
}
