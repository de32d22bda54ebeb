/*
 * Holds a user's session: login, manager and customer ids, user name, admin flag and current
 * storeroom id and name. Equality is by value over six of these members.
 */
using System;

namespace TellaZa.Common.Bto;

public class SessionData
{
    public int? LoginId { get; set; } = null!;
    public int? StoreroomManagerId { get; set; } = null!;
    public int? CustomerId { get; set; } = null!;
    public string? UserName { get; set; } = null!;
    public bool IsWpAdmin { get; set; }
    public int? CurrentStoreroomId { get; set; } = null!;
    public string? CurrentStoreroomName { get; set; } = null!;

    /// <summary>
    /// Any object that is not a SessionData, null included, is unequal. Otherwise the six members
    /// are compared, and strings are compared by their content.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is not SessionData other)
        {
            return false;
        }
        return LoginId == other.LoginId
            && StoreroomManagerId == other.StoreroomManagerId
            && UserName == other.UserName
            && CurrentStoreroomId == other.CurrentStoreroomId
            && CurrentStoreroomName == other.CurrentStoreroomName
            && IsWpAdmin == other.IsWpAdmin;
    }

    /// <summary>
    /// Hashes the same six members that Equals compares, so equal sessions hash alike; CustomerId
    /// takes part in neither.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(LoginId, StoreroomManagerId, UserName, CurrentStoreroomId, CurrentStoreroomName, IsWpAdmin);
    }
}
