/*
 * Holds a login with its customer, code and optional email and nickname. It also lists the
 * storeroom manager records, team memberships and transactions linked to it. Each list starts
 * empty rather than null.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Dto;

public class Login
{
    public int LoginId { get; set; }

    public int CustomerId { get; set; }

    public string LoginCode { get; set; }

    public string? Email { get; set; }

    public string? NickName { get; set; }

    public ICollection<StoreroomManager> StoreroomManagers { get; set; } = new List<StoreroomManager>();

    public virtual ICollection<TeamMember> TeamMembers { get; set; } = new List<TeamMember>();

    public virtual ICollection<Transaction> Transactions { get; set; } = new List<Transaction>();
}
