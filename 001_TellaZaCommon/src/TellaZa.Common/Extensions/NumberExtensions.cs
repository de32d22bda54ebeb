/*
 * Formats decimals as dollar prices with two decimal places, so 3.5 gives $3.50.
 */
namespace TellaZa.Common.Extensions;

public static class NumberExtensions
{
    public static string ToPrice(this decimal number)
    {
        return $"${number:F2}";
    }
    
    /// <summary>
    /// A null value formats as the dollar sign alone.
    /// </summary>
    public static string ToPrice(this decimal? number)
    {
        return $"${number:F2}";
    }
}
