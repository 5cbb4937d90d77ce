/*
 * Creates an object from an assembly name and a type's full name by reflection, logging failures
 * and returning default(T) instead of throwing.
 */
using System;
using System.Reflection;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;

namespace QuasaRia.Core.Reflection
{
    public class QuasaRiaActivator
    {
        /// <summary>
        /// Creates an instance from its metadata.
        /// The assembly must exist.
        /// </summary>
        public static T CreateInstance<T>(string assemblyName, string typeName)
        {
            Contract.RequiresNotNullOrEmpty(assemblyName, nameof(assemblyName));
            Contract.RequiresNotNullOrEmpty(typeName, nameof(typeName));

            try
            {
                // Assembly.Load resolves by display name through the normal probing rules, not by
                // file path.
                var assembly = Assembly.Load(assemblyName);
                var types = assembly.GetTypes();

                foreach (var type in types)
                {
                    // Full names compare case-insensitively and the first match wins; nested types
                    // carry a plus sign in FullName.
                    if (type.FullName.Equals(typeName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Needs a public parameterless constructor; because the cast is inside the
                        // try, a type not assignable to T is logged and yields default too.
                        return (T)Activator.CreateInstance(type);
                    }
                }
            }
            catch (Exception e)
            {
                // Logging goes through the container, so if IocContainer.Instance was never set
                // its guard fails inside this catch and that failure leaves the method.
                IocContainer.Instance.Get<IOldLogger>().Error<QuasaRiaActivator>("Unable to locate type " + typeName, e);
            }

            // Also reached, without any log, when no type matches.
            return default;
        }
    }
}
