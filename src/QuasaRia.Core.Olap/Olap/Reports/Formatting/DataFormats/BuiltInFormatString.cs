/*
 * Holds one built-in number format as a .NET format string, its Excel counterpart and a
 * description. Each constructor argument passes Contract.RequiresNotNullOrEmpty before it is
 * assigned, and the private setters leave the constructor as the only place these values are set.
 */
using QuasaRia.Core.Contracts;
using System;

namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats
{
    public class BuiltInFormatString
    {
        public String DotNetFormatString { get; private set; }

        public String ExcelFormatString { get; private set; }

        public String Description { get; private set; }

        public BuiltInFormatString(String dotNetFormatString, String excelFormatString, String description)
        {
            Contract.RequiresNotNullOrEmpty(dotNetFormatString, nameof(dotNetFormatString));
            Contract.RequiresNotNullOrEmpty(excelFormatString, nameof(excelFormatString));
            Contract.RequiresNotNullOrEmpty(description, nameof(description));

            DotNetFormatString = dotNetFormatString;
            ExcelFormatString = excelFormatString;
            Description = description;
        }
    }
}
