/*
 * Holds a customer's code and name plus its storerooms, in a list that starts empty.
 */
using System.Collections.Generic;

namespace TellaZa.Common.Dto;

public class Customer
{
    public int Id { get; set; }

    public string CustomerCode { get; set; }

    public string Name { get; set; }

    public ICollection<Storeroom> Storerooms { get; set; } = new List<Storeroom>();
}
