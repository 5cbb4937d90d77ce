/*
 * Generic JSON serializer built on Serializer that can change the type-name handling and registers
 * rewrites for obsolete type names. The base class applies those rewrites to JSON text before it
 * is read and after it is written.
 */
using QuasaRia.Core.Reports.Serialization;
using QuasaRia.Core.Security.Claims;
using Newtonsoft.Json;

namespace QuasaRia.Core.Serialization
{
    public class GenericJsonSerializer<T> : Serializer<T>
    {
        public const string Part2 = "SALT_PART_2_PLACEHOLDER";
        private TypeNameHandling typeNameHandling = TypeNameHandling.All;

        public GenericJsonSerializer()
        {
            // Maps the old assembly-qualified ClaimSet name to the current type's name and
            // assembly. Each instance has its own map, so this Add runs once per instance.
            ObsoleteTypeMap.Add("QuasaRia.Core.Security.Claims.ClaimSet, QuasaRia.Core.Security", typeof(ClaimSet).FullName + ", " + typeof(ClaimSet).Assembly.GetName().Name);
        }

        public GenericJsonSerializer(TypeNameHandling typeNameHandling) : this()
        {
            // Chains to the parameterless constructor first, so the ClaimSet mapping is registered
            // here too.
            this.typeNameHandling = typeNameHandling;
        }

        public override JsonSerializerSettings CreateSettings()
        {
            var settings = base.CreateSettings();

            settings.TypeNameHandling = typeNameHandling;
            return settings;
        }

        public static void EnsureBackwardsCompatibility(ISerializer<T> serializer)
        {
            // Uses the indexer instead of Add, so calling this twice on the same serializer does
            // not throw. Serialized output then names "mscorlib" wherever the JSON contains
            // "System.Private.CoreLib".
            serializer.ObsoleteTypeMap["System.Private.CoreLib"] = "mscorlib";
        }
    }
}
