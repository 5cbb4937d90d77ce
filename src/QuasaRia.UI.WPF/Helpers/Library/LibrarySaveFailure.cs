/*
 * Records why saving one library object failed: either an unsuccessful server result or a thrown
 * exception. Each constructor sets exactly one of the two and requires both of its arguments to be
 * non-null.
 */
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Library;
using System;

namespace QuasaRia.UI.WPF.Helpers.Library
{
    public class LibrarySaveFailure
    {
        public QuasaRiaServerApiResult<NullApiResult> ServerResult { get; }

        public ILibraryObject LibraryObject { get; }

        public Exception Exception { get; }

        /// <summary>
        /// Server errors take precedence. A failure built from an exception has a null
        /// ServerResult, so Error falls through to the exception message.
        /// </summary>
        public string Error => this.ServerResult?.Errors ?? this.Exception?.Message;

        public LibrarySaveFailure(ILibraryObject libraryObject, QuasaRiaServerApiResult<NullApiResult> serverResult)
        {
            Contract.RequiresNotNull(libraryObject, nameof(libraryObject));
            Contract.RequiresNotNull(serverResult, nameof(serverResult));

            this.LibraryObject = libraryObject;
            this.ServerResult = serverResult;
        }

        public LibrarySaveFailure(ILibraryObject libraryObject, Exception exception)
        {
            Contract.RequiresNotNull(libraryObject, nameof(libraryObject));
            Contract.RequiresNotNull(exception, nameof(exception));

            this.LibraryObject = libraryObject;
            this.Exception = exception;
        }
    }
}
