/*
 * Returns, for one login name, seven counts of that user's pending items from the last three days
 * as a JSON table. ProcessRequest sets a plain-text content type and hands off to getTotalCount.
 * getTotalCount escapes the "logname" request value, puts it into all seven placeholders of one
 * UNION ALL query, runs the query through CommonMethod and writes the table as JSON. If anything
 * throws, the error message is logged and no body is written.
 */
using System;
using System.Web;
using System.Data;
using MySql.Data.MySqlClient;

namespace ALVENEX.handle
{
    /// <summary>
    /// totalcount 的摘要说明
    /// </summary>
    public class totalcount : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            getTotalCount(context);
        }

        /// <summary>
        /// Builds, runs and writes the count query; the response is either the full JSON table or
        /// empty.
        /// </summary>
        public void getTotalCount(HttpContext context)
        {
            try
            {
                // If "logname" is absent, ToString on null throws, the catch below logs it and the
                // client gets an empty body. EscapeString only makes the value fit inside a quoted
                // SQL literal.
                string logname = MySqlHelper.EscapeString(context.Request["logname"].ToString());
                // count(*) without GROUP BY always returns one row, so the result always has seven
                // rows in this order: report, signtotal, holiday, EvectionApply, serviceorder,
                // plan, email. The date test keeps rows whose date is strictly later than three
                // days ago: if today is day 10, days 8, 9 and 10 pass and day 7 does not. The
                // report branch matches any AuditUserId that contains the name. A task whose name
                // has more than one keyword is counted once in signtotal but once in each matching
                // per-keyword row. If no tbl_user row has the name, the subquery gives NULL and
                // those counts are 0.
                string sql = string.Format(@"
                                        SELECT 'report' AS typename, count(*) AS counts
                                        FROM tbl_report_main
                                        WHERE AuditUserId LIKE '%{0}%'
	                                        AND `Status` =2 
	                                        And date_sub(CURDATE(),INTERVAL 3 DAY) < DATE(createdate)
                                        UNION ALL
                                        SELECT 'signtotal' AS typename, count(*) AS counts
                                        FROM tbl_sign_task
                                        WHERE TaskStatus < 3
	                                        AND SignUserIds = (
		                                        SELECT id
		                                        FROM tbl_user
		                                        WHERE logname = '{1}'
		                                        LIMIT 1
	                                        )
	                                        AND (TaskName LIKE '%出差申请%'
		                                        OR TaskName LIKE '%请假条%'
		                                        OR TaskName LIKE '%服务工单%')
	                                        And  date_sub(CURDATE(),INTERVAL 3 DAY) < DATE(createtime)
                                        UNION ALL
                                        SELECT 'holiday' AS typename, count(*) AS counts
                                        FROM tbl_sign_task
                                        WHERE TaskStatus < 3
	                                        AND SignUserIds = (
		                                        SELECT id
		                                        FROM tbl_user
		                                        WHERE logname = '{2}'
		                                        LIMIT 1
	                                        )
	                                        AND TaskName LIKE '%请假条%'
	                                        And  date_sub(CURDATE(),INTERVAL 3 DAY) < DATE(createtime)
                                        UNION ALL
                                        SELECT 'EvectionApply' AS typename, count(*) AS counts
                                        FROM tbl_sign_task
                                        WHERE TaskStatus < 3
	                                        AND SignUserIds = (
		                                        SELECT id
		                                        FROM tbl_user
		                                        WHERE logname = '{3}'
		                                        LIMIT 1
	                                        )
	                                        AND TaskName LIKE '%出差申请%'
	                                        And  date_sub(CURDATE(),INTERVAL 3 DAY) < DATE(createtime)
                                        UNION ALL
                                        SELECT 'serviceorder' AS typename, count(*) AS counts
                                        FROM tbl_sign_task
                                        WHERE TaskStatus < 3
	                                        AND SignUserIds = (
		                                        SELECT id
		                                        FROM tbl_user
		                                        WHERE logname = '{4}'
		                                        LIMIT 1
	                                        )
	                                        AND TaskName LIKE '%服务工单%'
	                                        And  date_sub(CURDATE(),INTERVAL 3 DAY) < DATE(createtime)
                                        UNION ALL
                                        SELECT 'plan' AS typename, count(*) AS counts
                                        FROM tbl_plan
                                        WHERE SubmitName = '{5}'
	                                        AND State = 1
	                                        And  date_sub(CURDATE(),INTERVAL 3 DAY) < DATE(submittime)
                                        UNION ALL
                                        SELECT 'email' AS typename, count(*) AS counts
                                        FROM tbl_emaillist
                                        WHERE LogName = '{6}'
	                                        AND IsRead = 0
	                                        AND EmailType = 0
	                                        AND Mark IN (0, 1)
	                                        And  date_sub(CURDATE(),INTERVAL 3 DAY) < DATE(logDate) ", logname, logname, logname, logname, logname, logname, logname);
                // The whole query text, including its Chinese LIKE literals, is passed through
                // MyCode.gb2312_iso8859 before it runs.
                DataTable dt = CommonMethod.GetDataTable(MyCode.gb2312_iso8859(sql));
                // Clears any buffered output so the body holds only the JSON.
                context.Response.Clear();
                context.Response.Write(CommonMethod.DataTableToJson(dt));
            }
            catch (Exception ex)
            {
                // Failures are only logged here, and the response stays empty.
                CommonMethod.writeLogo("获取各个数据的总和发生异常：", ex.Message);
            }
        }



        /// <summary>
        /// Returns false, so ASP.NET creates a new instance for each request.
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
