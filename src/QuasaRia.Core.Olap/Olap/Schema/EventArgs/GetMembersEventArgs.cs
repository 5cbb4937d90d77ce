/*
 * Schema event that collects members of an OLAP element into Result. Result and both selection
 * lists are created empty up front and cannot be replaced, so callers add selections to the lists
 * given. Dimension security selections are kept in a separate list from the ordinary ones.
 */
using System.Collections.Generic;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public class GetMembersEventArgs : SchemaInterceptorEventArgs, IHasCubeUniqueName
    {
        public UniqueList<Member> Result { get; private set; }
    
        public string CubeUniqueName { get; set; }
        
        public OlapElement Element { get; set; }
        public List<ISelection> Selections { get; } = new List<ISelection>(); 
        public List<ISelection> DimensionSecuritySelections { get; } = new List<ISelection>(); 

        public GetMembersEventArgs() 
        {
            this.Result = new UniqueList<Member>();
        }        
    }
}
