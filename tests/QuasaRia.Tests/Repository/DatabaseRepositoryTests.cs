using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Database;
using QuasaRia.Core.Repository.Database.Providers;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.Providers.Security;
using QuasaRia.Core.Repository.Security.Permissions;
using QuasaRia.Core.Repository.SystemSettings;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Repository.UserGroups.BuiltInGroups;
using QuasaRia.Core.Security.Permissions;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Web;
using Xunit;

namespace QuasaRia.Tests.Repository
{
    /// <summary>
    /// The database repository over a SQLite file the test makes.
    /// </summary>
    [Collection("IocContainer")]
    public class DatabaseRepositoryTests
    {
        internal static DatabaseRepository CreateRepository(string file)
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            new IocLoader(services).RegisterServicesFromIocModules(new QuasaRiaIocModule[] { new QuasaRia.Core.Olap.IocModule(), new QuasaRia.Core.Repository.IocModule() });
            DbProviderFactoryCollection.RegisterInIoC(services);
            DbProviderFactoryCollection.UseSQLite();
            services.AddSingleton<IAppSettings>(new AppSettings(new ConfigurationBuilder().Build())).AddLogging().AddTransient<QuasaRia.Core.Logging.IOldLogger, QuasaRia.Core.Logging.QuasaRiaLoggerToMicrosoftLogging>();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            var repository = new DatabaseRepository(new SQLiteDatabaseConnection(file));
            repository.Upgrade();
            return repository;
        }

        [Fact]
        public void UpgradesSavesReadsBackAndChecksPermissions()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var repository = CreateRepository(file);
                Assert.True(repository.RepositoryVersionOk);
                Assert.True(new DatabaseRepository(new SQLiteDatabaseConnection(file)).RepositoryVersionOk);

                var system = new SystemUser();
                var root = repository.Folders.GetSpecialFolder(FolderType.Root);
                var folder = repository.Folders.Create(root.Id.ToString(), "Settings", system);
                var saved = new ServerUrl { Url = "http://localhost:5101" };
                repository.RepositoryObjects.Save(folder.Id.ToString(), saved, system, "first");

                Assert.Equal("http://localhost:5101", repository.RepositoryObjects.Get<ServerUrl>(saved.Id.ToString(), system, out _).Url);
                Assert.Contains(repository.Folders.ListContents(folder.Id.ToString(), system).RepositoryObjects, o => o.Id == saved.Id);

                new DatabaseRepositorySystemSettingProvider(repository).SaveSystemSetting(PublishedReportEndpointDirectory.SettingName, new PublishedReportEndpointDirectory { Directory = "reports" });
                Assert.Equal("reports", new DatabaseRepositorySystemSettingProvider(repository).GetSystemSetting<PublishedReportEndpointDirectory>(PublishedReportEndpointDirectory.SettingName).Directory);

                var user = new User { Name = "ann" };
                repository.RepositoryObjects.Save(repository.Folders.GetSpecialFolder(FolderType.SecurityUsers).Id.ToString(), user, system);
                repository.Relationships.Create(new QuasaRia.Core.Repository.Relationships.Relationship(EveryoneGroup.EveryoneGroupId, user.Id, QuasaRia.Core.Repository.Relationships.RelationshipType.Member), system);
                Assert.False(repository.RepositorySecurityProvider().HasPermission(user, folder.Id, PermissionType.CreateModify));
                Assert.Throws<RepositoryException>(() => repository.RepositoryObjects.Save(folder.Id.ToString(), new ServerUrl { Url = "x" }, user));

                var own = repository.Folders.Create(root.Id.ToString(), "Own", system);
                repository.Permissions.Update(new Permission { RepositoryObjectId = own.Id, UserGroupId = EveryoneGroup.EveryoneGroupId, PermissionType = PermissionType.CreateModify }, system);
                var mine = new DefaultCultureNameSetting();
                repository.RepositoryObjects.Save(own.Id.ToString(), mine, user);
                Assert.Throws<RepositoryException>(() => repository.RepositoryObjects.MoveRepositoryObject(mine.Id.ToString(), folder.Id.ToString(), user));

                repository.Permissions.Update(new Permission { RepositoryObjectId = folder.Id, UserGroupId = EveryoneGroup.EveryoneGroupId, PermissionType = PermissionType.CreateModify }, system);
                var security = new RepositorySecurityProvider(repository);
                Assert.True(security.HasPermission(user, folder.Id, PermissionType.CreateModify));
                Assert.False(security.HasPermission(user, folder.Id, PermissionType.FullControl));
                repository.RepositoryObjects.MoveRepositoryObject(mine.Id.ToString(), folder.Id.ToString(), user);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MovingAFolderIntoItselfOrItsSubfolderIsRefused()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var repository = CreateRepository(file);
                var system = new SystemUser();
                var root = repository.Folders.GetSpecialFolder(FolderType.Root);
                var folder = repository.Folders.Create(root.Id.ToString(), "A", system);
                var child = repository.Folders.Create(folder.Id.ToString(), "B", system);

                Assert.Throws<RepositoryException>(() => repository.Folders.Move(folder.Id.ToString(), folder.Id.ToString("B"), system));
                Assert.Throws<RepositoryException>(() => repository.Folders.Move(folder.Id.ToString(), child.Id.ToString(), system));

                Assert.Equal(root.Id, repository.Folders.Get(folder.Id.ToString(), system).ParentId);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RenamingOrMovingACachedFolderDropsItsOldNameAndPath()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var repository = CreateRepository(file);
                repository.CacheExpirySeconds = 60;
                var system = new SystemUser();
                var root = repository.Folders.GetSpecialFolder(FolderType.Root).Id.ToString();
                var folder = repository.Folders.Create(root, "Old", system).Id.ToString();
                var child = repository.Folders.Create(folder, "C", system).Id.ToString();
                var target = repository.Folders.Create(root, "Target", system).Id.ToString();
                Assert.NotNull(repository.Folders.Get(root, "Old", system));
                Assert.EndsWith("Old/C", repository.Folders.Get(child, system).FullPath());

                repository.Folders.Rename(folder, "New", system);
                Assert.Null(repository.Folders.Get(root, "Old", system));
                Assert.EndsWith("New/C", repository.Folders.Get(child, system).FullPath());

                repository.Folders.Edit(folder, "Edited", null, system);
                Assert.Null(repository.Folders.Get(root, "New", system));

                repository.Folders.Move(folder, target, system);
                Assert.Null(repository.Folders.Get(root, "Edited", system));
                Assert.EndsWith("Target/Edited/C", repository.Folders.Get(child, system).FullPath());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LookingUpAMissingFolderFindsNothing()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var repository = CreateRepository(file);
                var system = new SystemUser();
                string missing = Guid.NewGuid().ToString();

                Assert.Null(repository.Folders.Get(missing, system));
                Assert.Null(repository.Folders.ListContents(missing, system));
                repository.CacheExpirySeconds = 60;
                Assert.Null(repository.Folders.Get(missing, system));
                Assert.False(repository.Folders.Exists(missing, "A"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SavingASingleVersionObjectWithoutCommentsKeepsItsComments()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var repository = CreateRepository(file);
                var system = new SystemUser();
                var folder = repository.Folders.GetSpecialFolder(FolderType.Root).Id.ToString();
                var setting = new LastUpload();
                repository.RepositoryObjects.Save(folder, setting, system, "first");

                repository.RepositoryObjects.Save(folder, setting, system);

                Assert.Equal("first", repository.RepositoryObjects.GetRepositoryObjectDescriptor(setting.Id.ToString(), false).Comments);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
