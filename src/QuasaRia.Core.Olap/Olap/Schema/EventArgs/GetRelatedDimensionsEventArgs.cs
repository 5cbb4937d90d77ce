/*
 * Schema event that lists dimensions related to a named dimension in a cube; handlers add to
 * Result, which starts empty but can be replaced through its public setter.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public class GetRelatedDimensionsEventArgs : SchemaInterceptorEventArgs, IHasCubeUniqueName
    {
        public string CubeUniqueName { get; set; }
        
        public string DimensionUniqueName { get; set; }
        
        public UniqueList<Dimension> Result { get; set; }

        public GetRelatedDimensionsEventArgs()
        {
            this.Result = new UniqueList<Dimension>();
        }
    }
}
