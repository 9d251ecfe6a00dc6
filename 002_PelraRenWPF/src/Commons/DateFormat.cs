/*
 * Each date format appears under one member name three times: a display label, a .NET format
 * string and an integer code from 0 to 3.
 */
namespace PelraRen.WPF.Commons;

public static class DateFormat
{
    public static class Label
    {
        public const string SlashYMD = "YYYY/MM/DD";
        public const string SlashMDY = "MM/DD/YYYY";
        public const string DotDMY = "DD.MM.YYYY";
        public const string DotYMD = "YYYY.MM.DD";
    }

    public static class String
    {
        /// <summary>
        /// Uppercase MM is the month; lowercase mm would give minutes.
        /// </summary>
        public const string SlashYMD = "yyyy/MM/dd";
        public const string SlashMDY = "MM/dd/yyyy";
        public const string DotDMY = "dd.MM.yyyy";
        public const string DotYMD = "yyyy.MM.dd";
    }

    public static class Type
    {
        public const int SlashYMD = 0;
        public const int SlashMDY = 1;
        public const int DotDMY = 2;
        public const int DotYMD = 3;
    }
}
