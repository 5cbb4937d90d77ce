/*
 * Exception for a typed provider configuration error. No constructor sets ConnectionName or
 * TypedProviderName, so both stay null unless assigned afterwards. The protected constructor
 * supports runtime serialization.
 */
using System;
namespace QuasaRia.Core.Catalog.NonSerializedObjects.TypedProviders
{
    [Serializable]
    public class TypedProviderConfigurationErrorException:Exception
    {
        public string ConnectionName{get;set;}
        public string TypedProviderName{get;set;}
        public TypedProviderConfigurationErrorException()
        {
        }

        public TypedProviderConfigurationErrorException(string message):base(message)
        {
        }

        public TypedProviderConfigurationErrorException(string message,Exception inner):base(message,inner)
        {
        }

        protected TypedProviderConfigurationErrorException(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context):base(info,context)
        {
        }
    }
}
