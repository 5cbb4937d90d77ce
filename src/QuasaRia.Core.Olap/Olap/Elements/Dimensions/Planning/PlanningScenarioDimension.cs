/*
 * Models a planning scenario dimension whose placeholder member is a built-in ERP scenario member.
 * The dimension creates that member on first use and caches it. Members it creates get their key
 * and attribute values set right after construction. A static check recognises the ERP member by
 * its code value, and only for members of this dimension type.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Planning;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Planning
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class PlanningScenarioDimension : DataDimension, IQuasaRiaCreatedDimension
    {
        /// <summary>
        /// Fixed identifier returned by Id; being constant, it is the same for every instance.
        /// </summary>
        private Guid id = new Guid("8BA5DAA9-5D2B-4F35-B203-230512363687");

        private const string ErpScenarioMemberName = "ERP";
        private const string ErpScenarioMemberCaption = "From ERP";

        private PlanningScenarioMember erpScenarioMember;

        public PlanningScenarioDimension() : base()
        {
        }

        public PlanningScenarioMember ErpScenarioMember
        {
            get
            {
                // Created on the first read and reused afterwards, so every caller gets the same
                // member instance.
                erpScenarioMember = erpScenarioMember ?? CreateMember<PlanningScenarioMember>(
                    new Variant(ErpScenarioMemberName),
                    new Variant(ErpScenarioMemberCaption));
                return erpScenarioMember;
            }
        }

        public override Member PlaceholderMember
        {
            get { return ErpScenarioMember; }
        }

        public Guid Id { get { return id; } }
        public IEnumerable<IQuasaRiaCreatedMember> Members
        {
            // Reports no created members, whatever members the dimension holds.
            get { return Enumerable.Empty<IQuasaRiaCreatedMember>(); }
        }

        public override DimensionMember CreateMember(Variant codeValue, Variant captionValue, IEnumerable<AttributeMember> keyValues, IEnumerable<AttributeMember> attributeMembers)
        {
            var createdMember = CreateMember<PlanningScenarioMember>(codeValue, captionValue);
            // Key values and attribute values are set after the generic factory builds the member,
            // so callers get a fully populated member back.
            createdMember.SetKeyValues(keyValues);
            createdMember.SetAttributeValues(attributeMembers);
            return createdMember;
        }

        public bool HasChanges(IQuasaRiaCreatedDimension other)
        {
            // Always reports no changes, whatever dimension it is compared with.
            return false;
        }

        public static bool IsERPPlanningScenarioMember(Member member)
        {
            if (member.Dimension is PlanningScenarioDimension)
            {
                // The comparison is ordinal and case-sensitive on the code value's string form;
                // members of other dimension types return false before it.
                return member.CodeValue.ToString() == PlanningScenarioDimension.ErpScenarioMemberName;
            }

            return false;
        }
    }
}
