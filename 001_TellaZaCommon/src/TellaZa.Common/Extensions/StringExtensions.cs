/*
 * Two opposite string tests. Null, empty and whitespace-only strings count as having no content.
 */
namespace TellaZa.Common.Extensions;

public static class StringExtensions
{
    public static bool HasContent(this string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }
    
    public static bool IsEmpty(this string? value)
    {
        return string.IsNullOrWhiteSpace(value);
    }
}
