/*
 * Records and reads per-user tracking rows, each a key and value tied to a user id, to note which
 * device a user's app runs on and which app features a user uses. Every operation loads a named
 * SQL script for the repository's database provider, binds user id, key or value parameters
 * through the repository's tracking parameter helper, and runs it on a connection opened for that
 * call alone. Device rows use a key chosen by app type (MachineName or BrowserId) with the device
 * name as value. Feature rows store the feature name as key and "App" as value. Reads return text
 * from the result columns, and writes route failures through ThrowDatabaseExceptionIfPossible
 * before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.Scripts;

namespace QuasaRia.Core.Repository.Database.Providers
{
    public class DatabaseRepositoryUserTrackingProvider : IRepositoryUserTrackingProvider
    {
        private DbCommandParameters CommandParameters => this.repository.CommandParameters;

        private Data.Connections.DatabaseConnections.DatabaseConnection DatabaseConnection => this.repository.DatabaseConnection;

        public DatabaseRepositoryUserTrackingProvider(DatabaseRepository repository)
        {
            Contract.RequiresNotNull(repository, "repository");
            this.repository = repository;
            // Cached once for the read methods; the write helpers instead read
            // CommandParameters.UserTracking from the repository on each call.
            this.trackingCommandParameters = repository.CommandParameters.UserTracking;
        }

        /// <summary>
        /// Binds only the MachineName key, so only QuasaRiaClassic device rows are counted;
        /// BrowserId rows are not included.
        /// </summary>
        public int GetNumberOfTrackedDevices()
        {
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Tracking.CountTracking.sql");
            Action<DbCommand> addDbCommandParametersAction =
                cmd =>
                    this.trackingCommandParameters.AddKeyParameter(cmd, DatabaseRepositoryUserTrackingProvider.MachineNameKey);
            return Convert.ToInt32(ExecuteQuery(sql, addDbCommandParametersAction));
        }

        /// <summary>
        /// Returns the device name stored under the app type's key for this user, or an empty
        /// string when no row matches.
        /// </summary>
        public string GetTrackedDeviceForUser(Guid userId, DeviceTrackingAppType appType)
        {
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Tracking.CheckTracking.sql");
            Action<DbCommand> addDbCommandParametersAction =
                cmd =>
                {
                    this.trackingCommandParameters.AddUserIdParameter(cmd, userId.ToString());
                    this.trackingCommandParameters.AddKeyParameter(cmd, DatabaseRepositoryUserTrackingProvider.GetKeyForTracking(appType));
                };
            return ExecuteQuery(sql, addDbCommandParametersAction);
        }

        public void InsertDeviceTracking(Guid userId, string deviceName, DeviceTrackingAppType appType)
        {
            string key = DatabaseRepositoryUserTrackingProvider.GetKeyForTracking(appType);
            InsertTracking(userId, key, deviceName);
        }

        /// <summary>
        /// Deletion only happens if the stored device equals deviceName, as checked in
        /// RemoveTracking.
        /// </summary>
        public void RemoveDeviceTracking(Guid userId, string deviceName, DeviceTrackingAppType appType)
        {
            RemoveTracking(userId, deviceName, appType);
        }

        public int GetNumberOfUsersForAppFeature(string appFeatureName)
        {
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Tracking.CountTracking.sql");
            // The feature name is bound as the key, matching how InsertAppFeatureTracking stores
            // feature rows.
            Action<DbCommand> addDbCommandParametersAction = cmd => this.trackingCommandParameters.AddKeyParameter(cmd, appFeatureName);
            return Convert.ToInt32(ExecuteQuery(sql, addDbCommandParametersAction));
        }

        public IEnumerable<string> GetTrackedAppsFeaturesForUser(Guid userId)
        {
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Tracking.CheckAppTrackingForUser.sql");
            Action<DbCommand> addDbCommandParametersAction = cmd => this.trackingCommandParameters.AddUserIdParameter(cmd, userId.ToString());
            return ExecuteQueryForEnumerable(sql, addDbCommandParametersAction);
        }

        /// <summary>
        /// Expects each row's first column to be a user id in Guid text form and its last column to
        /// be a feature name. For example, the rows (u1, "Reports") and (u1, "Audit") become u1 →
        /// "Audit, Reports". A first column that is not Guid text makes new Guid throw. The query
        /// runs once and the rows are buffered in a list, so the repeated Where scans happen in
        /// memory.
        /// </summary>
        public IDictionary<Guid, string> GetAllAppFeatureTracking()
        {
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Tracking.GetAllAppTracking.sql");
            var queryResults = ExecuteQueryFor2DEnumerable(sql);
            var userTrackingDictionary = new Dictionary<Guid, string>();
            foreach (var user in queryResults.Select(a => a.First()).Distinct())
            {
                var resultsForUser = queryResults.Where(a => a.First() == user);
                var appFeaturesForUserEnumerable = resultsForUser.OrderBy(a => a.Last()).Select(a => a.Last());
                var appFeaturesForUser = string.Join(", ", appFeaturesForUserEnumerable);
                userTrackingDictionary.Add(new Guid(user), appFeaturesForUser);
            }
            return userTrackingDictionary;
        }

        public void InsertAppFeatureTracking(Guid userId, string appFeatureName)
        {
            // The argument order puts the feature name in the key and "App" in the value, the
            // reverse of device rows.
            this.InsertTracking(userId, appFeatureName, AppKey);
        }

        public void ClearAllTrackingForUser(Guid userId)
        {
            // Binds only the user id, so the script receives no key to narrow which of the user's
            // rows it clears.
            string query = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Tracking.ClearTrackingForUser.sql");
            using (DbConnection connection = this.repository.GetConnection())
            {
                try
                {
                    DbCommand command = this.repository.DbProviderFactory.CreateCommand();
                    this.CommandParameters.UserTracking.AddUserIdParameter(command, userId.ToString());
                    command.Connection = connection;
                    command.CommandText = query;
                    // The connection opens only after the command is built; if anything fails, the
                    // using block still disposes the connection.
                    connection.Open();
                    command.ExecuteNonQuery();
                    connection.Close();
                }
                catch (Exception exception)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(exception);
                    throw;
                }
            }
        }

        private void InsertTracking(Guid userId, string key, string value)
        {
            string query = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Tracking.InsertTracking.sql");
            using (DbConnection connection = this.repository.GetConnection())
            {
                try
                {
                    DbCommand command = this.repository.DbProviderFactory.CreateCommand();
                    this.CommandParameters.UserTracking.AddUserIdParameter(command, userId.ToString());
                    this.CommandParameters.UserTracking.AddKeyParameter(command, key);
                    this.CommandParameters.UserTracking.AddValueParameter(command, value);
                    command.Connection = connection;
                    command.CommandText = query;
                    connection.Open();
                    command.ExecuteNonQuery();
                    connection.Close();
                }
                catch (Exception exception)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(exception);
                    throw;
                }
            }
        }

        private void RemoveTracking(Guid userId, string deviceName, DeviceTrackingAppType appType)
        {
            // Guards against removing another device's registration: with "PC-1" stored and "PC-2"
            // passed, nothing is deleted. The lookup also throws for an unknown app type before
            // any delete runs.
            string existingDeviceName = GetTrackedDeviceForUser(userId, appType);
            if (existingDeviceName != deviceName)
            {
                return;
            }
            string query = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Tracking.RemoveTracking.sql");
            using (DbConnection connection = this.repository.GetConnection())
            {
                try
                {
                    DbCommand command = this.repository.DbProviderFactory.CreateCommand();
                    this.CommandParameters.UserTracking.AddUserIdParameter(command, userId.ToString());
                    this.CommandParameters.UserTracking.AddKeyParameter(command, DatabaseRepositoryUserTrackingProvider.GetKeyForTracking(appType));
                    command.Connection = connection;
                    command.CommandText = query;
                    connection.Open();
                    command.ExecuteNonQuery();
                    connection.Close();
                }
                catch (Exception exception)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the first row's first column, or an empty string when the query returns no rows.
        /// </summary>
        private string ExecuteQuery(string sql, Action<DbCommand> addDbCommandParametersAction)
        {
            return ExecuteQueryForEnumerable(sql, addDbCommandParametersAction).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Reads the whole result into a list before the connection closes, so the returned
        /// sequence stays usable after the method returns. Commands here come from
        /// connection.CreateCommand, while the write methods use the provider factory. A NULL or
        /// non-text first column makes GetString throw.
        /// </summary>
        private IEnumerable<string> ExecuteQueryForEnumerable(string sql, Action<DbCommand> addDbCommandParametersAction)
        {
            var resultsList = new List<string>();
            using (var connection = this.repository.GetConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    addDbCommandParametersAction(command);
                    command.Connection = connection;
                    command.CommandText = sql;
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            resultsList.Add(reader.GetString(0));
                        }
                    }
                    connection.Close();
                }
            }
            return resultsList;
        }

        private IEnumerable<IEnumerable<string>> ExecuteQueryFor2DEnumerable(string sql)
        {
            var resultsList = new List<List<string>>();
            using (var connection = this.repository.GetConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.Connection = connection;
                    command.CommandText = sql;
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                    {
                        // VisibleFieldCount leaves out hidden columns and is read once, so every
                        // inner list has the same length.
                        int numberOfValues = reader.VisibleFieldCount;
                        while (reader.Read())
                        {
                            var resultList = new List<string>();
                            for (var i = 0; i < numberOfValues; i++)
                            {
                                resultList.Add(reader.GetString(i));
                            }
                            resultsList.Add(resultList);
                        }
                    }
                    connection.Close();
                }
            }
            return resultsList;
        }

        /// <summary>
        /// Maps app type to the stored key; any other enum value throws ArgumentOutOfRangeException
        /// before the database is touched.
        /// </summary>
        private static string GetKeyForTracking(DeviceTrackingAppType appType)
        {
            switch (appType)
            {
                case DeviceTrackingAppType.QuasaRiaClassic:
                    return DatabaseRepositoryUserTrackingProvider.MachineNameKey;
                case DeviceTrackingAppType.QuasaRiaOnline:
                    return DatabaseRepositoryUserTrackingProvider.BrowserIdKey;
                default:
                    throw new ArgumentOutOfRangeException(nameof(appType));
            }
        }

        private const string MachineNameKey = "MachineName";
        private const string BrowserIdKey = "BrowserId";
        private const string AppKey = "App";
        /// <summary>
        /// Set once in the constructor; both forwarding properties and every script lookup depend
        /// on it.
        /// </summary>
        protected DatabaseRepository repository;
        private readonly DbCommandParameters.RepositoryTracking trackingCommandParameters;
    }
}
