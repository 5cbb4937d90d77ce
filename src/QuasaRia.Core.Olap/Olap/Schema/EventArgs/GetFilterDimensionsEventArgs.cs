/*
 * Schema event that collects the data dimensions of a cube that can filter Dimension. Result
 * starts as an empty UniqueList, but unlike some of the other event args, its public setter lets a
 * handler replace it.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public class GetFilterDimensionsEventArgs : SchemaInterceptorEventArgs, IHasCubeUniqueName
    {
        public UniqueList<DataDimension> Result { get; set; }
        public string CubeUniqueName { get; set; }
        public DataDimension Dimension { get; set; }

        public GetFilterDimensionsEventArgs() 
        {
            this.Result = new UniqueList<DataDimension>();
        }
    }
}
