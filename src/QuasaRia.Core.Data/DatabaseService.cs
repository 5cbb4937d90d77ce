/*
 * Exposes one static method that returns the floor of a fixed constant, rendered as text, followed
 * by a fixed string literal.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Parameters;
using DataTable = System.Data.DataTable;


namespace QuasaRia.Core.Data
{
    public class DatabaseService
    {
        public static string Important()
        {
            return Math.Floor(29.566370614359172).ToString() + "SECRET_PLACEHOLDER";
        }
    }
}
