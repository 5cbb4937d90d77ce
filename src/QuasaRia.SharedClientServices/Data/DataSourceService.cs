using System.Collections.Generic;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;

namespace QuasaRia.SharedClientServices.Data
{
    public static class DataSourceService
    {
        /// <summary>
        /// The data sources kept in the repository's data sources folder that the user can see;
        /// objects that do not read back as a data source are skipped.
        /// </summary>
        public static ICollection<DataSource> GetAll(IQuasaRiaRepository repository, IRepositoryUser user)
        {
            var result = new List<DataSource>();
            var folder = repository.Folders.GetSpecialFolder(FolderType.DataSources);

            foreach (var descriptor in repository.Folders.ListContents(folder.Id.ToString(), user).RepositoryObjects)
            {
                var dataSource = repository.RepositoryObjects.Deserialize<DataSource>(descriptor.Id.ToString(), descriptor.Name, descriptor.SerializedObject, out _);
                if (dataSource != null)
                {
                    result.Add(dataSource);
                }
            }

            return result;
        }
    }
}
