/*
 * Static helpers for a web application that answer lookups against a MySQL database through
 * MyEnum.DBDB: the current year-month, a role's permission code for a function, a user's display
 * name, the region of a phone number, a normalized dialed number, new chat messages and the
 * customer matching a phone number. Two results are kept in HttpRuntime.Cache, the year-month
 * string and each enterprise's role-permission table, so later calls skip the database. outcall
 * reads the enterprise id from the current HTTP session, so it only works inside a request that
 * has one. Text read from the database is passed through MyCode.iso8859_gb2312 before it is
 * returned, and text compared in SQL goes through MyCode.gb2312_iso8859. The final method builds a
 * random digit string and uses no database.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Web;
using System.Data.Common;
using MySql.Data.MySqlClient;
using System.Data;
using System.Globalization;
using System.Web.SessionState;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ALVENEX
{
    /// <summary>
    /// Holds no instance state; all members are static and share only the cache entries, the
    /// session and the MyEnum.DBDB access.
    /// </summary>
    public class function
    {

        #region GetCurrentMonthCache 当前年月
        /// <summary>
        /// Returns the year and zero-padded month joined by a dash, computed once per month and
        /// then read from the cache.
        /// </summary>
        public static object GetCurrentMonthCache()
        {
            // Only a missing entry is rebuilt, so every call in the same month returns the same
            // cached string.
            if (HttpRuntime.Cache["currentMonth"] == null)
            {
                DateTime today = DateTime.Today;
                string year = today.Year.ToString();
                string month = today.Month.ToString();
                // Single-digit months get a leading zero, so month 7 becomes "07" and the value
                // always has the form year-dash-two digits.
                if (Convert.ToInt32(month) < 10)
                {
                    month = "0" + month;
                }
                string currentMonth = year + "-" + month;
                // The entry expires absolutely at midnight on the first of next month. On the
                // 20th, AddDays(-19) steps back to the 1st and AddMonths(1) moves to the 1st of
                // next month, for every day of the month. NotRemovable keeps it from being
                // dropped under memory pressure.
                HttpRuntime.Cache.Insert("currentMonth", currentMonth, null, today.AddDays(-today.Day + 1).AddMonths(1), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
            }
            return HttpRuntime.Cache["currentMonth"];
        }

        #endregion

        #region GetRolePermision 获得角色对应的权限
        /// <summary>
        /// 获得角色对应权限
        /// </summary>
        /// <param name="roleID">角色</param>
        /// <param name="functionID">模块编号</param>
        /// <returns></returns>
        public static string GetRolePermision(string roleID, string functionID,string enterID)
        {
            // Stays "" for a missing role, a missing function, a failed query or any exception.
            string rolePermision = "";
            DataSet ds = null;
            try
            {
                //从缓存中取出权限数据 
                string cacheKey = "RoleRight_" + enterID;
                // The whole id/kfright table of the enterprise is cached under one key with no
                // expiry, so edits to tbl_pos are not seen while that entry stays in the cache.
                if (HttpRuntime.Cache[cacheKey] == null)
                {
                    string query = "select id,kfright from tbl_pos where enterid=@enterid";
                    ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, query, new MySqlParameter("@enterid", enterID));
                    // A null result is not cached, so the next call runs the query again.
                    if (ds!=null)HttpRuntime.Cache[cacheKey] = ds;
                }
                ds = (DataSet)HttpRuntime.Cache[cacheKey];
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // When no row has this id, dr[0] throws and the catch below turns the result
                    // into "".
                    DataRow[] dr = ds.Tables[0].Select("id =" + roleID);
                    // kfright is read as a comma-separated list of codes, each starting with the
                    // function ID.
                    string posright = "," + dr[0]["kfright"].ToString();
                    int index = posright.IndexOf("," + functionID);
                    // The result is the three characters starting at the matched function ID. The
                    // leading comma lets the first entry of kfright match as ",id" like the
                    // others. For kfright "101,201" and functionID "20" the result is "201"; a
                    // functionID not in the list leaves "".
                    if (index >= 0) rolePermision = posright.Substring(index + 1, 3);
                }
            }
            catch (Exception)
            {
                // Any failure, including a match with fewer than three characters after it, ends
                // here with an empty permission.
                rolePermision = "";
            }
            finally
            {
                ds = null;
            }
            return rolePermision;
        }
        #endregion

        /// <summary>
        /// 按用户名获取中文姓名
        /// </summary>
        /// <param name="userid">工号</param>
        /// <param name="enterid">企业id</param>
        /// <returns></returns>
        public static string GetUserName(string userid, string enterid)
        {
            string userName = "";
            // An empty userid returns "" without a query.
            if (userid != "")
            {
                MySqlParameter para = new MySqlParameter("@userId", MySqlDbType.String);
                para.Value = userid;
                MySqlParameter para2 = new MySqlParameter("@enterid", MySqlDbType.String);
                para2.Value = enterid;
                object name = MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select name from TBL_User where logname=@userId and enterid = @enterid", para, para2);
                // When no row matches, ExecuteScalar yields null and the name stays "".
                if (name != null) userName = MyCode.iso8859_gb2312(name.ToString());
            }
            return userName;
        }

        #region 获取归属地
        /// <summary>
        /// 号码获取归属地
        /// </summary>
        /// <param name="prefix">本地加拨</param>
        /// <param name="phoneNo">来电号码</param>
        /// <returns></returns>
        public static string GetPhoneRegion(string prefix, string phoneNo)
        {
            string phoneRegion = "";
            try
            {
                // The local dial-out prefix is removed first, so "9" plus "013812345678" is
                // classified as "013812345678".
                string phone = phoneNo;
                if (phone.StartsWith(prefix))
                    phone = phone.Substring(prefix.Length);
                // An empty number after stripping throws here, and the catch returns "".
                string firstChar = phone.Substring(0, 1);
                // A number starting with P or p returns the unknown-region text at once, so the
                // closing log call is not reached.
                if (firstChar.ToUpper() == "P") return "未知区域";
                string sql;
                object strResult;
                // Classification goes by length: 3-digit codes, 5-digit service numbers, and
                // longer numbers by their first digits; length 4 and anything not matched keep "".
                if (phone.Length == 3)
                {
                    if (firstChar == "0")
                    {
                        if (phone == "010")
                            phoneRegion = "北京市";
                        else if (phone == "001") phoneRegion = "美国、加拿大";
                        else if (phone == "007") phoneRegion = "俄罗斯";
                        else if (phone.Substring(1, 1) != "1")
                        {
                            // For a 3-digit code such as "021", the two digits after the 0 ("21")
                            // are looked up as citynum; codes beginning "01" other than "010" and
                            // "001" keep "".
                            sql = "select concat(region,cityname) from TBL_Phonesource where citynum=@citynum";
                            strResult = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter("@citynum", phone.Substring(1, 2))); ;
                            if (strResult != null)
                                phoneRegion = MyCode.iso8859_gb2312(strResult.ToString());
                            else phoneRegion = "";
                            // The looked-up digits and the result are passed to funsub.writeLogo,
                            // one call per database lookup here.
                            funsub.writeLogo("归属地查询", phone.Substring(1, 2) + phoneRegion);
                        }
                    }
                    else
                    {
                        // The first two digits 10, 11 or 12 mark a special service number; 400 and
                        // 800 are matched only as the whole 3-digit string.
                        if (phone.Substring(0, 2) == "10" || phone.Substring(0, 2) == "11" || phone.Substring(0, 2) == "12")
                            phoneRegion = "特服号";
                        else if (phone == "400") phoneRegion = "400电话";
                        else if (phone == "800") phoneRegion = "800电话";
                    }
                }
                else if (phone.Length == 5)
                {
                    // A 5-digit number counts as a special service number only if it starts with
                    // 9, 10, 11 or 12; other 5-digit numbers keep "".
                    if (phone.Substring(0, 1) == "9" || phone.Substring(0, 2) == "10" || phone.Substring(0, 2) == "11" || phone.Substring(0, 2) == "12")
                        phoneRegion = "特服号";
                }
                else if (phone.Length > 5)
                {
                    // The phone is longer than 5 characters here, so reading the second and third
                    // characters cannot run past the end.
                    string second = phone.Substring(1, 1);
                    string third = phone.Substring(2, 1);
                    switch (firstChar)
                    {
                        case "0":
                            if (second == "0")
                            {
                                // After "00" the country code may be two or three digits, so both
                                // are tried: "0044..." matches Ldc "44" or "440".
                                sql = "select Countryname from TBL_Country where Ldc=@ldc2 or ldc =@ldc3";
                                strResult =MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter("@ldc2", phone.Substring(2, 2)), new MySqlParameter("@ldc3", phone.Substring(2, 3)));
                                if (strResult != null)
                                    phoneRegion = MyCode.iso8859_gb2312(strResult.ToString());
                                else phoneRegion = "";
                                funsub.writeLogo("归属地查询", phone.Substring(2, 3) + phoneRegion);
                            }
                            else if (second == "1")
                            {
                                // With "01" the third digit decides: 0 is the Beijing code, while
                                // 3, 4, 5, 7 or 8 mean a mobile number with a leading 0, whose
                                // first 7 digits after the 0 are looked up.
                                if (third == "0")
                                    phoneRegion = "北京市";
                                else if (third == "3" || third == "4" || third == "5" || third == "7" || third == "8")
                                    if (phone.Length >= 8)
                                        phoneRegion = GetMobileRegion(phone.Substring(1, 7));
                                    else phoneRegion = "";
                                else phoneRegion = "未知区域";
                                // Math.Min keeps the substring inside a 6- or 7-character number,
                                // where seven digits after the 0 do not exist.
                                funsub.writeLogo("归属地查询", phone.Substring(1, Math.Min(7, phone.Length - 1)) + phoneRegion);
                            }
                            else
                            {
                                // Other area codes after 0 have two or three digits, so "0755..."
                                // is matched against citynum "75" or "755"; no match gives the
                                // unknown-region text here.
                                sql = "select concat(region,cityname) from TBL_Phonesource where citynum=@citynum2 or citynum=@citynum3";
                                strResult = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter("@citynum2", phone.Substring(1, 2)), new MySqlParameter("@citynum3", phone.Substring(1, 3))); ;
                                if (strResult != null) phoneRegion = MyCode.iso8859_gb2312(strResult.ToString());
                                else phoneRegion = "未知区域";
                                funsub.writeLogo("归属地查询", phone.Substring(1, 2) + phoneRegion);
                            }
                            break;
                        case "1":
                            // Mobile numbers starting 13, 14, 15, 17 or 18 are looked up by their
                            // 7-digit prefix; a 6-digit number gives "" and other second digits
                            // give the unknown-region text.
                            if (second == "3" || second == "4" || second == "5" || second == "7" || second == "8")
                                if (phone.Length >= 7)
                                    phoneRegion = GetMobileRegion(phone.Substring(0, 7));
                                else phoneRegion = "";
                            else phoneRegion = "未知区域";
                            break;
                        // A number longer than 5 digits starting with 2, 3, 5, 6, 7 or 8 is taken
                        // as local without a lookup; first digits 4 and 9 fall through with "".
                        case "2":
                        case "3":
                        case "5":
                        case "6":
                        case "7":
                        case "8":
                            phoneRegion = "本地号码";
                            break;
                    }
                }
            }
            catch
            {
                // Any exception, including a lookup failure, gives an empty region, not the
                // unknown-region text.
                phoneRegion = "";
            }
            // Every call that gets past the P check is logged with its raw inputs and the result.
            funsub.writeLogo("归属地GetPhoneRegion", "prefix=" + prefix + "--phoneNo=" + phoneNo + "结果=" + phoneRegion);
            return phoneRegion;
        }

        /// <summary>
        /// 手机号获取归属地 
        /// </summary>
        /// <param name="call"></param>
        /// <returns></returns>
        public static string GetMobileRegion(string call)
        {
            // The argument is expected to be a 7-digit mobile prefix, as both callers above pass;
            // no row gives the unknown-region text.
            string sql = "select city from TBL_Telsource where num = @num";
            object strResult = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter("@num", call));
            if (strResult != null) return MyCode.iso8859_gb2312(strResult.ToString());
            else return "未知区域";
        }

        /// <summary>
        /// 获取外部来电归属地
        /// </summary>
        /// <param name="phone">电话号码</param>
        /// <returns></returns>
        public static string outcall(string phone)
        {
            //获取归属地
            string oregion = "未知区域";
            // Stripping of an outside-line code is tried only when the number has at least two
            // characters.
            if (phone.Length >= 2)
            {
                // Convert.ToInt32 on a missing session value gives 0. The query is run once as a
                // scalar to test that the enterprise row exists and again below to read
                // local_ipcode.
                if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select local_ipcode from TBL_EnterpriseU where id=" + Convert.ToInt32(System.Web.HttpContext.Current.Session["enterid"]).ToString()) != null)  //判断是否是排除IPCode后取区号
                {
                    string ipcode = "";
                    ipcode = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select local_ipcode from TBL_EnterpriseU where id=" + Convert.ToInt32(System.Web.HttpContext.Current.Session["enterid"]).ToString()).Tables[0].Rows[0]["local_ipcode"].ToString();
                    // A leading "97" is always removed; only when it is absent is the enterprise's
                    // own local_ipcode checked and stripped.
                    if (phone.Substring(0, 2) == "97")
                    {
                        phone = phone.Substring(2);
                    }
                    else if (phone.Length >= ipcode.Length)
                    {
                        // An empty local_ipcode matches every number, and the Substring call then
                        // leaves it unchanged.
                        if (phone.Substring(0, ipcode.Length) == ipcode)
                        {
                            phone = phone.Substring(ipcode.Length);
                        }
                    }
                }
            }
            // Numbers of two characters or fewer keep the unknown-region text.
            if (phone.Length > 2)
            {
                // An 11-digit number starting with 1 is taken as a mobile number and looked up by
                // its first 7 digits.
                if (phone.Substring(0, 1) == "1" && phone.Length == 11)  //手机号码号段
                {
                    if (phone.Length > 6)
                    {
                        // Each lookup in this method runs twice: ExecuteScalar tests for a match,
                        // then ExecuteQuery fetches the same row to read the column.
                        if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select city from tbl_telsource where num=@num", new MySqlParameter("@num", phone.Substring(0, 7))) != null)
                            oregion = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select city from tbl_telsource where num=@num", new MySqlParameter("@num", phone.Substring(0, 7))).Tables[0].Rows[0]["city"].ToString();
                    }
                }
                else if (phone.Substring(0, 2) == "01" && phone.Substring(2, 1) != "0" && phone.Length == 12) //手机号码号段
                {
                    // A 12-digit number of the form 0 then 1 then not 0 is a mobile number with a
                    // leading 0, so the 7 digits after the 0 are used.
                    if (phone.Length > 7)
                    {
                        if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select city from tbl_telsource where num=@num", new MySqlParameter("@num", phone.Substring(1, 7))) != null)
                            oregion = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select city from tbl_telsource where num=@num", new MySqlParameter("@num", phone.Substring(1, 7))).Tables[0].Rows[0]["city"].ToString();
                    }
                }
                else
                {
                    if (phone.Substring(0, 2) == "00") //国际号码
                    {
                        if (phone.Length > 5)
                        {
                            // The country code after "00" may be 1 to 4 digits, so all four
                            // lengths are tried; length over 5 guarantees the 4-digit substring
                            // exists.
                            if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select Countryname from TBL_Country where Ldc=@ldc1 or Ldc=@ldc2 or Ldc=@ldc3 or Ldc=@ldc4", new MySqlParameter("@ldc1", phone.Substring(2, 1)), new MySqlParameter("@ldc2", phone.Substring(2, 2)), new MySqlParameter("@ldc3", phone.Substring(2, 3)), new MySqlParameter("@ldc4", phone.Substring(2, 4))) != null)
                                oregion = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Countryname from TBL_Country where Ldc=@ldc1 or Ldc=@ldc2 or Ldc=@ldc3 or Ldc=@ldc4", new MySqlParameter("@ldc1", phone.Substring(2, 1)), new MySqlParameter("@ldc2", phone.Substring(2, 2)), new MySqlParameter("@ldc3", phone.Substring(2, 3)), new MySqlParameter("@ldc4", phone.Substring(2, 4))).Tables[0].Rows[0]["Countryname"].ToString();

                        }
                    }
                    else if (phone.Substring(0, 1) == "0") //带区号号码
                    {
                        if (phone.Length > 3)
                        {
                            // For a number with a leading 0, the 2 or 3 digits after the 0 are
                            // matched, and the result is Region followed by Cityname.
                            if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(1, 2)), new MySqlParameter("@citynum3", phone.Substring(1, 3))) != null)
                            {
                                string Region = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(1, 2)), new MySqlParameter("@citynum3", phone.Substring(1, 3))).Tables[0].Rows[0]["Region"].ToString();
                                string Cityname = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(1, 2)), new MySqlParameter("@citynum3", phone.Substring(1, 3))).Tables[0].Rows[0]["Cityname"].ToString();
                                oregion = Region + Cityname;
                            }
                        }
                    }
                    else //不带区号号码
                    {
                        // Longer numbers without a leading 0 are read as an area code without its
                        // 0, so "7551234567" is matched as "75" or "755".
                        if (phone.Length > 8)
                        {
                            if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(0, 2)), new MySqlParameter("@citynum3", phone.Substring(0, 3))) != null)
                            {
                                string Region = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(0, 2)), new MySqlParameter("@citynum3", phone.Substring(0, 3))).Tables[0].Rows[0]["Region"].ToString();
                                string Cityname = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(0, 2)), new MySqlParameter("@citynum3", phone.Substring(0, 3))).Tables[0].Rows[0]["Cityname"].ToString();
                                oregion = Region + Cityname;
                            }
                        }
                        else
                        {
                            // Shorter numbers without a 0, which include mobile-like numbers not
                            // of length 11, are given the region of the enterprise's local_ldc
                            // code.
                            if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select Cityname from tbl_phonesource where Citynum=(select local_ldc from TBL_EnterpriseU where id=@enterid)", new MySqlParameter("@enterid", Convert.ToInt32(System.Web.HttpContext.Current.Session["enterid"]))) != null)  //判断是否是排除本地区码后取区号
                            {
                                string Region = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum", new MySqlParameter("@citynum", MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select local_ldc from TBL_EnterpriseU where id=" + Convert.ToInt32(System.Web.HttpContext.Current.Session["enterid"]).ToString()).Tables[0].Rows[0]["local_ldc"].ToString())).Tables[0].Rows[0]["Region"].ToString();
                                string Cityname = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum", new MySqlParameter("@citynum", MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select local_ldc from TBL_EnterpriseU where id=" + Convert.ToInt32(System.Web.HttpContext.Current.Session["enterid"]).ToString()).Tables[0].Rows[0]["local_ldc"].ToString())).Tables[0].Rows[0]["Cityname"].ToString();
                                oregion = Region + Cityname;
                            }
                        }

                    }
                }
            }
            // Only a looked-up region passes through MyCode.iso8859_gb2312; the unknown-region
            // text is returned as it is.
            if (oregion == "未知区域")
            {
                return oregion;
            }
            else
                return MyCode.iso8859_gb2312(oregion);
        }

        /// <summary>
        /// 校验是否为IP电话
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static string CheckPhone(string phone)
        {
            // The number is checked after # and * are removed. An input left empty throws on the
            // next line, which is outside the try.
            string tel = phone.Replace("#", "").Replace("*", "");
            // The result is "" when the number is too short for its kind, the number cut to the
            // longest allowed length, or the number unchanged.
            string first = tel.Substring(0, 1);
            string sec = "";
            try
            {
                // Numbers shorter than 3 characters give "" unless they start with P, and such P
                // numbers match no branch and are returned whole.
                if (tel.Length < 3 && !tel.ToUpper().StartsWith("P")) return "";
                if (tel.Length > 1)
                    sec = tel.Substring(1, 1);
                if (first == "0")
                {
                    if (sec == "0")
                    {
                        // International numbers beginning "00" need 13 or 14 digits and are cut to
                        // 14.
                        if (tel.Length < 13) return "";
                        if (tel.Length > 14) return tel.Substring(0, 14);
                    }
                    else
                    {
                        string first3 = tel.Substring(0, 3);
                        // Contains runs on the comma-joined list, so a 3-digit code found there
                        // must be exactly 11 digits long, while other area-code numbers may be 11
                        // or 12.
                        string mincity = "010,020,021,022,023,024,025,027,028,029";
                        if (mincity.Contains(first3))
                        {
                            if (tel.Length < 11) return "";
                            if (tel.Length > 11) return tel.Substring(0, 11);
                        }
                        else
                        {
                            if (tel.Length < 11) return "";
                            if (tel.Length > 12) return tel.Substring(0, 12);
                        }
                    }
                }
                else if (first == "1")
                {
                    // Mobile numbers starting 13, 14, 15 or 18 must be 11 digits; other second
                    // digits except 0, 1 and 2 give "". For example "1381234567899" becomes
                    // "13812345678".
                    if (sec == "3" || sec == "4" || sec == "5" || sec == "8")
                    {
                        if (tel.Length < 11) return "";
                        if (tel.Length > 11) return tel.Substring(0, 11);
                    }
                    else if (sec == "0" || sec == "1" || sec == "2")
                    {
                        // Service numbers starting 10, 11 or 12 keep 3 to 5 digits, so "100861"
                        // becomes "10086".
                        if (tel.Length < 3) return "";
                        if (tel.Length > 5) return tel.Substring(0, 5);
                    }
                    else return "";
                }
                else if (first == "2" || first == "3" || first == "5" || first == "6" || first == "7")
                {
                    // Local numbers starting 2, 3, 5, 6 or 7 need 7 or 8 digits and are cut to 8.
                    if (tel.Length < 7) return "";
                    if (tel.Length > 8) return tel.Substring(0, 8);
                }
                else if (first == "4" || first == "8")
                {
                    // 400 and 800 numbers must be exactly 10 digits; other numbers starting 4 or 8
                    // are treated like local numbers.
                    if (tel.StartsWith("400") || tel.StartsWith("800"))
                    {
                        if (tel.Length < 10) return "";
                        if (tel.Length > 10) return tel.Substring(0, 10);
                    }
                    else
                    {
                        if (tel.Length < 7) return "";
                        if (tel.Length > 8) return tel.Substring(0, 8);
                    }
                }
                else if (tel.StartsWith("955"))
                {
                    // Numbers starting 955 are cut to 5 digits; other numbers starting 9 are
                    // returned unchanged.
                    if (tel.Length < 5) return "";
                    if (tel.Length > 5) return tel.Substring(0, 5);
                }
            }
            catch
            {
                return "";
            }
            // Reached when the number already has an allowed length, or matches no rule.
            return tel;
        }
        #endregion

        #region 获取及时通讯
        /// <summary>
        /// 获取及时通讯
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="enterID"></param>
        /// <param name="groupIDs">组id，用逗号分隔</param>
        /// <param name="times">时间</param>
        /// <returns></returns>
        public static DataSet GetChatList(string userID, string enterID, string groupIDs, ref string times)
        {
            // Stays null if the query throws, because the catch below ignores the error.
            DataSet chatDataSet = null;
            // The WHERE clause is left open after the user and all-staff conditions so that the
            // group condition, or just the closing parenthesis, can be added below; messages the
            // user sent to all staff or to a group are left out.
            string sql = "select enterid,type,(select id from tbl_user where logname=TBL_EnterChatList.userid and enterid=@enterid) sendid,(select name from tbl_user where logname=TBL_EnterChatList.userid and enterid=@enterid) sendname,userid,userid1,(select id from tbl_EnterGroup where groupname = TBL_EnterChatList.Userid1) groupid,content,fontcss,chattime,logdate from TBL_EnterChatList where chattime> @times and enterid=@enterid and (userid1=@userid or (userid1='" + MyCode.gb2312_iso8859("全体工号") + "' and userid <>@userid) ";
            List<MySqlParameter> paras = new List<MySqlParameter>();
            paras.Add(new MySqlParameter("@times", times));
            paras.Add(new MySqlParameter("@enterid", enterID));
            paras.Add(new MySqlParameter("@userid", userID));
            // With no groups the query returns only direct and all-staff messages.
            if (groupIDs != "")
            {
                string[] groups = groupIDs.Split(',');
                string[] groupParams = new string[groups.Length];
                for (int i = 0; i < groups.Length; i++)
                {
                    groupParams[i] = "@group" + i;
                    // Each group name gets its own parameter, @group0, @group1 and so on, after
                    // trimming spaces and single quotes, so "a, 'b'" binds "a" and "b".
                    paras.Add(new MySqlParameter(groupParams[i], MyCode.gb2312_iso8859(groups[i].Trim().Trim('\''))));
                }
                // The extra closing parenthesis ends the group OR opened in the base query;
                // ascending order puts the newest message last.
                sql += " or (userid1 in (" + string.Join(",", groupParams) + ") and userid <>@userid) ) order by chattime asc";
            }
            else sql += ") order by chattime asc";
            try
            {
                // chattime > @times is a strict comparison, so a message with exactly the previous
                // time is not returned again.
                chatDataSet = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, paras.ToArray());
            }
            catch { };
            if (chatDataSet != null && chatDataSet.Tables.Count > 0 && chatDataSet.Tables[0].Rows.Count > 0)
            {
                // times advances to the newest returned chattime, so the next poll gets only later
                // messages.
                times = Convert.ToDateTime(chatDataSet.Tables[0].Rows[chatDataSet.Tables[0].Rows.Count - 1]["chattime"]).ToString("yyyy-MM-dd HH:mm:ss");
            }
            // A failed query leaves times as it was, so the next call asks for the same messages.
            else if (chatDataSet != null) times = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return chatDataSet;
        }
        #endregion

        #region 根据号码获取客户信息
        /// <summary>
        /// 根据号码获取客户信息,客户名|工号
        /// </summary>
        /// <returns></returns>
        public static string GetKhNameNum(string phone)
        {
            string khName = "";
            string userNum = "";
            DataSet ds = null;
            // Numbers starting with 0 or 1 and 11 to 14 characters long, and numbers of exactly 7
            // or 8 characters, are looked up; any other number returns "|".
            if ((phone.StartsWith("0") || phone.StartsWith("1")) && phone.Length > 10 && phone.Length < 15)
            {
                string sql = "select name,vistorid,callnum from tbl_vistor where Officephone = @phone or Officephone1 = @phone or Mobilephone = @phone or Mobilephone1 = @phone";
                MySqlParameter mpara = new MySqlParameter("phone", phone);
                ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, mpara);

                if (ds != null && ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        khName = MyCode.iso8859_gb2312(ds.Tables[0].Rows[0]["name"].ToString());
                        // Only the first matching visitor is used. The result is
                        // "0|id*name|callnum" when a name exists and "1|id|callnum" when it is
                        // empty, so id 5 with callnum 8001 and a name gives "0|5*name|8001".
                        if (khName == "") khName = "1|" + ds.Tables[0].Rows[0]["vistorid"].ToString();
                        else khName = "0|" + ds.Tables[0].Rows[0]["vistorid"].ToString() + "*" + khName;
                        userNum = ds.Tables[0].Rows[0]["callnum"].ToString();
                    }
                }
            }
            else if (phone.Length == 7 || phone.Length == 8)
            {
                // Runs the same query and parsing as the branch above, for short local numbers.
                string sql = "select name,vistorid,callnum from tbl_vistor where Officephone = @phone or Officephone1 = @phone or Mobilephone = @phone or Mobilephone1 = @phone";
                MySqlParameter mpara = new MySqlParameter("phone", phone);
                ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, mpara);
                if (ds != null && ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        khName = MyCode.iso8859_gb2312(ds.Tables[0].Rows[0]["name"].ToString());
                        if (khName == "") khName = "1|" + ds.Tables[0].Rows[0]["vistorid"].ToString();
                        else khName = "0|" + ds.Tables[0].Rows[0]["vistorid"].ToString() + "*" + khName;
                        userNum = ds.Tables[0].Rows[0]["callnum"].ToString();
                    }
                }
            }
            // Without a match both parts are empty and the result is "|".
            return khName + "|" + userNum;
        }
        #endregion

        #region GetRandom 生成随机数,允许重复

        public static string GetRandom4(int minValue, int maxValue, int count)
        {
            string randomStr = "";
            // Digits are taken from this 0–9 table, so every index must fall in 0..9.
            int[] source = new int[10];
            for (int i = 0; i < 10; i++)
            {
                source[i] = i;//将0-9添加到数组中
            }
            int[] result = new int[count];//定义一个整数数组，用于保存生成的随机数
            Random rd = new Random();//定义一个Random类型的变量rd
            // Builds one digit per loop, so count 0 gives "" and count 4 gives a 4-character
            // string.
            for (int i = 0; i < count; i++)
            {
                int index = rd.Next(minValue, maxValue);//随机生成一个整数并赋值给变量index
                if (i == 0)//保证第一个数不为0
                {
                    // The first digit replaces the earlier draw with one from 1 up to maxValue
                    // minus one, so it is never 0 when maxValue is above 1 and minValue is ignored
                    // for it.
                    index = rd.Next(1, maxValue);
                    result[i] = source[index];//为变量赋值
                }
                else
                {
                    // Later digits come from minValue up to maxValue minus one; maxValue above 10
                    // or a negative minValue makes source[index] throw.
                    result[i] = source[index];//为数组赋值
                }
                randomStr += result[i].ToString();//将生成的数连接到字符串末尾
            }
            return randomStr;//输出生成的字符串
        }
        #endregion

    }



}
