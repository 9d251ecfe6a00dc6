/*
 * Two regions, each with a key, a display string and an integer code; Other is 0 and USA is 1, the
 * same numbers as Unit.Type's Metric and Imperial.
 */
namespace PelraRen.WPF.Commons;

public static class Region
{
    public static class Key
    {
        public const string Other = "Region_Other";
        public const string USA = "Region_USA";
    }

    public static class String
    {
        public const string Other = "Other";
        public const string USA = "USA";
    }

    public static class Type
    {
        public const int Other = 0; // Region0 (cm, kg)
        public const int USA = 1;   // Region1 (ft/in, lb)
    }
}
