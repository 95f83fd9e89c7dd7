using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Net;
using System.Net.Http;
using MySql.Data.MySqlClient;
using Xunit;

// The tests share one database, settings rows such as tbl_callinset and the site's Web.config
// (the wrong-secret test rewrites it, which restarts the site): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALVENEX.Tests
{
    /// <summary>The started site (ALVENEX_URL) and its database, for the tests.</summary>
    public static class Site
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("ALVENEX_URL") ?? "http://127.0.0.1:8080/";

        static Site()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("zh-CN");
        }

        public static HttpClient NewClient(CookieContainer cookies = null)
        {
            HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = false };
            if (cookies != null)
            {
                handler.CookieContainer = cookies;
            }
            return new HttpClient(handler) { BaseAddress = new Uri(Url) };
        }

        /// <summary>The answer's body to a GET of path (relative to the site).</summary>
        public static string Get(string path)
        {
            using (HttpClient client = NewClient())
            {
                return client.GetStringAsync(path).Result;
            }
        }

        public static string Post(string path, Dictionary<string, string> form)
        {
            using (HttpClient client = NewClient())
            {
                return client.PostAsync(path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
            }
        }

        private static MySqlCommand Command(MySqlConnection conn, string sql, object[] args)
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, args[i]);
            }
            return cmd;
        }

        /// <summary>Runs SQL with the values args as @p0, @p1, ...; returns LAST_INSERT_ID().</summary>
        public static long Exec(string sql, params object[] args)
        {
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString))
            {
                conn.Open();
                MySqlCommand cmd = Command(conn, sql, args);
                cmd.ExecuteNonQuery();
                return cmd.LastInsertedId;
            }
        }

        public static DataTable Query(string sql, params object[] args)
        {
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString))
            {
                DataTable dt = new DataTable();
                new MySqlDataAdapter(Command(conn, sql, args)).Fill(dt);
                return dt;
            }
        }

        /// <summary>A name no earlier run used, for the rows a test inserts.</summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
