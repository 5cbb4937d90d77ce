/*
 * AutoMapper profile that converts core domain objects into API client models: connections and
 * their data sources, catalogs, repository folders and object descriptors, users and groups, and
 * library subscriptions. Most maps also work the other way through ReverseMap. The constructor
 * registers the data source hierarchy first, then connections and catalogs, then repository,
 * security and library subscription maps. Derived types chain to their base maps with IncludeBase,
 * so base member settings apply to every subtype. Several maps fill members in AfterMap from type
 * names or property dictionaries. An unsupported descriptor type throws during mapping rather than
 * when the profile is built.
 */
using AutoMapper;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.ApiDataSources;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.ApiDataSources.Epicor;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.DatabaseConnections;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.DatabaseConnections.SapHana;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.DatabaseConnections.SqlServer;
using QuasaRia.Core.ApiClient.Models.Security.UserGroups;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Data.Connections;
using QuasaRia.Core.Data.Connections.Catalogs;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Reports.Olap;
using System;
using System.Linq;
using System.Reflection;

namespace QuasaRia.Core.ApiClient.Models
{
    /// <summary>
    /// Maps are registered in the constructor, which runs when the profile is added to an
    /// AutoMapper configuration.
    /// </summary>
    public class ClassMappings : Profile
    {
        public ClassMappings()
        {
            CreateDataSourceMappings();

            // UnavailableDataSourceName is never set from the domain object. In the reverse
            // direction DataSource and PlanningDataSource are left untouched, so a Connection
            // built from a model has no data source objects copied from it.
            CreateMap<Connection, ConnectionModel>()
                .Ignore(dest => dest.UnavailableDataSourceName)
                .ReverseMap()
                .Ignore(dest => dest.DataSource)
                .Ignore(dest => dest.PlanningDataSource);

            // FilePath and CatalogFilePath have different names, so each direction needs its own
            // ForMember to carry the path across.
            CreateMap<Data.Connections.Catalogs.Catalog, CatalogModel>()
                .ForMember(dest => dest.CatalogFilePath, m => m.MapFrom(src => src.FilePath))
                .ReverseMap()
                .ForMember(dest => dest.FilePath, m => m.MapFrom(src => src.CatalogFilePath));

            CreateRepositoryMappings();

            CreateSecurityMappings();

            // One-way only: no reverse map is configured for turning the model back into a
            // LibrarySubscription.
            CreateMap<LibrarySubscription, ApiClient.Models.Library.LibrarySubscriptionModel>();
        }

        private void CreateRepositoryMappings()
        {
            // IsSpecial is true for every FolderType except UserFolder. CanModify and
            // CanChangePermissions are not set by the mapper and keep their defaults.
            CreateMap<RepositoryFolder, RepositoryFolderModel>()
                .ForMember(dest => dest.IsSpecial, m => m.MapFrom(src => src.FolderType != FolderType.UserFolder))
                .Ignore(dest => dest.CanModify)
                .Ignore(dest => dest.CanChangePermissions)
                .ReverseMap();

            // Declared model-to-domain, and IsEmpty on the domain side is excluded from mapping.
            CreateMap<FolderContentsModel, Repository.Folders.FolderContents>()
                .Ignore(dest => dest.IsEmpty)
                .ReverseMap();

            // Path carries the folder id as a string. ClientApplicationVersion comes from the
            // entry assembly, or from this profile's assembly when GetEntryAssembly returns null.
            // The compression and type fields are excluded here and set in AfterMap or by the
            // caller.
            CreateMap<RepositoryObjectDescriptor, SaveRepositoryObjectModel>()
            .ForMember(dest => dest.Path, m => m.MapFrom(src => src.FolderId.ToString()))
            .ForMember(dest => dest.ClientApplicationVersion, m => m.MapFrom(src =>
                (Assembly.GetEntryAssembly() ?? typeof(ClassMappings).Assembly).GetName().Version.ToString()))
            .Ignore(dest => dest.CompressionScheme)
            .Ignore(dest => dest.CompressedSerializedObject)
            .Ignore(dest => dest.ObjectTypeFullName)
            .Ignore(dest => dest.ObjectTypeAssembly)
            .AfterMap((src, dest) =>
            {
                // src.Type is compared with full type names. For
                // "QuasaRia.Core.Reports.Olap.OlapReport", the full name and the simple assembly
                // name of OlapReport are copied into the model.
                if (src.Type == typeof(OlapReport).FullName)
                {
                    dest.ObjectTypeFullName = typeof(OlapReport).FullName;
                    dest.ObjectTypeAssembly = typeof(OlapReport).Assembly.GetName().Name;
                }

                else if (src.Type == typeof(RepositoryLibraryObject).FullName)

                {
                    dest.ObjectTypeFullName = typeof(RepositoryLibraryObject).FullName;
                    dest.ObjectTypeAssembly = typeof(RepositoryLibraryObject).Assembly.GetName().Name;
                }
                else
                {
                    // Any Type other than the two handled above fails here, inside the Map call,
                    // with NotImplementedException.
                    throw new NotImplementedException("SaveRepositoryObjectModel: Cannot find type for '" + src.Type + "'");
                }
            });

            // Properties is converted with ToJsonSerializableDictionary for the API model. On the
            // way back the member is excluded, and AfterMap copies the values into the
            // destination's existing Properties collection instead of replacing it. So the
            // descriptor must already hold a non-null collection.
            CreateMap<RepositoryObjectDescriptor, RepositoryObjectDescriptorModel>()
                .ForMember(dest => dest.Properties, m => m.MapFrom(src => src.Properties.ToJsonSerializableDictionary()))
                .Ignore(dest => dest.CanChangePermissions)
                .Ignore(dest => dest.CanModify)
                .ReverseMap()
                .Ignore(dest => dest.Properties)
                .AfterMap((src, dest) =>
                {
                    dest.Properties.CopyFrom(src.Properties);
                });

        }


