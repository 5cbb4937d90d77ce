using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports.Plugins
{
    /// <summary>
    /// A manager of report plugins.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PluginManager : IPluginManager
    {
        #region Fields

        private Report report;
        private ISecurityInfo securityInfo;
        /// <summary>
        /// Holds plugins removed for the duration of one serialization and put back afterwards.
        /// </summary>
        private Dictionary<string, IPlugin> pluginsNotToSerialize;

        /// <summary>
        /// Obsolete plugins dictionary using <see cref="Type"/> as the key.
        /// </summary>
        [JsonProperty]
        [Obsolete("Use pluginsByName instead.")]
        private JsonSerializableDictionary<Type, IPlugin> plugins;

        /// <summary>
        /// A dictionary of <see cref="IPlugin"/>s by their type, reserializable.
        /// </summary>
        [JsonProperty]
        private JsonSerializableDictionary<string, IPlugin> pluginsByName = new JsonSerializableDictionary<string, IPlugin>();
        #endregion

        /// <summary>
        /// Creates a new plugin manager.
        /// </summary>
        /// <param name="report">The plugin manager's report.</param>
        /// <param name="securityInfo">A <see cref="ISecurityInfo"/> object.</param>
        public PluginManager(Report report, ISecurityInfo securityInfo)
        {
            Contract.RequiresNotNull(report, nameof(report));
            Contract.RequiresNotNull(securityInfo, nameof(securityInfo));

            this.report = report;
            this.securityInfo = securityInfo;
        }

        /// <summary>
        /// Creates a new plugin manager.
        /// </summary>
        public PluginManager()
        {
        }

        /// <summary>
        /// Retrieves a plugin with the given plugin type.
        /// </summary>
        /// <typeparam name="T"><see cref="IPlugin"/> type to retrieve.</typeparam>
        /// <returns>The plugin with the given type.</returns>
        /// <exception cref="KeyNotFoundException">No plugin with the given type, use <see cref="Get{T}"/> or <see cref="T:bool Get{T}(out T)"/>.</exception>
        public T Get<T>() where T : IPlugin => (T)Get(typeof(T));

        /// <summary>
        /// Retrieves a plugin with the given plugin type in a non-generic manner, used for deserialization or reflection.
        /// </summary>
        /// <param name="type"><see cref="Type"/> of <see cref="IPlugin"/> to retrieve.</param>
        /// <returns>The plugin with the given type.</returns>
        /// <exception cref="KeyNotFoundException">No plugin with the given type, use <see cref="Get{T}"/> or <see cref="T:bool Get{T}(out T)"/>.</exception>
        public IPlugin Get(Type type)
        {
            // get existing plugin or initialize the plugin
            if (!pluginsByName.TryGetValue(type.FullName, out IPlugin plugin))
            {
                // A missing plugin is created on demand, so the type needs a constructor taking
                // the report and security info; Get never returns null for a constructible type.
                plugin = (IPlugin)Activator.CreateInstance(type, report, securityInfo);
                Register(type, plugin);
            }

            return plugin;
        }
        
        /// <summary>
        /// Retrieves a plugin with the given plugin type, or null if not found.
        /// </summary>
        /// <typeparam name="T"><see cref="IPlugin"/> type to retrieve.</typeparam>
        /// <returns>The plugin with the given type, or null if not found.</returns>
        public T GetIfExists<T>() where T : IPlugin
        {
            IPlugin plugin = null;
            pluginsByName.TryGetValue(typeof(T).FullName, out plugin);
            // The cast throws if the stored plugin is not a T.
            return (T)plugin;
        }

        /// <summary>
        /// Gets the <see cref="IPlugin"/> of type <see cref="T"/> in this Report.
        /// </summary>
        /// <typeparam name="T"><see cref="IPlugin"/> object.</typeparam>
        /// <param name="plugin">The plugin if found, else null.</param>
        /// <returns>True if the plugin was found, else false.</returns>
        public bool TryGet<T>(out T plugin) where T : IPlugin
        {
            plugin = GetIfExists<T>();
            return (plugin != null);
        }
        
        /// <summary>
        /// Registers an <see cref="IPlugin"/> with the <see cref="PluginManager"/>.
        /// </summary>
        /// <typeparam name="T">Type by which to register the <see cref="IPlugin"/>.</typeparam>
        /// <param name="plugin">Plugin to register.</param>
        public void Register<T>(T plugin) where T : IPlugin
        {
            Contract.RequiresNotNull(plugin, nameof(plugin));
            
            // Registered under the generic type's full name, which may differ from the plugin's
            // runtime type; lookups must use the same type.
            Register(typeof(T), plugin);
        }

        /// <summary>
        /// True if a plugin of this type exists already.
        /// </summary>
        /// <typeparam name="T"><see cref="IPlugin"/> type to search.</typeparam>
        /// <returns>True if a plugin of this type exists already.</returns>
        public bool Exists<T>() where T : IPlugin => pluginsByName.ContainsKey(typeof(T).FullName);

        /// <summary>
        /// Removes the given <see cref="IPlugin"/> from the <see cref="PluginManager"/>, returning true if successful.
        /// </summary>
        /// <typeparam name="T">Type of the plugin to remove.</typeparam>
        /// <returns>True if the given plugin was successfully removed from the plugin manager.</returns>
        public bool Remove<T>() where T : IPlugin
        {
            T plugin = GetIfExists<T>();
            // The plugin is disposed before removal, so callers must not keep using it.
            plugin?.Dispose();

            return pluginsByName.Remove(typeof(T).FullName);
        }

        /// <summary>
        /// Gets a list of the report's plugins orders by priority, the plugins with lowest priority number first.
        /// </summary>
        /// <returns>The report's plugins ordered by priority.</returns>
        public IEnumerable<IPlugin> PluginsInOrder() => PluginsByPriority().OrderBy(kvp => kvp.Value).Select(kvp => kvp.Key);

        /// <summary>
        /// Resets non-persistable properties in this plugin manager after deserialization.
        /// </summary>
        /// <param name="args">Event args for the reset of non-persistable properties.</param>
        /// <returns>True if all non persistable properties successfully reset.</returns>
        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool success = true;

            // update report
            report = args.Report;
            securityInfo = args.SecurityInfo;

            // Old plugins must be migrated first so they are included in initialization and reset.
            MigratePlugins();

            // initialize the plugins
            var orderedPlugins = PluginsInOrder();
            // All plugins are initialized before any is reset, so a reset may depend on another
            // plugin being initialized.
            foreach (var plugin in orderedPlugins)
                plugin.Initialize(report, securityInfo);

            // reset the plugins
            foreach (var plugin in orderedPlugins)
                success = plugin.ResetNonPersistables(args) && success;
                
            return success;
        }

        [OnSerializing]
        public void OnSerializing(StreamingContext context)
        {
            // Plugins that opt out of serialization are taken out just for the write.
            pluginsNotToSerialize = new Dictionary<string, IPlugin>();
            foreach (var kvp in pluginsByName)
                if (!kvp.Value.IncludeInSerialization())
                    pluginsNotToSerialize.Add(kvp.Key, kvp.Value);

            foreach (var key in pluginsNotToSerialize.Keys)
                pluginsByName.Remove(key);
        }

        [OnSerialized]
        public void OnSerialized(StreamingContext context)
        {
            // Restores the plugins removed in OnSerializing, so the in-memory manager is unchanged
            // after serialization.
            foreach (var kvp in pluginsNotToSerialize)
                pluginsByName.Add(kvp.Key, kvp.Value);

            pluginsNotToSerialize = null;
        }

        /// <summary>
        /// Registers the plugin in the dictionary.
        /// </summary>
        private void Register(Type pluginType, IPlugin plugin)
        {
            // make sure the plugin's report is the same instance as this report manager's report
            if (plugin.Report != report)
                throw new InvalidOperationException($"The plugin's {nameof(IPlugin.Report)} must be the same instance as the {nameof(PluginManager)}'s Report.");

            pluginsByName[pluginType.FullName] = plugin;
        }
        
        private Dictionary<IPlugin, double> PluginsByPriority()
        {
            var plugins = new Dictionary<IPlugin, double>();
            foreach (var plugin in pluginsByName.Values)
                plugins[plugin] = PluginPriorityAttribute.PluginPriority(plugin.GetType());

            return plugins;
        }

        /// <summary>
        /// Migrates plugins from the obsolete dictionary to the new dictionary.
        /// </summary>
        private void MigratePlugins()
        {
            // Entries from the obsolete dictionary overwrite same-named new entries, and the old
            // dictionary is dropped so it is not serialized again.
            if (plugins != null)
            {
                foreach (var kvp in plugins)
                    pluginsByName[kvp.Key.FullName] = kvp.Value;

                plugins = null;
            }
        }
    }
}
