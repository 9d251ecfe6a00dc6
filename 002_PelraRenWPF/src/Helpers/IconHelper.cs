/*
 * Builds WPF pack URIs for PNG images under Assets, lowercasing the name and adding an optional
 * state suffix. The menu and chart variants choose "selected" or "default" by comparing two keys.
 */
namespace PelraRen.WPF.Helpers
{
    public static class IconHelper
    {
        public static string GetIcon(string iconName, string? state = null)
        {
            string? stateSuffix = string.IsNullOrWhiteSpace(state) ? "" : $"_{state.ToLower()}";
            return $"pack://application:,,,/Assets/{iconName.ToLower()}{stateSuffix}.png";
        }

        public static string GetMenuIcon(string pageKey, string currentPageKey)
        {
            // The comparison is case-sensitive, so GetMenuIcon("Home", "Home") yields
            // menu_home_selected.png, while ("Home", "home") yields menu_home_default.png.
            string? state = (pageKey == currentPageKey) ? "selected" : "default";

            return GetIcon($"menu_{pageKey}", state);
        }

        public static string GetChartIcon(string chartKey, string currentChartKey)
        {
            var state = (chartKey == currentChartKey) ? "selected" : "default";

            return GetIcon($"button_{chartKey}", state);
        }
    }
}
