/*
 * Request and reply for finding one cube by unique name; handlers set Result.
 */
using QuasaRia.Core.Olap.Elements.Cubes;

namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public class GetCubeEventArgs : SchemaInterceptorEventArgs, IHasCubeUniqueName
    {
        public string CubeUniqueName { get; set; }
        
        public Cube Result { get; set; }
    }
}
