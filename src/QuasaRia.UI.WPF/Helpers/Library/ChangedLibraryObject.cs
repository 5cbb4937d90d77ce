/*
 * Pairs a library object as it was first tracked with its current edited state, both required to
 * be non-null. It adds a settable subscription choice the user makes for that pair.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Library;

namespace QuasaRia.UI.WPF.Helpers.Library
{
    public class ChangedLibraryObject
    {
        public ILibraryObject OriginalObject { get; private set; }
        public ILibraryObject ChangedObject { get; private set; }

        public SubscriptionOption SubscriptionOption { get; set; }

        public ChangedLibraryObject(ILibraryObject originalObject, ILibraryObject changedObject)
        {
            Contract.RequiresNotNull(originalObject, nameof(originalObject));
            Contract.RequiresNotNull(changedObject, nameof(changedObject));

            this.OriginalObject = originalObject;
            this.ChangedObject = changedObject;
        }
    }
}
