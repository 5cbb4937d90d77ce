/*
 * Schema event that looks up one dimension by unique name within a cube; the handler sets Result,
 * which starts null.
 */
using QuasaRia.Core.Olap.Elements.Cubes;
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public class GetDimensionEventArgs : SchemaInterceptorEventArgs, IHasCubeUniqueName
    {
        public Dimension Result { get; set; }
        
        public string DimensionUniqueName { get; set; }
        
        public string CubeUniqueName { get; set; }
    }
}
