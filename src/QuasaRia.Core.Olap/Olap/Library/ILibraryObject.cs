/*
 * Declares a cloneable library object with an Id, an editable Name, required dimension names, a
 * non-persistable reset, and Id regeneration.
 */
using System;
using System.Collections.Generic;

using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Olap.Library
{
    public interface ILibraryObject : ICloneable
    {
        Guid Id { get; }
        string Name { get; set; }
        IEnumerable<string> RequiredDimensions { get; }

        bool ResetNonPersistables(ResetNonPersistablesEventArgs args);

        void RegenerateLibraryObjectId();
    }
}
