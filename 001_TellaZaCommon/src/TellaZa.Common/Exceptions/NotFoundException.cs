/*
 * Exception carrying only a message, for an item that cannot be found.
 */
namespace TellaZa.Common.Exceptions;

public class NotFoundException : Exception
{
    public NotFoundException(string message) : base(message)
    {
    }
}
