/*
 * Wraps a playlist descriptor without adding anything, so its Type comes from the base class's
 * derivation from the descriptor's type name.
 */
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;

namespace QuasaRia.UI.WPF.ViewModels.Repository.Objects.Playlists
{
	public class PlaylistRepositoryObjectViewModel : RepositoryObjectViewModel
	{
		public PlaylistRepositoryObjectViewModel(RepositoryObjectDescriptorModel descriptor)
			: base(descriptor)
		{

		}
	}
}
