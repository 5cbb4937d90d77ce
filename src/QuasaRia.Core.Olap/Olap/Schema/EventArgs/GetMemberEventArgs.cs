/*
 * Schema event that resolves a single member from its unique name within a cube; handlers set
 * Result, which starts null.
 */
using QuasaRia.Core.Olap.Elements.Cubes;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public class GetMemberEventArgs : SchemaInterceptorEventArgs, IHasCubeUniqueName
    {
        public string CubeUniqueName { get; set; }
        
        public string MemberUniqueName { get; set; }
    
        public Member Result { get; set; }
    }
}
