using System;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuasaRia.Core.ApiClient
{
    /// <summary>
    /// Admits only the types that QuasaRia Server messages carry: the QuasaRia assemblies' own types,
    /// and the system collections, arrays and simple values that hold them.
    /// </summary>
    internal class ServerMessageTypesBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = base.BindToType(assemblyName, typeName);
            if (!IsMessageType(type))
            {
                throw new JsonSerializationException($"The type '{typeName}' is not one that QuasaRia Server sends.");
            }

            return type;
        }

        private static bool IsMessageType(Type type)
        {
            if (type.IsArray)
            {
                return IsMessageType(type.GetElementType());
            }

            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                return IsMessageType(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsMessageType);
            }

            return type.Assembly.GetName().Name.StartsWith("QuasaRia.")
                || (type.Namespace ?? string.Empty).StartsWith("System.Collections")
                || type.IsPrimitive
                || new[] { typeof(object), typeof(string), typeof(decimal), typeof(Guid), typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Nullable<>) }.Contains(type);
        }
    }
}
