/*
 * Loads catalog objects (modules, cubes, dimensions, measure groups, relationships, tables and
 * excluded columns) from a master catalog XML and an optional customer overrides XML, where an
 * override element replaces the master element with the same name. Elements are turned into
 * objects with XmlSerializer, and most kinds are then cached by name in dictionaries that fill
 * lazily on first lookup. Physical columns come from the IoC ColumnProvider and are cached per
 * catalog table, with catalog calculated columns appended. Substitute dimensions are registered at
 * run time and linked into measure groups and their chains of linked dimensions. Validation
 * against the data source checks tables, cubes and relationships, collects every error and throws
 * them together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.NonSerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.DataDictionary;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities.Api;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Sql;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.Lookups;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Standalone;
using QuasaRia.Core.Catalog.SerializedObjects.Modules;
using QuasaRia.Core.Catalog.SerializedObjects.Planning;
using QuasaRia.Core.Catalog.SerializedObjects.Security;
using QuasaRia.Core.Catalog.SerializedObjects.Segments;
using QuasaRia.Core.Catalog.Validation;
using QuasaRia.Core.Catalog.Validation.PhysicalSchema.Relationships;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Validation;
using Microsoft.Extensions.Logging;
using Attribute = QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.Attribute;
using ColumnSource = QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.ColumnSource;
using CoreExtensions = QuasaRia.Core.Extensions;
using Column = QuasaRia.Core.Data.Columns.Column;
using Entity = QuasaRia.Core.Data.Entities.Entity;
using CoreCalculatedColumn = QuasaRia.Core.Data.Columns.Calculated.CalculatedColumn;
using Table = QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities.Table;
using View = QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities.View;

namespace QuasaRia.Core.Catalog
{
	/// <summary>
	/// Only the cube cache is read and filled under a lock. The other caches are read and written
	/// without one.
	/// </summary>
	public class CatalogProvider : ICatalogProvider
	{
		#region Inner Types

		/// <summary>
		/// Pairs a substitute dimension with the dimension it replaces. Substitutions are keyed by
		/// the new dimension's name.
		/// </summary>
		private class DimensionSubstitution
		{
			public DataDimension OldDimension { get; set; }

			public DataDimension NewDimension { get; set; }
		}

		#endregion

		#region Fields

		/// <summary>
		/// Guards cubesByName inside HasCube and GetCube.
		/// </summary>
		private readonly object getCubeSynchRoot = new object();
		/// <summary>
		/// Uses the default case-sensitive comparer, unlike the cube, table and dimension caches.
		/// It is filled once by ExtractModules in the constructor.
		/// </summary>
		private readonly Dictionary<string, Module> modulesByName = new Dictionary<string, Module>();
		/// <summary>
		/// Filled lazily by GetCube and keyed by the deserialized cube's Name, ignoring case.
		/// </summary>
		private readonly Dictionary<string, Cube> cubesByName = new Dictionary<string, Cube>(StringComparer.InvariantCultureIgnoreCase);
		/// <summary>
		/// DeserializeTable writes to this cache every time it runs, so a full AllCatalogTables
		/// pass replaces every cached entry with a fresh instance.
		/// </summary>
		protected Dictionary<string, SerializedObjects.DataSources.Entities.Entity> tablesByName = new Dictionary<string, SerializedObjects.DataSources.Entities.Entity>(StringComparer.InvariantCultureIgnoreCase);
		/// <summary>
		/// Filled by Dimension, DimensionsAllowingDimensionSecurity and AddSubstituteDimension. An
		/// entry written later replaces the earlier instance.
		/// </summary>
		protected Dictionary<string, Dimension> dimensionsByName = new Dictionary<string, Dimension>(StringComparer.InvariantCultureIgnoreCase);
		/// <summary>
		/// Negative cache of dimension names found in neither XML document, so repeated misses skip
		/// the XML search. Only the key matters; the value is always true.
		/// </summary>
		private readonly Dictionary<string, bool> removedDimensions = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
		protected Dictionary<string, Relationship> relationshipsByName = new Dictionary<string, Relationship>();
		/// <summary>
		/// Keyed by catalog table name. An empty sequence is stored for a table with no columns, so
		/// DiscoverColumns does not fetch that table again.
		/// </summary>
		protected readonly MultiValueDictionary<string, Column> columnsByTable = new MultiValueDictionary<string, Column>();
		/// <summary>
		/// Holds names in upper case. IsExcludedColumn upper-cases before it checks, so matching
		/// ignores case.
		/// </summary>
		private readonly HashSet<string> globalExcludeColumns = new HashSet<string>();
		/// <summary>
		/// Keyed by the substitute's name. RemoveSubstituteDimension removes by that same key.
		/// </summary>
		private readonly Dictionary<string, DimensionSubstitution> substitutedDimensions = new Dictionary<string, DimensionSubstitution>();
		private readonly ILogger<CatalogProvider> logger;

		#endregion

		#region Properties

		protected readonly CatalogXmlNavigator catalogXmlNavigator;
		/// <summary>
		/// May be null. When it is null, every lookup uses only the master navigator.
		/// </summary>
		protected readonly CatalogXmlNavigator customerOverridesXmlNavigator;
		protected ICatalogTableProvider tableProvider;

		public DataSource DataSource { get; private set; }

		/// <summary>
		/// Evaluated lazily, so a caller that enumerates later sees substitutions added or removed
		/// after the call.
		/// </summary>
		public IEnumerable<Dimension> SubstituteDimensions => substitutedDimensions.Values.Select(s => s.NewDimension);

		#endregion

		#region Constructors

		/// <summary>
		/// Schema validation runs before DataSource is set. A master catalog that fails the schema
		/// throws CatalogValidationException from here. The overrides navigator is optional, and
		/// when given it is not schema-validated.
		/// </summary>
		public CatalogProvider(DataSource dataSource, CatalogXmlNavigator catalogXmlNavigator, CatalogXmlNavigator customerOverridesXmlNavigator)
		{
			Contract.RequiresNotNull(dataSource, nameof(dataSource));
			Contract.RequiresNotNull(catalogXmlNavigator, nameof(catalogXmlNavigator));
			logger = IocContainer.Instance.Get<ILogger<CatalogProvider>>();
			this.catalogXmlNavigator = catalogXmlNavigator;
			ValidateSchema(catalogXmlNavigator, false);
			if (customerOverridesXmlNavigator != null)
			{
				this.customerOverridesXmlNavigator = customerOverridesXmlNavigator;
				ValidateSchema(customerOverridesXmlNavigator, true);
			}
			DataSource = dataSource;
			// Both navigators must be assigned before this call, because NamedElements merges
			// elements from both documents.
			ExtractModules();
			ExtractGlobalExcludeColumns();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Errors from all three passes are gathered into one list and thrown together.
		/// Cancellation throws out of a pass and discards the errors collected so far.
		/// </summary>
		public void ValidateCatalogAgainstDataSource(Action<string> progressUpdateAction, CancellationToken cancellationToken)
		{
			var validationErrors = new List<string>();
			ValidateTables(progressUpdateAction, cancellationToken, validationErrors);
			ValidateCubes(progressUpdateAction, cancellationToken, validationErrors);
			ValidateRelationships(progressUpdateAction, cancellationToken, validationErrors);
			if (validationErrors.Any())
			{
				throw new CatalogValidationException(validationErrors);
			}
		}

		/// <summary>
		/// A null provider is accepted and logged at debug level; DeserializeTable then skips
		/// AdjustTable. Tables that are already cached are not adjusted again.
		/// </summary>
		public virtual void UseTableProvider(ICatalogTableProvider tableProvider)
		{
			if (tableProvider == null)
			{
				logger.LogDebug($"The table provider for data source '{DataSource?.Name}' is null.  Catalog: '{catalogXmlNavigator.CatalogName}'");
			}
			this.tableProvider = tableProvider;
		}

		/// <summary>
		/// Cube elements come from the merged documents, but module references are read through the
		/// master navigator only. References to unknown module names are skipped. A cube that
		/// references two modules is listed under both.
		/// </summary>
		public MultiValueDictionary<Module, NameAndCaption> GetCubesByModule()
		{
			var result = new MultiValueDictionary<Module, NameAndCaption>();
			var cubes = NamedElements(nav => nav.Cubes.Cubes());
			foreach (var cube in cubes)
			{
				var modules = catalogXmlNavigator.Modules.ModuleReferences(cube);
				foreach (XElement moduleReference in modules)
				{
					if (modulesByName.TryGetValue(moduleReference.NameAttributeValue(), out var module))
					{
						result.Add(module, new NameAndCaption { Name = cube.NameAttributeValue(), Caption = cube.CaptionAttributeValue() });
					}
				}
			}
			return result;
		}

		/// <summary>
		/// A fresh identifier is taken from the IoC container and stamped with the master catalog's
		/// version and name.
		/// </summary>
		public ISchemaIdentifier SchemaIdentifier()
		{
			var result = IocContainer.Instance.Get<ISchemaIdentifier>();
			result.Version = catalogXmlNavigator.Version;
			result.Name = catalogXmlNavigator.CatalogName;
			return result;
		}

		/// <summary>
		/// Only the master catalog is read. When the element exists, both assemblyName and typeName
		/// are read directly, so each attribute must be present. Without the element, an empty
		/// SecurityProvider is returned.
		/// </summary>
		public SecurityProvider SecurityProvider()
		{
			var result = new SecurityProvider();
			var securityProviderElement = catalogXmlNavigator.SecurityProviderElement();
			if (securityProviderElement != null)
			{
				result.AssemblyName = securityProviderElement.Attribute("assemblyName").Value;
				result.TypeName = securityProviderElement.Attribute("typeName").Value;
			}
			return result;
		}

		/// <summary>
		/// Same pattern as SecurityProvider: the master catalog only, and both attributes are
		/// required when the element exists.
		/// </summary>
		public SegmentProvider SegmentProvider()
		{
			var result = new SegmentProvider();
			var segmentProviderElement = catalogXmlNavigator.SegmentProviderElement();
			if (segmentProviderElement != null)
			{
				result.AssemblyName = segmentProviderElement.Attribute("assemblyName").Value;
				result.TypeName = segmentProviderElement.Attribute("typeName").Value;
			}
			return result;
		}

		public DataDictionaryProvider DataDictionaryProvider()
		{
			var result = new DataDictionaryProvider();
			var ddpElement = catalogXmlNavigator.DataDictionaryProviderElement();
			if (ddpElement != null)
			{
				result.AssemblyName = ddpElement.Attribute("assemblyName").Value;
				result.TypeName = ddpElement.Attribute("typeName").Value;
			}
			return result;
		}

		/// <summary>
		/// Returns an empty string when the master catalog has no physical schema element. When the
		/// element exists, its endpoint attribute must be present.
		/// </summary>
		public string SchemaMetadataEndpoint()
		{
			var result = string.Empty;
			var metadataEndpoint = catalogXmlNavigator.PhysicalSchemaElement();
			if (metadataEndpoint != null)
			{
				result = metadataEndpoint.Attribute("endpoint").Value;
			}
			return result;
		}

		/// <summary>
		/// The table provider's assembly and type names are returned in a DataDictionaryProvider,
		/// read from the master catalog's table provider element.
		/// </summary>
		public DataDictionaryProvider TableProvider()
		{
			var result = new DataDictionaryProvider();
			var table = catalogXmlNavigator.TableProviderElement();
			if (table != null)
			{
				result.AssemblyName = table.Attribute("assemblyName").Value;
				result.TypeName = table.Attribute("typeName").Value;
			}
			return result;
		}

		public IEnumerable<Module> AllModules()
		{
			return modulesByName.Values;
		}

		/// <summary>
		/// Override cube names are appended after the master catalog's names.
		/// </summary>
		public IEnumerable<string> GetCubeUniqueNames()
		{
			var result = new UniqueList<string>(catalogXmlNavigator.Cubes.CubeUniqueNames());
			if (customerOverridesXmlNavigator != null)
			{
				result.AddRange(customerOverridesXmlNavigator.Cubes.CubeUniqueNames());
			}
			return result;
		}

		/// <summary>
		/// Both preconditions are checked first. HasCube and GetCube may each search the XML for a
		/// cube that is not yet cached.
		/// </summary>
		public string MeasuresDimensionName(string cubeUniqueName)
		{
			Contract.RequiresNotNullOrEmpty(cubeUniqueName, nameof(cubeUniqueName));
			Contract.Requires<ArgumentException>(HasCube(cubeUniqueName), $"Catalog does not have a cube named '{cubeUniqueName}'.");
			return GetCube(cubeUniqueName).MeasuresDimensionProperties.MeasuresDimensionName;
		}

		/// <summary>
		/// Element names come from the name attribute. An element without one yields null.
		/// </summary>
		public IEnumerable<string> GetMeasureGroupNames()
		{
			var result = new UniqueList<XElement>(catalogXmlNavigator.MeasureGroups.MeasureGroups());
			if (customerOverridesXmlNavigator != null)
			{
				result.AddRange(customerOverridesXmlNavigator.MeasureGroups.MeasureGroups());
			}
			return result.Select(mg => mg.Attribute("name")?.Value);
		}

		/// <summary>
		/// The cube comes from the override document when it defines the cube there; otherwise it
		/// comes from the master. Its measure groups are read from that same document, not merged.
		/// Each group is freshly deserialized and gets no substitute-dimension links.
		/// </summary>
		public IEnumerable<MeasureGroup> GetMeasureGroupsForCube(string cubeName)
		{
			XElement cube = null;
			CatalogXmlNavigator.MeasureGroupHelper measureGroupHelper = null;
			if (customerOverridesXmlNavigator != null)
			{
				var cubeHelper = new CatalogXmlNavigator.CubeHelper(customerOverridesXmlNavigator);
				measureGroupHelper = new CatalogXmlNavigator.MeasureGroupHelper(customerOverridesXmlNavigator);
				cube = cubeHelper.GetCube(cubeName);
			}
			if (cube == null)
			{
				var cubeHelper = new CatalogXmlNavigator.CubeHelper(catalogXmlNavigator);
				measureGroupHelper = new CatalogXmlNavigator.MeasureGroupHelper(catalogXmlNavigator);
				cube = cubeHelper.GetCube(cubeName);
			}
			var measureGroupElements = measureGroupHelper.MeasureGroupsInCube(cube);
			var result = new List<MeasureGroup>();
			foreach (var measureGroupElement in measureGroupElements)
			{
				result.Add(MeasureGroup(measureGroupElement));
			}
			return result;
		}

		/// <summary>
		/// A cache hit is checked under the lock. A miss falls back to an XML search outside the
		/// lock, which finds the element without deserializing or caching it.
		/// </summary>
		public bool HasCube(string cubeUniqueName)
		{
			bool result;
			lock (getCubeSynchRoot)
			{
				result = cubesByName.ContainsKey(cubeUniqueName);
			}
			if (!result)
			{
				result = NamedElement(nav => nav.Cubes.GetCube(cubeUniqueName), out var _) != null;
			}
			return result;
		}

		public Cube GetCube(string cubeUniqueName)
		{
			Contract.RequiresNotNullOrEmpty(cubeUniqueName, nameof(cubeUniqueName));
			Cube result;
			lock (getCubeSynchRoot)
			{
				// The cache read and the load from XML both run under the lock, so two callers
				// cannot both miss the same cached cube.
				if (!cubesByName.TryGetValue(cubeUniqueName, out result))
				{
					// NamedElement prefers the override document's cube element.
					var cubeElement = NamedElement(nav => nav.Cubes.GetCube(cubeUniqueName), out var _);
					if (cubeElement != null)
					{
						result = Deserialize<Cube>(cubeElement);
						if (result != null)
						{
							// Non-persistable state must be reset before attribute discovery.
							// Discovery runs only on the first load, because later calls return
							// the cached cube.
							result.ResetNonPersistables(this, modulesByName);
							DiscoverAttributes(result, result.CubeDimensions);
							DiscoverAttributes(result, result.MeasuresDimension);
							// Cached under the deserialized Name rather than the requested name.
							// If the two differ, later requests for the requested name miss the
							// cache and deserialize the cube again.
							cubesByName[result.Name] = result;
						}
					}
				}
			}
			// Runs on every call, cached cubes included, outside the lock.
			// AddLinksForSubstitutedDimensionsRecursive skips any object that already links to the
			// substitute, so repeated calls add no duplicate links.
			if (result != null && substitutedDimensions.Any())
			{
				foreach (var queryGroup in result.QueryGroups)
				{
					foreach (var mg in queryGroup.MeasureGroups.OfType<RelatableMeasureGroup>())
					{
						AddLinksForSubstitutedDimensions(mg);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null for names found in neither document, and records them in removedDimensions.
		/// Nothing in this class clears that record, so the name stays unresolved even if the XML
		/// changes. Hits are cached by the dimension's own Name.
		/// </summary>
		public virtual Dimension Dimension(string dimensionName)
		{
			Contract.RequiresNotNullOrEmpty(dimensionName, nameof(dimensionName));
			if (!dimensionsByName.TryGetValue(dimensionName, out var dimension))
			{
				if (!removedDimensions.ContainsKey(dimensionName))
				{
					var dimensionElement = NamedElement(nav => nav.Dimensions.DataDimension(dimensionName), out var _);
					if (dimensionElement == null)
					{
						removedDimensions[dimensionName] = true;
					}
					else
					{
						// DeserializeDimension throws NotImplementedException for an element type
						// it does not know.
						dimension = DeserializeDimension(dimensionElement);
						dimension.ResetNonPersistables(this, null);
						dimensionsByName[dimension.Name] = dimension;
					}
				}
			}
			return dimension;
		}

		/// <summary>
		/// Deserializes every dimension from the merged documents on each call, and keeps those
		/// that declare AllowsDimensionSecurity. Each kept dimension replaces any instance cached
		/// under its name. A reset failure is logged and rethrown, so the whole call fails.
		/// </summary>
		public List<Dimension> DimensionsAllowingDimensionSecurity()
		{
			var allDimensions = NamedElements(x => x.Dimensions.DataDimensions())
				.Select(DeserializeDimension).ToList();
			var result = new List<Dimension>();
			foreach (var dimension in allDimensions)
			{
				if ((dimension as IAllowsDimensionSecurity)?.AllowsDimensionSecurity ?? false) // ReSharper disable ConditionIsAlwaysTrueOrFalse
				{
					try
					{
						dimension.ResetNonPersistables(this, null);
						result.Add(dimension);
						dimensionsByName[dimension.Name] = dimension;
					}
					catch (Exception ex)
					{
						logger.LogError(ex, $"Unable to retrieve dimension '{dimension.Name}' from the catalog.");
						throw;
					}
				}
			}
			return result; // ReSharper restore ConditionIsAlwaysTrueOrFalse
		}

		/// <summary>
		/// Matches the cube's own measure groups by name, ignoring case. If none matches, it falls
		/// back to a catalog-wide lookup, which returns a fresh object that is not part of the
		/// cube.
		/// </summary>
		public virtual MeasureGroup MeasureGroup(Cube cube, string measureGroupName)
		{
			var result = cube.MeasureGroups.FirstOrDefault(mg => mg.Name.Equals(measureGroupName, StringComparison.OrdinalIgnoreCase));
			if (result == null)
			{
				result = MeasureGroup(measureGroupName);
			}
			else if (result is RelatableMeasureGroup relatableMeasureGroup)
			{
				AddLinksForSubstitutedDimensions(relatableMeasureGroup);
			}
			return result;
		}

		/// <summary>
		/// Not cached: each call deserializes a new measure group and then adds any
		/// substitute-dimension links to it.
		/// </summary>
		public virtual MeasureGroup MeasureGroup(string measureGroupName)
		{
			Contract.RequiresNotNullOrEmpty(measureGroupName, nameof(measureGroupName));
			MeasureGroup result = null;
			var measureGroupElement = NamedElement(nav => nav.MeasureGroups.MeasureGroup(measureGroupName), out var _);
			if (measureGroupElement != null)
			{
				result = MeasureGroup(measureGroupElement);
			}
			if (result is RelatableMeasureGroup relatableMeasureGroup)
			{
				AddLinksForSubstitutedDimensions(relatableMeasureGroup);
			}
			return result;
		}

		/// <summary>
		/// Cached by Name once found. A missing name returns null and is not remembered, so the
		/// next call searches the XML again.
		/// </summary>
		public virtual Relationship Relationship(string relationshipName)
		{
			Contract.RequiresNotNullOrEmpty(relationshipName, nameof(relationshipName));
			if (!relationshipsByName.TryGetValue(relationshipName, out var result))
			{
				var relationshipElement = NamedElement(nav => nav.Relationships.Relationship(relationshipName), out var _);
				if (relationshipElement != null)
				{
					result = Deserialize<Relationship>(relationshipElement);
					result.ResetNonPersistables(this, null);
					relationshipsByName[result.Name] = result;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null when the catalog has no table by this name. Otherwise the catalog entity is
		/// mapped to a data-layer Entity through Mappings.
		/// </summary>
		public Entity DatabaseTable(string tableName)
		{
			Contract.RequiresNotNullOrEmpty(tableName, nameof(tableName));
			Entity result = null;
			var catalogTable = Table(tableName);
			if (catalogTable != null)
			{
				result = ToDatabaseTable(catalogTable);
			}
			return result;
		}

		/// <summary>
		/// Each call deserializes every table again, which also refreshes tablesByName, and maps
		/// each one to a data-layer Entity.
		/// </summary>
		public IEnumerable<Entity> AllTables()
		{
			var result = new List<Entity>();
			var catalogTables = AllCatalogTables();
			foreach (var catalogTable in catalogTables)
			{
				var table = ToDatabaseTable(catalogTable);
				result.Add(table);
			}
			return result;
		}

		/// <summary>
		/// An override table element replaces the master element with the same name.
		/// DeserializeTable caches every table it builds.
		/// </summary>
		public IEnumerable<SerializedObjects.DataSources.Entities.Entity> AllCatalogTables()
		{
			var result = new List<SerializedObjects.DataSources.Entities.Entity>();
			var tablesElements = NamedElements(nav => nav.Tables.Tables());
			foreach (var tableElement in tablesElements)
			{
				var table = DeserializeTable(tableElement);
				if (table != null)
				{
					result.Add(table);
				}
			}
			return result;
		}

		/// <summary>
		/// Columns for the table are discovered and cached on first use. The match on column name
		/// ignores case. The cached column is cloned before UpdateTable, so rebinding it to the
		/// caller's table leaves the cache unchanged. A miss logs a warning that includes the
		/// schema identifier and returns null.
		/// </summary>
		public virtual Column DatabaseColumn(string catalogTableName, string columnName, Entity table)
		{
			Contract.RequiresNotNullOrEmpty(catalogTableName, nameof(catalogTableName));
			Contract.RequiresNotNullOrEmpty(columnName, nameof(columnName));
			var catalogTable = Table(catalogTableName);
			DiscoverColumns(catalogTable);
			var result = columnsByTable[catalogTable.Name].FirstOrDefault(c => c.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase));
			if (result == null)
			{
				logger.LogWarning(
					$"Cannot find the column '{catalogTableName}'.'{columnName}' in the database. It could be that this report was created for a different ERP version.{Environment.NewLine}{Environment.NewLine}{SchemaIdentifier()}");
			}
			else
			{
				result = (Column)result.Clone();
				result.UpdateTable(table);
			}
			return result;
		}

		/// <summary>
		/// The pseudo-table name [LookupDimension] always passes. Otherwise the columns declared in
		/// the catalog are checked with an exact, case-sensitive name match. If that fails, the
		/// data source's metadata is loaded and checked ignoring case. The message is set only when
		/// both checks fail.
		/// </summary>
		public bool ValidateColumnExists(string catalogTableName, string columnName, out string validationMessage)
		{
			var success = false;
			validationMessage = null;
			if (catalogTableName == "[LookupDimension]")
			{
				success = true;
			}
			else
			{
				var catalogTable = Table(catalogTableName);
				if (catalogTable == null)
				{
					validationMessage = $"Could not find table '{catalogTableName}.'";
				}
				else
				{
					success = catalogTable.Columns.Any(c => c.Name.Equals(columnName));
					if (!success)
					{
						var databaseTable = ToDatabaseTable(catalogTable);
						DataSource.GetEntityMetaData(databaseTable);
						success = databaseTable.Columns.FirstOrDefault(c => string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase)) != null;
						if (!success)
						{
							validationMessage = $"Could not find column '{columnName}' in catalog table '{catalogTableName}'.";
						}
					}
				}
			}
			return success;
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Each linked dimension is cloned, so renaming it or setting its alias does not change the
		/// cached instance. The table alias defaults to the dimension name, and the link's hint
		/// overrides it. Whatever instance args.AddDimension returns is the one used afterwards.
		/// For data dimensions, the table name is recorded and that dimension's own links are
		/// followed recursively.
		/// </summary>
		internal void DiscoverDimensionRelationships(IHasDimensionLinks dimensionOrMeasureGroup, MeasureGroupResetNonPersistablesArgs args)
		{
			foreach (var link in dimensionOrMeasureGroup.DimensionLinks)
			{
				var dimension = Dimension(link.TargetDimensionName);
				if (dimension != null)
				{
					dimension = (Dimension)dimension.Clone();
					if (link.HasUniqueNameOverride)
					{
						// Keeps the catalog name in OriginalName before the link's unique name
						// replaces it.
						dimension.OriginalName = dimension.Name;
						dimension.Name = link.DimensionName;
					}
					var tableAlias = dimension.Name;
					if (link.HasHint)
					{
						tableAlias = link.Hint;
					}
					if (link.HasCaptionOverride)
					{
						dimension.Caption = link.DimensionCaptionOverride;
					}
					dimension = args.AddDimension(dimension);
					if (dimension is DataDimension dataDimension)
					{
						dataDimension.Table.Alias = tableAlias;
						args.TableNames.Add(dataDimension.TableName);
						DiscoverDimensionRelationships(dataDimension, args);
					}
				}
			}
		}

		/// <summary>
		/// Checks the cache first, then the merged XML. A name found in neither gives a null
		/// element, and DeserializeTable returns null for it.
		/// </summary>
		internal virtual SerializedObjects.DataSources.Entities.Entity Table(string tableViewName)
		{
			if (!tablesByName.TryGetValue(tableViewName, out var result))
			{
				var table = NamedElement(nav => nav.Tables.Table(tableViewName), out var _);
				result = DeserializeTable(table);
			}
			return result;
		}

		/// <summary>
		/// Searches cached tables first, matching a Table's physical TableName or an ApiEntity's
		/// Name. If nothing matches, the merged XML is searched by the table attribute and then by
		/// the name attribute. The catalog name attribute of the match is returned, or null.
		/// </summary>
		public string CatalogTableName(string physicalTableName)
		{
			var result = tablesByName.FirstOrDefault(kvp => (kvp.Value is Table table && table.TableName == physicalTableName)
			                                                || (kvp.Value is ApiEntity apiTable && apiTable.Name == physicalTableName)).Key;
			if (result == null)
			{
				var tableNameElements = NamedElements(nav => nav.Tables.Tables());
				var tableNameElement = tableNameElements.FirstOrDefault(e => e.Attribute("table")?.Value == physicalTableName)
					?? tableNameElements.FirstOrDefault(e => e.Attribute("name")?.Value == physicalTableName);
				result = tableNameElement?.Attribute("name")?.Value;
			}
			return result;
		}

		/// <summary>
		/// Returns true when one of the measure group's ColumnsEqual criteria joins this column, on
		/// its left side, to the code or caption column of a linked dimension that has member
		/// captions. Dimension names are compared case-sensitively; column names ignore case.
		/// </summary>
		internal bool IsColumnRelatedDimensionsCaptionOrNameColumn(Cube cube, RelatableMeasureGroup measureGroup, Column column)
		{
			var dimensions = cube.AllDimensions().OfType<IHasMemberCaptions>();
			foreach (var dimensionLink in measureGroup.DimensionLinks)
			{
				var relationship = Relationship(dimensionLink.RelationshipName);
				var dim = dimensions.FirstOrDefault(d => d.Name == dimensionLink.DimensionName);
				if (dim != null && dim.HasMemberCaptions)
				{
					foreach (var columnEqual in relationship.LinkCriteria.OfType<ColumnsEqual>())
					{
						if (columnEqual.LeftColumn.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase))
						{
							if (dim.MemberCaption.CodeColumn.Equals(columnEqual.RightColumn, StringComparison.OrdinalIgnoreCase)
							    || dim.MemberCaption.CaptionColumn.Equals(columnEqual.RightColumn, StringComparison.OrdinalIgnoreCase))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}


		/// <summary>
		/// Looks up the column under its lower-cased name, so the dictionary must be keyed by
		/// lower-case names. Falls back to the column's own caption.
		/// </summary>
		internal string GetColumnCaption(Dictionary<string, Core.Catalog.SerializedObjects.DataSources.Columns.Column> catalogColumns, Column column)
		{
			var result = column.Caption;
			if (catalogColumns.TryGetValue(column.ColumnName.ToLower(), out var catalogColumn))
			{
				result = catalogColumn.Caption;
			}
			return result;
		}

		/// <summary>
		/// A column is excluded if it appears in the global list, in the table's own exclusions or,
		/// when a dimension is given, in that dimension's column visibility.
		/// </summary>
		internal bool IsExcludedColumn(SerializedObjects.DataSources.Entities.Entity table, DataDimension dimension, Column column)
		{
			var upperColumnName = column.ColumnName.ToUpperInvariant();
			var result = globalExcludeColumns.Contains(upperColumnName) || table.IsExcludedColumn(column.ColumnName); // ReSharper disable ConditionIsAlwaysTrueOrFalse
			if (!result && dimension != null) // ReSharper restore ConditionIsAlwaysTrueOrFalse
			{
				result = dimension.ColumnVisibility.IsExcludedColumn(column.ColumnName);
			}
			return result;
		}

		/// <summary>
		/// Columns are fetched and cached on the first call for a table. Later calls return the
		/// cached sequence.
		/// </summary>
		public IEnumerable<Column> DatabaseColumns(string catalogTableName)
		{
			var table = Table(catalogTableName);
			DiscoverColumns(table);
			return columnsByTable[catalogTableName];
		}

		/// <summary>
		/// The tables to fetch are keyed by their mapped data-layer Entity, so each one leads back
		/// to its catalog name. A table that is missing from the batch result stays uncached.
		/// </summary>
		public void CacheColumns(IEnumerable<string> tableNames)
		{
			var provider = IocContainer.Instance.Get<ColumnProvider>();
			var tablesToRetrieve = new Dictionary<Entity, string>();
			foreach (var tableName in tableNames)
			{
				// Tables that are already cached are injected straight from the cache. The others
				// are fetched in one batch call. Empty cached entries are not injected, because
				// First() throws on an empty sequence.
				if (!columnsByTable.ContainsKey(tableName))
				{
					var databaseTable = DatabaseTable(tableName);
					tablesToRetrieve[databaseTable] = tableName;
				}
				else
				{
					var columns = columnsByTable[tableName];
					if (columns.Any())
					{
						DataSource.InjectCachedColumns(columns.First().Table, columns);
					}
				}
			}
			if (tablesToRetrieve.Any())
			{
				var newColumnsMulti = provider.DatabaseColumns(tablesToRetrieve, this);
				foreach (var tableRetrieve in tablesToRetrieve)
				{
					if (newColumnsMulti.TryGetValue(tableRetrieve.Key, out var newColumns))
					{
						var catalogTable = Table(tableRetrieve.Value);
						// Adds the catalog's calculated columns next to the physical ones before
						// the columns are injected into the data source.
						CacheColumnsInTable(catalogTable, tableRetrieve.Key, newColumns);
						DataSource.InjectCachedColumns(tableRetrieve.Key, newColumns);
					}
				}
			}
		}

		/// <summary>
		/// Every registered substitute dimension is appended, whichever cube it came from.
		/// </summary>
		public IEnumerable<Dimension> AllDimensions(Cube cube)
		{
			var result = cube.AllDimensions().ToList();
			result.AddRange(substitutedDimensions.Values.Select(s => s.NewDimension));
			return result;
		}

		/// <summary>
		/// Registering the substitute in dimensionsByName makes Dimension() return it. A substitute
		/// without attributes discovers them with an empty link list. Cubes already cached get
		/// links straight away; cubes loaded later get them in GetCube.
		/// </summary>
		public void AddSubstituteDimension(DataDimension newDimension, DataDimension originalDimension)
		{
			logger.LogDebugOnly(() => $"Adding substitute dimension '{newDimension.Name}' to replace dimension '{originalDimension.Name}'.");
			dimensionsByName[newDimension.Name] = newDimension;
			substitutedDimensions[newDimension.Name] = new DimensionSubstitution
			{
				NewDimension = newDimension,
				OldDimension = originalDimension
			};
			if (!newDimension.Attributes.Any())
			{
				newDimension.DiscoverAttributes(this, new List<DimensionLink>());
			}
			foreach (var cube in cubesByName.Values)
			{
				foreach (var mg in cube.CubeMeasureGroups.OfType<RelatableMeasureGroup>())
				{
					AddLinksForSubstitutedDimensions(mg);
				}
			}
		}

		/// <summary>
		/// Does nothing for a name that is not registered. Otherwise the substitute leaves the
		/// dimension cache, and links whose DimensionName equals the name are removed from cached
		/// cubes' measure groups and the dimensions they link to.
		/// </summary>
		public void RemoveSubstituteDimension(string dimensionName)
		{
			logger.LogDebugOnly(() => $"Removing substitute dimension '{dimensionName}'.");
			if (substitutedDimensions.Remove(dimensionName))
			{
				dimensionsByName.Remove(dimensionName);
				foreach (var cube in cubesByName.Values)
				{
					foreach (var mg in cube.CubeMeasureGroups.OfType<RelatableMeasureGroup>())
					{
						RemoveLinksForSubstitutedDimensionsRecursive(mg, dimensionName);
					}
				}
			}
		}

		/// <summary>
		/// Discovers all linked dimensions to the given dimension, recursively going through each linked dimension and discovering its links as well.
		/// </summary>
		public HashSet<Dimension> DiscoverLinkedDimensionsRecursive(DataDimension parentDimension)
		{
			var result = new HashSet<Dimension>();
			DiscoverLinkedDimensionsRecursive(parentDimension, result);
			return result;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Only the data source reference is replaced. Columns already cached in columnsByTable are
		/// kept.
		/// </summary>
		public void UseDataSource(DataSource dataSource)
		{
			DataSource = dataSource;
		}

		#endregion

		#region Non-Public Methods

		/// <summary>
		/// Creates a new measure group deserialized from the given XML element, chosen by the element's name.
		/// </summary>
		/// <param name="measureGroupElement">An XML element whose name is SingleTableMeasureGroup, MultipleTableMeasureGroup or UnionedMeasureGroup.</param>
		/// <returns>A new SingleTableMeasureGroup, MultipleTableMeasureGroup or UnionedMeasureGroup.</returns>
		/// <exception cref="NotImplementedException">The element's name is not a known measure group type.</exception>
		private MeasureGroup MeasureGroup(XElement measureGroupElement)
		{
			MeasureGroup result;
			if (measureGroupElement.Name.LocalName == typeof(SingleTableMeasureGroup).Name.StringAfterLast("."))
			{
				result = Deserialize<SingleTableMeasureGroup>(measureGroupElement);
			}
			else if (measureGroupElement.Name.LocalName == typeof(MultipleTableMeasureGroup).Name.StringAfterLast("."))
			{
				result = Deserialize<MultipleTableMeasureGroup>(measureGroupElement);
			}
			else if (measureGroupElement.Name.LocalName == typeof(UnionedMeasureGroup).Name.StringAfterLast("."))
			{
				result = Deserialize<UnionedMeasureGroup>(measureGroupElement);
			}
			else
			{
				throw new NotImplementedException("Unknown type: " + measureGroupElement.Name.LocalName);
			}
			return result;
		}

		private void ValidateSchema(CatalogXmlNavigator catalogNavigator, bool isCustomerOverride)
		{
			// Override documents are never schema-validated.
			if (!isCustomerOverride) // only the master schema is validated
			{
				var validator = new CatalogXmlValidator(catalogNavigator);
				if (!validator.Validate()) // this call validates the catalog against the schema
				{
					throw new CatalogValidationException(validator.ValidationMessages.Select(e => e.Message));
				}
			}
		}

		/// <summary>
		/// The columns are fetched at most once per table name. On failure the error is logged and
		/// rethrown and nothing is cached, so a later call tries again.
		/// </summary>
		private void DiscoverColumns(SerializedObjects.DataSources.Entities.Entity table)
		{
			if (!columnsByTable.Keys.Contains(table.Name))
			{
				var databaseTable = ToDatabaseTable(table);
				IEnumerable<Column> columnsInTable;
				try
				{
					columnsInTable = IocContainer.Instance.Get<ColumnProvider>().DatabaseColumns(databaseTable, this);
				}
				catch (Exception ex)
				{
					logger.LogError(ex, $"An unexpected error occurred while getting the columns for schema table '{table.Name}'.");
					throw;
				}
				CacheColumnsInTable(table, databaseTable, columnsInTable);
			}
		}

		/// <summary>
		/// A null or empty result caches an empty sequence as a marker. Otherwise the physical
		/// columns are cached, followed by calculated columns built from the catalog.
		/// </summary>
		private void CacheColumnsInTable(SerializedObjects.DataSources.Entities.Entity table, Entity databaseTable, IEnumerable<Column> columnsInTable)
		{
			if (columnsInTable?.Any() == true)
			{
				var calculatedColumns = table.Columns.OfType<Core.Catalog.SerializedObjects.DataSources.Columns.CalculatedColumn>();
				columnsInTable.ForEach(c => columnsByTable.Add(table.Name, c));
				// A calculated column is skipped only when it allows planning submission and a
				// physical column of the same name exists. For example, a calculated "Margin" with
				// AllowPlanningSubmission set is skipped if the table has a physical "Margin";
				// with the flag cleared it is added anyway.
				foreach (var catalogCalculatedColumn in calculatedColumns.Where(cc => !cc.AllowPlanningSubmission || !columnsInTable.Any(c => c.ColumnName == cc.Name)))
				{
					var calculatedColumn = new CoreCalculatedColumn(databaseTable, catalogCalculatedColumn.Name, columnsInTable, false);
					calculatedColumn.DataSourceDataType = catalogCalculatedColumn.DataType.ToDotNetType();
					calculatedColumn.VariantType = catalogCalculatedColumn.DataType;
					calculatedColumn.AllowPlanningSubmission = catalogCalculatedColumn.AllowPlanningSubmission;
					foreach (var expression in catalogCalculatedColumn.Expressions)
					{
						// Each dialect maps to one expression. A later expression with the same
						// dialect replaces the earlier one.
						calculatedColumn.Expressions[expression.Dialect] = expression.Expression;
					}
					columnsByTable.Add(table.Name, calculatedColumn);
				}
			}
			else
			{
				columnsByTable[table.Name] = Enumerable.Empty<Column>();
			}
		}

		/// <summary>
		/// Ordinals start at 1 and follow the order the merged elements are returned. A module name
		/// repeated within the merge keeps the later element.
		/// </summary>
		private void ExtractModules()
		{
			var moduleElements = NamedElements(nav => nav.Modules.Modules());
			var ordinal = 0;
			foreach (var moduleElement in moduleElements)
			{
				var module = Deserialize<Module>(moduleElement);
				module.Ordinal = ++ordinal;
				modulesByName[module.Name] = module;
			}
		}

		/// <summary>
		/// Deserialize the catalog element into serialized catalog objects.
		/// </summary>
		/// <typeparam name="T">The type of serializable object.</typeparam>
		/// <param name="element">The element to deserialize.</param>
		/// <returns>An instance of an object serialized from the element.</returns>
		[DebuggerStepThrough]
		protected T Deserialize<T>(XElement element)
		{
			Contract.RequiresNotNull(element, nameof(element));
			T result;
			var serializer = new XmlSerializer(typeof(T));
			using (var reader = XmlReader.Create(new StringReader("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + element)))
			{
				result = (T)serializer.Deserialize(reader);
			}
			return result;
		}

		/// <summary>
		/// Each cube measure group contributes its own attributes to the measures dimension.
		/// </summary>
		private void DiscoverAttributes(Cube cube, MeasuresDimension measuresDimension)
		{
			foreach (var measureGroup in cube.CubeMeasureGroups)
			{
				var measureGroupAttributes = measureGroup.DiscoverAttributes(this, cube, measuresDimension);
				measuresDimension.Attributes.AddRange(measureGroupAttributes);
			}
		}

		/// <summary>
		/// The links from every relatable measure group in the cube are pooled, and the whole pool
		/// goes to each data dimension.
		/// </summary>
		private void DiscoverAttributes(Cube cube, IEnumerable<Dimension> dimensions)
		{
			var dimensionLinks = new List<DimensionLink>();
			foreach (var measureGroup in cube.CubeMeasureGroups.OfType<RelatableMeasureGroup>())
			{
				dimensionLinks.AddRange(measureGroup.DimensionLinks);
			}
			foreach (var dataDimension in dimensions.OfType<DataDimension>())
			{
				dataDimension.DiscoverAttributes(this, dimensionLinks);
			}
		}

		/// <summary>
		/// Loads the names of the columns that are excluded globally.
		/// </summary>
		private void ExtractGlobalExcludeColumns()
		{
			var columnNameElements = NamedElements(nav => nav.Columns.ExcludedColumns());
			foreach (var column in columnNameElements)
			{
				AddGlobalExcludeColumn(column);
			}
		}

		protected virtual void AddGlobalExcludeColumn(XElement excludeColumn)
		{
			var columnName = excludeColumn.NameAttributeValue();
			if (!string.IsNullOrWhiteSpace(columnName))
			{
				globalExcludeColumns.Add(columnName.ToUpperInvariant());
			}
		}

		/// <summary>
		/// The override document is searched first, and wasOverridden is true only when it returns
		/// an element. Otherwise the master document's result is returned, which may be null.
		/// </summary>
		protected XElement NamedElement(Func<CatalogXmlNavigator, XElement> elementRetrievalFunction, out bool wasOverridden)
		{
			XElement result = null;
			wasOverridden = false;
			Action<CatalogXmlNavigator> explorer = nav => { result = elementRetrievalFunction(nav); };
			if (customerOverridesXmlNavigator != null)
			{
				explorer(customerOverridesXmlNavigator);
				wasOverridden = result != null;
			}
			if (!wasOverridden)
			{
				explorer(catalogXmlNavigator);
			}
			return result;
		}

		/// <summary>
		/// The master document is read before the override, and elements are keyed by name
		/// attribute, so an override replaces a master element with the same name. For example,
		/// master A and B with override B and C gives A and C plus the override's B. An element
		/// without a name throws CatalogException.
		/// </summary>
		protected IEnumerable<XElement> NamedElements(Func<CatalogXmlNavigator, IEnumerable<XElement>> elementRetrievalFunction)
		{
			var result = new Dictionary<string, XElement>();
			var navs = new List<CatalogXmlNavigator> { catalogXmlNavigator };
			if (customerOverridesXmlNavigator != null)
			{
				navs.Add(customerOverridesXmlNavigator);
			}
			foreach (var navigator in navs)
			{
				foreach (var element in elementRetrievalFunction(navigator))
				{
					var name = element.NameAttributeValue();
					if (string.IsNullOrWhiteSpace(name))
					{
						throw new CatalogException(string.Format("A {0} is missing its name attribute.", element.Name));
					}
					result[name] = element;
				}
			}
			return result.Values;
		}

		/// <summary>
		/// Deserializes a catalog table, view or API entity from the given element and caches it by name.
		/// </summary>
		private SerializedObjects.DataSources.Entities.Entity DeserializeTable(XElement tableElement)
		{
			SerializedObjects.DataSources.Entities.Entity result = null;
			if (tableElement != null)
			{
				var tableType = tableElement.Name.LocalName;
				if (tableType == typeof(Table).Name.StringAfterLast("."))
				{
					var table = Deserialize<Table>(tableElement);
					tableProvider?.AdjustTable(table);
					result = table;
				}
				else if (tableType == typeof(View).Name.StringAfterLast("."))
				{
					result = Deserialize<View>(tableElement);
				}
				else if (tableType == typeof(ApiEntity).Name.StringAfterLast("."))
				{
					result = Deserialize<ApiEntity>(tableElement);
				}
				else
				{
					throw new NotImplementedException($"Unknown type: '{tableType}'");
				}
				result.ResetNonPersistables(this, null);
				tablesByName[result.Name] = result;
			}
			return result;
		}

		/// <summary>
		/// Deserializes a catalog dimension from the given element, chosen by the element's name.
		/// </summary>
		private Dimension DeserializeDimension(XElement dimensionElement)
		{
			Dimension result = null;
			if (dimensionElement != null)
			{
				var dimensionType = dimensionElement.Name.LocalName;
				if (dimensionType == typeof(DataDimension).Name.StringAfterLast("."))
				{
					result = Deserialize<DataDimension>(dimensionElement);
				}
				else if (dimensionType == typeof(PlanningSubstituteDimension).Name.StringAfterLast("."))
				{
					result = Deserialize<PlanningSubstituteDimension>(dimensionElement);
				}
				else if (dimensionType == typeof(LookupDimension).Name.StringAfterLast("."))
				{
					result = Deserialize<LookupDimension>(dimensionElement);
				}
				else
				{
					throw new NotImplementedException("Cannot deserialize catalog dimension, type is unknown: '" + dimensionElement.Name.LocalName + "'");
				}
			}
			return result;
		}

		/// <summary>
		/// Virtual, so a derived provider can change how catalog entities become data-layer
		/// entities.
		/// </summary>
		protected virtual Entity ToDatabaseTable(SerializedObjects.DataSources.Entities.Entity entity)
		{
			Contract.RequiresNotNull(entity, nameof(entity));
			return Mappings.Map<Entity>(entity);
		}

		/// <summary>
		/// Only Table entities are checked, so views and API entities are skipped. Each one is
		/// checked through the data source by its physical TableName. Progress numbering starts at
		/// 1.
		/// </summary>
		private void ValidateTables(Action<string> progressUpdateAction, CancellationToken cancellationToken, List<string> validationErrors)
		{
			var tables = AllCatalogTables().OfType<Table>();
			var totalTables = tables.Count();
			var currentTableNumber = 1;
			foreach (var table in tables)
			{
				cancellationToken.ThrowIfCancellationRequested();
				var progress = $"Validating table {currentTableNumber} of {totalTables}: '{table.Name}'";
				progressUpdateAction(progress);
				if (!DataSource.EntityAccessible(table.TableName))
				{
					validationErrors.Add($"Table {table.TableName} is not accessible.");
				}
				currentTableNumber++;
			}
		}

		/// <summary>
		/// The cancellation check sits outside the try, so cancelling stops the whole validation.
		/// Any other failure on a cube becomes a validation error, and the loop moves on to the
		/// next cube.
		/// </summary>
		private void ValidateCubes(Action<string> progressUpdateAction, CancellationToken cancellationToken, List<string> validationErrors)
		{
			var cubeNames = GetCubeUniqueNames();
			var totalCubes = cubeNames.Count();
			var currentCubeNumber = 1;
			foreach (var cubeName in cubeNames)
			{
				cancellationToken.ThrowIfCancellationRequested();
				try
				{
					var cubeMessage = $"Validating cube {currentCubeNumber} of {totalCubes}: '{cubeName}'";
					progressUpdateAction(cubeMessage);
					var cube = GetCube(cubeName);
					ValidateMeasuresInCube(progressUpdateAction, validationErrors, cubeName, cubeMessage, cube);
					currentCubeNumber++;
				}
				catch (Exception ex)
				{
					validationErrors.Add($"Could not validate cube '{cubeName}'.  Error: {ex.Message}");
				}
			}
		}

		/// <summary>
		/// A source with no resolved Column is reported directly. Otherwise ValidateColumnExists
		/// checks the catalog and then the data source, and its message gets the measure's context
		/// added.
		/// </summary>
		private void ValidateMeasuresInCube(Action<string> progressUpdateAction, List<string> validationErrors, string cubeName, string cubeMessage, Cube cube)
		{
			foreach (var member in cube.MeasuresDimension.Members)
			{
				var measureMessage = $"{cubeMessage}. Checking measure '{member.Name}'";
				progressUpdateAction(measureMessage);
				foreach (var source in member.Sources)
				{
					var context = $"This is used by measure '{member.Name}' in measure group '{member.MeasureGroupName}' which is used in cube '{cubeName}'.";
					var errorMessage = $"Could not find column '{source.ColumnName}' in catalog table '{source.CatalogTableName}'. {context}";
					if (source.Column == null)
					{
						validationErrors.Add(errorMessage);
					}
					else if (!ValidateColumnExists(source.CatalogTableName, source.ColumnName, out var validationMessage))
					{
						validationErrors.Add(validationMessage + " " + context);
					}
				}
			}
		}

		/// <summary>
		/// Only the master document's relationship elements are listed. Each name is then resolved
		/// through Relationship(), which prefers an override definition. Each link criterion is
		/// checked by LinkCriteriaValidator, and a failure on one relationship is recorded before
		/// the loop moves on.
		/// </summary>
		private void ValidateRelationships(Action<string> progressUpdateAction, CancellationToken cancellationToken, List<string> validationErrors)
		{
			var relationshipElements = catalogXmlNavigator.Relationships.Relationships();
			var totalRelationships = relationshipElements.Count();
			var currentRelationshipNumber = 1;
			foreach (var relationshipElement in relationshipElements)
			{
				cancellationToken.ThrowIfCancellationRequested();
				var name = relationshipElement.NameAttributeValue();
				var progress = $"Validating relationship {currentRelationshipNumber} of {totalRelationships}: '{name}'";
				progressUpdateAction(progress);
				try
				{
					var relationship = Relationship(name);
					if (relationship != null)
					{
						relationship.ResetNonPersistables(this, null);
						var linkCriteriaValidator = new LinkCriteriaValidator();
						foreach (var criterion in relationship.LinkCriteria)
						{
							linkCriteriaValidator.ValidateColumns(criterion, name, this, validationErrors);
						}
					}
				}
				catch (Exception ex)
				{
					validationErrors.Add($"Could not validate relationship '{name}'.  Error: {ex.Message}");
				}
				currentRelationshipNumber++;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Applies every registered substitution to the measure group and its linked dimension
		/// chain.
		/// </summary>
		private void AddLinksForSubstitutedDimensions(RelatableMeasureGroup measureGroup)
		{
			foreach (var dimensionSubstitution in substitutedDimensions.Values)
			{
				AddLinksForSubstitutedDimensionsRecursive(measureGroup, dimensionSubstitution.OldDimension, dimensionSubstitution.NewDimension);
			}
		}

		/// <summary>
		/// An object that already links to the substitute is skipped, which makes repeated calls
		/// add nothing and ends the recursion there. The recursion then walks every other linked
		/// data dimension, using the cached instances from Dimension(), so those cached dimensions
		/// gain links too.
		/// </summary>
		private void AddLinksForSubstitutedDimensionsRecursive(IHasDimensionLinks hasLinks, DataDimension oldDimension, DataDimension newDimension)
		{
			if (!hasLinks.DimensionLinks.Any(dl => dl.TargetDimensionName == newDimension.Name))
			{
				var dimensionLink = hasLinks.DimensionLinks.FirstOrDefault(dl => dl.TargetDimensionName == oldDimension.Name);
				if (dimensionLink != null)
				{
					// The substitute dimension is linked through the same prerequisite as the dimension it replaces.
					var tableName = hasLinks is RelatableMeasureGroup relatableMeasureGroup ? relatableMeasureGroup.TableName : hasLinks.Name;
					// For example, a measure group on table Sales that links the old dimension
					// with no prerequisite gets the relationship "Sales_" plus the new name. With
					// prerequisite Region, it gets "Region_" plus the new name.
					var relationshipName = (string.IsNullOrEmpty(dimensionLink.PrerequisiteDimension) ? tableName : dimensionLink.PrerequisiteDimension) + "_" + newDimension.Name;
					var newLink = new DimensionLink
					{
						TargetDimensionName = newDimension.Name,
						RelationshipName = relationshipName,
						PrerequisiteDimension = dimensionLink.PrerequisiteDimension
					};
					hasLinks.DimensionLinks.Add(newLink);
					logger.LogDebugOnly(() => $"Added link to substitute dimension '{newDimension.Name}' to replace '{oldDimension.Name}' in {hasLinks.GetType().FullName} called '{hasLinks.Name}' using relationship '{relationshipName}'.");
				}
				foreach (var link in hasLinks.DimensionLinks.Where(dl => dl.TargetDimensionName != newDimension.Name))
				{
					// Replace links in the dimensional hierarchy
					if (Dimension(link.TargetDimensionName) is DataDimension targetDimension)
					{
						AddLinksForSubstitutedDimensionsRecursive(targetDimension, oldDimension, newDimension);
					}
				}
			}
		}

		private void RemoveLinksForSubstitutedDimensionsRecursive(IHasDimensionLinks hasLinks, string dimensionName)
		{
			// Removes the matching links first, then walks the links that remain, so removed
			// dimensions are not visited.
			hasLinks.DimensionLinks.RemoveAll(dl => dl.DimensionName == dimensionName);
			foreach (var dimensionLink in hasLinks.DimensionLinks)
			{
				if (Dimension(dimensionLink.TargetDimensionName) is DataDimension targetDimension)
				{
					RemoveLinksForSubstitutedDimensionsRecursive(targetDimension, dimensionName);
				}
			}
		}

		/// <summary>
		/// Discovers all linked dimensions to the given dimension, recursively going through each linked dimension and discovering its links as well.
		/// </summary>
		private void DiscoverLinkedDimensionsRecursive(DataDimension parentDimension, HashSet<Dimension> result)
		{
			// Dimension() returns null for unknown names, so null can enter the result set once.
			// Only data dimensions are walked further.
			foreach (var dimension in parentDimension.DimensionLinks.Select(dl => Dimension(dl.TargetDimensionName)))
			{
				if (!result.Contains(dimension))
				{
					result.Add(dimension);
					if (dimension is DataDimension dataDimension)
					{
						DiscoverLinkedDimensionsRecursive(dataDimension, result);
					}
				}
			}
		}

		#endregion
	}
}
