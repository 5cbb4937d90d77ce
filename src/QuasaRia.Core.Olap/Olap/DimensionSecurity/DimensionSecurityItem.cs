#region

using System;
using System.Collections.Generic;
using QuasaRia.Core.CommonInterfaces.Security;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;

#endregion

namespace QuasaRia.Core.Olap.DimensionSecurity
{
    /// <summary>
    ///     A named selection of members used for dimension security.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DimensionSecurityItem : IDimensionSecurityItem
    {
        [JsonProperty] private string name;

        [JsonProperty] private string description;

        /// <summary>
        /// A new id is generated per instance; deserialization overwrites it with the stored value.
        /// </summary>
        [JsonProperty] private Guid id = Guid.NewGuid();

        [JsonProperty] private CompoundSelection selection = new();

        /// <summary>
        ///     Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public Guid Id { get => id; set => id = value; }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get => name; set => name = value; }

        /// <summary>
        ///     Gets or sets the description.
        /// </summary>
        /// <value>
        ///     The description.
        /// </value>
        public string Description { get => description; set => description = value; }

        /// <summary>
        ///     Gets or sets the selection.
        /// </summary>
        /// <value>The selection.</value>
        public CompoundSelection Selection
        {
            get => selection;
            set
            {
                // A null selection is rejected, so Validate and Clone can always use it.
                Contract.RequiresNotNull(value, "value");
                selection = value;
            }
        }

        /// <summary>
        ///     Validates the selection of this item.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate() => selection.Validate();

        public object Clone()
        {
            // MemberwiseClone keeps the same Id, so the clone equals the original.
            DimensionSecurityItem item = (DimensionSecurityItem)MemberwiseClone();
            // The selection is deep-cloned so changes to the copy leave the original's selection
            // unchanged.
            item.selection = (CompoundSelection)selection.Clone();
            return item;
        }


        /// <summary>
        ///     Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///     <c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // An exact type match is required, so a subclass instance never equals a base
            // instance.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            DimensionSecurityItem item = obj as DimensionSecurityItem;
            // Equality depends only on Id; name, description and selection are not compared.
            return Id == item.Id;
        }

        /// <summary>
        ///     Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        ///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes the id alone, in line with Equals.
            return HashCodeGenerator.Generate(id);
        }
    }
}
