/*
 * Returns, for one login name, a JSON table of how many items of each kind are pending in the last
 * three days: audit reports, sign tasks (all, and split into three task-name kinds), plans and
 * unread emails. getTotalCount reads the login name, runs one UNION ALL query through
 * CommonMethod.GetDataTable_MySqlParameter and writes the rows back with
 * CommonMethod.DataTableToJson. On any failure it only logs the message and writes nothing.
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

        }
        /// <summary>
        /// 获取报告总数
        /// </summary>
        /// <param name="context"></param>
        public void getTotalCount(HttpContext context)
        {
            // Every failure lands in the catch below, including a missing logname, which makes the
            // ToString call throw; the client then gets an empty body.
            try
            {
                // The indexer searches the query string, form, cookies and server variables in
                // turn; an absent key yields null.
                string logname = context.Request["logname"].ToString();
                // Each branch is a count(*) with no GROUP BY, so it always gives exactly one row,
                // 0 when nothing matches, and the table always has seven rows in this order. The
                // window keeps rows whose date is after today minus three days: if today is day
                // 10, day 7 is excluded and days 8, 9 and 10 count. The report branch matches
                // logname as a substring of AuditUserId. The sign-task subquery takes one user id;
                // an unknown logname gives NULL, and the comparison then matches nothing. A task
                // whose name has two of the keywords counts once in signtotal and once in each
                // matching kind row.
                string _SQLReport = @"
                                    SELECT 'report' AS typename, count(*) AS counts
                                    FROM tbl_report_main
                                    WHERE AuditUserId LIKE CONCAT('%', @logname, '%')
	                                    AND `Status` = 2
	                                    And date_sub(CURDATE(),INTERVAL 3 DAY) < DATE(createdate)
                                    UNION ALL
                                    SELECT 'signtotal' AS typename, count(*) AS counts
                                    FROM tbl_sign_task
                                    WHERE TaskStatus < 3
	                                    AND SignUserIds = (
		                                    SELECT id
		                                    FROM tbl_user
		                                    WHERE logname = @logname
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
		                                    WHERE logname = @logname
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
		                                    WHERE logname = @logname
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
		                                    WHERE logname = @logname
		                                    LIMIT 1
	                                    )
	                                    AND TaskName LIKE '%服务工单%'
	                                    And  date_sub(CURDATE(),INTERVAL 3 DAY) < DATE(createtime)
                                    UNION ALL
                                    SELECT 'plan' AS typename, count(*) AS counts
                                    FROM tbl_plan
                                    WHERE SubmitName = @logname
	                                    AND State = 1
	                                    And  date_sub(CURDATE(),INTERVAL 3 DAY) < DATE(submittime)
                                    UNION ALL
                                    SELECT 'email' AS typename, count(*) AS counts
                                    FROM tbl_emaillist
                                    WHERE LogName = @logname
	                                    AND IsRead = 0
	                                    AND EmailType = 0
	                                    AND Mark IN (0, 1)
	                                    And  date_sub(CURDATE(),INTERVAL 3 DAY) < DATE(logDate) ";
                // Both the parameter value and the whole query text at the next line pass through
                // MyCode.gb2312_iso8859, so the name and the Chinese literals in the SQL receive
                // the same conversion.
                MySqlParameter[] parameters = { new MySqlParameter("@logname", MyCode.gb2312_iso8859(logname)) };
                DataTable table = CommonMethod.GetDataTable_MySqlParameter(MyCode.gb2312_iso8859(_SQLReport), parameters);
                // Clear drops anything already buffered, so the body holds only the JSON table.
                context.Response.Clear();
                context.Response.Write(CommonMethod.DataTableToJson(table));
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged; no response is written here.
                CommonMethod.writeLogo("获取各个数据的总和发生异常：", ex.Message);
            }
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
