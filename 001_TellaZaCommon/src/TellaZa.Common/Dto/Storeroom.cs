/*
 * Describes a storeroom within an installation, optionally tied to a customer, with the customer's
 * name and an address id. It has a required creation time, an optional delete time and a settings
 * list that starts empty.
 */
using System;
using System.Collections.Generic;

namespace TellaZa.Common.Dto;

public class Storeroom
{
    public int InstallationId { get; set; }

    public int Id { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }

    public int? CustomerId { get; set; }
    public string? CustomerName { get; set; }

    public int? AddressId { get; set; }

    public DateTime CreateDt { get; set; }

    public DateTime? DeleteDt { get; set; }
    
    public ICollection<StoreroomSetting> Settings { get; set; } = new List<StoreroomSetting>();
}
