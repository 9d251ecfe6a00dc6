/*
 * Date range choices, each given a key, a display string and an integer code under the same member
 * name.
 */
using System.Collections.Immutable;

namespace PelraRen.WPF.Commons;

public static class DatePeriod
{
    public static class Key
    {
        public const string None = "";
        public const string All = "OverviewController_ALL";
        public const string SevenDays = "OverviewController_SevenDay";
        public const string ThirtyDays = "OverviewController_ThirtyDay";
    }

    public static class String
    {
        public const string None = "";
        public const string All = "All";
        public const string SevenDays = "7 Days";
        public const string ThirtyDays = "30 Days";
    }

    public static class Type
    {
        /// <summary>
        /// SevenDays and ThirtyDays use their day counts as codes, All uses 0, and None uses -1 so
        /// it sits below every real choice.
        /// </summary>
        public const int None = -1;
        public const int All = 0;
        public const int SevenDays = 7;
        public const int ThirtyDays = 30;
    }
}
