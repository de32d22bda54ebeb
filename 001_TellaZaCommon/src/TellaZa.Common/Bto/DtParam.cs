/*
 * A name, value and type triple, all text and all nullable.
 */
using System;

namespace TellaZa.Common.Bto;

public class DtParam
{
    public string? Name { get; set; }
    public string? Value { get; set; }
    public string? Type { get; set; }
}
