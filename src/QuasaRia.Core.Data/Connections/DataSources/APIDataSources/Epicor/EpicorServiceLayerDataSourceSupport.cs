/*
 * Finishes deserialization by moving the legacy username and password properties into the standard
 * credential fields. It also converts between C# type names, Variant types, columns and BAQ data
 * types. CSharpType drives column discovery in ParseColumns, where a null result skips a column
 * and an exception is logged for that column alone; the EpicorType overloads map the other way and
 * throw DataSourceException for any type they do not list.
 */
using System;
using System.Runtime.Serialization;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Data.Entities;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor
{
    public partial class EpicorServiceLayerDataSource
    {
        /// <summary>
        /// Json.NET calls this after it has populated the properties. A legacy username is copied
        /// across, and a legacy password is passed through EncryptPassword of an ApiPasswordService
        /// built from important and encryptionVersion. Both legacy properties are then set to null,
        /// so username and encryptedPassword remain the only holders.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Is called AFTER the JsonProperty/other constructor has completed.
#pragma warning disable CS0618 // Type or member is obsolete
            if (EpicorFCUsernameObsolete != null)
            {
                username = EpicorFCUsernameObsolete;
                EpicorFCUsernameObsolete = null;
            }
            if (EpicorFCPasswordObsolete != null)
            {
                encryptedPassword = new ApiPasswordService(important, encryptionVersion).EncryptPassword(EpicorFCPasswordObsolete);
                EpicorFCPasswordObsolete = null;
            }
#pragma warning restore CS0618 // Type or member is obsolete
        }

        #region Utility Functions
        /// <summary>
        /// Converts a CSharp type to its BAQ equivalent.
        /// </summary>
        /// <param name="cSharpTypeName">CSharp type name.</param>
        /// <returns>BAQ type name.</returns>
        public string EpicorType(string cSharpTypeName)
        {
            string result;
            // Names are matched after lowering, so CLR names and keywords both work: Int64 and
            // long give bigint, and Boolean gives bit. Any other name throws.
            switch (cSharpTypeName.ToLower())
            {
                case "int32":
                case "int":
                    result = "int";
                    break;
                case "int64":
                case "long":
                    result = "bigint";
                    break;
                case "string":
                    result = "nvarchar";
                    break;
                case "decimal":
                    result = "decimal";
                    break;
                case "datetime":
                    result = "datetime";
                    break;
                case "date":
                    result = "date";
                    break;
                case "boolean":
                    result = "bit";
                    break;
                default:
                    throw new DataSourceException("Epicor API: Unsupported c# type to a baq type conversion: " + cSharpTypeName, this.Name);
            }
            return result;
        }

        /// <summary>
        /// Converts a Variant type to its BAQ equivalent.
        /// </summary>
        /// <param name="variantType">Variant type name.</param>
        /// <returns>BAQ type name.</returns>
        public string EpicorType(VariantType variantType)
        {
            string result;
            // Integer maps to int, never to bigint; any variant type not listed here throws.
            switch (variantType)
            {
                case VariantType.Integer:
                    result = "int";
                    break;
                case VariantType.String:
                    result = "nvarchar";
                    break;
                // Double is mapped to decimal, so double values are sent in decimal form.
                case VariantType.Double:
                    result = "decimal";
                    break;
                case VariantType.Decimal:
                    result = "decimal";
                    break;
                case VariantType.DateTime:
                    result = "datetime";
                    break;
                case VariantType.Date:
                    result = "date";
                    break;
                case VariantType.Boolean:
                    result = "bit";
                    break;
                default:
                    throw new DataSourceException($"Epicor API: Unsupported variant type to a baq type conversion: {variantType}", this.Name);
            }
            return result;
        }

        /// <summary>
        /// Converts a standard column into its BAQ equivalent format.
        /// </summary>
        /// <param name="column">The column to covert.</param>
        /// <returns>BAQ type name.</returns>
        public string EpicorType(Column column)
        {
            string result;
            // byte[] and Guid are checked first, matching CSharpType's timestamp and
            // uniqueidentifier, so a discovered timestamp column maps back to timestamp; every
            // other column goes by its VariantType.
            if (column.DataSourceDataType == typeof(byte[]))
            {
                result = "timestamp";
            }
            else if (column.DataSourceDataType == typeof(Guid))
            {
                result = "uniqueidentifier";
            }
            else
            {
                result = EpicorType(column.VariantType);
            }
            return result;
        }

        /// <summary>
        /// Converts BAQ type to its c# equivalent. Many BAQ types are converted to `string`.
        /// </summary>
        /// <param name="baqDataType">BAQ data type.</param>
        /// <returns>C# type.</returns>
        public Type CSharpType(string baqDataType)
        {
            Type result;
            // Matching is exact and case-sensitive. Both date and datetime give DateTime, which is
            // why ParseColumns sets VariantType.Date itself for date columns.
            switch (baqDataType)
            {
                case "int":
                    result = typeof(int);
                    break;
                case "bigint":
                    result = typeof(long);
                    break;
                case "nvarchar": // varies by length
                    result = typeof(string);
                    break;
                case "sysname": // varies by length
                    result = typeof(string);
                    break;
                case "decimal":
                    result = typeof(decimal);
                    break;
                case "datetime":
                    result = typeof(DateTime);
                    break;
                case "date":
                    result = typeof(DateTime);
                    break;
                case "timestamp":
                    result = typeof(byte[]);
                    break;
                case "uniqueidentifier":
                    result = typeof(Guid);
                    break;
                case "bit":
                    result = typeof(Boolean);
                    break;
                // varbinary gives null, which ParseColumns treats as a column to leave out; the
                // default throws FeatureNotSupportedInDataSourceException, which ParseColumns logs
                // before skipping that column.
                case "varbinary": // varies in length, usually into an image/object
                    // Type not displayed to user.
                    result = null;
                    break;
                default:
                    throw new FeatureNotSupportedInDataSourceException("Unknown baq data type: " + baqDataType, this.Name);
            }
            return result;
        }

        #endregion
    }
}
