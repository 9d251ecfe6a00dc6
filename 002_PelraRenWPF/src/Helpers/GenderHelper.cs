/*
 * Turns a stored gender value into text. By default it returns localized strings from
 * LanguageManager for display; with escape set it returns fixed English names, which UserData uses
 * to build avatar icon names.
 */
using PelraRen.WPF.Commons;
using PelraRen.WPF.Services;

namespace PelraRen.WPF.Helpers
{
    public static class GenderHelper
    {
        public static string GetGenderString(int? genderType, bool escape = false)
        {
            string result;

            if (!escape)
            {
                // Null and unknown values get the same text as Other in both branches.
                result = genderType switch
                {
                    Gender.Type.Male => LanguageManager.Instance["OverviewController_User_Gender_Male"],
                    Gender.Type.Female => LanguageManager.Instance["OverviewController_User_Gender_Female"],
                    Gender.Type.Other => LanguageManager.Instance["OverviewController_User_Gender_Other"],
                    _ => LanguageManager.Instance["OverviewController_User_Gender_Other"],
                };
            }
            else
            {
                // These names become part of asset names such as icon_user_male, so they do not
                // change with the UI language.
                result = genderType switch
                {
                    Gender.Type.Male => "Male",
                    Gender.Type.Female => "Female",
                    Gender.Type.Other => "Other",
                    _ => "Other",
                };
            }

            return result;
        }
    }
}
