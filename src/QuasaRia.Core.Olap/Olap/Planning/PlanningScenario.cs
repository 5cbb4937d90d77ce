/*
 * Holds a planning scenario definition that is stored as JSON, can compare itself with another
 * scenario field by field, and can reduce itself to a table record. Because the class opts in,
 * only members marked with JsonProperty are serialized. AreEquivalent and ToTableRecord read the
 * same descriptive fields, and neither uses Id, Name, Dimensions or CreatedBy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Repository;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Planning
{
    [DebuggerDisplay("Code = {Code}, Caption = {Caption}")]
    [JsonObject(MemberSerialization.OptIn)]
    public class PlanningScenario : IRepositoryObject, IHasId, INameable
    {
        [JsonProperty]
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Has no JsonProperty, so under opt-in serialization it is neither written to nor read
        /// back from JSON.
        /// </summary>
        public string Name { get; set; }

        [JsonProperty]
        public string Code { get; set; }

        [JsonProperty]
        public string Caption { get; set; }

        [JsonProperty]
        public string Description { get; set; }

        [JsonProperty]
        public string CubeName { get; set; }

        [JsonProperty]
        public List<Dimension> Dimensions { get; set; } = new List<Dimension>();

        [JsonProperty]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until it is assigned or deserialized.
        /// </summary>
        [JsonProperty]
        public List<PlanningScope> Scopes { get; set; }

        /// <summary>
        /// Include writes the flag to JSON even when it holds false, the type default.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool AllowSubmission { get; set; } = true;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool LimitDimensions { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool DimensionsLimited { get; set; }


        public bool AreEquivalent(PlanningScenario other)
        {
            // Scope lists are compared through PlanningScopeEquivalenceComparer, so scopes are
            // matched by PlanningScope.AreEquivalent and its hash rather than by reference.
            var scopeComparer = new Collections.SetEquivalenceComparer<PlanningScope>(new PlanningScopeEquivalenceComparer());

            // Reading other.Code first means a null other throws NullReferenceException. Id and
            // Name are not compared, so a copy with a fresh Id still counts as equivalent.
            return  Code              ==  other.Code               &&
                    Caption           ==  other.Caption            &&
                    Description       ==  other.Description        &&
                    CubeName          ==  other.CubeName           &&
                    AllowSubmission   ==  other.AllowSubmission    &&
                    scopeComparer     .Equals  (Scopes, other.Scopes    ) &&
                    LimitDimensions   ==  other.LimitDimensions    &&
                    DimensionsLimited ==  other.DimensionsLimited;
        }

        /// <summary>
        /// Carries only the four text fields, so scopes, flags and dimensions are left out of the
        /// record.
        /// </summary>
        public PlanningScenarioRecord ToTableRecord() => new PlanningScenarioRecord
            {
                Code = Code,
                Caption = Caption,
                Description = Description,
                CubeName = CubeName,
            };
    }
}
