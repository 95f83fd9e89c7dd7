/*
 * Serves a customer-contact handler over HTTP. ProcessRequest reads the query-string field type
 * and hands the request to one action. Each action reads request fields, queries MySQL through
 * CommonMethod or MyEnum.DBDB, and writes back JSON or a plain-text status. Actions that depend on
 * permissions first load the caller's active tbl_user row by logname, and usually enterid. They
 * then check bits of its functions column, its position name, and single characters of LinManPower
 * and LinManPower2. Saving and deleting customers apply those ownership rules before writing
 * tbl_Vistor, and saving also copies the customer name into tbl_callrecord. The avatar upload
 * stores one image file under the web root's img/virtorHead folder, and nothing is kept between
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MySql.Data.MySqlClient;

namespace ALVENEX.handle
{
    /// <summary>
    /// crmperson 的摘要说明
    /// </summary>
    public class crmperson : IHttpHandler
    {

        /// <summary>
        /// Entry point. The action name must arrive in the query string as type. When it is
        /// missing, QueryString returns null and ToString throws before any action runs. An unknown
        /// type matches no case and leaves the body empty.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // Every action answers with this content type, including those that write JSON text.
            context.Response.ContentType = "text/plain";

            string type = context.Request.QueryString["type"].ToString();
            // Only getCRMpeoplelist and addcrmavatar return their text for this method to write.
            // Every other action writes to the response itself, and several also clear and end it.
            switch (type)
            {
                case "getCRMpeoplelist":
                    context.Response.Write(getCRMpeoplelist(context));
                    break;
                case "addcrmavatar":
                    context.Response.Write(addcrmavatar(context));
                    break;
                case "getcard":
                    getcard(context);
                    break;
                case "getcardnew":
                    getcardnew(context);
                    break;
                case "getvisitortype":
                    getvisitortype(context);
                    break;
                case "getuser":
                    getuser(context);
                    break;

                case "getcardnew1":
                    getcardnew1(context);
                    break;
                case "savevistor":
                    savevistor(context);
                    break;

                case "getvistorByid":
                    getvistorByid(context);
                    break;
                case "deletevistor":
                    deletevistor(context);
                    break;
                case "getvistorByvisitorid":
                    getvistorByvisitorid(context);
                    break;
                case "getcall_statusBychanel":
                    getcall_statusBychanel(context);
                    break;

            }
        }

        #region 客户端联系人列表数据
        /// <summary>
        /// 客户端联系人列表数据
        /// </summary>
        /// <param name="context"></param>
        public string getCRMpeoplelist(HttpContext context)
        {
            // Holds only the parameters that the chosen WHERE fragment below refers to, plus
            // @enterid, which is always added last.
            List<MySqlParameter> mySqlParameters = new List<MySqlParameter>();
            string enterid = "";

            string logname = "";
            string posname = "";
            string depart = "";
            string where = "";
            string functions = "";
            string crmaddright = "0";

            // Request[...] searches the query string, form, cookies and server variables, so
            // enterid and logname may come by GET or by POST.
            if (context.Request["enterid"] != null)
            {
                enterid = context.Request["enterid"].ToString(); //企业编码
            }

            if (context.Request["logname"] != null)
            {
                logname = context.Request["logname"].ToString(); //登录名
            }


            //根据logname查询  职位  部门 明细表
            string sqluser = @"
                select *,
                       (select PosName from TBL_Pos where Id = rights) as PosName 
                from tbl_user a 
                where a.activestate = 0 and a.logname = @logname";
            // The logname is trimmed, and a missing one is bound as an empty string rather than a
            // null value.
            MySqlParameter[] paramuser =
            {
                new MySqlParameter("@logname", MySqlDbType.VarChar){ Value=(logname?.Trim()??"")}
            };
            // Loads the caller's active user row together with the name of the position whose Id
            // equals the user's rights column.
            DataTable dtuser = CommonMethod.GetDataTable_MySqlParameter(sqluser, paramuser);
            // Without an active user for this logname the caller gets an empty JSON array, and no
            // customer query runs.
            if (dtuser != null && dtuser.Rows.Count > 0)
            {
                // Only the first row is used if several active users share the logname.
                posname = Convert.ToString(dtuser.Rows[0]["posname"]); //职位名称
                depart = Convert.ToString(dtuser.Rows[0]["department"]); //所在部门
                // functions is read as text and later converted with Convert.ToInt32, so it must
                // hold a decimal integer. An empty or null column makes that conversion throw, and
                // this method has no catch.
                functions = Convert.ToString(dtuser.Rows[0]["functions"]); //权限


            }
            else
            {
                return "[]"; //logname 不存在
            }

            // Tests bit 0x100 of functions. For example, functions 260 is 0x104, so both this bit
            // and the 0x4 bit tested further down are set, while 4 sets only the lower one.
            if ((Convert.ToInt32(functions) & 0x100) > 0)
            {
                crmaddright = "1";
            }
            else
            {
                crmaddright = "0";
            }

            #region sql拼接条序 
            // The caller's position name picks the visibility filter. Any other position adds no
            // filter, so such a caller sees every named, owned customer of the enterprise.
            switch (posname)
            {
                case "管理级":
                // Managers see customers owned by anyone in their own department, plus every
                // property-2 customer that has a name. Rows whose Userid is '0' are excluded in
                // both cases.
                case "管理员":

                    where += string.Format(@" 
                        and (t.UserId in (select logname from tbl_user where department = @department) 
                             or (t.LinkManProperty=2 and Name is not null and name !='')) 
                        and t.Userid!='0' ");
                    // The department is always bound; an empty or blank one is sent as an empty
                    // string, so the subquery then matches only users whose department is the
                    // empty string.
                    mySqlParameters.Add(new MySqlParameter("@department", MySqlDbType.VarChar)
                    {
                        Value = string.IsNullOrWhiteSpace(depart) ? "" : depart
                    });
                    break;

                // Ordinary users lose property-0 customers owned by someone else and property-1
                // customers owned by someone outside their department. Customers with Userid '0'
                // are excluded as well.
                case "普通级":
                    where += @" 
                        and t.id not in (select Id from tbl_vistor where ifnull(Userid,'')<>'0' and LinkManProperty=0 and Userid<>@logname) 
                        and t.id not in (select Id from tbl_vistor where ifnull(Userid,'')<>'0' and LinkManProperty=1 and Userid not in(select logname from tbl_user where department = @department)) 
                        and t.Userid!='0' ";
                    // This fragment refers to both @logname and @department, so both are added
                    // here. The manager branch adds only @department.
                    mySqlParameters.Add(new MySqlParameter("@logname", MySqlDbType.VarChar)
                    {
                        Value = string.IsNullOrWhiteSpace(logname) ? "" : logname
                    });
                    mySqlParameters.Add(new MySqlParameter("@department", MySqlDbType.VarChar)
                    {
                        Value = string.IsNullOrWhiteSpace(depart) ? "" : depart
                    });
                    break;

                default:
                    break;
            }
            #endregion

            // Only the literal digits 1 or 0 are ever spliced into the SELECT list below, so this
            // concatenation never carries request input into the SQL.
            string show_no_phonenumber = "0";  //是否显示手机和座机号码
            // Tests bit 0x4 of functions: with functions 4 or 260 the column is 1, and with 256 it
            // is 0.
            if ((Convert.ToInt32(functions)&0x4) > 0)
            {
                show_no_phonenumber = "1";
            }
            else
            {
                show_no_phonenumber = "0";
            }

            //根据企业ID查询客户列表
            int enterid_int = 0;
            // An enterid that is missing or not an integer becomes 0. The query then returns only
            // customers whose EnterID is 0.
            if (int.TryParse(enterid, out enterid_int))
            {
                mySqlParameters.Add(new MySqlParameter("@enterid", MySqlDbType.Int32)
                {
                    Value = enterid_int
                });
            }
            else
            {
                mySqlParameters.Add(new MySqlParameter("@enterid", MySqlDbType.Int32)
                {
                    Value = 0
                });
            }
            // Mobilephone falls back to Mobilephone1 when the first is null or empty, and
            // Officephone does the same with Officephone1. The *00 and *11 columns return each raw
            // number with null turned into an empty string. Only named customers with a non-empty
            // owner are listed, newest addtime first, capped at 2000 rows.
            string sql = @"
                select t.Id, t.Userid,t.Vistorid,
                       case t.`Name` when '' then t.Vistorid when null then t.Vistorid else t.`name` end `name`,
                       CASE IFNULL(t.Mobilephone,'')  WHEN '' THEN IFNULL(t.Mobilephone1,'')  ELSE IFNULL(t.Mobilephone,'') END Mobilephone,
                       CASE IFNULL(t.Officephone,'') WHEN '' THEN IFNULL(t.Officephone1,'')  ELSE IFNULL(t.Officephone,'') END Officephone,       
                       IFNULL(t.Avatar,'') as Avatar,
                       " + show_no_phonenumber + @" as 'show_no_phonenumber',
                       IFNULL(t.Mobilephone,'') as Mobilephone00,
                       IFNULL(t.Mobilephone1,'') as Mobilephone11,
                       IFNULL(t.Officephone,'') as Officephone00,
                       IFNULL(t.Officephone1,'') as Officephone11,
                       IFNULL(t.Company,'')  Company,
                       IFNULL(t.VistorCity,'')  VistorCity,
                       IFNULL(t.Address,'')  Address 
                    from tbl_vistor t 
                    where Name is not null and name !='' and UserId is not null and UserId !='' 
                    " + where + @" 
                    and t.EnterID = @enterid 
                    order by t.addtime desc   
                    limit 0,2000";

            MySqlParameter[] para = mySqlParameters.ToArray();
            // Tables[0] holds the single SELECT result. Its rows keep the query's column aliases
            // as JSON keys.
            DataTable dt = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, para).Tables[0];
            string strJson = CommonMethod.DataTableToJson(dt);
            // The JSON text is passed through MyCode.iso8859_gb2312 and returned to
            // ProcessRequest, which writes it.
            return MyCode.iso8859_gb2312(strJson);
        }
        #endregion

        #region 上传图片
        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="context"></param>
        public string addcrmavatar(HttpContext context)
        {
            // Any exception is logged and turns the reply into an empty string, the same reply the
            // two rejection paths give.
            try
            {
                // Read from the field named vistorid. When present and non-empty, it becomes the
                // stored file's base name.
                string visitorid = "";
                if (context.Request["vistorid"] != null)
                {
                    visitorid = context.Request["vistorid"].ToString();
                }


                string fileguid = Guid.NewGuid().ToString().Replace("-", "");//头像保存的guid编号
                string fileName = "";//文件名称
                // MapPath("../") resolves the parent of this handler's folder. The two folder-name
                // replacements then point the save at the sibling web site's tree when the handler
                // runs under either app folder.
                string filepath = HttpContext.Current.Server.MapPath("../");//当前网站根目录
                filepath = filepath.Replace("RENROVEL-ChatApp", "RENROVEL-ChatWeb").Replace("RENROVEL-WebApp", "RENROVEL-ChatWeb");
                string virtorHead = "/img/virtorHead/";
                filepath = filepath + virtorHead;
                // The resolved target folder is logged on every call. CreateDirectory below also
                // builds any missing parent folders.
                CommonMethod.writeLogo("文件路径：", filepath);
                //如果不存在保存路径则创建
                if (!Directory.Exists(filepath)) Directory.CreateDirectory(filepath);


                // All uploaded names are URL-decoded as UTF-8, stripped of sct2_ and joined with
                // commas. The joined text is only tested for length, because only Files[0] is
                // saved.
                if (context.Request.Files.Count > 0)
                {
                    for (int i = 0; i < context.Request.Files.Count; i++)
                    {
                        fileName = fileName + HttpUtility.UrlDecode(context.Request.Files[i].FileName, System.Text.Encoding.UTF8).Replace("sct2_", "") + ",";
                    }
                }

                if (fileName.Length > 0)
                {
                    // Drops the trailing comma left by the loop: names a.png and b.png give
                    // "a.png,b.png".
                    fileName = fileName.Substring(0, fileName.Length - 1);
                }
                string savepath = "";//文件名称
                string newfilename = "";
                string oldfilename = "";
                string oldfilename_exten = "";

                // With no uploaded file nothing is written. The reply still arrives, with an empty
                // oldfileName and a newfileName equal to the folder path alone.
                if (fileName.Length > 0)
                {

                    // A visitor id gives a stable name, so a second upload for the same customer
                    // with the same extension replaces the first. Without one, a fresh GUID
                    // without dashes keeps names apart.
                    if (!string.IsNullOrEmpty(visitorid))
                    {
                        newfilename = visitorid;//使用客户编号
                    }
                    else
                    {
                        newfilename = Convert.ToString(Guid.NewGuid()).Replace("-", "");//使用新guid
                    }

                    oldfilename = context.Request.Files[0].FileName;//旧文件名
                    // The extension comes from the client's file name, kept in its case: photo.JPG
                    // gives .JPG, and a name without a dot gives an empty extension.
                    oldfilename_exten = Path.GetExtension(oldfilename);//原文件后缀名

                    newfilename += oldfilename_exten;//新文件名拼原文件后缀
                    // The name is URL-decoded here and stripped of ftt1_. A visitor id holding
                    // encoded separators or .. segments could then resolve outside the folder,
                    // which is why the full-path test follows.
                    savepath = filepath + "\\" + HttpUtility.UrlDecode(newfilename, System.Text.Encoding.UTF8).Replace("ftt1_", "");
                    //保存路径必须位于头像目录内
                    string basefullpath = Path.GetFullPath(filepath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                    // Appending the separator makes the prefix test exact. With a base ending in
                    // \virtorHead\, a path inside a sibling folder such as \virtorHeadX\a.png does
                    // not match.
                    string savefullpath = Path.GetFullPath(savepath);
                    // Paths are compared without regard to case, as Windows file paths are. A
                    // refused name is logged and the reply is empty.
                    if (!savefullpath.StartsWith(basefullpath, StringComparison.OrdinalIgnoreCase))
                    {
                        CommonMethod.writeLogo("上传头像文件名无效：", newfilename);
                        return "";
                    }
                    //只保存图片类型（不含可带脚本的svg）
                    string mimetype = MimeMapping.GetMimeMapping(savefullpath);
                    // MimeMapping decides by extension only, not by the file's bytes. .png maps to
                    // image/png and passes, .svg maps to image/svg+xml and is refused, and an
                    // unknown or missing extension maps to application/octet-stream and is
                    // refused.
                    if (!mimetype.StartsWith("image/", StringComparison.OrdinalIgnoreCase) || mimetype.Equals("image/svg+xml", StringComparison.OrdinalIgnoreCase))
                    {
                        CommonMethod.writeLogo("上传头像文件类型无效：", oldfilename);
                        return "";
                    }
                    // Saving happens only after both checks have passed. An existing file with the
                    // same name is replaced.
                    context.Request.Files[0].SaveAs(savefullpath);//文件保存
                }

                // The returned name is the folder plus newfilename as built, without the
                // URL-decoding and ftt1_ removal applied to the saved path. For visitor id V1 and
                // photo.png it is /img/virtorHead/V1.png.
                string savename = virtorHead + newfilename;//客户端图标保存名称:文件夹名+文件名
                // The original name is JSON-escaped while newfileName is inserted as is, giving a
                // one-element JSON array.
                string savestr = "[{\"oldfileName\":\"" + HttpUtility.JavaScriptStringEncode(oldfilename) + "\",\"newfileName\":\"" + savename + "\"}]";

                return savestr;
            }
            catch (Exception error)
            {
                CommonMethod.writeLogo("上传头像发生异常：", error.Message);
                return "";
            }
        }
        #endregion


        #region 获取转外号码名片数据
        /// <summary>
        /// 客户端转外线获名片
        /// </summary>
        /// <param name="context"></param>
        public void getcard(HttpContext context)
        {
            // Returns every row of tbl_card, ordered by card_id, with no enterprise or user
            // filter.
            string str = "select * from tbl_card order by card_id";
            DataTable dt = CommonMethod.GetDataTable(str);
            // Clear discards anything already buffered, and End finishes the request, so nothing
            // after it runs.
            context.Response.Clear();
            context.Response.Write(CommonMethod.DataTableToJson(dt));
            context.Response.End();
        }
        #endregion

        #region 转接号码序列中的序列
        /// <summary>
        /// 客户端转外线序列
        /// </summary>
        /// <param name="context"></param>
        public void getcardnew(HttpContext context)
        {
            // Same pattern as getcard, over tbl_cardnew ordered by id.
            string str = "select * from tbl_cardnew order by id ";
            DataTable dt = CommonMethod.GetDataTable(str);
            context.Response.Clear();
            context.Response.Write(CommonMethod.DataTableToJson(dt));
            context.Response.End();
        }
        #endregion

        #region 转接号码序列中的名字
        /// <summary>
        /// 客户端转外线名称
        /// </summary>
        /// <param name="context"></param>
        public void getcardnew1(HttpContext context)
        {
            // Builds a value/text list. value is each listed entry, and text is the matching
            // user's name when one exists.
            DataTable dt1 = new DataTable();

            dt1.Columns.Add("value");
            dt1.Columns.Add("text");
            string str = "select * from tbl_cardnew order by id ";
            string str1 = "select * from tbl_user ";
            // Both tables are read in full, and users are matched in memory rather than by one
            // query per entry.
            DataTable tcardnew = CommonMethod.GetDataTable(str);
            DataTable tuser = CommonMethod.GetDataTable(str1);
            // The list comes only from the second row of tbl_cardnew, index 1, so the table must
            // hold at least two rows or this throws. Full-width commas are turned into plain ones
            // first, so "a01，a02,a03" splits into a01, a02 and a03.
            string[] cards = tcardnew.Rows[1]["card_name"].ToString().Replace("，", ",").Split(',');

            for (int i = 0; i < cards.Length; i++)
            {
                DataRow dr = dt1.NewRow();
                // The entry is passed through MyCode.iso8859_gb2312 before it is compared with
                // logname in the loaded user rows. The first match supplies the name.
                DataRow[] dr1 = tuser.Select("logname='" + MyCode.iso8859_gb2312(cards[i]) + "'");

                if (dr1.Length > 0)
                {
                    dr["value"] = cards[i];
                    dr["text"] = dr1[0]["name"];
                }
                else
                {
                    // Without a matching user, text repeats the entry itself.
                    dr["value"] = cards[i];
                    dr["text"] = cards[i];
                }

                // Rows follow the order of the comma list, and a repeated entry gives a repeated
                // row.
                dt1.Rows.Add(dr);

            }

            context.Response.Clear();
            context.Response.Write(CommonMethod.DataTableToJson(dt1));
            context.Response.End();
        }


        #endregion


        #region 获取客户数据类别
        /// <summary>
        /// 获取客户数据类别
        /// </summary>
        /// <param name="context"></param>
        public void getvisitortype(HttpContext context)
        {
            string enterid = "";
            if (context.Request["enterid"] != null)
            {
                enterid = context.Request["enterid"].ToString();
            }

            // Types are returned per enterprise in their configured sequence.
            string sql = @"
            select id, enterid, sequence, typename 
            from tbl_visitortype 
            where Enterid = @enterid 
            order by sequence";

            // 解析 enterid，解析失败则为 0
            int enterIdInt;
            // A missing or non-numeric enterid becomes 0 instead of failing, so only the types
            // stored under EnterID 0 come back.
            if (!int.TryParse(enterid ?? "", out enterIdInt))
            {
                enterIdInt = 0;
            }

            MySqlParameter[] mySqlParameters = new MySqlParameter[]
            {
                new MySqlParameter("@enterid", MySqlDbType.Int32){ Value = enterIdInt }
            };

            DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, mySqlParameters);

            context.Response.Clear();
            context.Response.Write(CommonMethod.DataTableToJson(dt));
            context.Response.End();
        }
        #endregion

        #region 获取坐席ID，名称
        /// <summary>
        /// 获取坐席ID，名称
        /// </summary>
        /// <param name="context"></param>
        public void getuser(HttpContext context)
        {
            string enterid = "";
            if (context.Request["enterid"] != null)
            {
                enterid = context.Request["enterid"].ToString();
            }

            // Lists the active users of one enterprise. enterid is bound as text, so a missing
            // value is sent as an empty string.
            string sql = "select Id,logname,`name` from tbl_user where 1=1 and ActiveState=0 and EnterID = @enterid";
            MySqlParameter[] para = { new MySqlParameter("@enterid", MySqlDbType.VarChar){ Value = enterid } };
            DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, para);
            context.Response.Clear();
            context.Response.Write(CommonMethod.DataTableToJson(dt));
            context.Response.End();

        }
        #endregion


        #region 新增保存或修改客户
        /// <summary>
        /// 新增保存或修改客户
        /// </summary>
        /// <param name="context"></param>
        public void savevistor(HttpContext context)
        {
            // Every failure, including a missing request field, ends in the catch. It writes 操作失败:
            // plus the message and also logs it.
            try
            {
                string prompt = "";
                // id "0" means add a new customer, and any other value means update the row with
                // that id. Most fields below are read with ToString on the request value, so each
                // must be present in the request, even if empty.
                string id = context.Request["id"].ToString();
                string visitorid = context.Request["visitorid"].ToString();
                // The name is URL-decoded and then passed through MyCode.ConvertBaseStr. The
                // result is what is stored and what is later copied into tbl_callrecord.
                string name = context.Server.UrlDecode(context.Request["name"].ToString()); //客户名称
                name = MyCode.ConvertBaseStr(name);

                string utf8_name = MyCode.gb2312_iso8859(name);
                string type = context.Request["type1"].ToString();//客户类型
                string sex = MyCode.gb2312_iso8859(context.Request["sex"].ToString());//编辑框中去掉callattribute
                // An empty sex becomes "0". The update path later parses it to an int, while the
                // insert path stores the text.
                if (string.IsNullOrEmpty(sex))
                {
                    sex = "0";
                }

                string ip = context.Request["ip"].ToString();
                string region = context.Server.UrlDecode(context.Request["region"].ToString());
                string company = context.Server.UrlDecode(context.Request["company"].ToString());
                string zhiwu = context.Server.UrlDecode(context.Request["zhiwu"].ToString());//职位
                string phone = context.Request["phone"].ToString();
                string phone1 = context.Request["phone1"].ToString();
                string call = context.Request["call"].ToString();
                string call1 = context.Request["call1"].ToString();
                string fax = context.Request["fax"].ToString();
                string fax1 = context.Server.UrlDecode(context.Request["fax1"].ToString());
                string email = context.Server.UrlDecode(context.Request["email"].ToString());
                string qq = context.Request["qq"].ToString();
                string msn = context.Request["msn"].ToString();
                string postcode = context.Request["postcode"].ToString();
                string industry = context.Server.UrlDecode(context.Request["industry"].ToString());
                string comkind = context.Request["comkind"].ToString();
                string pepqty = context.Request["pepqty"].ToString();
                // An empty head count becomes "0".
                if (pepqty == "") pepqty = "0";
                string custype = context.Request["custype"].ToString();
                // An empty customer type becomes "-1" before either save path runs.
                if (custype == "" || custype == null)
                {
                    custype = "-1";
                }
                string website = context.Server.UrlDecode(context.Request["website"].ToString());
                string address = context.Server.UrlDecode(context.Request["address"].ToString());
                string comaddress = context.Server.UrlDecode(context.Request["comaddress"].ToString());
                string explains = context.Server.UrlDecode(context.Request["explains"].ToString());
                string linkmanproperty = context.Request["linkmanproperty"].ToString();
                // An empty property becomes "0". The rules below treat property 1 or 2 as a shared
                // customer.
                if (!(linkmanproperty.Length > 0)) linkmanproperty = "0";
                string userid = context.Request["userid"].ToString();
                string beforeuserid = context.Request["beforeuserid"].ToString();
                string addtime = context.Request["addtime"].ToString(); 

                string sqlstr = "";
                string save = "1";
                int saveresult = 0;
                int saveresult1 = 0;
                string lastvisitorid = "";
                string logname = "";
                string enterid = "";
                string LinManPower = "";
                string LinManPower2 = "";
                string functions = "";
                string rights = "";
                string name1 = "";
                string poweredname = "";
                string PosName = "";

                if (context.Request["enterid"] != null)
                {
                    enterid = context.Request["enterid"].ToString(); //企业编码
                }
                if (context.Request["logname"] != null)
                {
                    logname = context.Request["logname"].ToString(); //登录名
                }

                //根据Logname及EnterID查询用户权限
                string sqluser = @"
                select *, (select PosName from TBL_Pos where Id = rights) as PosName 
                from tbl_user 
                where 1=1 
                  and ActiveState = 0 
                  and logname = @logname 
                  and EnterID = @enterid";
                MySqlParameter[] paramuser =
                {
                    new MySqlParameter("@logname", MySqlDbType.VarChar){ Value=(logname?.Trim()??"")},
                    new MySqlParameter("@enterid", MySqlDbType.VarChar){ Value=(enterid?.Trim()??"")},
                };

                DataTable dtuser = CommonMethod.GetDataTable_MySqlParameter(sqluser, paramuser);
                // If no active user matches logname and enterid, all rule strings and functions
                // stay empty. The Convert.ToInt32 below then throws and the request ends in the
                // catch.
                if (dtuser != null && dtuser.Rows.Count > 0)
                {
                    // LinManPower is read one character at a time: characters 0, 1, 3, 4, 6, 7 and
                    // 9 are tested below, each only when the string is longer than 10 characters.
                    // LinManPower2 is tested only when it is exactly three characters long.
                    LinManPower = dtuser.Rows[0]["LinManPower"].ToString().Trim();  //新增规则
                    LinManPower2 = dtuser.Rows[0]["LinManPower2"].ToString().Trim();  //编辑规则
                    functions = dtuser.Rows[0]["functions"].ToString().Trim();  //权限
                    rights = dtuser.Rows[0]["rights"].ToString().Trim();  //职位
                    name1 = dtuser.Rows[0]["name"].ToString().Trim();  //姓名
                    PosName = dtuser.Rows[0]["PosName"].ToString().Trim();  //职位名称
                }
                // The avatar field is stored as received, without URL-decoding.
                string avatar = context.Request["avatar"].ToString();

                // Adding and editing both need bit 0x100 of functions, and only the message
                // differs between the two branches. Functions 256 passes; functions 4 is refused.
                if (id != "0")
                {
                    if ((Convert.ToInt32(functions) & 0x100) == 0)
                    {
                        prompt = "你没有编辑的权限";
                        context.Response.Write(prompt);
                        return;
                    }
                }
                else//新增时
                {
                    if ((Convert.ToInt32(functions) & 0x100) == 0)
                    {
                        prompt = "你没有添加的权限";
                        context.Response.Write(prompt);
                        return;
                    }
                }

                //判断客户归属规则
                if (LinManPower.Length > 10 && LinManPower.Substring(0, 1) == "1" && id == "0" && userid.Trim() == logname.Trim())//只允许新增本人
                {
                    // The rules run in this order, and the first one that matches writes its
                    // message and returns. Example: with an 11-character LinManPower starting with
                    // "1", adding a customer whose userid equals the caller's logname is refused
                    // here.
                    prompt = "归属本人禁止添加";
                    context.Response.Write(prompt);
                    return;
                }
                // Editing one's own customer is refused when character 1 is "2", unless the
                // position name contains 管理员. The same exemption applies to the edit rule for
                // other owners.
                if (LinManPower.Length > 10 && LinManPower.Substring(1, 1) == "2" && id != "0" && userid.Trim() == logname.Trim() && PosName.IndexOf("管理员") < 0)//只允许编辑本人
                {
                    prompt = "归属本人禁止编辑";
                    context.Response.Write(prompt);
                    return;
                }
                // LinManPower2 must be exactly three characters long. For example, "110" refuses
                // both adding and editing customers owned by someone else, and the edit refusal is
                // again lifted for 管理员 positions.
                if (LinManPower2.Length == 3 && LinManPower2.Substring(0, 1) == "1" && id == "0" && userid.Trim() != logname.Trim() )//只允许新增他人
                {
                    prompt = "归属它人禁止添加";
                    context.Response.Write(prompt);
                    return;
                }
                if (LinManPower2.Length == 3 && LinManPower2.Substring(1, 1) == "1" && id != "0" && userid.Trim() != logname.Trim() && PosName.IndexOf("管理员") < 0)//只允许编辑他人
                {
                    prompt = "归属它人禁止编辑";
                    context.Response.Write(prompt);
                    return;
                }
                // Character 3 equal to "1" refuses adding a customer with property 1 or 2.
                // Character 4 equal to "2" refuses editing one.
                if (LinManPower.Length > 10 && LinManPower.Substring(3, 1) == "1" && id == "0")//共享客户禁止添加
                {
                    if (linkmanproperty == "1" || linkmanproperty == "2")
                    {
                        prompt = "共享客户禁止添加";
                        context.Response.Write(prompt);
                        return;
                    }
                }
                if (LinManPower.Length > 10 && LinManPower.Substring(4, 1) == "2" && id != "0")//共享客户禁止编辑
                {
                    if (linkmanproperty == "1" || linkmanproperty == "2")
                    {
                        prompt = "共享客户禁止编辑";
                        context.Response.Write(prompt);
                        return;
                    }
                }
                // Userid "0" marks a customer with no assigned agent. Character 6 equal to "1"
                // refuses adding such customers, and character 7 equal to "2" refuses editing
                // them.
                if (LinManPower.Length > 10 && LinManPower.Substring(6, 1) == "1" && id == "0" && userid.Trim() == "0")//只允许新增未定坐席
                {
                    prompt = "未定坐席禁止添加";
                    context.Response.Write(prompt);
                    return;
                }
                if (LinManPower.Length > 10 && LinManPower.Substring(7, 1) == "2" && id != "0" && userid.Trim() == "0")//只允许编辑未定坐席
                {
                    prompt = "未定坐席禁止编辑";
                    context.Response.Write(prompt);
                    return;
                }

                //根据手机号或座机号,服务部电话
                if (id != "0")
                {
                    // Edit path. Ordered by Id descending, so row 0 carries the Kfname of this
                    // visitor's most recent call record.
                    string sql = "select Kfname from tbl_callrecord where Vistorid = @visitorid order by Id desc";
                    MySqlParameter[] mySqlParameters = new MySqlParameter[]
                    {
                        new MySqlParameter("@visitorid", MySqlDbType.VarChar){ Value=(string.IsNullOrWhiteSpace(visitorid) ? "" : visitorid)},
                    };
                    DataTable dtr = CommonMethod.GetDataTable_MySqlParameter(sql, mySqlParameters);

                    sql = @"
                        select `name` 
                        from tbl_vistor 
                        where Vistorid = @visitorid";
                    mySqlParameters = new MySqlParameter[]
                    {
                        new MySqlParameter("@visitorid", MySqlDbType.VarChar){ Value=(string.IsNullOrWhiteSpace(visitorid) ? "" : visitorid)},
                    };
                    DataTable dtt = CommonMethod.GetDataTable_MySqlParameter(sql, mySqlParameters);

                    string oldvistordata = "";
                    if (dtt != null && dtt.Rows.Count > 0)
                    {
                        oldvistordata = dtt.Rows[0]["name"].ToString();
                    }

                    // The save is blocked only when all of these hold: the visitor has call
                    // records, its stored name is empty, LinManPower is long enough with character
                    // 9 equal to "1", and the caller's name differs from the latest Kfname after
                    // both pass through MyCode.iso8859_gb2312.
                    if (dtr != null && dtr.Rows.Count > 0)
                    {
                        if (!(oldvistordata.Length > 0))
                        {
                            if (LinManPower.Length > 10 && MyCode.iso8859_gb2312(name1) != MyCode.iso8859_gb2312(dtr.Rows[0]["Kfname"].ToString()))
                            {
                                if (LinManPower.Substring(9, 1) == "1") save = "0";
                            }
                        }
                    }

                    if (save.Equals("1"))
                    {
                        // The update touches only the given id within the caller's enterprise, so
                        // an id from another enterprise changes nothing. Its affected-row count
                        // goes into saveresult1, which does not change the reply.
                        sqlstr = @"
                                update tbl_Vistor 
                                set `name` = @name,
                                    `type` = @type,
                                    sex = @sex,
                                    ip = @ip,
                                    VistorCity = @VistorCity,
                                    company = @company,
                                    `position` = @position,
                                    Officephone = @Officephone,
                                    Officephone1 = @Officephone1,
                                    Mobilephone = @Mobilephone,
                                    Mobilephone1 = @Mobilephone1,
                                    fax = @fax,
                                    fax1 = @fax1,
                                    email = @email,
                                    qq = @qq,
                                    msn = @msn,
                                    postcode = @postcode,
                                    industry = @industry,
                                    CapitalKind = @CapitalKind,
                                    PeopleQty = @PeopleQty,
                                    CustomerType = @CustomerType,
                                    website = @website,
                                    address = @address,
                                    comaddress = @comaddress,
                                    explains = @explains,
                                    LinkManProperty = @LinkManProperty,
                                    Userid = @Userid,
                                    BeforeUserid = @BeforeUserid,
                                    addtime = @addtime,
                                    avatar = @avatar
                                    where id = @bid 
                                  and enterid = @enterid";

                        //参数数组
                        List<MySqlParameter> insertPara = new List<MySqlParameter>();
                        // Text fields go through MyCode.gb2312_iso8859, except address, which goes
                        // through MyCode.ConvertBaseStr. CustomerType, Userid, addtime and avatar
                        // are stored as received. phone1, call1, fax, qq, msn and postcode are
                        // also URL-decoded first.
                        insertPara.Add(new MySqlParameter("@name", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(name) ?? "") });
                        insertPara.Add(new MySqlParameter("@type", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(type) ?? "") });
                        insertPara.Add(new MySqlParameter("@ip", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(ip) ?? "") });
                        insertPara.Add(new MySqlParameter("@VistorCity", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(region) ?? "") });
                        insertPara.Add(new MySqlParameter("@company", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(company) ?? "") });
                        insertPara.Add(new MySqlParameter("@position", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(zhiwu) ?? "") });
                        insertPara.Add(new MySqlParameter("@Officephone", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(phone) ?? "") });
                        insertPara.Add(new MySqlParameter("@Officephone1", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(phone1)) ?? "") });
                        insertPara.Add(new MySqlParameter("@Mobilephone", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(call) ?? "") });
                        insertPara.Add(new MySqlParameter("@Mobilephone1", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(call1)) ?? "") });
                        insertPara.Add(new MySqlParameter("@fax", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(fax)) ?? "") });
                        insertPara.Add(new MySqlParameter("@fax1", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(fax1) ?? "") });
                        insertPara.Add(new MySqlParameter("@email", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(email) ?? "") });
                        insertPara.Add(new MySqlParameter("@qq", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(qq)) ?? "") });
                        insertPara.Add(new MySqlParameter("@msn", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(msn)) ?? "") });
                        insertPara.Add(new MySqlParameter("@postcode", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(postcode)) ?? "") });
                        insertPara.Add(new MySqlParameter("@industry", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(industry) ?? "") });
                        insertPara.Add(new MySqlParameter("@CapitalKind", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(comkind) ?? "") });
                        insertPara.Add(new MySqlParameter("@PeopleQty", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(pepqty) ?? "") });
                        insertPara.Add(new MySqlParameter("@CustomerType", MySqlDbType.VarChar) { Value = (custype ?? "") });
                        insertPara.Add(new MySqlParameter("@website", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(website) ?? "") });
                        insertPara.Add(new MySqlParameter("@address", MySqlDbType.VarChar) { Value = (MyCode.ConvertBaseStr(address) ?? "") });
                        insertPara.Add(new MySqlParameter("@comaddress", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(comaddress) ?? "") });
                        insertPara.Add(new MySqlParameter("@explains", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(explains) ?? "") });
                        insertPara.Add(new MySqlParameter("@Userid", MySqlDbType.VarChar) { Value = (userid ?? "") });
                        insertPara.Add(new MySqlParameter("@BeforeUserid", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(beforeuserid) ?? "") });
                        insertPara.Add(new MySqlParameter("@addtime", MySqlDbType.VarChar) { Value = (addtime ?? "") });
                        insertPara.Add(new MySqlParameter("@avatar", MySqlDbType.VarChar) { Value = (avatar ?? "") });
                        // sex, linkmanproperty and id are parsed to integers, and text that does
                        // not parse becomes 0. An id such as "abc" therefore updates no row.
                        int sex_int = 0;
                        int.TryParse(sex, out sex_int);
                        insertPara.Add(new MySqlParameter("@sex", MySqlDbType.Int32) { Value = sex_int });
                        int linkmanproperty_int = 0;
                        int.TryParse(linkmanproperty, out linkmanproperty_int);
                        insertPara.Add(new MySqlParameter("@LinkManProperty", MySqlDbType.Int32) { Value = linkmanproperty_int });
                        int bid = 0;
                        int.TryParse(id, out bid);
                        insertPara.Add(new MySqlParameter("@bid", MySqlDbType.Int32) { Value = bid });
                        // This @enterid is built from the raw string, so its database type is
                        // inferred from that value.
                        insertPara.Add(new MySqlParameter("@enterid", enterid));
                        MySqlParameter[] para = insertPara.ToArray();
                        saveresult1 += MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sqlstr, para);
                    }
                }
                else
                {
                    // Add path. The new visitor id comes from funsub.GetVisitID and is the one
                    // returned in the success message.
                    visitorid = funsub.GetVisitID();//生成visitorid 
                    if (custype == "") custype = "0";

                    //根据手机号或座机号,服务部电话
                    string sql = @"
                    select Id, Kfname, phone 
                    from tbl_callrecord 
                    where phone in (@call, @call1, @phone, @phone1)";
                    // Finds call records whose phone equals any of the four submitted numbers, so
                    // each number can be checked against the agent recorded for it.
                    MySqlParameter[] mySqlParameters = new MySqlParameter[]
                    {
                        new MySqlParameter("@call", MySqlDbType.VarChar){ Value=call??""},
                        new MySqlParameter("@call1", MySqlDbType.VarChar){ Value=call1??""},
                        new MySqlParameter("@phone", MySqlDbType.VarChar){ Value=phone??""},
                        new MySqlParameter("@phone1", MySqlDbType.VarChar){ Value=phone1??""},
                    };
                    DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, mySqlParameters);

                    //座机号与坐席不一致不允许操作
                    if (dt.Select(string.Format("phone='{0}'", phone), "Id desc").Length > 0)
                    {
                        // For each number, the Kfname of the newest matching record (highest Id)
                        // is compared with the caller's name as stored. A mismatch, with
                        // LinManPower character 9 equal to "1", blocks the save. Unlike the edit
                        // path, neither name goes through an encoding conversion here.
                        if (dt.Select(string.Format("phone='{0}'", phone), "Id desc")[0]["Kfname"].ToString() != name1 && LinManPower.Length > 10)
                        {
                            if (LinManPower.Substring(9, 1) == "1") save = "0";
                        }
                    }
                    if (dt.Select(string.Format("phone='{0}'", phone1), "Id desc").Length > 0)
                    {
                        if (dt.Select(string.Format("phone='{0}'", phone1), "Id desc")[0]["Kfname"].ToString() != name1 && LinManPower.Length > 10)
                        {
                            if (LinManPower.Substring(9, 1) == "1") save = "0";
                        }
                    }

                    // The mobile numbers call and call1 get the same test as the office numbers
                    // above. Once save is "0", a later number cannot set it back.
                    if (dt.Select(string.Format("phone='{0}'", call), "Id desc").Length > 0)
                    {
                        if (dt.Select(string.Format("phone='{0}'", call), "Id desc")[0]["Kfname"].ToString() != name1 && LinManPower.Length > 10)
                        {
                            if (LinManPower.Substring(9, 1) == "1") save = "0";
                        }
                    }
                    if (dt.Select(string.Format("phone='{0}'", call1), "Id desc").Length > 0)
                    {
                        if (dt.Select(string.Format("phone='{0}'", call1), "Id desc")[0]["Kfname"].ToString() != name1 && LinManPower.Length > 10)
                        {
                            if (LinManPower.Substring(9, 1) == "1") save = "0";
                        }
                    }
                    if (save.Equals("1"))
                    {
                        //新增保存insert into 
                        sqlstr = @"
                        insert into tbl_Vistor(
                            EnterID, type, name, sex, vistorID, ip, VistorCity, company, position,
                            Officephone, Officephone1, Mobilephone, Mobilephone1, fax, fax1, email,
                            qq, msn, Postcode, industry, CapitalKind, PeopleQty, CustomerType, website,
                            Address, ComAddress, explains, LinkManProperty, Userid, addtime, BeforeUserid, avatar
                        ) values (
                            @EnterID, @type, @name, @sex, @vistorID, @ip, @VistorCity, @company, @position,
                            @Officephone, @Officephone1, @Mobilephone, @Mobilephone1, @fax, @fax1, @email,
                            @qq, @msn, @Postcode, @industry, @CapitalKind, @PeopleQty, @CustomerType, @website,
                            @Address, @ComAddress, @explains, @LinkManProperty, @Userid, @addtime, @BeforeUserid, @avatar
                        )";

                        //参数数组
                        List<MySqlParameter> insertPara = new List<MySqlParameter>();
                        // The insert fills every column from the request and the generated visitor
                        // id. Unlike the update, sex and LinkManProperty are bound as text here.
                        insertPara.Add(new MySqlParameter("@EnterID", MySqlDbType.VarChar) { Value = enterid });
                        insertPara.Add(new MySqlParameter("@sex", MySqlDbType.VarChar) { Value = sex });
                        insertPara.Add(new MySqlParameter("@LinkManProperty", MySqlDbType.VarChar) { Value = MyCode.gb2312_iso8859(linkmanproperty) });
                        insertPara.Add(new MySqlParameter("@type", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(type) ?? "") });
                        insertPara.Add(new MySqlParameter("@name", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(name) ?? "") });
                        insertPara.Add(new MySqlParameter("@vistorID", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(visitorid) ?? "") });
                        insertPara.Add(new MySqlParameter("@ip", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(ip) ?? "") });
                        insertPara.Add(new MySqlParameter("@VistorCity", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(region) ?? "") });
                        insertPara.Add(new MySqlParameter("@company", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(company) ?? "") });
                        insertPara.Add(new MySqlParameter("@position", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(zhiwu) ?? "") });
                        insertPara.Add(new MySqlParameter("@Officephone", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(phone) ?? "") });
                        insertPara.Add(new MySqlParameter("@Officephone1", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(phone1)) ?? "") });
                        insertPara.Add(new MySqlParameter("@Mobilephone", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(call) ?? "") });
                        insertPara.Add(new MySqlParameter("@Mobilephone1", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(call1)) ?? "") });
                        insertPara.Add(new MySqlParameter("@fax", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(fax)) ?? "") });
                        insertPara.Add(new MySqlParameter("@fax1", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(fax1) ?? "") });
                        insertPara.Add(new MySqlParameter("@email", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(email) ?? "") });
                        insertPara.Add(new MySqlParameter("@qq", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(qq)) ?? "") });
                        insertPara.Add(new MySqlParameter("@msn", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(msn)) ?? "") });
                        insertPara.Add(new MySqlParameter("@Postcode", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(context.Server.UrlDecode(postcode)) ?? "") });
                        insertPara.Add(new MySqlParameter("@industry", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(industry) ?? "") });
                        insertPara.Add(new MySqlParameter("@CapitalKind", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(comkind) ?? "") });
                        insertPara.Add(new MySqlParameter("@PeopleQty", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(pepqty) ?? "") });
                        insertPara.Add(new MySqlParameter("@CustomerType", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(custype) ?? "") });
                        insertPara.Add(new MySqlParameter("@website", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(website) ?? "") });
                        insertPara.Add(new MySqlParameter("@Address", MySqlDbType.VarChar) { Value = (MyCode.ConvertBaseStr(address) ?? "") });
                        insertPara.Add(new MySqlParameter("@ComAddress", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(comaddress) ?? "") });
                        insertPara.Add(new MySqlParameter("@explains", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(explains) ?? "") });
                        insertPara.Add(new MySqlParameter("@Userid", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(userid) ?? "") });
                        insertPara.Add(new MySqlParameter("@addtime", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(addtime) ?? "") });
                        insertPara.Add(new MySqlParameter("@BeforeUserid", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(beforeuserid) ?? "") });
                        insertPara.Add(new MySqlParameter("@avatar", MySqlDbType.VarChar) { Value = (MyCode.gb2312_iso8859(avatar) ?? "") });
                        MySqlParameter[] para = insertPara.ToArray();
                        // saveresult holds the inserted row count, which decides between the add
                        // success and failure messages. lastvisitorid keeps the generated id for
                        // the reply.
                        saveresult = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sqlstr, para);

                        //本次新增的visitorid
                        lastvisitorid = visitorid;
                    }
                }

                //修改同步更新tbl_callrecord
                if (save.Equals("1"))
                {
                    // After any allowed save, the customer name is copied into khname of that
                    // visitor's call records within the enterprise. Only rows whose vistorid
                    // matches change.
                    string sql = @"
                    update tbl_callrecord 
                    set khname = @khname 
                    where vistorid = @visitorid 
                      and EnterID = @enterid";
                    // Uses the same name conversion as the tbl_Vistor write, so khname matches the
                    // stored customer name.
                    string khname = MyCode.gb2312_iso8859(name) ?? "";
                    string visitoridtemp = visitorid ?? "";
                    MySqlParameter[] para = new MySqlParameter[]
                    {
                        new MySqlParameter("@khname", MySqlDbType.VarChar){ Value = khname },
                        new MySqlParameter("@visitorid", MySqlDbType.VarChar){ Value = visitoridtemp },
                        new MySqlParameter("@enterid", MySqlDbType.VarChar){ Value = enterid }
                    };
                    saveresult1 += MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql, para);
                }

                context.Response.Clear();
                // A blocked save reports this same message for adds and edits.
                if (save.Equals("0"))
                {
                    prompt = "新增联系人仅可以添加本人的";
                }
                if (!(prompt.Length > 0))
                {
                    // An add replies 添加成功, followed by the new id, for example 添加成功,V1001, or 添加失败
                    // when no row was inserted. An edit that reaches this point always replies
                    // 保存成功.
                    if (id == "0")
                    {
                        if (saveresult > 0)
                        {
                            prompt = "添加成功," + lastvisitorid;
                        }
                        else
                        {
                            prompt = "添加失败";
                        }
                    }
                    else
                    {
                        prompt = "保存成功";
                    }
                }

                context.Response.Write(prompt);
            }
            catch (Exception ex)
            {
                // The exception message goes to the client as well as to the log.
                context.Response.Write("操作失败:" + ex.Message);
                funsub.writeLogo("visitor_list：", ex.Message);
            }
        }

        #endregion

        #region 获取客户详细信息
        /// <summary>
        /// 获取客户详细信息
        /// </summary>
        /// <param name="context"></param>
        public void getvistorByid(HttpContext context)
        {
            string Id = "";
            string visitorid = "";
            if (context.Request["id"] != null)
            {
                Id = context.Request["id"].ToString();
            }
            if (context.Request["visitorid"] != null)
            {
                visitorid = context.Request["visitorid"].ToString();
            }

            // The row comes back only if it belongs to the enterprise of the active user named by
            // logname. With an unknown logname the subquery yields NULL, and no row matches.
            string sql = @"
                select id,EnterID,type,name,sex,vistorID,ip,VistorCity,company,position,
                       Officephone,Officephone1,Mobilephone,Mobilephone1,fax,fax1,email,
                       qq,msn,Postcode,industry,CapitalKind,PeopleQty,CustomerType,website,
                       Address,ComAddress,explains,LinkManProperty,Userid,addtime,BeforeUserid,
                       avatar,IFNULL(OriginalAccount,'') as OriginalAccount,
                       IFNULL(FinancingRemark,'') as FinancingRemark,
                       IFNULL(FinalPrice,0) as FinalPrice 
                from tbl_Vistor 
                where id = @id 
                  and EnterID = (select EnterID from tbl_user where ActiveState = 0 and logname = @logname)";
            // id is bound as text, and MySQL compares it with the numeric id column.
            MySqlParameter[] para = new MySqlParameter[]
            {
                new MySqlParameter("@id", MySqlDbType.VarChar){ Value = Id },
                new MySqlParameter("@logname", MySqlDbType.VarChar){ Value = (context.Request["logname"] ?? "").Trim() },
            };
            DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, para);

            // Unlike the card actions, this response is neither cleared nor ended.
            context.Response.Write(CommonMethod.DataTableToJson(dt));
        }
        #endregion

        #region 删除客户
        /// <summary>
        /// 删除客户
        /// </summary>
        /// <param name="context"></param>
        public void deletevistor(HttpContext context)
        {
            string id = "";
            string visitorid = "";
            string logname = "";
            string enterid = "";
            string LinManPower = "";
            string LinManPower2 = "";
            string functions = "";
            string rights = "";
            string name = "";
            string PosName = "";

            if (context.Request["id"] != null)
            {
                id = context.Request["id"].ToString();
            }

            if (context.Request["visitorid"] != null)
            {
                visitorid = context.Request["visitorid"].ToString();
            }
            if (context.Request["logname"] != null)
            {
                logname = context.Request["logname"].ToString();
            }
            if (context.Request["enterid"] != null)
            {
                enterid = context.Request["enterid"].ToString();
            }

            //根据Logname及EnterID查询用户权限
            string sqluser = @"
                select *, (select PosName from TBL_Pos where Id = rights) as PosName 
                from tbl_user 
                where 1=1 
                  and ActiveState = 0 
                  and logname = @logname 
                  and EnterID = @enterid";
            MySqlParameter[] paramuser =
            {
                new MySqlParameter("@logname", MySqlDbType.VarChar){ Value=(logname?.Trim()??"")},
                new MySqlParameter("@enterid", MySqlDbType.VarChar){ Value=(enterid?.Trim()??"")},
            };
            DataTable dtuser = CommonMethod.GetDataTable_MySqlParameter(sqluser, paramuser);
            // The caller must be an active user of the given enterprise; otherwise the reply is
            // 删除失败! and nothing else runs.
            if (dtuser != null && dtuser.Rows.Count > 0)
            {
                LinManPower = dtuser.Rows[0]["LinManPower"].ToString().Trim();  //新增规则
                LinManPower2 = dtuser.Rows[0]["LinManPower2"].ToString().Trim();  //编辑规则
                functions = dtuser.Rows[0]["functions"].ToString().Trim();  //权限
                rights = dtuser.Rows[0]["rights"].ToString().Trim();  //职位
                name = dtuser.Rows[0]["name"].ToString().Trim();  //姓名
                PosName = dtuser.Rows[0]["PosName"].ToString().Trim();  //职位名称
            }
            else
            {
                context.Response.Write("删除失败!"); //logname 不属该企业
                return;
            }


            //判断客户归属规则
            string str = "select * from tbl_Vistor where id = @id";
            MySqlParameter[] param =
            {
                new MySqlParameter("@id",id)
            };
            // The rules are checked against the stored customer row. If no row has this id, every
            // rule is skipped, and the delete below affects nothing.
            DataTable dtvisitor = CommonMethod.GetDataTable_MySqlParameter(str, param);
            if (dtvisitor != null && dtvisitor.Rows.Count > 0)
            {
                // The delete rules test LinManPower characters 2, 5 and 8 for the value "3", and
                // only when the string is longer than 10. A shorter string gives an empty string,
                // so no rule fires.
                string strpower = (LinManPower == null ? "" : LinManPower);
                // Deleting one's own customer is refused when character 2 is "3". Every delete
                // rule is lifted when the position name contains 管理员.
                if (dtvisitor.Rows[0]["Userid"].ToString() == logname && (strpower.Length > 10 ? strpower.Substring(2, 1) : "") == "3" && PosName.IndexOf("管理员") < 0)//只允许删除本人
                {
                    context.Response.Write("归属本人禁止删除!");
                    return;
                }

                // Shared customers have property 1 or 2, and character 5 equal to "3" refuses
                // deleting them.
                if ((dtvisitor.Rows[0]["LinkManProperty"].ToString() == "1" || dtvisitor.Rows[0]["LinkManProperty"].ToString() == "2") && PosName.IndexOf("管理员") < 0)//共享客户
                {
                    if ((strpower.Length > 10 ? strpower.Substring(5, 1) : "") == "3")
                    {
                        context.Response.Write("共享客户禁止删除!");
                        return;
                    }
                }

                if (dtvisitor.Rows[0]["Userid"].ToString().Equals("0") && (strpower.Length > 10 ? strpower.Substring(8, 1) : "") == "3" && PosName.IndexOf("管理员") < 0)//只允许未定坐席
                {
                    context.Response.Write("未定坐席禁止删除!");
                    return;
                }

                // LinManPower2 only needs more than two characters here, where savevistor requires
                // exactly three. Its character 2 equal to "1" refuses deleting another owner's
                // customer.
                if (dtvisitor.Rows[0]["Userid"].ToString() != logname && (LinManPower2.Length > 2 ? LinManPower2.Substring(2, 1) : "") == "1" && PosName.IndexOf("管理员") < 0 )//只允许删除他人
                {
                    context.Response.Write("归属他人人禁止删除!");
                    return;
                }
            }

            //删除客户（仅本企业）
            string strsql = "delete from tbl_Vistor where id = @id and EnterID = @enterid";
            // The rule lookup above uses the id alone, but the delete also requires the caller's
            // enterid, so a row of another enterprise is never removed.
            MySqlParameter[] param2 =
            {
                new MySqlParameter("@id",id),
                new MySqlParameter("@enterid", MySqlDbType.VarChar){ Value=(enterid?.Trim()??"")}
            };
            int i = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, strsql, param2);

            // Only the affected-row count decides the reply.
            if (i > 0)
            {
                context.Response.Write("删除成功!");
            }
            else
            {
                context.Response.Write("删除失败!");
            }
        }

        /// <summary>
        /// 获取角色管理RolManage权限
        /// </summary>
        /// <param name="roleID">角色ID</param>
        /// <param name="functionID">功能ID</param>
        /// <param name="enterID">企业ID</param>
        /// <returns>权限字符串</returns>
        public string GetRolePermision(string roleID, string functionID, string enterID)
        {
            // Any failure, including a roleID with no row, leaves the result empty because the
            // catch resets it.
            string rightStr = "";
            DataSet ds = null;
            try
            {
                //获取角色对应功能集合
                string rolekey = "RoleRight_" + enterID;
                // Each enterprise's tbl_pos rows are loaded once and kept in the application cache
                // under RoleRight_ plus the enterprise id. Changes to tbl_pos are not seen while
                // that cache entry remains.
                if (HttpRuntime.Cache[rolekey] == null)
                {
                    string sqlStr = "select id,kfright,haveoa from tbl_pos where enterid=@enterid";
                    MySqlParameter[] posPara =
                    {
                        new MySqlParameter("@enterid", MySqlDbType.VarChar){ Value = (enterID ?? "") }
                    };
                    DataSet tempds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlStr, posPara);
                    // A null query result is not cached, so the next call runs the query again.
                    if (tempds != null)
                        HttpRuntime.Cache[rolekey] = tempds;
                }
                ds = (DataSet)HttpRuntime.Cache[rolekey];
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // Only the first row with this id is used. roleID is inserted into the filter
                    // text, so it must be a number.
                    DataRow[] drs = ds.Tables[0].Select("id =" + roleID);
                    // A comma is added in front here, and another at the end in the search, so
                    // only whole entries match. For example, kfright "101,205,3" becomes
                    // ",101,205,3", and the search runs on ",101,205,3,".
                    string kfright = "," + drs[0]["kfright"].ToString();

                    // For functionID 205 the match is at index 4, and Substring(5, 3) gives "205".
                    // For functionID 3 the match is at index 8, so Substring(9, 3) runs past the
                    // end, throws, and gives an empty result.
                    int i = (kfright + ",").IndexOf("," + functionID + ",");
                    if (i >= 0) rightStr = kfright.Substring(i + 1, 3);
                }
            }
            catch (Exception)
            {
                rightStr = "";
            }
            finally
            {
                // Clearing ds drops only this local reference; the DataSet stays in the cache.
                ds = null;
            }
            return rightStr;
        }
        #endregion

        #region 外呼获取名片
        /// <summary>
        /// 外呼voip获取名片
        /// []: 参数错误，如 logname 不存在/空
        /// [{}]: 获取成功
        /// </summary>
        /// <param name="context"></param>
        public void getvistorByvisitorid(HttpContext context)
        {
            // Starts as an empty JSON array, which is the reply whenever anything throws.
            string strJson = "[]";
            string visitorid = "";
            string logname = "";
            string functions = "";
            string show_no_phonenumber = "0";
            try
            {
                if (context.Request["visitorid"] != null)
                {
                     visitorid = context.Request["visitorid"].ToString();
                }
                // logname is required here. A missing value makes ToString throw, and an unknown
                // user leaves functions empty so Convert.ToInt32 throws. Both cases end with the
                // empty array.
                logname = context.Request["logname"].ToString();
                string str1 = "select * from tbl_user a where a.activestate=0 and a.logname = @logname";
                MySqlParameter[] param =
                {
                    new MySqlParameter("@logname",logname.Trim())
                };
                DataTable dtuser = CommonMethod.GetDataTable_MySqlParameter(str1, param);
                if (dtuser != null && dtuser.Rows.Count > 0)
                {

                    functions = Convert.ToString(dtuser.Rows[0]["functions"]); //权限

                }

                // As in the contact list, bit 0x4 of functions becomes a literal 1 or 0 column in
                // the query.
                if ((Convert.ToInt32(functions) & 0x4) > 0)
                {
                    show_no_phonenumber = "1";
                }
                else
                {
                    show_no_phonenumber = "0";
                }

                // Returns at most one row: the newest customer (highest id) with this visitor id.
                // The agent name comes from tbl_user by the stored Userid, and an empty or "0"
                // Userid is reported as 未定坐席. Mobilephonet and Officephonet fall back to the
                // second number when the first is empty.
                string sql = @"
                    select 
                        vistorid,id,EnterID,type,
                        IFNULL(name,'') as khname,
                        IFNULL(VistorCity,'') as Kharea,
                        IFNULL(company,'') as Company,
                        IFNULL(Officephone,'') as Officephone,
                        IFNULL(Officephone1,'') as Officephone1,
                        IFNULL(Mobilephone,'') as Mobilephone,
                        IFNULL(Mobilephone1,'') as Mobilephone1,
                        CustomerType,addtime,BeforeUserid,avatar,
                        CASE IFNULL(Userid,'')  
                            WHEN '' THEN '未定坐席' 
                            WHEN '0' THEN '未定坐席' 
                            ELSE(select `name` from tbl_user where logname = Userid)  
                        END as Kfname,
                        " + show_no_phonenumber + @" as 'show_no_phonenumber',
                        CASE IFNULL(Mobilephone,'')  
                            WHEN '' THEN IFNULL(Mobilephone1,'')  
                            ELSE IFNULL(Mobilephone,'') 
                        END Mobilephonet,
                        CASE IFNULL(Officephone,'') 
                            WHEN '' THEN IFNULL(Officephone1,'')  
                            ELSE IFNULL(Officephone,'') 
                        END Officephonet  
                    from tbl_Vistor 
                    where VistorId = @visitorid 
                    order by id desc limit 0,1";
                MySqlParameter[] para = new MySqlParameter[]
                {
                    new MySqlParameter("@visitorid",visitorid)
                };
                DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, para);

                // Serialised with DataTableToJsonWithJsonNet, while the list actions use
                // DataTableToJson.
                strJson = CommonMethod.DataTableToJsonWithJsonNet(dt);
            }
            catch (Exception e)
            {
                CommonMethod.writeLogo("客户端获取tbl_Vistor数据发生异常:", e.Message);
            }


            context.Response.Write( strJson );
        }
        #endregion

        #region 外呼获取接听分类
        /// <summary>
        /// 客户端获取接听分类 
        /// [] : 参数错误，如 chanel, logname 入参不存在或为空
        /// [{}] : 有数据 
        /// </summary>
        /// <param name="context"></param>
        public void getcall_statusBychanel(HttpContext context)
        {
            // Starts as an empty JSON array, which is the reply whenever anything throws.
            string strJson = "[]";
            string chanel = "";
            string logname = "";
            string functions = "";
            string show_no_phonenumber = "0";
            try
            {
                if (context.Request["chanel"] != null)
                {
                    chanel = context.Request["chanel"].ToString();
                }
                if (context.Request["logname"] != null)
                {
                    logname = context.Request["logname"].ToString();
                }
                // A missing logname is bound as an empty string, finds no user, and leaves
                // functions empty. Convert.ToInt32 below then throws and the reply stays [].
                string str1 = "select * from tbl_user a where a.activestate=0 and a.logname = @logname";
                MySqlParameter[] param =
                {
                    new MySqlParameter("@logname",logname.Trim())
                };
                DataTable dtuser = CommonMethod.GetDataTable_MySqlParameter(str1, param);
                if (dtuser != null && dtuser.Rows.Count > 0)
                {

                    functions = Convert.ToString(dtuser.Rows[0]["functions"]); //权限

                }

                if ((Convert.ToInt32(functions) & 0x4) > 0)
                {
                    show_no_phonenumber = "1";
                }
                else
                {
                    show_no_phonenumber = "0";
                }

                // Reads the call_status rows whose no equals the channel. Their five calltype
                // columns hold category names that are rewritten below.
                string sql = @"
                    select 
                        IFNULL(Remark,'') as remark,
                        IFNULL(calltype1,'') as calltype1,
                        IFNULL(calltype2,'') as calltype2,
                        IFNULL(calltype3,'') as calltype3,
                        IFNULL(calltype4,'') as calltype4,
                        IFNULL(calltype5,'') as calltype5,
                        IFNULL(Phone,'') as Phone,
                        " + show_no_phonenumber + @" as 'show_no_phonenumber' 
                    from call_status 
                    where no = @chanel";
                MySqlParameter[] para = new MySqlParameter[]
                {
                    new MySqlParameter("@chanel",chanel)
                };
                DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, para);

                //获取分类联动设置
                String unionset = "0";
                // The first row of tbl_callinset decides the mode. Without such a row, the
                // unlinked mode "0" applies.
                String unionstr = "select calltypeunion from tbl_callinset limit 0,1 ";
                DataTable uniondt = CommonMethod.GetDataTable(MyCode.gb2312_iso8859(unionstr));
                if (uniondt != null && uniondt.Rows.Count > 0)
                {
                    unionset = uniondt.Rows[0]["calltypeunion"].ToString();                    
                }

                //根据分类联动从数据库取数据
                string str2 = "select id,EnterId, calltype,calltypelevel,uppercalltypeid,uniontype,sequence from tbl_calltype";
                // All categories are loaded once and searched in memory for each call_status row.
                DataTable dtcalltype = CommonMethod.GetDataTable(MyCode.gb2312_iso8859(str2));

                foreach (DataRow dr1 in dt.Rows)
                {
                    // Results go into these locals and are written back only after all five
                    // lookups. Each lookup reads the original name from the same row, and a name
                    // with no matching category becomes an empty string.
                    String calltypenamestr1= "" ;
                    String calltypenamestr2 = "";
                    String calltypenamestr3 = "";
                    String calltypenamestr4 = "";
                    String calltypenamestr5 = "";

                    //联动分类的顺序是前面的输入后台才校验后面的值有关
                    String uppercalltypeidstr1 = "0";
                    // Each level's parent id starts at "0". When a level finds no match, the next
                    // level searches under parent 0.
                    String uppercalltypeidstr2 = "0";
                    String uppercalltypeidstr3 = "0";
                    String uppercalltypeidstr4 = "0";

                    // Linked mode walks a chain: level 1 must have parent 0, and each deeper level
                    // must name the id found one level up. Example: calltype1 Sales with id 12
                    // becomes "12-Sales". calltype2 Refund is then searched with uppercalltypeid
                    // 12 and, having id 30, becomes "30-Refund".
                    if (unionset == "1")
                    {
                        DataRow[] dr11 = dtcalltype.Select("calltypelevel=1 and uniontype=1 and uppercalltypeid=0 and calltype='" + dr1["calltype1"].ToString() + "'");
                        if (dr11.Length > 0)
                        {
                            calltypenamestr1 = dr11[0]["id"].ToString() + "-" + dr1["calltype1"].ToString();
                            uppercalltypeidstr1 = dr11[0]["id"].ToString();
                        }

                        DataRow[] dr22 = dtcalltype.Select("calltypelevel=2 and uniontype=1 and uppercalltypeid=" + uppercalltypeidstr1 + " and calltype='" + dr1["calltype2"].ToString() + "'");
                        if (dr22.Length > 0)
                        {
                            calltypenamestr2 = dr22[0]["id"].ToString() + "-" + dr1["calltype2"].ToString();
                            uppercalltypeidstr2 = dr22[0]["id"].ToString();
                        }

                        DataRow[] dr33 = dtcalltype.Select("calltypelevel=3 and uniontype=1 and uppercalltypeid=" + uppercalltypeidstr2 + " and calltype='" + dr1["calltype3"].ToString() + "'");
                        if (dr33.Length > 0)
                        {
                            calltypenamestr3 = dr33[0]["id"].ToString() + "-" + dr1["calltype3"].ToString();
                            uppercalltypeidstr3 = dr33[0]["id"].ToString();
                        }

                        DataRow[] dr44 = dtcalltype.Select("calltypelevel=4 and uniontype=1 and uppercalltypeid=" + uppercalltypeidstr3 + " and calltype='" + dr1["calltype4"].ToString() + "'");
                        if (dr44.Length > 0)
                        {
                            calltypenamestr4 = dr44[0]["id"].ToString() + "-" + dr1["calltype4"].ToString();
                            uppercalltypeidstr4 = dr44[0]["id"].ToString();
                        }

                        DataRow[] dr55 = dtcalltype.Select("calltypelevel=5 and uniontype=1 and uppercalltypeid=" + uppercalltypeidstr4 + " and calltype='" + dr1["calltype5"].ToString() + "'");
                        if (dr55.Length > 0)
                        {
                            calltypenamestr5 = dr55[0]["id"].ToString() + "-" + dr1["calltype5"].ToString();
                        }
                    }
                    else
                    {
                        // Unlinked mode matches each level by level and name alone, among
                        // categories with uniontype 0, and ignores parents. The first match
                        // supplies the id.
                        DataRow[] dr11 = dtcalltype.Select("calltypelevel=1 and uniontype=0  and calltype='" + dr1["calltype1"].ToString() + "'");
                        if (dr11.Length > 0)
                        {
                            calltypenamestr1 = dr11[0]["id"].ToString() + "-" + dr1["calltype1"].ToString();
                        }

                        DataRow[] dr22 = dtcalltype.Select("calltypelevel=2 and uniontype=0  and calltype='" + dr1["calltype2"].ToString() + "'");
                        if (dr22.Length > 0)
                        {
                            calltypenamestr2 = dr22[0]["id"].ToString() + "-" + dr1["calltype2"].ToString();
                        }

                        DataRow[] dr33 = dtcalltype.Select("calltypelevel=3 and uniontype=0  and calltype='" + dr1["calltype3"].ToString() + "'");
                        if (dr33.Length > 0)
                        {
                            calltypenamestr3 = dr33[0]["id"].ToString() + "-" + dr1["calltype3"].ToString();
                        }

                        DataRow[] dr44 = dtcalltype.Select("calltypelevel=4 and uniontype=0  and calltype='" + dr1["calltype4"].ToString() + "'");
                        if (dr44.Length > 0)
                        {
                            calltypenamestr4 = dr44[0]["id"].ToString() + "-" + dr1["calltype4"].ToString();
                        }

                        DataRow[] dr55 = dtcalltype.Select("calltypelevel=5 and uniontype=0  and calltype='" + dr1["calltype5"].ToString() + "'");
                        if (dr55.Length > 0)
                        {
                            calltypenamestr5 = dr55[0]["id"].ToString() + "-" + dr1["calltype5"].ToString();
                        }
                    }
                     
                    //只返回类型ID与名称 
                    dr1["calltype1"] = calltypenamestr1;
                    dr1["calltype2"] = calltypenamestr2;
                    dr1["calltype3"] = calltypenamestr3;
                    dr1["calltype4"] = calltypenamestr4;
                    dr1["calltype5"] = calltypenamestr5;

                }

                //保存以前的修改
                dt.AcceptChanges();
                // AcceptChanges marks the edited rows as unchanged, and the JSON carries the
                // rewritten id-name values.
                strJson = CommonMethod.DataTableToJsonWithJsonNet(dt);
            }
            catch (Exception e)
            {
                CommonMethod.writeLogo("客户端获取call_status数据发生异常:", e.Message);
            }

            context.Response.Write(strJson);

        }
        #endregion

        #region 继承接口属性和方法

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request rather than
        /// pooling one.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        #endregion

    }
}
