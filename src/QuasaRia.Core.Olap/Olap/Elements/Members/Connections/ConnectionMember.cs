using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Members.Connections
{
    /// <summary>
    /// Represents a connection member within a <see cref="ConnectionDimension"/>.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ConnectionMember : AttributeMember
    {
        /// <summary>
        /// Gets or sets extra identifier information for the specific schema that this connection member relates to.
        /// </summary>
        public ISchemaIdentifier SchemaIdentifier { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionMember"/> class.
        /// </summary>
        /// <param name="connectionName">The name of the connection.</param>
        /// <param name="dimension">The dimension that this member belongs to.</param>
        /// <param name="schemaIdentifier">The schema identifier.</param>
        public ConnectionMember(string connectionName, ConnectionDimension dimension, ISchemaIdentifier schemaIdentifier)
        {
            Contract.RequiresNotNullOrEmpty(connectionName, "connectionName");
            Contract.RequiresNotNull(dimension, "dimension");
            // All three arguments are required; the parameterless constructor below leaves them
            // unset for later filling.
            Contract.RequiresNotNull(schemaIdentifier, "schemaIdentifier");

            Dimension = dimension;
            SchemaIdentifier = schemaIdentifier;
            UniqueName = dimension.CreateChildUniqueName(connectionName);
            // Uses the CodeValue property, unlike the other members here which write the codeValue
            // field.
            CodeValue = new Variant(connectionName);
        }

        public ConnectionMember()
        {
        }
        
        /// <summary>
        /// Copies all the properties from one <see cref="ConnectionMember"/> to the current one.
        /// </summary>
        /// <param name="other">The one to copy from.</param>
        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);

            // The cast throws if other is not a ConnectionMember; the base copy runs first.
            ConnectionMember castOther = (ConnectionMember)other;

            this.SchemaIdentifier = castOther.SchemaIdentifier;
        }

        /// <summary>
        /// Resets the caption from the non-persistable metadata object.
        /// </summary>
        /// <param name="args">The arguments for the function used to reset non persistables.</param>
        /// <returns>
        /// True if the persistable state was reset.
        /// </returns>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // We need to do this at the member stage, but first ensure the base dimension + member have done their work.
            base.ResetNonPersistables(args);

            // The persistable member should have the unique name encoded in it, even though it has none yet.
            bool returnValue;
            // Assumes the report is an OlapReport; any other report type makes this cast throw.
            ConnectionMember persistableMember = ((QuasaRia.Core.Reports.Olap.OlapReport)args.Report).ConnectionDimension.GetMember(NameUtils.ToName(this.UniqueName));
            if (persistableMember == null)
            {
                returnValue = false;
            }
            else
            {
                // The persisted member found by name replaces this one's properties; when none is
                // found, nothing changes and false is returned.
                this.CopyFrom(persistableMember);
                returnValue = true;
            }

            return returnValue;
        }
    }
}
