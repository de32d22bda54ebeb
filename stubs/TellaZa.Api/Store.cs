// Stand-in for the TellaZa API server's database and the Zenritro sign-in (neither is part of this project):
// the in-memory data loaded from seed.json, who is signed in, and the helpers every endpoint file shares.
using System.Globalization;
using System.Text.Json;
using TellaZa.Common.Bto;
using TellaZa.Common.Dto;
using SettingDefId = TellaZa.Common.Enums.StoreroomSettingDef;

namespace TellaZa.Api;

/// <summary>
/// The stand-in's data, held as the 001 DTOs with their navigation properties joined.
/// Endpoints read and change it inside <c>lock (store.Sync)</c>; the helpers below assume the caller holds it
/// (the lock is re-entrant). Endpoint files add their own helpers in further parts of this class.
/// Joined: Product.SuperProduct/ChildProducts/Categories/Workpacks/Allocations, Stock.Product,
/// StoreroomManager.Login/Storeroom, TeamMember.Workpacks/Branches, StoreroomSetting.SettingDef,
/// Transaction.* (with InverseRelatedTransactions), StockTake(Product).*, Order.OrderLines/ReplenishmentOrders,
/// OrderLine.Order/Product, ReplenishmentOrder.Storeroom/Order, WebReport.WebReportGroup/WebReportParameters.
/// Left empty to keep served graphs small: Customer.Storerooms, Storeroom.Settings (see Settings),
/// Login.*, Category.Products, Workpack.Products (see WorkpackItems), Branch.*, Product.Stock, Product.Usages.
/// </summary>
public partial class Store
{
    public const string SeedFileName = "seed.json";

    public readonly Lock Sync = new();

    private static readonly JsonSerializerOptions SeedJsonOptions = new()
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    public List<Customer> Customers { get; } = [];
    public List<CustomerAddress> CustomerAddresses { get; } = [];
    public List<Login> Logins { get; } = [];
    /// <summary>Logins that are TellaZa administrators (IsWpAdmin).</summary>
    public HashSet<int> AdminLoginIds { get; } = [];
    public List<Storeroom> Storerooms { get; } = [];
    public List<StoreroomManager> StoreroomManagers { get; } = [];
    public List<Category> Categories { get; } = [];
    /// <summary>Every product: super products, their variants and single products.</summary>
    public List<Product> Products { get; } = [];
    /// <summary>Product id to the id of the customer whose product it is.</summary>
    public Dictionary<int, int> ProductCustomerIds { get; } = [];
    public List<Workpack> Workpacks { get; } = [];
    /// <summary>Workpack id to the id of the customer whose workpack it is.</summary>
    public Dictionary<int, int> WorkpackCustomerIds { get; } = [];
    /// <summary>What each workpack holds (super or single products) and the quantity allocated per team member.</summary>
    public List<WorkpackItem> WorkpackItems { get; } = [];
    public List<Branch> Branches { get; } = [];
    public List<TeamMember> TeamMembers { get; } = [];
    public List<Stock> Stocks { get; } = [];
    public List<StoreroomSettingDef> SettingDefs { get; } = [];
    /// <summary>The stored setting values; a storeroom without a row for a definition uses its default.</summary>
    public List<StoreroomSetting> Settings { get; } = [];
    public List<Transaction> Transactions { get; } = [];
    public List<StockTake> StockTakes { get; } = [];
    public List<Order> Orders { get; } = [];
    public List<ReplenishmentOrder> ReplenishmentOrders { get; } = [];
    public List<WebReportGroup> WebReportGroups { get; } = [];
    public List<WebReport> WebReports { get; } = [];

    /// <summary>The login the sign-in stand-in has signed in, or null when nobody is signed in.</summary>
    public int? SignedInLoginId { get; private set; }

    /// <summary>Login id to the storeroom that login last used.</summary>
    public Dictionary<int, int> LastStoreroomIds { get; } = [];

    public Store(string seedPath, string? signedInLogin)
    {
        using FileStream stream = File.OpenRead(seedPath);
        SeedData seed = JsonSerializer.Deserialize<SeedData>(stream, SeedJsonOptions)
            ?? throw new InvalidDataException($"{seedPath} holds no seed data.");
        Load(seed);
        SignIn(signedInLogin);
    }

    /// <summary>The seed next to the app's assemblies (it is copied to the output), else in the content root.</summary>
    public static string FindSeedFile(string contentRoot)
    {
        string[] candidates =
        [
            Path.Combine(AppContext.BaseDirectory, SeedFileName),
            Path.Combine(contentRoot, SeedFileName),
        ];
        return candidates.FirstOrDefault(File.Exists)
            ?? throw new FileNotFoundException($"{SeedFileName} not found in {string.Join(" or ", candidates)}.");
    }

