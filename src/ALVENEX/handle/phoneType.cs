/*
 * An ASP.NET handler that answers a request for one call record. The reply is a single plain-text
 * string holding that record's three call types, followed by the catalogue of call types. It first
 * reads the calltypeunion setting from tbl_callinset, then loads the record named by the id
 * parameter, then walks levels 1 to 3 of tbl_calltype. With setting "0" each level is a flat list
 * of every type at that level. With setting "1" levels 2 and 3 are nested under their parents, and
 * the parent ids are carried from one level's loop to the next in UpperIdList and UpperIdStr. The
 * braces, commas, "`", "*" and "-" are the only structure in the reply, so changing their order
 * changes the format the client receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ALVENEX.handle
{
    /// <summary>
    /// 获取通话类型
    /// </summary>
    public class phoneType : IHttpHandler
    {

        /// <summary>
        /// Builds strBack piece by piece and writes it once at the end. The mode digit is prepended
        /// after the record part exists, so the final layout is mode digit, record part, then the
        /// type lists.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            string unionType = "";

            string strBack = "";

            // The same DataTable variable is reused for every query below, so each query replaces
            // the previous result.
            DataTable dt;
            // This query sits outside the try, so an exception here is not caught by the handler.
            // When the table has no rows, unionType stays "" and neither mode branch matches, so
            // the reply is only the record part with no leading digit.
            dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_callinset", new MySqlParameter[0]).Tables[0];
            if (dt.Rows.Count > 0)
            {
                unionType = dt.Rows[0]["calltypeunion"].ToString();
            }
            string sql = "";
            try
            {
                // A missing id makes this throw. The catch logs it; the response is empty (500).
                string RecordId = context.Request["id"].ToString();
                sql = "select * from tbl_callrecord where id=@RecordId";
                MySqlParameter[] paras ={
                       new MySqlParameter("@RecordId", MySqlDbType.Int32){Value=RecordId}
                };
                DataTable dtRecord = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, paras).Tables[0];
                // Each column is passed through MyCode.iso8859_gb2312, and an empty result is
                // written as the text "null", so all three slots are always present. For example,
                // calltype1 "A" with the other two empty gives "A`null`null*". Rows[0] throws when
                // no record has that id, and control goes to the catch.
                string calltype1 = MyCode.iso8859_gb2312(dtRecord.Rows[0]["calltype1"].ToString()) == "" ? "null" : MyCode.iso8859_gb2312(dtRecord.Rows[0]["calltype1"].ToString());
                string calltype2 = MyCode.iso8859_gb2312(dtRecord.Rows[0]["calltype2"].ToString()) == "" ? "null" : MyCode.iso8859_gb2312(dtRecord.Rows[0]["calltype2"].ToString());
                string calltype3 = MyCode.iso8859_gb2312(dtRecord.Rows[0]["calltype3"].ToString()) == "" ? "null" : MyCode.iso8859_gb2312(dtRecord.Rows[0]["calltype3"].ToString());
                strBack += calltype1 + "`" + calltype2 + "`" + calltype3 + "*";

                // Flat mode: each level lists every type of that level regardless of parent.
                // Levels 2 and 3 are each preceded by "-".
                if (unionType == "0")
                {
                    // Prepending puts the mode digit in front of the record part, as in
                    // "0A`null`null*{...".
                    strBack = "0" + strBack;
                    // The three branches run the same query and differ only in the "-" written
                    // before levels 2 and 3. A level with no rows writes no braces at all, so an
                    // empty level 2 gives "{a,b}--{c}".
                    for (int i = 1; i <= 3; i++)
                    {
                        if (i == 1)
                        {
                            sql = @"select * from tbl_calltype 
                               where calltypelevel=@CallTypeLevel 
                               and uniontype=@UnionType 
                               order by sequence";
                            MySqlParameter[] paras1 ={
                                   new MySqlParameter("@CallTypeLevel", MySqlDbType.Int32){Value=i},
                                   new MySqlParameter("@UnionType", MySqlDbType.VarChar){Value=unionType}
                            };
                            dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, paras1).Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                for (int j = 0; j < dt.Rows.Count; j++)
                                {
                                    if (j == 0)
                                    {
                                        // The first row opens the brace and closes it at once if
                                        // it is the only row. One row x gives "{x}", while rows x,
                                        // y, z give "{x," then "y," then "z}".
                                        strBack += "{" + MyCode.iso8859_gb2312(dt.Rows[j]["calltype"].ToString()) + (dt.Rows.Count == 1 ? "}" : ",");
                                    }
                                    else if (j == dt.Rows.Count - 1)
                                    {
                                        strBack += MyCode.iso8859_gb2312(dt.Rows[j]["calltype"].ToString()) + "}";
                                    }
                                    else
                                    {
                                        strBack += MyCode.iso8859_gb2312(dt.Rows[j]["calltype"].ToString()) + ",";
                                    }
                                }
                            }
                        }
                        else if (i == 2)
                        {
                            // The separator is written even when level 2 has no rows.
                            strBack += "-";
                            sql = @"select * from tbl_calltype 
                               where calltypelevel=@CallTypeLevel 
                               and uniontype=@UnionType 
                               order by sequence";
                            MySqlParameter[] paras1 ={
                                   new MySqlParameter("@CallTypeLevel", MySqlDbType.Int32){Value=i},
                                   new MySqlParameter("@UnionType", MySqlDbType.VarChar){Value=unionType}
                            };
                            dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, paras1).Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                for (int j = 0; j < dt.Rows.Count; j++)
                                {
                                    if (j == 0)
                                    {
                                        strBack += "{" + MyCode.iso8859_gb2312(dt.Rows[j]["calltype"].ToString()) + (dt.Rows.Count == 1 ? "}" : ",");
                                    }
                                    else if (j == dt.Rows.Count - 1)
                                    {
                                        strBack += MyCode.iso8859_gb2312(dt.Rows[j]["calltype"].ToString()) + "}";
                                    }
                                    else
                                    {
                                        strBack += MyCode.iso8859_gb2312(dt.Rows[j]["calltype"].ToString()) + ",";
                                    }
                                }
                            }
                        }
                        else if (i == 3)
                        {
                            strBack += "-";
                            sql = @"select * from tbl_calltype 
                               where calltypelevel=@CallTypeLevel 
                               and uniontype=@UnionType 
                               order by sequence";
                            MySqlParameter[] paras1 ={
                                   new MySqlParameter("@CallTypeLevel", MySqlDbType.Int32){Value=i},
                                   new MySqlParameter("@UnionType", MySqlDbType.VarChar){Value=unionType}
                            };
                            dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, paras1).Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                for (int j = 0; j < dt.Rows.Count; j++)
                                {
                                    if (j == 0)
                                    {
                                        strBack += "{" + MyCode.iso8859_gb2312(dt.Rows[j]["calltype"].ToString()) + (dt.Rows.Count == 1 ? "}" : ",");
                                    }
                                    else if (j == dt.Rows.Count - 1)
                                    {
                                        strBack += MyCode.iso8859_gb2312(dt.Rows[j]["calltype"].ToString()) + "}";
                                    }
                                    else
                                    {
                                        strBack += MyCode.iso8859_gb2312(dt.Rows[j]["calltype"].ToString()) + ",";
                                    }
                                }
                            }
                        }
                    }
                }
                else if (unionType == "1")
                {
                    // UpperIdList keeps the level-1 ids in the same order as their names.
                    // UpperIdStr gathers the level-2 ids, comma-separated within one parent, with
                    // "-" after each parent.
                    strBack = "1" + strBack;
                    List<string> UpperIdList = new List<string>();
                    string UpperIdStr = "";
                    for (int i = 1; i <= 3; i++)
                    {
                        if (i == 1)
                        {
                            // Unlike flat mode, the braces here are written whether or not rows
                            // exist. With no top-level types the reply carries "{}", and levels 2
                            // and 3 then give "-{}" each.
                            strBack += "{";
                            // In this mode only rows with uppercalltypeid=0 count as level-1
                            // entries.
                            sql = @"select * from tbl_calltype 
                               where calltypelevel=@CallTypeLevel 
                               and uniontype=@UnionType 
                               and uppercalltypeid=0 
                               order by sequence";
                            MySqlParameter[] paras1 ={
                               new MySqlParameter("@CallTypeLevel", MySqlDbType.Int32){Value=i},
                               new MySqlParameter("@UnionType", MySqlDbType.VarChar){Value=unionType}
                        };
                            dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, paras1).Tables[0];

                            for (int j = 0; j < dt.Rows.Count; j++)
                            {
                                if (j == dt.Rows.Count - 1)
                                {
                                    strBack += MyCode.iso8859_gb2312(dt.Rows[j]["calltype"].ToString());
                                }
                                else
                                {
                                    strBack += MyCode.iso8859_gb2312(dt.Rows[j]["calltype"].ToString()) + ",";
                                }

                                // Recording the id in the same loop keeps the j-th level-2 group
                                // aligned with the j-th level-1 name.
                                UpperIdList.Add(dt.Rows[j]["id"].ToString());
                            }
                            strBack += "}";
                        }
                        else if (i == 2)
                        {
                            strBack += "-";

                            strBack += "{";
                            // One query runs per level-1 id, and each parent gets its own inner
                            // group. For example, parents A (children with ids 10, 11) and B (no
                            // children) give "-{{a1,a2},{}}" and leave UpperIdStr as "10,11--".
                            for (int j = 0; j < UpperIdList.Count; j++)
                            {
                                sql = @"select * from tbl_calltype 
                                   where calltypelevel=@CallTypeLevel 
                                   and uniontype=@UnionType 
                                   and uppercalltypeid=@UpperCallTypeId 
                                   order by sequence";
                                MySqlParameter[] paras1 ={
                                   new MySqlParameter("@CallTypeLevel", MySqlDbType.Int32){Value=i},
                                   new MySqlParameter("@UnionType", MySqlDbType.VarChar){Value=unionType},
                                   new MySqlParameter("@UpperCallTypeId", MySqlDbType.VarChar){Value=UpperIdList[j]}
                             };
                                dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, paras1).Tables[0];

                                strBack += "{";
                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    if (k == dt.Rows.Count - 1)
                                    {
                                        strBack += MyCode.iso8859_gb2312(dt.Rows[k]["calltype"].ToString());
                                        // The id is added alongside its name, so the ids in
                                        // UpperIdStr follow the same order as the names in
                                        // strBack.
                                        UpperIdStr += dt.Rows[k]["id"].ToString();
                                    }
                                    else
                                    {
                                        strBack += MyCode.iso8859_gb2312(dt.Rows[k]["calltype"].ToString()) + ",";
                                        UpperIdStr += dt.Rows[k]["id"].ToString() + ",";
                                    }
                                }
                                strBack += "}";
                                // Each parent's children end with "-", the parent boundary that
                                // level 3 splits on. A parent with no children adds "-" alone.
                                UpperIdStr += "-";

                                // The comma goes only between parent groups, never after the last
                                // one.
                                if (j != UpperIdList.Count - 1)
                                {
                                    strBack += ",";
                                }
                            }
                            strBack += "}";
                        }
                        else if (i == 3)
                        {
                            // UpperIdStr closes every parent's list of children with "-", so
                            // splitting leaves a trailing empty entry, which is skipped. Example:
                            // children 10,11 under the first level-1 type, none under the second
                            // and 12 under the third give "10,11--12-". That splits into "10,11",
                            // "", "12" and "", which is three level-3 groups, one per level-1 type.
                            string[] UpperId = UpperIdStr.Split('-');

                            strBack += "-";
                            strBack += "{";
                            // Stopping at Length - 1 leaves out the trailing empty entry produced
                            // by the final "-".
                            for (int j = 0; j < UpperId.Length - 1; j++)
                            {
                                // A parent with no children gets an empty group.
                                string[] UpperId2 = UpperId[j] == "" ? new string[0] : UpperId[j].Split(',');

                                strBack += "{";
                                // Each level-2 id in this parent's group gets one query for its
                                // own children and one inner group. Level 3 is therefore three
                                // braces deep: the level, the level-1 parent, then the level-2
                                // parent. With "10,11--12-" the shape is
                                // "{{{..},{..}},{},{{..}}}".
                                for (int k = 0; k < UpperId2.Length; k++)
                                {
                                    // An empty entry becomes -1, so it still parses and is queried
                                    // like any other id, producing its own group.
                                    string v = UpperId2[k] == "" ? "-1" : UpperId2[k];

                                    int result;
                                    // A non-numeric entry ends the request here. The return skips
                                    // the Response.Write at the end, so the body is empty and the
                                    // status is not set to 500.
                                    if (!int.TryParse(v, out result))
                                    {
                                        dt = new DataTable();
                                        return;
                                    }

                                    // This is the same query as level 2, except the parent id is
                                    // passed as the parsed integer.
                                    sql = @"select * from tbl_calltype 
                                       where calltypelevel=@CallTypeLevel 
                                       and uniontype=@UnionType 
                                       and uppercalltypeid=@UpperCallTypeId 
                                       order by sequence";
                                    MySqlParameter[] paras2 ={
                                      new MySqlParameter("@CallTypeLevel",MySqlDbType.Int32){Value=i},
                                      new MySqlParameter("@UnionType",MySqlDbType.Int32){Value=unionType},
                                      new MySqlParameter("@UpperCallTypeId",MySqlDbType.Int32){Value=result}
                              };
                                    dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, paras2).Tables[0];

                                    strBack += "{";
                                    for (int n = 0; n < dt.Rows.Count; n++)
                                    {
                                        if (n == dt.Rows.Count - 1)
                                        {
                                            strBack += MyCode.iso8859_gb2312(dt.Rows[n]["calltype"].ToString());
                                        }
                                        else
                                        {
                                            strBack += MyCode.iso8859_gb2312(dt.Rows[n]["calltype"].ToString()) + ",";
                                        }
                                    }
                                    strBack += "}";

                                    // Commas separate the groups of the level-2 ids that share one
                                    // parent.
                                    if (k != UpperId2.Length - 1)
                                    {
                                        strBack += ",";
                                    }
                                }
                                strBack += "}";

                                // UpperId.Length - 2 is the index of the last real group, because
                                // the last entry is the empty one left after the final "-".
                                if (j != UpperId.Length - 2)
                                {
                                    strBack += ",";
                                }
                            }
                            strBack += "}";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The message is logged and the reply is marked failed (status 500). The response
                // below still writes whatever strBack held when the exception was thrown. That is
                // empty if the record lookup failed, and a partial string if it failed later.
                CommonMethod.writeLogo("phoneType", ex.Message);
                context.Response.StatusCode = 500;
            }

            // This runs after normal completion and after the catch, but not after the early
            // return in level 3.
            context.Response.Write(strBack);
        }

        /// <summary>
        /// Returning false tells ASP.NET not to reuse this instance across requests. The handler
        /// holds no per-request fields in any case.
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
