/*
 * Turns stored integer settings into date formats: a unit setting picks a format type, and a
 * format type gives either a .NET custom format string or an uppercase label for display. The two
 * format-type lookups treat null and unknown values as the slash year/month/day form. The unit and
 * region lookups instead throw ArgumentOutOfRangeException for values they do not know.
 */
using PelraRen.WPF.Commons;

namespace PelraRen.WPF.Helpers
{
    public static class DateFormatHelper
    {
        /// <summary>
        /// 依據 1.0.12 版前的顯示方式透過Region來判定日期格式
        /// </summary>
        /// <param name="region">地區設定</param>
        /// <returns></returns>
        [Obsolete("1.2.0 後暫時廢棄，不建議使用")]
        public static int GetFormatTypeByRegion(int region)
        {
            return region switch
            {
                Region.Type.Other => DateFormat.Type.DotDMY,
                Region.Type.USA => DateFormat.Type.SlashYMD,
                _ => throw new ArgumentOutOfRangeException(nameof(region), region, null),
            };
        }

        /// <summary>
        /// 透過UnitType來判定日期格式
        /// </summary>
        /// <param name="unit">顯示單位設定</param>
        /// <returns></returns>
        public static int GetFormatTypeByUnit(int unit)
        {
            // Metric selects day.month.year with dots and Imperial selects year/month/day with
            // slashes; any other unit value throws.
            return unit switch
            {
                Unit.Type.Metric => DateFormat.Type.DotDMY,
                Unit.Type.Imperial => DateFormat.Type.SlashYMD,
                _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null),
            };
        }

        /// <summary>
        /// 年月日格式對應到格式化字串
        /// </summary>
        /// <param name="dateFormatType">格式</param>
        /// <returns></returns>
        public static string GetFormatString(int? dateFormatType, bool escape = false)
        {
            string result = dateFormatType switch
            {
                DateFormat.Type.SlashYMD => "yyyy/MM/dd",
                DateFormat.Type.SlashMDY => "MM/dd/yyyy",
                DateFormat.Type.DotDMY => "dd.MM.yyyy",
                DateFormat.Type.DotYMD => "yyyy.MM.dd",
                _ => "yyyy/MM/dd",
            };

            // In .NET custom formats "/" is replaced by the culture's date separator, so escaping
            // quotes it to keep a literal slash: "MM/dd/yyyy" becomes "MM'/'dd'/'yyyy". The dot
            // formats come out unchanged.
            return escape ? result.Replace("/", "'/'") : result;
        }

        /// <summary>
        /// 年月日格式帶顯示用字串
        /// </summary>
        /// <param name="dateFormatType">格式</param>
        /// <returns></returns>
        public static string GetLabel(int? dateFormatType)
        {
            return dateFormatType switch
            {
                DateFormat.Type.SlashYMD => "YYYY/MM/DD",
                DateFormat.Type.SlashMDY => "MM/DD/YYYY",
                DateFormat.Type.DotDMY => "DD.MM.YYYY",
                DateFormat.Type.DotYMD => "YYYY.MM.DD",
                _ => "YYYY/MM/DD",
            };
        }
    }
}
