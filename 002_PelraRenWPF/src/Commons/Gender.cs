/*
 * Each gender is named three ways under one member name: a key, a display string and an integer
 * code, with Male, Female and Other numbered 0 to 2.
 */
namespace PelraRen.WPF.Commons;

public static class Gender
{
    public static class Key
    {
        public const string Male = "OverviewController_User_Gender_Male";
        public const string Female = "OverviewController_User_Gender_Female";
        public const string Other = "OverviewController_User_Gender_Other";
    }

    public static class String
    {
        public const string Male = "Male";
        public const string Female = "Female";
        public const string Other = "Other";
    }

    public static class Type
    {
        public const int Male = 0;
        public const int Female = 1;
        public const int Other = 2;
    }
}
