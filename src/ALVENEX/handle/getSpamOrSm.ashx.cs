/*
 * Answers a phone client's query about one login name. getsm looks the user up in tbl_user through
 * a bound parameter and returns two digits separated by a comma. ProcessRequest reads logname and
 * type from the query string and acts only when type is "getsm".
 */
using System;
using System.Web;
using System.Web.Security;
using Newtonsoft.Json;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace ALVENEX.handle
{
    public class getSpamOrSm : IHttpHandler
    {
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string logname = "";
            if (context.Request.QueryString["logname"] != null)
            {
                logname = context.Request.QueryString["logname"].ToString();
            }
            // type is required: if it is missing, ToString throws. logname is optional and
            // defaults to empty.
            string type = context.Request.QueryString["type"].ToString();   //得到方法名

            switch (type)
            {
                case "getsm":
                    context.Response.Write(getsm(logname));
                    break;     
            }
        }

        public string getsm(string logname)
        {
            // An empty logname returns "" without a query, which is the same answer an unknown
            // user gets.
            if (string.IsNullOrEmpty(logname))
            {
                return "";
            }
            string strsql_user = "select * from tbl_user where 1=1 and logname=@LogName";
            var param = new[]{
                new MySqlParameter("@LogName",logname)
            };
            var userdt = CommonMethod.GetDataTable_MySqlParameter(strsql_user, param);
            string result = "";
            // Only the first matching row is used. First digit: Logintype "0" gives 1, any other
            // value gives 2. Second digit: state "1" gives 1, "0" gives 3, anything else gives 2.
            // Example: Logintype 0 with state 0 yields "1,3".
            if (userdt.Rows.Count > 0)
            {
                if (userdt.Rows[0]["Logintype"].ToString().Equals("0"))
                {
                    result += "1";
                }
                else
                {
                    result += "2";
                }
                result += ",";
                if (userdt.Rows[0]["state"].ToString().Equals("1"))
                {
                    result += "1";
                }
                else if(userdt.Rows[0]["state"].ToString().Equals("0"))
                {
                    result += "3";
                }
                else {
                    result += "2";
                }
            }
            return result;
        }


    
        
    }
}
