/*
 * Two choices, NoClear and Clear, each with a display string and an integer code of 0 or 1.
 */
namespace PelraRen.WPF.Commons;

public static class SyncAfterClear
{
    public static class String
    {
        public const string NoClear = "";
        public const string Clear = "";
    }

    public static class Type
    {
        public const int NoClear = 0;
        public const int Clear = 1;
    }
}
