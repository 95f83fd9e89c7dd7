/*
 * Handles a mobile upload of a location or clock-in or clock-out punch and records it in MySQL.
 * ProcessRequest gathers optional request fields and looks up the enterprise by account name. For
 * any subtype but "2", it first calls isRange (GPS) or isRange_wifi. These resolve the user's
 * monthly shift and the newest check rule for it, write a tbl_attendinfo row and return a
 * "1-"-prefixed string on success. Only then is a tbl_location row stored with the distance taken
 * from that string. Subtype "2" stores a location row with no attendance step. Every reply is a
 * one-element JSON array with a result field, and writeLogo appends diagnostics to
 * log\ServerLog.txt.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Data;
using MySql.Data.MySqlClient;

namespace ALVENEX.handle
{
    /// <summary>
    /// uploadlocationdata 的摘要说明
    /// </summary>
    public class uploadlocationdata : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                context.Response.ContentType = "text/plain";
                // name and logname come only from the query string; if either is absent, ToString
                // throws and the catch replies "no".
                string name = context.Request.QueryString["name"].ToString();
                string logname = context.Request.QueryString["logname"].ToString();
                string Latitude = ""; //纬度
                string Adress = "";//地址信息
                // Defaults to "0"; every wifi path overrides it with "2" before it is stored.
                string LocationType = "0";
                string annex = "";
                string networktype = "";
                // Each optional field keeps its default unless the request carries a non-empty
                // value; unlike name and logname, these are read through the indexer, so form
                // fields and cookies count too.
                if (context.Request["networktype"] != "" && context.Request["networktype"] != null)
                {
                    networktype = context.Request["networktype"].ToString();
                }
                if (context.Request["annex"] != "" && context.Request["annex"] != null)
                {
                    annex = context.Request["annex"].ToString();
                }
                if (context.Request["Adress"] != "" && context.Request["Adress"] != null)
                {
                    Adress = context.Request["Adress"].ToString();
                }
                if (context.Request["LocationType"] != "" && context.Request["LocationType"] != null)
                {
                    LocationType = context.Request["LocationType"].ToString();
                }
                if (context.Request["Latitude"] != "" && context.Request["Latitude"] != null)
                {
                    Latitude = context.Request["Latitude"].ToString();
                }
                string Longitude = ""; //经度
                if (context.Request["Longitude"] != "" && context.Request["Longitude"] != null)
                {
                    Longitude = context.Request["Longitude"].ToString();
                }
                string LocationDate = "";    //定位日期
                if (context.Request["LocationDate"] != "" && context.Request["LocationDate"] != null)
                {
                    // A '~' stands for the space between date and time, so "yyyy-MM-dd~HH:mm"
                    // becomes "yyyy-MM-dd HH:mm", which Convert.ToDateTime in isRange can parse.
                    LocationDate = context.Request["LocationDate"].ToString().Replace("~", " ");
                }
                string type = ""; //上班下班标识
                if (context.Request["type"] != "" && context.Request["type"] != null)
                {
                    type = context.Request["type"].ToString();
                }
                string msg = "Adress=" + Adress + "--Latitude=" + Latitude + "--Longitude" + Longitude;
                CommonMethod.writeLogo("获取定位信息:", msg);
                //***数据处理

                string subtype = "0";
                // Maps subtype "1" to 1 and "3" to 0; any other value leaves -1, which blocks the
                // punch below. The value is stored as attendtype.
                int classtype = -1;
                if (context.Request["subtype"] != "" && context.Request["subtype"] != null)
                {
                    subtype = context.Request["subtype"].ToString();
                    if (subtype == "1")
                    {
                        classtype = 1;
                    }
                    else if (subtype == "3")
                    {
                        classtype = 0;
                    }

                }
                string attendtime = "";
                if (context.Request["attendtime"] != "" && context.Request["attendtime"] != null)
                {
                    attendtime = context.Request["attendtime"].ToString().Replace("~", " ");
                }
                int result = 0;

                // Subtype "2" skips the attendance check entirely and goes to the location-only
                // branch further down.
                if (subtype != "2")
                {
                    string SQL_CustomerVisit = "select * from tbl_enterpriseu where Acount = @Acount";
                    MySqlParameter[] parCustomer = { new MySqlParameter("@Acount", name) };
                    // Only the first matching row is used; its Id becomes EnterID for both the
                    // attendance and location rows.
                    DataTable dtenterprise = CommonMethod.GetDataTable_MySqlParameter(SQL_CustomerVisit, parCustomer);

                    string rangeresult = "";
                    // An unknown account or a punch that is neither in (1) nor out (3) records nothing.
                    if (dtenterprise.Rows.Count == 0 || classtype == -1)
                    {
                        rangeresult = "no";
                    }
                    else if (networktype != "wifi")
                    {
                        // Returns "1-" plus the rounded distance on success, or a Chinese message
                        // that is sent back as the result.
                        rangeresult = isRange(logname, LocationDate, classtype, attendtime, Latitude, Longitude, dtenterprise.Rows[0]["Id"].ToString());
                    }
                    else
                    {
                        rangeresult = isRange_wifi(logname, LocationDate, classtype, attendtime, Latitude, Longitude, dtenterprise.Rows[0]["Id"].ToString());
                        // Set here and again in the wifi insert branch below, so the stored
                        // LocationType is "2" whatever the client sent.
                        LocationType = "2";
                    }
                    // Only the success strings built by isRange and isRange_wifi carry the "1-"
                    // prefix. The messages, including the distance one, never contain it.
                    if (rangeresult.Contains("1-"))
                    {
                        // By this point the range check has already inserted the attendance row;
                        // logname, the network type and Latitude decide only whether a location
                        // row follows.
                        if (logname.Length > 0)
                        {
                            if (networktype != "wifi")
                            {
                                // Rows.Count is always positive here, because an empty lookup set
                                // rangeresult to "no"; the GPS branch also needs a non-empty
                                // Latitude.
                                if (dtenterprise.Rows.Count > 0 && Latitude.Length > 0)
                                {
                                    string sql_insert_location = @"
                                        INSERT INTO tbl_location(
                                            EnterID, logname, Latitude, Longitude, LocationDate, 
                                            UploadDate, SubType, Adress, LocationType, distance, annex
                                        ) 
                                        VALUES (
                                            @EnterID, @logname, @Latitude, @Longitude, @LocationDate,
                                            @UploadDate, @SubType, @Adress, @LocationType, @distance, @annex
                                        )";

                                    MySqlParameter[] parameters = {
                                        new MySqlParameter("@EnterID", dtenterprise.Rows[0]["Id"].ToString()),
                                        new MySqlParameter("@logname", logname),
                                        new MySqlParameter("@Latitude", Latitude),
                                        new MySqlParameter("@Longitude", Longitude),
                                        new MySqlParameter("@LocationDate", LocationDate),
                                        new MySqlParameter("@UploadDate", DateTime.Now.ToString()),
                                        new MySqlParameter("@SubType", subtype),
                                        new MySqlParameter("@Adress", MyCode.gb2312_iso8859(Adress)),
                                        new MySqlParameter("@LocationType", LocationType),
                                        new MySqlParameter("@distance", rangeresult.Replace("1-", "").ToString()),
                                        new MySqlParameter("@annex", annex)
                                        };
                                    result = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql_insert_location, parameters);
                                }
                            }
                            else
                            {
                                LocationType = "2";
                                if (dtenterprise.Rows.Count > 0)
                                {
                                    string sql_insert_location = @"
                                    INSERT INTO tbl_location(
                                        EnterID, logname, Latitude, Longitude, LocationDate, 
                                        UploadDate, SubType, Adress, LocationType, distance, annex
                                    ) 
                                    VALUES (
                                        @EnterID, @logname, @Latitude, @Longitude, @LocationDate,
                                        @UploadDate, @SubType, @Adress, @LocationType, @distance, @annex
                                    )";

                                    MySqlParameter[] parameters = {
                                        new MySqlParameter("@EnterID", dtenterprise.Rows[0]["Id"].ToString()),
                                        new MySqlParameter("@logname", logname),
                                        new MySqlParameter("@Latitude", Latitude),
                                        new MySqlParameter("@Longitude", Longitude),
                                        new MySqlParameter("@LocationDate", LocationDate),
                                        new MySqlParameter("@UploadDate", DateTime.Now),
                                        new MySqlParameter("@SubType", subtype),
                                        new MySqlParameter("@Adress", MyCode.gb2312_iso8859(Adress)),
                                        new MySqlParameter("@LocationType", LocationType),
                                        new MySqlParameter("@distance", rangeresult.Replace("1-", "").ToString()),
                                        new MySqlParameter("@annex", annex)
                                        };
                                    result = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql_insert_location, parameters);

                                }
                            }
                        }
                        // result is the affected-row count from ExecuteNonQuery; it stays 0 when
                        // no insert ran, which also answers "no".
                        if (result > 0)
                        {
                            context.Response.Write("[{\"result\":\"ok\"}]");
                        }
                        else
                        {
                            context.Response.Write("[{\"result\":\"no\"}]");
                        }
                    }
                    else
                    {
                        // The range-check message or "no" is placed directly in the result field,
                        // so the client sees the reason the punch was refused.
                        context.Response.Write("[{\"result\":\"" + rangeresult + "\"}]");
                    }

                }
                else
                {
                    // Location-only upload: an empty logname, an unknown account or, off wifi, an
                    // empty Latitude all skip the insert and answer "no".
                    if (logname.Length > 0)
                    {
                        string SQL_CustomerVisit = "select * from tbl_enterpriseu where Acount = @Acount";
                        MySqlParameter[] parCustomer = { new MySqlParameter("@Acount", name) };
                        DataTable dtenterprise = CommonMethod.GetDataTable_MySqlParameter(SQL_CustomerVisit, parCustomer);
                        if (networktype != "wifi")
                        {
                            if (dtenterprise.Rows.Count > 0 && Latitude.Length > 0)
                            {
                                // Same insert as the punch branches but without the distance
                                // column.
                                string sql_insert_location = @"
                                    INSERT INTO tbl_location(
                                        EnterID, logname, Latitude, Longitude, LocationDate, 
                                        UploadDate, SubType, Adress, LocationType, annex
                                    ) 
                                    VALUES (
                                        @EnterID, @logname, @Latitude, @Longitude, @LocationDate,
                                        @UploadDate, @SubType, @Adress, @LocationType, @annex
                                    )";

                                MySqlParameter[] parameters = {
                                        new MySqlParameter("@EnterID", dtenterprise.Rows[0]["Id"].ToString()),
                                        new MySqlParameter("@logname", logname),
                                        new MySqlParameter("@Latitude", Latitude),
                                        new MySqlParameter("@Longitude", Longitude),
                                        new MySqlParameter("@LocationDate", LocationDate),
                                        new MySqlParameter("@UploadDate", DateTime.Now),
                                        new MySqlParameter("@SubType", subtype),
                                        new MySqlParameter("@Adress", MyCode.gb2312_iso8859(Adress)),
                                        new MySqlParameter("@LocationType", LocationType),
                                        new MySqlParameter("@annex", annex)
                                        };
                                result = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql_insert_location, parameters);
                            }
                        }
                        else
                        {
                            if (dtenterprise.Rows.Count > 0)
                            {
                                // Wifi uploads are stored with LocationType "2" even when the
                                // client sent another value.
                                LocationType = "2";
                                string sql_insert_location = @" 
                                        INSERT INTO tbl_location(
                                            EnterID, logname, Latitude, Longitude, LocationDate, 
                                            UploadDate, SubType, Adress, LocationType, annex
                                        ) 
                                        VALUES (
                                            @EnterID, @logname, @Latitude, @Longitude, @LocationDate,
                                            @UploadDate, @SubType, @Adress, @LocationType, @annex
                                        )";

                                MySqlParameter[] parameters = {
                                        new MySqlParameter("@EnterID", dtenterprise.Rows[0]["Id"].ToString()),
                                        new MySqlParameter("@logname", logname),
                                        new MySqlParameter("@Latitude", Latitude),
                                        new MySqlParameter("@Longitude", Longitude),
                                        new MySqlParameter("@LocationDate", LocationDate),
                                        new MySqlParameter("@UploadDate", DateTime.Now),
                                        new MySqlParameter("@SubType", subtype),
                                        new MySqlParameter("@Adress", MyCode.gb2312_iso8859(Adress)),
                                        new MySqlParameter("@LocationType", LocationType),
                                        new MySqlParameter("@annex", annex)
                                        };
                                result = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql_insert_location, parameters);

                            }
                        }
                    }
                    if (result > 0)
                    {
                        context.Response.Write("[{\"result\":\"ok\"}]");
                    }
                    else
                    {
                        context.Response.Write("[{\"result\":\"no\"}]");
                    }
                }

            }
            catch (Exception ex)
            {
                // The full exception text is logged; the client gets the same "no" it gets for a
                // skipped insert.
                writeLogo("data 异常=", ex.ToString());
                context.Response.Write("[{\"result\":\"no\"}]");
            }
        }
        /// <summary>
        /// 打卡
        /// </summary>
        public void checkingIn()
        {

        }
        /// 判断手机经纬度和企业经纬度是否在某个范围内
        /// - logname: 登录人员
        /// - LocationDate: 定位日期（时间）
        /// - classtype: 班次类型
        /// - attendtime: 打卡时间
        /// - latphone: 手机纬度
        /// - lngphone: 手机经度
        /// - EnterID: 企业ID
        public string isRange(string logname, string LocationDate, int classtype, string attendtime, string latphone, string lngphone, string EnterID)
        {
            // Success is "1-" followed by the rounded distance; every other outcome is a Chinese
            // message that ProcessRequest passes back unchanged.
            string str_result = "";//返回结果作为打卡按钮是否可点击的判断
            string timetype = "";
            if (!string.IsNullOrEmpty(LocationDate))
            {
                // An unparsable LocationDate makes Convert.ToDateTime throw, which ProcessRequest
                // turns into "no". An empty one leaves timetype empty.
                timetype = Convert.ToDateTime(LocationDate).ToString("yyyy-MM");
            }
            // The shift is looked up per user and month, with logname compared to UserID and
            // timetype in "yyyy-MM" form.
            string sql_classid = @"
                SELECT classid 
                FROM tbl_classuer 
                WHERE UserID = @UserID 
                  AND timetype = @timetype";

            MySqlParameter[] parm_classid = {
            new MySqlParameter("@UserID", logname),
            new MySqlParameter("@timetype", timetype)
            };

            DataTable dt_classid = CommonMethod.GetDataTable_MySqlParameter(sql_classid, parm_classid);
            writeLogo(" 获取 classid sql=====", sql_classid);
            // No shift for this month returns "请先设置班次" and nothing is written.
            if (dt_classid.Rows.Count > 0)
            {
                string classid = dt_classid.Rows[0]["classid"].ToString();
                string _classid = "";
                // The date part is split on '-', so "YYYY-MM-dd HH:mm" gives day[0] = YYYY and
                // day[1] = MM. With classid "3" the key becomes "3-YYYY-MM". A value with no '-'
                // would make day[1] throw.
                string[] day = LocationDate.Split('~')[0].Split('-');
                string timechange = classid + "-" + day[0] + "-" + day[1];
                _classid = timechange;
                // For classid "6" or "7" the rule is looked up by the bare classid, without the
                // year and month suffix.
                if (classid == "6" || classid == "7")
                {
                    _classid = classid;
                }
                // Sorting by id descending makes Rows[0] the most recently added rule for this
                // key.
                string sql_tableString = @"
                            SELECT * 
                            FROM tbl_check 
                            WHERE class_type = @class_type 
                            ORDER BY id DESC";

                MySqlParameter[] parm_tableString = {
                    new MySqlParameter("@class_type", _classid)
                    };
                DataTable dt_tableString = CommonMethod.GetDataTable_MySqlParameter(sql_tableString, parm_tableString);

                if (dt_tableString.Rows.Count > 0)
                {
                    string check_method = dt_tableString.Rows[0]["check_method"].ToString();
                    string check_range = dt_tableString.Rows[0]["check_range"].ToString();
                    // Check_lnglat holds longitude first and latitude second, joined by '-':
                    // "120.5-30.2" gives inlng "120.5" and inlat "30.2".
                    string inlnglat = dt_tableString.Rows[0]["Check_lnglat"].ToString();
                    string inlat = inlnglat.Split('-')[1];
                    string inlng = inlnglat.Split('-')[0];

                    // The phone's latitude and longitude come first, then the rule's. An empty or
                    // non-numeric phone coordinate makes Double.Parse throw, which ProcessRequest
                    // answers with "no".
                    double distance = GeoBaiduPhone.GetDistance(Double.Parse(latphone), Double.Parse(lngphone), Double.Parse(inlat), Double.Parse(inlng));


                    // Rules with check_method "2" or "5" refuse the punch with the message that
                    // APP (GPS) punching is not enabled, before any distance test.
                    if (check_method == "2" || check_method == "5")
                    {
                        str_result = "没有开通APP打卡(GPS)权限";
                    }
                    else if (Math.Abs(distance - 39.0) < Double.Parse(check_range))            //在打卡范围范围
                    {
                        // Reached when |distance − 39.0| is below check_range: with distance 100
                        // and range 80, 61 < 80 passes. A distance of 10 gives 29 and also passes,
                        // because of the absolute value.
                        string sql_insert = @"
                                INSERT INTO tbl_attendinfo(
                                    logname, attendtype, attendtime, attendclass, attenddate, enterid
                                ) 
                                VALUES (
                                    @logname, @attendtype, @attendtime, @attendclass, @attenddate, @enterid
                                )";

                        MySqlParameter[] parm_insert = {
                        new MySqlParameter("@logname", logname),
                        new MySqlParameter("@attendtype", classtype),
                        new MySqlParameter("@attendtime", attendtime),
                        new MySqlParameter("@attendclass", "手机打卡"),
                        new MySqlParameter("@attenddate", attendtime),
                        new MySqlParameter("@enterid", EnterID)
                       };

                        // The affected-row count is not checked, so the caller reports success
                        // from the returned string alone; attendtime fills both the time and the
                        // date column.
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql_insert, parm_insert);
                        // From the example above, 61 gives "1-61"; Math.Ceiling rounds any
                        // fraction up, so 60.2 gives "1-61" as well.
                        str_result = "1-" + Math.Ceiling(Math.Abs(distance - 39.0)).ToString();
                    }
                    else
                    {
                        // The gap shown is |distance − 39 − range|, rounded up: with distance 150
                        // and range 80 it is 31, reported in metres (米).
                        str_result = "不在打卡范围内" + ",距离打卡范围相差" + Math.Ceiling(Math.Abs(distance - 39.0 - Double.Parse(check_range))) + "米"; ;
                    }
                }
                else
                {
                    // A shift exists but no check rule matches its key, so the user is asked to
                    // set up the schedule and nothing is written.
                    str_result = "请先设置排班";
                }
            }
            else
            {
                str_result = "请先设置班次";

            }
            return str_result;
        }
        /// wifi 打卡：按班次写入考勤记录
        /// - logname: 登录人员
        /// - LocationDate: 定位日期（时间）
        /// - classtype: 班次类型
        /// - attendtime: 打卡时间
        /// - latphone: 手机纬度
        /// - lngphone: 手机经度
        /// - EnterID: 企业ID
        public string isRange_wifi(string logname, string LocationDate, int classtype, string attendtime, string latphone, string lngphone, string EnterID)
        {
            // Follows isRange up to the rule lookup, but stores the punch without any distance
            // test and returns a bare "1-", so ProcessRequest stores an empty distance.
            string str_result = "";//返回结果作为打卡按钮是否可点击的判断
            string timetype = "";
            if (!string.IsNullOrEmpty(LocationDate))
            {
                // Same month key as isRange; an unparsable LocationDate throws and ends as "no" in
                // ProcessRequest.
                timetype = Convert.ToDateTime(LocationDate).ToString("yyyy-MM");
            }
            string sql_classid = @"
                SELECT classid 
                FROM tbl_classuer 
                WHERE UserID = @UserID 
                  AND timetype = @timetype";

            MySqlParameter[] parm_classid = {
            new MySqlParameter("@UserID", logname),
            new MySqlParameter("@timetype", timetype)
            };

            DataTable dt_classid = CommonMethod.GetDataTable_MySqlParameter(sql_classid, parm_classid);
            writeLogo(" 获取 classid sql=====", sql_classid);
            if (dt_classid.Rows.Count > 0)
            {
                string classid = dt_classid.Rows[0]["classid"].ToString();
                string _classid = "";
                // Builds the same "classid-YYYY-MM" key as isRange, with the same bare-classid
                // case for "6" and "7".
                string[] day = LocationDate.Split('~')[0].Split('-');
                string timechange = classid + "-" + day[0] + "-" + day[1];
                _classid = timechange;
                if (classid == "6" || classid == "7")
                {
                    _classid = classid;
                }
                string sql_tableString = @"
                            SELECT * 
                            FROM tbl_check 
                            WHERE class_type = @class_type 
                            ORDER BY id DESC";

                MySqlParameter[] parm_tableString = {
                    new MySqlParameter("@class_type", _classid)
                    };
                DataTable dt_tableString = CommonMethod.GetDataTable_MySqlParameter(sql_tableString, parm_tableString);

                if (dt_tableString.Rows.Count > 0)
                {
                    string check_method = dt_tableString.Rows[0]["check_method"].ToString();
                    string check_range = dt_tableString.Rows[0]["check_range"].ToString();
                    // Rule coordinates are parsed only for the distance below; a missing '-' in
                    // Check_lnglat still throws at the split.
                    string inlnglat = dt_tableString.Rows[0]["Check_lnglat"].ToString();
                    string inlat = inlnglat.Split('-')[1];
                    string inlng = inlnglat.Split('-')[0];

                    // The distance is not used for wifi; a punch without coordinates leaves it 0.
                    double distance = latphone.Length > 0 && lngphone.Length > 0 ? GeoBaiduPhone.GetDistance(Double.Parse(latphone), Double.Parse(lngphone), Double.Parse(inlat), Double.Parse(inlng)) : 0;

                    // The same check_method gate as the GPS path, with the same message, applies
                    // to wifi punches.
                    if (check_method == "2" || check_method == "5")
                    {
                        str_result = "没有开通APP打卡(GPS)权限";
                    }
                    else
                    {
                    // Any rule that passes the gate gets an attendance row, whatever the phone's
                    // position.
                    string sql_insert = @"
                                INSERT INTO tbl_attendinfo(
                                    logname, attendtype, attendtime, attendclass, attenddate, enterid
                                ) 
                                VALUES (
                                    @logname, @attendtype, @attendtime, @attendclass, @attenddate, @enterid
                                )";

                    MySqlParameter[] parm_insert = {
                    new MySqlParameter("@logname", logname),
                    new MySqlParameter("@attendtype", classtype),
                    new MySqlParameter("@attendtime", attendtime),
                    new MySqlParameter("@attendclass", "手机打卡"),
                    new MySqlParameter("@attenddate", attendtime),
                    new MySqlParameter("@enterid", EnterID)
                   };

                    MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql_insert, parm_insert);
                    // The empty suffix after "1-" becomes an empty distance column in the location
                    // row.
                    str_result = "1-";
                    }

                }
                else
                {
                    // A shift without a matching check rule returns the schedule message and
                    // writes nothing.
                    str_result = "请先设置排班";
                }
            }
            else
            {
                // No shift for the user in this month: nothing is written.
                str_result = "请先设置班次";

            }
            return str_result;
        }



        /// <summary>
        /// False makes ASP.NET build a new instance for every request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }



        /// <summary>
        /// 写数据日志。
        /// </summary>
        public static void writeLogo(string title, string info)
        {
            #region
            // Any failure while logging, including a null HttpContext.Current outside a request,
            // is swallowed so logging never breaks the caller.
            try
            {
                // The log folder is resolved against the current request's path and created on
                // first use.
                string path = HttpContext.Current.Server.MapPath("log").ToString();
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // AppendText creates ServerLog.txt if needed; each entry is the title followed on
                // the same line by the current time and the info.
                StreamWriter sw = File.AppendText(HttpContext.Current.Server.MapPath(@"log\ServerLog.txt"));
                sw.Write(title);
                sw.WriteLine(DateTime.Now.ToString() + " " + info);
                sw.Close();
            }
            catch
            {


            }
            #endregion
        }
    }
}
