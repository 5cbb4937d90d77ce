/*
 * Wraps one entity's schema as a repository object. It is named by its bracketed, schema-qualified
 * name and exposes schema name, entity name and column count as repository properties. Only Id and
 * the private entity field are opted into JSON serialization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Repository.ObjectProperties;
using QuasaRia.Core.Repository.RepositoryObjectAttributes;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SchemaCache
{
	[SingleVersion]
	[DebuggerDisplay("Schema Cache for Entity {entity?.Name} with {ColumnCount} columns.")]
	[JsonObject(MemberSerialization.OptIn)]
	public class EntitySchemaCache : IRepositoryObject
	{
		[JsonProperty]
		public Guid Id { get; set; } = Guid.NewGuid();

		public string Name { get; set; }

		[JsonProperty]
		private readonly IEntity entity;

		public IEntity Entity => entity;

		public IEnumerable<IColumn> Columns => entity.Columns;

		[RepositoryProperty("ColumnCount")]
		public int ColumnCount => entity?.Columns?.Count() ?? 0;

		public EntitySchemaCache(IEntity entity)
		{
			// Rejects a null entity up front, because Name and the non-null-safe members depend on
			// it.
			Contract.RequiresNotNull(entity, nameof(entity));

			this.entity = entity;
			this.Name = QualifiedName(entity);
		}

		public static string QualifiedName(IEntity entity)
		{
			// An entity that does not implement IHasSchema is treated as having no schema.
			return QualifiedName(((entity as IHasSchema)?.Schema), entity.Name);
		}

		public static string QualifiedName(string schemaName, string entityName)
		{

			// Schema "dbo" with entity "Orders" gives "[dbo].[Orders]"; a null or empty schema
			// gives "[Orders]". Names are not escaped, so a "]" inside a name is kept as is.
			if (string.IsNullOrEmpty(schemaName))
			{
				return $"[{entityName}]";
			}

			return $"[{schemaName}].[{entityName}]";
		}

		public const string SchemaNamePropertyName = "SchemaName";
		[RepositoryProperty(SchemaNamePropertyName)]
		public string SchemaName => (this.entity as IHasSchema)?.Schema;


		public const string EntityNamePropertyName = "EntityName";
		[RepositoryProperty(EntityNamePropertyName)]
		public string EntityName => entity.Name;

		/// <summary>
		/// Matches the literal used in the ColumnCount attribute above.
		/// </summary>
		public const string ColumnCountPropertyName = "ColumnCount";
	}
}
