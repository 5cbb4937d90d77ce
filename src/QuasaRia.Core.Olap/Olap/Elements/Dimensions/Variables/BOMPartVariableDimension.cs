/*
 * Holds a variable tied to a part data dimension, with exactly one variable member. The unique
 * name is derived from the part dimension's unique name and the caption is read from it, so
 * setters for both are ignored. Setting VariableMember reparents the member and makes it the only
 * member. ResetNonPersistables re-resolves the part dimension after the base class resets the
 * members.
 */
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Variables
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class BOMPartVariableDimension : VariableDimension
    {
        [JsonProperty]
        protected BOMPartVariableMember variableMember;
        [JsonProperty]
        protected DataDimension partDimension;

        public BOMPartVariableMember VariableMember
        {
            get => variableMember;
            set
            {
                variableMember = value;
                if (variableMember != null)
                {
                    // The member is reparented before it is stored as the single member, so it
                    // reports this dimension. A null assignment leaves the previous Members list
                    // in place.
                    variableMember.Dimension = this;
                    SetMembers(new System.Collections.Generic.List<IVariableMember>
                    {
                        variableMember
                    });
                }
            }
        }

        public DataDimension PartDimension
        {
            get => partDimension;
            set
            {
                partDimension = value;
                // Pushes the derived name into the base storage each time the part dimension
                // changes.
                base.UniqueName = UniqueName;
            }
        }

        public override string UniqueName
        {
            // With a null part dimension the interpolation yields just "_BoMVariable".
            get => $"{partDimension?.UniqueName.RemoveSquareBrackets()}_BoMVariable"; 
            set { }  // ignore setter; this is automatically generated and should not be manually set
        }

        public override string Caption
        {
            // Reads straight through to the part dimension, so PartDimension must be set before
            // Caption is read.
            get { return partDimension.Caption; }
            set { }  // ignore setter; this is automatically generated and should not be manually set
        }

        public override object Clone()
        {
            // A shallow copy: the clone shares partDimension and skips the base Clone's member
            // loop; the setter then installs a cloned member parented to the clone.
            var result = (BOMPartVariableDimension)this.MemberwiseClone();
            result.VariableMember = (BOMPartVariableMember)VariableMember?.Clone();
            return result;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            if (other is BOMPartVariableDimension otherBomPartVariableDimension)
            {
                PartDimension = otherBomPartVariableDimension.PartDimension;
                // The other dimension's member instance is assigned without cloning, so the setter
                // reparents that shared object to this dimension.
                VariableMember = otherBomPartVariableDimension.VariableMember;
            }
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            var result = base.ResetNonPersistables(args);

            // The cast fails for any argument type other than OlapResetNonPersistablesEventArgs.
            var olapArgs = (OlapResetNonPersistablesEventArgs)args;

            var dimension = olapArgs.GetDimension(partDimension);
            if (dimension == null)
            {
                olapArgs.AddValidationMessage($"Cannot find dimension {partDimension.UniqueName} in cube {olapArgs.Report.CubeUniqueName}.", ValidationLevel.Error);
                // A missing dimension makes the whole reset fail, even when the member reset
                // succeeded.
                result = false;
            }
            else
            {
                // Replaces the deserialized reference with the cube's own dimension instance.
                partDimension = (DataDimension)dimension;
            }

            return result;
        }
    }
}
