/*
 * Serializable exception type with the usual message and inner-exception constructors; none of
 * them adds anything to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Olap.Schema.Modules
{
    [Serializable]
    public class ModuleNotFoundException : Exception
    {
        public ModuleNotFoundException()
        {
        }

        public ModuleNotFoundException(string message) : base(message)
        {
        }

        public ModuleNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ModuleNotFoundException(
          SerializationInfo info,
          StreamingContext context) : base(info, context)
        {
        }
    }
}
