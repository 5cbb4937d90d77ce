/*
 * Exposes one variable member that carries an as-of date. Initialize must run first to create that
 * single member, and UpdateAsOfDate then writes the date onto it.
 */
using System;
using System.Linq;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Variables
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class AsOfDateVariableDimension : VariableDimension
    {
        /// <summary>
        /// Recomputed on each read as 1500 days past today, so the value moves forward with the
        /// current date.
        /// </summary>
        public static DateTime UndefinedAsOfDate => DateTime.Today.AddDays(1500);

        public AsOfDateVariableDimension()
        {
            UniqueName = "[AsOfDate]";
            Caption = "As Of Date";
        }

        public void Initialize()
        {
            var dateMember = new AsOfDateVariableMember();
            dateMember.UniqueName = CreateChildUniqueName("<AsOfDate>");
            dateMember.Dimension = this;

            // Replaces any existing members with this one date member.
            SetMembers(new[] { dateMember });
        }

        public void UpdateAsOfDate(DateTime asOfDate)
        {
            // Without a prior Initialize, Members is empty and the update silently does nothing; a
            // first member of any other type makes the cast throw.
            var dateMember = (AsOfDateVariableMember)Members.FirstOrDefault();
            if (dateMember != null)
            {
                dateMember.AsOfDate = asOfDate;
            }
        }
    }
}
