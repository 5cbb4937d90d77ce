/*
 * Carries an OLAP report and security info through the reset of non-persistable state. It also
 * holds a caller-settable flag for keeping variable members and a list that collects library
 * objects updated during the reset. Its helpers look dimensions and members up again in the
 * report's schema within the report's cube, passing WhitespaceDimension members through untouched.
 */
namespace QuasaRia.Core.Olap.Reports.Serialization
{
    using System.Collections.Generic;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using QuasaRia.Core.Olap.Elements.Members;
    using QuasaRia.Core.Olap.Library;
    using QuasaRia.Core.Reports.Olap;
    using QuasaRia.Core.Security.SecurityInfo;
    using QuasaRia.Core.Serialization.Reports;
    using QuasaRia.Core.Olap.Elements.Members.Data;

    public class OlapResetNonPersistablesEventArgs : ResetNonPersistablesEventArgs
    {
        /// <summary>
        /// Created empty and handed out by reference, so every holder of these args adds to this
        /// same list.
        /// </summary>
        private List<ILibraryObject> updatedLibraryObjects = new List<ILibraryObject>();

        public OlapResetNonPersistablesEventArgs(OlapReport report, ISecurityInfo securityInfo) : base(report, securityInfo)
        {
            // The base constructor runs before this check.
            Contract.RequiresNotNull(report, "report");
            this.Report = report;
        }

        public OlapReport Report { get; private set; }

        public bool PreserveVariableMembers { get; set; }

        public List<ILibraryObject> UpdatedLibraryObjects
        {
            get
            {
                return this.updatedLibraryObjects;
            }
        }

        // Helper methods
        public Dimension GetDimension(Dimension dim)
        {
            // Returns the argument itself when it is null, has a null or empty unique name, or is
            // a WhitespaceDimension. Otherwise it returns the schema lookup result.
            var dimension = dim;
            if (dim != null && !string.IsNullOrEmpty(dim.UniqueName)
                && !(dim is WhitespaceDimension))
            {
                dimension = this.Report.Schema.GetDimension(this.Report.CubeUniqueName, dim.UniqueName);
            }

            return dimension;
        }

        public Member GetMember(Member mem, bool canCreateNonDatabaseMember)
        {
            // The member must not be null, since its Dimension is read first.
            if (mem.Dimension is WhitespaceDimension)
            {
                return mem;
            }

            return this.Report.Schema.GetMember(this.Report.CubeUniqueName, mem.UniqueName, canCreateNonDatabaseMember);
        }

        public Member GetMemberByCode(Dimension dim, Variant codeValue, bool canCreateNonDatabaseMember)
        {
            return this.Report.Schema.GetMemberByCode(this.Report.CubeUniqueName, dim, codeValue, canCreateNonDatabaseMember);
        }
    }
}
