using PelraRen.WPF.Commons;

namespace PelraRen.WPF.Config;

/// <summary>
/// Centralized storage for file system paths used by the application.
/// Determines AppData location and related storage directories.
/// </summary>
public static class PathConfig
{
    /// <summary>
    /// The debug flag read at each access picks which update manifest is fetched, so switching the
    /// mode changes the source without restarting.
    /// </summary>
    private const string DebugUpdateXmlUrl = "https://updates.example/debug/AutoCheck.xml";
    private const string ReleaseUpdateXmlUrl = "https://updates.example/release/AutoCheck.xml";
    public static string UpdateXmlUrl => IniConfig.IsDebugMode ? DebugUpdateXmlUrl : ReleaseUpdateXmlUrl;

    private const string DefaultHelpUrl = "https://support.example/software-downloads/asthma-analyzer-support";
    public static string HelpUrl => DefaultHelpUrl;

    /// <summary>
    /// Gets the full file path to the local database (database.db) inside the AppData directory.
    /// </summary>
    public static string DbFile => Path.Combine(AppDataDirectory, "database.db");

    /// <summary>
    /// Gets the full file path to the ini configuration (config.ini) inside the AppData directory.
    /// </summary>
    public static string IniFile => Path.Combine(AppDataDirectory, "config.ini");

    /// <summary>
    /// Gets the cache directory path inside the AppData directory.
    /// </summary>
    public static string Cache => Path.Combine(AppDataDirectory, "cache");

    /// <summary>
    /// Gets the backup directory path inside the AppData directory.
    /// </summary>
    public static string Backup => Path.Combine(AppDataDirectory, "backup");
    
    // Compute default: {System Drive}\Microlife\AA+
    // e.g, C:\Vallerix\AA+
    private static readonly string SystemDrive = Path.GetPathRoot(OperatingSystem.IsWindows() ? Environment.SystemDirectory : "/") ?? throw new AppException(ErrorCode.Config.Unknown, "Failed to determine the Windows system drive.");
    /// <summary>
    /// Resolved once at type load; if the system drive cannot be found the type initializer throws,
    /// and every later access fails.
    /// </summary>
    private static readonly string DefaultAppDataDirectory = Path.Combine(SystemDrive, "Vallerix", "AA+");

    /// <summary>
    /// Only this class can change the setter, and nothing reassigns it, so all derived paths stay
    /// under the default directory.
    /// </summary>
    public static string AppDataDirectory { get; private set; } = DefaultAppDataDirectory;
}
