/*
 * Reply to saving a sales order: status text, optional data with the saved id, an optional DtParam
 * list and an authentication flag.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Bto;

public class SaveSalesOrderResponse
{
    public string Status { get; set; } = null!;
    public SaveSalesOrderResponseData? Data { get; set; }
    public List<DtParam>? DtParams { get; set; }
    public bool BIsAuthenticated { get; set; }
}
