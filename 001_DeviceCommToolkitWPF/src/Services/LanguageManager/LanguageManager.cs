using System;
using System.Globalization;
using System.ComponentModel;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using DeviceCommToolkit.WPF.Properties;

namespace DeviceCommToolkit.WPF.Services.LanguageManager
{
    /// <summary>
    /// Provides functionality to manage and switch application language dynamically. Implements the 
    /// <see cref="T:INotifyPropertyChanged"/> interface to notify changes in culture settings. Supports 
    /// resource-based localization (retrieving text strings by name) and dynamic culture switching.
    /// </summary>
    public class LanguageManager : INotifyPropertyChanged
    {
        // The resource manager to handles the .resx files for the assembly.
        private readonly ResourceManager resourceManager;

        /// <summary>
        /// Gets the singleton instance of the <see cref="LanguageManager"/>.
        /// The <see cref="ResourceManager"/> provides access to the application's localized
        /// resources for the specified assembly. It is responsible for managing culture-specific 
        /// resources, enabling dynamic language switching at runtime.
        /// </summary>
        /// <remarks>
        /// This instance implements thread-safe initialization using <see cref="Lazy{T}"/>.
        /// The default culture settings in <see cref="Resources"/> are managed manually based 
        /// on user-defined cultures.
        /// </remarks>
        public static LanguageManager Instance { get => _lazy.Value; }

        /// <summary>
        /// Occurs when a property on <see cref="LanguageManager"/> changes.
        /// This event is used to update bindings in the application when the associated property values are modified.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageManager"/> class. 
        /// Sets up resource management for localization by using a <see cref="ResourceManager"/> for the 
        /// associated assembly's resource files.
        /// </summary>
        public LanguageManager()
        {
            // The base name must match the namespace and file of the embedded Resources.resx, or
            // every lookup returns null.
            resourceManager = new ResourceManager("DeviceCommToolkit.WPF.Properties.Resources", typeof(LanguageManager).Assembly);
        }

        /// <summary>
        /// Retrieves a localized string for the specified resource name using the current culture settings.
        /// If the resource is not defined for the current culture, the string from the default culture is returned.
        /// </summary>
        /// <param name="name">The name of the resource to retrieve. Cannot be <c>null</c>.</param>
        /// <returns>
        /// The localized string corresponding to the specified resource name, or <c>null</c> if the resource is not found or is <c>null</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="name"/> is <c>null</c>.</exception>
        public string? this[string name]
        {
            get
            {
                // Null throws immediately, while an unknown name only returns null.
                ArgumentNullException.ThrowIfNull(name);

                // Resolves using CurrentUICulture at call time, so after ChangeLanguage the same
                // key can return different text.
                return resourceManager.GetString(name);
            }
        }

        /// <summary>
        /// Changes the application's current language and culture to match the provided <see cref="CultureInfo"/>.
        /// This method updates both the current culture and the current UI culture for the entire application, ensuring that formatting and localized 
        /// resources are appropriately adjusted. It also raises the <see cref="PropertyChanged"/> event for 
        /// binding updates in the application.
        /// </summary>
        /// <param name="cultureInfo">
        /// The <see cref="CultureInfo"/> object used to set the new culture for the application. 
        /// This must not be <c>null</c> and should correspond to the desired language and culture settings.
        /// </param>
        public void ChangeLanguage(CultureInfo cultureInfo)
        {
            // Setting both cultures affects number and date formatting as well as resource lookup.
            CultureInfo.CurrentCulture = cultureInfo;
            CultureInfo.CurrentUICulture = cultureInfo;

            // An empty property name tells WPF that all properties changed, so every indexer
            // binding re-queries its string.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(String.Empty));
        }

        /// <summary>
        /// ExecutionAndPublication ensures only one instance is ever created, even when threads
        /// race on first access.
        /// </summary>
        private static readonly Lazy<LanguageManager> _lazy = new(() => new(), LazyThreadSafetyMode.ExecutionAndPublication);
    }
}
