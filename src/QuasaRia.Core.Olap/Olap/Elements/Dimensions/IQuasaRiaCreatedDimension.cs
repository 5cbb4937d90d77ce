using QuasaRia.Core.Olap.Elements.Members;

using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    /// <summary>
    ///   Implemented by dimensions which were created internally in QuasaRia and would need to be 
    ///   serialized and sent upstream (if things have changed)
    /// </summary>
    public interface IQuasaRiaCreatedDimension
    {
        /// <summary>
        /// Stable identity for comparing a dimension against an updated copy.
        /// </summary>
        Guid Id { get; }

        string UniqueName { get; }

        IEnumerable<IQuasaRiaCreatedMember> Members { get; }

        /// <summary>
        /// Compares with another copy to decide whether it must be sent again.
        /// </summary>
        bool HasChanges(IQuasaRiaCreatedDimension other);
    }
}