        private void CreateSecurityMappings()

        {
            // UserGroupType is always "User". The name fields come from descriptor properties in
            // AfterMap. Credential, lockout, locale and email fields are never taken from a
            // descriptor.
            CreateMap<RepositoryObjectDescriptor, ApiClient.Models.Security.UserGroups.UserModel>()
                .ForMember(dest => dest.UserGroupType, m => m.MapFrom(src => "User"))
                .Ignore(dest => dest.FirstName)
                .Ignore(dest => dest.LastName)
                .Ignore(dest => dest.HashedPassword)
                .Ignore(dest => dest.HashScheme)
                .Ignore(dest => dest.Password)
                .Ignore(dest => dest.WindowsDomainUsername)
                .Ignore(dest => dest.TimeZoneId)
                .Ignore(dest => dest.CultureName)
                .Ignore(dest => dest.NumberOfConsecutiveFailedLogins)
                .Ignore(dest => dest.LockedUntil)
                .Ignore(dest => dest.PreviousPasswordHashes)
                .Ignore(dest => dest.LastPasswordChangeDate)
                .Ignore(dest => dest.LoginsDisabled)
                .Ignore(dest => dest.Email)
                .Ignore(dest => dest.MustChangePasswordOnNextLogin)
                .AfterMap((src, dest) =>
                {
                    // Each field takes the first value stored under its key. A missing key leaves
                    // the field at its default, and a key with no values yields null through
                    // FirstOrDefault. The key "User.Surname" fills LastName.
                    if (src.Properties.ContainsKey("User.FirstName"))
                    {
                        dest.FirstName = src.Properties["User.FirstName"].FirstOrDefault();
                    }
                    if (src.Properties.ContainsKey("User.Surname"))
                    {
                        dest.LastName = src.Properties["User.Surname"].FirstOrDefault();
                    }
                    if (src.Properties.ContainsKey("User.WindowsDomainUsername"))
                    {
                        dest.WindowsDomainUsername = src.Properties["User.WindowsDomainUsername"].FirstOrDefault();
                    }

                });

            // Only UserGroupType is set explicitly, to "Group"; other members map by matching
            // names.
            CreateMap<RepositoryObjectDescriptor, ApiClient.Models.Security.UserGroups.GroupModel>()
                .ForMember(dest => dest.UserGroupType, m => m.MapFrom(src => "Group"));

            CreateMap<UserGroup, UserGroupModel>()
                .ReverseMap();

            // IncludeBase makes the Group map inherit the UserGroup-to-UserGroupModel member
            // configuration.
            CreateMap<Group, GroupModel>()
                .IncludeBase<UserGroup, UserGroupModel>()
                .ReverseMap();

            // Password is not filled from the User, and Surname is renamed to LastName.
            CreateMap<User, UserModel>()
                .IncludeBase<UserGroup, UserGroupModel>()
                .Ignore(dest => dest.Password)
                .ForMember(dest => dest.LastName, m => m.MapFrom(src => src.Surname))
                .ReverseMap();
        }

