/*
 * Integer codes for dialog button styles, nested as Type.Button: Default 0, Primary 1, Secondary
 * 2.
 */
namespace PelraRen.WPF.Commons;

public static class ShowDialog
{
    public static class Type
    {
        public static class Button
        {
            public const int Default = 0;   // Default
            public const int Primary = 1;   // Primary
            public const int Secondary = 2; // Secondary
        }
    }
}
