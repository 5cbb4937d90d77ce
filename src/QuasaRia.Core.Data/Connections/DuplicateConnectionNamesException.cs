/*
 * Exception for connections and repositories that share a name. The main constructor builds a
 * message that lists the duplicate names, skipping null or blank ones and joining the rest with ",
 * ". The other constructors follow the standard exception pattern, including the protected one
 * used for serialization.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Data.Connections
{
    [Serializable]
    public class DuplicateConnectionNamesException : Exception
    {
        public DuplicateConnectionNamesException(IEnumerable<string> duplicateNames) : this("There are duplicate connection names found."
            + "  Connections and Repositories cannot have the same name."
                + "  Duplicate names: " + duplicateNames.JoinNonNullOrWhitespace(", ") + ".")
        {

        }
        public DuplicateConnectionNamesException(){}

        public DuplicateConnectionNamesException(string message) : base(message){}

        public DuplicateConnectionNamesException(string message, System.Exception inner) : base(message, inner){}

        protected DuplicateConnectionNamesException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context){}

    }
}
