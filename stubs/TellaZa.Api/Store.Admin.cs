// Stand-in for the TellaZa API server's database (not part of this project):
// adding storerooms and storeroom managers for the admin pages.
using TellaZa.Common.Dto;

namespace TellaZa.Api;

public partial class Store
{
    /// <summary>Stores a new storeroom of that customer under the next id, created now; it starts with the default settings and no stock.</summary>
    public Storeroom AddStoreroom(Storeroom storeroom, Customer customer)
    {
        storeroom.Id = NextId(Storerooms, s => s.Id);
        storeroom.CustomerId = customer.Id;
        storeroom.CustomerName = customer.Name;
        storeroom.CreateDt = DateTime.Now;
        storeroom.DeleteDt = null;
        storeroom.Settings = [];
        Storerooms.Add(storeroom);
        return storeroom;
    }

    /// <summary>Makes the login a manager of the storeroom: a new manager row under the next id with the login's name and email.</summary>
    public StoreroomManager AddStoreroomManager(Login login, Storeroom storeroom, string? description)
    {
        var manager = new StoreroomManager
        {
            InstallationId = storeroom.InstallationId,
            Id = NextId(StoreroomManagers, m => m.Id),
            LoginId = login.LoginId,
            StoreroomId = storeroom.Id,
            Name = string.IsNullOrWhiteSpace(login.NickName) ? login.LoginCode : login.NickName,
            Email = login.Email!,
            Description = description!,
            Login = login,
            Storeroom = storeroom,
        };
        StoreroomManagers.Add(manager);
        return manager;
    }
}
