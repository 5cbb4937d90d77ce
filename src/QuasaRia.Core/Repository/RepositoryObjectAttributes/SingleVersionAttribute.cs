using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Repository.RepositoryObjectAttributes
{
    /// <summary>
    /// Attribute to indicate that the repository object should exist in the repository at only one version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class SingleVersionAttribute : Attribute
    {
        /// <summary>
        /// The scan runs once, on first call to GetTypesWithSingleVersionAttribute; assemblies
        /// loaded after that are never included.
        /// </summary>
        private static Lazy<IEnumerable<Type>> TypesWithSingleVersionAttributeLazy =
            new Lazy<IEnumerable<Type>>(TypesWithSingleVersionAttributeValueFactory);

        private static IEnumerable<Type> TypesWithSingleVersionAttributeValueFactory()
        {
            Stopwatch s = Stopwatch.StartNew();
            List<Type> allTypes = new List<Type>();
            // Only assemblies whose full name starts with "QuasaRia" are scanned, and only types
            // carrying the attribute directly, because the attribute is not inherited.
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.FullName.StartsWith("QuasaRia")))
            foreach (Type t in GetAssemblyTypesSafely(a))
                if (t.IsDefined(typeof(SingleVersionAttribute), false))
                    allTypes.Add(t);

            IocContainer.Instance.Get<ILogger<SingleVersionAttribute>>()
                .LogDebug($"{nameof(TypesWithSingleVersionAttributeValueFactory)} took {s.ElapsedMilliseconds} milliseconds.");
            return allTypes;
        }

        /// <summary>
        /// A partially loadable assembly still yields the types that did load, instead of failing
        /// the whole scan.
        /// </summary>
        private static IEnumerable<Type> GetAssemblyTypesSafely(Assembly quasaRiaCoreRepositoryAssembly)
        {
            try
            {
                return quasaRiaCoreRepositoryAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                ILogger<SingleVersionAttribute> logger = IocContainer.Instance.Get<ILogger<SingleVersionAttribute>>();
                string loaderExceptions =
                    e.LoaderExceptions.Select(ex => ex.Message).JoinNonNullOrWhitespace(", ");
                logger.LogWarning(e,
                    $"{nameof(ReflectionTypeLoadException)} in {nameof(SingleVersionAttribute)}, loader exceptions: {loaderExceptions}");
                // ReflectionTypeLoadException.Types holds null for each type that failed to load,
                // so those are dropped.
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Get all types with the <see cref="SingleVersionAttribute"/> defined.
        /// </summary>
        /// <returns>All types with the <see cref="SingleVersionAttribute"/> defined.</returns>
        public static IEnumerable<Type> GetTypesWithSingleVersionAttribute() => TypesWithSingleVersionAttributeLazy.Value;
    }
}
