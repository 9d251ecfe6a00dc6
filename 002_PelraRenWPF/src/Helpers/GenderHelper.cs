using PelraRen.WPF.Services;

namespace PelraRen.WPF.Helpers
{
    public static class GenderHelper
    {
        /// <summary>
        /// escape returns fixed English words for building file names; otherwise a localised label.
        /// </summary>
        public static string GetGenderString(int? genderType, bool escape = false)
        {
            string result;

            if (!escape)
            {
                result = genderType switch
                {
                    0 => LanguageManager.Instance["OverviewController_User_Gender_Male"],
                    1 => LanguageManager.Instance["OverviewController_User_Gender_Female"],
                    2 => LanguageManager.Instance["OverviewController_User_Gender_Other"],
                    _ => LanguageManager.Instance["OverviewController_User_Gender_Other"],
                };
            }
            else
            {
                result = genderType switch
                {
                    0 => "Male",
                    1 => "Female",
                    2 => "Other",
                    _ => "Other",
                };
            }

            return result;
        }
    }
}
