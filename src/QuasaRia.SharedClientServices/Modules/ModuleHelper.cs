/*
 * Loads the modules from every data provider's catalog once, at construction, into a name index
 * that later lookups read.
 */
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Schema.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;

namespace QuasaRia.SharedClientServices.Modules
{
    public class ModuleHelper
    {
        /// <summary>
        /// Keys compare case-insensitively using the invariant culture, so names that differ only
        /// in case share one entry. When several providers supply the same name, the provider
        /// enumerated last wins.
        /// </summary>
        private Dictionary<string, Module> modulesByName = new Dictionary<string, Module>(StringComparer.InvariantCultureIgnoreCase);

        public IEnumerable<Module> Modules => modulesByName.Values.AsEnumerable();

        public ModuleHelper(IDataProviderCollection dataProviders)
        {
            foreach (var dataProvider in dataProviders.GetAll())
            {
                var modules = Core.ClassMappings.Mappings.Map<IEnumerable<Module>>(dataProvider.CatalogProvider.AllModules());

                foreach (var module in modules)
                {
                    modulesByName[module.Name] = module;
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown name; a null or empty name fails the contract instead.
        /// </summary>
        public Module Module(string moduleName)
        {
            Contract.RequiresNotNullOrEmpty(moduleName, nameof(moduleName));

            modulesByName.TryGetValue(moduleName, out Module result);
            return result;
        }

    }
}
