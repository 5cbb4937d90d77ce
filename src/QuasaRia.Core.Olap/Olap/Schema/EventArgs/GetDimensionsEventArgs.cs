/*
 * Schema event that lists the dimensions of a cube by adding them to Result. Result cannot be
 * replaced from outside, so handlers add to the list created in the constructor.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public class GetDimensionsEventArgs : SchemaInterceptorEventArgs, IHasCubeUniqueName
    {
        public UniqueList<Dimension> Result { get; private set; }
        
        public string CubeUniqueName { get; set; }

        public GetDimensionsEventArgs()
        {
            this.Result = new UniqueList<Dimension>();
        }
    }
}
