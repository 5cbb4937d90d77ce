using Newtonsoft.Json;

using System.Collections.Generic;
using System.Diagnostics;

namespace QuasaRia.Core.Data.Entities
{
    [JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    ///     Represents a unique key on a Table.
    /// </summary>
    [ DebuggerDisplay("Primary = {IsPrimaryKey}, Columns = {string.Join(\",\",KeyColumnNames),nq}") ]
    public class UniqueKey
    {
        #region Constructors and Destructors

        public UniqueKey()
        {
        }

        #endregion

        #region Data Members

        /// <summary>
        ///     Indicates if this key is a primary key.
        /// </summary>
        [JsonProperty]
        public bool IsPrimaryKey { get; set; }

        /// <summary>
        ///     Names of the columns in this unique key.
        /// </summary>
        [JsonProperty]
        public ICollection<string> KeyColumnNames { get; set; } = new List<string>();

        #endregion
    }
}
