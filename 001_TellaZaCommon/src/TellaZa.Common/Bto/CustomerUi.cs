/*
 * Pairs a customer's id and name with an installation id.
 */
namespace TellaZa.Common.Bto;


public class CustomerUi
{
    public int InstallationId { get; set; }
    public int Id { get; set; }
    public string Name { get; set; } = null!;
}
