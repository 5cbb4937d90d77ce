using QuasaRia.Core.Contracts;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Olap.Elements
{
    /// <summary>
    /// The bass class for all OLAP elements
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public abstract class OlapElement : IComparable<OlapElement>, ICloneable
    {
        /// <summary>
        /// Serialized as "UniqueName"; the cached equality name and hash are not, and are rebuilt
        /// after deserialization.
        /// </summary>
        [JsonProperty("UniqueName")]
        string uniqueName;

        // Used for equality when comparing element equality.
        string nameForEquality;

        /// <summary>
        /// Sets the caption override.
        /// </summary>
        /// <param name="caption">The caption.</param>
        public abstract void SetCaptionOverride(string caption);

        /// <summary>
        /// Gets or sets the unique name.
        /// </summary>
        /// <value>
        /// The unique name.
        /// </value>
        public virtual string UniqueName
        {
            get
            {
                return uniqueName;
            }
            set
            {
                // Equality name and cached hash must both be reset here, or a renamed element
                // would keep its old hash.
                uniqueName = value;
                SetNameForEquality(value);
                hashCode = null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="OlapElement" /> is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
            }
        }

        /// <summary>
        /// Gets the debugger display.
        /// </summary>
        /// <value>
        /// The debugger display.
        /// </value>
        protected string DebuggerDisplay
        {
            get
            {
                return $"{GetType().FullName} UniqueName:{UniqueName} Visible:{Visible}";
            }
        }

        /// <summary>
        /// Included even when it holds its default, so visible = true is always written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        bool visible = true;
        int? hashCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="OlapElement" /> class.
        /// </summary>
        public OlapElement()
        {

        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            bool isSame = false;
            if (obj is OlapElement other)
            {
                if (ReferenceEquals(this, other))
                {
                    isSame = true;
                }
                else
                {
                    // Case-insensitive, as both names are upper-cased; "[A].[b]" equals "[a].[B]".
                    isSame = string.Equals(EqualityUniqueName(), other.EqualityUniqueName());
                }
            }
            return isSame;
        }

        /// <summary>
        /// Operator overload for the <see cref="==" /> operator.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(OlapElement first, OlapElement second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
            {
                return false;
            }

            return first.Equals(second);
        }

        /// <summary>
        /// Operator overload for the <see cref="!=" /> operator.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(OlapElement first, OlapElement second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            if (hashCode != null)
            {
                return hashCode.Value;
            }
            // A null unique name hashes to 0 and is not cached, so it is worked out again until a
            // name is set.
            if (UniqueName == null)
            {
                return 0;
            }

            // Cached until UniqueName is set; changing the name of an element held in a hash set
            // breaks lookups for it.
            hashCode = EqualityUniqueName().GetHashCode();
            return hashCode.Value;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return UniqueName;
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates
        /// whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has the following meanings:
        /// Value         Meaning
        /// Less than zero This object is less than the <paramref name="other" /> parameter.
        /// Zero          This object is equal to <paramref name="other" />.
        /// Greater than zero This object is greater than <paramref name="other" />.
        /// </returns>
        public virtual int CompareTo(OlapElement other)
        {
            if (other == null)
            {
                // Null sorts after every element.
                return -1;
            }

            // Case-insensitive ordinal compare, consistent with Equals ignoring case.
            return string.Compare(UniqueName, other.UniqueName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies from.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <exception cref="System.ArgumentException">Unique names must match. This: + this.UniqueName + , Other: + other.UniqueName</exception>
        public virtual void CopyFrom(OlapElement other)
        {
            Contract.RequiresNotNull(other, nameof(other));
            Contract.RequiresNotNullOrEmpty(other.UniqueName, nameof(OlapElement.UniqueName));
            // Only Visible is copied; the element and the other must have the same unique name,
            // ignoring case.
            Contract.Requires<ArgumentException>(other.UniqueName.Equals(UniqueName, StringComparison.OrdinalIgnoreCase), "Unique names must match. This: " + UniqueName + ", Other: " + other.UniqueName);
            Visible = other.Visible;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public virtual object Clone()
        {
            // Shallow copy; the clone takes the cached hash and equality name along with the
            // unique name.
            return MemberwiseClone();
        }

        /// <summary>
        /// Gets the name to use when comparing equality
        /// </summary>
        /// <returns></returns>
        public string EqualityUniqueName()
        {
            if (nameForEquality == null)
            {
                SetNameForEquality(UniqueName);
            }

            return nameForEquality;
        }

        void SetNameForEquality(string uniqueName)
        {
            // For example, "[a].[b]" becomes "]B[.]A[". Reversing the name keeps the comparison
            // the same, since two strings are equal only when their reversals are.
            nameForEquality = uniqueName == null ? null : new string(uniqueName.ToUpperInvariant().Reverse().ToArray());
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // nameForEquality is not serialized, so it is rebuilt from the deserialized unique
            // name here.
            SetNameForEquality(UniqueName);
        }
    }
}
