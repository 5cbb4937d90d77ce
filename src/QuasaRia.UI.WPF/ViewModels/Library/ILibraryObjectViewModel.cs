/*
 * Exposes a library object with its Guid id and name, plus subscription state.
 * SubscriptionStatusChanged is read-only, IsSubscribedFromLibrary is settable, and
 * RegenerateLibraryObjectId requests a new id.
 */
using QuasaRia.Core.Olap.Library;
using System;

namespace QuasaRia.UI.WPF.ViewModels.Library
{
    public interface ILibraryObjectViewModel
    {
        Guid Id { get; }
        string Name { get; }
        bool IsSubscribedFromLibrary { get; set; }
        bool SubscriptionStatusChanged { get; }

        ILibraryObject LibraryObject { get; }
        void RegenerateLibraryObjectId();
    }
}
