/*
 * Reports a hierarchy error and can optionally carry the parent-child node it concerns.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Olap.Elements.Hierarchies {
    [Serializable]
    public class HierarchyException : Exception {
        /// <summary>
        /// Node stays null unless one of the constructors that take a node was used.
        /// </summary>
        public ParentChildNode Node { get; set; }

        public HierarchyException() {
        }

        public HierarchyException( string message ) : base( message ) {
        }

        public HierarchyException( string message, ParentChildNode node ) : base( message ) {
            this.Node = node;
        }

        public HierarchyException( string message, Exception inner ) : base( message, inner ) {
        }

        public HierarchyException( string message, Exception inner, ParentChildNode node ) : base( message, inner ) {
            this.Node = node;
        }

        /// <summary>
        /// This deserialization constructor restores only the base exception state, so Node is not
        /// read from the serialized data here.
        /// </summary>
        protected HierarchyException( SerializationInfo info, StreamingContext context ) : base( info, context ) {
        }
    }
}
