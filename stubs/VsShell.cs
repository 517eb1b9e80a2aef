// Stands in for the Visual Studio shell: the members of Microsoft.VisualStudio.Shell.15.0 that ZalteVan calls,
// so that its own code runs outside Visual Studio. It is not Visual Studio and draws no UI.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Settings;
using Microsoft.VisualStudio.Threading;

namespace Microsoft.VisualStudio.Shell
{
    public abstract class AsyncPackage : IServiceProvider
    {
        public JoinableTaskFactory JoinableTaskFactory => ThreadHelper.JoinableTaskFactory;

        protected virtual Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress) => Task.CompletedTask;

        internal Task LoadAsync() => InitializeAsync(CancellationToken.None, new Progress<ServiceProgressData>());

        /// <summary>The stand-in offers no services.</summary>
        public object GetService(Type serviceType) => null;
    }

    public class ServiceProgressData
    {
    }

    public class DialogPage
    {
        public virtual object AutomationObject => this;

        /// <summary>
        /// Empty here, like SaveSettingsToStorage: Visual Studio's DialogPage loads and saves the
        /// page's public properties in its settings storage, while this one keeps nothing unless a
        /// subclass overrides it.
        /// </summary>
        public virtual void LoadSettingsFromStorage()
        {
        }

        public virtual void SaveSettingsToStorage()
        {
        }
    }

    public static class ThreadHelper
    {
        public static JoinableTaskFactory JoinableTaskFactory => VsShellStub.VsHost.JoinableTaskContext.Factory;
    }

    public enum PackageAutoLoadFlags
    {
        BackgroundLoad = 2
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }

        public bool AllowsBackgroundLoading { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideOptionPageAttribute : Attribute
    {
        /// <summary>
        /// Only the page type is kept; the category, page name, resource IDs and automation flag
        /// that the Visual Studio attribute records are dropped.
        /// </summary>
        public ProvideOptionPageAttribute(Type pageType, string categoryName, string pageName, short categoryResourceID, short pageNameResourceID, bool supportsAutomation)
        {
            PageType = pageType;
        }

        public Type PageType { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid, PackageAutoLoadFlags flags)
        {
        }
    }
}

namespace Microsoft.VisualStudio.Shell.Settings
{
    public class ShellSettingsManager
    {
        // One store of user settings for the process, as Visual Studio keeps one for the user.
        private static readonly WritableSettingsStore s_userSettings = new WritableSettingsStore();

        public ShellSettingsManager(IServiceProvider serviceProvider)
        {
        }

        /// <summary>
        /// The scope is ignored here, whereas Visual Studio keeps a separate store for each scope.
        /// </summary>
        public WritableSettingsStore GetWritableSettingsStore(SettingsScope scope) => s_userSettings;
    }
}

namespace Microsoft.VisualStudio.Settings
{
    public enum SettingsScope
    {
        UserSettings = 2
    }

    /// <summary>A settings store in memory: collections of named string properties.</summary>
    public class WritableSettingsStore
    {
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> _collections = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();

        public bool CollectionExists(string collectionPath) => _collections.ContainsKey(collectionPath);

        public void CreateCollection(string collectionPath) => _collections.TryAdd(collectionPath, new ConcurrentDictionary<string, string>());

        public bool PropertyExists(string collectionPath, string propertyName) => _collections.TryGetValue(collectionPath, out var collection) && collection.ContainsKey(propertyName);

        public string GetString(string collectionPath, string propertyName) => _collections[collectionPath][propertyName];

        public void SetString(string collectionPath, string propertyName, string value) => _collections[collectionPath][propertyName] = value;
    }
}