    // ---- Sign-in and session ----

    public Login? SignedInLogin => SignedInLoginId is int id ? FindLogin(id) : null;

    /// <summary>Signs in the login with that code; an empty or unknown code leaves nobody signed in.</summary>
    public void SignIn(string? loginCode)
    {
        lock (Sync)
        {
            SignedInLoginId = string.IsNullOrWhiteSpace(loginCode)
                ? null
                : Logins.FirstOrDefault(l => string.Equals(l.LoginCode, loginCode.Trim(), StringComparison.OrdinalIgnoreCase))?.LoginId;
        }
    }

    public void SignOut()
    {
        lock (Sync)
        {
            SignedInLoginId = null;
        }
    }

    public bool IsAdmin(int? loginId) => loginId is int id && AdminLoginIds.Contains(id);

    public bool IsSignedInAdmin => IsAdmin(SignedInLoginId);

    /// <summary>The login's manager rows that are not deleted, on storerooms that are not deleted.</summary>
    public IEnumerable<StoreroomManager> ActiveManagerRows(int loginId) =>
        StoreroomManagers.Where(m => m.LoginId == loginId && m.DeleteDate is null && FindStoreroom(m.StoreroomId) is not null);

    /// <summary>The storerooms (not deleted) the login manages, by id.</summary>
    public List<Storeroom> ManagedStorerooms(int loginId) =>
        ActiveManagerRows(loginId)
            .Select(m => m.StoreroomId)
            .Distinct()
            .Order()
            .Select(id => FindStoreroom(id)!)
            .ToList();

    /// <summary>The login's (not deleted) manager row for that storeroom.</summary>
    public StoreroomManager? FindManagerRow(int loginId, int storeroomId) =>
        ActiveManagerRows(loginId).FirstOrDefault(m => m.StoreroomId == storeroomId);

    /// <summary>An admin may use any storeroom that is not deleted; a manager the ones they manage.</summary>
    public bool MayUseStoreroom(int loginId, int storeroomId) =>
        FindStoreroom(storeroomId) is not null
        && (IsAdmin(loginId) || FindManagerRow(loginId, storeroomId) is not null);

    /// <summary>
    /// The storeroom the login works in: the one it last used while it may still use it, else (for a manager)
    /// the first storeroom it manages. An admin has none until they choose one.
    /// </summary>
    public Storeroom? CurrentStoreroomOf(int loginId)
    {
        if (LastStoreroomIds.TryGetValue(loginId, out int lastId) && MayUseStoreroom(loginId, lastId))
        {
            return FindStoreroom(lastId);
        }
        return IsAdmin(loginId) ? null : ManagedStorerooms(loginId).FirstOrDefault();
    }

    /// <summary>The signed-in login's current storeroom (null when nobody is signed in or none is chosen).</summary>
    public Storeroom? CurrentStoreroom => SignedInLoginId is int id ? CurrentStoreroomOf(id) : null;

    /// <summary>The signed-in login's manager row for the current storeroom (null for an admin who manages none).</summary>
    public StoreroomManager? CurrentManagerRow =>
        SignedInLoginId is int id && CurrentStoreroom is Storeroom sr ? FindManagerRow(id, sr.Id) : null;

    /// <summary>The current storeroom's customer, else the signed-in login's.</summary>
    public int? CurrentCustomerId => CurrentStoreroom?.CustomerId ?? SignedInLogin?.CustomerId;

    /// <summary>Makes that storeroom the signed-in login's current one; false when nobody is signed in or it may not use it.</summary>
    public bool TrySwitchStoreroom(int storeroomId)
    {
        if (SignedInLoginId is not int loginId || !MayUseStoreroom(loginId, storeroomId))
        {
            return false;
        }
        LastStoreroomIds[loginId] = storeroomId;
        return true;
    }

    public SessionData GetSessionData()
    {
        Login? login = SignedInLogin;
        if (login is null)
        {
            return new SessionData();
        }
        Storeroom? storeroom = CurrentStoreroomOf(login.LoginId);
        return new SessionData
        {
            LoginId = login.LoginId,
            UserName = string.IsNullOrWhiteSpace(login.NickName) ? login.LoginCode : login.NickName,
            IsWpAdmin = IsAdmin(login.LoginId),
            StoreroomManagerId = storeroom is null ? null : FindManagerRow(login.LoginId, storeroom.Id)?.Id,
            CustomerId = storeroom?.CustomerId ?? login.CustomerId,
            CurrentStoreroomId = storeroom?.Id,
            CurrentStoreroomName = storeroom?.Name,
        };
    }

