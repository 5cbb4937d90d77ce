using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace QuasaRia.Core.Olap.Elements.Members
{
    /// <summary>
    /// The base class for all Olap Members.  
    /// 
    /// Members represent a value within a <see cref="Dimensions.Dimension"/> and may or may not be representative 
    /// of a value that resides within a database.  Members can be utilized
    /// as part of <see cref="Tuples.OlapTuple"/> to create a reference to a measure within a multi-dimensional report.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public abstract class Member : OlapElement, IHasDimension, IComparable
    {
        /// <summary>
        /// Serialized, unlike the caption override, so a persisted member keeps its code but its
        /// override comes back only through ResetNonPersistables.
        /// </summary>
        [JsonProperty] protected Variant codeValue;
        protected string captionOverride;

        private bool isDatabaseMember = true;
        private Guid lastResetNonPersistablesOperationId = Guid.Empty;

        [JsonProperty] public virtual Dimension Dimension { get; set; }

        [JsonProperty]
        public int Depth { get; set; }

        /// <summary>
        /// Clone and CopyFrom copy this value into a new Variant, so a copy never shares the
        /// instance of its source.
        /// </summary>
        public virtual Variant CodeValue { get => codeValue; set => codeValue = value; }

        public virtual Variant QueryValue => CodeValue;

        protected string DebuggerDisplay => GetType().FullName  + " Code:" + CodeValue.GetValueAsString() + " UniqueName:" + UniqueName;
        
        /// <summary>
        /// Gets a value indicating whether this member has a caption override.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [has caption override]; otherwise, <c>false</c>.
        /// </value>
        public bool HasCaptionOverride => captionOverride != null;

        /// <summary>
        /// Gets a value indicating whether [can override caption in member captions screen].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [can override caption in member captions screen]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool CanOverrideCaptionInMemberCaptionsScreen => true;

        /// <summary>
        /// Gets or sets a value indicating whether [is database table member].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is database table member]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsDatabaseMember { get => isDatabaseMember; set => isDatabaseMember = value; }

        /// <summary>
        /// A plain member stands for itself alone; set-like subclasses widen this to the members
        /// they cover.
        /// </summary>
        public virtual IEnumerable<Member> EffectiveMembers => IEnumerable.Yield(this);
        /// <summary>
        /// Determines whether a passed member is a child of the current member.
        /// </summary>
        /// <param name="member">The potential child member.</param>
        /// <param name="comparison">The variable handling mechanism used a part of this evaluation.</param>
        /// <returns>
        ///   <c>true</c> if [contains] [the specified member]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">member</exception>
        public virtual bool Contains(Member member, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember)
        {
            Contract.RequiresNotNull(member, nameof(member));

            // Equality of code values only, so the base class has no hierarchy and "contains"
            // means "is the same value".
            return CodeValue == member.CodeValue;
        }

        /// <summary>
        /// Returns a clone of this member.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            Member clone;

            clone = (Member)base.Clone();
            // Assigned through the virtual setter, so subclasses that react to a new code value
            // see the clone's copy.
            clone.CodeValue = new Variant(CodeValue);

            return clone;
        }

        /// <summary>
        /// Resets the non persistables.
        /// </summary>
        /// <param name="args">The <see cref="ResetNonPersistablesEventArgs" /> instance containing the event data.</param>
        /// <returns></returns>
        public virtual bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool success = true;

            // The same reset pass can reach a member more than once through shared references; the
            // recorded id makes repeats return at once.
            if (args.OperationId == lastResetNonPersistablesOperationId)
            {
                return success;
            }

            if (Dimension != null)
            {
                // This cast throws if a caller passes plain ResetNonPersistablesEventArgs while
                // Dimension is set.
                var olapArgs = (OlapResetNonPersistablesEventArgs) args;
                Dimension dim;

                dim = olapArgs.GetDimension(Dimension);

                if (dim == null)
                {
                    olapArgs.AddValidationMessage("Cannot find dimension " + Dimension.UniqueName + " in cube " +
                                                  olapArgs.Report.CubeUniqueName + ".", ValidationLevel.Error);
                    // On a missing dimension the operation id is not recorded, so a later pass
                    // with the same id tries again.
                    success = false;
                }
                else
                {
                    Dimension = dim;
                }

                if (success)
                {
                    Member postProcessedMember = olapArgs.GetMember(this, dim.CanCreateNonDataSourceMemberByDefault());

                    // The override is copied only when the looked-up member has one, so a null
                    // result or an override-less match keeps the current caption.
                    if (postProcessedMember?.HasCaptionOverride == true)
                    {
                        SetCaptionOverride(postProcessedMember.captionOverride);
                    }

                    lastResetNonPersistablesOperationId = olapArgs.OperationId;
                }
            }

            return success;
        }

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">Cannot compare members in different dimensions.</exception>
        public virtual int CompareTo(object obj)
        {
            Member otherMember;

            otherMember = obj as Member;

            if (otherMember == null)
            {
                // Any non-member, null included, sorts before this member.
                return 1;
            }

            if (Dimension != otherMember.Dimension)
            {
                // Code values from different dimensions have no common order, so mixing them is
                // refused, not guessed.
                throw new InvalidOperationException("Cannot compare members in different dimensions.  This: " + UniqueName + ", compared to: " + otherMember.UniqueName);
            }

            return CodeValue.CompareTo(otherMember.CodeValue);
        }

        /// <summary>
        /// Copies the state of this <paramref name="other"/> object to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        public override void CopyFrom(OlapElement other)
        {
            Member otherMember;

            Contract.RequiresNotNull(other, nameof(other));

            otherMember = (Member) other;

            UniqueName = other.UniqueName;
            codeValue = new Variant(otherMember.CodeValue);

            // A null dimension on the source never clears the one already set here.
            if (otherMember.Dimension != null)
            {
                Dimension = otherMember.Dimension;
            }
        }

        public virtual Variant EvaluateMemberCaption()
        {
            return EvaluateMemberCaption(MemberCaption.Caption);
        }

        public virtual Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            Variant displayValue;

            // An override wins for every caption kind; the memberCaption argument is not consulted
            // here.
            if (HasCaptionOverride)
            {
                displayValue = new Variant(captionOverride);
            }
            else
            {
                displayValue = CodeValue;
            }

            return displayValue;
        }

        public virtual string Description(CaptionType captionType)
        {
            var memberCaption = MemberCaption.Get(captionType);

            return EvaluateMemberCaption(memberCaption).ToString();
        }

        public override void SetCaptionOverride(string caption)
        {
            captionOverride = caption;
        }

        /// <summary>
        /// Generates the expression utilized to reference this <see cref="Member"/>..
        /// </summary>
        /// <returns></returns>
        public virtual string ToExpression()
        {
            // Throws if Dimension is null; Validate reports that state.
            return Dimension.CreateChildUniqueName(CodeValue);
        }

        /// <summary>
        /// If this member is a variable member, selects the mapped <see cref="Member" />.
        /// </summary>
        /// <returns></returns>
        public virtual Member SelectionMember()
        {
            return this;
        }

        public virtual IEnumerable<Member> StorageMembers()
        {
            return new Member[] {this};
        }

        public virtual bool UpdateVariableValue(IVariableMember variable)
        {
            return false;
        }

        /// <summary>
        /// Updates members in this instance that are reliant upon dimensions in a <see cref="IQuasaRiaCreatedDimension" />.
        /// </summary>
        /// <param name="updatedDimension">The updated dimension.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">updatedDimension</exception>
        public virtual bool UpdateQuasaRiaCreatedDimension(IQuasaRiaCreatedDimension updatedDimension)
        {
            Contract.RequiresNotNull(updatedDimension, nameof(updatedDimension));

            bool success = true;
            Dimension dimension;
        
            dimension = updatedDimension as Dimension;

            // Reference comparison, so only a member bound to that very dimension object is
            // rebound.
            if (dimension != null && Dimension == dimension)
            {
                Dimension = dimension;
            }

            return success;
        }

        public virtual bool ContainsSearchText(string searchText)
        {
            const StringComparison compareType = StringComparison.OrdinalIgnoreCase;
            bool containsMemberValue;
            
            // A null code string makes the comparison null, which counts as no match, so the
            // override is then tried.
            containsMemberValue = CodeValue.GetValueAsString()?.IndexOf(searchText, compareType) >= 0;

            if (!containsMemberValue && HasCaptionOverride)
            {
                containsMemberValue = captionOverride.IndexOf(searchText, compareType) >= 0;
            }

            return containsMemberValue;
        }

        /// <summary>
        /// Collects every problem rather than stopping at the first; an empty list means none were
        /// found.
        /// </summary>
        public virtual IEnumerable<ValidationMessage> Validate()
        {
            List<ValidationMessage> problems;

            problems = new List<ValidationMessage>();

            if (string.IsNullOrWhiteSpace(UniqueName))
            {
                problems.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "Unique name is blank."
                });
            }

            if (Dimension == null)
            {
                problems.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "Dimension is null."
                });
            }

            return problems;
        }
    }
}
