/*
 * Wraps a data-access failure in a QuasaRiaException that also carries the data source name, a
 * distinct list of provider error texts and a coarse error code. Only the DbException constructor
 * fills Errors and ErrorCode, and only when the exception is a SqlException. Every other path
 * leaves Errors empty and ErrorCode at Unknown. When collected errors exist, ErrorText shows them
 * in place of Message and ToString shows them beside it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Data
{
    [Serializable]
    public class DataSourceException : QuasaRiaException
    {
        private const string DefaultErrorMessage = "Data retrieval error.";

        public enum DataSourceErrorCode
        {
            Unknown = 0,
            InvalidObject = 1,
            InvalidColumn = 2
        }

        public DataSourceErrorCode ErrorCode { get; private set; }

        public string DataSourceName { get; private set; }

        /// <summary>
        /// Starts empty so the Any() checks below never see null; only the DbException constructor
        /// replaces it.
        /// </summary>
        public IEnumerable<string> Errors { get; } = Enumerable.Empty<string>();

        public DataSourceException(DbException exception, string dataSourceName)
            : base(DefaultErrorMessage, exception)
        {
            DataSourceName = dataSourceName;
            if (exception is SqlException ex)
            {
                var errors = new List<string>();
                foreach (var error in ex.Errors)
                {
                    // Strips the type-name prefix that SqlError.ToString puts before each message,
                    // leaving the message text.
                    errors.Add(error.ToString().Replace("System.Data.SqlClient.SqlError: ", string.Empty));
                }

                // Distinct runs lazily over the list each time Errors is enumerated, keeping the
                // first of identical texts.
                Errors = errors.Distinct();

                // Only the first error's number (SqlException.Number) picks the code, even when
                // the collection holds several errors.
                switch (ex.Number)
                {
                    case 207:
                        ErrorCode = DataSourceErrorCode.InvalidColumn;
                        break;
                    case 208:
                        ErrorCode = DataSourceErrorCode.InvalidObject;
                        break;
                    default:
                        ErrorCode = DataSourceErrorCode.Unknown;
                        break;
                }
            }
        }

        public DataSourceException(Exception exception, string dataSourceName)
            : base(DefaultErrorMessage, exception)
        {
            DataSourceName = dataSourceName;
        }

        protected DataSourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public DataSourceException(string message, string dataSourceName)
            : base(message)
        {
            DataSourceName = dataSourceName;
        }

        public DataSourceException(string message, string dataSourceName, Exception inner)
            : base(message, inner)
        {
            DataSourceName = dataSourceName;
        }

        public DataSourceException()
        { }

        /// <summary>
        /// Joins the collected errors with the given separator, or falls back to Message when there
        /// are none.
        /// </summary>
        public string ErrorText(string separator)
        {
            var mssg = this.Message;
            if (Errors.Any())
            {
                mssg = Errors.JoinNonNullOrWhitespace(separator);
            }
            return mssg;
        }

        public override string ToString()
        {
            var mssg = this.Message;
            if (!string.IsNullOrWhiteSpace(DataSourceName))
            {
                mssg += Environment.NewLine + Environment.NewLine + $"Data Source Name: {DataSourceName}";
            }
            if (Errors.Any())
            {
                mssg += Environment.NewLine + Environment.NewLine + "Errors: " + Environment.NewLine;
                mssg += Errors.JoinNonNullOrWhitespace(Environment.NewLine);
            }

            // Added after the data-source name and errors, so those lead the text and whatever the
            // base class prints follows.
            mssg += Environment.NewLine + base.ToString();

            return mssg;
        }
    }
}
