/*
 * Serves the app's plan (schedule) requests, dispatched on the "action" parameter. The "list"
 * action returns JSON rows with coded columns turned into labels and executor logins turned into
 * display names. The "getplandatelist" action returns a JSON array of yyyy-MM-dd days in one month
 * that the user's plans cover. The add, edit, end and delete actions each write "ok" or "no".
 * Every query is built from SQL text plus a MySqlParameter list. Reads go through CommonMethod and
 * writes through MyEnum.DBDB.ExecuteNonQuery. No state is kept between requests.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;

namespace ALVENEX.handle
{
    /// <summary>
    /// plan 的摘要说明
    /// </summary>
    public class plan : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // Response.End stops processing of the request, so the ToString below is never reached
            // with a missing action.
            if (context.Request["action"] == null)
            {
                context.Response.Write("action parameter not null");
                context.Response.End();
            }
            string actionType = "";
            actionType = context.Request["action"].ToString();
            // An unknown action falls through every case and the response is left empty.
            switch (actionType)
            {
                case "list":
                    // The list and date actions return strings that are written here; the other
                    // actions write their own "ok"/"no".
                    context.Response.Write(getplanlist(context));
                    break;
                case "add":
                    addplan(context);
                    break;
                case "edit":
                    editplan(context);
                    break;
                case "end":
                    endplan(context);
                    break;
                case "delete":
                    deleteplan(context);
                    break;
                case "getplandatelist":
                    context.Response.Write(getplandatelist(context));
                    break;
            }
        }

        /// <summary>
        /// app获取计划任务列表
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string getplanlist(HttpContext context)
        {
            // Stays empty if anything below throws, so a failed lookup reaches the client as an
            // empty response.
            string retStr = "";
            string str_SelectPower = "";
            // Bound only when the permission flag reads "1", which can only happen after a user
            // row supplied a real EnterID.
            object EnterID = DBNull.Value;
            try
            {
                //查看用户是否有查看企业下所有计划任务的权限
                if (context.Request["logname"] != null)
                {
                    List<MySqlParameter> list_SelectPower = new List<MySqlParameter>();
                    string logname = context.Request["logname"].ToString().Trim();
                    // First pass: reads the caller's enterprise-wide permission flag and
                    // enterprise id. The actual plan query is built afterwards.
                    string sql_SelectPower = "select * from tbl_user where logname=@LogName";
                    list_SelectPower.Add(new MySqlParameter("@LogName", MySql.Data.MySqlClient.MySqlDbType.VarChar) { Value = logname });
                    MySqlParameter[] PowerMyParams = list_SelectPower.ToArray();
                    DataTable SelectPowerdt = CommonMethod.GetDataTable_MySqlParameter(sql_SelectPower, PowerMyParams);
                    if (SelectPowerdt != null && SelectPowerdt.Rows.Count > 0)
                    {
                        str_SelectPower = SelectPowerdt.Rows[0]["plantaskselectpower"].ToString();
                        EnterID = SelectPowerdt.Rows[0]["EnterID"];
                    }
                }
                List<MySqlParameter> list = new List<MySqlParameter>();
                StringBuilder sb = new StringBuilder();
                // Level, State and Type integers are turned into text labels in SQL; codes outside
                // the listed ones come back NULL. ExecuteManid keeps the raw login list (empty
                // when null), while ExecuteMan is rewritten to names below. "where 1=1" lets every
                // later filter start with " and".
                sb.Append(@"select a.id,a.Title,IFNULL(a.ExecuteMan,'')  as ExecuteManid,a.ExecuteMan,
                            (case a.Level when 1 then '普通' when 2 then '重要' end) Level,
                            (case a.State when 1 then '计划中' when 2 then '已完成' when 3 then '结束' when 4 then '取消' end) State,
                            (case a.Type when 1 then '任务' when 2 then '约会' when 3 then '会议' when 4 then '打电话' end) Type,
                            a.CustomerName,a.SubmitName,a.NoticeTime,a.StartTime,a.EndTime,a.SubmitTime,
                            b.`name` logname,a.Phone,a.MobilePhone,a.CompanyName,a.Adress,a.Description,a.NoticeType 
                            from tbl_plan a 
                            left outer join tbl_user b on a.SubmitName=b.logname 
                            where 1=1");
                if (context.Request["logname"] != null)
                {
                    string logname = context.Request["logname"].ToString().Trim();
                    // Flag "1" widens the result to every plan whose submitter belongs to the
                    // caller's enterprise; any other value limits it to plans the caller
                    // submitted.
                    if (str_SelectPower == "1")
                    {
                        sb.Append(" and b.EnterID=@EnterID ");
                        list.Add(new MySqlParameter("@EnterID", MySql.Data.MySqlClient.MySqlDbType.Int32) { Value = EnterID });
                    }
                    else
                    {
                        sb.Append(" and a.SubmitName=@SubmitName ");
                        list.Add(new MySqlParameter("@SubmitName", MySql.Data.MySqlClient.MySqlDbType.VarChar) { Value = logname });
                    }
                }
                else
                {
                    // Without a logname the query returns no rows, so the response is the JSON of
                    // an empty table.
                    sb.Append(" and 1=0 ");
                }
                if (context.Request["sattime"] != null)
                {
                    // For a day D the window is D 00:00:00 to D 23:59:59. A plan matches when it
                    // starts before the window ends and ends after it starts, so a plan running
                    // from the previous day into D is included.
                    string day = context.Request["sattime"].ToString().Trim();
                    string searchmintime = day + " 00:00:00";
                    string searchmaxtime = day + " 23:59:59";
                    sb.Append(" and a.StartTime<=@EndTime and a.EndTime>=@StartTime ");
                    list.Add(new MySqlParameter("@EndTime", MySql.Data.MySqlClient.MySqlDbType.DateTime) { Value = searchmaxtime });
                    list.Add(new MySqlParameter("@StartTime", MySql.Data.MySqlClient.MySqlDbType.DateTime) { Value = searchmintime });
                }
                // The unqualified SubmitTime resolves to a.SubmitTime because tbl_plan is the only
                // joined table with that column in the select list.
                sb.Append(" order by SubmitTime desc ");
                string sql = sb.ToString();
                MySqlParameter[] myparams = list.ToArray();
                DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, myparams);
                // All users are loaded once, so each executor login is resolved in memory instead
                // of by one query per plan row.
                DataTable dtuser = CommonMethod.GetDataTable("select name,logname from tbl_user where 1=1 ");
                //修改execuate的值
                if (dtuser != null && dtuser.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string str = dr["ExecuteMan"].ToString();
                        // ExecuteMan holds comma-separated logins. For example, "u1, u2" becomes
                        // "Name1,Name2", and logins with no matching user are dropped.
                        string[] executemanid = str.Split(',');
                        string executemanname = "";
                        for (int i = 0; i <= executemanid.Length - 1; i++)
                        {

                            string strexecuteman = executemanid[i].Trim();
                            // Skips the empty pieces left by doubled or trailing commas.
                            if (string.IsNullOrEmpty(strexecuteman))
                            {
                                continue;
                            }
                            // DataTable.Select takes a filter expression, so single quotes in the
                            // login are doubled to keep the literal intact.
                            DataRow[] drs = dtuser.Select("logname='" + strexecuteman.Replace("'", "''") + "'");
                            if (drs.Length > 0)
                            {
                                executemanname += drs[0]["name"].ToString() + ",";
                            }
                        }
                        // If no login matched, the original ExecuteMan value is left unchanged.
                        if (executemanname.Length > 0)
                        {
                            // Drops the trailing comma added after the last name.
                            dr["ExecuteMan"] = executemanname.Substring(0, executemanname.Length - 1);
                        }
                    }
                    // Commits the in-place name rewrites as the rows' unchanged state.
                    dt.AcceptChanges();
                }
                retStr = CommonMethod.DataTableToJson(dt);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; retStr is still empty, so the client gets
                // an empty response.
                CommonMethod.writeLogo("app计划任务获取列表发生异常", ex.Message);
            }
            return retStr;
        }

        /// <summary>
        /// app获取计划任务日期列表
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string getplandatelist(HttpContext context)
        {
            string retStr = "";
            try
            {
                List<MySqlParameter> list = new List<MySqlParameter>();
                // Both bounds are filled in by every branch below, and they also clamp the day
                // walk after the query.
                string firstDayOfMonth = "";
                string lastDayOfMonth = "";

                // 处理传入的年月参数
                if (context.Request["yymm"] != null)
                {
                    // The value is expected as yyyy-MM. "-01" is appended to make the first day,
                    // and a value that does not parse throws into the catch, giving an empty
                    // response.
                    string yymmValue = context.Request["yymm"].ToString().Trim();
                    if (!string.IsNullOrEmpty(yymmValue))
                    {
                        // 解析 yyyy-MM 格式
                        firstDayOfMonth = yymmValue + "-01";

                        // 计算月末日期
                        DateTime monthStart = Convert.ToDateTime(firstDayOfMonth);
                        // The last day is the first of the next month minus one day; for a 30-day
                        // month, day 1 plus one month minus one day gives day 30.
                        DateTime monthEnd = monthStart.AddMonths(1).AddDays(-1);
                        lastDayOfMonth = monthEnd.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        // 默认当前月份
                        firstDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToString("yyyy-MM-dd");
                        DateTime monthStart = Convert.ToDateTime(firstDayOfMonth);
                        DateTime monthEnd = monthStart.AddMonths(1).AddDays(-1);
                        lastDayOfMonth = monthEnd.ToString("yyyy-MM-dd");
                    }
                }
                else
                {
                    // 默认当前月份
                    firstDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToString("yyyy-MM-dd");
                    DateTime monthStart = Convert.ToDateTime(firstDayOfMonth);
                    DateTime monthEnd = monthStart.AddMonths(1).AddDays(-1);
                    lastDayOfMonth = monthEnd.ToString("yyyy-MM-dd");
                }
                StringBuilder sb = new StringBuilder();
                // The start and end are cut to day strings in SQL, so the time of day is dropped
                // before the per-day walk.
                sb.Append(@"select a.id,a.Title,
                            DATE_FORMAT(a.StartTime,'%Y-%m-%d') as StartTime,
                            DATE_FORMAT(a.EndTime,'%Y-%m-%d') as EndTime 
                            from tbl_plan a 
                            left outer join tbl_user b on a.SubmitName=b.logname 
                            where 1=1");

                // Unlike the list action, there is no enterprise-wide permission here; only plans
                // the caller submitted are read, and no logname gives an empty array.
                string logname = context.Request["logname"]?.ToString().Trim() ?? "";
                if (!string.IsNullOrEmpty(logname))
                {
                    sb.Append(" and a.SubmitName=@SubmitName ");
                    list.Add(new MySqlParameter("@SubmitName", MySql.Data.MySqlClient.MySqlDbType.VarChar) { Value = logname });
                }
                else
                {
                    sb.Append(" and 1=0 ");
                }

                // 添加时间范围过滤条件
                if (!string.IsNullOrEmpty(firstDayOfMonth) && !string.IsNullOrEmpty(lastDayOfMonth))
                {
                    // The upper bound gets 23:59:59 so plans starting any time on the last day
                    // still overlap the month.
                    sb.Append(" and a.StartTime<=@LastDayOfMonth and a.EndTime>=@FirstDayOfMonth ");
                    list.Add(new MySqlParameter("@FirstDayOfMonth", MySql.Data.MySqlClient.MySqlDbType.DateTime) { Value = firstDayOfMonth });
                    list.Add(new MySqlParameter("@LastDayOfMonth", MySql.Data.MySqlClient.MySqlDbType.DateTime) { Value = lastDayOfMonth + " 23:59:59" });
                }

                sb.Append(" order by SubmitTime desc ");
                string sql = sb.ToString();
                MySqlParameter[] myparams = list.ToArray();
                DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, myparams);

                // 存储有计划的日期
                List<string> planDays = new List<string>();
                // Re-parsed as DateTime so each plan's day range can be clamped to the month.
                DateTime monthFirst = Convert.ToDateTime(firstDayOfMonth);
                DateTime monthLast = Convert.ToDateTime(lastDayOfMonth);

                foreach (DataRow row in dt.Rows)
                {
                    DateTime startDate = Convert.ToDateTime(row["StartTime"].ToString());
                    DateTime endDate = Convert.ToDateTime(row["EndTime"].ToString());

                    // 遍历计划在该月内的每一天
                    for (DateTime date = startDate > monthFirst ? startDate : monthFirst; date <= endDate && date <= monthLast; date = date.AddDays(1))
                    {
                        string dateStr = date.ToString("yyyy-MM-dd");

                        // Each day appears once. The order is first appearance across rows sorted
                        // by SubmitTime desc, so the array is not necessarily chronological.
                        if (!planDays.Contains(dateStr))
                        {
                            planDays.Add(dateStr);
                        }
                    }
                }

                // With no matching plans this serializes to an empty JSON array.
                retStr = JsonConvert.SerializeObject(planDays);
            }
            catch (Exception ex)
            {
                CommonMethod.writeLogo("app计划任务获取列表发生异常", ex.Message);
            }
            return retStr;
        }

        /// <summary>
        /// app新增计划任务
        /// </summary>
        /// <param name="context"></param>
        public void addplan(HttpContext context)
        {
            // Every parameter read below must be present, because ToString on a missing one throws
            // before anything is inserted. Free-text fields get an extra UrlDecode; TypeLeiXing,
            // Level and noticetype are used as sent.
            string Title = HttpContext.Current.Server.UrlDecode(context.Request["titleinfo"].ToString());
            string Type = context.Request["TypeLeiXing"].ToString();
            string StartTime = HttpContext.Current.Server.UrlDecode(context.Request["starttime"].ToString());
            string Level = context.Request["Level"].ToString();
            string EndTime = HttpContext.Current.Server.UrlDecode(context.Request["endtime"].ToString());
            // New plans always start in state 1, the only state endplan will move a plan out of.
            string State = "1";
            string ExecuteMan = HttpContext.Current.Server.UrlDecode(context.Request["executeman"].ToString());
            string SubmitMan = HttpContext.Current.Server.UrlDecode(context.Request["submitman"].ToString());
            string CustomerName = HttpContext.Current.Server.UrlDecode(context.Request["customername"].ToString());
            string MobilePhoneNumber = HttpContext.Current.Server.UrlDecode(context.Request["mobilephonenumber"].ToString());
            string CompanyName = HttpContext.Current.Server.UrlDecode(context.Request["companyname"].ToString());
            string PhoneNumber = HttpContext.Current.Server.UrlDecode(context.Request["phonenumber"].ToString());
            string Address = HttpContext.Current.Server.UrlDecode(context.Request["address"].ToString());
            string Description = HttpContext.Current.Server.UrlDecode(context.Request["Description"].ToString());
            string NoticeType = context.Request["noticetype"].ToString();
            string NoticeTime = HttpContext.Current.Server.UrlDecode(context.Request["noticetime"].ToString());
            string EnterId = "0";
            // The enterprise id comes from the first row returned from tbl_enterpriseu, with no
            // ordering. With no row, "no" is written and nothing is inserted.
            string EnterStr = @"select Id from tbl_enterpriseu where 1=1 ";
            DataTable Enterdt = CommonMethod.GetDataTable(EnterStr);
            if (Enterdt != null && Enterdt.Rows.Count > 0)
            {
                EnterId = Enterdt.Rows[0]["Id"].ToString();
            }
            else
            {
                context.Response.Write("no");
                return;
            }

            string insertPlanStr = @"insert into tbl_plan(
                    EnterID
                    ,Title
                    ,Type
                    ,StartTime
                    ,EndTime
                    ,Level
                    ,ExecuteMan
                    ,State
                    ,CustomerName
                    ,Phone
                    ,MobilePhone
                    ,CompanyName
                    ,Adress
                    ,Description
                    ,NoticeType
                    ,NoticeTime
                    ,SubmitName
                    ,SubmitTime
                )values(
                    @EnterID
                    ,@Title
                    ,@Type
                    ,@StartTime
                    ,@EndTime
                    ,@Level
                    ,@ExecuteMan
                    ,@State
                    ,@CustomerName
                    ,@Phone
                    ,@MobilePhone
                    ,@CompanyName
                    ,@Adress
                    ,@Description
                    ,@NoticeType
                    ,@NoticeTime
                    ,@SubmitName
                    ,@SubmitTime
                )";
            List<MySqlParameter> list_insert = new List<MySqlParameter>();
            // Every value is bound as VarChar, including times, codes and the enterprise id,
            // leaving MySQL to convert them to the column types.
            list_insert.Add(new MySqlParameter("@EnterID", MySqlDbType.VarChar) { Value = EnterId });
            list_insert.Add(new MySqlParameter("@Type", MySqlDbType.VarChar) { Value = Type });
            list_insert.Add(new MySqlParameter("@Level", MySqlDbType.VarChar) { Value = Level });
            list_insert.Add(new MySqlParameter("@State", MySqlDbType.VarChar) { Value = State });
            list_insert.Add(new MySqlParameter("@NoticeType", MySqlDbType.VarChar) { Value = NoticeType });
            list_insert.Add(new MySqlParameter("@Title", MySqlDbType.VarChar) { Value = Title ?? "", });
            list_insert.Add(new MySqlParameter("@ExecuteMan", MySqlDbType.VarChar) { Value = ExecuteMan ?? "", });
            list_insert.Add(new MySqlParameter("@CustomerName", MySqlDbType.VarChar) { Value = CustomerName ?? "", });
            list_insert.Add(new MySqlParameter("@Phone", MySqlDbType.VarChar) { Value = PhoneNumber ?? "", });
            list_insert.Add(new MySqlParameter("@MobilePhone", MySqlDbType.VarChar) { Value = MobilePhoneNumber ?? "", });
            list_insert.Add(new MySqlParameter("@CompanyName", MySqlDbType.VarChar) { Value = CompanyName ?? "", });
            list_insert.Add(new MySqlParameter("@Adress", MySqlDbType.VarChar) { Value = Address ?? "", });
            list_insert.Add(new MySqlParameter("@Description", MySqlDbType.VarChar) { Value = Description ?? "", });
            list_insert.Add(new MySqlParameter("@SubmitName", MySqlDbType.VarChar) { Value = SubmitMan ?? "", });
            list_insert.Add(new MySqlParameter("@StartTime", MySqlDbType.VarChar) { Value = StartTime });
            list_insert.Add(new MySqlParameter("@EndTime", MySqlDbType.VarChar) { Value = EndTime });
            list_insert.Add(new MySqlParameter("@NoticeTime", MySqlDbType.VarChar) { Value = NoticeTime });
            // SubmitTime is the server's local clock at insert time, not a client value.
            list_insert.Add(new MySqlParameter("@SubmitTime", MySqlDbType.VarChar) { Value = DateTime.Now });
            // Rows affected; a successful single insert gives 1 and writes "ok".
            int res = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, insertPlanStr, list_insert.ToArray());
            if (res > 0)
            {
                context.Response.Write("ok");
            }
            else
            {
                context.Response.Write("no");
            }
        }

        /// <summary>
        /// app编辑计划任务
        /// </summary>
        /// <param name="context"></param>
        public void editplan(HttpContext context)
        {
            // Same preconditions as addplan: id, submitman and every other field must be present
            // or ToString throws.
            string Id = context.Request["id"].ToString();
            string Title = HttpContext.Current.Server.UrlDecode(context.Request["titleinfo"].ToString());
            string Type = context.Request["TypeLeiXing"].ToString();
            string StartTime = HttpContext.Current.Server.UrlDecode(context.Request["starttime"].ToString());
            string Level = context.Request["Level"].ToString();
            string EndTime = HttpContext.Current.Server.UrlDecode(context.Request["endtime"].ToString());
            string ExecuteMan = HttpContext.Current.Server.UrlDecode(context.Request["executeman"].ToString());
            string SubmitMan = HttpContext.Current.Server.UrlDecode(context.Request["submitman"].ToString());
            string CustomerName = HttpContext.Current.Server.UrlDecode(context.Request["customername"].ToString());
            string MobilePhoneNumber = HttpContext.Current.Server.UrlDecode(context.Request["mobilephonenumber"].ToString());
            string CompanyName = HttpContext.Current.Server.UrlDecode(context.Request["companyname"].ToString());
            string PhoneNumber = HttpContext.Current.Server.UrlDecode(context.Request["phonenumber"].ToString());
            string Address = HttpContext.Current.Server.UrlDecode(context.Request["address"].ToString());
            string Description = HttpContext.Current.Server.UrlDecode(context.Request["Description"].ToString());
            string NoticeType = context.Request["noticetype"].ToString();
            string NoticeTime = HttpContext.Current.Server.UrlDecode(context.Request["noticetime"].ToString());
            // The SubmitName condition makes the update apply only to a plan the given submitter
            // owns; any other id updates zero rows and writes "no". State, EnterID, SubmitName and
            // SubmitTime are never changed here.
            string updatePlanStr = @"update tbl_plan set
                    Title=@Title
                   ,Type=@Type
                   ,StartTime=@StartTime
                   ,EndTime=@EndTime
                   ,Level=@Level
                   ,ExecuteMan=@ExecuteMan
                   ,CustomerName=@CustomerName
                   ,Phone=@Phone
                   ,MobilePhone=@MobilePhone
                   ,CompanyName=@CompanyName
                   ,Adress=@Adress
                   ,Description=@Description
                   ,NoticeType=@NoticeType
                   ,NoticeTime=@NoticeTime
                   where id=@Id and SubmitName=@SubmitName";
            List<MySqlParameter> list_update = new List<MySqlParameter>();
            list_update.Add(new MySqlParameter("@Type", MySqlDbType.VarChar) { Value = Type });
            list_update.Add(new MySqlParameter("@Level", MySqlDbType.VarChar) { Value = Level });
            list_update.Add(new MySqlParameter("@NoticeType", MySqlDbType.VarChar) { Value = NoticeType });
            list_update.Add(new MySqlParameter("@Id", MySqlDbType.VarChar) { Value = Id });
            list_update.Add(new MySqlParameter("@Title", MySqlDbType.VarChar) { Value = Title ?? "", });
            list_update.Add(new MySqlParameter("@ExecuteMan", MySqlDbType.VarChar) { Value = ExecuteMan ?? "", });
            list_update.Add(new MySqlParameter("@CustomerName", MySqlDbType.VarChar) { Value = CustomerName ?? "", });
            list_update.Add(new MySqlParameter("@Phone", MySqlDbType.VarChar) { Value = PhoneNumber ?? "", });
            list_update.Add(new MySqlParameter("@MobilePhone", MySqlDbType.VarChar) { Value = MobilePhoneNumber ?? "", });
            list_update.Add(new MySqlParameter("@CompanyName", MySqlDbType.VarChar) { Value = CompanyName ?? "", });
            list_update.Add(new MySqlParameter("@Adress", MySqlDbType.VarChar) { Value = Address ?? "", });
            list_update.Add(new MySqlParameter("@Description", MySqlDbType.VarChar) { Value = Description ?? "", });
            list_update.Add(new MySqlParameter("@SubmitName", MySqlDbType.VarChar) { Value = SubmitMan ?? "", });
            list_update.Add(new MySqlParameter("@StartTime", MySqlDbType.VarChar) { Value = StartTime });
            list_update.Add(new MySqlParameter("@EndTime", MySqlDbType.VarChar) { Value = EndTime });
            list_update.Add(new MySqlParameter("@NoticeTime", MySqlDbType.VarChar) { Value = NoticeTime });
            int res = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, updatePlanStr, list_update.ToArray());
            if (res > 0)
            {
                context.Response.Write("ok");
            }
            else
            {
                context.Response.Write("no");
            }
        }

        /// <summary>
        /// app进行完成计划操作
        /// </summary>
        /// <param name="context"></param>
        public void endplan(HttpContext context)
        {
            try
            {
                // Null-safe reads; missing or empty ids or state write "no" without touching the
                // database.
                string ids = context.Request["ids"]?.ToString().Trim() ?? "";
                string stateStr = context.Request["state"]?.ToString().Trim() ?? "";

                if (string.IsNullOrEmpty(ids) || string.IsNullOrEmpty(stateStr))
                {
                    context.Response.Write("no");
                    return;
                }

                int state;
                // Any integer is accepted as the target state; it is not checked against the codes
                // the list action labels.
                if (!int.TryParse(stateStr, out state))
                {
                    context.Response.Write("no");
                    return;
                }

                // 解析ID列表
                string[] idArray = ids.Split(',');
                List<int> idList = new List<int>();
                foreach (string idStr in idArray)
                {
                    int id;
                    if (int.TryParse(idStr.Trim(), out id))
                    {
                        idList.Add(id);
                    }
                }

                if (idList.Count == 0)
                {
                    context.Response.Write("no");
                    return;
                }

                // 构建参数化查询
                List<MySqlParameter> parameters = new List<MySqlParameter>();
                var paramNames = new StringBuilder();

                // Builds "@Id0,@Id1,…" with one Int32 parameter per id, so the IN list stays
                // parameterized whatever its length.
                for (int i = 0; i < idList.Count; i++)
                {
                    string paramName = $"@Id{i}";
                    paramNames.Append(paramName);
                    if (i < idList.Count - 1)
                        paramNames.Append(",");

                    parameters.Add(new MySqlParameter(paramName, MySqlDbType.Int32) { Value = idList[i] });
                }

                // Only plans still in state 1 change. Ids already in another state are left alone
                // and do not count, so "ok" means at least one plan moved.
                string sql = $"update tbl_plan set State=@TargetState where id in ({paramNames}) and State=1";
                parameters.Add(new MySqlParameter("@TargetState", MySqlDbType.Int32) { Value = state });

                // 执行更新
                int res = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql, parameters.ToArray());
                context.Response.Write(res > 0 ? "ok" : "no");
            }
            catch (Exception)
            {
                // Any exception, including database errors, is reported to the client only as
                // "no".
                context.Response.Write("no");
            }
        }

        /// <summary>
        /// app进行删除日程操作
        /// </summary>
        /// <param name="context"></param>
        public void deleteplan(HttpContext context)
        {
            // Reads the "id" parameter, which may carry a comma-separated list just like "ids" in
            // endplan.
            string ids = context.Request["id"]?.ToString().Trim() ?? "";
            if (string.IsNullOrEmpty(ids))
            {
                // Unlike endplan, empty or unparsable input returns without writing anything, so
                // the response is empty.
                return;
            }
            // 解析ID列表
            string[] idArray = ids.Split(',');
            List<int> idList = new List<int>();
            foreach (string idStr in idArray)
            {
                int id;
                if (int.TryParse(idStr.Trim(), out id))
                {
                    idList.Add(id);
                }
            }

            if (idList.Count == 0)
            {
                return;
            }

            // 构建参数化查询
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            var paramNames = new StringBuilder();

            for (int i = 0; i < idList.Count; i++)
            {
                string paramName = $"@Id{i}";
                paramNames.Append(paramName);
                if (i < idList.Count - 1)
                    paramNames.Append(",");

                parameters.Add(new MySqlParameter(paramName, MySqlDbType.Int32) { Value = idList[i] });
            }

            // Deletion is limited to plans submitted by logname; a missing logname binds an empty
            // string.
            string sql = $"delete from tbl_plan where id in ({paramNames}) and SubmitName=@SubmitName";
            parameters.Add(new MySqlParameter("@SubmitName", MySqlDbType.VarChar) { Value = context.Request["logname"]?.ToString().Trim() ?? "" });

            // 执行删除
            int res = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql, parameters.ToArray());
            if (res > 0)
            {
                context.Response.Write("ok");
            }
            else
            {
                context.Response.Write("no");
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
