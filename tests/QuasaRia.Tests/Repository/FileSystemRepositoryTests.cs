using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository.FileSystem.Providers;
using QuasaRia.Core.Web;
using Xunit;

namespace QuasaRia.Tests.Repository
{
    /// <summary>
    /// The JSON-file repository as the desktop and gateway programs use it for their settings.
    /// </summary>
    [Collection("IocContainer")]
    public class FileSystemRepositoryTests
    {
        [Fact]
        public void SavesReadsBackAndListsASettingsFile()
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            new IocLoader(services).RegisterServicesFromIocModules(new QuasaRiaIocModule[] { new QuasaRia.Core.Repository.IocModule() });
            services.AddTransient<IFile, QuasaRia.Core.IO.File>().AddTransient<IDirectory, QuasaRia.Core.IO.Directory>();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            string root = Path.Combine(Path.GetTempPath(), "FileSystemRepositoryTests-" + Guid.NewGuid().ToString("N"));
            try
            {
                var objects = IocContainer.Instance.Get<FileSystemRepositoryObjectProvider>();
                var folders = IocContainer.Instance.Get<FileSystemRepositoryFolderProvider>();
                folders.Create(root, "Settings", null);
                string path = Path.Combine(root, "Settings", "ServerUrl.json");

                objects.Save(path, new ServerUrl { Url = "http://localhost:5101" }, null, null, true);

                Assert.Equal("http://localhost:5101", objects.Get<ServerUrl>(path, null, out _).Url);
                Assert.Equal("ServerUrl.json", folders.ListContents(Path.Combine(root, "Settings"), null).RepositoryObjects.Single().Name);
                Assert.Null(objects.Get<ServerUrl>(Path.Combine(root, "missing.json"), null, out _));
            }
            finally
            {
                if (System.IO.Directory.Exists(root))
                {
                    System.IO.Directory.Delete(root, true);
                }
            }
        }
    }
}
