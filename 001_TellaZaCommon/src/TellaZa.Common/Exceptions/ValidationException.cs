/*
 * Exception carrying only a message, for input that fails validation.
 */
namespace TellaZa.Common.Exceptions;

public class ValidationException : Exception
{
    public ValidationException(string message)
        : base(message)
    {
    }
}
