/*
 * Base class for query group validators. CreateValidator picks the subclass by comparing the
 * element's local name with the names of the MeasuresQueryGroup and UnionedQueryGroup types.
 */
namespace QuasaRia.Core.Catalog.Validation.Queries
{
    using Catalog.SerializedObjects.DataSources.Queries.Measures;
    using Catalog.SerializedObjects.DataSources.Queries.Unions;
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    internal abstract class QueryGroupValidator
    {
        public abstract bool Validate(CatalogXmlValidator catalogValidator, XElement queryGroupElement, IEnumerable<XElement> measureGroupsInCube, IEnumerable<XElement> sharedMeasureGroups, string cubeName);

        public static QueryGroupValidator CreateValidator(XElement queryGroupElement)
        {
            var typeName = queryGroupElement.Name.LocalName;

            // Because nameof is used, the accepted element names follow the serialized class
            // names; renaming either class changes which elements match.
            if (typeName == nameof(MeasuresQueryGroup))
            {
                return new Measures.MeasuresQueryGroupValidator();
            }
            else if (typeName == nameof(UnionedQueryGroup))
            {
                return new Unions.UnionQueryGroupValidator();
            }
            else
            {
                // An unrecognised element name throws instead of adding a message, which stops the
                // whole validation run.
                throw new NotImplementedException($"Unknown QueryGroup type: {typeName}.");
            }
        }
    }
}
