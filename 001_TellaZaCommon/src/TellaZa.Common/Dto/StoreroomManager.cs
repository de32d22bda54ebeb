/*
 * Links a login to a storeroom as one of its managers, with name, email, phone, description and an
 * optional delete date. It can navigate to both the login and the storeroom.
 */
using System;

namespace TellaZa.Common.Dto;

public class StoreroomManager
{
    public int InstallationId { get; set; }

    public int Id { get; set; }

    public int LoginId { get; set; }

    public int StoreroomId { get; set; }

    public string Name { get; set; }

    public string Email { get; set; }

    public string Phone { get; set; }

    public string Description { get; set; }

    public DateTime? DeleteDate { get; set; }

    public Login Login { get; set; }

    public Storeroom Storeroom { get; set; }
}
