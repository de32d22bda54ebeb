/*
 * Process-wide mutable static string that starts empty and is shared by every reader.
 */
namespace TellaZa.Common.Global;

public static class GlobalVariables
{
    public static string integraSellWebApiUrlPrefix = "";
}
