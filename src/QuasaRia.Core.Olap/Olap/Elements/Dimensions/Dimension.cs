/*
 * Defines the abstract base for dimensions. It handles the caption and the derived name, the
 * selection columns, the data type and the naming scheme for child members. Subclasses supply
 * CreateNonDatabaseMember and may replace StorageDimensions, SelectionDimension and the type
 * properties. Clone and CopyFrom copy the selection columns into a new list, so the copy and the
 * source never share it.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Controls;

#endregion

namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Dimension : OlapElement, IComparable
    {
        public Dimension()
        {
            // Every dimension starts with the Code and Caption selection columns, in that order.
            SelectionColumns = new[] { CodeSelectionColumn, CaptionSelectionColumn };
        }

        public const string CodeSelectionColumn = "Code";

        public const string CaptionSelectionColumn = "Caption";

        public abstract Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue);

        public virtual string Caption { get; set; }

        public virtual string Name
        {
            // The name is derived from UniqueName through NameUtils.RemoveSquareBrackets. The
            // setter throws, so the name can only change through UniqueName.
            get => NameUtils.RemoveSquareBrackets(UniqueName);
            set => throw new NotImplementedException("Use UniqueName instead.");
        }

        public virtual string CaptionOrName
        {
            // Returns Caption when it is non-empty; otherwise returns Name.
            get
            {
                if (!string.IsNullOrEmpty(Caption))
                {
                    return Caption;
                }

                return Name;
            }
        }

        public IEnumerable<string> SelectionColumns { get; set; }

        public virtual Type DataSourceDataType { get; set; } = typeof(string);
        public virtual VariantType VariantType { get; set; } = VariantType.String;
        /// <summary>
        /// Of the properties declared here, only ControlType is marked for the class's opt-in JSON
        /// serialization.
        /// </summary>
        [JsonProperty]
        public ControlType ControlType { get; set; } = ControlType.Text;
        public string OriginalName { get; set; }

        public override object Clone()
        {
            var clone = (Dimension)base.Clone();
            clone.SelectionColumns = new List<string>(SelectionColumns);

            return clone;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            var dim = (Dimension)other;
            Caption = dim.Caption;
            SelectionColumns = new List<string>(dim.SelectionColumns);
            DataSourceDataType = dim.DataSourceDataType;
            VariantType = dim.VariantType;
        }

        /// <summary>
        /// Child unique names nest under this dimension's: parent "[Geo]" and child "Paris" give
        /// "[Geo].[Paris]". A null child name is rejected.
        /// </summary>
        public virtual string CreateChildUniqueName(object childName)
        {
            Contract.RequiresNotNull(childName, nameof(childName));
            return string.Format("{0}.[{1}]", UniqueName, childName);
        }

        public virtual bool CanCreateNonDataSourceMemberByDefault()
        {
            return false;
        }

        public override void SetCaptionOverride(string caption)
        {
            Caption = caption;
        }

        /// <summary>
        /// Caption gives Caption, Code gives Name, and any other type gives "Name - Caption", for
        /// example "Geo - Region".
        /// </summary>
        public virtual string Description (CaptionType captionType)
        {
            string desc = string.Empty;
            switch (captionType)
            {
                case CaptionType.Caption:
                    desc = Caption;
                    break;
                case CaptionType.Code:
                    desc = Name;
                    break;
                default:
                    desc = Name + " - " + Caption;
                    break;
            }
            
            return desc;
        }

        public virtual IEnumerable<Dimension> StorageDimensions ()
        {
            return new Dimension[] { this };
        }

        public virtual Dimension SelectionDimension()
        {
            return this;
        }

        /// <summary>
        /// A null or non-dimension object sorts before this one. Dimensions are otherwise ordered
        /// by a culture-sensitive comparison of their unique names.
        /// </summary>
        public int CompareTo(object obj)
        {
            Dimension thatDim = obj as Dimension;

            if (thatDim == null)
            {
                return 1;
            }
            else
            {
                return UniqueName.CompareTo(thatDim.UniqueName);
            }
        }

        /// <summary>
        /// Returns true when the candidate is an attribute whose parent is this dimension or is in
        /// the related list. It also returns true when the candidate is a data dimension in the
        /// related list. Every other candidate gives false.
        /// </summary>
        public bool HasOneToOneRelationshipWith(Dimension candidateDimension, IEnumerable<Dimension> allRelatedDimensions)
        {
            bool returnValue = false;
            var candidateAttributeDim = candidateDimension as AttributeDimension;

            if (candidateAttributeDim != null)
            {
                if (candidateAttributeDim.ParentDimension == this || allRelatedDimensions.Contains(candidateAttributeDim.ParentDimension))
                {
                    returnValue = true;
                }
            }

            var candidateDataDim = candidateDimension as DataDimension;

            if (candidateDataDim != null)
            {
                if (allRelatedDimensions.Contains(candidateDataDim))
                {
                    returnValue = true;
                }
            }

            return returnValue;
        }
    }
}
