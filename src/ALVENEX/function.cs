/*
 * Static helpers for an ASP.NET application that reads and writes MySQL through MyEnum.DBDB. They
 * cover a cached month key, per-enterprise role permissions, user and customer lookups,
 * phone-number checks and region lookups, chat polling and sign-task creation. Text read from the
 * database is passed through MyCode.iso8859_gb2312 before it is returned, and text written goes
 * through MyCode.gb2312_iso8859. HttpRuntime.Cache holds the month string and one role table per
 * enterprise, shared by all requests. GetSignTask reads process nodes through
 * GetNodesBySignIdAndLv and the two join helpers, and its SignTask is what CreateReturnId inserts.
 * ConvertTime converts between seconds since the epoch and local DateTime, and ReadIPAdress reads
 * an online XML IP lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Management;
using Newtonsoft.Json.Linq;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Data;
using MySql.Data.MySqlClient;
using System.Data.OleDb;
using System.Data.SqlClient;
using ALVENEX.Common;
using System.Globalization;
using System.Xml;

namespace ALVENEX
{
    /// <summary>
    /// function 的摘要说明
    /// </summary>
    public class function
    {
        /// <summary>
        /// Returns the current month as "yyyy-MM", built once and then served from the application
        /// cache until the first day of the next month. The return type is object, so callers must
        /// cast or call ToString.
        /// </summary>
        public static object GetCurrentMonthCache()
        {
            if (HttpRuntime.Cache["currentMonth"] == null)
            {
                DateTime dt = DateTime.Today;
                string year = dt.Year.ToString();
                string month = dt.Month.ToString();
                // Pads single-digit months so the key always has two month digits; month 3 becomes
                // "03" and the key "yyyy-03".
                if (Convert.ToInt32(month) < 10) { month = "0" + month; }
                string cacheYearAndMonth = year + '-' + month;
                // The expiry is midnight of the first day of next month: AddDays(-(day - 1)) moves
                // to day 1 of this month, and AddMonths(1) to day 1 of the next, for every day of
                // the month. NotRemovable keeps the entry from being evicted under memory pressure.
                HttpRuntime.Cache.Insert("currentMonth", cacheYearAndMonth, null, dt.AddDays(-dt.Day + 1).AddMonths(1), System.Web.Caching.Cache.NoSlidingExpiration,
                 System.Web.Caching.CacheItemPriority.NotRemovable, null);
            }
            // Reads back from the cache rather than returning the local string, so the value comes
            // from the cache on both the first call and later calls.
            return HttpRuntime.Cache["currentMonth"];
        }
        /// <summary>
        /// Returns the three-character permission code stored after functionID in the role's
        /// kfright list, or "" when the role, the function or the data is missing or any step
        /// throws. Roles are read once per enterprise into the cache and then filtered in memory.
        /// </summary>
        public static string GetRolePermision(string roleID, string functionID, string enterID)
        {

                DataSet dsTemp = null;
            string isright = "";
            try
            {
                // Each enterprise gets its own cache key, so roles of one enterprise never serve
                // another.
                string CacheTablename = "RoleRight_" + enterID;
                if (HttpRuntime.Cache[CacheTablename] == null)
                {
                    string selSql = "select id,kfright,haveoa from tbl_pos where enterid=@enterID";
                    MySqlParameter[] param1 =
                      { new MySqlParameter("@enterID", enterID) };
                    DataSet dSet = MyEnum.DBDB.ExecuteQuery(CommandType.Text, selSql, param1);
                    // Only a non-null result is cached; when the query gives null the table is
                    // queried again on the next call. The indexer sets no expiry, so changes to
                    // tbl_pos are not seen while the entry stays in the cache.
                    if (dSet != null) HttpRuntime.Cache[CacheTablename] = dSet;
                }
                dsTemp = (DataSet)HttpRuntime.Cache[CacheTablename];
                if (dsTemp != null && dsTemp.Tables.Count > 0 && dsTemp.Tables[0].Rows.Count > 0)
                {
                    // roleID is placed into a DataTable filter expression. A value the expression
                    // parser cannot read makes Select throw, and the catch then turns that into
                    // "".
                    DataRow[] dr1 = dsTemp.Tables[0].Select("id =" + roleID);
                    // A comma is put in front so that the first entry in kfright also matches ","
                    // + functionID. For ",A01,B02" and functionID "B02", IndexOf gives 4 and
                    // Substring(5, 3) returns "B02"; a functionID not in the list leaves "". If no
                    // row exists for roleID, dr1[0] throws and the catch returns "".
                    string kfright = "," + dr1[0]["kfright"].ToString();
                    int index1 = kfright.IndexOf("," + functionID);
                    // If fewer than three characters follow the match, Substring throws and the
                    // result is "".
                    if (index1 >= 0) isright = kfright.Substring(index1 + 1, 3);
                }
            }
            catch (Exception ex)
            {
                isright = "";
            }
            finally
            {
                // Only the local reference is cleared; the cached DataSet itself stays in
                // HttpRuntime.Cache.
                dsTemp = null;
            }
            return isright;
        }

        /// <summary>
        /// Get Name by userID
        /// </summary>
        /// <param name="userid">UserId</param>
        /// <returns></returns>
        public static string GetUserName(string userid,string enterid)
        {
            // An empty userid returns "" without a query. Otherwise the name is looked up by login
            // name within the enterprise, and "" is returned when there is no row.
            string username = "";
            if (userid != "")
            {
                MySqlParameter param1 =
                new MySqlParameter("@userId", MySqlDbType.String);
                param1.Value = userid;
                MySqlParameter param2 =
                 new MySqlParameter("@enterid", MySqlDbType.String);
                param2.Value = enterid;
                object name = MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select name from TBL_User where logname=@userId and enterid = @enterid", new MySqlParameter[]{
                param1,param2});
                if (name != null) username = MyCode.iso8859_gb2312(name.ToString());
            }
            return username;
        }
        /// <summary>
        /// Get Phone Region by phonenumber
        /// </summary>
        /// <param name="phoneNo"></param>
        /// <returns></returns>
        public static string GetPhoneRegion(string prefix, string phoneNo)
        {
            // Classifies a dialled number after removing a leading prefix and returns a region
            // label. Three-, five- and longer-than-five-character numbers each follow their own
            // rules. Four-character and one- or two-character numbers match no branch and give "".
            // Database lookups go through GetMobileRegion or direct queries on the area-code and
            // country tables.
            string PhoneRegion = "";

            try
            {
                string temp = phoneNo;
                // A null prefix or phoneNo throws here and the catch makes the result "".
                if (temp.StartsWith(prefix))
                    temp = temp.Substring(prefix.Length);
                // An empty number left after removing the prefix throws on Substring, and the
                // result is "".
                string firstChar = temp.Substring(0, 1);
                // Numbers starting with P or p return the unknown-region label at once, so the
                // final log line is not written for them.
                if (firstChar.ToUpper() == "P")
                    return "未知区域";
                bool IsSpecial = false;
                string sql;
                // For three characters, the first branch looks up a few fixed codes and then
                // two-digit area codes. For example, "025" queries citynum "25". Codes whose
                // second digit is 1, other than the listed ones, keep "".
                if (temp.Length == 3)
                {
                    switch (firstChar)
                    {
                        case "0":
                            if (temp == "010")
                                PhoneRegion = "北京市";
                            else if (temp == "001")
                                PhoneRegion = "美国、加拿大";
                            else if (temp == "007")
                                PhoneRegion = "俄罗斯";
                            else
                            {
                                if (temp.Substring(1, 1) != "1")
                                {
                                    sql = "select concat(region,cityname) from TBL_Phonesource where citynum=@citynum";
                                    object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@citynum", temp.Substring(1, 2)) });
                                    if (obj != null)
                                        PhoneRegion = MyCode.iso8859_gb2312(obj.ToString());
                                    else
                                        PhoneRegion = "";

                                    funsub.writeLogo("归属地查询", temp.Substring(1, 2) + PhoneRegion);
                                }
                            }
                            break;
                        default:
                            // A three-character number not starting with 0 is a special service
                            // when it starts with 10, 11 or 12. The numbers 400 and 800 get their
                            // own labels, and any other number keeps "".
                            if (temp.Substring(0, 2) == "10" || temp.Substring(0, 2) == "11" || temp.Substring(0, 2) == "12")
                                IsSpecial = true;
                            else if (temp == "400")
                                PhoneRegion = "400电话";
                            else if (temp == "800")
                                PhoneRegion = "800电话";
                            break;
                    }
                    if (IsSpecial)
                        PhoneRegion = "特服号";
                }
                else if (temp.Length == 5)
                {
                    // For five characters, numbers starting with 9, 10, 11 or 12 are labelled
                    // special service; any other five-character number keeps "".
                    firstChar = temp.Substring(0, 1);
                    if (firstChar == "9" || temp.Substring(0, 2) == "10" || temp.Substring(0, 2) == "11" || temp.Substring(0, 2) == "12")
                        IsSpecial = true;
                    if (IsSpecial)
                        PhoneRegion = "特服号";
                }
                else if (temp.Length > 5)
                {
                    // Numbers longer than five characters branch on the first three characters.
                    // Length six or more makes the fixed Substring calls in the "00" and area-code
                    // branches safe.
                    string second = temp.Substring(1, 1);
                    string third = temp.Substring(2, 1);
                    switch (firstChar)
                    {
                        case "0":
                            if (second == "0")
                            {
                                // For international numbers, the country code after "00" is tried
                                // as both two and three digits. For "0086…" the codes are "86" and
                                // "861", and the first returned row wins.
                                sql = "select Countryname from TBL_Country where Ldc=@ldc2 or ldc =@ldc3";
                                object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@ldc2", temp.Substring(2, 2)), new MySqlParameter("@ldc3", temp.Substring(2, 3)) });
                                if (obj != null)
                                    PhoneRegion = MyCode.iso8859_gb2312(obj.ToString());
                                else
                                    PhoneRegion = "";

                                funsub.writeLogo("归属地查询", temp.Substring(2, 3) + PhoneRegion);
                            }
                            else if (second == "1")
                            {
                                // For "01…", the next digit picks the case. A 0 means the Beijing
                                // code, and a mobile second digit means a mobile number written
                                // with a leading 0: "013912345678" looks up "1391234". A number
                                // shorter than eight characters gives "".
                                if (third == "0")
                                    PhoneRegion = "北京市";
                                else if (third == "3" || third == "4" || third == "5" || third == "7" || third == "8")
                                    if (temp.Length >= 8)
                                        PhoneRegion = GetMobileRegion(temp.Substring(1, 7));
                                    else
                                        PhoneRegion = "";
                                else
                                    PhoneRegion = "未知区域";
                                // Math.Min keeps the logged substring inside the string when temp
                                // has fewer than eight characters; for six characters it logs
                                // five.
                                funsub.writeLogo("归属地查询", temp.Substring(1, Math.Min(7, temp.Length - 1)) + PhoneRegion);
                            }
                            else
                            {
                                // Other numbers with a leading 0 are matched on a two- or
                                // three-digit area code. "02512345678" queries "25" and "251", and
                                // no match gives the unknown-region label.
                                sql = "select concat(region,cityname) from TBL_Phonesource where citynum=@citynum2 or citynum=@citynum3";
                                object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@citynum2", temp.Substring(1, 2)), new MySqlParameter("@citynum3", temp.Substring(1, 3)) });
                                if (obj != null)
                                    PhoneRegion = MyCode.iso8859_gb2312(obj.ToString());
                                else
                                    PhoneRegion = "未知区域";

                                funsub.writeLogo("归属地查询", temp.Substring(1, 2) + PhoneRegion);
                            }
                            break;
                        // Mobile numbers without a leading 0 are looked up by their first seven
                        // digits, so "13912345678" uses "1391234". Other second digits give the
                        // unknown-region label.
                        case "1":
                            if (second == "3" || second == "4" || second == "5" || second == "7" || second == "8")
                                if (temp.Length >= 7)
                                    PhoneRegion = GetMobileRegion(temp.Substring(0, 7));
                                else
                                    PhoneRegion = "";
                            else
                                PhoneRegion = "未知区域";
                            break;
                        // Numbers starting 2, 3, 5, 6, 7 or 8 are labelled local. Numbers starting
                        // with 4, 9 or a non-digit match no case and keep "".
                        case "2":
                        case "3":
                        case "5":
                        case "6":
                        case "7":
                        case "8":
                            PhoneRegion = "本地号码";
                            break;
                    }
                }
            }
            catch
            {
                // Any exception, including a failed query, is turned into "", and the call is
                // still logged below.
                PhoneRegion = "";
            }
            funsub.writeLogo("归属地GetPhoneRegion", "prefix=" + prefix + "--phoneNo=" + phoneNo + "结果=" + PhoneRegion);
            return PhoneRegion;
        }

        /// <summary>
        /// Get Region by phone number
        /// </summary>
        /// <param name="call"></param>
        /// <returns></returns>
        public static string GetMobileRegion(string call)
        {
            // Looks up the city for a mobile number prefix. Callers pass seven digits, and the
            // unknown-region label is returned when no row exists.
            string sqlregion = "select city from TBL_Telsource where num = @num";
            object objregion = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sqlregion, new MySqlParameter[] { new MySqlParameter("@num", call) });
            if (objregion != null)
                return MyCode.iso8859_gb2312(objregion.ToString());
            else
                return "未知区域";
        }

        //判断外呼区域
        public static string outcall(string phone)
        {
            // Finds the region of an outgoing number for the enterprise held in the session. It
            // first strips a "97" prefix or the enterprise's local_ipcode prefix, then branches on
            // the shape of the number. Query failures are not caught and reach the caller.
            string oregion = "未知区域";
            //判断本区号
            if (phone.Length >= 2)
            {
                // Convert.ToInt32 of a missing session value gives 0, so the query then asks for
                // enterprise id 0.
                string sql = "select local_ipcode from TBL_EnterpriseU where id=" + Convert.ToInt32(System.Web.HttpContext.Current.Session["enterid"]).ToString();
                // Each lookup runs a scalar query to test for a row and then the same query again
                // to read it.
                if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql) != null)
                {
                    string ipcode = "";
                    ipcode = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql).Tables[0].Rows[0]["local_ipcode"].ToString();
                    // A leading "97" is removed before the enterprise prefix is checked, so the
                    // two are never both stripped. An empty local_ipcode matches any number and
                    // strips nothing.
                    if (phone.Substring(0, 2) == "97")
                    {
                        phone = phone.Substring(2);
                    }
                    else if (phone.Length >= ipcode.Length)
                    {
                        if (phone.Substring(0, ipcode.Length) == ipcode)
                        {
                            phone = phone.Substring(ipcode.Length);
                        }
                    }
                }
            }
            if (phone.Length > 2)
            {
                //手机无前缀
                if (phone.Substring(0, 1) == "1" && phone.Length == 11)
                {
                    if (phone.Length > 6)
                    {
                        if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select city from tbl_telsource where num=@num", new MySqlParameter("@num", phone.Substring(0, 7))) != null)
                        {
                            oregion = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select city from tbl_telsource where num=@num", new MySqlParameter("@num", phone.Substring(0, 7))).Tables[0].Rows[0]["city"].ToString();
                        }
                    }
                }
                //手机号有01前缀
                else if (phone.Substring(0, 2) == "01" && phone.Substring(2, 1) != "0" && phone.Length == 12)
                {
                    if (phone.Length > 7)
                    {
                        if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select city from tbl_telsource where num=@num", new MySqlParameter("@num", phone.Substring(1, 7))) != null)
                        {
                            oregion = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select city from tbl_telsource where num=@num", new MySqlParameter("@num", phone.Substring(1, 7))).Tables[0].Rows[0]["city"].ToString();
                        }
                    }
                }
                else
                {
                    //输入为国际号码
                    if (phone.Substring(0, 2) == "00")
                    {
                        if (phone.Length > 5)
                        {
                            if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select Countryname from TBL_Country where Ldc=@ldc1 or Ldc=@ldc2 or Ldc=@ldc3 or Ldc=@ldc4", new MySqlParameter("@ldc1", phone.Substring(2, 1)), new MySqlParameter("@ldc2", phone.Substring(2, 2)), new MySqlParameter("@ldc3", phone.Substring(2, 3)), new MySqlParameter("@ldc4", phone.Substring(2, 4))) != null)
                            {
                                oregion = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Countryname from TBL_Country where Ldc=@ldc1 or Ldc=@ldc2 or Ldc=@ldc3 or Ldc=@ldc4", new MySqlParameter("@ldc1", phone.Substring(2, 1)), new MySqlParameter("@ldc2", phone.Substring(2, 2)), new MySqlParameter("@ldc3", phone.Substring(2, 3)), new MySqlParameter("@ldc4", phone.Substring(2, 4))).Tables[0].Rows[0]["Countryname"].ToString();
                            }
                        }
                    }//输入的号码带0
                    else if (phone.Substring(0, 1) == "0")
                    {
                        if (phone.Length > 3)
                        {
                            if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(1, 2)), new MySqlParameter("@citynum3", phone.Substring(1, 3))) != null)
                            {
                                string Region = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(1, 2)), new MySqlParameter("@citynum3", phone.Substring(1, 3))).Tables[0].Rows[0]["Region"].ToString();
                                oregion = Region + MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(1, 2)), new MySqlParameter("@citynum3", phone.Substring(1, 3))).Tables[0].Rows[0]["Cityname"].ToString();
                            }
                        }
                    }
                    else
                    {
                        // Numbers longer than eight characters with no leading 0 are read as an
                        // area code without the 0. Shorter ones are taken as local numbers and use
                        // the enterprise's own local_ldc.
                        if (phone.Length > 8)
                        {
                            if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(0, 2)), new MySqlParameter("@citynum3", phone.Substring(0, 3))) != null)
                            {
                                string Region = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(0, 2)), new MySqlParameter("@citynum3", phone.Substring(0, 3))).Tables[0].Rows[0]["Region"].ToString();
                                oregion = Region + MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum2 or Citynum=@citynum3", new MySqlParameter("@citynum2", phone.Substring(0, 2)), new MySqlParameter("@citynum3", phone.Substring(0, 3))).Tables[0].Rows[0]["Cityname"].ToString();
                            }
                        }
                        else
                        {
                            // Only when the enterprise's local_ldc names a row of tbl_phonesource.
                            if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select Cityname from tbl_phonesource where Citynum=(select local_ldc from TBL_EnterpriseU where id=@enterid)", new MySqlParameter("@enterid", Convert.ToInt32(System.Web.HttpContext.Current.Session["enterid"]))) != null)
                            {
                                string Region = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum", new MySqlParameter("@citynum", MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select local_ldc from TBL_EnterpriseU where id=" + Convert.ToInt32(System.Web.HttpContext.Current.Session["enterid"]).ToString()).Tables[0].Rows[0]["local_ldc"].ToString())).Tables[0].Rows[0]["Region"].ToString();
                                oregion = Region + MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Cityname,Region,Area from tbl_phonesource where Citynum=@citynum", new MySqlParameter("@citynum", MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select local_ldc from TBL_EnterpriseU where id=" + Convert.ToInt32(System.Web.HttpContext.Current.Session["enterid"]).ToString()).Tables[0].Rows[0]["local_ldc"].ToString())).Tables[0].Rows[0]["Cityname"].ToString();
                            }
                        }
                    }
                }
            }
            // Region text from the database is converted before it is returned; the fixed
            // unknown-region label is returned as it is.
            if (oregion == "未知区域")
            {
                return oregion;
            }
            else
            {
                return MyCode.iso8859_gb2312(oregion);
            }

        }//outcall

        //检查手机号是否正确
        public static string CheckPhone(string phone)
        {
            // Removes # and * and then checks the length allowed by the leading characters. It
            // returns "" when the number is too short, the first allowed characters when it is too
            // long, and the stripped number otherwise.
            string rephone = phone.Replace("#", "").Replace("*", "");
            // An input that is empty after stripping throws here, outside the try, so the
            // exception reaches the caller.
            string first = rephone.Substring(0, 1);
            string sec = "";
            try
            {
                // Numbers shorter than three characters are rejected unless they start with P or
                // p. Such numbers match no case below and come back unchanged.
                if (rephone.Length < 3 && rephone.ToUpper()[0] != 'P')
                    return "";
                else if (rephone.Length > 1)
                    sec = rephone.Substring(1, 1);

                switch (first)
                {
                    case "0":
                        // International numbers starting "00" must have 13 or 14 characters;
                        // longer ones are cut to 14.
                        if (sec == "0")
                        {
                            if (rephone.Length < 13)
                                return "";
                            else if (rephone.Length > 14)
                                return rephone.Substring(0, 14);
                        }
                        else
                        {
                            string first3 = rephone.Substring(0, 3);
                            // These area codes take exactly 11 characters; any other code starting
                            // with 0 takes 11 or 12. mincity.Contains tests the three digits against
                            // the comma-joined list.
                            string mincity = "010,020,021,022,023,024,025,027,028,029";
                            if (mincity.Contains(first3))
                            {
                                if (rephone.Length < 11)
                                    return "";
                                else if (rephone.Length > 11)
                                    return rephone.Substring(0, 11);
                            }
                            else
                            {
                                if (rephone.Length < 11)
                                    return "";
                                else if (rephone.Length > 12)
                                    return rephone.Substring(0, 12);
                            }
                        }
                        break;
                    case "1":
                        // Mobile numbers whose second digit is 3, 4, 5 or 8 must have exactly 11
                        // characters, so "1391234567890" becomes "13912345678".
                        if (sec == "3" || sec == "4" || sec == "5" || sec == "8")
                        {
                            if (rephone.Length < 11)
                                return "";
                            else if (rephone.Length > 11)
                                return rephone.Substring(0, 11);
                        }
                        else if(sec== "0" || sec == "1" || sec == "2")
                        {
                            // Service numbers starting 10, 11 or 12 keep three to five characters.
                            // Any other second digit after 1 is rejected.
                            if (rephone.Length < 3)
                                return "";
                            else if (rephone.Length > 5)
                                return rephone.Substring(0, 5);
                        }
                        else return "";
                        break;
                    // Local numbers with these first digits keep seven or eight characters.
                    case "2":
                    case "3":
                    case "5":
                    case "6":
                    case "7":
                        if (rephone.Length < 7)
                            return "";
                        else if (rephone.Length > 8)
                            return rephone.Substring(0, 8);
                        break;
                    case "4":
                    case "8":
                        // Numbers starting with 400 or 800 must have exactly ten characters. Other
                        // numbers starting with 4 or 8 follow the local seven-to-eight rule.
                        if (rephone.StartsWith("400") || rephone.StartsWith("800"))
                        {
                            if (rephone.Length < 10)
                                return "";
                            else if(rephone.Length>10)
                                return rephone.Substring(0, 10);
                        }
                        else
                        {
                            if (rephone.Length < 7)
                                return "";
                            else if (rephone.Length > 8)
                                return rephone.Substring(0, 8);
                        }
                        break;
                    case "9":
                        // Numbers starting with 955 are cut to five characters. Other numbers
                        // starting with 9, or with a non-digit, leave the switch and are returned
                        // unchanged.
                        if (rephone.StartsWith("955"))
                        {
                            if (rephone.Length < 5)
                                return "";
                            else if (rephone.Length > 5)
                                return rephone.Substring(0, 5);
                        }
                        break;
                }
            }
            catch
            {
                return "";
            }
            return rephone;
        }

        //得到聊天的数据
        public static DataSet GetChatList(string userID, string enterID, string groupIDs, ref string times)
        {
            // Returns chat messages newer than times for the enterprise. It matches messages sent
            // to userID, messages sent by others to the all-staff target, and, when groupIDs is
            // given, messages sent by others to those groups. times is passed by ref and moved
            // forward for the next poll.
            DataSet ds = null;
            //得到聊天的数据
            string sql = "select enterid,type,(select id from tbl_user where logname=TBL_EnterChatList.userid and enterid=@enterID) sendid,(select name from tbl_user where logname=TBL_EnterChatList.userid and enterid=@enterID) sendname,userid,userid1,(select id from tbl_EnterGroup where groupname = TBL_EnterChatList.Userid1) groupid,content,fontcss,chattime,logdate from TBL_EnterChatList where chattime> @times and enterid=@enterID and (userid1=@userID or (userid1='" + MyCode.gb2312_iso8859("全体工号") + "' and userid <>@userID) ";
            List<MySqlParameter> paramList = new List<MySqlParameter>
                { new MySqlParameter("@enterID", enterID), new MySqlParameter("@times", times), new MySqlParameter("@userID", userID) };
            // groupIDs is a comma-separated list of group names, matched against userid1. Each
            // name gets its own parameter: "'Sales','O''Brien'" becomes Sales and O'Brien as
            // @groupID0 and @groupID1.
            if (groupIDs != "")
            {
                List<string> groupParams = new List<string>();
                foreach (string g in groupIDs.Split(','))
                {
                    string groupName = g.Trim();
                    // Matching single or double quotes are removed, and doubled single quotes
                    // inside single or double quotes become one.
                    if (groupName.Length >= 2 && ((groupName.StartsWith("'") && groupName.EndsWith("'")) || (groupName.StartsWith("\"") && groupName.EndsWith("\""))))
                        groupName = groupName.Substring(1, groupName.Length - 2).Replace("''", "'");
                    string pName = "@groupID" + groupParams.Count.ToString();
                    groupParams.Add(pName);
                    paramList.Add(new MySqlParameter(pName, MyCode.gb2312_iso8859(groupName)));
                }
                // The closing parenthesis here, or in the else branch, ends the group opened after
                // enterid in the base query; both endings sort by chattime.
                sql = sql + " or (userid1 in (" + string.Join(",", groupParams) + ") and userid <>@userID) ) order by chattime asc";
            }
            else sql += ") order by chattime asc";
            MySqlParameter[] param1 = paramList.ToArray();
            // Query errors are swallowed and ds stays null; times then stays as it was, so the
            // next call asks for the same messages again. When no new message comes back, times
            // is reset to the current time.
            try
            {
                ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, param1);
            }
            catch
            {
            }
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Because rows are sorted by chattime ascending, the last row carries the newest
                // time, and that time becomes the lower bound of the next call.
                times = Convert.ToDateTime(ds.Tables[0].Rows[ds.Tables[0].Rows.Count - 1]["chattime"]).ToString("yyyy-MM-dd HH:mm:ss");
            }
            else if (ds != null) times = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return ds;
        }

        /// <summary>
        /// 得到客户的姓名和编号，编号前置1为未录入
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static string GetKhNameNum(string phone)
        {
            // Finds a customer by any of four phone columns. It returns "0|vistorid*name|callnum"
            // when a name exists, "1|vistorid|callnum" when the name is blank, and "|" when
            // nothing matches. For vistorid 12, name Li and callnum 3 the result is "0|12*Li|3".
            string khName = "", userNum = "";
            System.Data.DataSet _ds = null;
            // Only numbers starting with 0 or 1 with 11 to 14 characters, or numbers of seven or
            // eight characters, are looked up; other lengths return "|".
            if ((phone.StartsWith("0") || phone.StartsWith("1")) && phone.Length > 10 && phone.Length < 15)
            {
                string sql = "select name,vistorid,callnum from tbl_vistor where Officephone = @phone or Officephone1 = @phone or Mobilephone = @phone or Mobilephone1 = @phone";
                MySqlParameter param1 =
                            new MySqlParameter("phone", phone);
                _ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, param1);
                if (_ds != null && _ds.Tables.Count > 0)
                {
                    if (_ds.Tables[0].Rows.Count > 0)
                    {
                        khName = MyCode.iso8859_gb2312(_ds.Tables[0].Rows[0]["name"].ToString());
                        // The blank test runs on the converted name, and only the first matching
                        // row is used.
                        if (khName == "") khName = "1|" + _ds.Tables[0].Rows[0]["vistorid"].ToString();
                        else khName = "0|" + _ds.Tables[0].Rows[0]["vistorid"].ToString() + "*" + khName;
                        userNum = _ds.Tables[0].Rows[0]["callnum"].ToString();
                    }
                }

            }
            else if (phone.Length == 7 || phone.Length == 8)
            {
                string sql = "select name,vistorid,callnum from tbl_vistor where Officephone = @phone or Officephone1 = @phone or Mobilephone = @phone or Mobilephone1 = @phone";
                MySqlParameter param1 =
                            new MySqlParameter("phone", phone);
                _ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, param1);
                if (_ds != null && _ds.Tables.Count > 0)
                {
                    if (_ds.Tables[0].Rows.Count > 0)
                    {
                        khName = MyCode.iso8859_gb2312(_ds.Tables[0].Rows[0]["name"].ToString());
                        if (khName == "") khName = "1|" + _ds.Tables[0].Rows[0]["vistorid"].ToString();
                        else khName = "0|" + _ds.Tables[0].Rows[0]["vistorid"].ToString() + "*" + khName;
                        userNum = _ds.Tables[0].Rows[0]["callnum"].ToString();
                    }
                }
            }
            return khName + "|" + userNum;
        }

        //得到4位随机数，从0到9选择，可重复
        public static string GetRandom4(int minValue, int maxValue, int count)
        {
            // Builds count random digits as a string. arr maps each index to the same digit, so
            // maxValue must be at most 10 or the lookup is out of range.
            string randomStr = "";
            int[] arr = new int[10];
            for (int i = 0; i < 10; i++)
            {
                arr[i] = i;
            }
            int[] RandomArr = new int[count];
            Random rand = new Random();
            for (int i = 0; i < count; i++)
            {
                int index = rand.Next(minValue, maxValue);
                if (i == 0)
                {
                    // The first digit is redrawn from 1 upward, ignoring minValue, so
                    // GetRandom4(0, 10, 4) gives four digits with no leading zero.
                    index = rand.Next(1, maxValue);
                    RandomArr[i] = arr[index];
                }
                else
                {
                    RandomArr[i] = arr[index];
                }
                randomStr += RandomArr[i].ToString();
            }
            return randomStr;
        }

        //签审人员
        public static List<TBL_SignProcNode> GetNodesBySignIdAndLv(int sId, int sLv)
        {
            // Reads every node of sign process sId at level sLv into TBL_SignProcNode objects,
            // converting the text columns, and rethrows any error to the caller.
            try
            {
                List<TBL_SignProcNode> list = new List<TBL_SignProcNode>();
                TBL_SignProcNode dataEntity;
                string strSql = string.Format("select * from tbl_sign_proc_node where SignId='{0}' and SignLevel='{1}'",sId,sLv);
                using (System.Data.Common.DbDataReader dr = MyEnum.DBDB.ExecuteReader(CommandType.Text, strSql))
                {
                    while (dr.Read())
                    {
                        dataEntity = new TBL_SignProcNode();
                        dataEntity.Id = Convert.ToInt32(dr["Id"]);
                        dataEntity.SignId = Convert.ToInt32(dr["SignId"]);
                        dataEntity.SignLevel = Convert.ToInt32(dr["SignLevel"]);
                        dataEntity.UserId = Convert.ToInt32(dr["UserId"]);
                        dataEntity.UserName = MyCode.iso8859_gb2312(dr["UserName"].ToString());
                        dataEntity.Position = MyCode.iso8859_gb2312(dr["Position"].ToString());
                        dataEntity.Sure = MyCode.iso8859_gb2312(dr["Sure"].ToString());
                        dataEntity.Negative = MyCode.iso8859_gb2312(dr["Negative"].ToString());
                        list.Add(dataEntity);
                    }
                    dr.Close();
                }
                return list;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Joins node user ids with commas, so ids 3, 7 and 9 give "3,7,9". An empty list gives "".
        /// </summary>
        public static string GetSignUserIdsByNodes(List<TBL_SignProcNode> nodes)
        {
            string userIds = string.Empty;
            foreach (TBL_SignProcNode node in nodes)
            {
                userIds += node.UserId.ToString() + ",";
            }
            if (!string.IsNullOrEmpty(userIds))
            {
                // Removes the comma added after the last id.
                userIds = userIds.Substring(0, userIds.Length - 1);
            }
            return userIds;
        }

        /// <summary>
        /// Same join as GetSignUserIdsByNodes, using the user names.
        /// </summary>
        public static string GetSignUserNamesByNodes(List<TBL_SignProcNode> nodes)
        {
            string userNames = string.Empty;
            foreach (TBL_SignProcNode node in nodes)
            {
                userNames += node.UserName + ",";
            }
            if (!string.IsNullOrEmpty(userNames))
            {
                userNames = userNames.Substring(0, userNames.Length - 1);
            }
            return userNames;
        }

        //获取签审任务
        public static SignTask GetSignTask(string qianshentype, string ContactName, string userId, string name, string qianshen, string zhipaiName)
        {
            // Builds an unsaved sign task named by today's date and the contact name, for form
            // type 4, starting at level 1 with status 1. Times are stored as strings in the
            // current culture format.
            SignTask st = new SignTask();
            st.TaskName = DateTime.Now.ToString("yyyy-MM-dd") + ContactName;
            st.TaskStatus = 1;
            st.SignLevel = 1;
            st.LastSignTime = DateTime.Now.ToString();
            st.CreateTime = DateTime.Now.ToString();
            st.CreateUserId = Convert.ToInt32(userId);
            st.CreateUserName = MyCode.iso8859_gb2312(Convert.ToString(name));
            // Type "0" uses a defined process: qianshen is its id, and the level-1 nodes supply
            // the user ids and names. Convert.ToInt32 throws on a non-numeric qianshen.
            if (qianshentype == "0")
            {
                st.SginId = Convert.ToInt32(qianshen);
                List<TBL_SignProcNode> list1 = GetNodesBySignIdAndLv(st.SginId, 1);
                st.SignLevel = 1;
                st.SignUserIds = GetSignUserIdsByNodes(list1);
                st.SignUserNames = GetSignUserNamesByNodes(list1);
                st.Type = 1;
            }
            // Type "1" assigns users directly: qianshen holds the ids and zhipaiName the names,
            // with process id 0. Any other type leaves these fields unset.
            if (qianshentype == "1")
            {
                st.SginId = 0;
                st.SignUserIds = qianshen;
                st.SignUserNames = zhipaiName;
                st.Type = 2;
                st.SignProcNodeUserid = qianshen;
            }
            st.FormType = 4;
            return st;
        }

        /// <summary>
        /// create sign task
        /// </summary>
        /// <param name="inDB"></param>
        /// <returns></returns>
        public static int CreateReturnId(SignTask inDB)
        {
            // Inserts a sign task and returns the new row's id. Values are first placed in a typed
            // parameter array and then copied into the @-named parameters the insert actually
            // uses, with text converted by gb2312_iso8859.
            try
            {
                MySqlParameter[] paras = new MySqlParameter[]
                {
                    new MySqlParameter("?TaskName",MySqlDbType.VarChar,50),
                    new MySqlParameter("?TaskStatus",MySqlDbType.Int32,4),
                    new MySqlParameter("?SginId",MySqlDbType.Int32,4),
                    new MySqlParameter("?SignUserIds",MySqlDbType.VarChar,50),
                    new MySqlParameter("?SignUserNames",MySqlDbType.VarChar,50),
                    new MySqlParameter("?Type",MySqlDbType.Int32,4),
                    new MySqlParameter("?StatusLevel",MySqlDbType.Int32,4),
                    new MySqlParameter("?SignLevel",MySqlDbType.Int32,4),
                    new MySqlParameter("?FormType",MySqlDbType.Int32,4),
                    new MySqlParameter("?CreateTime",MySqlDbType.DateTime),
                    new MySqlParameter("?CreateUserId",MySqlDbType.Int32,4),
                    new MySqlParameter("?CreateUserName",MySqlDbType.VarChar,20),
                    new MySqlParameter("?LastSignTime",MySqlDbType.DateTime),
                    new MySqlParameter("?OrderType",MySqlDbType.Int32,4),
                    new MySqlParameter("?SignProcNodeUserid",MySqlDbType.VarChar,100)
                };
                paras[0].Value = inDB.TaskName;
                paras[1].Value = inDB.TaskStatus;
                paras[2].Value = inDB.SginId;
                paras[3].Value = inDB.SignUserIds;
                // Null names become "" so the ToString calls when the insert parameters are built
                // do not throw.
                paras[4].Value = (inDB.SignUserNames == null ? "" : inDB.SignUserNames);
                paras[5].Value = inDB.Type;
                paras[6].Value = inDB.StatusLevel;
                paras[7].Value = inDB.SignLevel;
                paras[8].Value = inDB.FormType;
                paras[9].Value = inDB.CreateTime;
                paras[10].Value = inDB.CreateUserId;
                paras[11].Value = (inDB.CreateUserName == null ? "" : inDB.CreateUserName);
                paras[12].Value = inDB.LastSignTime;
                paras[13].Value = 1;
                
                // For a defined process, SignProcNodeUserid lists the users of all levels of that
                // process, not only level 1; rows 3, 7 and 9 give "3,7,9". For direct assignment
                // it takes the task's own value.
                if (inDB.SginId != 0)
                {
                    DataTable dt=CommonMethod.GetDataTable("select UserId from tbl_sign_proc_node where signid=" + inDB.SginId.ToString());
                    var strId1 = string.Empty;
                    if (dt.Rows.Count>0)
                    {
                        for (int i = 0; i <= dt.Rows.Count-1; i++)
                        {
                            strId1 = strId1 + dt.Rows[i]["UserId"].ToString() + ",";
                        }
                    }
                    if (!string.IsNullOrEmpty(strId1))
                        strId1 = strId1.Remove(strId1.Length - 1, 1);
                    paras[14].Value = strId1;
                }
                else
                {
                    paras[14].Value = inDB.SignProcNodeUserid;
                }
                // The insert and SELECT LAST_INSERT_ID() run as one command, so ExecuteScalar
                // returns the id of the inserted row.
                string sqlTask = "insert into tbl_sign_task(AlterTime,TaskName,TaskStatus,SginId,SignUserIds,SignUserNames,Type,StatusLevel,SignLevel,FormType,CreateTime,CreateUserId,CreateUserName,LastSignTime,OrderType,SignProcNodeUserid)values(@AlterTime,@TaskName,@TaskStatus,@SginId,@SignUserIds,@SignUserNames,@Type,@StatusLevel,@SignLevel,@FormType,@CreateTime,@CreateUserId,@CreateUserName,@LastSignTime,@OrderType,@SignProcNodeUserid);SELECT LAST_INSERT_ID() AS Id";
                MySqlParameter[] taskParas = new MySqlParameter[]
                {
                    new MySqlParameter("@AlterTime", MyCode.gb2312_iso8859(DateTime.Now.ToString())),
                    new MySqlParameter("@TaskName", MyCode.gb2312_iso8859(paras[0].Value.ToString())),
                    new MySqlParameter("@TaskStatus", paras[1].Value),
                    new MySqlParameter("@SginId", paras[2].Value),
                    new MySqlParameter("@SignUserIds", MyCode.gb2312_iso8859(paras[3].Value.ToString())),
                    new MySqlParameter("@SignUserNames", MyCode.gb2312_iso8859(paras[4].Value.ToString())),
                    new MySqlParameter("@Type", paras[5].Value),
                    new MySqlParameter("@StatusLevel", paras[6].Value),
                    new MySqlParameter("@SignLevel", paras[7].Value),
                    new MySqlParameter("@FormType", paras[8].Value),
                    new MySqlParameter("@CreateTime", MyCode.gb2312_iso8859(paras[9].Value.ToString())),
                    new MySqlParameter("@CreateUserId", paras[10].Value),
                    new MySqlParameter("@CreateUserName", MyCode.gb2312_iso8859(paras[11].Value.ToString())),
                    new MySqlParameter("@LastSignTime", MyCode.gb2312_iso8859(paras[12].Value.ToString())),
                    new MySqlParameter("@OrderType", paras[13].Value),
                    new MySqlParameter("@SignProcNodeUserid", MyCode.gb2312_iso8859(paras[14].Value.ToString()))
                };
                object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sqlTask, taskParas);
                // Convert.ToInt32 of a null result gives 0.
                return System.Convert.ToInt32(obj);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

    /// <summary>
    /// Converts between seconds since the epoch (as uint or int) and local DateTime. It uses one
    /// local origin and the current zone's daylight delta.
    /// </summary>
    public sealed class ConvertTime
    {
        private ConvertTime() { }
        /// <summary>
        /// The epoch is converted to local time once, when the class is first used, so every
        /// conversion uses the offset that was in effect at the epoch and adds daylight time
        /// separately.
        /// </summary>
        private static DateTime origin = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0));
        public static DateTime ToDateTime(uint time_t)
        {
            // Seconds become 100-nanosecond ticks; time_t is widened to long first, so 60 gives
            // 600,000,000 ticks, one minute.
            DateTime dt = origin + new TimeSpan(time_t * 10000000L);
            // When the result falls in daylight time, the year's daylight delta is added.
            if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(dt))
            {
                DaylightTime dl = TimeZone.CurrentTimeZone.GetDaylightChanges(dt.Year);
                dt += dl.Delta;
            }
            return dt;
        }

        public static string ToTimeString(uint time_t)
        {
            string time = "";
            // Zero gives an empty string instead of a time.
            if (time_t == 0)
            {
                time = "";
            }
            else
            {
                DateTime dt = origin + new TimeSpan(time_t * 10000000L);
                // The delta is added here without the daylight-time check that ToDateTime makes,
                // and the result is formatted in the current culture.
                DaylightTime dl = TimeZone.CurrentTimeZone.GetDaylightChanges(dt.Year);
                dt += dl.Delta;
                time = Convert.ToString(dt);
            }
            return time;
        }

        /// <summary>
        /// Reverses ToDateTime: the daylight delta is removed for daylight times, and then the
        /// elapsed ticks are divided down to whole seconds.
        /// </summary>
        public static int To_time_t(DateTime time)
        {
            DateTime dt = time;
            if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(dt))
            {
                DaylightTime dl = TimeZone.CurrentTimeZone.GetDaylightChanges(dt.Year);
                dt -= dl.Delta;
            }
            long n10000000 = 10000000L;
            long n = dt.Ticks - origin.Ticks;
            // Integer division drops fractions of a second, so 1.9 seconds after the origin gives
            // 1.
            return (int)(n / n10000000);
        }


        #region 判断是否为时间
        /// <summary>
        /// Returns whether Convert.ToDateTime can parse the string in the current culture. A null
        /// string returns true, because Convert.ToDateTime gives DateTime.MinValue for null.
        /// </summary>
        public static bool Istime(string time)
        {
            try
            {
                Convert.ToDateTime(time);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region 返回格式化的时间
        public static string Cutime(DateTime time)
        {
            try
            {
                // Times from today show only the short time; other days show the month-day
                // pattern, both in the current culture.
                if (DateTime.Now.Date == time.Date)
                {
                    return string.Format("{0:t}", time);//只显示时间

                }
                else
                {
                    return string.Format("{0:M}", time);//返回月份,日，前提是这个不是今天的数据，否则就只返回时间
                }
            }
            catch
            {
                return "";
            }
        }
        #endregion

        #region 返回格式化的时间
        public static string Cutime2(DateTime time)
        {
            try
            {
                // Formats as two-digit month and day followed by 24-hour hours and minutes.
                return string.Format("{0:MM-dd HH:mm}", time);
            }
            catch
            {
                return "";
            }
        }
        #endregion
    }

    public class ReadIPAdress
    {

        public ReadIPAdress()
        {
        }

        /// <summary>
        /// 使用有道词典IP在线查询服务
        /// </summary>
        /// <param name="strIP">IP值</param>
        /// <returns></returns>
        public static string GetstringIpAddress(string strIP)
        {
            // Looks up the location of an IP address through an online XML service. strIP is
            // appended to the query string as it is.
            string url = "http://www.youdao.com/smartresult-xml/search.s?type=ip&q=" + strIP;

            string allIP = "";
            // The reader fetches and parses the response directly; network or XML errors are not
            // caught and reach the caller.
            using (XmlReader reader = XmlReader.Create(url))
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Text:
                            // Each text node that differs from the queried IP overwrites allIP, so
                            // the last such node is returned, and "" when there is none.
                            if (string.Format("{0}", reader.Value).Trim() != strIP)
                            {
                                allIP = string.Format("{0}", reader.Value).Trim();
                            }
                            break;
                    }
                }
            }
            return allIP;
        }
    }
}
