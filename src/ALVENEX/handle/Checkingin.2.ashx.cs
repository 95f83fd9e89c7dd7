/*
 * Computes attendance statistics for one date and returns them as counts, as a list of people
 * separated by '%', or as JSON. ProcessRequest dispatches on the type query value to
 * checkin/checkinnew (counts) or checkstate/checkstatenew (people with one chosen anomaly). Each
 * of these loads users, picks the newest rule row that applies to the user's class on that date,
 * and collects that user's punch records for the date. It then classifies the day with
 * getTime/getState for a single work span, or with getManyState/howManyState when there are
 * several periods. Rest days are decided by isworkday, and all time arithmetic is done in seconds,
 * using addLimitTime, getinttime and the first row of tbl_checktime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using MySql.Data.MySqlClient;

namespace ALVENEX.handle
{
    /// <summary>
    /// 考勤统计处理程序
    /// </summary>
    public class Checkingin : IHttpHandler
    {

        /// <summary>
        /// Dispatches on the type query value; the date and, for the state requests, sta values are
        /// read inside each callee. A request without type makes ToString throw, and an
        /// unrecognised type leaves the response body empty.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string action = context.Request.QueryString["type"].ToString();

            switch (action)
            {
                //考勤人员统计
                case "checkingin":
                    // The counts are written as late-leave-lose text, for example 2-0-1.
                    context.Response.Write(checkin(context));
                    break;
                case "checkinginnew":
                    context.Response.Write(checkinnew(context));
                    break;

                //异常状态统计
                case "checkstate":
                    // sta chooses which anomaly is listed: 0 late, 1 early leave, 2 missing punch.
                    context.Response.Write(checkstate(context));
                    break;
                case "checkstatenew":
                    context.Response.Write(checkstatenew(context));
                    break;
            }
        }
        #region 异常统计
        /// <summary>
        /// 获取迟到、早退、缺卡人员
        /// </summary>
        public string checkstate(HttpContext context)
        {
            // Collects one entry per matching user as name-dept-ImageUrl followed by '%'; the
            // trailing separator is trimmed before returning.
            string state = "";
            string time = context.Request.QueryString["date"].ToString();
            string type = context.Request.QueryString["sta"].ToString();
            // Every user is loaded with department name and class data, ordered by logname, so the
            // output lists people in logname order.
            string sql = "select * from tbl_user tu left join tbl_dept td on tu.department=td. id left join tbl_classes te on tu.classid=te.classid where 1=1  order by tu.logname ;";

            DataTable usertable = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, new MySqlParameter[0]).Tables[0];
            if (usertable.Rows.Count > 0)
            {
                DataRow new_userrow = null;
                DataTable new_dt = null;
                //当天时间范围的考勤数据
                string cpuip = "";
                string mac = "";
                string up = "";
                string down = "";
                for (int i = 0; i < usertable.Rows.Count; i++)
                {
                    // Users in class 7 are skipped entirely and never appear in any list.
                    if (usertable.Rows[i]["classid"].ToString() == "7")
                    {
                        continue;
                    }
                    // Takes rule rows whose timetype is not after the requested date, newest
                    // first, so Rows[0] below is the rule in force on that date; a user whose
                    // class has no such rule contributes nothing.
                    new_dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_check tc left join tbl_classset tt on tc.class_type=tt.classtype  where tt.timetype<=@date and tt.classid=@classid order by tt.timetype desc", new MySqlParameter[] { new MySqlParameter("@date", time), new MySqlParameter("@classid", usertable.Rows[i]["classid"].ToString()) }).Tables[0];
                    if (new_dt.Rows.Count > 0)
                    {
                        new_userrow = new_dt.Rows[0];
                        // check_ip and check_id decide whether punches must come from the user's
                        // registered pcip, pccpu, both or neither; only the clause text is spliced
                        // into the query, and the values stay parameters.
                        if (new_userrow["check_ip"].ToString() == "1" && new_userrow["check_id"].ToString() == "0")//ip
                        {
                            cpuip = " and cpuip=@pcip ";
                        }
                        else if (new_userrow["check_ip"].ToString() == "0" && new_userrow["check_id"].ToString() == "1")//mac
                        {
                            cpuip = " and cpuid=@pccpu ";
                        }
                        else if (new_userrow["check_ip"].ToString() == "1" && new_userrow["check_id"].ToString() == "1")//all
                        {
                            cpuip = " and cpuip=@pcip  and cpuid=@pccpu ";
                        }
                        else if (new_userrow["check_ip"].ToString() == "0" && new_userrow["check_id"].ToString() == "0")//null
                        {
                            cpuip = "";
                        }
                        // LIKE 'date%' matches every punch whose stored text starts with the
                        // requested date, and ordering by attendtime lets getTime treat the first
                        // matching row as earliest and the last as latest.
                        string sqlstr = "select * from tbl_attendinfo where attendtime like @datelike and logname=@logname " + cpuip + " order by attendtime";
                        DataTable dataset = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlstr, new MySqlParameter[] { new MySqlParameter("@datelike", time + "%"), new MySqlParameter("@logname", usertable.Rows[i]["logname"].ToString()), new MySqlParameter("@pcip", usertable.Rows[i]["pcip"].ToString()), new MySqlParameter("@pccpu", usertable.Rows[i]["pccpu"].ToString()) }).Tables[0];
                        // check_type 1 means one work span, judged by its first sign-in and last
                        // sign-out; 0 means several periods, each judged on its own by
                        // getManyState.
                        if (new_userrow["check_type"].ToString() == "1")
                        {
                            up = getTime(dataset, new_userrow, 0, time);
                            down = getTime(dataset, new_userrow, 1, time);
                            mac = getState(up, down, new_userrow, usertable.Rows[i]["logname"].ToString(), time);
                        }
                        else if (new_userrow["check_type"].ToString() == "0")
                        {
                            mac = getManyState(usertable.Rows[i]["classid"].ToString(), dataset, new_userrow, usertable.Rows[i]["logname"].ToString(), time);
                        }
                        // A combined late-and-early result qualifies for both the late list (sta
                        // 0) and the early-leave list (sta 1).
                        if (type == "0" && (mac == "迟到" || mac == "迟到-早退"))
                        {
                            state = state + usertable.Rows[i]["name"].ToString() + "-" + usertable.Rows[i]["DeptName"].ToString() + "-" + usertable.Rows[i]["ImageUrl"].ToString() + "%";
                        }
                        else if (type == "1" && (mac == "早退" || mac == "迟到-早退"))
                        {
                            state = state + usertable.Rows[i]["name"].ToString() + "-" + usertable.Rows[i]["DeptName"].ToString() + "-" + usertable.Rows[i]["ImageUrl"].ToString() + "%";
                        }
                        else if (type == "2" && mac == "缺卡")
                        {
                            state = state + usertable.Rows[i]["name"].ToString() + "-" + usertable.Rows[i]["DeptName"].ToString() + "-" + usertable.Rows[i]["ImageUrl"].ToString() + "%";
                        }
                    }
                }
            }
            // Removes only the final '%': 'A-HR-a.png%B-IT-b.png%' becomes
            // 'A-HR-a.png%B-IT-b.png'. An empty result stays empty.
            if (state.Length > 1)
                state = state.Remove(state.Length - 1, 1);
            // The joined string goes through MyCode.iso8859_gb2312 before it is written to the
            // response.
            return MyCode.iso8859_gb2312(state);
        }

        /// <summary>
        /// 获取迟到、早退、缺卡人员-new
        /// </summary>
        public string checkstatenew(HttpContext context)
        {
            // Result rows carry a fresh GUID id, the user's trimmed name, department, image and a
            // single anomaly label, and are serialised to JSON at the end.
            DataTable dt = new DataTable();
            dt.Columns.Add("id");
            dt.Columns.Add("name");
            dt.Columns.Add("dept");
            dt.Columns.Add("ImageUrl");
            dt.Columns.Add("state");
            DataRow dr = null;
            string time = context.Request.QueryString["date"].ToString();
            string type = context.Request.QueryString["sta"].ToString();
            string dc = "";
            // dept is optional; absent, empty or -1 means all departments.
            if (context.Request["dept"] != null)
            {
                dc = context.Request["dept"].ToString();
            }
            string sql = "select * from tbl_user tu left join tbl_dept td on tu.department=td. id left join tbl_classes te on tu.classid=te.classid where 1=1  ";
            if (!String.IsNullOrEmpty(dc) && dc != "-1")
            {
                sql += " and tu.department=@dept ";
            }
            sql += " order by tu.logname ; ";

            DataTable usertable = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@dept", dc.Trim()) }).Tables[0];
            string sql2 = "select * from tbl_attendinfo where attendtime like @datelike order by attendtime";
            // All punches for the date are fetched once here, and all applicable rule rows just
            // below. Both are then filtered per user in memory instead of being queried per user.
            DataTable dataset = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql2, new MySqlParameter[] { new MySqlParameter("@datelike", time + "%") }).Tables[0];

            DataTable new_dt = new DataTable();
            DataTable timesettable = new DataTable();
            DataRow[] rows = null;
            // Holds rule rows for every class, newest timetype first; they are narrowed to the
            // user's classid inside the loop.
            DataTable checktimetable = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_check tc left join tbl_classset tt on tc.class_type=tt.classtype  where tt.timetype<=@date order by tt.timetype desc", new MySqlParameter[] { new MySqlParameter("@date", time) }).Tables[0];


            //获取全部考勤类型
            if (usertable.Rows.Count > 0)
            {
                DataRow new_userrow1 = null;
                //当天时间范围的考勤数据
                string mac = "";
                string up = "";
                string down = "";
                for (int i = 0; i < usertable.Rows.Count; i++)
                {
                    // New tables on every pass keep one user's rules and punches from carrying
                    // into the next user's evaluation.
                    new_dt = new DataTable();
                    timesettable = new DataTable();
                    DataRow[] checktimerows = null;
                    if (usertable.Rows[i]["classid"].ToString() == "7")
                    {
                        continue;
                    }

                    // The classid is placed inside quotes in a DataTable filter expression, so the
                    // column is matched as text.
                    checktimerows = checktimetable.Select("classid='" + usertable.Rows[i]["classid"].ToString() + "'", "timetype desc");
                    // CopyToDataTable throws on an empty row set, hence the length check. Merging
                    // into the empty table also brings over the schema.
                    if (checktimerows.Length != 0)
                    {
                        DataTable dt3 = checktimerows.CopyToDataTable();
                        timesettable.Merge(dt3);
                    }

                    if (timesettable.Rows.Count > 0)
                    {
                        // The first row is the newest rule whose timetype is not after the
                        // requested date.
                        new_userrow1 = timesettable.Rows[0];
                        if (new_userrow1["check_ip"].ToString() == "1" && new_userrow1["check_id"].ToString() == "0")//ip
                        {
                            // Applies the same device rules as checkstate, as filter expressions
                            // sorted by attendtime, so new_dt holds this user's punches in time
                            // order.
                            rows = dataset.Select("cpuip='" + usertable.Rows[i]["pcip"].ToString() + "' and logname='" + usertable.Rows[i]["logname"].ToString() + "'", "attendtime asc");
                        }
                        else if (new_userrow1["check_ip"].ToString() == "0" && new_userrow1["check_id"].ToString() == "1")//mac
                        {
                            rows = dataset.Select("cpuid='" + usertable.Rows[i]["pccpu"].ToString() + "' and logname='" + usertable.Rows[i]["logname"].ToString() + "'", "attendtime asc");
                        }
                        else if (new_userrow1["check_ip"].ToString() == "1" && new_userrow1["check_id"].ToString() == "1")//all
                        {
                            rows = dataset.Select("cpuip='" + usertable.Rows[i]["pcip"].ToString() + "' and cpuid='" + usertable.Rows[i]["pccpu"].ToString() + "'  and logname='" + usertable.Rows[i]["logname"].ToString() + "'", "attendtime asc");
                        }
                        else if (new_userrow1["check_ip"].ToString() == "0" && new_userrow1["check_id"].ToString() == "0")//null
                        {
                            rows = dataset.Select("logname='" + usertable.Rows[i]["logname"].ToString() + "'", "attendtime asc");
                        }

                        // With no matching punches new_dt stays an empty table with no columns;
                        // getTime then returns an empty string, and getManyState sees zero rows.
                        if (rows.Length != 0)
                        {
                            DataTable dt2 = rows.CopyToDataTable();
                            new_dt.Merge(dt2);
                        }

                        if (new_userrow1["check_type"].ToString() == "1")
                        {
                            up = getTime(new_dt, new_userrow1, 0, time);
                            down = getTime(new_dt, new_userrow1, 1, time);
                            mac = getState(up, down, new_userrow1, usertable.Rows[i]["logname"].ToString(), time);
                        }
                        else if (new_userrow1["check_type"].ToString() == "0")
                        {
                            mac = getManyState(usertable.Rows[i]["classid"].ToString(), new_dt, new_userrow1, usertable.Rows[i]["logname"].ToString(), time);
                        }
                        // Each label is written on its own, so a user who is both late and early
                        // appears as 迟到 in the sta 0 list and as 早退 in the sta 1 list.
                        if (type == "0" && (mac == "迟到" || mac == "迟到-早退"))
                        {
                            dr = dt.NewRow();
                            dr["id"] = Guid.NewGuid().ToString();
                            dr["name"] = usertable.Rows[i]["name"].ToString().Trim();
                            dr["dept"] = usertable.Rows[i]["DeptName"].ToString().Trim();
                            dr["ImageUrl"] = usertable.Rows[i]["ImageUrl"].ToString().Trim();
                            dr["state"] = "迟到";
                            dt.Rows.Add(dr);
                        }
                        else if (type == "1" && (mac == "早退" || mac == "迟到-早退"))
                        {
                            dr = dt.NewRow();
                            dr["id"] = Guid.NewGuid().ToString();
                            dr["name"] = usertable.Rows[i]["name"].ToString().Trim() + "";
                            dr["dept"] = usertable.Rows[i]["DeptName"].ToString().Trim();
                            dr["ImageUrl"] = usertable.Rows[i]["ImageUrl"].ToString().Trim();
                            dr["state"] = "早退";
                            dt.Rows.Add(dr);
                        }
                        else if (type == "2" && mac == "缺卡")
                        {
                            dr = dt.NewRow();
                            dr["id"] = Guid.NewGuid().ToString();
                            dr["name"] = usertable.Rows[i]["name"].ToString().Trim();
                            dr["dept"] = usertable.Rows[i]["DeptName"].ToString().Trim();
                            dr["ImageUrl"] = usertable.Rows[i]["ImageUrl"].ToString().Trim();
                            dr["state"] = "缺卡";
                            dt.Rows.Add(dr);
                        }
                    }
                }
            }

            // The table is serialised with CommonMethod.DataTableToJsonWithJsonNet, then passed
            // through MyCode.iso8859_gb2312 like the older variant's output.
            string state1 = CommonMethod.DataTableToJsonWithJsonNet(dt);
            return MyCode.iso8859_gb2312(state1);
        }
        #endregion
        #region 考勤实战
        /// <summary>
        /// 考勤人员统计(old)
        /// </summary>
        public string checkin(HttpContext context)
        {
            Int32 late = 0; //初始化迟到
            Int32 leave = 0;//初始化早退
            Int32 lose = 0;//初始化缺卡
            string time = context.Request.QueryString["date"].ToString();
            string sname = "";
            // An optional logname narrows the count to one user; without it every user is counted.
            if (context.Request["logname"] != null)
            {
                sname = context.Request["logname"].ToString();
            }
            string sql = "select * from tbl_user tu left join tbl_dept td on tu.department=td. id left join tbl_classes te on tu.classid=te.classid where 1=1   ";
            if (!String.IsNullOrEmpty(sname))
            {
                sql += " and tu.logname=@logname ";
            }
            sql += " order by tu.logname ; ";
            // The @logname parameter is always supplied; it only matters when the filter was
            // appended above.
            DataTable table = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@logname", sname.Trim()) }).Tables[0];

            if (table.Rows.Count > 0)
            {
                DataRow dataRow = null;
                DataTable new_dt=null;
                //当天时间范围的考勤数据
                string cpuip = "";
                string mac = "";
                string up = "";
                string down= "";
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    if (table.Rows[i]["classid"].ToString() == "7")
                    {
                        continue;
                    }
                    // Looks up the rule and queries punches per user, exactly as checkstate does.
                    new_dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_check tc left join tbl_classset tt on tc.class_type=tt.classtype  where tt.timetype<=@date and tt.classid=@classid order by tt.timetype desc", new MySqlParameter[] { new MySqlParameter("@date", time), new MySqlParameter("@classid", table.Rows[i]["classid"].ToString()) }).Tables[0];
                    if (new_dt.Rows.Count > 0)
                    {
                        dataRow = new_dt.Rows[0];
                        if (dataRow["check_ip"].ToString() == "1" && dataRow["check_id"].ToString() == "0")//ip
                        {
                            cpuip = " and cpuip=@pcip ";
                        }
                        else if (dataRow["check_ip"].ToString() == "0" && dataRow["check_id"].ToString() == "1")//mac
                        {
                            cpuip = " and cpuid=@pccpu ";
                        }
                        else if (dataRow["check_ip"].ToString() == "1" && dataRow["check_id"].ToString() == "1")//all
                        {
                            cpuip = " and cpuip=@pcip  and cpuid=@pccpu ";
                        }
                        else if (dataRow["check_ip"].ToString() == "0" && dataRow["check_id"].ToString() == "0")//null
                        {
                            cpuip = "";
                        }
                        string sqlstr = "select * from tbl_attendinfo where attendtime like @datelike and logname=@logname " + cpuip + " order by attendtime";
                        DataTable dataset = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlstr, new MySqlParameter[] { new MySqlParameter("@datelike", time + "%"), new MySqlParameter("@logname", table.Rows[i]["logname"].ToString()), new MySqlParameter("@pcip", table.Rows[i]["pcip"].ToString()), new MySqlParameter("@pccpu", table.Rows[i]["pccpu"].ToString()) }).Tables[0];
                        if (dataRow["check_type"].ToString() == "1")
                        {
                            up = getTime(dataset, dataRow, 0, time);
                            down = getTime(dataset, dataRow, 1, time);
                            mac = getState(up, down, dataRow, table.Rows[i]["logname"].ToString(), time);
                        }
                        else if (dataRow["check_type"].ToString() == "0")
                        {
                            mac = getManyState(table.Rows[i]["classid"].ToString(), dataset, dataRow, table.Rows[i]["logname"].ToString(), time);
                        }
                        // Only these four labels are counted. 正常, 缺勤, 休息日, 上班中 and the class-6
                        // marker add nothing, so full absences are not part of the lose figure.
                        if (mac == "迟到")
                        {
                            late++;
                        }
                        else if (mac == "早退")
                        {
                            leave++;
                        }
                        else if (mac == "缺卡")
                        {
                            lose++;
                        }
                        else if (mac == "迟到-早退")
                        {
                            // A user who is both late and early adds one to each counter, so late
                            // + leave + lose can exceed the number of users.
                            late++;
                            leave++;
                        }
                    }
                }
            }
            // Example: two users late, one both late and early, and one with a missing punch give
            // 3-1-1.
            return (late.ToString() + "-" + leave.ToString() + "-" + lose.ToString());
        }





        /// <summary>
        /// Produces the same counts as checkin, but loads the day's punches and the rule rows once
        /// and filters them per user in memory with DataTable.Select.
        /// </summary>
        public string checkinnew(HttpContext context)
        {
            Int32 late = 0; //初始化迟到
            Int32 leave = 0;//初始化早退
            Int32 lose = 0;//初始化缺卡
            string time = context.Request.QueryString["date"].ToString();
            string sname = "";
            if (context.Request["logname"] != null)
            {
                sname = context.Request["logname"].ToString();
            }
            string sql = "select * from tbl_user tu left join tbl_dept td on tu.department=td. id left join tbl_classes te on tu.classid=te.classid where 1=1   ";
            if (!String.IsNullOrEmpty(sname))
            {
                sql += " and tu.logname=@logname ";
            }
            sql += " order by tu.logname ; ";
            DataTable usertable = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@logname", sname.Trim()) }).Tables[0];
            string sql2 = "select * from tbl_attendinfo where attendtime like @datelike order by attendtime";
            // Holds all punches of the day for all users; each user's rows are picked out inside
            // the loop.
            DataTable dataset = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql2, new MySqlParameter[] { new MySqlParameter("@datelike", time + "%") }).Tables[0];
            DataTable new_dt = new DataTable();
            DataTable timesettable = new DataTable();

            DataTable checktimetable = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_check tc left join tbl_classset tt on tc.class_type=tt.classtype  where tt.timetype<=@date order by tt.timetype desc", new MySqlParameter[] { new MySqlParameter("@date", time) }).Tables[0];
            //获取全部考勤类型


            if (usertable.Rows.Count > 0)
            {
                DataRow dataRow = null;
                
                //当天时间范围的考勤数据
                string mac = "";
                string up = "";
                string down = "";
                for (int i = 0; i < usertable.Rows.Count; i++)
                {
                    
                    // Reset per user so earlier users' rows are never merged into this user's
                    // tables.
                    new_dt = new DataTable();
                    timesettable = new DataTable();
                    DataRow[] rows = null;
                    DataRow[] checktimerows = null;
                    if (usertable.Rows[i]["classid"].ToString() == "7")
                    {
                        continue;
                    }
                    checktimerows = checktimetable.Select("classid='" + usertable.Rows[i]["classid"].ToString() + "'", "timetype desc");
                    if (checktimerows.Length != 0)
                    {
                        DataTable dt3 = checktimerows.CopyToDataTable();
                        timesettable.Merge(dt3);
                    }

                    if (timesettable.Rows.Count > 0)
                    {
                        dataRow = timesettable.Rows[0];
                        if (dataRow["check_ip"].ToString() == "1" && dataRow["check_id"].ToString() == "0")//ip
                        {
                            // Filters by logname plus the registered IP, CPU id, both or neither,
                            // as the rule's check_ip/check_id flags demand, sorted by attendtime.
                            rows = dataset.Select(" logname='" + usertable.Rows[i]["logname"].ToString() + "' and cpuip='" + usertable.Rows[i]["pcip"].ToString() + "' ", "attendtime asc");
                        }
                        else if (dataRow["check_ip"].ToString() == "0" && dataRow["check_id"].ToString() == "1")//mac
                        {
                            rows = dataset.Select(" logname='" + usertable.Rows[i]["logname"].ToString() + "' and cpuid='" + usertable.Rows[i]["pccpu"].ToString() + "' ", "attendtime asc");
                        }
                        else if (dataRow["check_ip"].ToString() == "1" && dataRow["check_id"].ToString() == "1")//all
                        {
                            rows = dataset.Select("logname='" + usertable.Rows[i]["logname"].ToString() + "' and cpuip='" + usertable.Rows[i]["pcip"].ToString() + "' and cpuid='" + usertable.Rows[i]["pccpu"].ToString() + "' ", "attendtime asc");
                        }
                        else if (dataRow["check_ip"].ToString() == "0" && dataRow["check_id"].ToString() == "0")//null
                        {
                            rows = dataset.Select("logname='" + usertable.Rows[i]["logname"].ToString() + "'", "attendtime asc");
                        }
                        // Guards CopyToDataTable, which rejects an empty row set.
                        if (rows.Length != 0)
                        {
                            DataTable dt2 = rows.CopyToDataTable();
                            new_dt.Merge(dt2);
                        }
                        if (dataRow["check_type"].ToString() == "1")
                        {
                            up = getTime(new_dt, dataRow, 0, time);
                            down = getTime(new_dt, dataRow, 1, time);
                            mac = getState(up, down, dataRow, usertable.Rows[i]["logname"].ToString(), time);
                        }
                        else if (dataRow["check_type"].ToString() == "0")
                        {
                            mac = getManyState(usertable.Rows[i]["classid"].ToString(), new_dt, dataRow, usertable.Rows[i]["logname"].ToString(), time);
                        }
                        if (mac == "迟到")
                        {
                            late++;
                        }
                        else if (mac == "早退")
                        {
                            leave++;
                        }
                        else if (mac == "缺卡")
                        {
                            lose++;
                        }
                        else if (mac == "迟到-早退")
                        {
                            late++;
                            leave++;
                        }
                    }
                }
            }
            return (late.ToString() + "-" + leave.ToString() + "-" + lose.ToString());
        }
        #endregion

        #region 帮助函数

        /// <summary>
        /// 加上考勤限制实际
        /// </summary>
        /// <param name="time">时间点</param>
        /// <param name="timelimit">弹性分钟数</param>
        /// <param name="type">0上班，其他下班</param>
        /// <returns>调整后的时:分</returns>
        private string addLimitTime(string time, string timelimit, int type)
        {
            string timeS = "";
            // timelimit is parsed as whole minutes. Integer division already yields whole hours,
            // so Floor leaves the value unchanged. Example: 90 gives h=1, m=30.
            Double m1 = Int32.Parse(timelimit) / 60;
            Int32 h = (Int32)Math.Floor(m1);
            int m = Int32.Parse(timelimit) - h * 60;
            string h_1 = "", m_1 = "";
            string[] times = time.Split(':');
            // Start times move earlier by the allowance, borrowing an hour when the minutes go
            // negative: 09:00 with 30 gives 08:30.
            if (type == 0)//上班
            {
                h = Int32.Parse(times[0]) - h;
                m = Int32.Parse(times[1]) - m;
                if (m < 0) { h--; m = 60 - Math.Abs(m); }
            }
            else//下班
            {
                // End times move later, carrying into the hour at 60 minutes: 17:45 with 30 gives
                // 18:15. The hour is not wrapped, so 23:45 with 30 gives 24:15, which callers
                // replace with 23:59:59.
                h = Int32.Parse(times[0]) + h;
                m = Int32.Parse(times[1]) + m;
                if (m >= 60) { h++; m = Math.Abs(m) - 60; };
            }
            // Hours and minutes are padded to two digits. No seconds are produced here; callers
            // append the seconds of the original value.
            if (h < 10)
            {
                h_1 = "0" + h.ToString();
            }
            else
            {
                h_1 = h.ToString() ?? "";
            }
            if (m < 10)
            {
                m_1 = "0" + m.ToString();
            }
            else
            {
                m_1 = m.ToString() ?? "";
            }
            return (h_1 + ":" + m_1);
        }

        /// <summary>
        /// 获取签到或者签退时间
        /// </summary>
        /// <param name="dstime">打卡记录</param>
        /// <param name="dsrulerow">考勤规则</param>
        /// <param name="type">0签到，1签退，其他为打卡次数</param>
        /// <param name="date">日期</param>
        /// <returns>签到或者签退时间</returns>
        private string getTime(DataTable dstime, DataRow dsrulerow, int type, string date)
        {
            // check_timeget is the allowance in minutes that widens the punch window. timeget
            // lists the periods in use, such as '1|3|'.
            string timeget = dsrulerow["check_timeget"].ToString();//弹性时间
            string timeset = dsrulerow["timeget"].ToString();//上下班时间段


            DataTable new_dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_checktime", new MySqlParameter[0]).Tables[0];
            // Digits become column prefixes, so '1|3|' yields ['TimeOne', 'TimeThree', '']. The
            // code treats the last element as empty, so the last real period is at Length-2. None
            // of the replacement words contain a digit, so a later Replace cannot change an
            // earlier one.
            string[] timesets = timeset.Replace("1", "TimeOne").Replace("2", "TimeTwo").Replace("3", "TimeThree").Replace("4", "TimeThour").Replace("5", "TimeFive").Replace("6", "TimeSix").Split('|');


            // Only the first row of tbl_checktime is read. The window runs from the first listed
            // period's begin to the last listed period's End, each in HH:MM:SS.
            string dtS = new_dt.Rows[0][timesets[0] + "begin"].ToString();//上限
            string dtE = new_dt.Rows[0][timesets[timesets.Length - 2] + "End"].ToString();//下限
            // Example: begin 09:00:00, End 18:00:00 and an allowance of 30 give a window from
            // 08:30:00 to 18:30:00 on the requested date.
            string up = addLimitTime(dtS, timeget, 0) + ":" + dtS.Split(':')[2];//最早可以打卡的上班卡时间
            string down = addLimitTime(dtE, timeget, 1) + ":" + dtE.Split(':')[2];//最晚可以打卡的下班卡时间
            string time = "";
            DataRow[] rows = null;
            DateTime dt1;
            DateTime dt2;
            dt1 = DateTime.Parse(date + " " + up);
            // An end pushed to hour 24 cannot be parsed as a time, so the window is closed at
            // 23:59:59 of the same day.
            if (down.Split(':')[0].Equals("24"))
            {
                dt2 = DateTime.Parse(date + " 23:59:59");
            }
            else
            {
                dt2 = DateTime.Parse(date + " " + down);
            }

            if (type == 0)//上班
            {
                if (dstime != null && dstime.Rows.Count > 0)
                {
                    // Sign-ins have attendtype 1, and both callers supply rows in attendtime
                    // order, so the first hit is the earliest. '\\' marks that punches exist but
                    // none fell in the window.
                    rows = dstime.Select(" attendtype=1 and attendtime >= '" + dt1.ToString() + "' and attendtime <='" + dt2.ToString() + "' ");
                    time = rows.Length != 0 ? rows[0]["attendtime"].ToString() : "\\";
                }
            }
            else if (type == 1)//下班
            {
                if (dstime != null && dstime.Rows.Count > 0)
                {
                    // Sign-outs have attendtype 0; the last hit in the window is the latest.
                    rows = dstime.Select(" attendtype=0 and attendtime >= '" + dt1.ToString() + "' and attendtime <= '" + dt2.ToString() + "' ");
                    time = rows.Length != 0 ? rows[rows.Length - 1]["attendtime"].ToString() : "\\";
                }
            }
            else
            {
                // Any other type returns the number of punches in the window, as text.
                if (dstime != null && dstime.Rows.Count > 0)
                {
                    rows = dstime.Select(" attendtime >= '" + dt1.ToString() + "' and attendtime <='" + dt2.ToString() + "' ");
                    time = rows.Length.ToString() ?? "";
                }
            }
            // A timestamp is cut down to its time-of-day part after the space. '\\', a count or an
            // empty string (no punches at all) pass through unchanged; none of them contains ':',
            // which getState reads as no punch.
            return time.Contains(":") ? time.Split(' ')[1] : time;
        }

        /// <summary>
        /// 获取表示多种可打卡时间段的状态
        /// </summary>
        /// <param name="classid">班次编号</param>
        /// <param name="dstime">打卡记录</param>
        /// <param name="dsrulerow">考勤规则</param>
        /// <param name="logname">登陆用户名</param>
        /// <param name="date">日期</param>
        /// <returns>表示多种可打卡时间段的状态</returns>
        private string getManyState(string classid, DataTable dstime, DataRow dsrulerow, string logname, string date)
        {
            string state = "";
            // Class 6 is not evaluated and gets the '\\' marker, the same as in getState.
            if (classid == "6")
            {
                state = "\\";

            }
            else
            {
                // Any punch at all sends the day to per-period evaluation. With none, the day is
                // 缺勤 on a workday and 休息日 otherwise.
                if (dstime.Rows.Count > 0)
                {
                    state = howManyState(dstime, dsrulerow, date);
                }
                else
                {
                    if (isworkday(dsrulerow, date, logname))
                    {
                        state = "缺勤";
                    }
                    else
                    {
                        state = "休息日";
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// 获得表示多种可打卡时间段的状态
        /// </summary>
        /// <param name="dstime">打卡记录</param>
        /// <param name="dsrulerow">考勤规则</param>
        /// <param name="date">日期</param>
        /// <returns>返回表示多种可打卡时间段的状态</returns>
        private string howManyState(DataTable dstime, DataRow dsrulerow, string date)
        {


            string state = "";
            DataTable new_dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_checktime", new MySqlParameter[0]).Tables[0];
            string timeget = dsrulerow["check_timeget"].ToString();
            string timeset = dsrulerow["timeget"].ToString();
            string[] timesets = timeset.Replace("1", "TimeOne").Replace("2", "TimeTwo").Replace("3", "TimeThree").Replace("4", "TimeThour").Replace("5", "TimeFive").Replace("6", "TimeSix").Split('|');
            string up = "";
            string down = "";

            string dtS = "";
            string dtE = "";
            DataRow[] rows = null;
            string time1 = "";
            string time2 = "";
            // Length-1 skips the empty element after the trailing '|'. Each period is judged
            // alone, and the loop stops at the first period that is not normal. The result
            // therefore describes the earliest abnormal period, or 正常 if all pass; it stays empty
            // if no period is listed.
            for (int i = 0; i < timesets.Length - 1; i++)
            {
                dtS = new_dt.Rows[0][timesets[i] + "begin"].ToString();//上限
                dtE = new_dt.Rows[0][timesets[i] + "End"].ToString();//下限
                // The allowance widens each period's window on both sides, just as getTime does
                // for the whole span.
                up = addLimitTime(dtS, timeget, 0) + ":" + dtS.Split(':')[2];//最早可以打卡的上班卡时间
                down = addLimitTime(dtE, timeget, 1) + ":" + dtE.Split(':')[2];//最晚可以打卡的下班卡时间
                if (down.Split(':')[0].Equals("24"))
                {
                    down = "23:59:59";
                }
                // Finds the earliest sign-in and latest sign-out inside this period's window. The
                // bounds are compared as 'date HH:MM:SS' text built from the request date.
                rows = dstime.Select(" attendtype=1 and attendtime >= '" + date + " " + up + "' and attendtime <='" + date + " " + down + "' ");
                time1 = rows.Length != 0 ? rows[0]["attendtime"].ToString() : "";
                rows = dstime.Select(" attendtype=0 and attendtime >= '" + date + " " + up + "' and attendtime <='" + date + " " + down + "' ");
                time2 = rows.Length != 0 ? rows[rows.Length - 1]["attendtime"].ToString() : "";

                if (time1.Contains(":") && time2.Contains(":"))
                {
                    // A period is late when the sign-in is more than check_timeback minutes after
                    // it begins, and early when the sign-out is more than check_timego minutes
                    // before it ends. Example: begin 09:00:00, check_timeback 5 and sign-in
                    // 09:06:00 give 360 > 300, so the day is late.
                    Boolean upExp = getinttime(time1.Split(' ')[1]) - getinttime(dtS) > (Int32.Parse(dsrulerow["check_timeback"].ToString()) * 60);
                    Boolean downExp = getinttime(dtE) - getinttime(time2.Split(' ')[1]) > (Int32.Parse(dsrulerow["check_timego"].ToString()) * 60);
                    if (upExp && !downExp)
                    {
                        state = "迟到";
                        break;
                    }
                    else if (!upExp & downExp)
                    {
                        state = "早退";
                        break;
                    }
                    else if (upExp & downExp)
                    {
                        state = "迟到-早退";
                        break;
                    }
                    else
                    {
                        state = "正常";
                    }
                }
                else if (time1.Contains(":") && !time2.Contains(":"))
                {
                    // A period with only one side punched counts as a missing punch, whichever
                    // side it is.
                    state = "缺卡";
                    break;
                }
                else if (!time1.Contains(":") && time2.Contains(":"))
                {
                    state = "缺卡";
                    break;
                }
                else if (!time1.Contains(":") && !time2.Contains(":"))
                {
                    // A period with no punch makes the whole day 缺勤, even when other periods had
                    // punches.
                    state = "缺勤";
                    break;
                }
            }

            return state;
        }

        /// <summary>
        /// 是否是规则设置上的用户上班日期
        /// </summary>
        /// <param name="dsrulerow">考勤规则</param>
        /// <param name="time">2014-1-24 或者 2014-1-24 10:27:08</param>
        /// <param name="logname">登陆用户名</param>
        /// <returns>是否是规则设置上的用户上班日期</returns>
        private Boolean isworkday(DataRow dsrulerow, string time, string logname)
        {
            string timetype = "";
            string timeday = "";
            // Accepts the date with or without a time part. For example, '2014-1-24 10:27:08'
            // gives day '24' and month key '2014-1'.
            if (time.Contains(":"))
            {
                timeday = time.Split(' ')[0].Split('-')[2];
                timetype = time.Split(' ')[0].Split('-')[0] + "-" + time.Split(' ')[0].Split('-')[1];
            }
            else
            {
                timeday = time.Split('-')[2];
                timetype = time.Split('-')[0] + "-" + time.Split('-')[1];
            }

            // Stays true when more than one per-user row exists for the month, so such days count
            // as workdays.
            Boolean days = true;
            //获取指定的人员的设置
            DataTable dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_classuer where logname=@logname and timetype=@timetype;", new MySqlParameter[] { new MySqlParameter("@logname", logname), new MySqlParameter("@timetype", timetype) }).Tables[0];
            // A per-user schedule for that month takes precedence over the class rule; without
            // one, the rule row's schedule decides.
            if (dt.Rows.Count == 1)
            {
                days = GetDayX(dt.Rows[0]["timeset"].ToString(), timeday);
            }
            else if (dt.Rows.Count == 0)
            {
                days = GetDay1X(dsrulerow, timeday);
            }
            return days;

        }

        /// <summary>
        /// 返回某一年某一月的有多少天
        /// </summary>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <returns>天数</returns>
        public static int getDaysOfMonth(int year, int month)
        {
            // Applies the Gregorian leap rule: 2000 is leap (divisible by 400), 1900 is not
            // (divisible by 100 only), and 2024 is (divisible by 4 only).
            bool isleapyear = false;
            int days = 0;
            if (year % 100 == 0 && year % 400 == 0)
            {
                isleapyear = true;
            }
            else if (year % 100 != 0 && year % 4 == 0)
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
                case 12:
                    days = 31;
                    break;
                case 4:
                case 6:
                case 9:
                case 11:
                    days = 30;
                    break;
                case 2:
                    if (isleapyear)
                    {
                        days = 29;
                    }
                    else
                    {
                        days = 28;
                    }
                    break;
                // A month outside 1–12 returns 0 days.
                default:

                    break;
            }
            return days;
        }

        /// <summary>
        /// Decides from the class rule whether the day is a workday: true if any period listed in
        /// timeget has 班 selected in that day's cell.
        /// </summary>
        private Boolean GetDay1X(DataRow dsrulerow, string day)
        {
            string timeall = dsrulerow["timeall"].ToString();
            string timetype = dsrulerow["timetype"].ToString();
            string timeget = dsrulerow["timeget"].ToString();
            // Month length comes from the rule row's own timetype. It sets the stride between the
            // periods' blocks of day cells.
            string[] times = timetype.Split('-');//判断当月份的天数
            int total = getDaysOfMonth(Int32.Parse(times[0]), Int32.Parse(times[1]));
            // timeall is split on '-' into day cells, one block of total cells per period, ordered
            // by period 1 to 6.
            string[] alltimes = timeall.Split('-');
            Boolean hc = false;
            // Example: in a 31-day month, period 2 on day 5 reads cell 4 + 31 × 1 = 35.
            Int32 day_1 = Int32.Parse(day) - 1;
            // Only periods whose digit appears in timeget are checked, and one match is enough.
            for (int i = 1; i <= 6; i++)
            {
                if (timeget.Contains(i.ToString() ?? ""))
                {
                    // Accepts all three spellings of the selected attribute, after
                    // MyCode.iso8859_gb2312 and lowercasing.
                    Boolean isTrue1 = (MyCode.iso8859_gb2312(alltimes[day_1 + total * (i - 1)]).ToLower().Contains("<option selected=\"selected\">班</option>")) || (MyCode.iso8859_gb2312(alltimes[day_1 + total * (i - 1)]).ToLower().Contains("<option selected=\"\">班</option>"));
                    Boolean isTrue2 = (MyCode.iso8859_gb2312(alltimes[day_1 + total * (i - 1)]).ToLower().Contains("<option selected>班</option>"));
                    if (isTrue1 | isTrue2)
                    {
                        hc = true;
                        break;
                    }
                }
            }
            return hc;
        }

        /// <summary>
        /// Applies the same test to a per-user month string that has one cell per day and no period
        /// blocks, so day 24 reads cell 23. No lowercasing is done here.
        /// </summary>
        private Boolean GetDayX(string message, string day)
        {
            Boolean hc = false;
            string[] alltimes = message.Split('-');
            //获取某一天对应的状态
            Int32 day_1 = Int32.Parse(day) - 1;
            Boolean isTrue1 = (MyCode.iso8859_gb2312(alltimes[day_1]).Contains("<option selected=\"selected\">班</option>")) || (MyCode.iso8859_gb2312(alltimes[day_1]).Contains("<option selected=\"\">班</option>"));
            Boolean isTrue2 = (MyCode.iso8859_gb2312(alltimes[day_1]).Contains("<option selected>班</option>"));
            if (isTrue1 | isTrue2)
            {
                hc = true;
            }
            else
            {
                hc = false;
            }
            return hc;
        }
        /// <summary>
        /// 获取异常统计状态
        /// </summary>
        /// <param name="up">签到时间</param>
        /// <param name="down">签退时间</param>
        /// <returns>考勤状态</returns>
        private string getState(string up, string down, DataRow dsrulerow, string logname, string date)
        {
            string state = "";
            // classid is read from the rule row, not from the user row.
            string classid = dsrulerow["classid"].ToString();
            //6是休息人员
            if (classid == "6")
            {
                state = "\\";
            }
            else
            {
                // Presence is judged by ':' because getTime returns '\\', an empty string or a
                // count when no time was found.
                if (up.Contains(":") && down.Contains(":"))
                {
                    state = howState(up, down, dsrulerow);
                }
                else if (up.Contains(":") && !down.Contains(":"))
                {
                    // Signed in but not out: a past date counts as a missing punch, while today or
                    // a later date gives 上班中.
                    if (CompareDate(date))
                    {
                        state = "缺卡";
                    }
                    else
                    {
                        state = "上班中";
                    }
                }
                else if (!up.Contains(":") && down.Contains(":"))
                {
                    // A sign-out without a sign-in is always a missing punch.
                    state = "缺卡";
                }
                else if (!up.Contains(":") && !down.Contains(":"))
                {
                    // No usable punches: 缺勤 on a workday, 休息日 otherwise.
                    if (isworkday(dsrulerow, date, logname))
                    {
                        state = "缺勤";
                    }
                    else
                    {
                        state = "休息日";
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Returns true only if date1 is strictly before today's local date. Year, month and day
        /// are compared as numbers, so '2014-1-5' and '2014-01-05' behave the same; today or later
        /// gives false.
        /// </summary>
        private Boolean CompareDate(string date1)
        {
            string[] data1_1 = date1.Split('-');
            string[] data1_2 = DateTime.Now.ToString("yyyy-MM-dd").Split('-');

            if (Int32.Parse(data1_1[0]) < Int32.Parse(data1_2[0]))
            { return true; }
            else if (Int32.Parse(data1_1[0]) > Int32.Parse(data1_2[0]))
            { return false; }
            else
            {
                if (Int32.Parse(data1_1[0]) == Int32.Parse(data1_2[0]))
                {
                    if (Int32.Parse(data1_1[1]) < Int32.Parse(data1_2[1]))
                    { return true; }
                    else if (Int32.Parse(data1_1[1]) > Int32.Parse(data1_2[1]))
                    { return false; }
                    else
                    {
                        if (Int32.Parse(data1_1[1]) == Int32.Parse(data1_2[1]))
                        {
                            if (Int32.Parse(data1_1[2]) < Int32.Parse(data1_2[2]))
                            { return true; }
                            else if (Int32.Parse(data1_1[2]) > Int32.Parse(data1_2[2]))
                            { return false; }
                            else
                            {
                                if (Int32.Parse(data1_1[2]) == Int32.Parse(data1_2[2]))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                return true;
            }


        }

        /// <summary>
        /// 细化状态迟到、早退、正常、迟到及早退
        /// </summary>
        /// <param name="up">签到时间</param>
        /// <param name="down">签退时间</param>
        /// <param name="dsrulerow">考勤规则</param>
        /// <returns>考勤状态</returns>
        private string howState(string up, string down, DataRow dsrulerow)
        {
            string state = "";
            DataTable datatt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_checktime", new MySqlParameter[0]).Tables[0];

            string timeset = dsrulerow["timeget"].ToString();
            string[] timesets = timeset.Replace("1", "TimeOne").Replace("2", "TimeTwo").Replace("3", "TimeThree").Replace("4", "TimeThour").Replace("5", "TimeFive").Replace("6", "TimeSix").Split('|');

            // Judges the whole day against the first period's begin and the last period's End,
            // ignoring any gaps between periods.
            string timefirst = datatt.Rows[0][timesets[0] + "begin"].ToString();
            string timelast = datatt.Rows[0][timesets[timesets.Length - 2] + "End"].ToString();

            // Thresholds are minutes converted to seconds. Example: End 18:00:00, check_timego 10
            // and sign-out 17:45:00 give 900 > 600, so the day counts as early leave.
            Boolean upExp = getinttime(up) - getinttime(timefirst) > (Int32.Parse(dsrulerow["check_timeback"].ToString()) * 60);
            Boolean downExp = getinttime(timelast) - getinttime(down) > (Int32.Parse(dsrulerow["check_timego"].ToString()) * 60);
            if (upExp && !downExp)
            {
                state = "迟到";
            }
            else if (!upExp & downExp)
            {
                state = "早退";
            }
            else if (upExp & downExp)
            {
                state = "迟到-早退";
            }
            else
            {
                state = "正常";
            }
            return state;
        }

        /// <summary>
        /// Converts 'HH:MM:SS' to seconds since midnight, for example '08:30:15' to 30615. All
        /// three parts are required.
        /// </summary>
        private int getinttime(string timedate)
        {
            string[] alltime = timedate.Split(':');
            return (Int32.Parse(alltime[0]) * 60 * 60 + Int32.Parse(alltime[1]) * 60 + Int32.Parse(alltime[2]));
        }
        #endregion
        /// <summary>
        /// Returning false tells ASP.NET not to reuse this handler instance for another request.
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
