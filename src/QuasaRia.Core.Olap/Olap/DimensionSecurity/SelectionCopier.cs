/*
 * Makes an independent copy of a single or compound selection for use in a given report. The copy
 * comes from serializing and deserializing through GenericJsonSerializer. Every Id in it is then
 * replaced with a new Guid, descending into nested compounds. Finally the copy is reset against
 * the report and security info so it is ready to use there.
 */
using System;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.DimensionSecurity
{
    public static class SelectionCopier
    {
        /// <summary>
        /// Only SingleDimensionSelection and CompoundSelection are accepted, and any other type
        /// throws InvalidOperationException; Ids are regenerated before the reset, so the reset
        /// sees the new Ids.
        /// </summary>
        public static ISelection Copy(ISelection from, OlapReport report, ISecurityInfo securityInfo)
        {
            var jsonSettings = Serializer<object>.CreateDefaultSettings();
            var single = from as SingleDimensionSelection;
            var compound = from as CompoundSelection;
            Selection result;
            if (single != null)
            {
                var clone = CopySingleDimensionSelection(jsonSettings, single);
                RegenerateIds(clone);
                result = clone;
            }
            else if (compound != null)
            {
                var clone = CopyCompoundSelection(jsonSettings, compound);
                RegenerateIds(clone);
                result = clone;
            }
            else
            {
                throw new InvalidOperationException("Unexpected type " + from.GetType());
            }
            ResetNonPersistables(result, report, securityInfo);
            return result;
        }

        private static void ResetNonPersistables(Selection result, OlapReport report, ISecurityInfo securityInfo)
        {
            var eventArgs = new OlapResetNonPersistablesEventArgs(report, securityInfo);
            result.ResetNonPersistables(eventArgs);
        }

        private static SingleDimensionSelection CopySingleDimensionSelection(JsonSerializerSettings jsonSettings, SingleDimensionSelection singleDimensionSelection)
        {
            var serializer = new GenericJsonSerializer<SingleDimensionSelection>();
            var serialized = serializer.Serialize(singleDimensionSelection);
            // The JSON round trip builds a new object graph, so later changes to the copy do not
            // reach the source selection.
            return serializer.Deserialize(serialized, out var messages);
        }

        private static CompoundSelection CopyCompoundSelection(JsonSerializerSettings jsonSettings, CompoundSelection compoundSelection)
        {
            var serializer = new GenericJsonSerializer<CompoundSelection>();
            var serialized = serializer.Serialize(compoundSelection);
            return serializer.Deserialize(serialized, out var messages);
        }

        /// <summary>
        /// Replaces the compound's Id and recurses into its children, so each nested single or
        /// compound selection gets a fresh Guid, while children of other types keep their Id.
        /// </summary>
        private static void RegenerateIds(CompoundSelection compoundSelection)
        {
            compoundSelection.Id = Guid.NewGuid();
            foreach (var selection in compoundSelection.Selections) 
            {
                var single = selection as SingleDimensionSelection;
                var compound = selection as CompoundSelection;
                if (single != null)
                {
                    RegenerateIds(single);
                }
                else if (compound != null)
                {
                    RegenerateIds(compound);
                }
            }
        }

        private static void RegenerateIds(SingleDimensionSelection selection)
        {
            selection.Id = Guid.NewGuid();
        }
    }
}