        private void CreateDataSourceMappings()
        {

            // Base of the data source hierarchy. When mapping back, DataSourceProperties is left
            // untouched.
            CreateMap<DataSource, DataSourceModel>()
                .ReverseMap()
                .Ignore(dest => dest.DataSourceProperties);

            CreateMap<DatabaseConnection, DatabaseConnectionModel>()
                .IncludeBase<DataSource, DataSourceModel>()
                .ReverseMap();

            // When EnableThreeTierArchitecture is true, the server, database, username and
            // encrypted password are replaced by the fixed text "NotNeededWhen3TierEnabled". For
            // example, a three-tier source whose Username is "sa" yields a model whose Username is
            // that placeholder. SaveCredentials is excluded.
            CreateMap<SqlServerDatabaseConnection, SqlServerDatabaseConnectionModel>()
                .IncludeBase<DatabaseConnection, DatabaseConnectionModel>()
                .Ignore(dest => dest.SaveCredentials)
                .ForMember(dest => dest.DataSource, m => m.MapFrom(src => src.EnableThreeTierArchitecture ? "NotNeededWhen3TierEnabled" : src.DataSource))
                .ForMember(dest => dest.DatabaseName, m => m.MapFrom(src => src.EnableThreeTierArchitecture ? "NotNeededWhen3TierEnabled" : src.DatabaseName))
                .ForMember(dest => dest.Username, m => m.MapFrom(src => src.EnableThreeTierArchitecture ? "NotNeededWhen3TierEnabled" : src.Username))
                .ForMember(dest => dest.EncryptedPassword, m => m.MapFrom(src => src.EnableThreeTierArchitecture ? "NotNeededWhen3TierEnabled" : src.EncryptedPassword))
                .ReverseMap();



            // Through IncludeBase, planning connections get the SQL Server placeholder rules as
            // well.
            CreateMap<PlanningDatabaseConnection, PlanningDatabaseConnectionModel>()
                .IncludeBase<SqlServerDatabaseConnection, SqlServerDatabaseConnectionModel>()
                .ReverseMap();

            // Same three-tier rule as SQL Server, applied to Server, Username and
            // EncryptedPassword.
            CreateMap<SapHanaDatabaseConnection, SapHanaDatabaseConnectionModel>()
                  .IncludeBase<DatabaseConnection, DatabaseConnectionModel>()
                .ForMember(dest => dest.Server, m => m.MapFrom(src => src.EnableThreeTierArchitecture ? "NotNeededWhen3TierEnabled" : src.Server))
                .ForMember(dest => dest.Username, m => m.MapFrom(src => src.EnableThreeTierArchitecture ? "NotNeededWhen3TierEnabled" : src.Username))
                .ForMember(dest => dest.EncryptedPassword, m => m.MapFrom(src => src.EnableThreeTierArchitecture ? "NotNeededWhen3TierEnabled" : src.EncryptedPassword))
                .ReverseMap();

            // Each API source below includes this map, which in turn includes the DataSource map,
            // so base settings reach them two levels down.
            CreateMap<ApiDataSource, ApiDataSourceModel>()
                .IncludeBase<DataSource, DataSourceModel>()
                .ReverseMap();

            CreateMap<PritenexApiDataSource, PritenexApiDataSourceModel>()
                .IncludeBase<ApiDataSource, ApiDataSourceModel>()
                .ReverseMap();

            CreateMap<GatewayDataSource, GatewayDataSourceModel>()
                .IncludeBase<ApiDataSource, ApiDataSourceModel>()
                .ReverseMap();

            CreateMap<EpicorServiceLayerDataSource, EpicorServiceLayerDataSourceModel>()
                .IncludeBase<ApiDataSource, ApiDataSourceModel>()
                .ReverseMap();
        }



    }
}
