/*
 * Dimension subtype that holds measures as in-memory children. Its reset gives a blank caption a
 * title-cased form of the name.
 */
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using Humanizer;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace QuasaRia.Core.Catalog.NonSerializedObjects
{
    public class MeasuresDimension:Dimension
    {
        // Holds the measures as 'children' of the dimension itself - not to be persisted
        public List<Measure> Members { get; private set; } = new List<Measure>();

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // A null, empty or whitespace-only caption counts as blank; for example, the name
            // "SalesAmount" becomes "Sales Amount".
            if(string.IsNullOrWhiteSpace(Caption))
            {
                Caption=Name.Humanize(Humanizer.LetterCasing.Title);
            }
        }
    }
}
