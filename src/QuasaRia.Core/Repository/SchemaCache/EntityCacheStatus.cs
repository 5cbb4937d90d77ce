/*
 * Immutable record of when one entity's schema was cached for a connection and how many columns it
 * had. All values are set once in the constructor.
 */
using System;

namespace QuasaRia.Core.Repository.SchemaCache
{
	public class EntityCacheStatus
	{
		public Guid ConnectionId { get; private set; }
		public string SchemaName { get; private set; }
		public string EntityName { get; private set; }
		public DateTime DateCached { get; private set; }
		public int ColumnCount { get; private set; }

		/// <summary>
		/// Performs no argument checks: null names and any column count are stored as given.
		/// </summary>
		public EntityCacheStatus(Guid connectionId, string schemaName, string entityName, DateTime dateCached, int columnCount)
		{
			ConnectionId = connectionId;
			SchemaName = schemaName;
			EntityName = entityName;
			DateCached = dateCached;
			ColumnCount = columnCount;
		}
	}
}
