/*
 * Builds the report selector tree for the current user. It loads OLAP report descriptors (cached
 * for 30 seconds), all repository folders and the user's popular reports in parallel. It then
 * drops the repository root and the Root-type folder below it, keeps only reports that sit under a
 * Reports, UserReports or UserData special folder, and keeps only folders that lie on a kept
 * report's path to the top. The remaining items become view models linked into a parent/children
 * tree, favourites are flagged, and up to five recently opened reports are picked. The pruning
 * steps must run in that order, because each relies on the folder and report sets the previous one
 * leaves.
 */
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.SharedClientServices.Cache;
using QuasaRia.SharedClientServices.PopularUserReports;
using QuasaRia.SharedClientServices.SpecialFolders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace QuasaRia.SharedClientServices.ReportSelector
{
    public class ReportAndFolderService
    {
        private readonly IQuasaRiaRepository repository;
        private readonly SpecialRepositoryFolders specialRepositoryFolders;
        private readonly IPopularUserReportsClientService popularUserReportsService;
        private readonly UserCache userCache;

        public ReportAndFolderService(IQuasaRiaRepository repository, SpecialRepositoryFolders specialRepositoryFolders, IPopularUserReportsClientService popularUserReportsService, UserCache userCache)
        {
            this.repository = repository;
            this.specialRepositoryFolders = specialRepositoryFolders;
            this.popularUserReportsService = popularUserReportsService;
            this.userCache = userCache;
        }

        public async Task<FoldersAndReportsResult> GetFoldersAndReportsForUser(CancellationToken cancellationToken = default)
        {
            // The two repository reads run on thread-pool tasks alongside the popular-reports
            // call. The token is only handed to StartNew, so it can stop a task from starting but
            // cannot interrupt one that is already running.
            var repositoryObjectsTask = Task.Factory.StartNew(() => FindOlapReportRepositoryObjects(), cancellationToken);
            var repositoryFoldersTask = Task.Factory.StartNew(() => repository.Folders.All(), cancellationToken);
            var popularReportsTask = popularUserReportsService.GetPopularReports();

            // Once WhenAll completes, every task has finished, so the awaits below and the later
            // reads of popularReportsTask.Result return without blocking.
            await Task.WhenAll(repositoryObjectsTask, repositoryFoldersTask, popularReportsTask);

            var repositoryObjects = await repositoryObjectsTask;
            var repositoryFolders = await repositoryFoldersTask;

            /*
             * User Data // due to the performance of this query we cache it for 30 seconds
             *  Remove empty repository root folders
             *  Remove repository objects not in Report folder as we only want to display reports in the selector
             *  Remove empty folders
             */
            RemoveEmptyRepositoryRootFolders(ref repositoryFolders);
            // This must run before folder pruning. That step calls Single on each report's folder,
            // which only succeeds once the reports whose folder is missing from the list have been
            // dropped here; for those reports the traversal visits nothing.
            PruneRepoObjectsNotInSpecialFolders(ref repositoryObjects, repositoryFolders, new[] { FolderType.Reports, FolderType.UserReports, FolderType.UserData });
            // Replaces the folder list with only the folders on the paths from kept reports up to
            // the top, so branches that hold no reports disappear.
            PruneFoldersWithNoRepositoryObjects(ref repositoryFolders, repositoryObjects);

            var reportViewModels = repositoryObjects.Select(x => CreateReportSelectorItemViewModel(x)).ToList();
            var folderViewModels = repositoryFolders.Select(x => CreateReportSelectorItemViewModel(x)).ToList();

            // set relationships
            PopulateViewModelParentChildrenRefs(folderViewModels, reportViewModels);

            // Favourites are flagged on the report view models before the result is built, because
            // FavouriteReports below is read from that flag.
            ApplyUserFavouriteReportsToItemViewModels(popularReportsTask.Result.FavouriteReports, reportViewModels);

            return new FoldersAndReportsResult
            {
                Folders = folderViewModels,
                Reports = reportViewModels,
                RecentlyOpenedReports = GetRecentlyOpenedReports(popularReportsTask.Result.RecentlyOpenedReports, reportViewModels),
                FavouriteReports = reportViewModels.Where(x => x.IsUserFavouriteReport).ToList()
            };
        }

        /// <summary>
        /// Maps a report descriptor to a Report-type item whose ParentId is the descriptor's folder
        /// id; PopulateViewModelParentChildrenRefs later uses that id to attach the report to its
        /// folder.
        /// </summary>
        private ReportSelectorItemViewModel CreateReportSelectorItemViewModel(RepositoryObjectDescriptor repoObjectDescriptor)
        {
            return new ReportSelectorItemViewModel()
            {
                Name = repoObjectDescriptor.Name,
                DateLastAccessed = repoObjectDescriptor.DateLastAccessed,
                DateModified = repoObjectDescriptor.DateModified,
                Id = repoObjectDescriptor.Id,
                ParentId = repoObjectDescriptor.FolderId,
                ItemType = ReportSelectorItemType.Report,
                SearchTextWithId = CreateSearchText(repoObjectDescriptor.Id, repoObjectDescriptor.Name),
                SearchText = CreateSearchText(repoObjectDescriptor.Name),
                SummaryText = CreateSummaryText(repoObjectDescriptor.Properties),
                RepositoryObjectDescriptor = repoObjectDescriptor
            };
        }

        /// <summary>
        /// Maps a folder to a Folder-type item. Folders made top-level by
        /// RemoveEmptyRepositoryRootFolders carry a null ParentId, so they end up with no Parent in
        /// the tree.
        /// </summary>
        private ReportSelectorItemViewModel CreateReportSelectorItemViewModel(RepositoryFolder repoFolder)
        {
            return new ReportSelectorItemViewModel()
            {
                Name = repoFolder.Name,
                Id = repoFolder.Id,
                ParentId = repoFolder.ParentId,
                ItemType = ReportSelectorItemType.Folder,
                SearchTextWithId = CreateSearchText(repoFolder.Id, repoFolder.Name),
                SearchText = CreateSearchText(repoFolder.Name),
                RepositoryFolder = repoFolder
            };
        }

        /// <summary>
        /// Fetches every OlapReport-type descriptor, passing false as the second argument. The
        /// query is wrapped in userCache.GetOrCreate with a fixed key and a 30-second lifetime.
        /// </summary>
        private IEnumerable<RepositoryObjectDescriptor> FindOlapReportRepositoryObjects()
        {
            Func<IEnumerable<RepositoryObjectDescriptor>> getData = () => repository.RepositoryObjects.FindRepositoryObjectsByType("QuasaRia.Core.Reports.Olap.OlapReport", false);
           
            return userCache.GetOrCreate("FindOlapReportRepositoryObjects", getData, TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Walks the recent IDs in the order given and keeps the first five that match a report in
        /// the tree. For example, seven IDs where the second was pruned yield the 1st, 3rd, 4th,
        /// 5th and 6th. SingleOrDefault expects report IDs to be unique.
        /// </summary>
        private List<ReportSelectorItemViewModel> GetRecentlyOpenedReports(IEnumerable<Guid> recentlyOpenedReports, IEnumerable<ReportSelectorItemViewModel> reports)
        {
            var max = 5;
            var recentReports = new List<ReportSelectorItemViewModel>(max);

            foreach (var recentlyOpenedReport in recentlyOpenedReports)
            {
                // report may not be in tree because it has been moved to a non-reports folder
                var report = reports.SingleOrDefault(x => x.Id == recentlyOpenedReport);

                if (report != null)
                {
                    recentReports.Add(report);
                }
                if (recentReports.Count == max)
                {
                    break;
                }
            }

            return recentReports;
        }

        /// <summary>
        /// Null or empty favourites leave every flag false. Otherwise each report whose Id appears
        /// in the list is set to true, and unmatched IDs are ignored.
        /// </summary>
        private void ApplyUserFavouriteReportsToItemViewModels(IEnumerable<Guid> userFavouriteReports, IEnumerable<ReportSelectorItemViewModel> itemViewModels)
        {
            if (userFavouriteReports == null || userFavouriteReports.Any() == false)
            {
                return;
            }

            itemViewModels.Where(x => userFavouriteReports.Contains(x.Id)).ForEach(itemViewModel => itemViewModel.IsUserFavouriteReport = true);
        }

        /// <summary>
        /// For each folder, collects the child folders and child reports that point to it by
        /// ParentId, sorts each group by SearchText, stores them as Children and points each
        /// child's Parent back. Every folder gets a Children list, possibly empty, while reports
        /// keep Children null. Each folder scans all folders and all reports, so the cost grows
        /// with folders times items.
        /// </summary>
        private void PopulateViewModelParentChildrenRefs(IEnumerable<ReportSelectorItemViewModel> folders, IEnumerable<ReportSelectorItemViewModel> reports)
        {
            foreach (var parent in folders)
            {
                var childrenFolderItems = folders
                    .Where(x => x.ParentId == parent.Id)
                    .OrderBy(x => x.SearchText);

                var childrenReportItems = reports
                    .Where(x => x.ParentId == parent.Id)
                    .OrderBy(x => x.SearchText);

                // folders should be listed first so we can perform a fast lookup when we filter up to the root
                var parentChildren = childrenFolderItems.Concat(childrenReportItems).ToList();

                parent.Children = parentChildren;

                foreach (var x in parentChildren)
                {
                    x.Parent = parent;
                }
            }
        }

        /// <summary>
        /// Removes the one folder with no parent and the Root-type folder directly beneath it, then
        /// gives that folder's children a null parent so they become the top level. If either
        /// folder is not found, nothing is re-parented. SingleOrDefault throws if more than one
        /// folder matches.
        /// </summary>
        private void RemoveEmptyRepositoryRootFolders(ref ICollection<RepositoryFolder> repositoryFolders)
        {

            var repoRootFolder = repositoryFolders.SingleOrDefault(x => x.ParentId == null);

            if (repoRootFolder != null)
            {
                repositoryFolders.Remove(repoRootFolder);
            }

            var reportsFolder = repositoryFolders.SingleOrDefault(x => x.FolderType == FolderType.Root && repoRootFolder != null && x.ParentId == repoRootFolder.Id);

            if (reportsFolder != null)
            {
                repositoryFolders.Remove(reportsFolder);
            }

            // set root level report folders parent to null
            repositoryFolders.Where(x => reportsFolder != null && x.ParentId == reportsFolder.Id).ForEach(x =>
            {
                // Clearing ParentId makes TraverseToRoot stop at these folders and leaves them
                // without a parent in the tree.
                x.ParentId = null;
                x.ParentFolder = null;
            });

        }

        /// <summary>
        /// Keeps a report only if some folder on its path to the top is one of the requested
        /// special folders. A report whose folder is not in the list visits nothing and is dropped.
        /// For example, a report in Reports/Sales/Q1 is kept because the walk Q1, Sales, Reports
        /// reaches a special folder id.
        /// </summary>
        private void PruneRepoObjectsNotInSpecialFolders(ref IEnumerable<RepositoryObjectDescriptor> repositoryObjects, ICollection<RepositoryFolder> repositoryFolders, FolderType[] specialFolderTypes)
        {

            var specialFolderIds = specialRepositoryFolders.SpecialFolders(specialFolderTypes).Select(x => x.Id).ToList();

            var objectsInSpecialFolders = new List<RepositoryObjectDescriptor>();

            foreach (var repoObject in repositoryObjects)
            {
                // A fresh set is created for each report, because the special-folder test applies
                // to that report's path alone.
                var visitedFolders = new HashSet<RepositoryFolder>();
                var startingFolder = repositoryFolders.SingleOrDefault(x => x.Id == repoObject.FolderId);

                TraverseToRoot(visitedFolders, repositoryFolders, startingFolder);

                if (visitedFolders.Any(x => specialFolderIds.Contains(x.Id)))
                {
                    objectsInSpecialFolders.Add(repoObject);
                }
            }

            repositoryObjects = objectsInSpecialFolders;
        }

        /// <summary>
        /// One shared set collects every folder on every kept report's path, so a shared ancestor
        /// is stored once. Single requires each report's folder to be in the list, which the
        /// previous pruning step ensures.
        /// </summary>
        private void PruneFoldersWithNoRepositoryObjects(ref ICollection<RepositoryFolder> repositoryFolders, IEnumerable<RepositoryObjectDescriptor> repositoryObjects)
        {
            var visitedFolders = new HashSet<RepositoryFolder>();

            foreach (var repoObject in repositoryObjects)
            {
                var startingFolder = repositoryFolders.Single(x => x.Id == repoObject.FolderId);
                TraverseToRoot(visitedFolders, repositoryFolders, startingFolder);
            }

            repositoryFolders = visitedFolders;
        }

        /// <summary>
        /// Recursively adds the folder and then its ancestors to visitedFolders. It stops at a null
        /// folder, a null ParentId, or a parent id that is not in the list. It does not check
        /// whether a folder was already visited, so it relies on folder chains having no cycles.
        /// </summary>
        private void TraverseToRoot(HashSet<RepositoryFolder> visitedFolders, IEnumerable<RepositoryFolder> repositoryFolders, RepositoryFolder currentFolder)
        {
            if (currentFolder == null)
            {
                return;
            }

            visitedFolders.Add(currentFolder);

            if (currentFolder.ParentId != null)
            {
                var parent = repositoryFolders.SingleOrDefault(x => x.Id == currentFolder.ParentId);
                TraverseToRoot(visitedFolders, repositoryFolders, parent);
            }
        }

        /// <summary>
        /// Joins all Report.Summary values with ". ", so ["Monthly sales", "By region"] gives
        /// "Monthly sales. By region". Returns null when the key is missing or has no values.
        /// </summary>
        private static string CreateSummaryText(MultiValueDictionary<string, string> properties)
        {
            string summaryText = null;

            if (properties.TryGetValue("Report.Summary", out IEnumerable<string> values))
            {
                if (values.Any())
                {
                    summaryText = string.Join(". ", values);
                }
            }

            return summaryText;
        }

        /// <summary>
        /// Appends the lowercase id directly after the normalized name, with no separator, so one
        /// string can match a search by either name or id.
        /// </summary>
        private static string CreateSearchText(Guid id, string name)
        {
            return CreateSearchText(name) + id.ToString().ToLower();
        }

        /// <summary>
        /// Lowercases and trims, so " Sales Q1 " becomes "sales q1". This value is also the sort
        /// key for children in the tree.
        /// </summary>
        private static string CreateSearchText(string name)
        {
            return name.ToLower().Trim();
        }
    }
}
