/*
 * Collects the parameters for running one web report, keyed by SQL parameter name.
 */
using System.Collections.Generic;
using System.Linq;

namespace TellaZa.Common.Bto;

public class ReportRequest
{
    public int WebReportId { get; set; }
    public List<ReportRequestParameter> Parameters { get; set; }
    = new List<ReportRequestParameter>();

    public void SetParameter(ReportRequestParameter param)
    {
        var p = Parameters.FirstOrDefault(p => p.SqlName == param.SqlName);
        if(p != null)
        {
            p.Value = param.Value;
            p.DataType = param.DataType;
        } 
        else
        {
            Parameters.Add(param);
        }
    }

}
