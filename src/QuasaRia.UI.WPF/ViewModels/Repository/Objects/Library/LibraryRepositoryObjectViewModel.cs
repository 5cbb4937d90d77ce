/*
 * Presents a library object from the repository. The constructor reads the object's provider, type
 * name, version and required dimensions from the descriptor's properties, once.
 * CheckCompatibleWithReportDimensions then tests the stored requirements against a report's
 * dimensions. A name without a dot must be a dimension key, while a dotted name must be an
 * attribute of the dimension it resolves to.
 */
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Repository.Objects.Library
{
    public class LibraryRepositoryObjectViewModel : RepositoryObjectViewModel
    {
        /// <summary>
        /// Filled once by the constructor, in descriptor order. When the list is empty, every
        /// report counts as compatible.
        /// </summary>
        private List<string> requiredDimensions = new List<string>();
        private string type;

        public LibraryObjectProvider LibraryObjectProvider { get; private set; }

        public override string Type
        {
            // Null when the descriptor has no type property. Otherwise it is the text after the
            // last dot, humanized into title case: "Some.Namespace.KpiWidget" gives "Kpi Widget".
            get { return type?.StringAfterLast(".").Humanize(LetterCasing.Title); }
        }

        public int RepositoryObjectVersion { get; private set; }

        public LibraryRepositoryObjectViewModel(RepositoryObjectDescriptorModel descriptor)
            : base(descriptor)
        {
            // Only the first value of the property is used. If the property is absent, the
            // provider keeps the enum's default value.
            var libraryObjectProvider = descriptor.PropertyValue("LibraryObject.LibraryObjectProvider")
                .FirstOrDefault();
            if (libraryObjectProvider != null)
            {
                // Text that names no member falls back to Custom. Numeric text such as "7" also
                // parses, even when it matches no defined member.
                if (Enum.TryParse(libraryObjectProvider, out LibraryObjectProvider enumOrdinal))
                {
                    LibraryObjectProvider = enumOrdinal;
                }
                else
                {
                    LibraryObjectProvider = LibraryObjectProvider.Custom;
                }
            }

            type = descriptor.PropertyValue("LibraryObject.Type").FirstOrDefault();
            RepositoryObjectVersion = descriptor.Version;

            // Every value of the property is kept, in order, including any duplicates.
            var requiredDims = descriptor.PropertyValue("LibraryObject.RequiredDimension");
            foreach (var dim in requiredDims)
            {
                requiredDimensions.Add(dim);
            }
        }

        /// <summary>
        /// Stops at the first requirement that is not met, because result is part of the loop
        /// condition. For example, the requirements Time and Product.Colour pass only if the
        /// dictionary has the key Time and the dimension found for Product.Colour has an attribute
        /// whose unique name is Product.Colour, compared ignoring case.
        /// </summary>
        public bool CheckCompatibleWithReportDimensions(Dictionary<string, Dimension> reportDimensions)
        {
            bool result = true;
            for (int i = 0; result && i < requiredDimensions.Count; i++)
            {
                var requiredDimension = requiredDimensions[i];
                // A dot marks an attribute name. Names without a dot are matched as dimension
                // keys.
                if (requiredDimension.Contains("."))    //an attribute
                {
                    var dimUniqueName = NameUtils.GetDimensionUniqueNameFromAttribute(requiredDimension);
                    // This lookup uses the dictionary's own key comparer, whereas the attribute
                    // match below ignores case.
                    if (reportDimensions.TryGetValue(dimUniqueName, out Dimension hasAttributesDim))
                    {
                        var attributeAccessor = hasAttributesDim as IHasAttributes;
                        if (attributeAccessor == null)
                            result = false; // should never happen
                        else
                            result =  attributeAccessor.Attributes.Any(a => a.UniqueName.Equals (requiredDimension, StringComparison.OrdinalIgnoreCase));
                    }
                    else
                        result = false; //should never happen

                }
                else //dimension
                     result = reportDimensions.ContainsKey(requiredDimension);
            }
             
            // True when there are no requirements at all.
            return result;
        }
    }
}
