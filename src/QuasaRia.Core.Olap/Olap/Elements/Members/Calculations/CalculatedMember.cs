namespace QuasaRia.Core.Olap.Elements.Members.Calculations
{
    using QuasaRia.Core.Collections;
    using QuasaRia.Core.CommonInterfaces;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data;
    using QuasaRia.Core.IoC;
    using QuasaRia.Core.Logging;
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
    using QuasaRia.Core.Olap.Elements.Members.Variables;
    using QuasaRia.Core.Olap.Elements.Tuples;
    using QuasaRia.Core.Olap.Library;
    using QuasaRia.Core.Olap.Reports.Calculations;
    using QuasaRia.Core.Olap.Reports.Calculations.Exceptions;
    using QuasaRia.Core.Olap.Reports.Serialization;
    using QuasaRia.Core.Olap.Selections;
    using QuasaRia.Core.Reports.Olap.Captions;
    using QuasaRia.Core.Serialization.Reports;
    using QuasaRia.Core.Validation;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// A member of a dimension generated on the fly by the expression on it.
    /// </summary>
    /// <example>
    /// Profit = Sales minus Cost
    /// </example>
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Calculation")]
    public class CalculatedMember : Member, IHasCaption, INameable, IHasInjectedAttributes, ILibraryObject, ICloneable
    {
        /// <summary>
        /// Opt-in serialization means only fields and properties marked JsonProperty are persisted;
        /// this priority is saved through the private field, not the public property.
        /// </summary>
        [JsonProperty]
        private int calculationPriority;

        [JsonProperty]
        private UniqueList<AttributeMember> attributes = new UniqueList<AttributeMember>();

        [JsonProperty]
        private Guid id = Guid.NewGuid();

        /// <summary>
        /// DefaultValueHandling.Include writes the flag even when it holds its default, so a saved
        /// false is restored as false instead of falling back to the initializer's true.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private bool recalculateAfterHierarchy = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatedMember"/> class.
        /// </summary>
        public CalculatedMember()
        {
            // Starting with an empty default expression and condition list lets Dependencies and
            // ContainsDivisionWithMemberOperands enumerate them without null checks.
            this.DefaultExpression = new ConditionalExpression();
            this.ConditionalCalculations = new List<ConditionalExpression>();
            this.Owner = CalculationOwner.User;
            // An empty UniqueName is what ResetNonPersistables reports as an unnamed calculation,
            // so a calc never named is flagged on reload.
            this.UniqueName = string.Empty;
        }

        /// <summary>
        /// Gets or sets the default expression.
        /// </summary>
        [JsonProperty]
        public ConditionalExpression DefaultExpression { get; set; }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public CalculationOwner Owner { get; set; }

        /// <summary>
        /// Gets the dependent on.
        /// </summary>
        public IEnumerable<TypedOlapTuple<Member>> DependentOn
        {
            get
            {
                // UserDependencies may be null after deserialization; each user calc becomes a
                // one-member tuple so it can be unioned with the expression tuples.
                UniqueList<TypedOlapTuple<Member>> userDependents = new UniqueList<TypedOlapTuple<Member>>();

                if (this.UserDependencies != null)
                {
                    foreach (var cm in this.UserDependencies)
                    {
                        userDependents.Add(new TypedOlapTuple<Member>(cm));
                    }
                }

                // Union removes duplicates, so a calc referenced both by the user and by an
                // expression appears once.
                return userDependents.Union(this.Dependencies);
            }
        }


        /// <summary>
        /// Gets the dependent on.
        /// </summary>
        public IEnumerable<TypedOlapTuple<Member>> ExpressionsDependentOn
        {
            get
            {
                return this.Dependencies;
            }
        }

        /// <summary>
        /// Gets or sets the user dependencies.
        /// </summary>
        [JsonProperty]
        public IEnumerable<CalculatedMember> UserDependencies { get; set; }

        /// <summary>
        /// Gets or sets the conditional calculations.
        /// </summary>
        /// <value>The conditional calculations.</value>
        [JsonProperty]
        public List<ConditionalExpression> ConditionalCalculations { get; set; }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        [JsonProperty]
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the calculation priority.
        /// </summary>
        /// <value>
        /// The calculation priority.
        /// </value>
        public int CalculationPriority
        {
            get
            {
                return this.calculationPriority;
            }

            set
            {
                this.calculationPriority = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has dependency on calc.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has dependency on calc; otherwise, <c>false</c>.
        /// </value>
        public bool HasDependencyOnCalc
        {
            get
            {
                return this.DependentOn.ElementsOfType<CalculatedMember>().Any();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has condition on calc.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has condition on calc; otherwise, <c>false</c>.
        /// </value>
        public bool HasConditionOnCalc
        {
            get
            {
                // Any condition that is not a SingleDimensionSelection becomes null here, and the
                // next SelectMany would throw on it; all conditions are expected to be single
                // dimension selections.
                return this.ConditionalCalculations
                    .SelectMany(cond => cond.Conditions)
                    .Select(c => c as SingleDimensionSelection)
                    .SelectMany(s => s.SelectedMembers)
                    .OfType<CalculatedMember>()
                    .Any();        
            }
        }

        /// <summary>
        /// Gets or sets the name of the element.
        /// </summary>
        public string Name
        {
            get => this.UniqueName?.ToName();
            // The setter needs Dimension to be set first, since the unique name is built from it;
            // Name is then read back from UniqueName.
            set => this.UniqueName = this.Dimension.CreateChildUniqueName(value);
        }

        /// <summary>
        /// Gets the injected attributes.
        /// </summary>
        public IEnumerable<AttributeMember> InjectedAttributes => this.attributes;

        /// <summary>
        /// Injects attribute values into a member
        /// </summary>
        /// <param name="members">The collection of AttributeMembers to inject</param>
        public void SetAttributeValues(IEnumerable<AttributeMember> members)
        {
            this.attributes.AddRange(members);
        }

        /// <summary>
        ///     Gets the all attributes.
        /// </summary>
        /// <value>The all attributes.</value>
        public IEnumerable<AttributeMember> AllAttributes
        {
            get
            {
                // Returns a fresh list each time so callers cannot change the injected attributes
                // through it.
                UniqueList<AttributeMember> retVal = new UniqueList<AttributeMember>();
                retVal.AddRange(this.attributes);
                return retVal;
            }
        }

        /// <summary>
        /// Gets or sets the id of this library object.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [recalculate after hierarchies].
        /// </summary>
        /// <value>
        /// <c>true</c> if [recalculate after hierarchies]; otherwise, <c>false</c>.
        /// </value>
        public bool RecalculateAfterHierarchies
        {
            get
            {
                return this.recalculateAfterHierarchy;
            }
            set
            {
                this.recalculateAfterHierarchy = value;
            }
        }

        /// <summary>
        /// With no dimension this yields a single null entry, not an empty sequence.
        /// </summary>
        public virtual IEnumerable<string> RequiredDimensions => new[] { Dimension?.UniqueName };

        /// <summary>
        /// Indicates if this member can override caption.
        /// </summary>
        public override bool CanOverrideCaptionInMemberCaptionsScreen
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the dependencies.
        /// </summary>
        private IEnumerable<TypedOlapTuple<Member>> Dependencies
        {
            get
            {
                // Starts as a UniqueList and each Union keeps members distinct, so a tuple used by
                // several conditions is listed once.
                IEnumerable<TypedOlapTuple<Member>> returnValue = new UniqueList<TypedOlapTuple<Member>>(this.DefaultExpression.Dependencies);

                foreach (ConditionalExpression item in this.ConditionalCalculations)
                {
                    returnValue = returnValue.Union(item.Dependencies);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Determines whether [is post rollup calc].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this calc should be calcd after hierarchies are aggregated into this data <c>false</c>.
        /// </returns>
        public bool IsPostRollupCalc()
        {
            // Division by member operands only forces post-rollup when recalculateAfterHierarchy
            // is set, but a dependency on total data forces it regardless of that flag.
            return (this.recalculateAfterHierarchy && this.ContainsDivisionWithMemberOperands()) || this.IsDependentOnTotalData();
        }

        /// <summary>
        /// This method has side-effects.  It can modify the calculation member implementing IsDependentOnTotalData to create
        /// the system hierarchy calculations.
        /// </summary>
        /// <returns>
        /// True if the code value contains total data operators on selected dimensions.
        /// </returns>
        public bool IsDependentOnTotalData()
        {
            return IsDependentOnTotalData(this, this.DependentOn);
        }

        /// <summary>
        /// Is the calculation dependendent on total data (i.e. Total(.., Parent(xxx)))?
        /// </summary>
        /// <param name="calculatedMemberBeingTested">The calculated member being tested.</param>
        /// <param name="dependentOn">The collection of dependent members.</param>
        /// <returns>
        /// True if the code value contains total data operators on selected dimensions.
        /// </returns>
        /// <remarks>
        /// This method is a subset of DependentOn to validate that a CalculatedMember is dependent on a RowRollupsupport for a different user hierarchy.
        /// </remarks>
        public static bool IsDependentOnTotalData(CalculatedMember calculatedMemberBeingTested, IEnumerable<TypedOlapTuple<Member>> dependentOn)
        {
            // Short-circuits: the loop stops at the first tuple that proves a dependency on total
            // data.
            var returnValue = false;

            // Bill of Materials system calculations don't need to be tested.
            // (In an attempt to support the SBOM rollups into the report with a calc)
            // Only the user hierarchy members need the test to enable row rollupsupport for their different hierarchies.
            if (calculatedMemberBeingTested.Owner != CalculationOwner.SystemBillOfMaterialHierarchy)
            {
                // Count and ElementAt re-enumerate the sequence on each pass; DependentOn rebuilds
                // its union every time, so a long list costs quadratic work.
                for (int i = 0; i < dependentOn.Count() && !returnValue; i++)
                {
                    var referencedMembers = dependentOn.ElementAt(i);
                    returnValue = referencedMembers.OfType<RowRollupMember>().Any();

                    if (!returnValue)
                    {
                        var calculationMembers = referencedMembers.OfType<CalculatedMember>();

                        // User calcs made on a user hierarchy need rollup support from either the referenced member's source (usually at Total) or the 
                        // referenced member's own dependencies on total data.
                        if (!calculatedMemberBeingTested.Owner.IsOwnedByHierarchy())
                        {
                            // A user-owned calc that references a hierarchy-owned calc needs
                            // rollup support from that calc's source.
                            returnValue = calculationMembers.Any(cm => cm.Owner.IsOwnedByHierarchy());
                        }

                        if (!returnValue)
                        {
                            // Recurses into referenced calcs; a cycle of calcs referring to each
                            // other would not terminate here.
                            returnValue = calculationMembers.Any(m => m.IsDependentOnTotalData());
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Regenerates the library object id.
        /// </summary>
        public void RegenerateLibraryObjectId()
        {
            this.id = Guid.NewGuid();
        }

        /// <summary>
        /// Provides a copy of this olapElement.
        /// </summary>
        /// <returns>
        /// An olapElement.
        /// </returns>
        public override object Clone()
        {
            CalculatedMember returnValue = (CalculatedMember)base.Clone();

            // Expressions are cloned deeply so edits on the copy do not reach the original;
            // UserDependencies and attributes come only from base.Clone.
            returnValue.DefaultExpression = (ConditionalExpression)this.DefaultExpression.Clone();
            returnValue.ConditionalCalculations = new List<ConditionalExpression>();

            foreach (ConditionalExpression item in this.ConditionalCalculations)
            {
                returnValue.ConditionalCalculations.Add((ConditionalExpression)item.Clone());
            }

            return returnValue;
        }

        /// <summary>
        /// Copies the attributes set against this object to the passed in object.
        /// </summary>
        /// <param name="other">An instance of an equally typed object to copy from.</param>
        public override void CopyFrom(OlapElement other)
        {
            if (other != null)
            {
                base.CopyFrom(other);
                CalculatedMember otherCalc = (CalculatedMember)other;

                // Unlike Clone, the default expression is shared by reference with the source,
                // while the conditional list is a new list holding the same expression objects.
                this.DefaultExpression = otherCalc.DefaultExpression;
                this.Owner = otherCalc.Owner;

                this.ConditionalCalculations = new List<ConditionalExpression>(otherCalc.ConditionalCalculations);
                foreach (ConditionalExpression conditionalCalculation in this.ConditionalCalculations)
                {
                    // Re-applies each expression's own dependencies to refresh any state derived
                    // from them after the copy.
                    conditionalCalculation.SetDependencies(conditionalCalculation.Dependencies);
                }

                this.Caption = otherCalc.Caption;
                // Calculation priority, Id, UserDependencies and attributes are not copied here,
                // so a restored calc keeps its own values of them.
                this.recalculateAfterHierarchy = otherCalc.recalculateAfterHierarchy;
            }
        }

        /// <summary>
        /// Evaluates the member caption.
        /// </summary>
        /// <param name="memberCaption">Whether to return the code, caption or code and caption of the member.</param>
        /// <returns>
        /// Variant with the necessary member caption applied.
        /// </returns>
        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            Variant memberCaptionValue = new Variant(this.CodeValue);

            if (memberCaption.CaptionType == CaptionType.Caption)
            {
                memberCaptionValue = new Variant(this.Caption);
            }
            else if (memberCaption.CaptionType == CaptionType.CodeAndCaption)
            {
                // Only user and bill-of-materials calcs show code and caption together; other
                // hierarchy-owned calcs show the caption alone.
                if (Owner == CalculationOwner.User || Owner == CalculationOwner.SystemBillOfMaterialHierarchy)
                {
                    memberCaptionValue = new Variant(this.CodeValue.GetValueAsString() + memberCaption.CaptionAndDescriptionSeparator + this.Caption);
                }
                else
                {
                    memberCaptionValue = new Variant(this.Caption);
                }
            }

            return memberCaptionValue;
        }

        /// <summary>
        /// Determines whether the specified search text is contained.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <returns>
        ///   <c>true</c> if the specified search text is contained; otherwise, <c>false</c>.
        /// </returns>
        public override bool ContainsSearchText(string searchText)
        {
            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            // A null code string makes the comparison false rather than throwing; Caption has no
            // such guard and throws on null.
            bool returnValue = this.CodeValue.GetValueAsString()?.IndexOf(searchText, comparison) >= 0;

            if (!returnValue)
            {
                returnValue = this.Caption.IndexOf(searchText, comparison) >= 0;
            }

            if (!returnValue && this.HasCaptionOverride)
            {
                returnValue = this.captionOverride.IndexOf(searchText, comparison) >= 0;
            }

            return returnValue;
        }

        /// <summary>
        /// Sets the caption for the calculated member.
        /// </summary>
        /// <param name="caption">The new caption value.</param>
        public override void SetCaptionOverride(string caption)
        {
            throw new InvalidOperationException("Set the calculated member caption via the Calculations view.");
        }

        /// <summary>
        /// Determines whether this instance has a dependency to the specified member
        /// </summary>
        /// <param name="member">The member to check the dependency against</param>
        /// <returns>
        ///   false if no dependencies exist, otherwise true.
        /// </returns>
        public bool DependsOn(Member member)
        {
            // Compares effective members, so a variable resolving to the given member counts as a
            // dependency.
            return this.Dependencies.Any(t => t.Any(m => m.Contains(member, RelatedMemberVariableComparison.EffectiveMember)));
        }

        /// <summary>
        /// Gets the direct and indirect calculation member dependencies.
        /// </summary>
        /// <returns>
        /// The collection of CalculatedMember the use the specified member.
        /// </returns>
        public UniqueList<CalculatedMember> DirectAndIndirectCalculationDependencies()
        {
            UniqueList<CalculatedMember> returnValue = new UniqueList<CalculatedMember>();
            this.RecursiveDirectAndIndirectCalculationDependencies(returnValue);

            return returnValue;
        }

        /// <summary>
        /// Sets the related dimensions based on the data stored in this calculated member.
        /// </summary>
        /// <param name="args">Reports Serialization event args.</param>
        /// <returns>A value indicating whether the child expressions were parsed successfully.</returns>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool returnValue = base.ResetNonPersistables(args);

            if (returnValue)
            {
                // An unnamed calc is kept as a warning but the reset fails, so callers may drop
                // it.
                if (string.IsNullOrWhiteSpace(this.UniqueName))
                {
                    var hierarchy = this.Owner.IsOwnedByHierarchy() ? "hierarchy" : string.Empty;
                    args.AddValidationMessage($"A {hierarchy} calculation in dimension '{this.Dimension?.UniqueName?.RemoveSquareBrackets()}' does not have a name.", ValidationLevel.Warning);
                    returnValue = false;
                }
                else
                {
                    // The default is to replace with existing non-persistables.
                    var existingMember = ((OlapResetNonPersistablesEventArgs)args).GetMember(this, false);
                    // Hierarchy-owned calcs with no stored match are kept as they are; user calcs
                    // without a match fail the reset.
                    if (existingMember != null || (!this.Owner.IsOwnedByHierarchy()))
                    {
                        returnValue = existingMember != null && existingMember is CalculatedMember;
                        if (existingMember is CalculatedMember existingMemberAsCalculatedMember)
                        {
                            /* Restore user calculations from the database if:
                             *  Hierarchy Editor:
                             *      (1) The match is for a user calculation.
                             *  Browser/Dataset Editor:
                             *      (1) The match is for a user calculation.
                             *      (2) The match is for a hierarchy calculation with the same ID.
                             */
                            if (!this.Owner.IsOwnedByHierarchy() || existingMemberAsCalculatedMember.Id == this.Id)
                            {
                                this.CopyFrom(existingMemberAsCalculatedMember);
                            }
                        }
                    }
                }

                // The non-short-circuit & runs the plugin reset even when the earlier checks
                // failed, so its validation messages are always added.
                returnValue = this.PluginResetNonPersistables(args) & returnValue;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the collection of Members the need to be stored as a filed on a 
        /// pulled selection request.
        /// </summary>
        /// <returns>
        /// Returns the collection of Members the need to be stored as a filed on a pulled selection request.        
        /// </returns>
        /// <exception cref="CalculationException">
        /// Thrown when the dimension of the calculation cannot be determined.
        /// </exception>        
        public override IEnumerable<Member> StorageMembers()
        {
            if (this.Dimension == null)
            {
                throw new CalculationException("Unable to determine the dimension for calculation '" + this.Caption + "'.  Please check the expression is correct.  Calculation name: " + this.UniqueName);
            }

            UniqueList<Member> returnValue = new UniqueList<Member>();
            Dictionary<Dimension, bool> includedDimensions = new Dictionary<Dimension, bool>();

            // CalculatedMembers and BucketMembers are only supported as selection members.
            returnValue.Add(this);
            // The calc's own dimension is marked first so no non-member is created for it below.
            includedDimensions[this.Dimension] = true;

            // Provide a non-member for the selection dimension, if that dimension isn't already included.
            Variant nonMemberCaption = new Variant(this.Caption);
            var selectionDimension = this.Dimension.SelectionDimension();
            if (!includedDimensions.ContainsKey(selectionDimension))
            {
                // The selection dimension's non-member gets the calc code as its code, while
                // storage dimensions get the caption as both code and caption.
                var nonMember = selectionDimension.CreateNonDatabaseMember(this.CodeValue, nonMemberCaption);
                returnValue.Add(nonMember);
                includedDimensions[nonMember.Dimension] = true;
            }

            // Provide non-members for each storage dimension, if that dimension isn't already included.
            foreach (var storageDimension in this.Dimension.StorageDimensions())
            {
                if (!includedDimensions.ContainsKey(storageDimension))
                {
                    var nonMember = storageDimension.CreateNonDatabaseMember(nonMemberCaption, nonMemberCaption);
                    returnValue.Add(nonMember);
                    includedDimensions[storageDimension] = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Indicates if the calculation will uses the calculated member operator, a member and at least one of the member's generational operators in a calculation.
        /// e.g. '(CarryingAmount - CarryingAmount:Offset(-1)) / (TotalAssetsCalc - TotalAssetsCalc:Offset(-1))'
        /// </summary>
        /// <returns> True if the calculation is sensitive to this effect, otherwise fasle.  </returns>
        public bool ContainsDivisionWithMemberOperands()
        {
            var returnValue = this.DefaultExpression.ContainsDivisionWithMemberOperands();

            if (!returnValue)
            {
                foreach (var child in this.ConditionalCalculations)
                {
                    returnValue = returnValue || child.ContainsDivisionWithMemberOperands();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Updates variable members if the calculation is dependent upon them
        /// </summary>
        /// <param name="variableMember">The updated variable member</param>
        /// <returns>True if calculation is dependent upon the variable member</returns>
        public override bool UpdateVariableValue(IVariableMember variableMember)
        {
            bool hasDependency = base.UpdateVariableValue(variableMember);

            foreach (var members in DependentOn)
            {
                foreach (Member member in members.Where(m => m is IVariableMember))
                {
                    // |= keeps visiting every variable member so each is updated, not just the
                    // first dependent one.
                    hasDependency |= member.UpdateVariableValue(variableMember);
                }
            }

            foreach (ConditionalExpression conditional in ConditionalCalculations)
            {
                hasDependency |= conditional.UpdateVariableValue(variableMember);
            }

            return hasDependency;
        }

        /// <summary>
        /// Updates member related QuasaRia created dimensions on the calculation
        /// </summary>
        /// <param name="updatedDimension">The updated dimension</param>
        /// <returns>True if calculation is dependent upon the dimension</returns>
        public override bool UpdateQuasaRiaCreatedDimension(IQuasaRiaCreatedDimension updatedDimension)
        {
            bool hasDependency = base.UpdateQuasaRiaCreatedDimension(updatedDimension);

            Dimension dimension = updatedDimension as Dimension;
            // Only refreshes dependents when the updated dimension is this calc's own dimension;
            // the results of those refreshes are not folded into the return value.
            if (dimension != null && Dimension == dimension)
            {
                foreach (TypedOlapTuple <Member> members in DependentOn)
                {
                    foreach (Member member in members)
                    {
                        member.UpdateQuasaRiaCreatedDimension(updatedDimension);
                    }
                }

                foreach (ConditionalExpression conditional in ConditionalCalculations)
                {
                    conditional.UpdateQuasaRiaCreatedDimension(updatedDimension);
                }
            }

            return hasDependency;
        }

        /// <summary>
        /// Recursively adds the dependencies of this calcualted member -
        /// and then the dependencies of those dependencies etc.
        /// </summary>
        /// <param name="result">The calculated members that are referenced</param>
        private void RecursiveDirectAndIndirectCalculationDependencies(UniqueList<CalculatedMember> result)
        {
            foreach (CalculatedMember dep in this.DependentOn.SelectMany(d => d).OfType<CalculatedMember>())
            {
                // The visited check stops cycles between calcs from recursing forever and keeps
                // each calc once.
                if (!result.Contains(dep))
                {
                    result.Add(dep);
                    dep.RecursiveDirectAndIndirectCalculationDependencies(result);
                }
            }
        }

        /// <summary>
        /// Provides any plugin specific reset non persistables logic.  The default for this method is to return true
        /// as CalculatedMember has a default implementation of ResetNonPersistables.
        /// </summary>
        /// <param name="args">The ResetNonPersistablesEventArgs instance containing the event data.</param>
        /// <returns>
        /// A value indicating whether the child expressions were parsed successfully.
        /// </returns>
        internal bool PluginResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool returnValue = true;
            // The old name is captured before the dimension is replaced so the error can still
            // name it when lookup returns null.
            var dimensionUniqueName = this.Dimension?.Name;

            this.Dimension = ((OlapResetNonPersistablesEventArgs)args).GetDimension(this.Dimension);

            if (this.Dimension == null)
            {
                args.AddValidationMessage("The calculation '" + this.Name + "' relies on dimension '" + dimensionUniqueName + "' which does not exist.  The calculation will be removed.", ValidationLevel.Error);            
                returnValue = false;
            }
            else
            {
                returnValue = this.DefaultExpression.ResetNonPersistables(args) & returnValue;

                foreach (ConditionalExpression child in this.ConditionalCalculations)
                {
                    returnValue = child.ResetNonPersistables(args) & returnValue;
                }
            }

            // Spaces are stripped before the check, so "x * 0" and "x*0" both match and are
            // cleared to an empty expression.
            if (returnValue && this.DefaultExpression.Expression.Replace(" ", "").EndsWith("*0"))
            {
                IocContainer.Instance.Get<IOldLogger>().Debug<CalculatedMember>(@"Replacing legacy 'multiply by zero' expression '" + this.DefaultExpression.Expression + "' in calculation '" + this.Name + "' with empty string.", null);
                this.DefaultExpression.Expression = string.Empty;
            }

            return returnValue;
        }
    }
}
