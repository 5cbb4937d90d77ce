/*
 * Builds a provider object of the requested type T from catalog configuration that names an
 * assembly and a type. GetTypedProviderFromCatalog reads both names from the XML element returned
 * by the supplied delegate and hands them to GetTypedProviderFromConfig, which loads the assembly,
 * resolves the type and constructs it with the data provider. Configuration errors are logged and
 * swallowed, so the caller gets back the result it passed in; any other exception is logged and
 * rethrown.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using QuasaRia.Core.Catalog.NonSerializedObjects.TypedProviders;
using QuasaRia.Core.Catalog.SerializedObjects.TypedProviders;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.IoC;

namespace QuasaRia.Core.Olap.TypedProviders
{
    public class TypedProviderHelper
    {
        public static T GetTypedProviderFromCatalog<T>(Func<XElement> providerElementExtractionFunction, IDataProvider dataProvider)
        {
            Contract.RequiresNotNull((object)providerElementExtractionFunction, nameof(providerElementExtractionFunction));
            Contract.RequiresNotNull((object)dataProvider, nameof(dataProvider));

            // Stays default(T) when there is no provider element or loading fails with a
            // configuration error.
            T result = default(T);
            XElement providerElement = providerElementExtractionFunction.Invoke();
            // The simple name of T, without namespace, is used only in log messages and on the
            // configuration exception.
            string typeName = typeof(T).Name;
            if (providerElement != null)
            {
                var typedProviderConfig = new TypedProvider()
                {
                    AssemblyName = providerElement.Attribute("assemblyName")?.Value,
                    TypeName = providerElement.Attribute("typeName")?.Value
                };
                // The default(T) result is passed in so an empty or failing configuration returns
                // it unchanged.
                result = GetTypedProviderFromConfig(dataProvider, result, typeName, typedProviderConfig);
            }
            return result;
        }

        public static T GetTypedProviderFromConfig<T>(IDataProvider dataProvider, T result, string typeName, TypedProvider typedProviderConfig)
        {
            try
            {
                // An empty configuration leaves the passed-in result unchanged.
                if (!typedProviderConfig.IsEmpty)
                {
                    // A missing or unloadable assembly makes Assembly.Load throw, which reaches
                    // the general catch below and is rethrown.
                    var assembly = Assembly.Load(typedProviderConfig.AssemblyName);
                    if (assembly == null)
                    {
                        string msg = $@"Could not find assembly: {typedProviderConfig.AssemblyName}";
                        // The message is logged here, and the catch below logs again with the
                        // connection name before swallowing the exception.
                        IocContainer.Instance.Get<Core.Logging.IOldLogger>().Error<TypedProviderHelper>(msg, null);
                        throw new TypedProviderConfigurationErrorException(msg) { ConnectionName = dataProvider.ConnectionName, TypedProviderName = typeName };
                    }
                    var type = assembly.GetType(typedProviderConfig.TypeName);
                    if (type == null)
                    {
                        string msg = $@"Could not find type: {typedProviderConfig.TypeName}";
                        IocContainer.Instance.Get<Core.Logging.IOldLogger>().Error<TypedProviderHelper>(msg, null);
                        throw new TypedProviderConfigurationErrorException(msg) { ConnectionName = dataProvider.ConnectionName, TypedProviderName = typeName };
                    }

                    // The provider type needs a public constructor taking the data provider.
                    result = (T)Activator.CreateInstance(type, dataProvider);
                }
            }
            catch (TypedProviderConfigurationErrorException tyEx)
            {
                string msg = $@"An error occurred while loading the {typeName} from the catalog.  Connection: '{dataProvider.ConnectionName}'.";
                IocContainer.Instance.Get<Core.Logging.IOldLogger>().Error<TypedProviderHelper>(msg, tyEx);
            }
            catch (Exception ex)
            {
                // Anything else, such as a missing constructor or an instance that cannot be cast
                // to T, is logged and rethrown with its stack trace kept.
                string msg = $@"An error occurred while loading the {typeName} from the catalog.  Connection: '{dataProvider.ConnectionName}'.";
                IocContainer.Instance.Get<Core.Logging.IOldLogger>().Error<TypedProviderHelper>(msg, ex);
                throw;
            }

            return result;
        }
    }
}
