/*
 * Upgrades an existing or new repository database to the required version in a fixed sequence.
 * Upgrade opens one connection and runs the provider's upgrade script, split into GO-separated
 * batches and filtered by version markers. It then creates missing system folders on that same
 * connection before closing it. The remaining steps go through the repository's own services:
 * upgrading users and groups, making sure the Everyone group exists and holds every user, granting
 * it default permissions where objects have none, and adding default time zone and culture
 * settings. The stored version is written last, after the schema cache is cleared, and any failure
 * is passed to the database connection for translation before being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Collections;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.Providers.Security;
using QuasaRia.Core.Repository.Relationships;
using QuasaRia.Core.Repository.Scripts;
using QuasaRia.Core.Repository.SystemSettings;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Repository.UserGroups.BuiltInGroups;
using QuasaRia.Core.Repository.Security.Permissions;
using QuasaRia.Core.RepositoryObjects.Folders;
using QuasaRia.Core.Security.Permissions;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;

using QuasaRia.Core.Repository;

namespace QuasaRia.Core.Repository.Database.Maintenance
{
	internal class DatabaseRepositoryUpgrader
	{
		/// <summary>
		/// Change comment attached to every object, relationship and permission saved during the
		/// upgrade.
		/// </summary>
		public const string Comments = "Repository Upgrade";

		/// <summary>
		/// Placeholders in the upgrade script; SubstituteForSchemaBehavior replaces them according
		/// to the repository's schema behavior.
		/// </summary>
		private const string SchemaNameSubstitution = "%%SCHEMA_NAME%%";
		private const string SchemaQualifierSubstitution = "%%SCHEMA_QUAL%%";

		private readonly Microsoft.Extensions.Logging.ILogger<DatabaseRepositoryUpgrader> logger;
		private readonly DatabaseRepository repository;

		public DatabaseRepositoryUpgrader(DatabaseRepository repository)
		{
			this.repository = repository;
			// The logger comes from the shared IoC container, so the container must be set up
			// before an upgrader is built.
			logger = IocContainer.Instance.Get<ILogger<DatabaseRepositoryUpgrader>>();
		}
		public void Upgrade()
		{
			using (DbConnection dbConnection = repository.GetConnection())
			{
				try
				{
					dbConnection.Open();

					// Schema changes run first so the folder and settings steps below find the
					// tables and columns they need.
					RunUpgradeScript(dbConnection);

					logger.LogInformation(string.Format("Upgrading the QuasaRia repository from version {0} to {1}.  Finished creating the tables.", repository.RepositoryVersion, repository.RequiredRepositoryVersion()));

					// Holds the folder types that CreateSystemFolders had to create; UniqueList
					// drops any repeated type.
					var systemFoldersModified = new UniqueList<FolderType>(CreateSystemFolders(dbConnection));

					// Only the script and the folder creation use this connection; every later
					// step calls repository services that do not take it.
					dbConnection.Close();
					dbConnection.Dispose();

					logger.LogInformation("Upgrading users and groups");

					repository.RepositorySecurityProvider().Upgrade();

					logger.LogInformation("Finished upgrading users and groups");

					logger.LogInformation("Checking for everyone group.");

					bool everyoneGroupWasCreated = EnsureEveryoneGroupExists();

					logger.LogInformation(string.Format("Finished checking for everyone group. Was created: {0}", everyoneGroupWasCreated));

					logger.LogInformation("Setting permissions for the Everyone group on newly added system folders.");

					// Newly created folders get the Everyone group's default permission for their
					// folder type.
					SetPermissionsForEveryoneGroupOnSpecialFolder(systemFoldersModified);

					logger.LogInformation("Finished setting permissions for the Everyone group on newly added system folders.");

					// Repositories whose stored version is below 5 get a one-time permission pass
					// over all special folders and over the contents of several of them.
					if (repository.RepositoryVersion < 5)
					{
						logger.LogInformation("Setting permissions for the Everyone group on all system folders.");

						var folderTypeList = Enum.GetValues(typeof(FolderType)).Cast<FolderType>().ToList();
						// PostParsingActions is left out of the reset, and NormalFolder is no special folder.
						folderTypeList.Remove(FolderType.PostParsingActions);
						folderTypeList.Remove(FolderType.NormalFolder);
						// Folders created in this run already had their permissions set above, so
						// they are excluded here.
						var folderTypesToReset = folderTypeList.Except(systemFoldersModified);
						SetPermissionsForEveryoneGroupOnSpecialFolder(folderTypesToReset);

						logger.LogInformation("Finished setting permissions for the Everyone group on all system folders.");

						// Everything inside these folders, at any depth, gets CreateModify for the
						// Everyone group wherever no permission exists yet.
						var folderTypes = new FolderType[]
							{
								FolderType.CommonLibraries,
								FolderType.Playlists,
								FolderType.Emails,
								FolderType.ReportTemplates,
								FolderType.Themes,
								FolderType.DataSources,
								FolderType.Services
							};

						foreach (FolderType folderType in folderTypes)
						{
							logger.LogInformation(string.Format("Setting permissions for the Everyone group on system folder '{0}'.", folderType));

							RepositoryFolder rootFolder = repository.Folders.GetSpecialFolder(folderType);

							// A missing special folder is skipped rather than treated as an error.
							if (rootFolder != null)
							{
								FolderContents contents = repository.Folders.ListContents(rootFolder.Id.ToString(), new SystemUser());
								
								// Only the folder's contents are passed, so the root folder itself
								// keeps whatever the earlier special-folder pass gave it.
								SetPermissionsForEveryoneGroupsRecursive(contents, PermissionType.CreateModify);

								logger.LogInformation(string.Format("Finished setting permissions for the Everyone group on system folder '{0}'.", folderType));
							}
						}
					}

					/**
					 * The following methods are here to provide for deployment environments
					 * That have groups with all permissions set to 'False'
					*/
					SetPermissionsOnSystemFolderForEveryoneGroup(FolderType.ManageColumnsAndJoins, 6, PermissionType.Read);
					
					// Get or create a new Timezone Setting, so it can be moved later if needed.
					UpdateTimeZoneInformation();

					// Get or create a new DefaultCultureSetting, so it can be moved later if needed.
					UpdateCultureNameInformation();

					// Clear data source schema cache 
					logger.LogInformation("Clearing schema meta data cache for all data sources.");
					// Cached data source schema information is discarded after the upgrade, so
					// later reads rebuild it.
					repository.DataSourceSchemaCache.ClearCache();

					// Update repository version
					logger.LogInformation("Updating repository version.");
					// Written last, so if any earlier step throws, the version setting is left as
					// it was.
					UpdateRepositoryVersionSystemSetting();

					logger.LogInformation(string.Format("Finished upgrading the repository to version {0}.", repository.RequiredRepositoryVersion()));
				}
				catch (Exception exception)
				{
					// That call may throw a translated database exception; if it returns, throw
					// rethrows the original with its stack trace intact.
					repository.DatabaseConnection.ThrowDatabaseExceptionIfPossible(exception);
					throw;
				}
			}
		}

		private void RunUpgradeScript(DbConnection dbConnection)
		{
			// Loads the provider-specific upgrade script and fills in the schema placeholders
			// before splitting it.
			var upgradeScript = new ScriptProvider().RepositoryScript(repository.DatabaseProviderName, "Maintenance.UpgradeRepository.sql");
			upgradeScript = SubstituteForSchemaBehavior(upgradeScript);

			// Splits on lines holding only GO; a newline is needed on each side, so a GO on the
			// script's first or last line without one is not treated as a separator.
			var regex = new Regex(@"\n\s*GO\s*\n");

			foreach (var part in regex.Split(upgradeScript))
			{
				// Each batch that passes the version check runs as its own command on the open
				// connection, in script order.
				if(ShouldExecuteSqlPart(part))
				{
					DbCommand setupCommand = repository.DbProviderFactory.CreateCommand();
					setupCommand.Connection = dbConnection;
					setupCommand.CommandText = part;

					try
					{
						setupCommand.ExecuteNonQuery();
					}
					catch (System.Data.SQLite.SQLiteException sQLiteException)
					{
						// On SQLite, a duplicate column error from an ALTER TABLE batch is
						// ignored, so adding a column that already exists does not stop the
						// upgrade; any other failure propagates.
						if (!part.ToUpperInvariant().Contains("ALTER TABLE") || !sQLiteException.Message.Contains("duplicate column name"))
						{
							throw;
						}
					}
				}
			}
		}

		private string SubstituteForSchemaBehavior(string script)
		{
			switch (repository.SchemaBehavior)
			{
				// Puts the quoted literal 'dbo' wherever a schema name is expected and prefixes
				// object names with [dbo].
				case RepositoryDatabaseSchemaBehavior.UseDbo:
					script = script.Replace(SchemaNameSubstitution, "'dbo'");
					script = script.Replace(SchemaQualifierSubstitution, "[dbo].");
					break;
				// Uses SCHEMA_NAME() for the schema name and no prefix, so object names resolve in
				// the connection's default schema.
				case RepositoryDatabaseSchemaBehavior.UseDefaultSchema:
					script = script.Replace(SchemaNameSubstitution, "SCHEMA_NAME()");
					script = script.Replace(SchemaQualifierSubstitution, string.Empty);
					break;
				default:
					// Any other behavior, such as NotApplicable, only works with scripts that
					// contain neither placeholder.
					if (script.Contains(SchemaNameSubstitution) || script.Contains(SchemaQualifierSubstitution))
					{
						throw new NotImplementedException($"Script uses schema substitution variables but schema behaviour is set to {repository.SchemaBehavior}.");
					}
					break;
			}

			return script;
		}

		private bool ShouldExecuteSqlPart(string part)
		{
			if(string.IsNullOrWhiteSpace(part))
			{
				return false;
			}
			
			// Default to execute if no version syntax is used.
			int maxVersionToExecute = int.MaxValue;
			// A part with a line such as '-- IF VERSION < 5' runs only when the stored version is
			// below 5: at version 3 it runs, at 5 it is skipped. Matching ignores case and any
			// spacing around the tokens.
			var versionMatch = Regex.Match(part, @"\n*\s*--\s*IF\s*VERSION\s*\<\s*(\d+)\s*\n", RegexOptions.IgnoreCase);
			if(versionMatch.Success)
			{
				maxVersionToExecute = int.Parse(versionMatch.Groups[1].Value);
			}

			// Default to no minimum version to execute.
			int minVersionToExecute = int.MinValue;
			// This check is case-sensitive, unlike the version marker above.
			if(part.Contains("IF NOT NEW"))
			{
				// Only execute if there is an existing DB - the DB will be new if it doesn't have v0.
				minVersionToExecute = 0;
			}

			// The lower bound is inclusive and the upper exclusive: a new database (version below 0) skips "IF NOT NEW"
			// parts, and version 0 itself does run them.
			return repository.RepositoryVersion >= minVersionToExecute && repository.RepositoryVersion < maxVersionToExecute;
		}

		/// <summary>
		/// Returns true when the Everyone group was not found in the SecurityGroups folder; in that
		/// case it is saved there unless a live copy exists elsewhere.
		/// </summary>
		private bool EnsureEveryoneGroupExists()
		{
			bool wasCreated = false;

			// Ensure the EveryoneGroup is within the SecurityGroup folder

			string securityGroupFolderId = repository.Folders.GetSpecialFolder(FolderType.SecurityGroups).Id.ToString();
			var systemUser = new SystemUser();
			FolderContents contents = repository.Folders.ListContents(securityGroupFolderId, systemUser);

			if (!contents.RepositoryObjects.Any(ro => ro.Id == EveryoneGroup.EveryoneGroupId))
			{
				RepositoryObjectDescriptor descriptor = repository.RepositoryObjects.GetRepositoryObjectDescriptor(EveryoneGroup.EveryoneGroupId.ToString(), false);

				// A missing or deleted Everyone group is saved fresh in the security group folder
				// under its fixed id, then looked up again to confirm it now exists.
				if (!descriptor.Exists || descriptor.Deleted)
				{
					repository.RepositoryObjects.Save(securityGroupFolderId, new EveryoneGroup(), systemUser, Comments);

					descriptor = repository.RepositoryObjects.GetRepositoryObjectDescriptor(EveryoneGroup.EveryoneGroupId.ToString(), false);
				}

				if (!descriptor.Exists)
				{
					throw new RepositoryException("Could not create the Everyone group.");
				}

				wasCreated = true;
			}

			// Add all users and groups to the Everyone group

			RepositorySecurityProvider securityProvider = repository.RepositorySecurityProvider();
			RepositoryFolder securityUserFolder = repository.Folders.GetSpecialFolder(FolderType.SecurityUsers);

			// Every object directly in the SecurityUsers folder that is not yet a member gets a
			// Member relationship from the Everyone group, so running the upgrade again adds no
			// duplicates.
			foreach (RepositoryObjectDescriptor userDescriptor in repository.Folders.ListContents(securityUserFolder.Id.ToString(), systemUser).RepositoryObjects)
			{
				if (!securityProvider.IsAMemberOfGroup(userDescriptor.Id, EveryoneGroup.EveryoneGroupId))
				{
					var relationship = new Relationship(EveryoneGroup.EveryoneGroupId, userDescriptor.Id, RelationshipType.Member);
					repository.Relationships.Create(relationship, systemUser, Comments);
				}
			}

			return wasCreated;
		}

		private void SetPermissionsForEveryoneGroupOnSpecialFolder(IEnumerable<FolderType> systemFoldersRequiringPermissions)
		{
			// Walks the list from its end; with the list from CreateSystemFolders, the root
			// folder, added first, is handled last.
			foreach (var folderType in systemFoldersRequiringPermissions.Reverse())
			{
				RepositoryFolder folder = repository.Folders.GetSpecialFolder(folderType);

				if (folder != null)
				{
					// Each folder type supplies its own default permission.
					PermissionType permissionType = folderType.DefaultPermission();

					SetPermissionsForEveryoneGroup(folder.Id, permissionType);
				}
			}
		}

		/// <summary>
		/// Recursively sets all objects and folders to the given permission for the Everyone Group.
		/// </summary>
		/// <param name="contents"></param>
		/// <param name="permissionType"></param>
		private void SetPermissionsForEveryoneGroupsRecursive(FolderContents contents, PermissionType permissionType)
		{
			// Depth first: each subfolder gets the permission before its own contents are listed
			// and processed, and objects directly in a folder come after all of its subfolders.
			foreach (RepositoryFolder folder in contents.Folders)
			{
				SetPermissionsForEveryoneGroup(folder.Id, permissionType);

				FolderContents subFolderContents = repository.Folders.ListContents(folder.Id.ToString(), new SystemUser());
				SetPermissionsForEveryoneGroupsRecursive(subFolderContents, permissionType);
			}

			foreach (RepositoryObjectDescriptor repositoryObject in contents.RepositoryObjects)
			{
				SetPermissionsForEveryoneGroup(repositoryObject.Id, permissionType);
			}
		}

		/// <summary>
		/// Runs only when the stored version is below the given threshold; with threshold 6, a
		/// version 5 repository is updated and a version 6 one is not. The root folder must exist,
		/// since its id is read without a null check, and only its contents get the permission.
		/// </summary>
		private void SetPermissionsOnSystemFolderForEveryoneGroup(FolderType systemFolder, int requiredRepositoryVersion, PermissionType permissionType)
		{
			if (repository.RepositoryVersion < requiredRepositoryVersion)
			{
				logger.LogInformation(string.Format("Setting permissions for the Everyone group on system folder '{0}'.", systemFolder));
				RepositoryFolder rootFolder = repository.Folders.GetSpecialFolder(systemFolder);
				FolderContents contents = repository.Folders.ListContents(rootFolder.Id.ToString(), new SystemUser());
				SetPermissionsForEveryoneGroupsRecursive(contents, permissionType);
				logger.LogInformation(string.Format("Finished setting permissions for the Everyone group on system folder '{0}'.", systemFolder));
			}
		}

		private void SetPermissionsForEveryoneGroup(Guid id, PermissionType permissionType)
		{
			// Only objects with no permission entries at all get one; existing entries for any
			// group are left untouched, so repeated runs add nothing.
			if (!repository.Permissions.GetPermissions(id, false).Any())
			{
				var permission = new Permission();
				permission.RepositoryObjectId = id;
				permission.UserGroupId = EveryoneGroup.EveryoneGroupId;
				permission.PermissionType = permissionType;

				repository.Permissions.Update(permission, new SystemUser(), Comments);
			}
		}

		/// <summary>
		/// Returns the folder types created in this call: the root first if it was missing, then
		/// children in the relationship map's order.
		/// </summary>
		private IEnumerable<FolderType> CreateSystemFolders(DbConnection dbConnection)
		{
			var list = new List<FolderType>();
			var scriptProvider = new ScriptProvider();

			// The root has its own script because it has no parent folder type.
			if (repository.Folders.GetSpecialFolder(FolderType.Root) == null)
			{
				list.Add(FolderType.Root);

				DbCommand createRootCommand = repository.DbProviderFactory.CreateCommand();
				createRootCommand.Connection = dbConnection;
				repository.CommandParameters.AddIdParameter(createRootCommand, Guid.NewGuid());
				repository.CommandParameters.AddModifiedByParameter(createRootCommand, new SystemUser());
				repository.CommandParameters.AddNameParameter(createRootCommand, FolderType.Root.Description());
				repository.CommandParameters.Folders.AddFolderTypeParameter(createRootCommand, FolderType.Root);
				createRootCommand.CommandText = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Folders.CreateRootFolder.sql");
				createRootCommand.ExecuteNonQuery();
			}

			var pseudoSpecialFolders = new FolderType[]
				{
					FolderType.CommonLibraries,
					FolderType.Connections,
					FolderType.DataSources,
					FolderType.Services
				};

			// Each relationship names a child special folder and its parent type; a missing child
			// is created under that parent type with a new id.
			FolderRelationshipMap folderRelationShipMap = new FolderRelationshipMap();

			foreach (FolderRelationship system in folderRelationShipMap.Relationships)
			{
				RepositoryFolder folder = repository.Folders.GetSpecialFolder(system.Child);

				if(folder == null)
				{
					list.Add(system.Child);

					DbCommand createCommand = repository.DbProviderFactory.CreateCommand();
					createCommand.CommandText = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Folders.CreateSpecialFolder.sql");
					createCommand.Connection = dbConnection;
					repository.CommandParameters.AddNameParameter(createCommand, system.Child.Description());
					repository.CommandParameters.AddModifiedByParameter(createCommand, new SystemUser());
					repository.CommandParameters.Folders.AddFolderTypeParameter(createCommand, system.Child);
					repository.CommandParameters.Folders.AddParentFolderTypeParameter(createCommand, system.Parent);
					repository.CommandParameters.AddIdParameter(createCommand, Guid.NewGuid());
					createCommand.ExecuteNonQuery();
				}
				else
				{
					// Existing folders of these four types get their stored name reset to the
					// type's current description.
					if(pseudoSpecialFolders.Contains(folder.FolderType))
					{
						// Update the description.
						DbCommand updateCommand = repository.DbProviderFactory.CreateCommand();
						updateCommand.CommandText = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Folders.UpdateSpecialFolderName.sql");
						updateCommand.Connection = dbConnection;
						repository.CommandParameters.AddNameParameter(updateCommand, folder.FolderType.Description());
						repository.CommandParameters.AddIdParameter(updateCommand, folder.Id);
						updateCommand.ExecuteNonQuery();
					}
				}
			}
			return list;
		}

		private void UpdateTimeZoneInformation()
		{
			logger.LogInformation("Updating the default server time zone.");

            // Looks the setting up by name; when it is absent, a default one is saved in the
            // SystemSettings folder, and that default's time zone is what gets logged.
            var setting = repository.SystemSettings.GetSystemSetting<DefaultTimeZoneSystemSetting>("Default Time Zone");

			if(setting == null)
			{
				setting = new DefaultTimeZoneSystemSetting();

				RepositoryFolder folder = repository.Folders.GetSpecialFolder(FolderType.SystemSettings);

				repository.RepositoryObjects.Save(folder.Id.ToString(), setting, new SystemUser(), Comments);
			}

			logger.LogInformation("Finished updating the default server time zone to " + setting.TimeZone.DisplayName + ".");
		}

		private void UpdateCultureNameInformation()
		{
			logger.LogInformation("Updating the default server culture.");

			// Same pattern as the time zone: keep an existing culture setting, otherwise save a
			// default one.
			var setting = repository.SystemSettings.GetSystemSetting<DefaultCultureNameSetting>("Default Culture Name");
			if(setting == null)
			{
				setting = new DefaultCultureNameSetting();

				RepositoryFolder folder = repository.Folders.GetSpecialFolder(FolderType.SystemSettings);

				repository.RepositoryObjects.Save(folder.Id.ToString(), setting, new SystemUser(), Comments);
			}

			logger.LogInformation("Finished updating the default culture to " + setting.CultureName + ".");
		}

		private void UpdateRepositoryVersionSystemSetting()
		{
			// A missing version setting is created in memory, but it is saved only if its version
			// is below the required one.
			var repositoryVersion = repository.SystemSettings.GetSystemSetting<RepositoryVersion>("RepositoryVersion");

			if (repositoryVersion == null)
			{
				repositoryVersion = new RepositoryVersion();
			}

			// Avoid resaving and never rollback repository version in DB
			if (repositoryVersion.Version < repository.RequiredRepositoryVersion())
			{
				repositoryVersion.Version = repository.RequiredRepositoryVersion();

				RepositoryFolder folder = repository.Folders.GetSpecialFolder(FolderType.SystemSettings);

				repository.RepositoryObjects.Save(folder.Id.ToString(), repositoryVersion, new SystemUser(), Comments);
			}
		}
	}
}
