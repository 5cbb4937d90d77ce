/*
 * Contract for the service that answers catalog lookups. It maps physical table names to catalog
 * names and fetches tables, columns, dimensions, cubes, measure groups, relationships, modules,
 * and the security and segment providers. It also changes state: it caches columns for a set of
 * tables, validates the catalog against a data source, switches the data source in use, and adds
 * or removes substitute dimensions, which are then listed by SubstituteDimensions.
 */
using System.Collections.Generic;

namespace QuasaRia.Core.Catalog
{
   public interface ICatalogProvider
   {
      string CatalogTableName( string physicalTableName );
      Data.Columns.Column DatabaseColumn( string catalogTableName, string columnName, Data.Entities.Entity table );
      IEnumerable<Data.Columns.Column> DatabaseColumns( string catalogTableName );
      Data.Entities.Entity DatabaseTable( string tableName );
      List<SerializedObjects.Dimensions.Dimension> DimensionsAllowingDimensionSecurity();
      SerializedObjects.Dimensions.Dimension Dimension( string dimensionName );
      IEnumerable<SerializedObjects.Modules.Module> AllModules();
      IEnumerable<Data.Entities.Entity> AllTables();
      SerializedObjects.Cube GetCube( string cubeUniqueName );
      Collections.Dictionaries.MultiValueDictionary<SerializedObjects.Modules.Module,GenericClasses.NameAndCaption> GetCubesByModule();
      IEnumerable<string> GetCubeUniqueNames();
      string MeasuresDimensionName( string cubeUniqueName );
      SerializedObjects.Measures.MeasureGroup MeasureGroup( SerializedObjects.Cube cube, string measureGroupName );
      SerializedObjects.DataSources.Relationships.Relationship Relationship( string relationshipName );
      CommonInterfaces.Schema.ISchemaIdentifier SchemaIdentifier();
      SerializedObjects.Security.SecurityProvider SecurityProvider();
      SerializedObjects.Segments.SegmentProvider SegmentProvider();
      void CacheColumns( IEnumerable<string> tableNames );
      bool HasCube( string cubeUniqueName );
      /// <summary>
      /// Progress is reported as text through the callback, and the token lets a long validation be
      /// cancelled.
      /// </summary>
      void ValidateCatalogAgainstDataSource( System.Action<string> progressUpdateAction, System.Threading.CancellationToken cancellationToken );
      IEnumerable<SerializedObjects.Dimensions.Dimension> AllDimensions(SerializedObjects.Cube catalogCube);
      /// <summary>
      /// Registers newDimension as standing in for originalDimension, whereas removal takes only a
      /// dimension name.
      /// </summary>
      void AddSubstituteDimension( SerializedObjects.Dimensions.DataDimension newDimension, SerializedObjects.Dimensions.DataDimension originalDimension );
      void RemoveSubstituteDimension( string dimensionName );
      void UseDataSource( Data.Connections.DataSources.DataSource dataSource );
      IEnumerable<SerializedObjects.Dimensions.Dimension> SubstituteDimensions { get; }
   }
}
