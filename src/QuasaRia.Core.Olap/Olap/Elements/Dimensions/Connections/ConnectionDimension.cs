/*
 * Keeps a list of connection members for the dimension named "[Connection]", with ways to add,
 * remove, clone and look them up by name or code value, and to filter them by a selection. Add is
 * the one path that sets a member's Dimension to this dimension; AddRange and Clone both go
 * through it. Lookups by code value use the value's string form as a name. CreateNonDatabaseMember
 * returns an existing member when the code value matches and otherwise builds a new one that is
 * not stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Connections
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ConnectionDimension : Dimension
    {
        /// <summary>
        /// The default caption for new connection dimensions.
        /// </summary>
        public const string DefaultCaption = "Connections";

        /// <summary>
        /// Read only list of the ConnectionMembers
        /// </summary>
        public IEnumerable<ConnectionMember> Members
        {
            get 
            { 
                return members; 
            }
        }

        #region Private Fields

        /// <summary>
        /// Internal list of members.
        /// </summary>,
        protected UniqueList<ConnectionMember> members = new UniqueList<ConnectionMember>();

        #endregion Private Fields

        #region Constructor

        public ConnectionDimension()
        {
            UniqueName = "[Connection]";
            Caption = DefaultCaption;            
        }

        public override object Clone()
        {
            ConnectionDimension clone = (ConnectionDimension)base.Clone();
            // The clone gets its own new list, and each member is cloned and added through Add, so
            // the copies point at the clone and the source's members stay with the source.
            clone.members = new UniqueList<ConnectionMember>();
            foreach (ConnectionMember connectionMember in Members)
            {
                ConnectionMember copyConnectionMember = (ConnectionMember)connectionMember.Clone();
                clone.Add(copyConnectionMember);
            }
            return clone;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            ConnectionDimension otherDimension = (ConnectionDimension)other;
            // The other dimension's member instances are added as they are, not cloned and not
            // passed through Add, so their Dimension is left unchanged.
            members.Clear();
            members.AddRange(otherDimension.Members);
        }

        #endregion

        #region Implementation
    
        public override Members.Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            Contract.RequiresNotNull(codeValue, "codeValue");
            ConnectionMember result = this.Members.FirstOrDefault(m => m.CodeValue == codeValue);

            // A member built here is not added to the list, so each call with an unknown code
            // value returns a separate new instance.
            if (result == null)
            {
                // Here we are creating a non-database member, which we will create on the fly since the code
                // value is stored on the data and will be used for pivot lookups in excel.
                Schema.SchemaIdentifier schemaId = new Schema.SchemaIdentifier() { Name = "Unknown", Version = 1};
                result = new ConnectionMember(codeValue.GetValueAsString(), this, schemaId);
            }

            return result;
        }

        public void Add(ConnectionMember member)
        {
            Contract.RequiresNotNull(member, "member");
            member.Dimension = this;
            members.Add(member);
        }

        public void AddRange(IEnumerable<ConnectionMember> members)
        {
            Contract.RequiresNotNull(members, "members");
            // The parameter hides the field of the same name; each item goes through Add so its
            // Dimension is set before it is stored.
            members.ForEach(Add);
        }

        public bool Remove(ConnectionMember member)
        {
            Contract.RequiresNotNull(member, "member");
            return members.Remove(member);
        }

        public ConnectionMember GetMember(string name)
        {
            Contract.RequiresNotNullOrEmpty(name, "name");
            // Matches on the name taken from each member's UniqueName, ignoring case. The first
            // match is returned, or null when none matches.
            return members.FirstOrDefault(m => NameUtils.ToName(m.UniqueName).Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public ConnectionMember GetMember(Variant codeValue)
        {
            string codeString = codeValue.GetValueAsString();
            // An empty string form of the code value fails this check. Otherwise the lookup is the
            // same name match as GetMember(string).
            Contract.RequiresNotNullOrEmpty(codeString, "codeValue");
            return GetMember(codeString);
        }

        /// <summary>
        /// Gets the active members based on the connectionSelection.
        /// </summary>
        /// <param name="connectionSelection"></param>
        /// <returns></returns>
        public IEnumerable<ConnectionMember> ActiveMembers(SingleDimensionSelection connectionSelection)
        {
            Contract.Requires<ArgumentException>(connectionSelection.Dimension is ConnectionDimension,
                "connectionSelection must be the selection for the Connection Dimension.");
            // Hidden members are left out in both branches. ToList returns a snapshot, so later
            // Add or Remove calls do not change a list already returned.
            if (connectionSelection.IsEmpty)
            {
                // empty selections means all
                return Members.Where(m => m.Visible).ToList();
            }
            else
            {
                return Members.Where(m => m.Visible && connectionSelection.Contains(m, RelatedMemberVariableComparison.EffectiveMember)).ToList();
            }
        }

        #endregion
    }
}
