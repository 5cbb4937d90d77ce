/*
 * Caches column metadata per data source, so repeated column lookups for a table or view skip the
 * metadata query. Each public lookup first picks or creates a cache entry under a lock. It then
 * reads columns by entity name, queries the data source only on a miss, and stores non-null
 * results. With GroupDatabaseSchemaBySchemaIdentifier on, non-planning providers with equal schema
 * identifiers share one cache. Columns taken from a table in another schema are cloned and rebound
 * to the requested table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Catalog
{
	public class ColumnProvider
	{
		/// <summary>
		/// Static, so one lock guards the cache list and its dictionaries across every
		/// ColumnProvider instance, scoped ones included.
		/// </summary>
		private static readonly object synchRoot = new object();

		private class DataSourceColumnCache
		{
			public ISchemaIdentifier SchemaIdentifier { get; set; }

			public Guid DataSourceId { get; set; }

			public bool IsPlanning { get; set; }

			public Dictionary<string, IEnumerable<Column>> ColumnsByCatalogTableName { get; set; }
				= new Dictionary<string, IEnumerable<Column>>();
		}

		public bool GroupDatabaseSchemaBySchemaIdentifier { get; set; }

		public IEnumerable<Column> DatabaseColumns(Entity tableView, CatalogProvider catalogProvider)
		{
			Contract.RequiresNotNull(tableView, nameof(tableView));
			Contract.RequiresNotNull(catalogProvider, nameof(catalogProvider));

			var cache = GetDataSourceColumnCache(catalogProvider);
			return DatabaseColumns(tableView, catalogProvider.DataSource, cache);
		}

		public Dictionary<Entity, IEnumerable<Column>> DatabaseColumns(Dictionary<Entity, string> requiredTables,
			CatalogProvider catalogProvider)
		{
			var result = new Dictionary<Entity, IEnumerable<Column>>();

			var cache = GetDataSourceColumnCache(catalogProvider);

			// The bulk metadata load for all required tables is skipped only when grouping is on
			// and the shared cache was created for another data source. For example, provider B
			// reusing provider A's cache skips it and relies on columns cached per table instead.
			if (!GroupDatabaseSchemaBySchemaIdentifier || catalogProvider.DataSource.Id == cache.DataSourceId)
				catalogProvider.DataSource.GetEntityMetaData(requiredTables.Keys);

			foreach (var tableView in requiredTables.Keys)
			{
				var columns = DatabaseColumns(tableView, catalogProvider.DataSource, cache);
				if (columns != null)
					result[tableView] = columns;
			}

			return result;
		}

		public void ClearCache()
		{
			// Replacing the list drops every entry for later lookups, while a cache already handed
			// out keeps its contents.
			columnCaches = new List<DataSourceColumnCache>();
		}

		private IEnumerable<Column> DatabaseColumns(Entity tableView, Data.Connections.DataSources.DataSource dataSource, DataSourceColumnCache cache)
		{
			var tableViewName = tableView.Name;
			IEnumerable<Column> columns;
			bool found;
			lock (synchRoot)
			{
				// Keyed by entity name only, so entities with the same name share one entry within
				// a cache.
				found = cache.ColumnsByCatalogTableName.TryGetValue(tableViewName, out columns);
			}
			if (!found)
			{
				columns = dataSource.GetEntityMetaData(tableView).Columns;
				if (columns != null)
				{
					lock (synchRoot)
					{
						cache.ColumnsByCatalogTableName[tableViewName] = columns;
					}
				}
			}

			if (columns.IsNotNullOrEmpty() && GroupDatabaseSchemaBySchemaIdentifier)
			{
				if (tableView is Table table)
				{
					table.UniqueKeys = columns.First().Table.UniqueKeys;
					// Clone rather than rebind in place, so the columns held by the cache keep
					// pointing at their original table.
					if (columns.Any(c => c.Table is Table t && t.Schema != table.Schema))
					{
						columns = new List<Column>(columns.Select(c => c.Clone()).Cast<Column>());
						foreach (var column in columns)
							column.UpdateTable(table);
					}
				}
			}

			return columns;
		}

		private DataSourceColumnCache GetDataSourceColumnCache(CatalogProvider catalogProvider)
		{
			DataSourceColumnCache result = null;

			lock (synchRoot)
			{

				var schemaIdentifier = catalogProvider.SchemaIdentifier();
				var isPlanning = catalogProvider is PlanningCatalogProvider;

				if (GroupDatabaseSchemaBySchemaIdentifier && !isPlanning)
				{
					// Planning providers never share by schema identifier. They fall through to a
					// match on data source id.
					result = columnCaches.FirstOrDefault(c => (c.SchemaIdentifier).Equals(schemaIdentifier) && !c.IsPlanning);
				}

				if (result == null)
				{
					result = columnCaches.FirstOrDefault(c => c.DataSourceId == catalogProvider.DataSource.Id);
					if (result == null)
					{
						result = new DataSourceColumnCache
						{
							DataSourceId = catalogProvider.DataSource.Id,
							SchemaIdentifier = schemaIdentifier,
							IsPlanning = isPlanning
						};
						columnCaches.Add(result);
					}
				}

			}

			return result;
		}

		private List<DataSourceColumnCache> columnCaches = new List<DataSourceColumnCache>();

	}
}
