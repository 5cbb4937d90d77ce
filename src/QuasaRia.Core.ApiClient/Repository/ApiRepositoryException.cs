/*
 * Represents a failed call to the server API as a repository exception. It keeps the HTTP status
 * code, the server's error text, the media type, and flags for whether login is needed and whether
 * the server returned the expected type. ApiProvider.Execute builds it with the six-argument
 * constructor, and Message folds those details into the text that gets reported.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Net;
using QuasaRia.Core.Repository;
using Microsoft.Extensions.Logging;


namespace QuasaRia.Core.ApiClient.Repository
{
    [Serializable]
    public class ApiRepositoryException : RepositoryException
    {
        public HttpStatusCode HttpStatusCode { get; private set; }

        public string Errors { get; private set; }

        /// <summary>
        /// Treats null, empty and whitespace-only error text as having no errors, so Message never
        /// adds a blank error line.
        /// </summary>
        public bool HasErrors
        {
            get { return !string.IsNullOrWhiteSpace(Errors); }
        }

        public string MediaType { get; private set; }

        /// <summary>
        /// Only status 502 (BadGateway) counts as the server not running.
        /// </summary>
        public bool ServerNotRunning
        {
            get { return HttpStatusCode == HttpStatusCode.BadGateway; }
        }

        public bool RequiresLogin { get; private set; }

        public bool ServerReturnedExpectedType { get; private set; }

        /// <summary>
        /// Chains through the message-only constructor, so this exception is also raised at
        /// LogLevel.Warning before its properties are filled in.
        /// </summary>
        public ApiRepositoryException(string message, HttpStatusCode httpStatusCode, string errors, string mediaType, bool requiresLogin, bool serverReturnedExpectedType)
            : this(message)
        {
            HttpStatusCode = httpStatusCode;
            Errors = errors;
            MediaType = mediaType;
            RequiresLogin = requiresLogin;
            ServerReturnedExpectedType = serverReturnedExpectedType;
        }

        public ApiRepositoryException()
        {
        }

        public ApiRepositoryException(string message)
            : base(message, null, LogLevel.Warning)
        {
        }

        public ApiRepositoryException(string message, Exception inner)
            : base(message, inner, LogLevel.Warning)
        {
        }

        protected ApiRepositoryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Builds the text from the base message, then the status code, then the optional error and
        /// login lines. For example, a base message of "RepositoryFolders.Get" with status
        /// NotFound, no errors and RequiresLogin false gives "RepositoryFolders.Get", then "Status
        /// Code: NotFound", each on its own line.
        /// </summary>
        public override string Message
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(base.Message);
                sb.AppendLine(string.Format("Status Code: {0}", HttpStatusCode));

                if (HasErrors == true)
                    sb.AppendLine(Errors);

                if (RequiresLogin == true)
                    sb.AppendLine("User requires Login.");

                return sb.ToString();
            }
        }
    }
}
