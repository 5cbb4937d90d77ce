using System;
using System.Collections.Generic;
using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Reports.Plugins
{
    /// <summary>
    /// A manager of report plugins.
    /// </summary>
    public interface IPluginManager
    {
        T Get<T>() where T : IPlugin;

        IPlugin Get(Type type);

        T GetIfExists<T>() where T : IPlugin;

        bool TryGet<T>(out T plugin) where T : IPlugin;

        void Register<T>(T plugin) where T : IPlugin;

        bool Exists<T>() where T : IPlugin;

        bool Remove<T>() where T : IPlugin;

        IEnumerable<IPlugin> PluginsInOrder();

        bool ResetNonPersistables(ResetNonPersistablesEventArgs args);
    }
}
