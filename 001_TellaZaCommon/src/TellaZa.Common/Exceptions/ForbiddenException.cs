/*
 * Exception carrying only a message, for a request refused as forbidden.
 */
namespace TellaZa.Common.Exceptions;

public class ForbiddenException : Exception
{
    public ForbiddenException(string message) : base(message)
    {
    }
}
