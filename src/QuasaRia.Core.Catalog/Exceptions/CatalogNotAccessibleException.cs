/*
 * Exception raised when the catalog cannot be reached. The parameterless and inner-only
 * constructors fall back to a fixed default message, and the protected constructor supports
 * runtime serialization.
 */
using System;
using System.Runtime.Serialization;
namespace QuasaRia.Core.Catalog.Exceptions
{
    [Serializable]
    public class CatalogNotAccessibleException:Exception
    {
        /// <summary>
        /// No constructor sets this, so it stays null unless the thrower assigns it afterwards.
        /// </summary>
        public string CatalogFilePath { get; set; }
        private const string DefaultMessage = "The catalog is not accessible at this time.";

        public CatalogNotAccessibleException() : this(DefaultMessage)
        {
        }

        public CatalogNotAccessibleException(Exception inner) : this (DefaultMessage,inner)
        {
        }

        public CatalogNotAccessibleException(string message) : base(message)
        {
        }

        public CatalogNotAccessibleException(string message, Exception inner) : base(message, inner)
        {
        }

        protected CatalogNotAccessibleException(SerializationInfo info, StreamingContext context): base(info, context)
        {
        }
    }
}
