/*
 * Gathers the parts of one email (recipients, CC, BCC, sender, reply-to, subject, and body with an
 * HTML flag) together with sAuthToken, lInstallationID and sType.
 */
namespace TellaZa.Common.Bto;

public class EmailJsonEntity
{
    public string? sAuthToken { get; set; }
    public int lInstallationID { get; set; }
    public string? sType { get; set; }
    public string? sRecipient { get; set; }
    public string? sCC { get; set; }
    public string? sBCC { get; set; }
    public string? sSender { get; set; }
    public string? sReplyTo { get; set; }
    public string? sSubject { get; set; }
    public string? sBody { get; set; }
    public bool bHtml { get; set; }
}
