/*
 * Time-of-day filters, each as a key, a display string and an integer code from 0 to 2 under one
 * member name.
 */
namespace PelraRen.WPF.Commons;

public static class TimePeriod
{
    public static class Key
    {
        public const string FullDay = "OverviewController_AllDay";
        public const string AM = "OverviewController_AM";
        public const string PM = "OverviewController_PM";
    }

    public static class String
    {
        public const string FullDay = "24 hours";
        /// <summary>
        /// The AM and PM strings split the day at noon with no gap or overlap, and together they
        /// cover FullDay.
        /// </summary>
        public const string AM = "00:00 ~ 11:59";
        public const string PM = "12:00 ~ 23:59";
    }

    public static class Type
    {
        public const int FullDay = 0;
        public const int AM = 1;
        public const int PM = 2;
    }
}
