/*
 * One report parameter with its name, data type and optional value.
 */
using System;

namespace TellaZa.Common.Bto;

public class ReportRequestParameter
{
    public required string Name { get; set; }
    public required string DataType { get; set; }
    public string? Value { get; set; }

    public string SqlName { get { return Name.StartsWith('@') ?  Name : "@" + Name; } }
}
