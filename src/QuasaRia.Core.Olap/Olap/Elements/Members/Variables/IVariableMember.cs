/*
 * Declares a dimension-bound variable member with editable code value, unique name and visibility
 * and a read-only VariableValue; it is also cloneable, nameable and persistable.
 */
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Serialization.Reports;

using System;

namespace QuasaRia.Core.Olap.Elements.Members.Variables
{
    public interface IVariableMember: ICloneable, INameable, IPersistable
    {
        Dimension Dimension { get; }
        Variant CodeValue { get; set; }
        string UniqueName { get; set; }
        bool Visible { get; set; }

        Variant VariableValue { get; }
    }
}
