namespace QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates
{
    using QuasaRia.Core.CommonInterfaces;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using QuasaRia.Core.Olap.Elements.Members.Variables;
    using QuasaRia.Core.Reports.Olap.Captions;
    using QuasaRia.Core.Serialization.Reports;
    using QuasaRia.Core.Utilities;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides a base class for <see cref="Member" /> objects that are used as date member variables (i.e. - their values modified according to the context in which they are used).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DateVariableMember : AttributeMember, IVariableMember, ICloneable, INameable, IPersistable, IValueMember
    {
        /// <summary>
        /// Holds the cache of member instances - one per Type for each Dimension.
        /// This works out since we don't need codeValue and caption overrides are done
        /// per instance.
        /// </summary>
        private static Dictionary<CacheKey, DateVariableMember> memberCache = new Dictionary<CacheKey, DateVariableMember>();

        /// <summary>
        /// The backing field for <see cref="Value"/>.
        /// </summary>
        [JsonProperty]
        private DateTime value;

        /// <summary>
        /// Gets or sets the member's value.
        /// </summary>
        public virtual DateTime Value
        {
            get { return this.value; }
            // Derived classes may override this; TodayMember throws on set, so code writing Value
            // must not run on it.
            set { this.value = value; }
        }

        /// <summary>
        /// Gets the variable's value.
        /// </summary>
        public Variant VariableValue
        {
            get { return new Variant(this.value); }
        }

        public string Name
        {
            // The name is derived from the unique name, so it changes only if the unique name
            // does.
            get { return NameUtils.ToName(UniqueName); }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DateVariableMember"/>.
        /// </summary>
        /// <param name="dimension">The DateTime dimension that owns this member.</param>
        /// <param name="memberName">The name of this member.</param>
        [JsonConstructor]
        public DateVariableMember(Dimension dimension, string memberName)
        {
            Dimension = dimension;
            // Dimension must be set before this, because the unique name and code value are
            // derived from it.
            this.SetUniqueName(memberName);
        }

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            // The caption is always the date value; caption overrides are ignored here.
            return new Variant(this.Value);
        }

        /// <summary>
        /// Compares the current member to the given object.
        /// </summary>
        /// <param name="obj">Another object to compare to.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the value parameter. A number returned is less than zero if this
        /// instance precedes the given object in the sort order, and zero if this instance occurs in the same position in the sort order as the given
        /// object. A number greater than Zero is returned if this instance follows the given object in the sort order.
        /// </returns>
        public override int CompareTo(object obj)
        {
            int returnValue = base.CompareTo(obj);

            // If the logic above decided that both member types are the same, vary the test
            if (returnValue == 0)
            {
                // Sort on the value of the member
                returnValue = this.EvaluateMemberCaption().CompareTo(((Member)obj).EvaluateMemberCaption());
            }

            return returnValue;
        }

        /// <summary>
        /// Gets an instance of a member for the dimension passed in.
        /// </summary>
        /// <param name="dimension">The dimension for the member.</param>
        /// <returns>An <see cref="DateVariableMember"/>.</returns>
        public static T Get<T>(Dimension dimension)
            where T : DateVariableMember
        {
            // Check arguments.
            Contract.RequiresNotNull(dimension, "dimension");
            // Only Date/Time dimensions are allowed, because the member holds a DateTime value.
            Contract.Requires<ArgumentException>(dimension.DataSourceDataType == typeof(DateTime), "AsOfDateMember is only valid on Date/Time dimensions.");

            DateVariableMember member;
            Type type = typeof(T);
            var cacheKey = new CacheKey(type, dimension);
            lock (memberCache)
            {
                if (!memberCache.TryGetValue(cacheKey, out member))
                {
                    // T needs a public constructor taking a Dimension, or creation fails at run time.
                    member = (DateVariableMember)Activator.CreateInstance(type, dimension);
                    // The static cache is locked so concurrent first calls share one instance, and
                    // its instances are shared, so a value set through one caller is seen by all.
                    memberCache[cacheKey] = member;
                }
            }

            return (T)member;
        }

        /// <summary>
        /// Gives this member a chance to update its value from a variable matching its unique name.
        /// </summary>
        /// <param name="variable">The variable to take the value from.</param>
        /// <returns>Always false.</returns>
        public override bool UpdateVariableValue(IVariableMember variable)
        {
            var result = false;
            // Only a variable with the same unique name updates this member; the result is always
            // false either way.
            if (variable.UniqueName == this.UniqueName)
            {
                DateVariableMember castVariable = variable as DateVariableMember;
                if (castVariable != null)
                {
                    this.Value = castVariable.Value;
                } // we'll let the derived classes handle storing values from variables
                  // of non-matching types.
            }

            return result;
        }

        /// <summary>
        /// Sets the unique name and the code value from the given member name.
        /// </summary>
        /// <param name="memberName">The member name.</param>
        protected void SetUniqueName(string memberName)
        {
            this.UniqueName = this.Dimension.CreateChildUniqueName(memberName);
            this.codeValue = new Variant(memberName);
        }

        private class CacheKey
        {
            private Type type;
            private Dimension dimension;

            /// <summary>
            /// Initializes a new instance of <see cref="CacheKey"/>.
            /// </summary>
            /// <param name="type">The type of the member.</param>
            /// <param name="dimension">The dimension of the member.</param>
            public CacheKey(Type type, Dimension dimension)
            {
                this.type = type;
                this.dimension = dimension;
            }

            /// <inheritdoc />
            public override bool Equals(object obj)
            {
                // Exact type equality stops a subclass key from matching.
                if (obj == null || this.GetType() != obj.GetType())
                {
                    return false;
                }

                CacheKey castObj = (CacheKey)obj;

                // The dimension is compared by reference, so two equal but separate dimension
                // objects get separate cache entries.
                return this.type == castObj.type && object.ReferenceEquals(this.dimension, castObj.dimension);
            }

            /// <inheritdoc />
            public override int GetHashCode()
            {
                return HashCodeGenerator.Generate(new List<object>() { this.type, this.dimension });
            }
        }
    }
}
