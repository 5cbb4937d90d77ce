/*
 * Defines the engine's base exception and a warning-level exception for a report column missing
 * from the schema. The second exception formats its message from the catalog table, column and
 * schema identifier, keeps those three values as properties, and repeats them in ToString.
 */
using System;
using System.Runtime.Serialization;
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Reports.Olap.Columns;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Engine
{
    /// <summary>
    /// Base exception class for this assembly
    /// </summary>
    [Serializable]
    public class ReportEngineException : Exception
    {
        public ReportEngineException()
        {
        }

        public ReportEngineException(string message)
            : base(message)
        {
        }

        public ReportEngineException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ReportEngineException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown when a column required for the report to run is missing from the schema.
    /// </summary>
    [Serializable]
    public class RequiredColumnNotFoundException : QuasaRiaException
    {
        /// <summary>
        /// The constructor copies this into the inherited ExceptionSeverityLevel, so this failure
        /// is reported at warning level rather than the base default.
        /// </summary>
        private const LogLevel SeverityLevel = LogLevel.Warning;
        public ISchemaIdentifier SchemaIdentifier { get; private set; }
        public string CatalogTableName { get; private set; }
        public string ColumnName { get; private set; }

        /// <summary>
        /// The message is formatted in the base call before the contract checks run, so a null or
        /// empty argument is still rejected, just after formatting.
        /// </summary>
        public RequiredColumnNotFoundException
        (
            ISchemaIdentifier identifier,
            string catalogTableName,
            string columnName)
            : base(String.Format("A required column was not found in the database.  You may want to check the report is valid for the ERP version.  " +
                                 "Catalog table: '{0}', Column name: '{1}', Schema: '{2}'.", catalogTableName, columnName, identifier))
        {
            Contract.RequiresNotNull(identifier, "identifier");
            Contract.RequiresNotNullOrEmpty(catalogTableName, "catalogTableName");
            Contract.RequiresNotNullOrEmpty(columnName, "columnName");

            // Properties are assigned only after all three checks pass, so a constructed instance
            // always carries non-empty table and column names.
            ExceptionSeverityLevel = SeverityLevel;
            SchemaIdentifier = identifier;
            CatalogTableName = catalogTableName;
            ColumnName = columnName;
        }

        protected RequiredColumnNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override string ToString()
        {
            // Appends the schema identifier, table name and column name after the base text, each
            // on its own line.
            return (base.ToString() + Environment.NewLine + SchemaIdentifier.ToString() + Environment.NewLine +
                    "Catalog table name: " + CatalogTableName + Environment.NewLine +
                    "Column name: " + ColumnName);
        }
    }
}
