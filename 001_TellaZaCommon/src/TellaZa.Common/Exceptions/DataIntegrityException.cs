/*
 * Exception carrying only a message, for data that breaks an integrity rule.
 */
namespace TellaZa.Common.Exceptions;

public class DataIntegrityException : Exception
{
    public DataIntegrityException(string message)
        : base(message)
    {
    }
}
