/*
 * Contract for reading an OLAP schema: it names its connection and data source and gives access to
 * cubes, dimensions, members, modules and data dictionary fields, most looked up by a cube unique
 * name. It also exposes flags such as planning support, checks interceptor arguments through
 * IsActive, and offers ClearMemberCache for its member cache.
 */
using System.Collections.Generic;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Data;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Olap.Elements.Cubes;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Schema.DataDictionary;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Olap.Schema.Modules;

namespace QuasaRia.Core.Olap.Schema
{
    public interface ISchemaProvider
    {
        ISchemaIdentifier SchemaIdentifier { get; }
        string ConnectionName { get; }
        string DataSourceName { get; }
        bool IsPlanningSchemaProvider { get; }
        bool AllowWildcardWithNumericType { get; }

        ICatalogProvider CatalogProvider { get; }

        /// <summary>
        /// Two overloads: one finds a dimension by unique name alone, the other within a named
        /// cube.
        /// </summary>
        Dimension GetDimension(string uniqueName);
        Dimension GetDimension(string cubeUniqueName, string uniqueName);
        IEnumerable<Dimension> GetDimensions(string cubeUniqueName);
        IEnumerable<Dimension> GetRelatedDimensions(string cubeUniqueName, string uniqueName);
        MultiValueDictionary<string, Field> GetDataDictionaryInfo(Dimension dimension, string cubeUniqueName);
        IEnumerable<Module> GetAllModules();
        void UseDataDictionaryProvider(IDataDictionaryProvider dataDictionaryProvider);

        Cube GetCube(string cubeUniqueName);
        MultiValueDictionary<Module, NameAndCaption> GetCubesByModule();
        /// <summary>
        /// Both member lookups take canCreateNonDataSourceMember, so the caller chooses whether a
        /// member not from the data source may be made; by code, the key is a Variant.
        /// </summary>
        Member GetMemberByCode(string cubeUniqueName, Dimension dimension, Variant codeValue, bool canCreateNonDataSourceMember);
        Member GetMember(string cubeUniqueName, string memberUniqueName, bool canCreateNonDataSourceMember);

        IEnumerable<Member> GetMembers(GetMembersArgs args);
        IEnumerable<Member> GetMembers(Dimension dimension);

        IEnumerable<DataDimension> GetFilterDimensions(DataDimension dataDimension, string cubeName);

        bool IsActive(SchemaInterceptorEventArgs args);

        void ClearMemberCache();
        MeasuresDimension GetMeasuresDimension(string cubeUniqueName);
    }
    
}
