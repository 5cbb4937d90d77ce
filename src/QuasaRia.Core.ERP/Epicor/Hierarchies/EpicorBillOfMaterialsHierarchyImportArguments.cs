/*
 * Holds the Epicor inputs for a bill-of-materials hierarchy import (part number, revision, company
 * and revision options) and fills them from an OLAP report's current filters. UpdateParameters
 * clears the part, revision and company, then reads the [Company] filter and the [PartRevision]
 * filter. If that gives no part, it falls back to the [PartMaterial] filter and then to a BOM part
 * variable selection. RequiresRefresh compares the stored values against the same sources to
 * decide whether UpdateParameters should run again. SetPart and Validate guard the part number
 * before an import.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.ERP.Epicor;
using QuasaRia.Core.ERP.Generic.Hierarchies;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.ERP.Epicor.Hierarchies
{
    /// <summary>
    /// With OptIn serialization only the private fields marked JsonProperty are written, so the
    /// public properties persist through their backing fields.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EpicorBillOfMaterialsHierarchyImportArguments : BillOfMaterialsHierarchyImportArguments
    {
        [JsonProperty]
        private string revisionNumber;
        [JsonProperty]
        private string company;
        [JsonProperty]
        private string partNum;

        /// <summary>
        /// UpdateParameters sets this to Specific when a filter member supplies a revision, or to
        /// LastApproved when only a variable part is found; otherwise it keeps its current value,
        /// initially Last.
        /// </summary>
        public BillOfMaterialsRevisionOptions TopLevelRevisionOptions 
        { 
            get 
            {
                return revisionOptions;
            } 
            set 
            {
                revisionOptions = value;
            }
        }
        public BillOfMaterialsComponentRevisionOptions ComponentRevisionOptions
        {
            get
            {
                return componentRevisionOptions;
            }
            set
            {
                componentRevisionOptions = value;
            }
        }
        public string RevisionNumber
        {
            get
            {
                return revisionNumber;
            }
            set
            {
                revisionNumber = value;
            }
        }
        public string Company
        { 
            get 
            {
                return company;
            } 
            set
            {
                company = value;
            }
        }
        public string PartNum 
        {
            get
            {
                return partNum;
            }
            set
            {
                partNum = value;
            } 
        }



        /// <summary>
        /// DefaultValueHandling.Include writes these enums even when they equal their defaults, so
        /// a saved Last or LastRevision is stored explicitly.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private BillOfMaterialsRevisionOptions revisionOptions = BillOfMaterialsRevisionOptions.Last;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private BillOfMaterialsComponentRevisionOptions componentRevisionOptions = BillOfMaterialsComponentRevisionOptions.LastRevision;

        /// <summary>
        /// The fields keep their initializers unless the JSON being read supplies values for them.
        /// </summary>
        [JsonConstructor]
        public EpicorBillOfMaterialsHierarchyImportArguments(HierarchyImporterSetting hierarchyImporterSetting)
            : base(hierarchyImporterSetting)
        {
            
        }

        public bool RequiresRefresh(OlapReport report, Dimension hierarchyDimension)
        {
            // A null PartNum means no part has been derived yet, so a refresh is always needed.
            bool updateArgs = this.PartNum == null;



            if (updateArgs == false)
            {
                Member partMember = null;
                var partRevisionDimension = report.Schema.GetDimension(report.CubeUniqueName, "[PartRevision]");
                if (partRevisionDimension != null)
                {
                    // The cast assumes the selection is a SingleDimensionSelection; a null
                    // selection is handled inside GetFilterMember.
                    partMember = GetFilterMember((SingleDimensionSelection)report.Selections.GetSelection(partRevisionDimension));
                }

                if (partMember != null)
                {
                    var storageMembers = partMember.StorageMembers();
                    var partNum = GetCodeValue("PartNum", storageMembers);
                    var revisionNum = GetCodeValue("RevisionNum", storageMembers);

                    // The part comparison is ordinal and case-sensitive, and string.Equals also
                    // accepts a null stored revision. Example: stored P100/A against filter P100/B
                    // returns true.
                    updateArgs = !this.PartNum.Equals(partNum.GetValueAsString())
                                 || !string.Equals(this.RevisionNumber, revisionNum.GetValueAsString());
                }

                // The variable part is checked only when the filter has not already flagged a
                // change.
                if (!updateArgs)
                {
                    var variable = GetVariableMember(report);
                    if (variable != null)
                    {
                        // Unlike the filter check, this comparison ignores case, so a stored
                        // "P100" against a variable value "p100" does not trigger a refresh.
                        updateArgs = variable != null
                            && !this.PartNum.Equals(variable.CodeValue.GetValueAsString(), StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            return updateArgs;
        }

        public override void UpdateParameters(OlapReport report, Dimension hierarchyDimension)
        {
            // Clearing first stops values from an earlier report state lingering when the current
            // filters no longer supply them.
            this.PartNum = null;
            this.RevisionNumber = null;
            this.Company = null;

            Member partMember = null;

            Dimension companyDimension = report.Schema.GetDimension(report.CubeUniqueName, "[Company]");
            // Company stays null unless the [Company] selection has a usable first member; see
            // GetFilterMember.
            Member company = GetFilterMember((SingleDimensionSelection)report.Selections.GetSelection(companyDimension));
            if (company != null)
            {
                this.Company = company.CodeValue.GetValueAsString();
            }

            var partRevisionDimension = report.Schema.GetDimension(report.CubeUniqueName, "[PartRevision]");
            if (partRevisionDimension != null)
            {
                SingleDimensionSelection partRevisionSelection = (SingleDimensionSelection)report.Selections.GetSelection(partRevisionDimension);
                partMember = GetFilterMember(partRevisionSelection);
            }

            // This branch reads the [PartMaterial] selection, only when a [PartMaterial]
            // dimension exists in the cube.
            var partMaterialDimension = partMember == null ? report.Schema.GetDimension(report.CubeUniqueName, "[PartMaterial]") : null;
            // Reached only when [PartRevision] gave no member and the cube has a [PartMaterial]
            // dimension.
            if (partMaterialDimension != null)
            {
                SingleDimensionSelection partRevisionSelection = (SingleDimensionSelection)report.Selections.GetSelection(partMaterialDimension);
                partMember = GetFilterMember(partRevisionSelection);
            }

            if (partMember == null)
            {
                // A variable part carries no revision, so only PartNum is set and the top level
                // uses the last approved revision.
                partMember = this.GetVariableMember(report);
                if (partMember != null)
                {
                    var storageMembers = partMember.StorageMembers();
                    this.PartNum = GetCodeValue("PartNum", storageMembers).ToString();
                    this.TopLevelRevisionOptions = BillOfMaterialsRevisionOptions.LastApproved;
                }

                
            }
            else
            {
                // A filter member supplies both part and revision, so the top level is pinned to
                // that exact revision.
                var storageMembers = partMember.StorageMembers();
                this.PartNum = GetCodeValue("PartNum", storageMembers).ToString();
                this.RevisionNumber = GetCodeValue("RevisionNum", storageMembers).ToString();
                this.TopLevelRevisionOptions = BillOfMaterialsRevisionOptions.Specific;
            }
        }

        /// <summary>
        /// Sets only PartNum; RevisionNumber, Company and the revision options are left as they
        /// were.
        /// </summary>
        public void SetPart(OlapReport report, Member partMember)
        {
            if (partMember == null)
            {
                throw new BillOfMaterialsInvalidPartException("No valid part number or part revision was supplied. Please specify, before attempting to import a Bill of Materials hierarchy.");
            }

            // Only a member of the [Part] dimension is accepted; members of any other dimension
            // throw.
            if (partMember.Dimension == report.Schema.GetDimension(report.CubeUniqueName, "[Part]"))
            {
                var storageMembers = partMember.StorageMembers();
                this.PartNum = GetCodeValue("PartNum", storageMembers).ToString();
            }
            else
            {
                throw new BillOfMaterialsInvalidPartException("Selected Part isn't from the expected dimension");
            }
        }

        public override void Validate()
        {
            // An empty or whitespace-only part number counts as missing.
            if (string.IsNullOrWhiteSpace(PartNum))
            {
                throw new BillOfMaterialsInvalidPartException("No valid part number or part revision was supplied. Please specify, before attempting to import a Bill of Materials hierarchy.");
            }
        }

        private Variant GetCodeValue(string attributeDimensionName, IEnumerable<Member> storageMembers)
        {
            // The name is normalised by NameUtils.EnsureSquareBrackets before matching.
            attributeDimensionName = NameUtils.EnsureSquareBrackets(attributeDimensionName);

            // The first storage member whose dimension unique name ends with the normalised name
            // supplies the code value.
            return storageMembers.FirstOrDefault(m => m.Dimension.UniqueName.EndsWith(attributeDimensionName)).CodeValue;
        }

        private Member GetVariableMember(OlapReport report)
        {
            Member partMember = null;

            // Only the first BOMPartVariableSelection in selection order is used; with none, null
            // is returned.
            var variableSelection = report.Selections.SelectionsInOrder().OfType<BOMPartVariableSelection>().FirstOrDefault();
            if (variableSelection != null)
            {
                var bomVariableDimension = (BOMPartVariableDimension)variableSelection.Dimension;
                partMember = bomVariableDimension.VariableMember.PartMember;
            }

            return partMember;
        }
        private static Member GetFilterMember(SingleDimensionSelection selection)
        {
            Member member = null;

            // A missing, empty or negated selection yields null. For example, a filter that
            // excludes a part does not count as choosing it.
            if (selection != null && !selection.IsEmpty && !selection.Negate)
            {
                // Only the first selected member is considered when several are selected.
                member = selection.SelectedMembers.First();
                if (member is ScopedMember)
                {
                    // Scoped members and value members are rejected, because they do not name a
                    // single concrete part.
                    member = null;
                }
                else if (member is IValueMember)
                {
                    member = null;
                }
                else if (member is RelatedMemberVariableMember)
                {
                    // A related-member variable is resolved to its effective member, so callers
                    // read code values from the real member.
                    member = ((RelatedMemberVariableMember)member).EffectiveMember;
                }
            }
            return member;
        }
    }

}
