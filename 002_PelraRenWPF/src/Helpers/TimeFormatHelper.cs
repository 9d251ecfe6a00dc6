/*
 * Does for clock settings what the date helper does for dates: a unit setting chooses 12- or
 * 24-hour display, and a format type gives a .NET custom format string or a short label. Null or
 * unknown format types fall back to 24-hour, while unknown unit and region values throw
 * ArgumentOutOfRangeException.
 */
using PelraRen.WPF.Commons;

namespace PelraRen.WPF.Helpers
{
    public static class TimeFormatHelper
    {
        /// <summary>
        /// 依據 1.0.12 版前的顯示方式透過Region來判定是顯示12小時制或24小時制
        /// </summary>
        /// <param name="region">地區設定</param>
        /// <returns></returns>
        [Obsolete("1.2.0 後暫時廢棄，不建議使用")]
        public static int GetFormatTypeByRegion(int region)
        {
            return region switch
            {
                Region.Type.Other => TimeFormat.Type.H24,
                Region.Type.USA => TimeFormat.Type.H12,
                _ => throw new ArgumentOutOfRangeException(nameof(region), region, null),
            };
        }

        /// <summary>
        /// 透過UnitType來判定是顯示12小時制或24小時制
        /// </summary>
        /// <param name="unit">顯示單位設定</param>
        /// <returns></returns>
        public static int GetFormatTypeByUnit(int unit)
        {
            // Metric gives 24-hour time and Imperial gives 12-hour time; any other unit value
            // throws.
            return unit switch
            {
                Unit.Type.Metric => TimeFormat.Type.H24,
                Unit.Type.Imperial => TimeFormat.Type.H12,
                _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null),
            };
        }

        /// <summary>
        /// 時間格式對應到格式化字串
        /// </summary>
        /// <param name="timeFormatType">格式</param>
        /// <returns></returns>
        public static string GetFormatString(int? timeFormatType)
        {
            // "tt" is the culture's AM/PM designator and "hh" the 12-hour hour, so 14:05 renders
            // as "PM 02:05" under an English culture, while "HH:mm" renders "14:05".
            return timeFormatType switch
            {
                TimeFormat.Type.H12 => "tt hh:mm",
                TimeFormat.Type.H24 => "HH:mm",
                _ => "HH:mm",
            };
        }

        /// <summary>
        /// 時間格式帶顯示用字串
        /// </summary>
        /// <param name="timeFormatType">格式</param>
        /// <returns></returns>
        public static string GetLabel(int? timeFormatType)
        {
            // The labels use the same fallback as GetFormatString, so an unset value reads as 24h.
            return timeFormatType switch
            {
                TimeFormat.Type.H12 => "12h",
                TimeFormat.Type.H24 => "24h",
                _ => "24h",
            };
        }
    }
}
