using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.ERP.Generic.Hierarchies
{
    /// <summary>
    /// When using the bill of material wizard, if invalid parts are included then this exception can be thrown during the operation.
    /// </summary>
    [Serializable]
    public class BillOfMaterialsInvalidPartException : Exception
    {
        /// <summary>
        /// Raised when a bill of materials includes invalid parts.
        /// </summary>
        public BillOfMaterialsInvalidPartException()
        {
        }
        public BillOfMaterialsInvalidPartException(string message) : base(message)
        {
        }
        public BillOfMaterialsInvalidPartException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor, so the exception can cross serialization boundaries.
        /// </summary>
        protected BillOfMaterialsInvalidPartException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
        }
    }
}
