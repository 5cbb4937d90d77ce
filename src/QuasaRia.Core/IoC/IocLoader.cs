/*
 * Fills an IServiceCollection from two sources: module objects that each add their own
 * registrations, and a reflection scan that registers concrete classes assignable to a base type
 * as transient services of their own type. The loader remembers module types it has run, so the
 * same module type passed twice, even as another instance, loads once per loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.IoC
{
    public class IocLoader
    {
        private readonly IServiceCollection services;

        public IocLoader(IServiceCollection services)
        {
            this.services = services;
        }

        private readonly List<Type> loadedModulesByType = new List<Type>();
        public void RegisterServicesFromIocModules(IEnumerable<QuasaRiaIocModule> modules)
        {
            foreach (var module in modules)
            {
                var type = module.GetType();
                // Deduplication is by runtime type, not by instance.
                if (loadedModulesByType.Contains(type))
                    continue;

                module.Load(services);
                loadedModulesByType.Add(type);
            }
        }

        /// <summary>
        /// GetTypes throws if any type in the assembly cannot be loaded, and the exception leaves
        /// this method.
        /// </summary>
        public static void RegisterClassesThatImplementType(IServiceCollection services, Assembly currentAssembly, Type baseType)
        {
            Type[] types = currentAssembly.GetTypes();

            foreach (Type type in types)
            {
                bool shouldRegister = type != baseType &&
                    !type.IsAbstract &&
                    !type.IsInterface &&
                    type.IsClass &&
                    baseType.IsAssignableFrom(type);

                if (shouldRegister)
                {
                    // A type already present as a service or implementation type is skipped, so an
                    // earlier registration with another lifetime is kept rather than doubled by a
                    // transient one.
                    bool alreadyRegistered = services.Any(x => x.ServiceType == type || x.ImplementationType == type);
                    if (alreadyRegistered)
                        shouldRegister = false;
                }

                if (shouldRegister)
                    services.AddTransient(type, type);
            }
        }
    }
}
