/*
 * Loads Epicor security groups and users through a data provider into two dictionaries and answers
 * lookups by id from them. RefreshSecurity must run before any lookup can return a value. It reads
 * groups first and then users, because each user's group list is resolved against the groups just
 * loaded. Queries go through ExecuteSimpleQuery, which accepts a database provider or the Epicor
 * service layer provider. Subclasses change only the schema names used in the queries.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.EpicorServiceLayer;
using QuasaRia.Core.Engine.DataProviders;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.ERP.Security;
using QuasaRia.Core.ERP.Security.UserGroups;
using QuasaRia.Core.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Linq;
using QuasaRia.Core.Data.Entities;

namespace QuasaRia.Core.ERP.Epicor.Security
{
    public abstract class EpicorSecurityProvider : IErpSecurityProvider
    {
        protected IDataProvider dataProvider;
        private DatabaseDataProvider databaseDataProvider;
        /// <summary>
        /// Schema names are placed directly into the bracketed table names and, for the service
        /// layer, into the Table sent with the query; subclasses override them.
        /// </summary>
        public virtual string UserTableSchema => "erp";
        public virtual string SecurityGroupTableSchema => "ice";
        /// <summary>
        /// Keyed by DCDUserId and SecGroupCode. The refresh methods fill them and the lookup
        /// methods read them. The default string comparer makes key matching case-sensitive.
        /// </summary>
        protected Dictionary<string, ErpUser> usersById = new Dictionary<string, ErpUser>();
        protected Dictionary<string, ErpGroup> groupsById = new Dictionary<string, ErpGroup>();

        /// <summary>
        /// Contract throws if dataProvider is null. The provider's type is checked only when a
        /// query runs.
        /// </summary>
        public EpicorSecurityProvider(IDataProvider dataProvider)
        {
            Contract.RequiresNotNull(dataProvider, nameof(dataProvider));
            this.dataProvider = dataProvider;
            this.databaseDataProvider = dataProvider as DatabaseDataProvider;
        }

        public virtual IEnumerable<ErpGroup> Groups() => groupsById.Values;
        public virtual IEnumerable<ErpUser> Users() => usersById.Values;

        /// <summary>
        /// Rejects a null or empty id. It returns the matching user, or null when the id is
        /// unknown, which includes every id before the first refresh.
        /// </summary>
        public ErpUser User(string id)
        {
            Contract.RequiresNotNullOrEmpty(id, nameof(id));
            usersById.TryGetValue(id, out var u);
            return u;
        }

        public ErpGroup Group(string id)
        {
            Contract.RequiresNotNullOrEmpty(id, nameof(id));
            groupsById.TryGetValue(id, out var g);
            return g;
        }

        /// <summary>
        /// Groups must load before users, since RefreshUsers links only to groups already in
        /// groupsById. Any failure is logged and rethrown unchanged. Because each refresh clears
        /// its dictionary first, a failure can leave that dictionary partly filled.
        /// </summary>
        public virtual void RefreshSecurity()
        {
            try
            {
                RefreshGroups();
                RefreshUsers();
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<IOldLogger>()
                         .Error<EpicorSecurityProvider>(
                             "An unexpected error occurred while retrieving Epicor's security.", ex);
                throw;
            }
        }

        private void RefreshGroups()
        {
            groupsById.Clear();
            String sql = "Select SecGroupCode, SecGroupDesc from [" + this.SecurityGroupTableSchema + "].[SecGroup]";
            foreach (DataRow row in this.ExecuteSimpleQuery(sql, this.SecurityGroupTableSchema, "SecGroup")?.Rows)
            {
                ErpGroup group = new ErpGroup()
                {
                    Id = row.Field<string>("SecGroupCode"),
                    Name = row.Field<string>("SecGroupDesc"),
                };

                // Indexer assignment means a repeated SecGroupCode replaces the earlier row
                // instead of throwing.
                groupsById[group.Id] = group;
            }
        }

        private void RefreshUsers()
        {
            usersById.Clear();

            String sql = "Select DCDUserId, Name, GroupList from [" + UserTableSchema + "].[UserFile]";
            foreach (DataRow row in this.ExecuteSimpleQuery(sql, this.UserTableSchema, "UserFile")?.Rows)
            {
                ErpUser user = new ErpUser()
                {
                    Id = row.Field<string>("DCDUserId"),
                    Name = row.Field<string>("Name"),
                };

                // GroupList holds group codes separated by "~". For "ADMIN~~SALES" the split gives
                // ADMIN and SALES, dropping the empty piece, and codes not in groupsById are
                // skipped silently. A null GroupList leaves the user with no groups.
                string groupsForUser = row.Field<string>("GroupList");
                if (groupsForUser != null)
                {
                    foreach (string groupStr in groupsForUser.Split(new string[] {"~"},
                        StringSplitOptions.RemoveEmptyEntries))
                    {
                        ErpGroup group;
                        if (groupsById.TryGetValue(groupStr, out group))
                        {
                            user.Groups.Add(group);
                        }
                    }
                }

                // Users are keyed by DCDUserId, so User(id) is given the id.
                usersById[user.Id] = user;
            }
        }

        /// <summary>
        /// Chooses the query path by the provider's runtime type. A DatabaseDataProvider runs the
        /// SQL directly, while the service layer provider also receives the schema and table being
        /// read. Any other provider type throws NotImplementedException. Both paths build a new
        /// parameter collection for the provider's data source and pass CancellationToken.None.
        /// </summary>
        protected DataTable ExecuteSimpleQuery(string sql, string schemaName, string tableName)
        {
            switch (this.dataProvider)
            {
                case DatabaseDataProvider databaseDataProvider:
                    QueryParameterCollection queryParameterCollection = new QueryParameterCollection(databaseDataProvider.DataSource);
                    return databaseDataProvider.ExecuteQuery(sql, queryParameterCollection, CancellationToken.None);
                case EpicorServiceLayerDataProvider _:
                    QueryParameterCollection collection = new QueryParameterCollection(this.dataProvider.DataSource);
                    return ((EpicorServiceLayerDataProvider) this.dataProvider).ExecuteQuery(sql, collection, CancellationToken.None, new Table(schemaName, tableName));
                default:
                    throw new NotImplementedException("Unknown data provider: " + this.dataProvider.GetType().FullName);
            }
        }
    }
}
