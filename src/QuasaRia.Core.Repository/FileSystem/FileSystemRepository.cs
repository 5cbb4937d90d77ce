/*
 * Presents a repository whose objects and folders live as plain files and directories, wiring the
 * two file-system providers given to the constructor into the base Repository. Every other
 * provider property is left unset. Its getter throws NotImplementedException while the base value
 * is null, so callers learn at the point of use that the feature is absent.
 */
using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Repository.FileSystem.Providers;
using QuasaRia.Core.Repository.Providers;

namespace QuasaRia.Core.Repository.FileSystem
{
    public class FileSystemRepository : Repository
    {
        public FileSystemRepository(FileSystemRepositoryObjectProvider fileSystemRepositoryObjectProvider, FileSystemRepositoryFolderProvider fileSystemRepositoryFolderProvider)
        {
            // RepositoryVersion is set from RequiredRepositoryVersion, so the repository reports
            // the version it requires and no stored version is read.
            RepositoryVersion = this.RequiredRepositoryVersion();
            RepositoryObjects = fileSystemRepositoryObjectProvider;
            Folders = fileSystemRepositoryFolderProvider;
        }

        /// <summary>
        /// Each of these overrides returns the base value once one has been set through the
        /// protected setter, so a derived class can still supply a provider. Only a null base value
        /// raises the exception.
        /// </summary>
        public override IRepositoryLogProvider Log { get => base.Log ?? throw new NotImplementedException("FileSystemRepository does not support Logging."); protected set => base.Log = value; }

        public override IRepositorySystemSettingProvider SystemSettings { get => base.SystemSettings ?? throw new NotImplementedException("FileSystemRepository does not support System Settings."); protected set => base.SystemSettings = value; }

        public override IRepositoryObjectRelationshipProvider Relationships { get => base.Relationships ?? throw new NotImplementedException("FileSystemRepository does not support Repository Relationships."); protected set => base.Relationships = value; }

        public override IRepositoryPermissionProvider Permissions { get => base.Permissions ?? throw new NotImplementedException("FileSystemRepository does not support Repository Permissions."); protected set => base.Permissions = value; }

        public override IRepositorySchedulerProvider Scheduler { get => base.Scheduler ?? throw new NotImplementedException("FileSystemRepository does not support Repository IRepositorySchedulerProvider."); protected set => base.Scheduler = value; }

        public override IRepositoryUserTrackingProvider UserTracking { get => base.UserTracking ?? throw new NotImplementedException("FileSystemRepository does not support Repository UserTracking."); protected set => base.UserTracking = value; }

        public override IRepositoryDimensionSecurityProvider DimensionSecurity { get => base.DimensionSecurity ?? throw new NotImplementedException("FileSystemRepository does not support Repository Dimension Security."); protected set => base.DimensionSecurity = value; }
    }
}
