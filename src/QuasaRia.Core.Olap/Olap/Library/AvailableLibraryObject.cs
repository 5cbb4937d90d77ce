using QuasaRia.Core.Contracts;
using QuasaRia.Core.Library;
using System;

namespace QuasaRia.Core.Olap.Library
{
    /// <summary>
    /// A library object which is available to be used in a report, together with its subscription.
    /// </summary>
    public class AvailableLibraryObject
    {
        /// <summary>
        /// Gets or sets the subscription associated with what has been instantiated.
        /// </summary>
        /// <value>
        /// The subscription.
        /// </value>
        public LibrarySubscription Subscription { get; private set; }

        /// <summary>
        /// Gets or sets the library object.
        /// </summary>
        /// <value>
        /// The library object.
        /// </value>
        public ILibraryObject LibraryObject { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AvailableLibraryObject" /> class.
        /// </summary>
        /// <param name="libraryObject">The library object.</param>
        /// <param name="libraryObjectProvider">The library object provider.</param>
        public AvailableLibraryObject(ILibraryObject libraryObject, LibraryObjectProvider libraryObjectProvider)
        {
            // Ties a library object to a subscription made from its Id and the given provider.
            Contract.RequiresNotNull(libraryObject, nameof(libraryObject));
            // Unknown is also what GetLibraryObjectProviders returns for an untagged type, so it
            // is rejected here.
            Contract.Requires<ArgumentException>(libraryObjectProvider != LibraryObjectProvider.Unknown, "Library Provider cannot be 'Unknown'");
            Subscription = new LibrarySubscription(libraryObject.Id, libraryObjectProvider);
            LibraryObject = libraryObject;
        }
    }
}
