/*
 * Holds a branch of a customer with its storerooms, team members and workpacks, in collections
 * that start empty, so callers can add items without a null check.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Dto;

public class Branch
{
    public int Id { get; set; }

    public int CustomerId { get; set; }

    public string Name { get; set; }

    public virtual ICollection<Storeroom> Storerooms { get; set; } = new List<Storeroom>();

    public virtual ICollection<TeamMember> TeamMembers { get; set; } = new List<TeamMember>();

    public virtual ICollection<Workpack> Workpacks { get; set; } = new List<Workpack>();
}
