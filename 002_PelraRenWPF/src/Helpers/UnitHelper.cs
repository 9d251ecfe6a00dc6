using PelraRen.WPF.Commons;
using PelraRen.WPF.Services;

namespace PelraRen.WPF.Helpers
{
    /// <summary>
    /// Unit codes are 0 for metric and 1 for imperial; the label methods fall back to metric for
    /// any other code.
    /// </summary>
    public static class UnitHelper
    {
        /// <summary>
        /// Converts region code into unit code.
        /// </summary>
        public static int GetUnitTypeByRegion(int region) => region switch
        {
            Region.Type.Other => Unit.Type.Metric,
            Region.Type.USA => Unit.Type.Imperial
        };

        /// <summary>
        /// Returns localized unit label name (Metric/Imperial).
        /// </summary>
        public static string GetUnitString(int unitType)
        {
            // Any code other than 0 or 1 shows the metric label rather than throwing an exception.
            return unitType switch
            {
                Unit.Type.Metric => LanguageManager.Instance["SettingsController_Metric_Unit"],
                Unit.Type.Imperial => LanguageManager.Instance["SettingsController_Imperial_Unit"],
                _ => LanguageManager.Instance["SettingsController_Metric_Unit"]
            };
        }

        /// <summary>
        /// Returns height unit label (cm / in).
        /// </summary>
        public static string GetUnitStringHeight(int unitType)
        {
            return unitType switch
            {
                Unit.Type.Metric => LanguageManager.Instance["ProfileController_HeightUnit_Centimeter"],
                Unit.Type.Imperial => LanguageManager.Instance["ProfileController_HeightUnit_Inches"],
                _ => LanguageManager.Instance["ProfileController_HeightUnit_Centimeter"]
            };
        }

        /// <summary>
        /// Returns weight unit label (kg / lb).
        /// </summary>
        public static string GetUnitStringWeight(int unitType)
        {
            return unitType switch
            {
                Unit.Type.Metric => LanguageManager.Instance["ProfileController_WeightUnit_Kilogram"],
                Unit.Type.Imperial => LanguageManager.Instance["ProfileController_WeightUnit_Pound"],
                _ => LanguageManager.Instance["ProfileController_WeightUnit_Kilogram"]
            };
        }

        /// <summary>
        /// Converts Kilogram to Pound
        /// </summary>
        public static double KgToLb(double kg) => kg * 2.20462262;

        /// <summary>
        /// Converts Pound to Kilogram
        /// </summary>
        public static double LbToKg(double lb) => lb / 2.20462262;

        /// <summary>
        /// Converts Centimeter to Feet
        /// </summary>
        public static double CmToFt(double cm) => cm / 30.48;

        /// <summary>
        /// Converts Feet to Centimeter
        /// </summary>
        public static double FtToCm(double ft) => ft * 30.48;

        /// <summary>
        /// Converts Centimeter to Inches
        /// </summary>
        public static double CmToIn(double cm) => cm / 2.54;

        /// <summary>
        /// Converts Inches to Centimeter
        /// </summary>
        public static double InToCm(double inch) => inch * 2.54;

        /// <summary>
        /// Converts Centimeter to Feet & Inches
        /// </summary>
        public static (int ft, double inch) CmToFtIn(double cm)
        {
            // The inches are rounded to one decimal before whole feet are taken, so 180 cm gives
            // 5 ft 10.9 in and 182.8 cm gives 6 ft 0.0 in, not 5 ft 12.0 in.
            double totalInch = Math.Round(CmToIn(cm), 1);
            int ft = (int)(totalInch / 12);
            double inch = Math.Round(totalInch - ft * 12, 1);
            return (ft, inch);
        }

        /// <summary>
        /// Converts Feet & Inches to Centimeter
        /// </summary>
        public static double FtInToCm(int ft, double inch)
        {
            // This is the inverse of CmToFtIn; round-tripping shifts the result by up to 0.05 in
            // (0.127 cm) because of that rounding.
            return FtToCm(ft) + InToCm(inch);
        }
    }
}
