/*
 * Reports attendance exceptions for a date: late (迟到), early leave (早退), missed punch (缺卡), plus
 * the combined 迟到-早退 status. ProcessRequest picks an endpoint from the query string. The per-user
 * methods load each user's shift rule in force on the date and that day's punches. They then
 * classify the day through getTime and getState for two-punch rules, or through getManyState and
 * howManyState for multi-punch rules. checkstatenew and checkinnew instead read precomputed
 * statuses from tbl_attenddaystatistics. Punch windows come from row 0 of tbl_checktime, widened
 * by the rule's margin via addLimitTime, and isworkday decides working days from option markup
 * stored per user or per rule.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace ALVENEX.handle
{
    /// <summary>
    /// Checkingin 的摘要说明
    /// </summary>
    public class Checkingin : IHttpHandler
    {

        /// <summary>
        /// Writes the chosen endpoint's string as text/plain. Only the four listed type values
        /// produce output; any other value ends the request with an empty body.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // The type parameter must be present, because ToString is called on the value without
            // a null check.
            string type = context.Request.QueryString["type"].ToString();
            switch (type)
            {
                case "checkingin":
                    // Per-user late/early/missed counts for one logname, joined as
                    // "late-early-miss".
                    context.Response.Write(checkin(context));
                    break;
                case "checkinginnew":
                    // Whole-company counts for the date, read from the daily statistics table.
                    context.Response.Write(checkinnew(context));
                    break;
                case "checkstate":
                    // A '%'-separated list of users whose computed state matches sta.
                    context.Response.Write(checkstate(context));
                    break;
                case "checkstatenew":
                    // A JSON list of users whose stored daily status contains the requested state.
                    context.Response.Write(checkstatenew(context));
                    break;
            }
        }

        #region 迟到人数
        /// <summary>
        /// 迟到、早退、漏打人数
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string checkstate(HttpContext context)
        {
            int late = 0;
            int early = 0;
            int miss = 0;
            // Collects one "name-DeptName-ImageUrl%" entry per matching user. For example, two
            // matches give "A-Sales-a.png%B-IT-b.png%", and the trailing '%' is removed before
            // returning.
            string userlist = "";
            // Both date and sta are required. sta "0" lists late users, "1" lists early leavers
            // and "2" lists missed punches; any other value matches nobody, so the result is
            // empty.
            string date = context.Request.QueryString["date"].ToString();
            string sta = context.Request.QueryString["sta"].ToString();

            // Loads every user, with department and class columns, ordered by logname. The
            // DeptName and ImageUrl columns read later come from these joins.
            string sqluser = @"
            select * 
            from tbl_user tu 
            left join tbl_dept td on tu.department = td.id 
            left join tbl_classes te on tu.classid = te.classid 
            where 1=1  
            order by tu.logname;";
            DataTable dtuser = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqluser).Tables[0];

            if (dtuser.Rows.Count > 0)
            {
                DataRow dsruler = null;
                DataTable dsclassset = null;

                string cpu = "";
                string check = "";
                string up = "";
                string down = "";

                for (int i = 0; i < dtuser.Rows.Count; i++)
                {
                    // Users whose classid is "7" get no rule lookup and never appear in the list.
                    if (dtuser.Rows[i]["classid"].ToString() == "7")
                    {
                        continue;
                    }
                    // Returns this class's rule sets whose timetype is not later than the date,
                    // newest first. Rows[0] is therefore the rule in force on the requested date.
                    string sqlruler = @"
                    select * 
                    from tbl_check tc 
                    left join tbl_classset tt on tc.class_type = tt.classtype 
                    where tt.timetype <= @date 
                      and tt.classid = @classid 
                    order by tt.timetype desc";


                    string classid = dtuser.Rows[i]["classid"]?.ToString() ?? "";
                    MySqlParameter[] parameters1 = new MySqlParameter[]
                    {
                         new MySqlParameter("@date", date),
                        new MySqlParameter("@classid", classid)
                    };

                    // When no rule matches, the user is skipped and contributes nothing to the
                    // list.
                    dsclassset = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlruler, parameters1).Tables[0];

                    if (dsclassset.Rows.Count > 0)
                    {
                        dsruler = dsclassset.Rows[0];


                        // A fresh parameter list per user keeps one user's @pcip or @pccpu value
                        // out of the next user's query.
                        List<MySqlParameter> parameters = new List<MySqlParameter>();

                        string logname = dtuser.Rows[i]["logname"]?.ToString() ?? "";

                        parameters.Add(new MySqlParameter("@date", date));
                        parameters.Add(new MySqlParameter("@logname", logname));

                        // The check_ip and check_id flags choose which of the user's stored device
                        // values a punch must carry. "1","0" means IP only, "0","1" means CPU id
                        // only, "1","1" means both and "0","0" means no device filter. The
                        // fragment is appended to sqlcheck and its values are bound as parameters.
                        if (dsruler["check_ip"].ToString() == "1" && dsruler["check_id"].ToString() == "0")
                        {
                            cpu = " and cpuip = @pcip ";

                            string pcip = dtuser.Rows[i]["pcip"]?.ToString() ?? "";
                            parameters.Add(new MySqlParameter("@pcip", pcip));

                        }
                        else if (dsruler["check_ip"].ToString() == "0" && dsruler["check_id"].ToString() == "1")
                        {
                            cpu = " and cpuid = @pccpu ";

                            string pccpu = dtuser.Rows[i]["pccpu"]?.ToString() ?? "";
                            parameters.Add(new MySqlParameter("@pccpu", pccpu));

                        }
                        else if (dsruler["check_ip"].ToString() == "1" && dsruler["check_id"].ToString() == "1")
                        {
                            cpu = " and cpuip = @pcip and cpuid = @pccpu ";

                            string pcip = dtuser.Rows[i]["pcip"]?.ToString() ?? "";
                            string pccpu = dtuser.Rows[i]["pccpu"]?.ToString() ?? "";
                            parameters.Add(new MySqlParameter("@pcip", pcip));
                            parameters.Add(new MySqlParameter("@pccpu", pccpu));

                        }
                        else if (dsruler["check_ip"].ToString() == "0" && dsruler["check_id"].ToString() == "0")
                        {
                            cpu = "";
                        }

                        // Matches punches whose attendtime text begins with the date, so every
                        // punch of that day for this user is returned, ordered by attendtime.
                        string sqlcheck = @"
                        select * 
                        from tbl_attendinfo 
                        where attendtime like CONCAT(@date, '%') 
                          and logname = @logname 
                        " + cpu + @"
                        order by attendtime";

                        var parameters2 = parameters.ToArray();

                        DataTable dscheck = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlcheck, parameters2).Tables[0];


                        // check_type "1" is the two-punch rule: the earliest clock-in and the
                        // latest clock-out inside the day's window are classified by getState.
                        // check_type "0" runs the per-period evaluation in getManyState.
                        if (dsruler["check_type"].ToString() == "1")
                        {
                            up = getTime(dscheck, dsruler, 0, date);
                            down = getTime(dscheck, dsruler, 1, date);
                            check = getState(up, down, dsruler, dtuser.Rows[i]["logname"].ToString(), date);
                        }
                        else if (dsruler["check_type"].ToString() == "0")
                        {
                            check = getManyState(dtuser.Rows[i]["classid"].ToString(), dscheck, dsruler, dtuser.Rows[i]["logname"].ToString(), date);
                        }

                        // A combined 迟到-早退 day puts the user in both the sta "0" list and the sta
                        // "1" list.
                        if (sta == "0" && (check == "迟到" || check == "迟到-早退"))
                        {
                            userlist += dtuser.Rows[i]["name"].ToString() + "-" + dtuser.Rows[i]["DeptName"].ToString() + "-" + dtuser.Rows[i]["ImageUrl"].ToString() + "%";
                        }
                        else if (sta == "1" && (check == "早退" || check == "迟到-早退"))
                        {
                            userlist += dtuser.Rows[i]["name"].ToString() + "-" + dtuser.Rows[i]["DeptName"].ToString() + "-" + dtuser.Rows[i]["ImageUrl"].ToString() + "%";
                        }
                        else if (sta == "2" && check == "缺卡")
                        {
                            userlist += dtuser.Rows[i]["name"].ToString() + "-" + dtuser.Rows[i]["DeptName"].ToString() + "-" + dtuser.Rows[i]["ImageUrl"].ToString() + "%";
                        }

                    }
                }


            }

            // Strips the final '%' separator so the client can split on '%' without an empty last
            // item.
            if (userlist.Length > 1)
            {
                userlist = userlist.Remove(userlist.Length - 1, 1);
            }


            // The joined list is passed through MyCode.iso8859_gb2312 before it is written to the
            // response.
            return MyCode.iso8859_gb2312(userlist);
        }

        #region 根据数据库读取数据，进行实时映射
        /// <summary>
        /// 详情
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string checkstatenew(HttpContext context)
        {
            //组合DataTable
            DataTable resultdt = new DataTable();
            // Result shape: a fresh GUID id, the user's name, department name, image URL and the
            // state label. It is serialized to JSON at the end.
            resultdt.Columns.Add("id");
            resultdt.Columns.Add("name");
            resultdt.Columns.Add("dept");
            resultdt.Columns.Add("ImageUrl");
            resultdt.Columns.Add("state");
            DataRow resultdr = null;
            string date = string.Empty;
            string sta = string.Empty;
            // The `is object` tests make date and sta optional. A missing value stays empty, and
            // an empty date then matches no rows in the time comparison.
            if (context.Request.QueryString["date"] is object)
            {
                date = context.Request.QueryString["date"].ToString();
            }
            if (context.Request.QueryString["sta"] is object)
            {
                sta = context.Request.QueryString["sta"].ToString();
            }

            // Maps the numeric code to the stored status text. Any other sta value is used as
            // given inside the LIKE pattern.
            if (sta == "0")
            {
                sta = "迟到";
            }
            else if (sta == "1")
            {
                sta = "早退";
            }
            else if (sta == "2")
            {
                sta = "缺卡";
            }
            string bm = string.Empty;
            if (context.Request["dept"] is object)
            {
                bm = context.Request["dept"].ToString();
            }
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            string sql = "select b.`name`,c.DeptName,b.ImageUrl from tbl_attenddaystatistics  a  left join tbl_user b on a.logname=b.logname left join tbl_dept c on c.id = b.department  where 1=1     ";
            // Statistics rows are matched on the exact trimmed date.
            sql += " and time = @time ";
            parameters.Add(new MySqlParameter("@time", date.Trim()));
            sql += " and `status` like @sta ";
            // The pattern is wrapped in '%' on both sides, so "迟到" also matches stored "迟到-早退"
            // rows. A combined day therefore shows in both the late and the early lists, and an
            // empty sta matches every non-null status.
            parameters.Add(new MySqlParameter("@sta", "%" + sta + "%"));
            // An empty dept or "-1" means all departments; any other value restricts to that
            // department id.
            if (!string.IsNullOrEmpty(bm) && bm != "-1")
            {
                sql += " and b.department = @dept ";
                parameters.Add(new MySqlParameter("@dept", bm.Trim()));
            }
            sql +=
             @" order by  b.`name` ; ";
            DataTable dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, parameters.ToArray()).Tables[0];
             
            // With no matching rows the JSON is built from an empty table that still has the five
            // columns.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    resultdr = resultdt.NewRow();
                    // Ids are new GUIDs on every call, so they are not stable between requests.
                    resultdr["id"] = Guid.NewGuid().ToString();
                    resultdr["name"] = dt.Rows[i]["name"].ToString().Trim();
                    resultdr["dept"] = dt.Rows[i]["DeptName"].ToString().Trim();
                    resultdr["ImageUrl"] = dt.Rows[i]["ImageUrl"].ToString().Trim();
                    // The state column holds the requested label, not the stored status, so a
                    // 迟到-早退 row is reported as 迟到 when late users were asked for.
                    resultdr["state"] = sta;
                    resultdt.Rows.Add(resultdr);
                }
            }
            //输出JSON字符串
            string jsonstr = CommonMethod.DataTableToJsonWithJsonNet(resultdt);
            // The JSON text goes through MyCode.iso8859_gb2312 before it is written.
            return MyCode.iso8859_gb2312(jsonstr);
        }
        #endregion

        #region 按部门筛选 bak 20230420
        /// <summary>
        /// Produces the same JSON list as checkstatenew, but computes each user's state live. It
        /// loads the day's punches for everyone and all rules in force once, then narrows them per
        /// user in memory with DataTable.Select. date and sta are required here; an empty dept or
        /// "-1" keeps all departments.
        /// </summary>
        public string checkstatenew_bak20230420(HttpContext context)
        {
            //组合DataTable
            DataTable resultdt = new DataTable();
            resultdt.Columns.Add("id");
            resultdt.Columns.Add("name");
            resultdt.Columns.Add("dept");
            resultdt.Columns.Add("ImageUrl");
            resultdt.Columns.Add("state");
            DataRow resultdr = null;
            int late = 0;
            int early = 0;
            int miss = 0;
            string userlist = "";

            //获取数据
            string date = context.Request.QueryString["date"].ToString();
            string sta = context.Request.QueryString["sta"].ToString();
            string bm = "";
            if (context.Request["dept"] is object)
            {
                bm = context.Request["dept"].ToString();
            }
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            string sqluser = "select * from tbl_user tu left join tbl_dept td on tu.department=td. id left join tbl_classes te on tu.classid=te.classid where 1=1  ";
            if (!string.IsNullOrEmpty(bm) && bm != "-1")
            {
                sqluser = sqluser + " and tu.department=@dept ";
                parameters.Add(new MySqlParameter("@dept", bm.Trim()));
            }
            sqluser +=
            " order by tu.logname ; ";
            // Users come back ordered by logname, optionally limited to one department.
            DataTable dtuser = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqluser, parameters.ToArray()).Tables[0];

            // One query fetches every user's punches for the date. The per-user device and logname
            // filters are applied afterwards in memory.
            string sqlcheck = "select * from tbl_attendinfo where attendtime like CONCAT(@date, '%') order by attendtime";
            DataTable dscheck = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlcheck, new MySqlParameter[] { new MySqlParameter("@date", date) }).Tables[0];
            DataRow[] checkrows = null;
            DataTable checkdt = new DataTable();
            DataTable dsrule1type = new DataTable();
            DataRow[] dsruleindearow = null;

            //获取规则
            string sqlruleindex = "select * from tbl_check tc left join tbl_classset tt on tc.class_type=tt.classtype  where tt.timetype<=@date order by tt.timetype desc";
            // Every rule row not later than the date, for all classes, newest first. Each user's
            // class rules are picked out of this table inside the loop.
            DataTable dsrulerendex = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlruleindex, new MySqlParameter[] { new MySqlParameter("@date", date) }).Tables[0];

            if (dtuser.Rows.Count > 0)
            {
                DataRow dsruler = null;

                string cpu = "";
                string check = "";
                string up = "";
                string down = "";

                for (int i = 0; i < dtuser.Rows.Count; i++)
                {
                    //清除数据
                    checkdt = new DataTable();
                    dsrule1type = new DataTable();

                    if (dtuser.Rows[i]["classid"].ToString() == "7")
                    {
                        continue;
                    }

                    // Narrows the rules to this user's class, newest timetype first, matching the
                    // per-user query in checkstate.
                    dsruleindearow = dsrulerendex.Select("classid='" + dtuser.Rows[i]["classid"].ToString() + "'", "timetype desc");

                    // CopyToDataTable throws on an empty row array, so it is only called when rows
                    // were found. dsrule1type then stays empty and the user is skipped.
                    if (dsruleindearow.Length != 0)
                    {
                        DataTable dsrule1 = dsruleindearow.CopyToDataTable();
                        dsrule1type.Merge(dsrule1);
                    }

                    if (dsrule1type.Rows.Count > 0)
                    {
                        // The newest applicable rule governs the user's day.
                        dsruler = dsrule1type.Rows[0];

                        if (dsruler["check_ip"].ToString() == "1" && dsruler["check_id"].ToString() == "0")
                        {
                            cpu = "' and cpuip='" + dtuser.Rows[i]["pcip"].ToString() + "' ";
                            // Keeps the punches whose cpuip equals the user's pcip and whose
                            // logname is the user's, sorted by attendtime ascending.
                            checkrows = dscheck.Select("cpuip='" + dtuser.Rows[i]["pcip"].ToString() + "' and logname='" + dtuser.Rows[i]["logname"].ToString() + "'", "attendtime asc");
                        }
                        else if (dsruler["check_ip"].ToString() == "0" && dsruler["check_id"].ToString() == "1")
                        {
                            cpu = "' and cpuid='" + dtuser.Rows[i]["pccpu"].ToString() + "' ";
                            checkrows = dscheck.Select("cpuid='" + dtuser.Rows[i]["pccpu"].ToString() + "' and logname='" + dtuser.Rows[i]["logname"].ToString() + "'", "attendtime asc");
                        }
                        else if (dsruler["check_ip"].ToString() == "1" && dsruler["check_id"].ToString() == "1")
                        {
                            cpu = " and cpuip='" + dtuser.Rows[i]["pcip"].ToString() + "'  and cpuid='" + dtuser.Rows[i]["pccpu"].ToString() + "' ";
                            checkrows = dscheck.Select("cpuip='" + dtuser.Rows[i]["pcip"].ToString() + "' and cpuid='" + dtuser.Rows[i]["pccpu"].ToString() + "'  and logname='" + dtuser.Rows[i]["logname"].ToString() + "'", "attendtime asc");
                        }
                        else if (dsruler["check_ip"].ToString() == "0" && dsruler["check_id"].ToString() == "0")
                        {
                            cpu = "";
                            // With no device check, every punch of this user on the date is kept.
                            checkrows = dscheck.Select("logname='" + dtuser.Rows[i]["logname"].ToString() + "'", "attendtime asc");
                        }

                        // The same empty-array guard as above. With no punches, checkdt has no
                        // rows, and getTime returns "" for both times. getState then falls through
                        // to the rest-day or absence decision.
                        if (checkrows.Length != 0)
                        {
                            DataTable dscheck1 = checkrows.CopyToDataTable();
                            checkdt.Merge(dscheck1);
                        }

                        // Same dispatch on check_type as checkstate, but fed from the in-memory
                        // checkdt.
                        if (dsruler["check_type"].ToString() == "1")//两次打卡
                        {
                            up = getTime(checkdt, dsruler, 0, date);
                            down = getTime(checkdt, dsruler, 1, date);
                            check = getState(up, down, dsruler, dtuser.Rows[i]["logname"].ToString(), date);
                        }
                        else if (dsruler["check_type"].ToString() == "0")//多次打卡
                        {
                            check = getManyState(dtuser.Rows[i]["classid"].ToString(), checkdt, dsruler, dtuser.Rows[i]["logname"].ToString(), date);
                        }

                        // Each matching user becomes one row whose state is the requested label. A
                        // 迟到-早退 user appears in both the sta "0" and the sta "1" results.
                        if (sta == "0" && (check == "迟到" || check == "迟到-早退"))
                        {
                            resultdr = resultdt.NewRow();
                            resultdr["id"] = Guid.NewGuid().ToString();
                            resultdr["name"] = dtuser.Rows[i]["name"].ToString().Trim();
                            resultdr["dept"] = dtuser.Rows[i]["DeptName"].ToString().Trim();
                            resultdr["ImageUrl"] = dtuser.Rows[i]["ImageUrl"].ToString().Trim();
                            resultdr["state"] = "迟到";
                            resultdt.Rows.Add(resultdr);
                        }
                        else if (sta == "1" && (check == "早退" || check == "迟到-早退"))
                        {
                            resultdr = resultdt.NewRow();
                            resultdr["id"] = Guid.NewGuid().ToString();
                            resultdr["name"] = dtuser.Rows[i]["name"].ToString().Trim();
                            resultdr["dept"] = dtuser.Rows[i]["DeptName"].ToString().Trim();
                            resultdr["ImageUrl"] = dtuser.Rows[i]["ImageUrl"].ToString().Trim();
                            resultdr["state"] = "早退";
                            resultdt.Rows.Add(resultdr);
                        }
                        else if (sta == "2" && check == "缺卡")
                        {
                            resultdr = resultdt.NewRow();
                            resultdr["id"] = Guid.NewGuid().ToString();
                            resultdr["name"] = dtuser.Rows[i]["name"].ToString().Trim();
                            resultdr["dept"] = dtuser.Rows[i]["DeptName"].ToString().Trim();
                            resultdr["ImageUrl"] = dtuser.Rows[i]["ImageUrl"].ToString().Trim();
                            resultdr["state"] = "缺卡";
                            resultdt.Rows.Add(resultdr);
                        }

                    }
                }


            }
            //输出JSON字符串
            string jsonstr = CommonMethod.DataTableToJsonWithJsonNet(resultdt);
            return MyCode.iso8859_gb2312(jsonstr);
        }
        #endregion

        #endregion 


        #region 某个用户的迟到早退缺卡天数
        /// <summary>
        /// Counts late, early and missed days for one logname on the given date, returned as
        /// "late-early-miss". For example, a single 迟到-早退 day gives "1-1-0". A request without
        /// logname returns an empty string instead of counts.
        /// </summary>
        public string checkin(HttpContext context)
        {
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            int late = 0;
            int early = 0;
            int miss = 0;
            // The date is required; it feeds the rule lookup and the punch query.
            string date = context.Request.QueryString["date"].ToString();
            string logname = "";
            if (context.Request["logname"] is object)
            {
                logname = context.Request["logname"].ToString();
            }
            else
            {
                return "";
            }
            string sqluser = "select * from tbl_user tu left join tbl_dept td on tu.department=td. id left join tbl_classes te on tu.classid=te.classid where 1=1   ";
            sqluser = sqluser
            + " and tu.logname = @logname";
            parameters.Add(new MySqlParameter("@logname", logname.Trim()));
            sqluser +=
            " order by tu.logname ; ";
            // The logname must match exactly after trimming. If no user is found, the result is
            // "0-0-0".
            DataTable dtuser = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqluser, parameters.ToArray()).Tables[0];
            if (dtuser.Rows.Count > 0)
            {
                DataRow dsruler = null;
                DataTable dsrule1 = null;
                
                string cpu = "";
                string check = "";
                string up = "";
                string down = "";
                for (int i = 0; i < dtuser.Rows.Count; i++)
                {
                    // Users whose classid is "7" are not evaluated, so their counts stay at zero.
                    if (dtuser.Rows[i]["classid"].ToString() == "7")
                    {
                        continue;
                    }

                    string sqlruler = @"
                    select * 
                    from tbl_check tc 
                    left join tbl_classset tt on tc.class_type = tt.classtype 
                    where tt.timetype <= @date 
                      and tt.classid = @classid 
                    order by tt.timetype desc";

                    string classid = dtuser.Rows[i]["classid"]?.ToString() ?? "";
                    // Unlike checkstate, @date is bound here as a Date-typed parameter and
                    // @classid as VarChar.
                    MySqlParameter[] parameters1 = new MySqlParameter[]
                    {
                         new MySqlParameter("@date", MySqlDbType.Date) { Value = date },
                        new MySqlParameter("@classid", MySqlDbType.VarChar) { Value = classid }
                    };

                    dsrule1 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlruler, parameters1).Tables[0];

                    if (dsrule1.Rows.Count > 0)
                    {
                        dsruler = dsrule1.Rows[0];

                        // Replaces the user-lookup parameter list, so the punch query gets only
                        // @date, @logname and the device parameters chosen below.
                        parameters = new List<MySqlParameter>();
                        string username = dtuser.Rows[i]["logname"]?.ToString() ?? "";

                        parameters.Add(new MySqlParameter("@date", date));
                        parameters.Add(new MySqlParameter("@logname", username));

                        // Same device-flag branching as checkstate: IP, CPU id, both or neither.
                        if (dsruler["check_ip"].ToString() == "1" && dsruler["check_id"].ToString() == "0")
                        {
                            cpu = " and cpuip = @pcip ";

                            string pcip = dtuser.Rows[i]["pcip"]?.ToString() ?? "";
                            parameters.Add(new MySqlParameter("@pcip", pcip));

                        }
                        else if (dsruler["check_ip"].ToString() == "0" && dsruler["check_id"].ToString() == "1")
                        {
                            cpu = " and cpuid = @pccpu ";
                            string pccpu = dtuser.Rows[i]["pccpu"]?.ToString() ?? "";
                            parameters.Add(new MySqlParameter("@pccpu", pccpu));
                        }
                        else if (dsruler["check_ip"].ToString() == "1" && dsruler["check_id"].ToString() == "1")
                        {
                            cpu = " and cpuip = @pcip and cpuid = @pccpu ";
                            string pcip = dtuser.Rows[i]["pcip"]?.ToString() ?? "";
                            string pccpu = dtuser.Rows[i]["pccpu"]?.ToString() ?? "";
                            parameters.Add(new MySqlParameter("@pcip", pcip));
                            parameters.Add(new MySqlParameter("@pccpu", pccpu));
                        }
                        else if (dsruler["check_ip"].ToString() == "0" && dsruler["check_id"].ToString() == "0")
                        {
                            cpu = "";
                        }

                        // Selects the user's punches whose attendtime text starts with the date,
                        // in time order.
                        string sqlcheck = @"
                        select * 
                        from tbl_attendinfo 
                        where attendtime like CONCAT(@date, '%') 
                          and logname = @logname 
                        " + cpu + @"
                        order by attendtime";

                        var parameters2 = parameters.ToArray();

                        DataTable dscheck = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlcheck, parameters2).Tables[0];
                        if (dsruler["check_type"].ToString() == "1")
                        {
                            up = getTime(dscheck, dsruler, 0, date);
                            down = getTime(dscheck, dsruler, 1, date);
                            check = getState(up, down, dsruler, dtuser.Rows[i]["logname"].ToString(), date);
                        }
                        else if (dsruler["check_type"].ToString() == "0")
                        {
                            check = getManyState(dtuser.Rows[i]["classid"].ToString(), dscheck, dsruler, dtuser.Rows[i]["logname"].ToString(), date);
                        }

                        // Only the four exception states are counted. 正常, 缺勤, 休息日, 上班中 and "\\"
                        // change nothing, and a combined 迟到-早退 day adds to both late and early.
                        if (check == "迟到")
                        {
                            late++;
                        }
                        else if (check == "早退")
                        {
                            early++;
                        }
                        else if (check == "缺卡")
                        {
                            miss++;
                        }
                        else if (check == "迟到-早退")
                        {
                            late++;
                            early++;
                        }

                    }

                }
            }
            return late.ToString() + "-" + early.ToString() + "-" + miss.ToString();
        }
        #endregion
        #region 根据数据库读取数据，进行实时映射
        /// <summary>
        /// Computes the same "late-early-miss" string as checkin, using bulk queries and in-memory
        /// filtering. With no logname, every user is evaluated, and the counts are totals across
        /// all users for the date.
        /// </summary>
        public string checkinnew_bak20230419(HttpContext context)
        {
            int late = 0;
            int early = 0;
            int miss = 0;

            string date = context.Request.QueryString["date"].ToString();

            string logname = "";
            if (context.Request["logname"] is object)
            {
                logname = context.Request["logname"].ToString();
            }

            List<MySqlParameter> parameters = new List<MySqlParameter>();
            string sqluser = "select * from tbl_user tu left join tbl_dept td on tu.department=td. id left join tbl_classes te on tu.classid=te.classid where 1=1   ";
            // The logname filter is only added when a value was supplied.
            if (!string.IsNullOrEmpty(logname))
            {
                sqluser = sqluser + " and tu.logname=@logname ";
                parameters.Add(new MySqlParameter("@logname", logname.Trim()));
            }
            sqluser +=
            " order by tu.logname ; ";
            DataTable dtuser = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqluser, parameters.ToArray()).Tables[0];

            string sqlcheck = "select * from tbl_attendinfo where attendtime like CONCAT(@date, '%') order by attendtime";
            // All punches for the date, for all users, fetched once.
            DataTable dscheck = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlcheck, new MySqlParameter[] { new MySqlParameter("@date", date) }).Tables[0];
            DataTable checkdt = new DataTable();
            DataTable dsrule1type = new DataTable();

            string sqlruleindex = "select * from tbl_check tc left join tbl_classset tt on tc.class_type=tt.classtype  where tt.timetype<=@date order by tt.timetype desc";
            // All rule rows not later than the date, newest first, fetched once.
            DataTable dsrulerendex = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlruleindex, new MySqlParameter[] { new MySqlParameter("@date", date) }).Tables[0];

            if (dtuser.Rows.Count > 0)
            {
                DataRow dsruler = null;

                string cpu = "";
                string check = "";
                string up = "";
                string down = "";
                for (int i = 0; i < dtuser.Rows.Count; i++)
                {
                    // Per-user working tables and row arrays are reset at the top of each
                    // iteration.
                    checkdt = new DataTable();
                    dsrule1type = new DataTable();
                    DataRow[] checkrows = null;
                    DataRow[] dsruleindearow = null;

                    if (dtuser.Rows[i]["classid"].ToString() == "7")
                    {
                        continue;
                    }

                    // Picks this user's class rules from the preloaded table, newest first.
                    dsruleindearow = dsrulerendex.Select("classid='" + dtuser.Rows[i]["classid"].ToString() + "'", "timetype desc");

                    // CopyToDataTable needs a non-empty array, hence the length check.
                    if (dsruleindearow.Length != 0)
                    {
                        DataTable dsrule1 = dsruleindearow.CopyToDataTable();
                        dsrule1type.Merge(dsrule1);
                    }

                    if (dsrule1type.Rows.Count > 0)
                    {
                        dsruler = dsrule1type.Rows[0];

                        if (dsruler["check_ip"].ToString() == "1" && dsruler["check_id"].ToString() == "0")
                        {
                            cpu = "' and cpuip='" + dtuser.Rows[i]["pcip"].ToString() + "' ";
                            // Keeps this user's punches on the recorded IP, oldest first, so
                            // getTime's first and last picks follow time order.
                            checkrows = dscheck.Select(" logname='" + dtuser.Rows[i]["logname"].ToString() + "' and cpuip='" + dtuser.Rows[i]["pcip"].ToString() + "' ", "attendtime asc");
                        }
                        else if (dsruler["check_ip"].ToString() == "0" && dsruler["check_id"].ToString() == "1")
                        {
                            cpu = "' and cpuid='" + dtuser.Rows[i]["pccpu"].ToString() + "' ";
                            checkrows = dscheck.Select(" logname='" + dtuser.Rows[i]["logname"].ToString() + "' and cpuid='" + dtuser.Rows[i]["pccpu"].ToString() + "' ", "attendtime asc");
                        }
                        else if (dsruler["check_ip"].ToString() == "1" && dsruler["check_id"].ToString() == "1")
                        {
                            cpu = " and cpuip='" + dtuser.Rows[i]["pcip"].ToString() + "'  and cpuid='" + dtuser.Rows[i]["pccpu"].ToString() + "' ";
                            checkrows = dscheck.Select("logname='" + dtuser.Rows[i]["logname"].ToString() + "' and cpuip='" + dtuser.Rows[i]["pcip"].ToString() + "' and cpuid='" + dtuser.Rows[i]["pccpu"].ToString() + "' ", "attendtime asc");
                        }
                        else if (dsruler["check_ip"].ToString() == "0" && dsruler["check_id"].ToString() == "0")
                        {
                            cpu = "";
                            checkrows = dscheck.Select("logname='" + dtuser.Rows[i]["logname"].ToString() + "'", "attendtime asc");
                        }

                        // When no punches match, checkdt stays empty, and getTime then returns ""
                        // for both the clock-in and the clock-out.
                        if (checkrows.Length != 0)
                        {
                            DataTable dscheck1 = checkrows.CopyToDataTable();
                            checkdt.Merge(dscheck1);
                        }

                        if (dsruler["check_type"].ToString() == "1")
                        {
                            up = getTime(checkdt, dsruler, 0, date);
                            down = getTime(checkdt, dsruler, 1, date);
                            check = getState(up, down, dsruler, dtuser.Rows[i]["logname"].ToString(), date);
                        }
                        else if (dsruler["check_type"].ToString() == "0")
                        {
                            check = getManyState(dtuser.Rows[i]["classid"].ToString(), checkdt, dsruler, dtuser.Rows[i]["logname"].ToString(), date);
                        }

                        // A 迟到-早退 result increments both late and early.
                        if (check == "迟到")
                        {
                            late++;
                        }
                        else if (check == "早退")
                        {
                            early++;
                        }
                        else if (check == "缺卡")
                        {
                            miss++;
                        }
                        else if (check == "迟到-早退")
                        {
                            late++;
                            early++;
                        }
                    }
                }
            }
            return late.ToString() + "-" + early.ToString() + "-" + miss.ToString();
        }
        #endregion
        #region 根据数据库读取数据，进行实时映射
        /// <summary>
        /// Returns "late-early-miss" counts for the date across all rows of
        /// tbl_attenddaystatistics. No user filter is applied. Statuses are matched exactly, and
        /// combined 迟到-早退 rows are added to both late and early. For example, 3 late, 1 early, 2
        /// combined and 4 missing rows give "5-3-4".
        /// </summary>
        public string checkinnew(HttpContext context)
        {
            int late = 0;
            int early = 0;
            int miss = 0;

            int sickday = 0;

            // date is required; it is used only as the in-memory filter value.
            string date = context.Request.QueryString["date"].ToString();
            string logname = "";
            // Loads every statistics row from three calendar years back onward. A date older than
            // that window finds no rows and yields "0-0-0".
            string sqlcheck = "select * from tbl_attenddaystatistics  where YEAR(time)>=YEAR(DATE_SUB(NOW(),INTERVAL 3 YEAR))  ";
            DataTable dscheck = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlcheck).Tables[0];
            // Quotes in the date are doubled so the value can sit inside the single-quoted
            // literals of the Select filters below.
            string datefilter = EscapeFilterLiteral(date);
            // Each count is the number of statistics rows for that date with exactly this status.
            DataRow[] checkrows = dscheck.Select("time='" + datefilter + "' and status='迟到'");
            late = checkrows.Length;
            checkrows = dscheck.Select("time='" + datefilter + "' and status='早退'");
            early = checkrows.Length;
            checkrows = dscheck.Select("time='" + datefilter + "' and status='缺卡'");
            miss = checkrows.Length;

            // Combined days are not counted by the exact-match filters above, so they are added to
            // late and early here.
            checkrows = dscheck.Select("time='" + datefilter + "' and status='迟到-早退'");
            if (checkrows.Length != 0)
            {
                late += checkrows.Length;
                early += checkrows.Length;
            }
            return late.ToString() + "-" + early.ToString() + "-" + miss.ToString();
        }
        #endregion

        #region 加减法
        /// <summary>
        /// Shifts an "HH:mm[:ss]" time by timelimit minutes: type 0 subtracts, any other type adds.
        /// It returns zero-padded "HH:mm" without seconds. For example, ("08:30:00", "45", 0):
        /// hours 0 and minutes 45, then 8-0=8 and 30-45=-15, borrowing to give "07:45". Adding 45
        /// to "17:30" gives 17 and 75, carried to "18:15". timelimit must parse as an int.
        /// </summary>
        private string addLimitTime(string time, string timelimit, int type)
        {
            string s = "";

            // Integer division already truncates, so the Floor leaves the value unchanged. For
            // example, 125 minutes splits into 2 hours and 5 minutes.
            double doubletime = (int.Parse(timelimit)) / 60;
            int hours = (int)Math.Floor(doubletime);

            int minutes = int.Parse(timelimit) - hours * 60;

            string h = "";
            string m = "";

            string[] timearray = time.Split(':');
            if (type == 0)
            {
                hours = int.Parse(timearray[0]) - hours;
                minutes = int.Parse(timearray[1]) - minutes;
                // A single borrow is enough because both minute values are below 60, so the
                // difference is never below -59.
                if (minutes < 0)
                {
                    hours -= 1;
                    minutes = 60 - Math.Abs(minutes);
                }
            }
            else
            {
                hours = int.Parse(timearray[0]) + hours;
                minutes = int.Parse(timearray[1]) + minutes;
                // Carries into the hour without wrapping at 24, so "23:30" plus 45 returns
                // "24:15". getTime and howManyState rely on that hour to clamp the window end.
                if (minutes >= 60)
                {
                    hours += 1;
                    minutes = Math.Abs(minutes) - 60;
                }
            }

            // Pads each part to two digits, so 7 hours and 5 minutes become "07:05".
            if (hours < 10)
            {
                h = "0" + hours;
            }
            else
            {
                h = hours + "";
            }

            if (minutes < 10)
            {
                m = "0" + minutes;
            }
            else
            {
                m = minutes + "";
            }

            return h + ":" + m;
        }
        #endregion

        #region
        /// <summary>
        /// Finds one punch inside the rule's whole-day window. The window opens at the first
        /// period's begin minus check_timeget minutes and closes at the last period's end plus that
        /// margin. type 0 returns the earliest clock-in (attendtype=1) and type 1 the latest
        /// clock-out (attendtype=0), each as its time part. Any other type returns the punch count
        /// in the window. An empty or null table gives "", and no punch in the window gives "\\".
        /// </summary>
        private string getTime(DataTable dstime, DataRow dsrulerow, int type, string date)
        {

            // check_timeget is the margin in minutes applied on both sides of the window.
            string val = dsrulerow["check_timeget"].ToString();

            string selectvalues = dsrulerow["timeget"].ToString();

            // Only row 0 of tbl_checktime is read. It holds the begin and end time columns for
            // each period.
            DataTable dtchecktime = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_checktime").Tables[0];

            // Converts the rule's period list into column prefixes. For example, "1|2|" becomes
            // ["TimeOne", "TimeTwo", ""]. The code treats the last element as an empty trailing
            // piece, so Length-2 is the last real period. Replacing "1" first is harmless because
            // the inserted words contain no digits.
            string[] timeget = selectvalues.Replace("1", "TimeOne").Replace("2", "TimeTwo").Replace("3", "TimeThree").Replace("4", "TimeThour").Replace("5", "TimeFive").Replace("6", "TimeSix").Split('|');

            // Uses the begin of the first selected period and the end of the last one. Both
            // columns must be "HH:mm:ss", since their seconds are read by index 2.
            string startnumber = dtchecktime.Rows[0][timeget[0] + "begin"].ToString();
            string endnumber = dtchecktime.Rows[0][timeget[timeget.Length - 2] + "End"].ToString();
            // The shifted "HH:mm" gets the original seconds re-appended. For example, begin
            // "09:00:00" with margin 60 gives "08:00:00", and end "18:00:00" gives "19:00:00".
            string sn = addLimitTime(startnumber, val, 0) + ":" + startnumber.Split(':')[2];
            string en = addLimitTime(endnumber, val, 1) + ":" + endnumber.Split(':')[2];

            string result = "";

            DataRow[] timerowone = null;
            DateTime startdate = DateTime.Parse(date + " " + sn);
            DateTime enddate;
            // When the margin pushes the end past midnight, addLimitTime returns an hour of "24".
            // That hour cannot be parsed, so the window closes at 23:59:59 instead.
            if (en.Split(':')[0].Equals("24"))
            {
                enddate = DateTime.Parse(date + " 23:59:59");
            }
            else
            {
                enddate = DateTime.Parse(date + " " + en);
            }

            if (type == 0)
            {
                if (dstime != null && dstime.Rows.Count > 0)
                {
                    // The bounds are formatted with DateTime.ToString, and the filter compares
                    // them with the attendtime column inclusively. The first matching row is
                    // returned, so callers pass rows ordered by attendtime.
                    timerowone = dstime.Select(" attendtype=1 and attendtime >= '" + startdate.ToString() + "' and attendtime <='" + enddate.ToString() + "' ");
                    result = timerowone.Length != 0 ? timerowone[0]["attendtime"].ToString() : "\\";
                }
            }
            else if (type == 1)
            {
                if (dstime != null && dstime.Rows.Count > 0)
                {
                    timerowone = dstime.Select(" attendtype=0 and attendtime >= '" + startdate.ToString() + "' and attendtime <= '" + enddate.ToString() + "' ");
                    // For the clock-out the last row in the window is taken, which is the latest
                    // one when the rows are in time order.
                    result = timerowone.Length != 0 ? timerowone[timerowone.Length - 1]["attendtime"].ToString() : "\\";
                }
            }
            else
            {
                if (dstime != null && dstime.Rows.Count > 0)
                {
                    timerowone = dstime.Select(" attendtime >= '" + startdate.ToString() + "' and attendtime <='" + enddate.ToString() + "' ");
                    // For any other type the result is the number of punches in the window, as
                    // text.
                    result = timerowone.Length + "";
                }
            }

            // A found timestamp contains ':', so only the part after the first space, the time, is
            // returned. "\\", "" and counts are returned unchanged.
            return result.Contains(":") ? result.Split(' ')[1] : result;
        }
        #endregion

        #region 多次打卡异常规则判断
        /// <summary>
        /// Classifies a multi-punch day. Rules whose classid argument is "6" give "\\" regardless
        /// of punches. With punches, howManyState decides per period. With no punches, isworkday
        /// chooses between 缺勤 (absent) on a working day and 休息日 (rest day).
        /// </summary>
        private string getManyState(string classid, DataTable dstime, DataRow dsrulerow, string logname, string date)
        {
            string val = dsrulerow["check_timeget"].ToString();

            string selectvalues = dsrulerow["timeget"].ToString();
            string[] timeget = selectvalues.Replace("1", "TimeOne").Replace("2", "TimeTwo").Replace("3", "TimeThree").Replace("4", "TimeThour").Replace("5", "TimeFive").Replace("6", "TimeSix").Split('|');

            string result = "";
            if (classid == "6")
            {
                result = "\\";
            }
            else
            {
                if (dstime.Rows.Count > 0)
                {
                    result = howManyState(dstime, dsrulerow, date);
                }
                else
                {
                    if (isworkday(dsrulerow, date, logname))
                    {
                        result = "缺勤";
                    }
                    else
                    {
                        result = "休息日";
                    }
                }
            }
            return result;
        }
        #endregion

        #region
        /// <summary>
        /// Evaluates each selected period in order. For each one it takes the earliest clock-in and
        /// the latest clock-out inside the period's window, widened by check_timeget. The first
        /// abnormal period decides the result and stops the loop: 迟到, 早退, 迟到-早退, 缺卡 when only one
        /// side is present, or 缺勤 when both are missing. 正常 is returned only if every period
        /// passes. An empty period list returns "".
        /// </summary>
        private string howManyState(DataTable dstime, DataRow dsrulerow, string date)
        {

            string result = "";

            DataTable dtchecktime = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_checktime").Tables[0];

            string val = dsrulerow["check_timeget"].ToString();
            string selectvalues = dsrulerow["timeget"].ToString();
            string[] timeget = selectvalues.Replace("1", "TimeOne").Replace("2", "TimeTwo").Replace("3", "TimeThree").Replace("4", "TimeThour").Replace("5", "TimeFive").Replace("6", "TimeSix").Split('|');

            string startnumber = "";
            string endnumber = "";

            string startres = "";
            string endres = "";

            DataRow[] timerowone = null;

            string starttime = "";
            string endtime = "";

            // The bound of Length-1 skips the empty element left by the trailing '|' in timeget.
            for (int t = 0; t < timeget.Length - 1; t++)
            {
                startnumber = dtchecktime.Rows[0][timeget[t] + "begin"].ToString();
                endnumber = dtchecktime.Rows[0][timeget[t] + "End"].ToString();

                // Same widening as getTime: begin minus the margin and end plus the margin, with
                // the original seconds re-appended.
                startres = addLimitTime(startnumber, val, 0) + ":" + startnumber.Split(':')[2];
                endres = addLimitTime(endnumber, val, 1) + ":" + endnumber.Split(':')[2];
                // An end hour of "24" is clamped to the last second of the day, as in getTime.
                if (endres.Split(':')[0].Equals("24"))
                {
                    endres = "23:59:59";
                }

                // Quotes in the date are doubled before it is placed inside the filter's
                // single-quoted literals.
                string datefilter = EscapeFilterLiteral(date);
                // Window bounds are built as "date HH:mm:ss" literals and compared with attendtime
                // inclusively. Rows are assumed to be in time order, so [0] is the earliest
                // clock-in.
                timerowone = dstime.Select(" attendtype=1 and attendtime >= '" + datefilter + " " + startres + "' and attendtime <='" + datefilter + " " + endres + "' ");
                starttime = timerowone.Length != 0 ? timerowone[0]["attendtime"].ToString() : "";

                timerowone = dstime.Select(" attendtype=0 and attendtime >= '" + datefilter + " " + startres + "' and attendtime <='" + datefilter + " " + endres + "' ");
                endtime = timerowone.Length != 0 ? timerowone[timerowone.Length - 1]["attendtime"].ToString() : "";

                if (starttime.Contains(":") && endtime.Contains(":"))
                {
                    // Tolerances are in minutes, converted to seconds. For example, begin
                    // "09:00:00" and clock-in "09:12:30" differ by 750 seconds; with
                    // check_timeback 10 the limit is 600, so the period is late. Arriving exactly
                    // at the tolerance is not late, because the comparison is strict.
                    bool islate = (getinttime(starttime.Split(' ')[1]) - getinttime(startnumber)) > (int.Parse(dsrulerow["check_timeback"].ToString())) * 60;
                    // Early means the period's end minus the last clock-out exceeds check_timego
                    // minutes. For example, end 18:00:00, clock-out 17:40:00 and check_timego 15
                    // give 1200 > 900, so the period counts as early.
                    bool isearly = (getinttime(endnumber) - getinttime(endtime.Split(' ')[1])) > (int.Parse(dsrulerow["check_timego"].ToString())) * 60;
                    if (islate && !isearly)
                    {
                        result = "迟到";
                        break;
                    }
                    else if (!islate & isearly)
                    {
                        result = "早退";
                        break;
                    }
                    else if (islate & isearly)
                    {
                        result = "迟到-早退";
                        break;
                    }
                    else
                    {
                        // A normal period does not stop the loop; the later periods still have to
                        // be checked.
                        result = "正常";
                    }
                }
                else if (starttime.Contains(":") && !endtime.Contains(":"))
                {
                    result = "缺卡";
                    break;
                }
                else if (!starttime.Contains(":") && endtime.Contains(":"))
                {
                    result = "缺卡";
                    break;
                }
                else if (!starttime.Contains(":") && !endtime.Contains(":"))
                {
                    result = "缺勤";
                    break;
                }
            }
            return result;
        }
        #endregion

        #region
        /// <summary>
        /// Decides whether the user works on the date. It accepts "yyyy-MM-dd" with or without a
        /// time part, splitting it into the day of month and the "yyyy-MM" month key. Exactly one
        /// tbl_classuer row for the user and month uses that row's per-user timeset. No row falls
        /// back to the rule's timeall. More than one row keeps the default of true.
        /// </summary>
        private bool isworkday(DataRow dsrulerow, string time, string logname)
        {
            string workdate = "";
            string workday = "";
            if (time.Contains(":"))
            {
                // With a time part, only the text before the space is split on '-'.
                workday = time.Split(' ')[0].Split('-')[2];
                workdate = time.Split(' ')[0].Split('-')[0] + "-" + time.Split(' ')[0].Split('-')[1];
            }
            else
            {
                workday = time.Split('-')[2];
                workdate = time.Split('-')[0] + "-" + time.Split('-')[1];
            }

            bool b1 = true;

            MySqlParameter[] parameters = new MySqlParameter[]
            {
                new MySqlParameter("@logname", logname),
                new MySqlParameter("@timetype", workdate)
            };
            // timetype here is the "yyyy-MM" month key built above.
            DataTable dtclassuser = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_classuer where logname=@logname and timetype=@timetype;", parameters).Tables[0];
            if (dtclassuser.Rows.Count == 1)
            {
                b1 = GetDayX(dtclassuser.Rows[0]["timeset"].ToString(), workday);
            }
            else if (dtclassuser.Rows.Count == 0)
            {
                b1 = GetDay1X(dsrulerow, workday);
            }

            return b1;
        }
        #endregion

        #region 获取月份有多少天
        /// <summary>
        /// Returns the number of days in a Gregorian month. A year divisible by 100 is a leap year
        /// only if it is also divisible by 400, so such a year gives February 28 days unless the
        /// 400 rule holds. A month outside 1–12 returns 0.
        /// </summary>
        public static int getDaysOfMonth(int year, int month)
        {
            bool isleapyear = false; //用于判断是否闰年  
            int days = 0;  //用于接收每个月的天数  

            if (year % 100 == 0 && year % 400 == 0)  //能判断世纪闰年（400年一闰）  
            {
                isleapyear = true;
            }
            else if (year % 100 != 0 && year % 4 == 0)  //能判断普通闰年  
            {
                isleapyear = true;
            }

            switch (month)
            {
                case 1:
                case 3:
                case 5:
                case 7:
                case 8:
                case 10:
                case 12://1,3,5,7,8,10,12月为31天  
                    days = 31;
                    break;
                case 4:
                case 6:
                case 9:
                case 11://4,6,9,11月为30天  
                    days = 30;
                    break;
                case 2://2月份比较特殊，是闰年29天，否则28天  
                    if (isleapyear == true)
                    {
                        days = 29;
                    }
                    else
                    {
                        days = 28;
                    }
                    break;
            }
            return days;
        }
        #endregion
        #region
        /// <summary>
        /// Checks the rule's timeall schedule. It is a '-'-separated list of cells, one block of
        /// showdays cells per period. For period i, the cell for a day is at index (day-1) +
        /// showdays*(i-1). For example, in a 30-day month, day 5 of period 2 is at index 4+30=34.
        /// The day counts as working if any period listed in timeget has a 班 option selected in
        /// that cell.
        /// </summary>
        private bool GetDay1X(DataRow dsrulerow, string day)
        {
            string workdata = dsrulerow["timeall"].ToString();

            string timetype = dsrulerow["timetype"].ToString();
            string selectvalues = dsrulerow["timeget"].ToString();

            string[] timetypes = timetype.Split('-');

            // Block length comes from the month in the rule's own timetype, whose first two '-'
            // parts must be a year and a month.
            int showdays = getDaysOfMonth(int.Parse(timetypes[0]), int.Parse(timetypes[1]));

            string[] dateall = workdata.Split('-');
            bool flag = false;

            int dayindex = int.Parse(day) - 1;
            for (int i = 1; i <= 6; i++)
            {
                // Only period digits 1–6 that appear in timeget are examined, and the loop stops
                // at the first period with 班 selected.
                if (selectvalues.Contains(i + ""))
                {
                    // Each cell passes through MyCode.iso8859_gb2312 and is lower-cased, then
                    // checked for three spellings of a selected 班 option.
                    bool r1 = MyCode.iso8859_gb2312(dateall[dayindex + showdays * (i - 1)]).ToLower().Contains("<option selected=\"selected\">班</option>") || MyCode.iso8859_gb2312(dateall[dayindex + showdays * (i - 1)]).ToLower().Contains("<option selected=\"\">班</option>");
                    bool r2 = MyCode.iso8859_gb2312(dateall[dayindex + showdays * (i - 1)]).ToLower().Contains("<option selected>班</option>");
                    if (r1 | r2)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            return flag;
        }
        #endregion
        #region
        /// <summary>
        /// Checks a per-user timeset with one '-'-separated cell per day of the month; day n is at
        /// index n-1. The day is working if its cell has a 班 option selected in any of the three
        /// accepted spellings. Unlike GetDay1X, the cell is not lower-cased.
        /// </summary>
        private bool GetDayX(string message, string day)
        {
            bool flag = false;
            string[] dateall = message.Split('-');
            int dayindex = int.Parse(day) - 1;
            bool r1 = MyCode.iso8859_gb2312(dateall[dayindex]).Contains("<option selected=\"selected\">班</option>") || MyCode.iso8859_gb2312(dateall[dayindex]).Contains("<option selected=\"\">班</option>");
            bool r2 = MyCode.iso8859_gb2312(dateall[dayindex]).Contains("<option selected>班</option>");
            if (r1 | r2)
            {
                flag = true;
            }
            return flag;
        }
        #endregion

        #region
        /// <summary>
        /// Classifies a two-punch day from the clock-in (up) and clock-out (down) times found by
        /// getTime. The rule row's classid "6" gives "\\". With both times present, howState
        /// decides. A "\\" or "" from getTime contains no ':' and counts as missing.
        /// </summary>
        private string getState(string up, string down, DataRow dsrulerow, string logname, string date)
        {
            string result = "";
            string classid = dsrulerow["classid"].ToString();
            if (classid == "6")
            {
                result = "\\";
            }
            else
            {
                if (up.Contains(":") && down.Contains(":"))
                {
                    result = howState(up, down, dsrulerow);
                }
                else if (up.Contains(":") && !down.Contains(":"))
                {
                    // With a clock-in but no clock-out, the day is 缺卡 only once it is over. For
                    // the current date or a later one, the result is 上班中 (still at work).
                    if (CompareDate(date))
                    {
                        result = "缺卡";
                    }
                    else
                    {
                        result = "上班中";
                    }
                }
                else if (!up.Contains(":") && down.Contains(":"))
                {
                    // A clock-out without a clock-in is always 缺卡.
                    result = "缺卡";
                }
                else if (!up.Contains(":") && !down.Contains(":"))
                {
                    // With no punch at all, the schedule decides between 缺勤 and 休息日.
                    if (isworkday(dsrulerow, date, logname))
                    {
                        result = "缺勤";
                    }
                    else
                    {
                        result = "休息日";
                    }
                }
            }
            return result;
        }
        #endregion

        #region
        private bool CompareDate(string date1)
        {
            //当现在的时间大于 签到的时间 说明次数签到时间已过 判断为缺席

            string[] temp1 = date1.Split('-');
            // Today is taken from the server's local clock in the same "yyyy-MM-dd" shape as the
            // argument.
            string[] temp2 = DateTime.Now.ToString("yyyy-MM-dd").Split('-');

            // Returns true only when date1 is strictly before today. It compares year, then month,
            // then day numerically, so the previous day gives true, while today or a later date
            // gives false.
            if (int.Parse(temp1[0]) < int.Parse(temp2[0]))
            {
                return true;
            }
            else if (int.Parse(temp1[0]) > int.Parse(temp2[0]))
            {
                return false;
            }
            else
            {
                if (int.Parse(temp1[0]) == int.Parse(temp2[0]))
                {
                    if (int.Parse(temp1[1]) < int.Parse(temp2[1]))
                    {
                        return true;
                    }
                    else if (int.Parse(temp1[1]) > int.Parse(temp2[1]))
                    {
                        return false;
                    }
                    else if (int.Parse(temp1[1]) == int.Parse(temp2[1]))
                    {
                        if (int.Parse(temp1[2]) < int.Parse(temp2[2]))
                        {
                            return true;
                        }
                        else if (int.Parse(temp1[2]) > int.Parse(temp2[2]))
                        {
                            return false;
                        }
                        else if (int.Parse(temp1[2]) == int.Parse(temp2[2]))
                        {
                            return false;
                        }
                    }

                }
            }

            return true;
        }
        #endregion
        #region
        /// <summary>
        /// Judges a two-punch day against the first selected period's begin and the last selected
        /// period's end in tbl_checktime. A clock-in more than check_timeback minutes after the
        /// begin is late. A clock-out more than check_timego minutes before the end is early. Both
        /// together give 迟到-早退, and neither gives 正常.
        /// </summary>
        private string howState(string up, string down, DataRow dsrulerow)
        {
            string result = "";
            DataTable dtchecktime = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_checktime").Tables[0];
            string selectvalues = dsrulerow["timeget"].ToString();
            string[] timeget = selectvalues.Replace("1", "TimeOne").Replace("2", "TimeTwo").Replace("3", "TimeThree").Replace("4", "TimeThour").Replace("5", "TimeFive").Replace("6", "TimeSix").Split('|');

            string startnumber = dtchecktime.Rows[0][timeget[0] + "begin"].ToString();
            string endnumber = dtchecktime.Rows[0][timeget[timeget.Length - 2] + "End"].ToString();
            // Both up and the begin time must be "HH:mm:ss", because getinttime reads three parts.
            // Arriving early gives a negative difference, which is never late.
            bool islate = (getinttime(up) - getinttime(startnumber)) > (int.Parse(dsrulerow["check_timeback"].ToString())) * 60;
            bool isearly = (getinttime(endnumber) - getinttime(down)) > (int.Parse(dsrulerow["check_timego"].ToString())) * 60;
            if (islate && !isearly)
            {
                result = "迟到";
            }
            else if (!islate & isearly)
            {
                result = "早退";
            }
            else if (islate & isearly)
            {
                result = "迟到-早退";
            }
            else
            {
                result = "正常";
            }
            return result;
        }
        #endregion

        #region
        /// <summary>
        /// Converts "HH:mm:ss" to seconds since midnight. For example, "08:30:15" gives 28800 +
        /// 1800 + 15 = 30615. Input with fewer than three parts throws.
        /// </summary>
        private int getinttime(string timedate)
        {
            string[] timearray = timedate.Split(':');
            return int.Parse(timearray[0]) * 60 * 60 + int.Parse(timearray[1]) * 60 + int.Parse(timearray[2]);
        }
        #endregion

        #region
        /// <summary>
        /// Doubles every single quote, the escape used inside quoted DataTable.Select filter
        /// literals, so "a'b" becomes "a''b". null becomes an empty string.
        /// </summary>
        private static string EscapeFilterLiteral(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
        #endregion

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for every request.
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
