/*
 * Cloneable contract for named objects that expose a table, its name and a mutable list of
 * dimension links.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Data.Entities;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks
{
    public interface IHasDimensionLinks:ICloneable
    {
        Entity Table { get; }
        string TableName { get; }
        string Name { get; }
        List<DimensionLink> DimensionLinks { get; }
    }
}
