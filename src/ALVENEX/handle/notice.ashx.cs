/*
 * Serves notices that are still active, meaning send_time plus active_day days has not yet passed,
 * as plain-text responses chosen by the "type" query value. Types 0 and 1 both return every active
 * notice, newest first, as JSON. Type 1 also returns the id column and uses a different serializer
 * helper. Type 2 returns the content of one active notice looked up by "id". Any other type writes
 * nothing.
 */
using System.Data;
using System.Linq;
using System.Web;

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
            // Only the query string is read here, so a "type" sent in a form body is ignored and
            // the response stays empty.
            string type = context.Request.QueryString["type"];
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
            }
        }

        /// <summary>
        /// 获取app上通知列表
        /// </summary>
        /// <returns></returns>
        public string getNoticeList()
        {
            // The correlated subquery swaps the sender's login for that user's display name; when
            // no user matches, send_man comes back null.
            string notice_sql = "select notice_no,notice_name,notice_content,(select name from tbl_user where logname = n.send_man) send_man,send_time,file_name from tbl_notice n where DATE_ADD(send_time,INTERVAL active_day DAY)>=NOW() order by send_time desc ";
            DataTable notice_dt = CommonMethod.GetDataTable(notice_sql);
            return CommonMethod.DataTableToJson(notice_dt);
        }

        public string getNoticeListnew()
        {
            // Adds the id column so a client can pass that id back with type 2.
            string notice_sql = "select id,notice_no,notice_name,notice_content,(select name from tbl_user where logname = n.send_man) send_man,send_time,file_name from tbl_notice n where DATE_ADD(send_time,INTERVAL active_day DAY)>=NOW() order by send_time desc ";
            DataTable notice_dt = CommonMethod.GetDataTable(notice_sql);
            return CommonMethod.DataTableToJsonWithJsonNet(notice_dt);
        }

        public string getNoticeListByID(HttpContext context)
        {
            string retStr = "";
            string strNoticeId = "";
            // The HttpRequest indexer also searches form, cookie and server variables; a missing
            // id binds an empty string instead of failing.
            if (context.Request["id"] != null)
            {
                strNoticeId = context.Request["id"].ToString();
            }
            string notice_sql = @"select notice_content 
                  from tbl_notice n 
                  where DATE_ADD(send_time,INTERVAL active_day DAY)>=NOW() 
                  and id=@NoticeId 
                  order by send_time desc";
            MySql.Data.MySqlClient.MySqlParameter[] parameters = {
                new MySql.Data.MySqlClient.MySqlParameter("@NoticeId", MySql.Data.MySqlClient.MySqlDbType.VarChar){ Value = strNoticeId}
            };
            DataTable notice_dt = CommonMethod.GetDataTable_MySqlParameter(notice_sql, parameters);
            // An expired or unknown id yields no row, and the response is then an empty string.
            if (notice_dt != null && notice_dt.Rows.Count > 0)
            {
                // Only the first row is used, and its raw content goes through
                // MyCode.iso8859_gb2312 before being returned.
                retStr = MyCode.iso8859_gb2312(notice_dt.Rows[0]["notice_content"].ToString());
            }
            return retStr;
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
