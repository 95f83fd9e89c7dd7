/*
 * Handles plan records over HTTP, dispatching on the action value to list, add, edit, end or
 * delete rows of tbl_plan and answering in plain text. Listing returns JSON from a filtered query
 * whose ExecuteMan lognames are replaced by user names; the write actions answer ok when at least
 * one row changed and no otherwise. Text values go through SqlText and numbers or id lists through
 * SqlNumbers before being placed into SQL, while edit and delete bind the submitter as @SubmitName
 * so they act only on that user's rows. SQL carrying caller text passes through
 * MyCode.gb2312_iso8859 before it runs.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;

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

            // Response.End stops the request here, so a missing action never reaches the ToString
            // call below.
            if (context.Request["action"] == null)
            {
                context.Response.Write("action parameter not null");
                context.Response.End();
            }

            string str_action = "";

            str_action = context.Request["action"].ToString();

            // An unknown action writes nothing. Only list writes its result here; the other
            // actions write ok or no themselves.
            switch (str_action)
            {
                case "list":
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
                default: break;
            }


        }


        /// <summary>
        /// Builds the filter clauses, runs the plan query, swaps executor lognames for names and
        /// serializes the table to JSON.
        /// </summary>
        public string getplanlist(HttpContext context)
        {
            string result = "";
            try
            {
                // Without a logname the clause becomes and 1=0, so the query returns no rows
                // instead of every user's plans.
                string str_manwhere = context.Request["logname"] != null ? " and a.SubmitName='" + SqlText(context.Request["logname"].ToString()) + "'" : " and 1=0";
                string str_timewhere = "";
                // The range applies only when starttime and endtime are both present and
                // non-empty; the appended times stretch it from the start of the first day to the
                // last second of the end day.
                if ((context.Request["starttime"] != null) && (context.Request["endtime"] != null))
                {
                    if ((context.Request["starttime"].ToString().Length > 0) && (context.Request["endtime"].ToString().Length > 0))
                    {
                        str_timewhere += string.Format(" and a.SubmitTime>='{0}' and a.SubmitTime<='{1}' ", SqlText(context.Request["starttime"].ToString() + " 00:00:00"), SqlText(context.Request["endtime"].ToString() + " 23:59:59"));
                    }
                }

                // sattime adds only a lower bound at the start of that day and is joined by AND to
                // any range above.
                if (context.Request["sattime"] != null)
                {
                    str_timewhere += string.Format(" and a.SubmitTime>='{0}'  ", SqlText(context.Request["sattime"].ToString() + " 00:00:00"));
                }
                // A status of -1 or empty means no state filter; any other value goes through
                // SqlNumbers, so a non-numeric one becomes State=NULL, which matches no row.
                if ((context.Request["satus"] != null) && (!context.Request["satus"].ToString().Equals("-1")) && (!context.Request["satus"].ToString().Equals("")))
                {
                    str_timewhere += " and a.State=" + SqlNumbers(context.Request["satus"].ToString()) + " ";

                }
                // The search text is matched as a substring against seven columns at once, and a
                // match in any one of them is enough.
                if ((context.Request["sattxt"] != null) && (!context.Request["sattxt"].ToString().Equals("")))
                {
                    str_timewhere += " and (title like '%" + SqlText(context.Request["sattxt"].ToString()) + "%' or  description like '%" + SqlText(context.Request["sattxt"].ToString()) + "%' or Adress like '%" + SqlText(context.Request["sattxt"].ToString()) + "%' or companyname like '%" + SqlText(context.Request["sattxt"].ToString()) + "%' or  mobilephone like '%" + SqlText(context.Request["sattxt"].ToString()) + "%' or phone like '%" + SqlText(context.Request["sattxt"].ToString()) + "%' or customername like '%" + SqlText(context.Request["sattxt"].ToString()) + "%') ";
                }

                // The CASE expressions turn stored codes into display labels, and codes outside
                // the listed values come back as NULL. The left join keeps plans whose submitter
                // has no tbl_user row, with logname then NULL.
                string str_sql = "select a.id,a.Title,a.ExecuteMan,(case a.Level when 1 then '普通' when 2 then '重要' end) Level,(case a.State when 1 then '计划中' when 2 then '已完成' when 3 then '结束' when 4 then '取消' end) State,(case a.Type when 1 then '任务' when 2 then '约会' when 3 then '会议' when 4 then '打电话' end) Type,"
                + "a.CustomerName,a.SubmitName,a.NoticeTime,a.StartTime,a.EndTime,a.SubmitTime,b.`name` logname,a.Phone,a.MobilePhone,a.CompanyName,a.Adress,a.Description,a.NoticeType from tbl_plan a left outer join tbl_user b on a.SubmitName=b.logname where 1=1" + str_manwhere + str_timewhere + " order by SubmitTime desc ";

                // Only the plan query, which may hold caller text, goes through
                // MyCode.gb2312_iso8859; the user lookup below is fixed SQL.
                DataTable dtplan = CommonMethod.GetDataTable(MyCode.gb2312_iso8859(str_sql));
                DataTable dtuser = CommonMethod.GetDataTable("select name,logname from tbl_user where 1=1 ");
                // When the user table is null or empty, ExecuteMan is left as the stored lognames.
                if ((dtuser != null) && (dtuser.Rows.Count > 0))
                {
                    foreach (DataRow dr in dtplan.Rows)
                    {
                        // ExecuteMan holds comma-separated lognames; for example u1,u2,u9 with u9
                        // unknown becomes the names of u1 and u2 joined by a comma, and unknown
                        // lognames are dropped.
                        string[] str_man = dr["ExecuteMan"].ToString().Split(',');
                        string str_man_name = "";
                        for (int i = 0; i <= str_man.Length - 1; i++)
                        {
                            // DataTable.Select uses its own expression syntax, so single quotes in
                            // the logname are doubled to keep the filter string well formed.
                            DataRow[] drs = dtuser.Select("logname='" + str_man[i].Replace("'", "''") + "'");
                            if (drs.Length > 0)
                            {
                                str_man_name += drs[0]["name"].ToString() + ",";
                            }
                        }
                        // If no logname matched, the stored value is kept; otherwise the trailing
                        // comma is cut off.
                        if (str_man_name.Length > 0)
                        {
                            dr["ExecuteMan"] = str_man_name.Substring(0, str_man_name.Length - 1);
                        }
                    }
                    // AcceptChanges commits the in-memory edits only; nothing is written back to
                    // the database.
                    dtplan.AcceptChanges();
                }
                result = CommonMethod.DataTableToJson(dtplan);
            }
            catch (Exception ex)
            {
                // Any failure, including a null plan table in the loop above, is logged and the
                // method returns an empty string instead of JSON.
                CommonMethod.writeLogo("app计划任务获取列表发生异常", ex.Message);
            }
            return result;
        }


        /// <summary>
        /// Inserts one plan built from request values and writes ok or no.
        /// </summary>
        public void addplan(HttpContext context)
        {

            // Every parameter read here is required: a missing one makes ToString throw before any
            // SQL is built. Free-text values are URL-decoded, while TypeLeiXing, Level and
            // noticetype go straight to SqlNumbers.
            string str_titleinfo = HttpContext.Current.Server.UrlDecode(context.Request["titleinfo"].ToString());
            string str_typeleixing = context.Request["TypeLeiXing"].ToString();
            string str_starttime = HttpContext.Current.Server.UrlDecode(context.Request["starttime"].ToString());
            string str_level = context.Request["Level"].ToString();
            string str_endtime = HttpContext.Current.Server.UrlDecode(context.Request["endtime"].ToString());
            // A new plan always starts in state 1, the only state endplan will move a plan out of.
            string str_state = "1";
            string str_executeman = HttpContext.Current.Server.UrlDecode(context.Request["executeman"].ToString());
            string str_submitman = HttpContext.Current.Server.UrlDecode(context.Request["submitman"].ToString());
            string str_customername = HttpContext.Current.Server.UrlDecode(context.Request["customername"].ToString());
            string str_mobilephonenumber = HttpContext.Current.Server.UrlDecode(context.Request["mobilephonenumber"].ToString());
            string str_companyname = HttpContext.Current.Server.UrlDecode(context.Request["companyname"].ToString());
            string str_phonenumber = HttpContext.Current.Server.UrlDecode(context.Request["phonenumber"].ToString());
            string str_address = HttpContext.Current.Server.UrlDecode(context.Request["address"].ToString());
            string str_Description = HttpContext.Current.Server.UrlDecode(context.Request["Description"].ToString());
            string str_noticetype = context.Request["noticetype"].ToString();
            string str_noticetime = HttpContext.Current.Server.UrlDecode(context.Request["noticetime"].ToString());

            string str_enterid = "0";
            // EnterID comes from the first row of tbl_enterpriseu; with no row the add answers no
            // and inserts nothing.
            string str_sqlenter = "select Id from tbl_enterpriseu where 1=1 ";
            DataTable dtenter = CommonMethod.GetDataTable(str_sqlenter);
            if ((dtenter != null) && (dtenter.Rows.Count > 0))
            {
                str_enterid = dtenter.Rows[0]["Id"].ToString();
            }
            else
            {
                context.Response.Write("no");
                return;
            }


            // Quoted placeholders receive SqlText output, and unquoted ones receive SqlNumbers
            // output, which is the number as given or NULL. SubmitTime comes from
            // DateTime.Now.ToString, so its format follows the server culture.
            string str_sql = string.Format(@"insert into tbl_plan(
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
                                           )values
                                           (
                                           {0}
                                           ,'{1}'
                                           ,{2}
                                           ,'{3}'
                                           ,'{4}'
                                           ,{5}
                                           ,'{6}'
                                           ,{7}
                                           ,'{8}'
                                           ,'{9}'
                                           ,'{10}'
                                           ,'{11}'
                                           ,'{12}'
                                           ,'{13}'
                                           ,{14}
                                           ,'{15}'
                                           ,'{16}'
                                           ,'{17}'
                                           )",
                                           str_enterid,
                                           SqlText(str_titleinfo),
                                           SqlNumbers(str_typeleixing),
                                           SqlText(str_starttime),
                                           SqlText(str_endtime),
                                           SqlNumbers(str_level),
                                           SqlText(str_executeman),
                                           str_state,
                                           SqlText(str_customername),
                                           SqlText(str_phonenumber),
                                           SqlText(str_mobilephonenumber),
                                           SqlText(str_companyname),
                                           SqlText(str_address),
                                           SqlText(str_Description),
                                           SqlNumbers(str_noticetype),
                                           SqlText(str_noticetime),
                                           SqlText(str_submitman),
                                           DateTime.Now.ToString()
                                           );

            // ExecuteSql returns the affected row count, so one inserted row gives ok.
            int result = CommonMethod.ExecuteSql(MyCode.gb2312_iso8859(str_sql));

            if (result > 0)
            {
                context.Response.Write("ok");
            }
            else
            {
                context.Response.Write("no");
            }
        }

        public void editplan(HttpContext context)
        {
            // Takes the same required parameters as addplan plus id; an edit never changes State,
            // SubmitName or SubmitTime.
            string str_id = context.Request["id"].ToString();
            string str_titleinfo = HttpContext.Current.Server.UrlDecode(context.Request["titleinfo"].ToString());
            string str_typeleixing = context.Request["TypeLeiXing"].ToString();
            string str_starttime = HttpContext.Current.Server.UrlDecode(context.Request["starttime"].ToString());
            string str_level = context.Request["Level"].ToString();
            string str_endtime = HttpContext.Current.Server.UrlDecode(context.Request["endtime"].ToString());
            string str_executeman = HttpContext.Current.Server.UrlDecode(context.Request["executeman"].ToString());
            string str_submitman = HttpContext.Current.Server.UrlDecode(context.Request["submitman"].ToString());
            string str_customername = HttpContext.Current.Server.UrlDecode(context.Request["customername"].ToString());
            string str_mobilephonenumber = HttpContext.Current.Server.UrlDecode(context.Request["mobilephonenumber"].ToString());
            string str_companyname = HttpContext.Current.Server.UrlDecode(context.Request["companyname"].ToString());
            string str_phonenumber = HttpContext.Current.Server.UrlDecode(context.Request["phonenumber"].ToString());
            string str_address = HttpContext.Current.Server.UrlDecode(context.Request["address"].ToString());
            string str_Description = HttpContext.Current.Server.UrlDecode(context.Request["Description"].ToString());
            string str_noticetype = context.Request["noticetype"].ToString();
            string str_noticetime = HttpContext.Current.Server.UrlDecode(context.Request["noticetime"].ToString());

            // The @SubmitName marker stays literal in the formatted text and is bound as a
            // parameter at execution, so a row changes only if the given user submitted it; a
            // wrong user or id affects no row and answers no.
            string str_sql = string.Format(@"update tbl_plan set
                                          Title='{0}'
                                         ,Type={1}
                                         ,StartTime='{2}'
                                         ,EndTime='{3}'
                                         ,Level={4}
                                         ,ExecuteMan='{5}'
                                         ,CustomerName='{6}'
                                         ,Phone='{7}'
                                         ,MobilePhone='{8}'
                                         ,CompanyName='{9}'
                                         ,Adress='{10}'
                                         ,Description='{11}'
                                         ,NoticeType={12}
                                         ,NoticeTime='{13}'
                                         where id={14} and SubmitName=@SubmitName ",
                                           SqlText(str_titleinfo),
                                           SqlNumbers(str_typeleixing),
                                           SqlText(str_starttime),
                                           SqlText(str_endtime),
                                           SqlNumbers(str_level),
                                           SqlText(str_executeman),
                                           SqlText(str_customername),
                                           SqlText(str_phonenumber),
                                           SqlText(str_mobilephonenumber),
                                           SqlText(str_companyname),
                                           SqlText(str_address),
                                           SqlText(str_Description),
                                           SqlNumbers(str_noticetype),
                                           SqlText(str_noticetime),
                                           SqlNumbers(str_id)
                                           );

            // The parameter value goes through the same MyCode.gb2312_iso8859 conversion as the
            // statement text.
            int result = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, MyCode.gb2312_iso8859(str_sql), new MySql.Data.MySqlClient.MySqlParameter("@SubmitName", MyCode.gb2312_iso8859(str_submitman)));
            if (result > 0)
            {
                context.Response.Write("ok");
            }
            else
            {
                context.Response.Write("no");
            }
        }

        public void endplan(HttpContext context)
        {
            // ids may be a comma-separated list and state is the new state code; both are
            // required.
            string ids = context.Request["ids"].ToString();
            string state = context.Request["state"].ToString();

            // Only plans still in state 1 change: ids 4,7 where 7 is already in state 2 updates
            // just row 4, giving count 1 and ok. A list with any non-numeric part becomes in(NULL)
            // and matches nothing.
            string sql = string.Format("update tbl_plan set State={0} where id in({1}) and State=1", SqlNumbers(state), SqlNumbers(ids));
            int result = CommonMethod.ExecuteSql(sql);
            context.Response.Write(result > 0 ? "ok" : "no");
        }

        public void deleteplan(HttpContext context)
        {
            string str_id = context.Request["id"].ToString();
            // id may be a list such as 3,5; rows are removed only where SubmitName equals the
            // bound logname, and a missing logname binds an empty string.
            string strsql = "delete from tbl_plan where id in(" + SqlNumbers(str_id) + ") and SubmitName=@SubmitName";
            int result = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, strsql, new MySql.Data.MySqlClient.MySqlParameter("@SubmitName", MyCode.gb2312_iso8859(context.Request["logname"] ?? "")));
            if (result > 0)
            {
                context.Response.Write("ok");
            }
            else
            {
                context.Response.Write("no");
            }
        }

        private static string SqlText(string value)
        {
            // Null becomes empty; backslashes and single quotes are doubled, so a\b becomes a\\b
            // and it's becomes it''s.
            return value == null ? "" : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        private static string SqlNumbers(string value)
        {
            // Null input returns NULL, and so does any input with a comma-separated part that does
            // not parse as a 64-bit integer after trimming. Otherwise the original string comes
            // back unchanged, spaces included: 3, 5 returns 3, 5, while 3,x and the empty string
            // both return NULL.
            if (value == null)
            {
                return "NULL";
            }
            foreach (string part in value.Split(','))
            {
                long number;
                if (!long.TryParse(part.Trim(), out number))
                {
                    return "NULL";
                }
            }
            return value;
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
