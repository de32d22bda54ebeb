/*
 * Flat record of one login account within an installation and customer: credentials, ordering
 * permissions, profile text, activity timestamps and multi-factor settings. Most flags are bool?
 * rather than bool, so each can be true, false or null, and code reading them must decide how null
 * is treated, for example with ?? false. No logic lives here; values only pass in and out.
 */
using System;

namespace TellaZa.Common.Dto;

public class IsLogin
{
    public int LInstallationId { get; set; }

    public int LCustomerId { get; set; }

    public int LLoginId { get; set; }

    public string SLoginCode { get; set; }

    public string SPassword { get; set; }

    public bool? BBlocked { get; set; }

    public string STransferStatus { get; set; }

    public DateTime? DtTransferDate { get; set; }

    public string SEmail { get; set; }

    public bool? BOrdersRequireAuthorisation { get; set; }

    public bool? BOrdersCanAuthorise { get; set; }

    public int? LWebsiteId { get; set; }

    /// <summary>
    /// Nullable, so a missing limit stays distinct from a limit of zero.
    /// </summary>
    public decimal? DblAuthorisationLimit { get; set; }

    public bool? BHidePrices { get; set; }

    public string SInfo1 { get; set; }

    public string SInfo2 { get; set; }

    public string SExternalUserCode { get; set; }

    public string SNickName { get; set; }

    public bool? BRequireChange { get; set; }

    public bool? BForumAdmin { get; set; }

    public bool? BEmailconfirmed { get; set; }

    public bool? BSeeLoginOrdersOnly { get; set; }

    public bool? BLoggedIn { get; set; }

    public DateTime? DtLastLogin { get; set; }

    public DateTime? DtLastActivity { get; set; }

    public string SLastVisitedUrl { get; set; }

    public string SClientInfo { get; set; }

    public bool? BEnableMfa { get; set; }

    public string STotpsecretKey { get; set; }

    public bool? BGoogleAuthSet { get; set; }

    public string SPhoneNumber { get; set; }

    public string SPhoneNumber2 { get; set; }

    public string SLoginComment { get; set; }
}
