/*
 * Handles approval actions on order records kept in per-template data tables. The request value
 * which picks the table: "1", "2" and "4" each name one, and "3" has none. ProcessRequest routes
 * on type to one of three methods. getA reads one record joined with its template and returns it
 * as JSON. AgreenA advances the record's sign-off level and, after the last level, sets state 6.
 * NoA sends the record back by setting state 4. Each method writes its answer and then calls
 * Response.End, so the string it returns is always empty and carries nothing.
 */
using System;
using System.Linq;
using System.Web;
using MySql.Data.MySqlClient;

namespace ALVENEX.handle
{
    public class NewOrder : IHttpHandler
    {
        /// <summary>
        /// 退回
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string NoA(HttpContext context)
        {
            // Both values are read with ToString directly, so a request missing which or id throws
            // before any check runs.
            string which = context.Request["which"].ToString();
            string id = context.Request["id"].ToString();
            long idValue;
            // id must parse as a long before it is concatenated into the statements below. If it
            // does not parse, the method answers 退回失败 without touching the database.
            if (!long.TryParse(id, out idValue))
            {
                context.Response.Clear();
                context.Response.Write("退回失败");
                context.Response.End();
                return "";
            }
            string sql = "";
            // State 4 marks the record as returned. For "3" or any unknown which, no statement is
            // built and sql stays empty.
            if (which == "1")
            {
                sql = "update tbl_orderoutaonemoulds_datas set state=4 where id = " + id;
            }
            else if (which == "2")
            {
                sql = "update tbl_orderoutatwomoulds_datas set state=4 where id = " + id;
            }
            else if (which == "3")
            {
                context.Response.Write("");
            }
            else if (which == "4")
            {
                sql = "update tbl_orderoutafourmoulds_datas set state=4 where id = " + id;
            }
            // The statement passes through MyCode.gb2312_iso8859 before it runs. A positive count
            // from ExecuteSql answers 退回成功; anything else answers 退回失败.
            int num = CommonMethod.ExecuteSql(MyCode.gb2312_iso8859(sql));

            //从手机客户端签审来执行该方法时不需要下面清除缓存和输出
            context.Response.Clear();
            context.Response.Write(num > 0 ? "退回成功" : "退回失败");
            context.Response.End();
            return "";
        }
        /// <summary>
        /// 签审
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string AgreenA(HttpContext context)
        {
            string which = context.Request["which"].ToString();
            string id = context.Request["id"].ToString();
            long idValue;
            // The same long check as NoA applies, with 签审失败 as the failure answer.
            if (!long.TryParse(id, out idValue))
            {
                context.Response.Clear();
                context.Response.Write("签审失败");
                context.Response.End();
                return "";
            }
            System.Data.DataTable dt = null;
            string sql = "";

            // maxlevel holds tbl_sign_proc.Level for the record's flow, and jibie is the record's
            // current level. The three table branches below apply the same rule to different
            // tables.
            string maxlevel = "";
            if (which == "1")
            {
                dt = CommonMethod.GetDataTable("select * from tbl_orderoutaonemoulds_datas where id = " + id);
                // Records whose qianshentype is "0" follow the leveled flow. Any other
                // qianshentype, or an id with no row, goes straight to state 6. When there is no
                // row, that update has nothing to change and the answer is 签审失败.
                if (dt.Rows.Count > 0 && dt.Rows[0]["qianshentype"].ToString() == "0")
                {
                    // The flow row is looked up by the record's qianshen value. Convert.ToString
                    // turns a missing row (null) or DBNull into an empty string, which the next
                    // test treats as "no flow".
                    maxlevel = Convert.ToString(MyEnum.DBDB.ExecuteScalar(System.Data.CommandType.Text, "select Level from tbl_sign_proc where id=" + dt.Rows[0]["qianshen"].ToString() + ""));

                    if (maxlevel == "")
                    {
                        sql = ""; // 签审流程不存在：不更新，答签审失败
                    }
                    else if (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1 < int.Parse(maxlevel))
                    {
                        // Worked example with Level 3. jibie 1 becomes 2. jibie 2 becomes 3
                        // through the equal branch, and state is left alone. jibie 3 then takes
                        // the last branch: it stays at 3 and state becomes 6. So a record needs
                        // one more sign-off after reaching Level before it is done. Both jibie and
                        // Level must parse as int, or int.Parse throws.
                        sql = "update tbl_orderoutaonemoulds_datas set jibie=" + (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1).ToString() + " where id = " + id;
                    }
                    else if (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1 == int.Parse(maxlevel))
                    {
                        sql = "update tbl_orderoutaonemoulds_datas set jibie=" + maxlevel + " where id = " + id;
                    }
                    else if (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1 > int.Parse(maxlevel))
                    {
                        // This is the only path in the flow that sets state 6. It matches the
                        // state the non-flow branch sets directly.
                        sql = "update tbl_orderoutaonemoulds_datas set jibie=" + maxlevel + ",state=6 where id = " + id;
                    }
                }
                else
                {
                    sql = "update tbl_orderoutaonemoulds_datas set state=6 where id = " + id;
                }
            }
            else if (which == "2")
            {
                // The same rule as which "1", applied to the two-template table.
                dt = CommonMethod.GetDataTable("select * from tbl_orderoutatwomoulds_datas where id = " + id);
                if (dt.Rows.Count > 0 && dt.Rows[0]["qianshentype"].ToString() == "0")
                {
                    maxlevel = Convert.ToString(MyEnum.DBDB.ExecuteScalar(System.Data.CommandType.Text, "select Level from tbl_sign_proc where id=" + dt.Rows[0]["qianshen"].ToString() + ""));

                    if (maxlevel == "")
                    {
                        sql = ""; // 签审流程不存在：不更新，答签审失败
                    }
                    else if (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1 < int.Parse(maxlevel))
                    {
                        sql = "update tbl_orderoutatwomoulds_datas set jibie=" + (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1).ToString() + " where id = " + id;
                    }
                    else if (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1 == int.Parse(maxlevel))
                    {
                        sql = "update tbl_orderoutatwomoulds_datas set jibie=" + maxlevel + " where id = " + id;
                    }
                    else if (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1 > int.Parse(maxlevel))
                    {
                        sql = "update tbl_orderoutatwomoulds_datas set jibie=" + maxlevel + ",state=6 where id = " + id;
                    }
                }
                else
                {
                    sql = "update tbl_orderoutatwomoulds_datas set state=6 where id = " + id;
                }
            }
            else if (which == "3")
            {
                context.Response.Write("");
            }
            else if (which == "4")
            {
                // The same rule as which "1", applied to the four-template table.
                dt = CommonMethod.GetDataTable("select * from tbl_orderoutafourmoulds_datas where id = " + id);
                if (dt.Rows.Count > 0 && dt.Rows[0]["qianshentype"].ToString() == "0")
                {
                    maxlevel = Convert.ToString(MyEnum.DBDB.ExecuteScalar(System.Data.CommandType.Text, "select Level from tbl_sign_proc where id=" + dt.Rows[0]["qianshen"].ToString() + ""));

                    if (maxlevel == "")
                    {
                        sql = ""; // 签审流程不存在：不更新，答签审失败
                    }
                    else if (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1 < int.Parse(maxlevel))
                    {
                        sql = "update tbl_orderoutafourmoulds_datas set jibie=" + (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1).ToString() + " where id = " + id;
                    }
                    else if (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1 == int.Parse(maxlevel))
                    {
                        sql = "update tbl_orderoutafourmoulds_datas set jibie=" + maxlevel + " where id = " + id;
                    }
                    else if (int.Parse(dt.Rows[0]["jibie"].ToString()) + 1 > int.Parse(maxlevel))
                    {
                        sql = "update tbl_orderoutafourmoulds_datas set jibie=" + maxlevel + ",state=6 where id = " + id;
                    }
                }
                else
                {
                    sql = "update tbl_orderoutafourmoulds_datas set state=6 where id = " + id;
                }
            }

            //从手机客户端签审来执行该方法时不需要下面清除缓存和输出
            int num = CommonMethod.ExecuteSql(MyCode.gb2312_iso8859(sql));
            context.Response.Clear();
            // Success is judged only by the update count, exactly as in NoA.
            context.Response.Write(num > 0 ? "签审成功" : "签审失败");
            context.Response.End();
            return "";
        }
        /// <summary>
        /// 查看
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string getA(HttpContext context)
        {
            // Unlike the update methods, id is bound as @Id and is not parsed here. Any text is
            // accepted, and a value that matches nothing simply yields an empty table.
            string id = context.Request["id"].ToString();
            string which = context.Request["which"].ToString();
            string sql = "";
            if (which.Equals("1"))
            {
                // The left join combined with "ae.id is not null" keeps only records whose
                // template row exists. Template columns are aliased with an md_ prefix so they do
                // not collide with the record's own columns from ad.*.
                sql = "select ad.*,ae.id md_id,ae.name md_name,ae.attributeone md_attributeone,ae.attributetwo md_attributetwo,ae.phone md_phone,ae.optionone md_optionone, ae.optiononetxt md_optiononetxt, ae.optiontwo md_optiontwo, ae.optiontwotxt md_optiontwotxt,ae.write1 md_write1, ae.datatime1 md_datatime1, ae.datatime2 md_datatime2, ae.write2 md_write2, ae.remark md_remark,ae.typeid md_typeid, ae.moudlename md_moudlename, ae.sindex md_sindex from tbl_orderoutaonemoulds_datas ad left join tbl_orderoutaonemoulds ae on ad.fid=ae.id where ae.id is not null and ad.id=@Id";
            }
            else if (which.Equals("2"))
            {
                // The two-template table adds attributethree to the template columns returned.
                sql = "select af.*,aw.id md_id,aw.name md_name,aw.attributeone md_attributeone,aw.attributetwo md_attributetwo,aw.attributethree md_attributethree,aw.phone md_phone, aw.optionone md_optionone, aw.optiononetxt md_optiononetxt, aw.optiontwo md_optiontwo, aw.optiontwotxt md_optiontwotxt,aw.write1 md_write1, aw.datatime1 md_datatime1, aw.datatime2 md_datatime2, aw.write2 md_write2, aw.remark md_remark, aw.typeid md_typeid,aw.moudlename md_moudlename,aw.sindex md_sindex from tbl_orderoutatwomoulds_datas af left join tbl_orderoutatwomoulds aw on af.fid=aw.id where  aw.id is not null and af.id=@Id";
            }
            else if (which.Equals("4"))
            {
                // The four-template version also returns attributethree and attributefour, options
                // three and four with their texts, and write3 to write6.
                sql = "select au.*,am.id md_id,am.name md_name,am.attributeone md_attributeone,am.attributetwo md_attributetwo,am.attributethree md_attributethree,am.attributefour md_attributefour,am.phone md_phone, am.optionone md_optionone, am.optiononetxt md_optiononetxt, am.optiontwo md_optiontwo, am.optiontwotxt md_optiontwotxt,am.optionthree md_optionthree, am.optionthreetxt md_optionthreetxt,am.optionfour md_optionfour, am.optionfourtxt md_optionfourtxt,am.write1 md_write1, am.datatime1 md_datatime1, am.datatime2 md_datatime2, am.write2 md_write2,  am.write3 md_write3, am.write4 md_write4, am.write5 md_write5, am.write6 md_write6,am.remark md_remark, am.typeid md_typeid,am.moudlename md_moudlename,am.sindex md_sindex from tbl_orderoutafourmoulds_datas au left join tbl_orderoutafourmoulds am on au.fid=am.id where  am.id is not null and au.id=@Id";
            }
            var param = new[]{
                new MySqlParameter("@Id",id)
            };
            System.Data.DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, param);
            context.Response.Clear();
            // The whole table, with zero or more rows, goes out as JSON text.
            context.Response.Write(CommonMethod.DataTableToJson(dt));
            context.Response.End();
            return "";
        }


        /// <summary>
        /// false means ASP.NET creates a fresh handler for every request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // type selects the action. Any other value, or a missing one, leaves the response
            // empty.
            switch (context.Request["type"])
            {
                case "getA":
                    getA(context);
                    break;
                case "AgreenA":
                    AgreenA(context);
                    break;
                case "NoA":
                    NoA(context);
                    break;
            }
        }
    }
}
