/*
 * Describes a module (name, short code, caption, colours and sort position), and maps a blank
 * module name to a default.
 */
using System.Diagnostics;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Olap.Schema.Modules
{
    [DebuggerDisplay("Name = {" + nameof(Name) + "}, ShortCode = {" + nameof(ShortCode) + "}, Caption = {" + nameof(Caption) + "}")]
    public class Module
    {
        public string Name { get; set; }
        
        public string ShortCode { get; set; }

        public string Caption { get; set; }

        public string BackgroundColorHexCode { get; set; }
        public string TextColorHexCode { get; set; }

        public int Ordinal { get; set; }

        public override string ToString()
        {
            // Example: ShortCode "AP" and Caption "Payables" give "AP - Payables".
            return ShortCode + " - " + Caption;
        }

        /// <summary>
        /// Null, empty or whitespace names become "GL"; any other name is returned unchanged.
        /// </summary>
        public static string UpgradeModuleName(string moduleName)
        {
            var dbName = moduleName;
            if (string.IsNullOrWhiteSpace(moduleName))
            {
                dbName = "GL";
            }

            return dbName;
        }
    }
}
