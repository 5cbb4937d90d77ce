/*
 * The base class for a row in the action-required lists. It wraps the repository object view model
 * that Create builds from a descriptor, and it exposes that object's id as a string and its
 * descriptor.
 */
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;

namespace QuasaRia.UI.WPF.ViewModels.Repository.ModifiedObjects
{
    public abstract class ActionRequiredRepositoryObjectViewModel : QuasaRiaViewModel
    {
        public RepositoryObjectViewModel RepositoryObject { get; private set; }

        public string Id { get { return RepositoryObject.Id.ToString(); } }

        public RepositoryObjectDescriptorModel Descriptor { get { return RepositoryObject.Descriptor; } }

        public ActionRequiredRepositoryObjectViewModel(RepositoryObjectDescriptorModel descriptor)
        {
            // Create throws for descriptor types it does not map, so no row can be built for such
            // descriptors.
            this.RepositoryObject = RepositoryObjectViewModel.Create(descriptor);
        }
    }
}
