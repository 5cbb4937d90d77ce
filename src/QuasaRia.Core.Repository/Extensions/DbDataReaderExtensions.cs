using System;
using System.Data.Common;

namespace QuasaRia.Core.Extensions
{
    /// <summary>
    /// Reads a column of the current row by name. A NULL reads as the type's default (null for
    /// strings and nullable ids); GUIDs may be stored as GUID, text or 16 bytes.
    /// </summary>
    public static class DbDataReaderExtensions
    {
        public static string GetString(this DbDataReader reader, string name)
        {
            object value = reader[name];
            return value == DBNull.Value ? null : Convert.ToString(value);
        }

        public static Guid GetGuid(this DbDataReader reader, string name)
        {
            return GetNullableGuid(reader, name) ?? Guid.Empty;
        }

        public static Guid? GetNullableGuid(this DbDataReader reader, string name)
        {
            object value = reader[name];
            switch (value)
            {
                case Guid guid:
                    return guid;
                case byte[] bytes:
                    return new Guid(bytes);
                case string text:
                    return Guid.Parse(text);
                default:
                    return null;
            }
        }

        public static DateTime GetDateTime(this DbDataReader reader, string name)
        {
            object value = reader[name];
            return value == DBNull.Value ? default(DateTime) : Convert.ToDateTime(value);
        }

        /// <summary>
        /// The stored date labelled with kind, without converting it.
        /// </summary>
        public static DateTime GetDateTimeSpecifyKind(this DbDataReader reader, string name, DateTimeKind kind)
        {
            return DateTime.SpecifyKind(GetDateTime(reader, name), kind);
        }

        public static bool GetBoolean(this DbDataReader reader, string name)
        {
            object value = reader[name];
            return value != DBNull.Value && Convert.ToBoolean(value);
        }

        public static int GetInt32(this DbDataReader reader, string name)
        {
            object value = reader[name];
            return value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        public static long GetInt64(this DbDataReader reader, string name)
        {
            object value = reader[name];
            return value == DBNull.Value ? 0 : Convert.ToInt64(value);
        }

        /// <summary>
        /// An enum stored as its number (or its name).
        /// </summary>
        public static T GetEnum<T>(this DbDataReader reader, string name) where T : struct
        {
            object value = reader[name];
            return value is string text ? (T)Enum.Parse(typeof(T), text) : (T)Enum.ToObject(typeof(T), Convert.ToInt32(value));
        }
    }
}
