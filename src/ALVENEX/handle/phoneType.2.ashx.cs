/*
 * Answers a request for one call record with its three stored call types, followed by the tree of
 * call types they are chosen from, as one plain-text string. ProcessRequest first reads the
 * grouping mode from the settings table, then the record named by the "id" parameter, and then
 * queries tbl_calltype level by level. In mode "0" each level is one flat list of every type on
 * that level. In mode "1" the levels are linked through uppercalltypeid, so the ids collected on
 * one level choose the queries for the next. All text taken from the database passes through
 * MyCode.iso8859_gb2312 before it is appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Data;
using System.Data.SqlClient;

using MySql.Data.MySqlClient;
namespace ALVENEX.handle
{
    /// <summary>
    /// The handler keeps no fields, and every part of the reply is built in a local string within a
    /// single ProcessRequest call.
    /// </summary>
    public class phoneType : IHttpHandler
    {

        /// <summary>
        /// Any failure after the settings read is logged, the status set to 500, and whatever was
        /// built so far is still written. A missing id or unknown record therefore yields an empty
        /// reply.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string calluniontype = "";
            //查询系统设置  判断归类方式
            DataTable dt11 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_callinset").Tables[0];
            // Only the first settings row counts. Without any row the mode stays empty, so neither
            // tree branch runs and the reply holds only the record part. This query sits outside
            // the try, so a failure here is not logged and no reply text is written.
            if (dt11.Rows.Count > 0)
            {
                calluniontype = dt11.Rows[0]["calltypeunion"].ToString();
            }
            string strSQL = "";
            string str = "";
            try
            {
                // A request without "id" makes the indexer return null. ToString then throws, and
                // the catch below sends an empty reply with status 500.
                string id = context.Request["id"].ToString();
                DataTable dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select * from tbl_callrecord where id=@id", new MySqlParameter[] { new MySqlParameter("@id", id) }).Tables[0];
                // Each of the three types is decoded, and an empty value becomes the literal text
                // "null". This keeps all three fields in their places between the backquotes.
                string calltype1 = MyCode.iso8859_gb2312(dt.Rows[0]["calltype1"].ToString()) == "" ? "null" : MyCode.iso8859_gb2312(dt.Rows[0]["calltype1"].ToString());
                string calltype2 = MyCode.iso8859_gb2312(dt.Rows[0]["calltype2"].ToString()) == "" ? "null" : MyCode.iso8859_gb2312(dt.Rows[0]["calltype2"].ToString());
                string calltype3 = MyCode.iso8859_gb2312(dt.Rows[0]["calltype3"].ToString()) == "" ? "null" : MyCode.iso8859_gb2312(dt.Rows[0]["calltype3"].ToString());
                // The record part ends with "*", which separates it from the tree. The mode digit
                // is put in front of it afterwards, giving for example "0A`null`null*{...}".
                str = str + calltype1 + "`" + calltype2 + "`" + calltype3 + "*";
                if (calluniontype == "0")
                {
                    // The mode digit leads the reply, so the tree layout can be told from its
                    // first character.
                    str = "0" + str;
                    for (int level = 1; level <= 3; level++)
                    {
                        if (level == 1)
                        {
                            // In mode 0 each level is listed in sequence order, with no regard to
                            // parent. The mode value goes into the SQL as the same text that was
                            // just compared.
                            strSQL = "select * from tbl_calltype where calltypelevel=" + level.ToString() + " and uniontype=" + calluniontype + " order by sequence";
                            DataTable dt1 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, strSQL).Tables[0];
                            if (dt1.Rows.Count > 0)
                            {
                                for (int i1 = 0; i1 < dt1.Rows.Count; i1++)
                                {
                                    if (i1 == 0)
                                    {
                                        // The first row opens the brace and the last row closes
                                        // it, and a single row opens and closes at once. A level
                                        // with no rows adds nothing at all. Level 1 with rows A
                                        // and B, level 2 with C and an empty level 3 give
                                        // "{A,B}-{C}-".
                                        str = str + "{" + MyCode.iso8859_gb2312(dt1.Rows[i1]["calltype"].ToString()) + (dt1.Rows.Count == 1 ? "}" : ",");
                                    }
                                    else if (i1 == dt1.Rows.Count - 1)
                                    {
                                        str = str + MyCode.iso8859_gb2312(dt1.Rows[i1]["calltype"].ToString()) + "}";
                                    }
                                    else
                                    {
                                        str = str + MyCode.iso8859_gb2312(dt1.Rows[i1]["calltype"].ToString()) + ",";
                                    }
                                }
                            }
                        }
                        else if (level == 2)
                        {
                            // The "-" between levels is written even when the level turns out
                            // empty, so each level keeps its position in the reply.
                            str = str + "-";
                            strSQL = "select * from tbl_calltype where calltypelevel=" + level.ToString() + "  and uniontype=" + calluniontype + " order by sequence";
                            DataTable dt2 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, strSQL).Tables[0];
                            if (dt2.Rows.Count > 0)
                            {
                                for (int i1 = 0; i1 < dt2.Rows.Count; i1++)
                                {
                                    if (i1 == 0)
                                    {
                                        str = str + "{" + MyCode.iso8859_gb2312(dt2.Rows[i1]["calltype"].ToString()) + (dt2.Rows.Count == 1 ? "}" : ",");
                                    }
                                    else if (i1 == dt2.Rows.Count - 1)
                                    {
                                        str = str + MyCode.iso8859_gb2312(dt2.Rows[i1]["calltype"].ToString()) + "}";
                                    }
                                    else
                                    {
                                        str = str + MyCode.iso8859_gb2312(dt2.Rows[i1]["calltype"].ToString()) + ",";
                                    }
                                }
                            }
                        }
                        else if (level == 3)
                        {
                            str = str + "-";
                            strSQL = "select * from tbl_calltype where calltypelevel=" + level.ToString() + "  and uniontype=" + calluniontype + " order by sequence";
                            DataTable dt3 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, strSQL).Tables[0];
                            if (dt3.Rows.Count > 0)
                            {
                                for (int i1 = 0; i1 < dt3.Rows.Count; i1++)
                                {
                                    if (i1 == 0)
                                    {
                                        str = str + "{" + MyCode.iso8859_gb2312(dt3.Rows[i1]["calltype"].ToString()) + (dt3.Rows.Count == 1 ? "}" : ",");
                                    }
                                    else if (i1 == dt3.Rows.Count - 1)
                                    {
                                        str = str + MyCode.iso8859_gb2312(dt3.Rows[i1]["calltype"].ToString()) + "}";
                                    }
                                    else
                                    {
                                        str = str + MyCode.iso8859_gb2312(dt3.Rows[i1]["calltype"].ToString()) + ",";
                                    }
                                }
                            }
                        }
                    }
                }
                else if (calluniontype == "1")
                {
                    str = "1" + str;
                    // idlist holds the level-1 ids in output order, and idlist2 holds the level-2
                    // ids grouped per level-1 parent. The output for levels 2 and 3 depends on
                    // these lists, so the levels must be built in the order 1, 2, 3.
                    List<string> idlist = new List<string>();
                    string idlist2 = "";
                    for (int level = 1; level <= 3; level++)
                    {
                        if (level == 1)
                        {
                            // Unlike mode 0, the braces are written even when the list is empty,
                            // so an empty level shows as "{}".
                            str = str + "{";
                            // Only root types, whose uppercalltypeid is 0, form level 1.
                            strSQL = "select * from tbl_calltype where calltypelevel=" + level.ToString() + "  and uniontype=" + calluniontype + " and uppercalltypeid=0 order by sequence";
                            DataTable dt1 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, strSQL).Tables[0];
                            for (int i1 = 0; i1 < dt1.Rows.Count; i1++)
                            {
                                if (i1 == dt1.Rows.Count - 1)
                                {
                                    str = str + MyCode.iso8859_gb2312(dt1.Rows[i1]["calltype"].ToString());
                                }
                                else
                                {
                                    str = str + MyCode.iso8859_gb2312(dt1.Rows[i1]["calltype"].ToString()) + ",";
                                }
                                // The ids are kept as strings and later pasted into the level-2
                                // queries.
                                idlist.Add(dt1.Rows[i1]["id"].ToString());
                            }
                            str = str + "}";
                        }
                        else if (level == 2)
                        {
                            str = str + "-";
                            str = str + "{";
                            // Each level-1 parent gets one query and one nested group. The groups
                            // follow the order of the parents, so group n belongs to the nth name
                            // on level 1.
                            for (int l = 0; l < idlist.Count; l++)
                            {
                                strSQL = "select * from tbl_calltype where calltypelevel=" + level.ToString() + "  and uniontype=" + calluniontype + " and uppercalltypeid=" + idlist[l] + " order by sequence";
                                DataTable dt2 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, strSQL).Tables[0];
                                str = str + "{";
                                for (int j = 0; j < dt2.Rows.Count; j++)
                                {
                                    if (j == dt2.Rows.Count - 1)
                                    {
                                        str = str + MyCode.iso8859_gb2312(dt2.Rows[j]["calltype"].ToString());
                                            idlist2 = idlist2 + dt2.Rows[j]["id"].ToString();

                                    }
                                    else
                                    {
                                        str = str + MyCode.iso8859_gb2312(dt2.Rows[j]["calltype"].ToString()) + ",";
                                            idlist2 = idlist2 + dt2.Rows[j]["id"].ToString() + ",";
                                    }
                                }
                                str = str + "}";
                                // idlist2 records level-2 ids with "," inside one parent's group
                                // and "-" after it, also after a parent without children. For
                                // example, children 5 and 6 under the first parent, none under the
                                // second and 7 under the third give "5,6--7-".
                                idlist2 = idlist2 + "-";
                                // Commas separate the parent groups, so every group, even an empty
                                // "{}", keeps its place.
                                if (l != idlist.Count - 1)
                                {
                                    str = str + ",";
                                }
                            }

                            str = str + "}";
                        }
                        else if (level == 3)
                        {
                            // The trailing "-" makes Split produce a final empty element, which is
                            // skipped. "5,6--7-" splits into "5,6", "", "7" and "".
                            string[] sidlist2 = idlist2.Split('-');
                            str = str + "-";
                            str = str + "{";
                            // Running to Length - 1 drops the empty element that follows the final
                            // "-". With no level-2 ids at all, idlist2 is "" and the loop never
                            // runs, which leaves "{}". The comma test at k != Length - 2 matches
                            // this shortened range.
                            for (int k = 0; k < sidlist2.Length - 1; k++)
                            {
                                // A parent without children gets an empty group.
                                string[] ssidlist2 = sidlist2[k] == "" ? new string[0] : sidlist2[k].Split(',');
                                str = str + "{";
                                for (int ssk = 0; ssk < ssidlist2.Length; ssk++)
                                {
                                    strSQL = "select * from tbl_calltype where calltypelevel=" + level.ToString() + "  and uniontype=" + calluniontype + " and uppercalltypeid=" + (ssidlist2[ssk] == "" ? "-1" : ssidlist2[ssk]) + " order by sequence";
                                    DataTable dt3 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, strSQL).Tables[0];
                                    // Level 3 is nested three deep: one group per level-1 parent,
                                    // holding one group per level-2 child. Take parents A(1) and
                                    // B(2), children C(5) and D(6) under A, and grandchild E only
                                    // under C. The tree then reads
                                    // "{A,B}-{{C,D},{}}-{{{E},{}},{}}", with idlist2 "5,6--"
                                    // splitting into "5,6", "", "".
                                    str = str + "{";
                                    for (int m = 0; m < dt3.Rows.Count; m++)
                                    {
                                        if (m == dt3.Rows.Count - 1)
                                        {
                                            str = str + MyCode.iso8859_gb2312(dt3.Rows[m]["calltype"].ToString());
                                        }
                                        else
                                        {
                                            str = str + MyCode.iso8859_gb2312(dt3.Rows[m]["calltype"].ToString()) + ",";
                                        }
                                    }
                                    str = str + "}";
                                    if (ssk != ssidlist2.Length - 1)
                                    {
                                        str = str + ",";
                                    }
                                }
                                str = str + "}";
                                // Length - 2 is the index of the last real parent group, because
                                // the final empty element is never visited.
                                if (k != sidlist2.Length - 2)
                                {
                                    str = str + ",";
                                }

                            }
                            str = str + "}";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The status becomes 500, but the text built
                // before the failure is still sent below.
                CommonMethod.writeLogo("phoneType", ex.Message);
                context.Response.StatusCode = 500;
            }
            // The reply is written once, here, both on success and after a caught failure.
            context.Response.Write(str);
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request instead of reusing
        /// this one.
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
