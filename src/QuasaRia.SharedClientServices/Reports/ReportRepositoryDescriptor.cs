/*
 * Extension methods that read report metadata from a descriptor's property values. Each takes the
 * first value of a property and supplies a fallback where it is blank.
 */
using System.Linq;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Schema.Modules;

namespace QuasaRia.SharedClientServices.Reports
{
    public static class ReportRepositoryDescriptor
    {
        public static string ModuleName(this RepositoryObjectDescriptorModel descriptor)
        {
            Contract.RequiresNotNull(descriptor, nameof(descriptor));

            // Takes the first OlapReport.Module value, or null if there is none, and passes it
            // through Module.UpgradeModuleName before returning it.
            return Module.UpgradeModuleName(descriptor.PropertyValue("OlapReport.Module").FirstOrDefault());
        }

        public static string ShortCode(this RepositoryObjectDescriptorModel descriptor)
        {
            Contract.RequiresNotNull(descriptor, nameof(descriptor));

            // A missing, empty or whitespace-only short code becomes "?".
            var shortCode = descriptor.PropertyValue("OlapReport.ShortCode").FirstOrDefault();

            if (string.IsNullOrWhiteSpace(shortCode))
            {
                shortCode = "?";
            }
            return shortCode;
        }

        public static string Summary(this RepositoryObjectDescriptorModel descriptor)
        {
            Contract.RequiresNotNull(descriptor, nameof(descriptor));

            // Falls back from Report.Summary to Report.Description and then to fixed text,
            // treating whitespace-only values as missing.
            var summary = descriptor.PropertyValue("Report.Summary").FirstOrDefault();

            if (string.IsNullOrWhiteSpace(summary))
            {
                summary = descriptor.PropertyValue("Report.Description").FirstOrDefault();
            }

            if (string.IsNullOrWhiteSpace(summary))
            {
                summary = "No summary provided. ";
            }

            return summary;
        }
    }
}
