/*
 * Base class for drill-through definitions. It holds a caption, which doubles as the name, and a
 * list of selection conditions; of its members, only Caption and Conditions are marked for JSON.
 * Subclasses extend cloning, resetting and validation by calling these members first.
 */
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using QuasaRia.Core.CommonInterfaces;

namespace QuasaRia.Core.Olap.Reports.DrillThroughs
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DrillThroughBase : ICloneable, INameable
    {
        /// <summary>
        /// Id is not marked for JSON, so a new Id is generated for each constructed or deserialized
        /// instance.
        /// </summary>
        public Guid Id { get; private set; } = Guid.NewGuid();

        [JsonProperty]
        public String Caption { get; set; }

        [JsonProperty]
        public List<ISelection> Conditions { get; set; } = new List<ISelection>();

        public string Name { get { return Caption; } }

        public virtual object Clone()
        {
            // MemberwiseClone is shallow: the copy keeps the same Id and shares the Conditions
            // list and its selections with the source.
            return (DrillThroughBase)MemberwiseClone();
        }

        public virtual bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool result = true;
            foreach (ISelection selection in this.Conditions)
            {
                // The call is placed before && so every selection is reset even after one returns
                // false; the result is true only if all of them returned true.
                result = selection.ResetNonPersistables(args) && result;
            }
            return result;
        }

        public virtual IEnumerable<ValidationMessage> Validate(OlapReport report)
        {
            List<ValidationMessage> messages = new List<ValidationMessage>();

            if (String.IsNullOrWhiteSpace(this.Caption))
            {
                messages.Add(ValidationMessage.Error("A drill through has an empty caption."));
            }

            return messages;
        }
    }
}
