/*
 * Variable member whose name is derived from its unique name and whose value is its code value.
 */
using System;
using QuasaRia.Core.Data;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Members.Variables
{
    [JsonObject(MemberSerialization.OptIn)]
    public class VariableMember : Member, IVariableMember
    {
        public virtual string Name
        {
            get
            {
                // Null when no unique name is set; the setter throws, so the name cannot be
                // assigned directly.
                return UniqueName == null ? null : NameUtils.ToName(UniqueName);
            }

            set => throw new NotSupportedException();
        }

        public virtual Variant VariableValue => CodeValue;

        public override object Clone()
        {
            return base.Clone();
        }
    }
}
