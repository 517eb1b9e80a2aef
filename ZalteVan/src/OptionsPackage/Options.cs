/*
 * Gives each settings type T one shared, lazily created live instance, and copies every readable
 * and writable public property of T to and from the user settings store as JSON text. A new object
 * first takes each property's [DefaultValue], then LoadAsync overwrites the properties the store
 * already holds. SaveAsync writes all of them and then reloads the live instance, so an edited
 * copy reaches the object other code reads. SettingsManager must be assigned before the first load
 * or save, because GetStoreAsync awaits it.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Settings;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Settings;
using Microsoft.VisualStudio.Threading;
using Newtonsoft.Json;

namespace ZalteVan.OptionsPackage
{
    /// <summary>
    /// 选项的基类：每个可读写的公共属性以JSON文本保存在用户设置存储中，集合名为T的名称
    /// </summary>
    internal abstract class Options<T> where T : Options<T>, new()
    {
        /// <summary>
        /// Built once per T on first request: CreateAsync runs a single time, and every caller of
        /// Instance or GetLiveInstanceAsync gets that same object.
        /// </summary>
        private static readonly AsyncLazy<T> _liveModel = new AsyncLazy<T>(CreateAsync, ThreadHelper.JoinableTaskFactory);

        private static readonly PropertyInfo[] _properties = typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite).ToArray();

        private static string CollectionName => typeof(T).FullName;

        public static AsyncLazy<ShellSettingsManager> SettingsManager { get; set; }

        /// <summary>
        /// 唯一的实时实例（同步获取）
        /// </summary>
        public static T Instance => ThreadHelper.JoinableTaskFactory.Run(() => GetLiveInstanceAsync(CancellationToken.None));

        public static Task<T> GetLiveInstanceAsync(CancellationToken cancellationToken) => _liveModel.GetValueAsync(cancellationToken);

        public static async Task<T> CreateAsync()
        {
            var instance = new T();
            await instance.LoadAsync();
            return instance;
        }

        protected Options()
        {
            // 新实例先取各属性的 [DefaultValue]
            foreach (var property in _properties)
            {
                var defaultValue = property.GetCustomAttribute<DefaultValueAttribute>();
                if (defaultValue != null)
                    property.SetValue(this, defaultValue.Value);
            }
        }

        public void Load() => ThreadHelper.JoinableTaskFactory.Run(LoadAsync);

        public void Save() => ThreadHelper.JoinableTaskFactory.Run(SaveAsync);

        private static async Task<WritableSettingsStore> GetStoreAsync()
        {
            var manager = await SettingsManager.GetValueAsync();
            return manager.GetWritableSettingsStore(SettingsScope.UserSettings);
        }

        private async Task LoadAsync()
        {
            var store = await GetStoreAsync();
            foreach (var property in _properties)
            {
                // 存储中没有的值保持原样
                if (store.PropertyExists(CollectionName, property.Name))
                    property.SetValue(this, JsonConvert.DeserializeObject(store.GetString(CollectionName, property.Name), property.PropertyType));
            }
        }

        private async Task SaveAsync()
        {
            var store = await GetStoreAsync();
            if (!store.CollectionExists(CollectionName))
                store.CreateCollection(CollectionName);
            foreach (var property in _properties)
                store.SetString(CollectionName, property.Name, JsonConvert.SerializeObject(property.GetValue(this)));

            // 实时实例也读取刚保存的值
            var liveModel = await GetLiveInstanceAsync(CancellationToken.None);
            // Skipped when the live instance itself is being saved, since it already holds these
            // values.
            if (liveModel != this)
                await liveModel.LoadAsync();
        }
    }
}
