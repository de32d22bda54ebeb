/*
 * Shared constants: a web report group id for storeroom reports, and the text values of RoStatuses
 * and RoTypes.
 */
using System.Collections.Generic;

namespace TellaZa.Common;

public static class Constants
{
    public const int STOREROOM_WEB_REPORT_GROUP_ID = 80000;

    /// <summary>
    /// Each value is plain text, so its exact case and spacing are part of it: FINALISED_EMPTY is
    /// "Finalised Empty" and BUNDLE_PENDING is "Bundle Pending".
    /// </summary>
    public static class RoStatuses
    {
        public const string PENDING = "Pending";
        public const string MISSINGPON = "Missingpon";
        public const string CANCELLED = "Cancelled";
        public const string SUBMITTED = "Submitted";
        public const string DISPATCHED = "Dispatched";
        public const string FINALISED = "Finalised";
        public const string FINALISED_EMPTY = "Finalised Empty";
        public const string BUNDLE_PENDING = "Bundle Pending";
        public const string BUNDLE_COMPLETE = "Bundle complete";
    }
    public static class RoTypes
    {
        public const string REPLENISHMENT = "Replenishment";
        public const string CUSTOM = "Custom";
        public const string QUEUE = "Queue";
    }
}
