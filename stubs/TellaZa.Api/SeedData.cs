// Stand-in for the TellaZa API server's database: the shape of seed.json, the data the stand-in starts from.
// Rows the 001 DTOs describe fully are read as those DTOs; the Seed* types carry the fields the DTOs lack.
using TellaZa.Common.Dto;

namespace TellaZa.Api;

public sealed class SeedData
{
    /// <summary>The day the seed's dates were written for; every date is moved by (today - ReferenceDate).</summary>
    public DateOnly ReferenceDate { get; set; }

    public List<Customer> Customers { get; set; } = [];
    public List<CustomerAddress> CustomerAddresses { get; set; } = [];
    public List<SeedLogin> Logins { get; set; } = [];
    public List<Storeroom> Storerooms { get; set; } = [];
    public List<StoreroomManager> StoreroomManagers { get; set; } = [];
    public List<Category> Categories { get; set; } = [];
    public List<SeedProduct> Products { get; set; } = [];
    public List<SeedWorkpack> Workpacks { get; set; } = [];
    public List<Branch> Branches { get; set; } = [];
    public List<SeedTeamMember> TeamMembers { get; set; } = [];
    public List<Stock> Stocks { get; set; } = [];
    public List<StoreroomSettingDef> SettingDefs { get; set; } = [];
    public List<StoreroomSetting> Settings { get; set; } = [];
    public List<Transaction> Transactions { get; set; } = [];
    public List<StockTake> StockTakes { get; set; } = [];
    public List<Order> Orders { get; set; } = [];
    public List<ReplenishmentOrder> ReplenishmentOrders { get; set; } = [];
    public List<WebReportGroup> WebReportGroups { get; set; } = [];
    public List<WebReport> WebReports { get; set; } = [];
}

/// <summary>A login, and whether it is a TellaZa administrator (the DTO has no such flag).</summary>
public sealed class SeedLogin
{
    public int LoginId { get; set; }
    public int CustomerId { get; set; }
    public string LoginCode { get; set; } = "";
    public string? Email { get; set; }
    public string? NickName { get; set; }
    public bool IsWpAdmin { get; set; }
}

/// <summary>
/// A product of one customer. A super product lists its variants in Children; a variant takes its
/// description, price, embroidery flag, picture and categories from its super product unless it sets them.
/// </summary>
public sealed class SeedProduct
{
    public int Id { get; set; }
    public int CustomerId { get; set; }
    public string? ProductCode { get; set; }
    public string? Description { get; set; }
    public int? AttachmentId { get; set; }
    public string? Color { get; set; }
    public string? Size { get; set; }
    public bool? Embroiderable { get; set; }
    public decimal? Price { get; set; }
    public int? InStock { get; set; }
    public List<int> CategoryIds { get; set; } = [];
    public List<SeedProduct> Children { get; set; } = [];
}

/// <summary>A workpack of one customer and the products it holds, each with the quantity allocated per team member.</summary>
public sealed class SeedWorkpack
{
    public int Id { get; set; }
    public int CustomerId { get; set; }
    public string? Code { get; set; }
    public string? Description { get; set; }
    public List<WorkpackItem> Items { get; set; } = [];
}

/// <summary>A team member with the ids of their workpacks and branches.</summary>
public sealed class SeedTeamMember
{
    public int Id { get; set; }
    public int CustomerId { get; set; }
    public int? LoginId { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? CostCode { get; set; }
    public string Role { get; set; } = "";
    public string? HatSize { get; set; }
    public string? ShirtSize { get; set; }
    public string? TrouserSize { get; set; }
    public string? ShoeSize { get; set; }
    public List<int> WorkpackIds { get; set; } = [];
    public List<int> BranchIds { get; set; } = [];
}

/// <summary>One product (a super product or a single product) in a workpack, with its allocation per team member.</summary>
public sealed class WorkpackItem
{
    public int Id { get; set; }
    public int WorkpackId { get; set; }
    public int ProductId { get; set; }
    public int Qty { get; set; }
}
