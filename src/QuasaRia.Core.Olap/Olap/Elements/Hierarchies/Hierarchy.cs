/*
 * Models an abstract OLAP hierarchy. Its caption and name are both derived from its unique name,
 * and it carries expand/collapse and parent-first settings that are persisted through opt-in JSON.
 * Subclasses supply dimension lookup, non-persistable reset and created-dimension updates. The
 * obsolete per-row record keeps an expanded flag for a tuple. It converts itself into runtime
 * parent-child data by finding the hierarchy node, either by its stored node id or by the tuple's
 * member for the hierarchy's dimension.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Hierarchies {
    /// <summary>
    /// Represents a hierarchy for the Olap API.
    /// </summary>
    [JsonObject( MemberSerialization.OptIn ), DebuggerDisplay( "UniqueName = {UniqueName}" )]
    public abstract class Hierarchy : OlapElement, ICloneable, INameable {
        /// <summary>
        /// Include forces a false value to be written. If it were omitted, deserialization would
        /// leave the field at its initializer value of true.
        /// </summary>
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.Include )] protected bool expandCollapseEnabled = true;
        /// <summary>
        /// Include writes the enum even when it holds its default value, so a saved default is
        /// restored explicitly.
        /// </summary>
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.Include )]
        protected DefaultExpandCollapseBehavior defaultExpandCollapseBehavior;
        [JsonProperty]
        protected bool parentFirst;

        /// <summary>
        /// The unique name starts as an empty string rather than null. Caption and Name therefore
        /// go through NameUtils.ToName instead of returning null.
        /// </summary>
        public Hierarchy() : base() {
            this.UniqueName = String.Empty;
        }

        /// <summary>
        /// Caption is not stored separately. It is recomputed from UniqueName on each read, and it
        /// is null only while UniqueName is null.
        /// </summary>
        public string Caption {
            get {
                return this.UniqueName == null ? null : NameUtils.ToName(this.UniqueName);
            }
        }

        /// <summary>
        /// Name for the element.
        /// </summary>
        public virtual string Name {
            // This uses the same derivation as Caption. It is virtual, so subclasses may derive
            // the name differently.
            get {
                return this.UniqueName == null ? null : NameUtils.ToName(this.UniqueName);
            }
            set {
                // The name can only change through UniqueName, so any assignment here throws.
                throw new NotImplementedException("Use UniqueName instead.");
            }
        }

        public override object Clone() {
            return (Hierarchy) base.Clone();
        }

        /// <summary>
        /// This is intentionally empty. A hierarchy's caption comes from UniqueName, so caption
        /// overrides are ignored.
        /// </summary>
        public override void SetCaptionOverride(string caption) {

        }

        public DefaultExpandCollapseBehavior DefaultExpandCollapseBehavior {
            get {
                return this.defaultExpandCollapseBehavior;
            }
            set {
                this.defaultExpandCollapseBehavior = value;
            }
        }

        public bool ExpandCollapseEnabled {
            get {
                return this.expandCollapseEnabled;
            }
            set {
                this.expandCollapseEnabled = value;
            }
        }

        public bool ParentFirst {
            get {
                return this.parentFirst;
            }
            set {
                this.parentFirst = value;
            }
        }

        public abstract bool ResetNonPersistables(ResetNonPersistablesEventArgs args);
        public abstract Dimension GetDimension();
        public abstract bool UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions) where T : IQuasaRiaCreatedDimension;

        /// <summary>
        /// A non-null child name is required. The result is the name passed through
        /// NameUtils.EnsureSquareBrackets. Subclasses can override this to build different child
        /// unique names.
        /// </summary>
        public virtual string CreateChildUniqueName(string childName) {
            Contract.RequiresNotNull(childName, "childName");
            return NameUtils.EnsureSquareBrackets(childName);
        }
    }

    /// <summary>
    /// Contains data about a parent child node for a specific row of data.
    /// Specifically, it contains whether or not its hierarchy is expanded (collapsed)
    /// for this row.
    /// </summary>
    [JsonObject( MemberSerialization.OptIn )]
    [Obsolete( "Use ParentChildHierarchyRuntimeData instead." )]
    public class HierarchyDataByRow {
        /// <summary>
        /// Guid.Empty means no node id was recorded. Include writes the empty id too, so the
        /// member-based lookup path can be detected after loading.
        /// </summary>
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.Include )]
        protected Guid nodeId = Guid.Empty;

        public HierarchyDataByRow() {

        }

        [JsonProperty]
        public bool IsExpandCollapse { get; set; }

        [JsonProperty]
        public bool Expanded { get; set; }

        [JsonProperty]
        public OlapTuple Tuple { get; private set; }

        /// <summary>
        /// This returns null when no hierarchy node matches, and logs the case instead of throwing.
        /// Only Expanded is carried into the result; IsExpandCollapse is not.
        /// </summary>
        public Olap.Reports.Results.Grouping.ParentChildHierarchyRuntimeData ToParentChildHiearchyData(ParentChildHierarchy hierarchy) {
            Olap.Reports.Results.Grouping.ParentChildHierarchyRuntimeData data = null;
            // OfType keeps only the Member items of the tuple, so other tuple elements take no
            // part in the member lookup.
            var typedTuple = new TypedOlapTuple<Member>( this.Tuple.OfType<Member>() );
            Member member = typedTuple.Member( hierarchy.Dimension );
            ParentChildNode node;
            // With no stored id, the node is found from the tuple's member for the hierarchy's
            // dimension. A tuple without such a member yields a null node.
            if( this.nodeId == Guid.Empty ) {
                node = (member == null) ? null : hierarchy.GetNode( member );
            }
            else {
                // A stored id takes precedence. The member is then used only in the log message.
                node = hierarchy.GetNode( this.nodeId );
            }
            if( node == null ) {
                // A missing node is logged at debug level together with the tuple and member name,
                // and data stays null.
                IocContainer.Instance.Get<Core.Logging.IOldLogger>().Debug<HierarchyDataByRow>( string.Format( "Could not upgrade hierarchy expansion info for tuple: {0}.  Could not find hierarchy node for member: {1}", typedTuple, member?.UniqueName ), null );
            }
            else {
                data = new Olap.Reports.Results.Grouping.ParentChildHierarchyRuntimeData( typedTuple, hierarchy.Dimension, node, 0, 0 ) {
                    Expanded = this.Expanded
                };
            }
            return data;
        }
    }
}