    // ---- Settings ----

    public StoreroomSettingDef? FindSettingDef(int settingDefId) => SettingDefs.FirstOrDefault(d => d.Id == settingDefId);

    public StoreroomSetting? FindSetting(int storeroomId, int settingDefId) =>
        Settings.FirstOrDefault(s => s.StoreroomId == storeroomId && s.SettingDefId == settingDefId);

    /// <summary>The storeroom's value of the setting, else the definition's default; null for an unknown definition.</summary>
    public string? GetSettingValue(int storeroomId, int settingDefId) =>
        FindSetting(storeroomId, settingDefId)?.Value ?? FindSettingDef(settingDefId)?.DefaultValue;

    public string? GetSettingValue(int storeroomId, SettingDefId def) => GetSettingValue(storeroomId, (int)def);

    public bool IsSettingLocked(int storeroomId, int settingDefId) =>
        FindSetting(storeroomId, settingDefId)?.Locked ?? FindSettingDef(settingDefId)?.DefaultLocked ?? false;

    public int GetSettingInt(int storeroomId, SettingDefId def, int fallback) =>
        int.TryParse(GetSettingValue(storeroomId, def), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : fallback;

    /// <summary>Checkbox settings hold "True" or "False".</summary>
    public bool GetSettingBool(int storeroomId, SettingDefId def) =>
        bool.TryParse(GetSettingValue(storeroomId, def), out bool value) && value;

    /// <summary>Date settings hold yyyy-MM-dd; null when empty.</summary>
    public DateOnly? GetSettingDate(int storeroomId, SettingDefId def) =>
        DateOnly.TryParse(GetSettingValue(storeroomId, def), CultureInfo.InvariantCulture, out DateOnly value) ? value : null;

    // ---- Look-ups ----

    public Customer? FindCustomer(int id) => Customers.FirstOrDefault(c => c.Id == id);

    public Login? FindLogin(int id) => Logins.FirstOrDefault(l => l.LoginId == id);

    /// <summary>A storeroom by id; deleted ones only when asked for.</summary>
    public Storeroom? FindStoreroom(int id, bool includeDeleted = false) =>
        Storerooms.FirstOrDefault(s => s.Id == id && (includeDeleted || s.DeleteDt is null));

    public Product? FindProduct(int id) => Products.FirstOrDefault(p => p.Id == id);

    public Workpack? FindWorkpack(int id) => Workpacks.FirstOrDefault(w => w.Id == id);

    public TeamMember? FindTeamMember(int id) => TeamMembers.FirstOrDefault(t => t.Id == id);

    public Transaction? FindTransaction(int id) => Transactions.FirstOrDefault(t => t.Id == id);

    /// <summary>The storeroom's stock row (not deleted) for that product.</summary>
    public Stock? FindStock(int storeroomId, int productId) =>
        Stocks.FirstOrDefault(s => s.StoreroomId == storeroomId && s.ProductId == productId && s.DeleteDt is null);

    /// <summary>The customer's storerooms that are not deleted, by id, with CustomerName.</summary>
    public List<Storeroom> CustomerStorerooms(int customerId) =>
        Storerooms.Where(s => s.CustomerId == customerId && s.DeleteDt is null).OrderBy(s => s.Id).ToList();

    /// <summary>The customer's top-level products: super products (with ChildProducts) and single products.</summary>
    public List<Product> CustomerProducts(int customerId) =>
        Products.Where(p => p.SuperProduct is null && ProductCustomerIds.GetValueOrDefault(p.Id) == customerId).ToList();

    public List<Workpack> CustomerWorkpacks(int customerId) =>
        Workpacks.Where(w => WorkpackCustomerIds.GetValueOrDefault(w.Id) == customerId).ToList();

    /// <summary>The storeroom's stock rows that are not deleted.</summary>
    public List<Stock> StoreroomStocks(int storeroomId) =>
        Stocks.Where(s => s.StoreroomId == storeroomId && s.DeleteDt is null).ToList();

    /// <summary>One more than the largest id in use (1 for none).</summary>
    public static int NextId<T>(IEnumerable<T> rows, Func<T, int> id) => rows.Select(id).DefaultIfEmpty(0).Max() + 1;

    /// <summary>Stores a new transaction under the next id with its navigation properties joined (a return joins its issue).</summary>
    public Transaction AddTransaction(Transaction transaction)
    {
        transaction.Id = NextId(Transactions, t => t.Id);
        JoinTransaction(transaction);
        Transactions.Add(transaction);
        return transaction;
    }

    public void JoinTransaction(Transaction t)
    {
        t.Storeroom = FindStoreroom(t.StoreroomId, includeDeleted: true)!;
        t.Manager = StoreroomManagers.FirstOrDefault(m => m.Id == t.StoreroomManagerId)!;
        t.Product = FindProduct(t.ProductId)!;
        t.Workpack = t.WorkpackId is int wpId ? FindWorkpack(wpId) : null;
        t.TeamMember = t.WorkpackUserId is int tmId ? FindTeamMember(tmId) : null;
        t.Login = FindLogin(t.LoginId)!;
        t.RelatedTransaction = t.RelatedTransactionId is int relatedId ? FindTransaction(relatedId) : null;
        t.RelatedTransaction?.InverseRelatedTransactions.Add(t);
    }

    // ---- Loading the seed ----

    private void Load(SeedData seed)
    {
        int days = DateOnly.FromDateTime(DateTime.Today).DayNumber - seed.ReferenceDate.DayNumber;

        Customers.AddRange(seed.Customers);
        CustomerAddresses.AddRange(seed.CustomerAddresses);

        foreach (SeedLogin l in seed.Logins)
        {
            Logins.Add(new Login
            {
                LoginId = l.LoginId,
                CustomerId = l.CustomerId,
                LoginCode = l.LoginCode,
                Email = l.Email,
                NickName = l.NickName,
            });
            if (l.IsWpAdmin)
            {
                AdminLoginIds.Add(l.LoginId);
            }
        }

        foreach (Storeroom s in seed.Storerooms)
        {
            s.CreateDt = s.CreateDt.AddDays(days);
            s.DeleteDt = s.DeleteDt?.AddDays(days);
            s.CustomerName = s.CustomerId is int cid ? Require(FindCustomer(cid), "customer", cid).Name : null;
            Storerooms.Add(s);
        }

        foreach (StoreroomManager m in seed.StoreroomManagers)
        {
            m.DeleteDate = m.DeleteDate?.AddDays(days);
            m.Login = Require(FindLogin(m.LoginId), "login", m.LoginId);
            m.Storeroom = Require(FindStoreroom(m.StoreroomId, includeDeleted: true), "storeroom", m.StoreroomId);
            StoreroomManagers.Add(m);
        }

        Categories.AddRange(seed.Categories);
        foreach (SeedProduct p in seed.Products)
        {
            AddSeedProduct(p, superProduct: null, p.CustomerId);
        }

        foreach (SeedWorkpack w in seed.Workpacks)
        {
            var workpack = new Workpack { Id = w.Id, Code = w.Code, Description = w.Description };
            Workpacks.Add(workpack);
            WorkpackCustomerIds[w.Id] = w.CustomerId;
            foreach (WorkpackItem item in w.Items)
            {
                item.WorkpackId = w.Id;
                Product product = Require(FindProduct(item.ProductId), "product", item.ProductId);
                product.Workpacks.Add(workpack);
                product.Allocations[w.Id] = item.Qty;
                WorkpackItems.Add(item);
            }
        }

        Branches.AddRange(seed.Branches);
        foreach (SeedTeamMember t in seed.TeamMembers)
        {
            TeamMembers.Add(new TeamMember
            {
                Id = t.Id,
                CustomerId = t.CustomerId,
                LoginId = t.LoginId,
                FirstName = t.FirstName,
                LastName = t.LastName,
                CostCode = t.CostCode,
                Role = t.Role,
                HatSize = t.HatSize,
                ShirtSize = t.ShirtSize,
                TrouserSize = t.TrouserSize,
                ShoeSize = t.ShoeSize,
                Workpacks = t.WorkpackIds.Select(id => Require(FindWorkpack(id), "workpack", id)).ToList(),
                Branches = t.BranchIds.Select(id => Require(Branches.FirstOrDefault(b => b.Id == id), "branch", id)).ToList(),
            });
        }

        foreach (Stock s in seed.Stocks)
        {
            s.CreateDt = s.CreateDt.AddDays(days);
            s.ModifyDt = s.ModifyDt?.AddDays(days);
            s.DeleteDt = s.DeleteDt?.AddDays(days);
            s.Product = Require(FindProduct(s.ProductId), "product", s.ProductId);
            Require(FindStoreroom(s.StoreroomId, includeDeleted: true), "storeroom", s.StoreroomId);
            Stocks.Add(s);
        }

        foreach (StoreroomSettingDef d in seed.SettingDefs)
        {
            if (d.DataType == "Date")
            {
                d.DefaultValue = ShiftDateText(d.DefaultValue, days)!;
            }
            SettingDefs.Add(d);
        }
        foreach (StoreroomSetting s in seed.Settings)
        {
            s.SettingDef = Require(FindSettingDef(s.SettingDefId), "setting definition", s.SettingDefId);
            if (s.SettingDef.DataType == "Date")
            {
                s.Value = ShiftDateText(s.Value, days)!;
            }
            Settings.Add(s);
        }

        foreach (Transaction t in seed.Transactions)
        {
            t.Date = t.Date.AddDays(days);
        }
        foreach (Transaction t in seed.Transactions.OrderBy(t => t.Id))
        {
            JoinTransaction(t);
            Transactions.Add(t);
        }

        foreach (StockTake st in seed.StockTakes)
        {
            st.Date = st.Date.AddDays(days);
            foreach (StockTakeProduct line in st.StockTakeProducts)
            {
                line.StockTakeId = st.Id;
                line.StockTake = st;
                line.Product = Require(FindProduct(line.ProductId), "product", line.ProductId);
            }
            StockTakes.Add(st);
        }

        foreach (Order o in seed.Orders)
        {
            o.OrderDate = o.OrderDate?.AddDays(days);
            o.ReplenishmentOrders = [];
            foreach (OrderLine line in o.OrderLines)
            {
                line.OrderId = o.Id;
                line.Order = o;
                line.Product = line.ProductId is int pid ? Require(FindProduct(pid), "product", pid) : null!;
            }
            Orders.Add(o);
        }
        foreach (ReplenishmentOrder ro in seed.ReplenishmentOrders)
        {
            ro.OriginalDueDate = ro.OriginalDueDate.AddDays(days);
            ro.DueDate = ro.DueDate.AddDays(days);
            ro.ActualArriveDate = ro.ActualArriveDate?.AddDays(days);
            ro.Storeroom = Require(FindStoreroom(ro.StoreroomId, includeDeleted: true), "storeroom", ro.StoreroomId);
            ro.Order = Require(Orders.FirstOrDefault(o => o.Id == ro.OrderId), "order", ro.OrderId);
            ro.Order.ReplenishmentOrders!.Add(ro);
            ReplenishmentOrders.Add(ro);
        }

        foreach (WebReportGroup g in seed.WebReportGroups)
        {
            g.IsWebReports = [];
            WebReportGroups.Add(g);
        }
        foreach (WebReport r in seed.WebReports)
        {
            r.WebReportGroup = Require(WebReportGroups.FirstOrDefault(g => g.Id == r.WebReportGroupId), "web report group", r.WebReportGroupId);
            r.WebReportGroup.IsWebReports.Add(r);
            foreach (WebReportParameter p in r.WebReportParameters)
            {
                p.WebReportId = r.Id;
                p.WebReport = r;
                if (p.DataType == "D")
                {
                    p.Default = ShiftDateText(p.Default, days);
                }
            }
            WebReports.Add(r);
        }
    }

    private void AddSeedProduct(SeedProduct seed, Product? superProduct, int customerId)
    {
        var product = new Product
        {
            Id = seed.Id,
            ProductCode = seed.ProductCode,
            Description = seed.Description ?? superProduct?.Description,
            AttachmentId = seed.AttachmentId ?? superProduct?.AttachmentId,
            Color = seed.Color,
            Size = seed.Size,
            Embroiderable = seed.Embroiderable ?? superProduct?.Embroiderable ?? false,
            Price = seed.Price ?? superProduct?.Price,
            InStock = seed.InStock,
            IsSuperProduct = seed.Children.Count > 0,
            SuperProduct = superProduct,
            Categories = seed.CategoryIds.Count > 0
                ? seed.CategoryIds.Select(id => Require(Categories.FirstOrDefault(c => c.Id == id), "category", id)).ToList()
                : superProduct?.Categories.ToList() ?? [],
        };
        if (FindProduct(product.Id) is not null)
        {
            throw new InvalidDataException($"Seed: product {product.Id} appears twice.");
        }
        Products.Add(product);
        ProductCustomerIds[product.Id] = customerId;
        superProduct?.ChildProducts.Add(product);
        foreach (SeedProduct child in seed.Children)
        {
            AddSeedProduct(child, product, customerId);
        }
    }

    /// <summary>Moves a yyyy-MM-dd text by that many days; other text is kept as it is.</summary>
    private static string? ShiftDateText(string? text, int days) =>
        DateOnly.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly date)
            ? date.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : text;

    private static T Require<T>(T? value, string what, int id) where T : class =>
        value ?? throw new InvalidDataException($"Seed: {what} {id} does not exist.");
}
