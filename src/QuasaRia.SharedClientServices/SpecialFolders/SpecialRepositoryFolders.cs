/*
 * Caches the special repository folders the server reports for each folder type. Initialize
 * empties the cache and fetches every non-normal type at once; later calls serve cached types and
 * request only types not yet asked for, all under one lock.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.ApiClient.Folders;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.Repository.Folders;
using Microsoft.Extensions.Logging;

namespace QuasaRia.SharedClientServices.SpecialFolders
{
	public class SpecialRepositoryFolders
	{
		private readonly QuasaRiaServerFolderApi folderApi;
		private readonly ILogger<SpecialRepositoryFolders> logger;

		/// <summary>
		/// Folders found so far, keyed by their type.
		/// </summary>
		private Dictionary<FolderType, RepositoryFolderModel> specialFolders = new Dictionary<FolderType, RepositoryFolderModel>();
		/// <summary>
		/// Types already requested successfully, whether or not the server returned a folder for
		/// them; this stops repeat requests for types that have none.
		/// </summary>
		private Dictionary<FolderType, bool> specialFolderRetrieved = new Dictionary<FolderType, bool>();
		private readonly object syncRoot = new object();

		public SpecialRepositoryFolders(QuasaRiaServerFolderApi quasaRiaServerFolderApi, ILogger<SpecialRepositoryFolders> logger)
		{
			this.folderApi = quasaRiaServerFolderApi;
			this.logger = logger;
		}

		/// <summary>
		/// Forgets the folders of the user signed in before and fetches this user's special folders.
		/// </summary>
		public void Initialize()
		{
			lock (this.syncRoot)
			{
				this.specialFolders.Clear();
				this.specialFolderRetrieved.Clear();
			}

			// One request for every FolderType value except NormalFolder, made after the lock
			// above is released.
			this.SpecialFolders(System.Enum.GetValues(typeof(FolderType)).Cast<FolderType>().Where(ft => ft != FolderType.NormalFolder).ToList());
		}

		public IEnumerable<RepositoryFolderModel> SpecialFolders(IEnumerable<FolderType> folderTypes)
		{
			List<RepositoryFolderModel> foundFolders = new List<RepositoryFolderModel>();
			lock (this.syncRoot)
            {
                List<FolderType> toRequest = new List<FolderType>();
                foreach (FolderType ft in folderTypes)
                {
                    // A type requested before but with no folder adds nothing and is not asked for
                    // again.
                    if (this.specialFolderRetrieved.ContainsKey(ft))
                    {
                        // Previously requested
                        if (this.specialFolders.TryGetValue(ft, out RepositoryFolderModel specialFolder))
                        {
                            foundFolders.Add(specialFolder);
                        }
                    }
                    else
                    {
                        toRequest.Add(ft);
                    }
                }

                // Do we need to request any types from the server?
                if (toRequest.Any())
                {
                    // The server call is made while the lock is held, so concurrent callers wait
                    // for it.
                    var response = folderApi.GetSpecialFolders(toRequest);
                    if (response.ResultOk && response.Result != null)
                    {
                        foreach (RepositoryFolderModel folder in response.Result)
                        {
                            if (folder != null)
                            {
                                // Each non-null folder is stored under its own FolderType, as the
                                // server reports it.
                                this.specialFolders[folder.FolderType] = folder;
                                foundFolders.Add(folder);
                            }
                        }

                        // We requested them, but do not assume we'll get a value
                        toRequest.ForEach(ft => this.specialFolderRetrieved[ft] = true);
                    }
                    else
                    {
                        // On failure no type is marked as retrieved, so the next call asks the
                        // server again.
                        string errMsg = response.GetErrorMessage("Unknown cause");
                        this.logger.LogError("An unexpected error occurred while retrieving the special folders: {ApiResultErrorMsg}", errMsg);
                    }
                }

                var folderTypesList = folderTypes.ToList();
                // Orders results by where their type first appears in the request; e.g. asking for
                // types X then Y when the server returns Y first still yields X, Y.
                return foundFolders.OrderBy(f => folderTypesList.IndexOf(f.FolderType));
            }
        }

		public RepositoryFolderModel SpecialFolder(FolderType folderType)
		{
			var specialFolders = this.SpecialFolders(new FolderType[] { folderType });
			if (specialFolders == null)
            {
				return null;
            }
			// Returns null when no folder of that type is known.
			return specialFolders.FirstOrDefault(f => f.FolderType == folderType);
		}
	}
}
