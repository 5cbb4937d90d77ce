/*
 * Exception that gathers one or more data source failures. Its message lists each failure's
 * message, and ToString adds each full exception after the base text. The public constructor
 * builds the message from the sequence before copying the sequence into a list. DatabaseExceptions
 * stays null when any other constructor is used, and ToString handles that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Data;

namespace QuasaRia.Core.Olap.Schema
{
    [Serializable]
    public class SchemaInterceptorException : Exception
    {
        public IEnumerable<DataSourceException> DatabaseExceptions { get; private set; }

        /// <summary>
        /// GenerateMessage runs on the sequence first, and the list copy is made afterwards, so the
        /// sequence is enumerated more than once.
        /// </summary>
        public SchemaInterceptorException(IEnumerable<DataSourceException> databaseExceptions) : this(GenerateMessage(databaseExceptions))
        {
            this.DatabaseExceptions = new List<DataSourceException>(databaseExceptions);
        }

        public SchemaInterceptorException()
        {
        }

        public SchemaInterceptorException(string message) : base(message)
        {
        }

        public SchemaInterceptorException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SchemaInterceptorException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }

        public override string ToString()
        {
            var tostring = base.ToString();
            // The header is written even when there are no inner exceptions, so the text always
            // ends with "Inner Exceptions:" at the least.
            tostring += Environment.NewLine + Environment.NewLine + "Inner Exceptions:";
            foreach (var exception in DatabaseExceptions ?? Enumerable.Empty<DataSourceException>())
            {
                tostring += Environment.NewLine + Environment.NewLine + exception;
            }

            return tostring;
        }

        private static string GenerateMessage(IEnumerable<DataSourceException> databaseExceptions)
        {
            var stringBuilder = "One or more database connections could not be used.";

            // With an empty sequence, the message is just the fixed first sentence.
            if (databaseExceptions.Any())
            {
                stringBuilder += "Reason: " + Environment.NewLine;
                // Example: failures with messages "timeout" and "login failed" give the fixed
                // sentence, then "Reason: ", a newline, then the two messages separated by a
                // newline.
                stringBuilder += databaseExceptions.Select(ex => ex.Message).JoinNonNullOrWhitespace(
                    Environment.NewLine);
            }

            return stringBuilder;
        }
    }
}
