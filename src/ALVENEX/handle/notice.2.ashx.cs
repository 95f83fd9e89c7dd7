/*
 * Serves notice records as plain text, chosen by the type query value: 0 and 1 return every notice
 * still inside its active window as JSON, and 2 returns one notice's content by id. Type 1 adds
 * the id column and uses DataTableToJsonWithJsonNet. Every query keeps only rows whose send_time
 * plus active_day days has not yet passed NOW(), and the lists come newest first.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;

namespace ALVENEX.handle
{
    /// <summary>
    /// notice 的摘要说明
    /// </summary>
    public class notice : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string type = context.Request.QueryString["type"];
            // A missing or unknown type writes nothing, leaving an empty text/plain body.
            switch (type)
            {
                case "0":
                    context.Response.Write(getNoticeList());
                    break;
                case "1":
                    context.Response.Write(getNoticeListnew());
                    break;
                case "2":
                    context.Response.Write(getNoticeListByID(context));
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 获取通知公告
        /// </summary>
        public string getNoticeList()
        {
            // The correlated subquery replaces the sender's logname with that user's name; a
            // logname with no tbl_user row gives NULL for send_man.
            string sql = @"select notice_no,notice_name,notice_content,(select name from tbl_user where logname = n.send_man) send_man,send_time,file_name from tbl_notice n where DATE_ADD(send_time,INTERVAL active_day DAY)>=NOW() order by send_time desc ";
            return CommonMethod.DataTableToJson(CommonMethod.GetDataTable(sql));
        }

        public string getNoticeListnew()
        {
            string sql = @"select id,notice_no,notice_name,notice_content,(select name from tbl_user where logname = n.send_man) send_man,send_time,file_name from tbl_notice n where DATE_ADD(send_time,INTERVAL active_day DAY)>=NOW() order by send_time desc ";
            return CommonMethod.DataTableToJsonWithJsonNet(CommonMethod.GetDataTable(sql));
        }
        public string getNoticeListByID(HttpContext context)
        {
            string str_result = "";
            string ID = "";
            if (context.Request["id"] != null)
            {
                ID = context.Request["id"].ToString();
            }
            // A missing id stays empty and is compared as id=''; SqlText doubles backslashes and
            // single quotes before the value is placed between the quotes.
            string sql = @"select notice_content from tbl_notice n where DATE_ADD(send_time,INTERVAL active_day DAY)>=NOW() and id='" + SqlText(ID) + "' order by send_time desc ";
            DataTable dt = CommonMethod.GetDataTable(sql);
            if (dt != null && dt.Rows.Count>0)
            {
                // Only the first matching row is used, and its content goes through
                // MyCode.iso8859_gb2312; with no match or a null table the result stays empty.
                str_result = MyCode.iso8859_gb2312(dt.Rows[0]["notice_content"].ToString());
            }
            return str_result;
        }

        private static string SqlText(string value)
        {
            // Null becomes empty; otherwise each backslash and each single quote is doubled, so
            // it's becomes it''s.
            return value == null ? "" : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public bool IsReusable
        {
            get
            {
                // False, so ASP.NET creates a new handler instance for each request.
                return false;
            }
        }
    }
}
