/*
 * A team member of a customer, with optional login, name and cost code, a required role and
 * clothing sizes, linked to workpacks and branches.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Dto;

public partial class TeamMember
{
    public int Id { get; set; }

    public int? CustomerId { get; set; }

    public int? LoginId { get; set; }

    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? CostCode { get; set; }

    public string Role { get; set; } = null!;

    public string? HatSize { get; set; }

    public string? ShirtSize { get; set; }

    public string? TrouserSize { get; set; }

    public string? ShoeSize { get; set; }

    /// <summary>
    /// Workpacks and Branches start as empty lists, never null.
    /// </summary>
    public ICollection<Workpack> Workpacks { get; set; } = new List<Workpack>();

    public ICollection<Branch> Branches { get; set; } = new List<Branch>();
}
