/*
 * Serves call-type lists from tbl_calltype to a phone client as JSON, picking the query by the
 * query-string value type. Rows with uniontype 0 form a flat, unlinked list. Rows with uniontype 1
 * form a linked tree of up to five levels, joined through uppercalltypeid.
 * getcalltypeloadlistliandong first reads the calltypeunion setting from tbl_callinset. When that
 * setting is "1", it rebuilds the linked tree along the path the client has already chosen, going
 * one level deeper for each chosen value. getcalltypelistliandongbyid serves one level of children
 * at a time, and getcallinsetlist returns the setting itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using System.Data;
using System.Text;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace ALVENEX.handle
{
    public class phoneTypenew : IHttpHandler
    {

        /// <summary>
        /// Routes on type: "0" is the flat list, "1" the whole linked set, "2" the children of one
        /// parent, "3" the linkage setting, and "4" the tree along the client's choices. Any other
        /// value writes nothing. A missing type throws on ToString before the switch.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string type = context.Request.QueryString["type"].ToString();   //得到方法名
            switch (type)
            {
                case "0":
                    context.Response.Write(getcalltypelistbingxing(context));
                    break;
                case "1":
                    context.Response.Write(getcalltypelistliandong(context));
                    break;
                case "2":
                    context.Response.Write(getcalltypelistliandongbyid(context));
                    break;
                case "3":
                    context.Response.Write(getcallinsetlist(context));
                    break;
                case "4":
                    context.Response.Write(getcalltypeloadlistliandong(context));
                    break;

            }
        }
        /// <summary>
        ///获取类型不联动列表
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string getcalltypelistbingxing(HttpContext context)
        {
            // Levels are not nested here. All five levels come back in one array, ordered only by
            // sequence.
            string strsql = "select * from tbl_calltype where calltypelevel in(1,2,3,4,5) and uniontype=0 order by sequence ";
            return CommonMethod.DataTableToJson(CommonMethod.GetDataTable(strsql));
        }
        /// <summary>
        /// 获取类型联动列表
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string getcalltypelistliandong(HttpContext context)
        {
            // The same query with uniontype 1 returns the entire linked set at once, still flat.
            // The tree can be rebuilt only from each row's uppercalltypeid.
            string strsql = "select * from tbl_calltype where calltypelevel in(1,2,3,4,5) and uniontype=1  order by sequence ";
            return CommonMethod.DataTableToJson(CommonMethod.GetDataTable(strsql));
        }

        /// <summary>
        /// Output is {"result":{"calltype1":[...],...}}, where each entry has id, show, calltype,
        /// calltypelevel, uppercalltypeid and uniontype. calltype1 is always listed. Each deeper
        /// list appears only when the level above it was chosen and found. When calltypeunion is
        /// not "1", the flat uniontype-0 table is returned instead. When tbl_callinset has no row,
        /// the result is an empty string.
        /// </summary>
        public string getcalltypeloadlistliandong(HttpContext context)
        {
            // Choices arrive as "id-name" text, the same form as the show field written below.
            // Levels 1 and 2 keep only the name part. Levels 3 and 4 keep the id part, with the
            // name stored in calltype3name or calltype4name.
            string calltype1 = "";//业务类别
            string calltype2 = "";//故障类别
            string calltype3 = "";//三级类型-id
            string calltype3name = "";//三级类型-name
            string calltype4 = "";//四级类型-id
            string calltype4name = "";//四级类型-name

            string result = "";
            // Only the first tbl_callinset row is read. Its calltypeunion decides between the
            // linked tree and the flat list.
            string sql = "select calltypeunion from tbl_callinset limit 0,1 ";
            DataTable dtunion = CommonMethod.GetDataTable(sql);
            if (dtunion != null && dtunion.Rows.Count > 0)
            {
                string calltypeunion = dtunion.Rows[0]["calltypeunion"].ToString();
                if (calltypeunion == "1")
                {

                    if (context.Request["calltype1"] != null)
                    {
                        calltype1 = MyCode.gb2312_iso8859(context.Request["calltype1"].ToString());
                        if (!string.IsNullOrEmpty(calltype1))
                        {
                            // Splitting with a limit of 2 keeps any further hyphens inside the
                            // name, so "12-A-B" yields "A-B". A value with no hyphen is kept whole
                            // and used as the name.
                            string[] s = calltype1.Split(new[] { '-' }, 2);
                            if (s.Length > 1)
                            {
                                calltype1 = s[1];
                            }
                        }
                    }

                    if (context.Request["calltype2"] != null)
                    {
                        calltype2 = MyCode.gb2312_iso8859(context.Request["calltype2"].ToString());
                        if (!string.IsNullOrEmpty(calltype2))
                        {
                            // The same split as level 1. The name that results is matched against
                            // level-2 rows under the chosen level-1 parent.
                            string[] s = calltype2.Split(new[] { '-' }, 2);
                            if (s.Length > 1)
                            {
                                calltype2 = s[1];
                            }
                        }
                    }

                    if (context.Request["calltype3"] != null)
                    {
                        calltype3 = MyCode.gb2312_iso8859(context.Request["calltype3"].ToString());

                        if (!string.IsNullOrEmpty(calltype3))
                        {
                            // This split has no limit, so "30-A-B" gives id "30" and name "A", and
                            // the rest is lost. With no hyphen, the whole value stays in calltype3
                            // and is later parsed as an id.
                            string[] s = calltype3.Split('-');
                            if (s.Length > 1)
                            {
                                calltype3 = s[0];
                                calltype3name = s[1];
                            }
                        }
                    }
                    if (context.Request["calltype4"] != null)
                    {
                        calltype4 = MyCode.gb2312_iso8859(context.Request["calltype4"].ToString());

                        if (!string.IsNullOrEmpty(calltype4))
                        {
                            // The same split as level 3. calltype4 ends up as the id used to look
                            // up level-5 children.
                            string[] s = calltype4.Split('-');
                            if (s.Length > 1)
                            {
                                calltype4 = s[0];
                                calltype4name = s[1];
                            }
                        }
                    }

                    // The JSON is built by hand, so keys and their order are fixed. Names go
                    // through JsonConvert.ToString for quoting and escaping. id, level, parent and
                    // uniontype are written inside quotes as strings.
                    StringBuilder sb = new StringBuilder();
                    sb.Append("{");
                    sb.Append("\"result\":{");
                    // Level-1 choices are the uniontype-1 rows with no parent (uppercalltypeid 0),
                    // whatever their calltypelevel.
                    string strsqlLevel1 = "select * from tbl_calltype where calltypelevel in(1,2,3,4,5) and uniontype=1 and uppercalltypeid=0  order by sequence ";
                    DataTable dtlevel = CommonMethod.GetDataTable(strsqlLevel1);
                    sb.Append("\"calltype1\":[");
                    if (dtlevel != null && dtlevel.Rows.Count > 0)
                    {
                        for (int j = 0; j < dtlevel.Rows.Count; j++)
                        {
                            // show is "id-name", with the name passed through
                            // MyCode.iso8859_gb2312. This is the same form the parsing above
                            // splits when a choice is sent in.
                            string show=dtlevel.Rows[j]["id"].ToString() + "-" + MyCode.iso8859_gb2312(dtlevel.Rows[j]["calltype"].ToString());
                            sb.Append("{");
                            sb.Append("\"id\":\"" + dtlevel.Rows[j]["id"].ToString() + "\",");
                            sb.Append("\"show\":" + JsonConvert.ToString(show) + ",");
                            sb.Append("\"calltype\":" + JsonConvert.ToString(MyCode.iso8859_gb2312(dtlevel.Rows[j]["calltype"].ToString())) + ",");
                            sb.Append("\"calltypelevel\":\"" + dtlevel.Rows[j]["calltypelevel"].ToString() + "\",");
                            sb.Append("\"uppercalltypeid\":\"" + dtlevel.Rows[j]["uppercalltypeid"].ToString() + "\",");
                            sb.Append("\"uniontype\":\"" + dtlevel.Rows[j]["uniontype"].ToString() + "\"");
                            sb.Append("}");
                            // A comma goes only between entries, never after the last one. An
                            // empty table leaves "calltype1":[].
                            if (j < dtlevel.Rows.Count - 1)
                                sb.Append(",");
                        }
                    }
                    sb.Append("]");

                    // Every deeper list depends on the level-1 choice. Without it, the object
                    // closes with calltype1 alone.
                    if (!string.IsNullOrEmpty(calltype1))
                    {
                        // The chosen level-1 row is found by its name, not its id, among
                        // parentless rows. If two rows share a name, the first by sequence wins.
                        string strsqlLevel2 = @"select * from tbl_calltype 
                                   where calltypelevel in(1,2,3,4,5) 
                                   and uniontype=1 
                                   and uppercalltypeid=0 
                                   and calltype=@CallType1 
                                   order by sequence";
                        var paramLevel = new[]{new MySqlParameter("@CallType1",calltype1)};
                        var dtlevel2 = CommonMethod.GetDataTable_MySqlParameter(strsqlLevel2, paramLevel);
                        if (dtlevel2 != null && dtlevel2.Rows.Count > 0)
                        {
                            // This id is the parent both for the level-2 list and for matching the
                            // level-2 choice by name.
                            int parentId = Convert.ToInt32(dtlevel2.Rows[0]["id"]);

                            var strsqlLevel3 = @"select * from tbl_calltype 
                                       where calltypelevel=2 
                                       and uniontype=1 
                                       and uppercalltypeid=@ParentId 
                                       order by sequence";
                            var param2 = new[]{new MySqlParameter("@ParentId",parentId)};
                            var dtlevel3 = CommonMethod.GetDataTable_MySqlParameter(strsqlLevel3, param2);
                            // calltype2 is written only when the parent has children. Otherwise
                            // the key is absent rather than an empty array.
                            if (dtlevel3 != null && dtlevel3.Rows.Count > 0)
                            {
                                sb.Append(",");
                                sb.Append("\"calltype2\":[");
                                for (int j = 0; j < dtlevel3.Rows.Count; j++)
                                {
                                    string show = dtlevel3.Rows[j]["id"].ToString() + "-" + MyCode.iso8859_gb2312(dtlevel3.Rows[j]["calltype"].ToString());
                                    sb.Append("{");
                                    sb.Append("\"id\":\"" + dtlevel3.Rows[j]["id"].ToString() + "\",");
                                    sb.Append("\"show\":" + JsonConvert.ToString(show) + ",");
                                    sb.Append("\"calltype\":" + JsonConvert.ToString(MyCode.iso8859_gb2312(dtlevel3.Rows[j]["calltype"].ToString())) + ",");
                                    sb.Append("\"calltypelevel\":\"" + dtlevel3.Rows[j]["calltypelevel"].ToString() + "\",");
                                    sb.Append("\"uppercalltypeid\":\"" + dtlevel3.Rows[j]["uppercalltypeid"].ToString() + "\",");
                                    sb.Append("\"uniontype\":\"" + dtlevel3.Rows[j]["uniontype"].ToString() + "\"");
                                    sb.Append("}");
                                    if (j < dtlevel3.Rows.Count - 1)
                                        sb.Append(",");
                                }
                                sb.Append("]");
                            }

                            if (!string.IsNullOrEmpty(calltype2))
                            {
                                // The level-2 choice is matched by name only among children of
                                // parentId. So the same name under a different level-1 parent is
                                // not picked up.
                                string strsqlLevel4 = @"select * from tbl_calltype 
                                           where calltypelevel=2 
                                           and uniontype=1  
                                           and uppercalltypeid=@ParentId 
                                           and calltype=@CallType2 
                                           order by sequence";
                                var paramLevel4 = new[]{new MySqlParameter("@ParentId",parentId),new MySqlParameter("@CallType2",calltype2)};
                                var dtlevel4 = CommonMethod.GetDataTable_MySqlParameter(strsqlLevel4, paramLevel4);
                                if (dtlevel4 != null && dtlevel4.Rows.Count > 0)
                                {
                                    // The matched row's id becomes the parent for the level-3
                                    // list.
                                    int level2CallTypeId = Convert.ToInt32(dtlevel4.Rows[0]["id"]);
                                    string strsqlLevel5 = @"select * from tbl_calltype 
                                               where calltypelevel=3 
                                               and uniontype=1 
                                               and uppercalltypeid=@SecondLevelId 
                                               order by sequence";
                                    var paramLevel5 = new[]{new MySqlParameter("@SecondLevelId",level2CallTypeId)};
                                    var dtlevel5 = CommonMethod.GetDataTable_MySqlParameter(strsqlLevel5, paramLevel5);
                                    // calltype3 appears only when level 2 was both chosen and
                                    // matched and has children.
                                    if (dtlevel5 != null && dtlevel5.Rows.Count > 0)
                                    {
                                        sb.Append(",");
                                        sb.Append("\"calltype3\":[");
                                        for (int j = 0; j < dtlevel5.Rows.Count; j++)
                                        {
                                            string show = dtlevel5.Rows[j]["id"].ToString() + "-" + MyCode.iso8859_gb2312(dtlevel5.Rows[j]["calltype"].ToString());
                                            sb.Append("{");
                                            sb.Append("\"id\":\"" + dtlevel5.Rows[j]["id"].ToString() + "\",");
                                            sb.Append("\"show\":" + JsonConvert.ToString(show) + ",");
                                            sb.Append("\"calltype\":" + JsonConvert.ToString(MyCode.iso8859_gb2312(dtlevel5.Rows[j]["calltype"].ToString())) + ",");
                                            sb.Append("\"calltypelevel\":\"" + dtlevel5.Rows[j]["calltypelevel"].ToString() + "\",");
                                            sb.Append("\"uppercalltypeid\":\"" + dtlevel5.Rows[j]["uppercalltypeid"].ToString() + "\",");
                                            sb.Append("\"uniontype\":\"" + dtlevel5.Rows[j]["uniontype"].ToString() + "\"");
                                            sb.Append("}");
                                            if (j < dtlevel5.Rows.Count - 1)
                                                sb.Append(",");
                                        }
                                        sb.Append("]");
                                    }

                                }
                            }
                            // Level 4 does not follow the name chain. It uses the numeric id taken
                            // from calltype3 directly, so a level-4 list can appear even when
                            // calltype2 is empty, as long as calltype1 matched. Example: calltype1
                            // "5-A" with calltype3 "30-C" lists the level-4 rows whose parent is
                            // 30.
                            if (!string.IsNullOrEmpty(calltype3))
                            { 
                                int level3CallTypeId;
                                if (int.TryParse(calltype3, out level3CallTypeId))
                                {
                                 var 
                                        strsqlLevel6 = @"select * from tbl_calltype 
                                               where calltypelevel=4 
                                               and uniontype=1 
                                               and uppercalltypeid=@ThirdLevelId 
                                               order by sequence";
                                        var param4 = new[]{new MySqlParameter("@ThirdLevelId",level3CallTypeId)};
                                        var dtlevel6= CommonMethod.GetDataTable_MySqlParameter(strsqlLevel6, param4);
                                        // Children found produce calltype4. A parsed id with no
                                        // children adds no key at all. An empty or non-numeric
                                        // calltype3 writes "calltype4":[] in the branches below.
                                        if (dtlevel6 != null && dtlevel6.Rows.Count > 0)
                                        {
                                            sb.Append(",");
                                            sb.Append("\"calltype4\":[");
                                            for (int j = 0; j < dtlevel6.Rows.Count; j++)
                                            {
                                                string show = dtlevel6.Rows[j]["id"].ToString() + "-" + MyCode.iso8859_gb2312(dtlevel6.Rows[j]["calltype"].ToString());
                                                sb.Append("{");
                                                sb.Append("\"id\":\"" + dtlevel6.Rows[j]["id"].ToString() + "\",");
                                                sb.Append("\"show\":" + JsonConvert.ToString(show) + ",");
                                                sb.Append("\"calltype\":" + JsonConvert.ToString(MyCode.iso8859_gb2312(dtlevel6.Rows[j]["calltype"].ToString())) + ",");
                                                sb.Append("\"calltypelevel\":\"" + dtlevel6.Rows[j]["calltypelevel"].ToString() + "\",");
                                                sb.Append("\"uppercalltypeid\":\"" + dtlevel6.Rows[j]["uppercalltypeid"].ToString() + "\",");
                                                sb.Append("\"uniontype\":\"" + dtlevel6.Rows[j]["uniontype"].ToString() + "\"");
                                                sb.Append("}");
                                                if (j < dtlevel6.Rows.Count - 1)
                                                    sb.Append(",");
                                            }
                                            sb.Append("]");
                                        }
                                     
                                  
                                }
                                else
                                {
                                    // 如果 level3CallTypeId 解析失败，也添加空数组
                                    sb.Append(",\"calltype4\":[]");
                                }
                            }
                            else
                            {
                                // 如果 calltype3 为 null 或空，也添加空数组以保持结构一致性
                                sb.Append(",\"calltype4\":[]");
                            }
                            // Level 5 likewise uses the id from calltype4 directly. A non-numeric
                            // calltype4 adds no key, and a numeric id with no children adds none
                            // either. Only an empty calltype4 reaches the else branch.
                            if (!string.IsNullOrEmpty(calltype4))
                            {
                                int level4CallTypeId;
                                if (int.TryParse(calltype4, out level4CallTypeId))
                                {
                                    var strsqlLevel7 = @"select * from tbl_calltype 
                                               where calltypelevel=5 
                                               and uniontype=1 
                                               and uppercalltypeid=@FourthLevelId 
                                               order by sequence";
                                    var param4 = new[]{new MySqlParameter("@FourthLevelId",level4CallTypeId)};
                                    var dtlevel7 = CommonMethod.GetDataTable_MySqlParameter(strsqlLevel7, param4);
                                    if (dtlevel7 != null && dtlevel7.Rows.Count > 0)
                                    {
                                        sb.Append(",");
                                        sb.Append("\"calltype5\":[");
                                        for (int j = 0; j < dtlevel7.Rows.Count; j++)
                                        {
                                            string show = dtlevel7.Rows[j]["id"].ToString() + "-" + MyCode.iso8859_gb2312(dtlevel7.Rows[j]["calltype"].ToString());
                                            sb.Append("{");
                                            sb.Append("\"id\":\"" + dtlevel7.Rows[j]["id"].ToString() + "\",");
                                            sb.Append("\"show\":" + JsonConvert.ToString(show) + ",");
                                            sb.Append("\"calltype\":" + JsonConvert.ToString(MyCode.iso8859_gb2312(dtlevel7.Rows[j]["calltype"].ToString())) + ",");
                                            sb.Append("\"calltypelevel\":\"" + dtlevel7.Rows[j]["calltypelevel"].ToString() + "\",");
                                            sb.Append("\"uppercalltypeid\":\"" + dtlevel7.Rows[j]["uppercalltypeid"].ToString() + "\",");
                                            sb.Append("\"uniontype\":\"" + dtlevel7.Rows[j]["uniontype"].ToString() + "\"");
                                            sb.Append("}");
                                            if (j < dtlevel7.Rows.Count - 1)
                                                sb.Append(",");
                                        }
                                        sb.Append("]");
                                    }
                            
                                }
                            }
                            else
                            {
                                // The Contains test searches all the text built so far, so a
                                // calltype5 key that is already present is not written twice.
                                if (!sb.ToString().Contains("calltype5"))
                                {
                                    sb.Append(",\"calltype5\":[]");
                                }
                            }


                        }

                    }

                    // This brace closes the result object. The one after it closes the outer
                    // object opened at the start.
                    sb.Append("}");
                    //再给result收尾
                    sb.Append("}");
                    result = sb.ToString();
                }
                else
                {
                    // With linkage off, the flat table is returned as a plain array, not wrapped
                    // in result. So type "4" can answer in two different shapes.
                    string str = "select * from tbl_calltype where calltypelevel in(1,2,3,4,5) and uniontype=0 order by sequence ";
                    result= CommonMethod.DataTableToJson(CommonMethod.GetDataTable(str));

                }


            }

            return result;
        }

        /// <summary>
        ///动态获取子层类型
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string getcalltypelistliandongbyid(HttpContext context)
        {
            // Returns one level of the linked tree: the children of uppercalltypeid when it is
            // given, or every linked row when it is not. The value is trimmed first. Example: " 12
            // " becomes 12 and matches rows whose uppercalltypeid is 12, while "0" returns the
            // parentless top level.
            string uppercalltypeid = "";
            string strsql = "";
            var param = new List<MySqlParameter>();
            if (context.Request["uppercalltypeid"] != null)
            {
                uppercalltypeid = context.Request["uppercalltypeid"].ToString().Trim();
            }
            if (!string.IsNullOrEmpty(uppercalltypeid))
            {
                int parent;
                // A non-numeric parent returns the JSON of an empty table, and no query is run.
                if (!int.TryParse(uppercalltypeid, out parent))
                {
                    // 父类型 ID 非法 
                    return CommonMethod.DataTableToJson(new DataTable());
                }
                strsql = @"select * from tbl_calltype 
                   where calltypelevel in(1,2,3,4,5) 
                   and uniontype=1 
                   and uppercalltypeid=@UpperCallTypeId 
                   order by sequence";
                param.Add(new MySqlParameter("@UpperCallTypeId", parent));
            }
            else
            {
                strsql = @"select * from tbl_calltype 
                   where calltypelevel in(1,2,3,4,5) 
                   and uniontype=1  
                   order by sequence";
            }
            // param is empty when there is no parent, so the same call runs the query without
            // parameters.
            var dt = CommonMethod.GetDataTable_MySqlParameter(strsql, param.ToArray());
            return CommonMethod.DataTableToJson(dt);
        }

        /// <summary>
        /// 获取电话机配置本机号的多级选择框字段是否联动
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string getcallinsetlist(HttpContext context)
        {
            // Returns the same first-row calltypeunion setting that type "4" reads, so a client
            // can tell which list shape to expect.
            string strsql = "select calltypeunion from tbl_callinset limit 0,1 ";
            return CommonMethod.DataTableToJson(CommonMethod.GetDataTable(strsql));
        }

        /// <summary>
        /// false means ASP.NET creates a fresh handler for every request. The class holds no
        /// fields.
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
