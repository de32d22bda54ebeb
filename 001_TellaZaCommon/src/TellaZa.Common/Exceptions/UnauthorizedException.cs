/*
 * Exception carrying only a message, for a request without valid authorization.
 */
namespace TellaZa.Common.Exceptions;

public class UnauthorizedException : Exception
{
    public UnauthorizedException(string message) : base(message)
    {
    }
}
