/*
 * Formats turn each ResultsRow into a FormatStyle and refresh themselves against variable members
 * and created dimensions. With OptIn, only the members a subclass marks with JsonProperty are
 * serialized.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Formatting
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Format : ICloneable
    {
        public abstract string Caption { get; }

        public abstract bool ResetNonPersistables(ResetNonPersistablesEventArgs args);

        public abstract FormatStyle GetFormatStyle(ResultsRow row);

        public abstract void UpdateVariables(IEnumerable<IVariableMember> variables);

        public virtual object Clone()
        {
            // This is a shallow copy, so a subclass's reference fields stay shared unless the
            // subclass overrides Clone.
            return (Format)MemberwiseClone();
        }

        public virtual void UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions) where T : IQuasaRiaCreatedDimension
        {
        }
    }
}
