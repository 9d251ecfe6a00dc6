/*
 * Clock styles, each as a label, a .NET format string and a code.
 */
namespace PelraRen.WPF.Commons;

public static class TimeFormat
{ 
    public static class Label
    {
        public const string H12 = "12h";
        public const string H24 = "24h";
    }

    public static class String
    {
        /// <summary>
        /// tt puts the culture's AM/PM designator before the 12-hour hh, while HH:mm uses 24-hour
        /// hours.
        /// </summary>
        public const string H12 = "tt hh:mm";
        public const string H24 = "HH:mm";
    }

    public static class Type
    {
        public const int H12 = 0;
        public const int H24 = 1;
    }
}
