/*
 * JSON settings for PopularUserReport that write no type-name metadata, write default values out
 * and add no reference ids, so the output is plain JSON holding every property.
 */
using Newtonsoft.Json;
using QuasaRia.Core.Serialization;

namespace QuasaRia.Core.Repository.PopularUserReports
{
    public class PopularUserReportSerializer : Serializer<PopularUserReport>
    {
        public override JsonSerializerSettings CreateSettings ()
        {
            return new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None,
                DefaultValueHandling = DefaultValueHandling.Include,
                PreserveReferencesHandling = PreserveReferencesHandling.None
            };
        }
    }
}
