/*
 * Registers in a serializer's obsolete-type map old type names paired with the current types they
 * should now deserialize into, so data stored under those names still loads.
 */
namespace QuasaRia.Core.Olap.Serialization
{
    using QuasaRia.Core.Serialization;

    public class SerializationHelper
    {
        /// <summary>
        /// Configures the type name mapping from old versions of the assemblies so
        /// that they are deserialized into the correct type.
        /// </summary>
        public static void ConfigureObsoleteTypes<T>(Serializer<T> serializer)
        {
            var typeMap = serializer.ObsoleteTypeMap;
            // Each key is an old assembly-qualified name; each value is built from the current
            // type's full name plus its assembly's simple name, so the entry follows the type
            // wherever it now lives.
            typeMap.Add("QuasaRia.Core.Olap.Selections.Selection, QuasaRia.Core.Olap", typeof(Selections.SingleDimensionSelection).FullName + ", " + typeof(Selections.SingleDimensionSelection).Assembly.GetName().Name);
            typeMap.Add("QuasaRia.Core.Olap.Elements.Dimensions.AttributeDimension, QuasaRia.Core.Olap", typeof(Elements.Dimensions.Attributes.ColumnAttributeDimension).FullName + ", " + typeof(Elements.Dimensions.Attributes.ColumnAttributeDimension).Assembly.GetName().Name);
            typeMap.Add("QuasaRia.Core.Olap.Elements.Dimensions.MeasuresAttributeDimension, QuasaRia.Core.Olap", typeof(Elements.Dimensions.Attributes.MeasuresAttributeDimension).FullName + ", " + typeof(Elements.Dimensions.Attributes.MeasuresAttributeDimension).Assembly.GetName().Name);
            // This entry's key and value carry only type names, with no assembly part.
            typeMap.Add("QuasaRia.Core.Olap.Elements.Members.Hierarchies.RollupMember", typeof(Elements.Members.Hierarchies.RowRollupMember).FullName);
            typeMap.Add("QuasaRia.Core.Olap.Elements.Members.Connections.SqlServer.SqlServerConnectionMember, QuasaRia.Core.Olap", typeof(Elements.Members.Connections.ConnectionMember).FullName + ", " + typeof(Elements.Members.Connections.ConnectionMember).Assembly.GetName().Name);
            typeMap.Add("QuasaRia.Core.Olap.Engine.IResultStatistic, QuasaRia.Core.Olap", typeof(QuasaRia.Core.Statistics.IResultStatistic).FullName + ", " + typeof(QuasaRia.Core.Statistics.IResultStatistic).Assembly.GetName().Name);
            typeMap.Add("QuasaRia.Core.Engine.Statistics.EngineStatistic, QuasaRia.Core.Engine", typeof(QuasaRia.Core.Statistics.Statistic).FullName + ", " + typeof(QuasaRia.Core.Statistics.Statistic).Assembly.GetName().Name);
            // ClaimSet maps to a type of the same full name; only the assembly part comes from
            // where that type now loads.
            typeMap.Add("QuasaRia.Core.Security.Claims.ClaimSet, QuasaRia.Core.Security", typeof(QuasaRia.Core.Security.Claims.ClaimSet).FullName + ", " + typeof(QuasaRia.Core.Security.Claims.ClaimSet).Assembly.GetName().Name);
            // The old name maps to DrillThroughToReport, a different type name, not only a new
            // location.
            typeMap.Add("QuasaRia.Core.Olap.Reports.DrillThroughs.DrillThrough, QuasaRia.Core.Olap", typeof(Reports.DrillThroughs.DrillThroughToReport).FullName + ", " + typeof(Reports.DrillThroughs.DrillThroughToReport).Assembly.GetName().Name);
        }
    }
}
