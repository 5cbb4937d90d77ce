/*
 * Contract for a selection over one or more dimensions that can be compared for equality and
 * equivalence, cloned, persisted and validated. It answers whether it holds a tuple's members, a
 * member or a dimension, updates variable values, captions and created dimensions, and carries
 * flags such as Visible, Negate and Mandatory.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Olap.Selections
{
    public interface ISelection : IEquatable<ISelection>, ICloneable, IPersistable
    {
        IEnumerable<Dimension> Dimensions { get; }

        IEnumerable<string> DimensionNames { get; }

        void Clear();

        /// <summary>
        /// Default arguments on an interface apply only when called through ISelection; a call
        /// through the implementing class uses that class's own defaults, if any.
        /// </summary>
        bool ContainsMembers(TypedOlapTuple<Member> tuple,
                             RelatedMemberVariableComparison comparison =
                                 RelatedMemberVariableComparison.EffectiveMember,
                             MissingDimensionHandling missingDimensionHandling = MissingDimensionHandling.Optional);

        bool ReferencesMember(Member member);

        bool ContainsDimension(Dimension dimension);

        bool UpdateVariableValues(IEnumerable<IVariableMember> variableMembers);
        void UpdateCaptions(CaptionsChangedEventArgs args);

        bool UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions) where T : IQuasaRiaCreatedDimension;
        
        bool IsEmpty { get; }

        IEnumerable<ValidationMessage> Validate();

        bool Visible { get; set; }

        Guid Id { get; }

        bool Negate { get; set; }

        bool AreEquivalent(ISelection other);
        bool ValidateOnChange { get; set; }
        bool Mandatory { get; set; }
        bool OnSelectionValueChanged(OlapReport report);

        string CacheKey();
    }
}
