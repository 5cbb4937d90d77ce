/*
 * Base preference that gets a fresh random Guid as its identity, serializes only its Id, and
 * clones shallowly.
 */
using QuasaRia.Core.CommonInterfaces;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.RepositoryObjects.Preferences {
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class Preference : IPreference {

        [JsonProperty]
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so reference-typed fields added by subclasses
        /// stay shared between a preference and its clone.
        /// </summary>
        public virtual object Clone() => MemberwiseClone();

    }
}
