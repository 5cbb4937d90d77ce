/*
 * The base view model for objects stored in the repository. It exposes the descriptor's fields and
 * permissions and acts on the object through the server API. Create is the factory that maps a
 * descriptor's full type name to the report, playlist or library subclass. Delete and DoRename
 * send their requests through the QuasaRiaServerApi resolved from the IoC container. Delete
 * reports a failure by logging it and returning false.
 */
using System;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Playlists;
using QuasaRia.Core.Playlists.Playlists;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.SharedClientServices.Licencing;
using QuasaRia.SharedClientServices.Modules;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects.Library;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects.Playlists;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects.Reports;
using Humanizer;

namespace QuasaRia.UI.WPF.ViewModels.Repository.Objects
{
    using System.Diagnostics;
    using System.Windows;
    using QuasaRia.Core.Caching;
    using QuasaRia.Core.Extensions;
    using QuasaRia.Core.IoC;

    /// <summary>
    /// The debugger's variable views show the name together with the derived Type.
    /// </summary>
    [DebuggerDisplay("Object: {Name} ({Type})")]
    public class RepositoryObjectViewModel : RepositoryAttributesViewModel
    {
        public override string Type
        {
            // Derives a title from the last segment of the full type name, e.g.
            // "QuasaRia.Core.Playlists.Playlists.Playlist" gives "Playlist".
            get { return this.Descriptor.Type.StringAfterLast(".").Humanize(LetterCasing.Title); }
        }

        /// <summary>
        /// Converted with DateTime.ToLocalTime. A value whose kind is Local is returned unchanged,
        /// and a value of kind Unspecified is treated as UTC.
        /// </summary>
        public DateTime DateLastAccessed { get { return this.Descriptor.DateLastAccessed.ToLocalTime(); } }

        public string Comments { get { return this.Descriptor.Comments; } }

        public RepositoryObjectDescriptorModel Descriptor { get; private set; }

        /// <summary>
        /// Read from the descriptor on every access; this view model computes no permissions of its
        /// own.
        /// </summary>
        public override bool CanChangePermissions
        {
            get
            {
                return this.Descriptor.CanChangePermissions;
            }
        }

        public override bool CanModify
        {
            get
            {
                return this.Descriptor.CanModify;
            }
        }

        public RepositoryObjectViewModel(RepositoryObjectDescriptorModel descriptor)
            : base(descriptor)
        {
            // This check runs only after base(descriptor) has already received the descriptor,
            // because the base constructor call always runs first.
            Contract.RequiresNotNull(descriptor, "descriptor");
            this.Descriptor = descriptor;
        }

        /// <summary>
        /// Creates the appropriate respository object view model for the provided descriptor.
        /// </summary>
        public static RepositoryObjectViewModel Create(RepositoryObjectDescriptorModel descriptor)
        {
            // Matches the exact, case-sensitive full type name. Each report gets a new
            // ModuleHelper and a licence checker fetched from the container.
            if (descriptor.Type == typeof(OlapReport).FullName)
            {
                var moduleHelper = new ModuleHelper(IocContainer.Instance.Get<IDataProviderCollection>());
                var licenceChecker = IocContainer.Instance.Get<LicenceCheckerProvider>().GetLicenceCheckerRefreshResult().LicenceChecker;
                return new ReportRepositoryObjectViewModel(descriptor, moduleHelper, licenceChecker);
            }
            else if (descriptor.Type == typeof(Playlist).FullName)
            {
                return new PlaylistRepositoryObjectViewModel(descriptor);
            }
            else if (descriptor.Type == typeof(Core.Olap.Library.RepositoryLibraryObject).FullName)
                return new LibraryRepositoryObjectViewModel(descriptor);
            else
            {
                // Any other type name throws. This also aborts the constructors of the
                // action-required rows, which call Create.
                throw new NotImplementedException("Unknown repository object type: " + descriptor.Type);
            }
        }

        /// <summary>
        /// Returns true only when the server call succeeds and its Result is true. Declining the
        /// prompt or a failed request both return false.
        /// </summary>
        public override bool Delete(bool showConfirmationMessage = true)
        {
            bool result = false;
            var uIFactory = IocContainer.Instance.Get<UIFactory>();

            // Short-circuit evaluation means the message box is never shown when
            // showConfirmationMessage is false. The prompt lowercases Type, so a report named
            // Sales reads: Are you sure you want to delete the report "Sales"?
            if (!showConfirmationMessage || uIFactory.ShowMessageBox("Are you sure you want to delete the " + this.Type.ToLower () + " \"" + this.Name + "\"?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                var deleteResult = IocContainer.Instance.Get<QuasaRiaServerApi>().RepositoryObjects.Delete(Id.ToString());
                // When ResultOk is false, the error message, or the fallback text, is logged and
                // nothing is thrown.
                if (deleteResult.ResultOk)
                {
                    result = deleteResult.Result;
                }
                else
                {
                    var error = deleteResult.GetErrorMessage("An unexpected error occurred while deleting " + Name + ".");
                    IocContainer.Instance.Get<IOldLogger>().Error<RepositoryObjectViewModel>(error, null);
                }
            }

            return result;
        }

        /// <summary>
        /// The rename is sent to the server, and an error result is thrown as an exception.
        /// </summary>
        protected override void DoRename(string newName)
        {
            var renameResult = IocContainer.Instance.Get<QuasaRiaServerApi>().RepositoryObjects.RenameRepositoryObject(this.Id.ToString(), newName);
            if (!renameResult.ResultOk)
            {
                throw new InvalidOperationException(renameResult.GetErrorMessage("An unexpected error occurred while renaming " + Name + "."));
            }
        }
    }
}
