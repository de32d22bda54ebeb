/*
 * Names the storeroom setting definition ids 1 to 13, so casting a stored id gives its setting;
 * for example, 13 is IssueStockMode.
 */
namespace TellaZa.Common.Enums;

public enum StoreroomSettingDef
{
    WpContact = 1,
    OrderFrequency = 2,
    OrderBaseDate = 3,
    RequirePo = 4,
    DefaultPo = 5,
    DefaultPoExpiryDate = 6,
    SendPonExpiryAlert = 7,
    WpNoPonAlertDelay = 8,
    StockTakeFrequency = 9,
    StockTakeGracePeriod = 10,
    WarnOfBackOrder = 11,
    ForbidStockOverflow = 12,
    IssueStockMode = 13,
}
