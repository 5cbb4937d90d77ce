/*
 * Exposes a report's default formats as library objects and writes library formats back into the
 * report. AvailableLibraryObjects lists the current defaults under a given provider.
 * HandlesObjectType maps a DefaultFormat to the formatting provider. Subscribe replaces defaults
 * that share a format type. ResetNonPersistables reapplies updated DefaultFormat objects carried
 * by the reset arguments. Both write paths go through OlapReport.Formatting.ReplaceDefaultFormat.
 */
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Serialization = System.Xml.Serialization;

namespace QuasaRia.Core.Reports.Olap.Plugins
{
    [JsonObject(MemberSerialization.OptIn)]
    [LibraryObjectProvider(LibraryObjectProvider.Formatting)]
    [PluginPriority(PluginPriorityValue)]
    public class FormattingPlugin : OlapPlugin, IPersistable, ILibraryClientPlugin
    {
        private const double PluginPriorityValue = 50;

        /// <summary>
        /// Read from the LibraryObjectProvider attributes on the runtime type, so a subclass
        /// reports its own attributes.
        /// </summary>
        public IEnumerable<LibraryObjectProvider> LibraryProviders => LibraryObjectProviderAttribute.GetLibraryObjectProviders(GetType());

        public FormattingPlugin(OlapReport report, ISecurityInfo securityInfo) : base(report, securityInfo) { }
        
        public FormattingPlugin() { }

        public IEnumerable<AvailableLibraryObject> AvailableLibraryObjects(LibraryObjectProvider libraryObjectProvider)
        {
            var options = new List<AvailableLibraryObject>();
            // Yields one entry per default format and tags every entry with the provider passed
            // in.
            foreach (var defaultFormat in OlapReport.Formatting.DefaultFormats)
            {
                options.Add(new AvailableLibraryObject(defaultFormat, libraryObjectProvider));
            }
            return options;
        }

        public static LibraryObjectProvider HandlesObjectType(ILibraryObject libraryObject)
        {
            // Any other object type maps to None.
            if (libraryObject is DefaultFormat)
            {
                return LibraryObjectProvider.Formatting;
            }

            return LibraryObjectProvider.None;
        }

        /// <summary>
        /// Applies each subscribed library format to the report by replacing the report's default
        /// format, in the order given; formats with no matching default format are returned.
        /// </summary>
        public IEnumerable<ILibraryObject> Subscribe(IEnumerable<ILibraryObject> libraryObjects)
        {
            var notFound = new List<ILibraryObject>();
            var replaced = new List<DefaultFormat>();

            var formats = OlapReport.Formatting.DefaultFormats;

            foreach (var libraryObject in libraryObjects)
            {
                // A direct cast, so a non-DefaultFormat object throws InvalidCastException instead
                // of landing in notFound.
                var defaultFormat = (DefaultFormat) libraryObject;

                // Matching is by FormatType only. If the report has a number format and a date
                // format, a subscribed currency format is returned unapplied.
                if (!formats.Any(f => f.FormatType == defaultFormat.FormatType))
                {
                    notFound.Add(libraryObject);
                    continue;
                }

                OlapReport.Formatting.ReplaceDefaultFormat(defaultFormat);

                replaced.Add(defaultFormat);
            }

            return notFound;
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            var modified = base.ResetNonPersistables(args);

            // The cast throws unless the caller passed OlapResetNonPersistablesEventArgs.
            var defaultFormats = ((OlapResetNonPersistablesEventArgs)args).UpdatedLibraryObjects.OfType<DefaultFormat>();
            if (defaultFormats.Any())
            {
                foreach (var defaultFormat in defaultFormats)
                {
                    OlapReport.Formatting.ReplaceDefaultFormat(defaultFormat);
                }
            }

            // Replacing formats does not change this flag; only the base result is returned.
            return modified;
        }
    }
}
