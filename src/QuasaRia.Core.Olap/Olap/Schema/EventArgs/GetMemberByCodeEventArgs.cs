/*
 * Schema event that looks up a member of a dimension from a code value. CanCreateNonDatabaseMember
 * is passed on to handlers, who decide how to use it, and the member found goes into Result.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Cubes;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public class GetMemberByCodeEventArgs : SchemaInterceptorEventArgs, IHasCubeUniqueName
    {
        /// <summary>
        /// The dimension the member will be related to.
        /// </summary>
        public Dimension Dimension { get; set; }
        
        public Variant CodeValue { get; set; }
        
        public string CubeUniqueName { get; set; }
        
        /// <summary>
        /// Passed to handlers as given; nothing here reads it.
        /// </summary>
        public bool CanCreateNonDatabaseMember { get; set; }
        
        public Member Result { get; set; }

    }
}
