/*
 * Holds a connection record whose identity is its Guid Id. Equals, the == and != operators and
 * GetHashCode all compare or hash only Id, so two instances with different names or data sources
 * but the same Id count as equal. Serialization is Newtonsoft opt-in, so only members marked
 * JsonProperty are written. Name, DataSource and PlanningDataSource are therefore left at their
 * defaults after deserialization.
 */
using System;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Repository;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Connections
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Connection : ICloneable, IRepositoryObject
    {
        [JsonProperty]
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        /// <summary>
        /// The backing field is serialized under the JSON key DatabaseConnectionId while code uses
        /// DataSourceId, so changing this attribute changes which JSON key fills it.
        /// </summary>
        [JsonProperty(PropertyName = "DatabaseConnectionId")]
        private Guid dataSourceId;

        public Guid DataSourceId { get => this.dataSourceId;
            set => this.dataSourceId = value; }

        [JsonProperty]
        public Guid CatalogId { get; set; }


        [JsonProperty]
        public Guid PlanningDataSourceId { get; set; }

        public DataSources.DataSource DataSource { get; set; }

        public DataSources.DatabaseConnections.Planning.PlanningDatabaseConnection PlanningDataSource { get; set; }


        public object Clone()
        {
            // The copy is shallow, so the clone shares the same DataSource and PlanningDataSource
            // objects and keeps the same Id, which makes it equal to the original.
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            bool result = false;

            var first = obj as Connection;
            if (first != null)
            {
                result = this.Id == first.Id;
            }

            return result;
        }

        public static bool operator ==(Connection first, Connection second)
        {
            // The reference check also covers both arguments being null, so null == null is true
            // without calling Equals.
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (first is null || second is null)
            {
                return false;
            }

            return first.Equals(second);
        }


        public static bool operator !=(Connection first, Connection second)
        {
            return !(first == second);
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
