/*
 * Measurement systems, each named by a key, a display string and an integer code; Key and String
 * also carry separate Height and Weight entries so a height or weight can show its own unit.
 */
namespace PelraRen.WPF.Commons;

public static class Unit
{
    public static class Key 
    {
        public const string Metric = "SettingsController_Metric_Unit";
        public const string Imperial = "SettingsController_Imperial_Unit";
        
        public static class Height
        {
            public const string Metric = "ProfileController_HeightUnit_Centimeter";
            public const string Imperial = "ProfileController_HeightUnit_Inches";
        }
        
        public static class Weight
        {
            public const string Metric = "ProfileController_WeightUnit_Kilogram";
            public const string Imperial = "ProfileController_WeightUnit_Pound";
        }
    }
    
    public static class String 
    {
        public const string Metric = "cm/kg";
        /// <summary>
        /// The combined Imperial string abbreviates feet and pounds, while the Height entry shows
        /// feet and inches.
        /// </summary>
        public const string Imperial = "ft/lb";
        
        public static class Height
        {
            public const string Metric = "cm";
            public const string Imperial = "ft/in";
        }
        
        public static class Weight
        {
            public const string Metric = "kg";
            public const string Imperial = "lb";
        }
    }
    
    public static class Type 
    {
        /// <summary>
        /// Metric is 0 and Imperial is 1, the same numbers Region.Type uses for Other and USA.
        /// </summary>
        public const int Metric = 0;   // Metric
        public const int Imperial = 1; // Imperial
    }
}
