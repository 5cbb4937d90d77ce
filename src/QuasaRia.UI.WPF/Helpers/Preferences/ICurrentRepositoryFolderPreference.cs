/*
 * Keeps one current repository folder for each CurrentFolderKey, read through GetCurrentFolder and
 * written through SetCurrentFolder. The preference is itself an IRepositoryObject.
 */
using QuasaRia.Core;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Repository;
using RepositoryFolderModel = QuasaRia.Core.ApiClient.Models.Folders.RepositoryFolderModel;

namespace QuasaRia.UI.WPF.Helpers.Preferences
{
    public enum CurrentFolderKey
    {
        Reports,
        Templates,
        RegressionTests,
        Solutions,
    }

    public interface ICurrentRepositoryFolderPreference : IRepositoryObject
    {
        RepositoryFolderModel GetCurrentFolder(CurrentFolderKey key);
        void SetCurrentFolder(CurrentFolderKey key, RepositoryFolderModel currentFolder);
    }
}
