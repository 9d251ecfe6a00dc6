namespace PelraRen.WPF.Services.Navigation;

public interface INavigationService
{
    /// <summary>
    /// Registers a named page that can be navigated to.
    /// The factory should return an instance resolved from DI.
    /// </summary>
    /// <param name="key">Unique page key (e.g., "overview", "profile")</param>
    /// <param name="pageFactory">Lambda that creates the page instance (scoped per navigation)</param>
    void Configure(string key, Func<object> pageFactory);

    /// <summary>
    /// Performs navigation to a previously configured page key.
    /// </summary>
    /// <param name="key">The page key (e.g., "overview", "profile")</param>
    void Navigate(string key);

    /// <summary>
    /// The currently displayed page instance, or null if none.
    /// </summary>
    object? CurrentPage { get; }
    
    /// <summary>
    /// Null until the first navigation, alongside CurrentPage.
    /// </summary>
    string? CurrentKey { get; }
}
