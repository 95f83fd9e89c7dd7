using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;

namespace ALVENEX
{
    /// <summary>
    /// Shared helpers of the handlers: queries through MyEnum.DBDB, JSON of a DataTable, logging.
    /// </summary>
    public static class CommonMethod
    {
        public static DataTable GetDataTable(string sql)
        {
            return MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql).Tables[0];
        }

        public static DataTable GetDataTable_MySqlParameter(string sql, MySqlParameter[] parms)
        {
            return MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, parms).Tables[0];
        }

        /// <summary>Rows affected; 0 for empty SQL.</summary>
        public static int ExecuteSql(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return 0;
            }
            return MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql);
        }

        /// <summary>
        /// An array of row objects keyed by column name, every value a string: DBNull gives "",
        /// dates yyyy-MM-dd HH:mm:ss. Null or no rows give [].
        /// </summary>
        public static string DataTableToJson(DataTable dt)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Dictionary<string, string> row = new Dictionary<string, string>();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        object value = dr[dc];
                        row[dc.ColumnName] = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value);
                    }
                    rows.Add(row);
                }
            }
            return JsonConvert.SerializeObject(rows);
        }

        public static string DataTableToJsonWithJsonNet(DataTable dt)
        {
            return JsonConvert.SerializeObject(dt);
        }

        public static void writeLogo(string title, string info)
        {
            funsub.writeLogo(title, info);
        }
    }
}
