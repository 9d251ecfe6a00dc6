/*
 * Maps any culture name onto one of the app's supported cultures, and works out text direction
 * from the result. Normalize tries the exact culture name first, then its two-letter language, and
 * otherwise falls back to "en". GetCulture and IsRightToLeft build on Normalize, and the two
 * Current properties read CultureInfo.CurrentCulture again on every access.
 */
using PelraRen.WPF.Commons;
using System.Globalization;

namespace PelraRen.WPF.Helpers
{
    public static class CultureHelper
    {
        public static string Normalize(string cultureName)
        {
            CultureInfo culture;

            // The CultureInfo constructor throws for names .NET does not recognise, so any failure
            // here returns the fallback instead of throwing to the caller.
            try
            {
                culture = new CultureInfo(cultureName);
            }
            catch
            {
                // 無效的語系名稱
                return "en";
            }

            // 先試完整比對
            if (SupportedCultures.List.Contains(
                culture.Name,
                StringComparer.OrdinalIgnoreCase))
            {
                return culture.Name;
            }

            // 再試 ISO 語言（如 zh）
            if (SupportedCultures.List.Contains(
                culture.TwoLetterISOLanguageName,
                StringComparer.OrdinalIgnoreCase))
            {
                return culture.TwoLetterISOLanguageName;
            }

            return "en";
        }

        public static CultureInfo GetCulture(string cultureName)
        {
            return new CultureInfo(Normalize(cultureName));
        }

        public static bool IsRightToLeft(string cultureName)
        {
            return GetCulture(cultureName).TextInfo.IsRightToLeft;
        }

        public static System.Windows.FlowDirection CurrentFlowDirection =>
            IsRightToLeft(CultureInfo.CurrentCulture.Name)
            ? System.Windows.FlowDirection.RightToLeft
            : System.Windows.FlowDirection.LeftToRight;

        public static System.Windows.TextAlignment CurrentTextAlignment =>
            IsRightToLeft(CultureInfo.CurrentCulture.Name)
            ? System.Windows.TextAlignment.Right
            : System.Windows.TextAlignment.Left;
    }
}
