using QuasaRia.Core.Contracts;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Library;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.ObjectProperties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Library
{
    /// <summary>
    /// Repository property constants for <see cref="RepositoryLibraryObject" />.
    /// </summary>
    public class RepositoryLibraryObjectProperties
    {
        /// <summary>
        /// The required dimension property name.
        /// </summary>
        public const string RequiredDimension = "LibraryObject.RequiredDimension";

        /// <summary>
        /// The library object provider property name.
        /// </summary>
        public const string LibraryObjectProvider = "LibraryObject.LibraryObjectProvider";

        /// <summary>
        /// The type name of the library object.
        /// </summary>
        public const string Type = "LibraryObject.Type";
    }

    /// <summary>
    /// A wrapper around an <see cref="ILibraryObject"/> which adds repository tags.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RepositoryLibraryObject : IRepositoryObject, IHasId, INameable
    {
        /// <summary>
        /// Only the fields marked JsonProperty are serialized, because the class uses OptIn.
        /// </summary>
        [JsonProperty]
        readonly ILibraryObject wrappedObject;

        [JsonProperty]
        readonly LibraryObjectProvider libraryObjectProvider;

        /// <summary>
        /// Holds the full type name of the wrapped object, taken at construction.
        /// </summary>
        [JsonProperty]
        private string type;

        /// <summary>
        /// Gets the library object id.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid Id
        {
            // Falls back to Guid.Empty when there is no wrapped object, as after the parameterless
            // constructor.
            get
            {
                if (wrappedObject != null)
                {
                    return wrappedObject.Id;
                }
                return Guid.Empty;
            }
            // The setter ignores its value; Id always comes from the wrapped object.
            set
            {

            }
        }

        /// <summary>
        /// Gets the library object name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                return wrappedObject?.Name;
            }
            // The setter ignores its value; Name always comes from the wrapped object and is null
            // when there is none.
            set
            {

            }
        }

        /// <summary>
        /// Gets the wrapped object.
        /// </summary>
        /// <value>
        /// The wrapped object.
        /// </value>
        public ILibraryObject WrappedObject
        {
            get
            {
                return wrappedObject;
            }
        }

        /// <summary>
        /// Gets the type name of the library object.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [RepositoryProperty(RepositoryLibraryObjectProperties.Type)]
        public string Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Gets whether the <see cref="ILibraryObject"/> is in <see cref="LibraryObjectProvider.MyLibrary"/> or in <see cref="LibraryObjectProvider.Repository"/>.
        /// </summary>
        /// <value>
        /// The library object provider.
        /// </value>
        [RepositoryProperty(RepositoryLibraryObjectProperties.LibraryObjectProvider)]
        public LibraryObjectProvider LibraryObjectProvider
        {
            get
            {
                return libraryObjectProvider;
            }
        }

        /// <summary>
        /// Gets the dimension names which are required to use the tag.
        /// </summary>
        /// <value>
        /// The required dimensions.
        /// </value>
        [EnumerableRepositoryProperty(RepositoryLibraryObjectProperties.RequiredDimension)]
        public IEnumerable<string> RequiredDimensions
        {
            get
            {
                // Gives an empty sequence when nothing is wrapped, so the repository property
                // never reads null.
                if (wrappedObject != null)
                {
                    return wrappedObject.RequiredDimensions;
                }
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryLibraryObject" /> class.
        /// </summary>
        /// <param name="wrappedObject">The wrapped library object.</param>
        /// <param name="libraryObjectProvider">The library object provider.</param>
        public RepositoryLibraryObject(ILibraryObject wrappedObject, LibraryObjectProvider libraryObjectProvider)
        {
            this.wrappedObject = wrappedObject;
            this.libraryObjectProvider = libraryObjectProvider;
            // Throws NullReferenceException when wrappedObject is null, so this constructor needs
            // a non-null object.
            type = wrappedObject.GetType().FullName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryLibraryObject" /> class.
        /// </summary>
        public RepositoryLibraryObject()
        {

        }
    }
}
