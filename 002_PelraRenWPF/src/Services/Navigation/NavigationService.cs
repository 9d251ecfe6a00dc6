/*
 * Resolves pages by string key: Configure registers one factory per key, and Navigate builds the
 * page from that factory and records it as the current page.
 */
namespace PelraRen.WPF.Services.Navigation
{
    public class NavigationService : INavigationService
    {
        // 使用 Key-Based 註冊 + ViewModel 快取
        private readonly Dictionary<string, Func<object>> _pageFactories = [];
        private readonly Dictionary<string, object> _pageCache = [];

        public object? CurrentPage { get; private set; }
        public string? CurrentKey { get; private set; }

        /// <summary>
        /// 註冊頁面映射
        /// 在 App 啟動時預先建立
        /// </summary>
        public void Configure(string key, Func<object> pageFactory)
        {
            // Registering the same key again replaces the earlier factory.
            _pageFactories[key] = pageFactory;
        }

        /// <summary>
        /// 建立頁面並切換
        /// </summary>
        public void Navigate(string key)
        {
            if (!_pageFactories.ContainsKey(key))
            {
                throw new ArgumentException($"No page registered for key: {key}");
            }

            // The factory runs on every call, so each navigation creates a new page instance,
            // replacing any earlier one stored under the key.
            _pageCache[key] = _pageFactories[key]();
            CurrentPage = _pageCache[key];
            CurrentKey = key;
        }
    }
}
