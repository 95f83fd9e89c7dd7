/*
 * Handles CRM contact requests, choosing the operation from the "type" query value. The operations
 * are: list contacts filtered by the caller's position and department, upload an avatar image,
 * return lookup tables as JSON, and save, fetch or delete one visitor record. Every method reads
 * its inputs from the request, runs SQL through CommonMethod or MyEnum.DBDB, and writes its result
 * into the response. Nothing is shared between methods except SqlText, which escapes values placed
 * inside quoted SQL literals. Saving and deleting first look up the calling user by logname and
 * enterid, and single characters of that user's LinManPower string can block the write.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.IO;
using MySql.Data.MySqlClient;

namespace ALVENEX.handle
{
    public class crmperson : IHttpHandler
    {

        /// <summary>
        /// A request without a "type" query value makes ToString throw on null, because QueryString
        /// returns null for a missing key. An unknown type writes nothing, so the response body
        /// stays empty. getCRMpeoplelist and addcrmavatar return their text to be written here,
        /// while the other operations write the response themselves.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string type = context.Request.QueryString["type"].ToString();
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
            }
        }

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET create a new handler instance for every request.
                return false;
            }
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value can sit inside a single-quoted MySQL
        /// literal; for example O'B\x becomes O''B\\x. A null value gives an empty string. This
        /// escaping only protects values that are placed between quotes.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        #region 获取联系人列表
        /// <summary>
        /// Builds a JSON list of up to 1000 contacts for one enterprise. Which contacts appear
        /// depends on the caller's position name, the caller's department and one bit of the
        /// caller's functions column, all taken from the caller's active tbl_user row.
        /// </summary>
        public string getCRMpeoplelist(HttpContext context)
        {
            string enterid = "";
            string logname = "";

            if (context.Request["enterid"] != null) {
                enterid = context.Request["enterid"].ToString();
            }

            if (context.Request["logname"] != null)
            {
                logname = context.Request["logname"].ToString();
            }
            string Station = "";
            string department = "";
            // The subquery turns the user's rights value into a position name from TBL_Pos. That
            // name decides the filtering below. If no active user matches, Station and department
            // stay empty and no position filter applies.
            string sql = "select *,(select PosName from TBL_Pos where Id=rights) as PosName from tbl_user a where a.activestate=0 and a.logname='" + SqlText(logname.Trim()) + "'";
            DataTable dtuser = CommonMethod.GetDataTable(sql);
            if (dtuser != null && dtuser.Rows.Count > 0)
            {
                Station = Convert.ToString(dtuser.Rows[0]["posname"]);
                department = Convert.ToString(dtuser.Rows[0]["department"]);
            }

            string crmaddright = "";
            // functions is parsed as an integer and tested against bit 256; for example
            // functions=300 gives 300&256=256, so crmaddright is "1". A non-numeric value makes
            // Convert.ToInt32 throw.
            if (dtuser != null && dtuser.Rows.Count > 0 && (Convert.ToInt32(dtuser.Rows[0]["functions"].ToString()) & 256) > 0)
            {
                crmaddright = "1";
            }
            else
            {
                crmaddright = "0";
            }


            string strWhere = "";
            // Only the station literal in this case adds a filter, which keeps contacts whose
            // UserId belongs to someone in the caller's department. department is inserted without
            // quotes, so it must be numeric SQL text.
            switch (Station)
            {
                case "管理级":
                    strWhere += string.Format(" and t.UserId in(select logname from tbl_user where department={0}) ", department);
                    break;

            }
            // For this station literal, two exclusions apply. Contacts with LinkManProperty 0
            // owned by another user are dropped, and so are contacts with LinkManProperty 1 owned
            // by someone outside the department. Rows whose Userid is '0' are never excluded by
            // either rule.
            if (Station == "普通级")   //普通坐席
            {
                //查询本人的客户
                strWhere = strWhere + " and t.id not in (select Id from tbl_vistor where ifnull(Userid,'')<>'0' and LinkManProperty=0 and Userid<>'" + SqlText(logname) + "') ";
                //查询本部门的员工
                strWhere = strWhere + " and t.id not in (select Id from tbl_vistor where ifnull(Userid,'')<>'0' and LinkManProperty=1 and Userid not in(select logname from tbl_user where department=" + department + ")) ";

            }

            if (crmaddright == "0")
            {
                // The base query below already requires a non-empty UserId, so this condition
                // returns the same rows.
                strWhere += " and t.Userid<>'' and t.Userid is not null";
            }

            // The name falls back to Vistorid when it is empty. Each phone column takes the
            // primary number when it compares greater than 0 and otherwise the secondary one, with
            // NULL turned into an empty string.
            string strSql = "select t.Id, t.Userid,t.Vistorid,case t.`Name` when '' then t.Vistorid when null then t.Vistorid else t.`name` end `name`,\r\n";
            // enterid goes through Convert.ToInt32, so a missing or non-numeric enterid throws
            // before any query runs. Results are the newest 1000 by addtime.
            strSql += "                 IFNULL(if(t.Mobilephone>0,t.Mobilephone,t.Mobilephone1),'')   Mobilephone, IFNULL(if(t.Officephone>0,t.Officephone,t.Officephone1),'')   Officephone,       \r\n                 IFNULL(t.Avatar,'') as Avatar from tbl_vistor t where Name is not null and name !='' and UserId is not null and UserId !=''  " + strWhere + " and t.EnterID=" + Convert.ToInt32(enterid).ToString() + " order by t.addtime desc   limit 0,1000";

            DataTable dtcrm = CommonMethod.GetDataTable(strSql);

            string str = CommonMethod.DataTableToJsonWithJsonNet(dtcrm);
            // The JSON is passed through MyCode.iso8859_gb2312 before it is returned.
            return MyCode.iso8859_gb2312(str);

        }
        #endregion
        //头像上传
        public string addcrmavatar(HttpContext context)
        {
            try
            {
                string files = "";
                // The save folder is the parent of the handler's folder, with one folder name
                // replaced by another. The image therefore lands in a sibling site's
                // /img/virtorHead/ directory.
                string toFile = HttpContext.Current.Server.MapPath("../");
                toFile = toFile.Replace(@"RENROVEL-ChatApp", "RENROVEL-ChatWeb");
                string dic = "/img/virtorHead/";
                toFile += dic;
                CommonMethod.writeLogo("文件路径：", toFile);
                // The directory is created on first use so that SaveAs does not fail on a missing
                // path.
                if (!Directory.Exists(toFile))
                    Directory.CreateDirectory(toFile);
                if(context.Request.Files.Count>0)
                {
                    // This collects the URL-decoded names of all uploaded files, strips one prefix
                    // and joins them with commas. The list is only used to tell whether any file
                    // arrived.
                    for(int i=0;i< context.Request.Files.Count; i++)
                    {
                        files +=System.Web.HttpUtility.UrlDecode(context.Request.Files[i].FileName,System.Text.Encoding.UTF8).Replace("sct2_", "") + ",";
                    }
                }
                
                if (files.Length > 0)
                {
                    files = files.Substring(0, files.Length - 1);
                }
                string savepath = "";
                string newfilename = "";
                string oldfilename = "";
                string oldfilename_exten = "";
                if (files.Length > 0)
                {
                    // Only the first uploaded file is saved, under a dash-free GUID plus its
                    // original extension. For example, photo.png becomes a 32-hex-digit name
                    // ending in .png.
                    newfilename = Convert.ToString(Guid.NewGuid()).Replace("-", "");
                    oldfilename = context.Request.Files[0].FileName;
                    oldfilename_exten = System.IO.Path.GetExtension(oldfilename);
                    newfilename += oldfilename_exten;
                    string savedfilename = System.Web.HttpUtility.UrlDecode(newfilename,System.Text.Encoding.UTF8).Replace("ftt1_", "");
                    //只保存图片类型（不含可带脚本的svg）
                    string mimetype = MimeMapping.GetMimeMapping(savedfilename);
                    if (!mimetype.StartsWith("image/", StringComparison.OrdinalIgnoreCase) || mimetype.Equals("image/svg+xml", StringComparison.OrdinalIgnoreCase))
                    {
                        CommonMethod.writeLogo("上传头像文件类型无效：", oldfilename);
                        return "";
                    }
                    savepath = toFile + @"\" + savedfilename;
                    context.Request.Files[0].SaveAs(savepath);
                }
                // When no file was sent, the reply still comes back, but with an empty old name
                // and just the directory path as the new name.
                string toFiles = dic + newfilename; 
                // The returned path uses newfilename, not savedfilename. Both are the same here
                // because the GUID name contains neither escapes nor the stripped prefix.
                string result = "[{\"oldfileName\":\"" + HttpUtility.JavaScriptStringEncode(oldfilename) + "\",\"newfileName\":\"" + toFiles + "\"}]";
                return result;
            }
            catch(Exception ex)
            {
                // Any exception is logged and the method falls through to an empty reply.
                CommonMethod.writeLogo("上传头像发生异常：", ex.Message);
            }
            return "";

        }

        #region 获取客户卡片数据
        public void getcard(HttpContext context)
        {
            string sql = "select * from tbl_card order by card_id";
            DataTable dt = CommonMethod.GetDataTable(sql);
            // Clear discards anything already buffered, and Response.End then stops the request
            // after the JSON. The same pattern appears in the lookup methods below.
            context.Response.Clear();
            context.Response.Write(CommonMethod.DataTableToJson(dt));
            context.Response.End();
        }
        #endregion

        #region 获取客户卡片新数据
        public void getcardnew(HttpContext context)
        {
            string sql = "select * from tbl_cardnew order by id ";
            DataTable dt = CommonMethod.GetDataTable(sql);
            context.Response.Clear();
            context.Response.Write(CommonMethod.DataTableToJson(dt));
            context.Response.End();
        }
        #endregion

        #region 获取客户卡片新数据
        /// <summary>
        /// Returns value/text pairs built from the card_name of the second tbl_cardnew row. Each
        /// name in that list is paired with a display name from tbl_user.
        /// </summary>
        public void getcardnew1(HttpContext context)
        {
            DataTable newdt = new DataTable();
            newdt.Columns.Add("value");
            newdt.Columns.Add("text");
            string sql = "select * from tbl_cardnew order by id ";
            string sql1 = "select * from tbl_user ";
            DataTable dt = CommonMethod.GetDataTable(sql);
            DataTable dt1 = CommonMethod.GetDataTable(sql1);
            // Index 1 means tbl_cardnew needs at least two rows, or an exception ends the request.
            // Full-width commas are normalised, so "a，b,c" splits into a, b and c.
            string[] lists = dt.Rows[1]["card_name"].ToString().Replace("，", ",").Split(',');
            for (int i = 0; i < lists.Length; i++)
            {
                DataRow dr = newdt.NewRow();
                // The list entry is converted with MyCode.iso8859_gb2312 before being matched
                // against logname. When a user matches, the text is that user's name; otherwise
                // the text is the entry itself.
                DataRow[] drs = dt1.Select("logname='" + MyCode.iso8859_gb2312(lists[i]) + "'");

                if (drs.Length > 0)
                {
                    dr["value"] = lists[i];
                    dr["text"] = drs[0]["name"];

                }
                else
                {
                    dr["value"] = lists[i];
                    dr["text"] = lists[i];
                }


                newdt.Rows.Add(dr);
            }
            context.Response.Clear();
            context.Response.Write(CommonMethod.DataTableToJson(newdt));
            context.Response.End();
        }
        #endregion

        #region 获取客户类型
        public void getvisitortype(HttpContext context)
        {
            string enterid = "";
            if (context.Request["enterid"] != null)
            {
                enterid = context.Request["enterid"].ToString();
            }

            // enterid is compared as a quoted string, and an absent enterid matches rows whose
            // Enterid is empty.
            string sql = "select id,enterid,sequence,typename from tbl_visitortype where Enterid='" + SqlText(enterid) + "' order by sequence";
            DataTable dt = CommonMethod.GetDataTable(sql);
            context.Response.Clear();
            context.Response.Write(CommonMethod.DataTableToJson(dt));
            context.Response.End();
        }
        #endregion

        #region 获取归属人
        public void getuser(HttpContext context)
        {
            string enterid = "";
            if (context.Request["enterid"] != null)
            {
                enterid = context.Request["enterid"].ToString();
            }

            string sql = "select Id,logname,`name` from tbl_user where 1=1 and ActiveState=0 and EnterID=@enterid";
            // An absent enterid is bound as an empty string, so no users are returned unless some
            // have an empty EnterID.
            DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, new MySqlParameter[] { new MySqlParameter("@enterid", enterid) });
            context.Response.Clear();
            context.Response.Write(CommonMethod.DataTableToJson(dt));
            context.Response.End();
        }
        #endregion

        #region 保存客户
        /// <summary>
        /// Inserts a new visitor when id is "0" and updates the visitor with that id otherwise. It
        /// then copies the visitor name into matching call records. The write is skipped when the
        /// caller's LinManPower blocks saving a contact tied to another agent's calls.
        /// </summary>
        public void savevistor(HttpContext context)
        {
            try
            {
                // Each of these keys must be present in the request. A missing one throws on
                // ToString, and the catch below writes the error message instead of a result.
                string id = context.Request["id"].ToString();
                string visitid = context.Request["visitorid"].ToString();
                string visitorname = context.Server.UrlDecode(context.Request["name"].ToString());
                visitorname = MyCode.ConvertBaseStr(visitorname);
                string type = context.Request["type1"].ToString();
                // An empty sex value becomes "0", an empty pepqty becomes "0", an empty custype
                // becomes "-1" and an empty linkmanproperty becomes "0".
                string sex = MyCode.gb2312_iso8859(context.Request["sex"].ToString());
                if (string.IsNullOrEmpty(sex))
                {
                    sex = "0";
                }
                string ip = context.Request["ip"].ToString();
                string area = context.Server.UrlDecode(context.Request["region"].ToString());
                string company = context.Server.UrlDecode(context.Request["company"].ToString());
                string position = context.Server.UrlDecode(context.Request["zhiwu"].ToString());
                string officephone = context.Request["phone"].ToString();
                string officephone1 = context.Request["phone1"].ToString();
                string mobilephone = context.Request["call"].ToString();
                string mobilephone1 = context.Request["call1"].ToString();
                string fax = context.Request["fax"].ToString();
                string fax1 = context.Server.UrlDecode(context.Request["fax1"].ToString());
                string email = context.Server.UrlDecode(context.Request["email"].ToString());
                string qq = context.Request["qq"].ToString();
                string msn = context.Request["msn"].ToString();
                string postcode = context.Request["postcode"].ToString();
                string industry = context.Server.UrlDecode(context.Request["industry"].ToString());
                string capitalkind = context.Request["comkind"].ToString();
                string peopleqty = context.Request["pepqty"].ToString();
                if (peopleqty == "")
                    peopleqty = "0";
                string customertype = context.Request["custype"].ToString();
                if (customertype == "" || customertype == null)
                {
                    customertype = "-1";
                }
                string website = context.Server.UrlDecode(context.Request["website"].ToString());
                string address = context.Server.UrlDecode(context.Request["address"].ToString());
                string comaddress = context.Server.UrlDecode(context.Request["comaddress"].ToString());
                string explains = context.Server.UrlDecode(context.Request["explains"].ToString());
                string linkmanproperty = context.Request["linkmanproperty"].ToString();
                if (!(linkmanproperty.Length > 0))
                    linkmanproperty = "0";
                string userid = context.Request["userid"].ToString();
                string beforeuserid = context.Request["beforeuserid"].ToString();
                string addtime = context.Request["addtime"].ToString();
                // This stays "1" unless a permission check below sets it to "0". At "0" the insert
                // or update and the call-record update are all skipped.
                string isSave = "1";//判断是否调用

                int saveresult = 0;
                int saveresult1 = 0;
                string newvisitid = "";
                string enterid = "";
                string logname = "";
                string lineManPower = "";
                string name = "";
                string avatar = context.Request["avatar"].ToString();
                if (context.Request["enterid"] != null)
                {
                    enterid = context.Request["enterid"].ToString();
                }

                if (context.Request["logname"] != null)
                {
                    logname = context.Request["logname"].ToString();
                }
                // If the caller is not found, lineManPower stays empty. The Length > 10 checks
                // then never pass, so saving is not blocked.
                string sql = "select * from tbl_user where 1=1 and ActiveState=0 and logname='" + SqlText(logname.Trim()) + "' and EnterID='" + SqlText(enterid.Trim()) + "' ";
                DataTable dtuser = CommonMethod.GetDataTable(sql);
                if (dtuser != null && dtuser.Rows.Count > 0)
                {
                    lineManPower = dtuser.Rows[0]["LinManPower"].ToString().Trim();
                    name = dtuser.Rows[0]["name"].ToString().Trim();
                }
                if (id != "0")
                {
                    // Kfname values come newest first by Id, so row 0 is the agent on the latest
                    // call record for this visitor.
                    sql = string.Format("select Kfname from tbl_callrecord where Vistorid='{0}' order by Id desc ", SqlText(visitid));
                    DataTable dtkfname = CommonMethod.GetDataTable(sql);
                    sql = string.Format("select `name` from tbl_vistor where Vistorid='{0}'", SqlText(visitid));
                    DataTable dtVisitName0 = CommonMethod.GetDataTable(sql);
                    string VisitName0 = "";
                    if (dtVisitName0 != null && dtVisitName0.Rows.Count > 0)
                    {
                        VisitName0 = dtVisitName0.Rows[0]["name"].ToString();
                    }
                    // An update is blocked only when all of these hold: the stored visitor name is
                    // empty, a call record exists, the caller's name differs from the latest
                    // Kfname, and LinManPower has '1' at index 9. For example, "00000000010" has
                    // '1' at index 9.
                    if (dtkfname != null && dtkfname.Rows.Count > 0)
                    {
                        if (VisitName0.Length <= 0)
                        {
                            if (lineManPower.Length > 10)
                            {
                                if (MyCode.iso8859_gb2312(name) != MyCode.iso8859_gb2312(dtkfname.Rows[0]["Kfname"].ToString()))
                                {
                                    if (lineManPower.Substring(9, 1) == "1")
                                        isSave = "0";
                                }
                            }
                        }
                    }
                    if (isSave.Equals("1"))
                    {
                        // The update is limited to the given id within the given enterid. Most
                        // fields go through MyCode.gb2312_iso8859, and several are URL-decoded
                        // again first.
                        sql = "update tbl_Vistor set `name`='" + SqlText(MyCode.gb2312_iso8859(visitorname)) + "',`type`='" + SqlText(MyCode.gb2312_iso8859(type)) + "',sex ='" + SqlText(sex) + "',ip='" + SqlText(MyCode.gb2312_iso8859(ip)) + "',VistorCity='" + SqlText(MyCode.gb2312_iso8859(area)) + "',company='" + SqlText(MyCode.gb2312_iso8859(company)) + "',`position`='" + SqlText(MyCode.gb2312_iso8859(position)) + "',Officephone ='" + SqlText(MyCode.gb2312_iso8859(officephone)) + "',Officephone1='" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(officephone1))) + "',Mobilephone ='" + SqlText(MyCode.gb2312_iso8859(mobilephone)) + "',Mobilephone1='" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(mobilephone1))) + "',fax ='" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(fax))) + "',fax1='" + SqlText(MyCode.gb2312_iso8859(fax1)) + "',email ='" + SqlText(MyCode.gb2312_iso8859(email)) + "',qq='" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(qq))) + "',msn ='" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(msn))) + "',postcode='" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(postcode))) + "',industry ='" + SqlText(MyCode.gb2312_iso8859(industry)) + "',CapitalKind='" + SqlText(MyCode.gb2312_iso8859(capitalkind)) + "',PeopleQty ='" + SqlText(MyCode.gb2312_iso8859(peopleqty)) + "',CustomerType='" + SqlText(customertype) + "',website ='" + SqlText(MyCode.gb2312_iso8859(website)) + "',address='" + SqlText(MyCode.ConvertBaseStr(address)) + "',comaddress='" + SqlText(MyCode.gb2312_iso8859(comaddress)) + "',explains='" + SqlText(MyCode.gb2312_iso8859(explains)) + "',LinkManProperty='" + SqlText(linkmanproperty) + "',Userid='" + SqlText(userid) + "',BeforeUserid='" + SqlText(MyCode.gb2312_iso8859(beforeuserid)) + "',addtime='" + SqlText(addtime) + "',avatar='" + SqlText(avatar) + "'  where id='" + SqlText(id) + "' and enterid = '" + SqlText(enterid) + "'";
                        // The row count is collected, but the update branch replies with the saved
                        // message whatever this count is.
                        saveresult1 = saveresult1 + MyEnum.DBDB.ExecuteNonQuery(System.Data.CommandType.Text, sql);
                    }

                }
                else
                {
                    //获取一个新的客户编号
                    visitid = funsub.GetVisitID();
                    if (customertype == "")
                        customertype = "0";
                    //检测是否存在这个号的消息记录
                    sql = string.Format("select Id,Kfname,phone from tbl_callrecord where phone in('{0}','{1}','{2}','{3}')", SqlText(mobilephone), SqlText(mobilephone1), SqlText(officephone), SqlText(officephone1));
                    DataTable dtcall = CommonMethod.GetDataTable(sql);
                    // Each number is checked on its own against its latest call record. If that
                    // record's Kfname differs from the caller's name and LinManPower has '1' at
                    // index 9, the insert is blocked. Unlike the update branch, the names are
                    // compared without conversion.
                    if (dtcall.Select(string.Format("phone='{0}'", officephone), "Id desc").Length > 0)
                    {
                        if (dtcall.Select(string.Format("phone='{0}'", officephone), "Id desc")[0]["Kfname"].ToString() != name)
                        {
                            if (lineManPower.Length > 10)
                            {
                                if (lineManPower.Substring(9, 1) == "1")
                                    isSave = "0";
                            }

                        }
                    }
                    if (dtcall.Select(string.Format("phone='{0}'", officephone1), "Id desc").Length > 0)
                    {
                        if (dtcall.Select(string.Format("phone='{0}'", officephone1), "Id desc")[0]["Kfname"].ToString() != name)
                        {
                            if (lineManPower.Length > 10)
                            {
                                if (lineManPower.Substring(9, 1) == "1")
                                    isSave = "0";
                            }
                        }
                    }
                    if (dtcall.Select(string.Format("phone='{0}'", mobilephone), "Id desc").Length > 0)
                    {
                        if (dtcall.Select(string.Format("phone='{0}'", mobilephone), "Id desc")[0]["Kfname"].ToString() != name)
                        {
                            if (lineManPower.Length > 10)
                            {
                                if (lineManPower.Substring(9, 1) == "1")
                                    isSave = "0";
                            }
                        }
                    }
                    if (dtcall.Select(string.Format("phone='{0}'", mobilephone1), "Id desc").Length > 0)
                    {
                        if (dtcall.Select(string.Format("phone='{0}'", mobilephone1), "Id desc")[0]["Kfname"].ToString() != name)
                        {
                            if (lineManPower.Length > 10)
                            {
                                if (lineManPower.Substring(9, 1) == "1")
                                    isSave = "0";
                            }
                        }
                    }
                    if (isSave.Equals("1"))
                    {
                        sql = "insert into tbl_Vistor(EnterID,type,name,sex,vistorID,ip,VistorCity,company,position,Officephone,Officephone1,Mobilephone,Mobilephone1,fax,fax1,email,qq,msn,Postcode,industry,CapitalKind,PeopleQty,CustomerType,website,Address,ComAddress,explains,LinkManProperty,Userid,addtime,BeforeUserid,avatar) values('" + SqlText(MyCode.gb2312_iso8859(enterid)) + "','" + SqlText(MyCode.gb2312_iso8859(type)) + "','" + SqlText(MyCode.gb2312_iso8859(visitorname)) + "','" + SqlText(MyCode.gb2312_iso8859(sex)) + "','" + SqlText(MyCode.gb2312_iso8859(visitid)) + "','" + SqlText(MyCode.gb2312_iso8859(ip)) + "','" + SqlText(MyCode.gb2312_iso8859(area)) + "','" + SqlText(MyCode.gb2312_iso8859(company)) + "','" + SqlText(MyCode.gb2312_iso8859(position)) + "','" + SqlText(MyCode.gb2312_iso8859(officephone)) + "','" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(officephone1))) + "','" + SqlText(MyCode.gb2312_iso8859(mobilephone)) + "','" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(mobilephone1))) + "','" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(fax))) + "','" + SqlText(MyCode.gb2312_iso8859(fax1)) + "','" + SqlText(MyCode.gb2312_iso8859(email)) + "','" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(qq))) + "','" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(msn))) + "','" + SqlText(MyCode.gb2312_iso8859(context.Server.UrlDecode(postcode))) + "','" + SqlText(MyCode.gb2312_iso8859(industry)) + "','" + SqlText(MyCode.gb2312_iso8859(capitalkind)) + "','" + SqlText(MyCode.gb2312_iso8859(peopleqty)) + "','" + SqlText(MyCode.gb2312_iso8859(customertype)) + "','" + SqlText(MyCode.gb2312_iso8859(website)) + "','" + SqlText(MyCode.ConvertBaseStr(address)) + "','" + SqlText(MyCode.gb2312_iso8859(comaddress)) + "','" + SqlText(MyCode.gb2312_iso8859(explains)) + "','" + SqlText(MyCode.gb2312_iso8859(linkmanproperty)) + "','" + SqlText(MyCode.gb2312_iso8859(userid)) + "','" + SqlText(MyCode.gb2312_iso8859(addtime)) + "','" + SqlText(MyCode.gb2312_iso8859(beforeuserid)) + "','" + SqlText(MyCode.gb2312_iso8859(avatar)) + "')";
                        saveresult = MyEnum.DBDB.ExecuteNonQuery(System.Data.CommandType.Text, sql);
                        // The new visitor id is kept so the success reply can return it to the
                        // caller.
                        newvisitid = visitid;
                    }
                }
                if (isSave.Equals("1"))
                {
                    // For a new visitor, visitid is the number just generated, so this only
                    // touches call records already tagged with that id.
                    saveresult1 = saveresult1 + MyEnum.DBDB.ExecuteNonQuery(System.Data.CommandType.Text, "update tbl_callrecord set khname='" + SqlText(MyCode.gb2312_iso8859(visitorname)) + "' where vistorid='" + SqlText(visitid) + "' and EnterID='" + SqlText(enterid) + "'");
                }
                context.Response.Clear();
                string prompt = "";
                if (isSave.Equals("0"))
                {
                    prompt = "新增联系人仅可以添加本人的";
                }
                // A blocked save reports the first literal. Otherwise an insert reports success
                // followed by a comma and the new visitor id, or reports failure when no row was
                // added. An update always reports success.
                if (!(prompt.Length > 0))
                {
                    if (id == "0")
                    {
                        if (saveresult > 0)
                        {
                            prompt = "添加成功," + newvisitid;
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
                // Any exception, including a missing request key, is reported as a failure prefix
                // followed by the exception message, and then logged.
                context.Response.Write("操作失败:" + ex.Message);
                funsub.writeLogo("visitor_list：", ex.Message);
            }
        }
        #endregion

        #region 获取客户详情
        public void getvistorByid(HttpContext context)
        {
            string id = "";
            string visitorid = "";
            if (context.Request["id"] != null)
            {
                id = context.Request["id"].ToString();
            }
            if (context.Request["visitorid"] != null)
            {
                visitorid = context.Request["visitorid"].ToString();
            }

            // The enterprise is taken from the active user named by logname. When logname is
            // absent or unknown, the subquery yields NULL and no visitor row matches.
            string sql = "select id,EnterID,type,name,sex,vistorID,ip,VistorCity,company,position,Officephone,Officephone1,Mobilephone,Mobilephone1,fax,fax1,email,qq,msn,Postcode,industry,CapitalKind,PeopleQty,CustomerType,website,Address,ComAddress,explains,LinkManProperty,Userid,addtime,BeforeUserid,avatar from tbl_Vistor where id=@id and EnterID=(select EnterID from tbl_user where ActiveState=0 and logname=@logname)";
            DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, new MySqlParameter[] { new MySqlParameter("@id", id), new MySqlParameter("@logname", (context.Request["logname"] ?? "").Trim()) });
            context.Response.Write(CommonMethod.DataTableToJson(dt));
        }
        #endregion

        #region 删除客户
        public void deletevistor(HttpContext context)
        {
            string id = "";
            string visitorid = "";
            string logname = "";
            string enterid = "";
            string lineManPower = "";
            string name = "";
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
            // An unknown or inactive caller stops the request with the failure message before any
            // visitor is read.
            string sql = "select * from tbl_user where 1=1 and ActiveState=0 and logname='" + SqlText(logname.Trim()) + "' and EnterID='" + SqlText(enterid.Trim()) + "' ";
            DataTable dtuser = CommonMethod.GetDataTable(sql);
            if (dtuser != null && dtuser.Rows.Count > 0)
            {
                lineManPower = dtuser.Rows[0]["LinManPower"].ToString().Trim();
                name = dtuser.Rows[0]["name"].ToString().Trim();
            }
            else
            {
                context.Response.Write("删除失败!");
                return;
            }
            // The visitor is looked up by id alone. When it is not found, the permission checks
            // are skipped and the enterid-scoped delete below removes nothing, so the reply is the
            // failure message.
            sql = "select * from tbl_Vistor where id='" + SqlText(id) + "'";
            DataTable dt = CommonMethod.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                string strpower = lineManPower == null ? "" : lineManPower;
                // Three LinManPower characters can each forbid a delete when they are '3'. Index 2
                // applies to visitors owned by the caller, index 5 to visitors with
                // LinkManProperty 1 or 2, and index 8 to visitors whose Userid is "0". For
                // example, "00300300300" sets all three. Strings of 10 characters or fewer never
                // forbid a delete.
                if (dt.Rows[0]["Userid"].ToString() == logname && (strpower.Length > 10 ? strpower.Substring(2, 1) : "") == "3")  //归属坐席是本人，调用禁止删除权限为3=>禁止删除归属客户
                {
                    context.Response.Write("归属本人禁止删除!");
                    return;
                }
                if (dt.Rows[0]["LinkManProperty"].ToString() == "1" || dt.Rows[0]["LinkManProperty"].ToString() == "2")  //共享坐席的调用禁止删除权限为3=>禁止删除共享客户
                {
                    if ((strpower.Length > 10 ? strpower.Substring(5, 1) : "") == "3")
                    {
                        context.Response.Write("共享客户禁止删除!");
                        return;
                    }
                }
                if (dt.Rows[0]["Userid"].ToString().Equals("0") && (strpower.Length > 10 ? strpower.Substring(8, 1) : "") == "3")    //未定归属坐席的调用禁止删除权限为3=>禁止删除未定归属
                {
                    context.Response.Write("未定坐席禁止删除!");
                    return;
                }
            }
            sql = "delete from tbl_Vistor where id = @id and EnterID = @enterid";
            // The delete is parameterised and limited to the caller's enterid, so a visitor from
            // another enterprise is never removed and the reply reports failure.
            int state = MyEnum.DBDB.ExecuteNonQuery(System.Data.CommandType.Text, sql, new MySqlParameter("@id", id), new MySqlParameter("@enterid", enterid.Trim()));
            if (state > 0)
            {
                context.Response.Write("删除成功!");
            }
            else
            {
                context.Response.Write("删除失败!");
            }
        }
        #endregion

    }
}
