/*
 * Stores a phone's location upload for an enterprise account. For clock-in and clock-out uploads
 * it first checks the distance to the scheduled check point and writes an attendance row.
 * ProcessRequest reads the inputs, logs them, then branches on subtype: "2" inserts into
 * tbl_location directly, while any other subtype looks up the enterprise and calls isRange. It
 * inserts the location with a distance only when isRange returns a "1-" result. Every response is
 * a one-element JSON array whose result is "ok", "no", or isRange's message text. sqlEscape
 * escapes each string value before it goes into SQL, and writeLogo appends to log\ServerLog.txt.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.IO;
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
                // name and logname come only from the query string. If either is missing, ToString
                // throws and the catch answers "no". The other fields are read through
                // context.Request, so they may also come from form data.
                string name = context.Request.QueryString["name"].ToString(); ;
                string logname = context.Request.QueryString["logname"].ToString();
                string Latitude = "";//纬度
                string Adress = "";
                string LocationType = "0";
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
                string Longitude = "";//经度
                if (context.Request["Longitude"] != "" && context.Request["Longitude"] != null)
                {
                    Longitude = context.Request["Longitude"].ToString();
                }
                string LocationDate = "";
                if (context.Request["LocationDate"] != "" && context.Request["LocationDate"] != null)
                {
                    // The client sends '~' in place of the space, so "yyyy-MM-dd~HH:mm:ss" becomes
                    // "yyyy-MM-dd HH:mm:ss".
                    LocationDate = context.Request["LocationDate"].ToString().Replace("~", " ");
                }
                string type = "";//类型：goin上班，goout下班
                if (context.Request["type"] != "" && context.Request["type"] != null)
                {
                    type = context.Request["type"].ToString();
                }
                // Logged before any checks, so every upload leaves a line in the log.
                string msg = "Adress=" + Adress + "--Latitude=" + Latitude + "--Longitude" + Longitude;
                CommonMethod.writeLogo("获取定位信息:", msg);




                string subtype = "0";//每日定位类型：1=开机启动，2=每小时定位，3=上下班打卡类型
                int classtype = -1;//上下班类型（0下班 1上班）
                // Any subtype other than "1" or "3" leaves classtype at -1. For such uploads the
                // branch below never calls isRange and answers "no".
                if (context.Request["subtype"] != "" && context.Request["subtype"] != null)
                {
                    subtype = context.Request["subtype"].ToString();
                    if (subtype == "1")
                    {
                        //每天上班的第一次位置就是上班的打卡记录
                        classtype = 1;
                    }
                    else if (subtype == "3")
                    {
                        //每天下班的最后一次位置就是下班的打卡记录
                        classtype = 0;
                    }
                }

                //打卡时间
                string attendtime = "";
                if (context.Request["attendtime"] != "" && context.Request["attendtime"] != null)
                {
                    attendtime = context.Request["attendtime"].ToString().Replace("~", " ");
                }
                int result = 0;//返回值大于0成功
                // A missing subtype stays "0" and also takes this checked branch.
                if (subtype != "2")
                {
                    //若按上/下班，首先检测是否在范围内，再记录；未知企业账号或无上下班类型时不记录
                    DataTable dtenterprise = CommonMethod.GetDataTable("select * from tbl_enterpriseu where Acount='" + sqlEscape(name) + "'");
                    string rangeresult = "no";
                    // Needs both a known enterprise account and a clock type. Otherwise
                    // rangeresult stays "no" and nothing is inserted.
                    if (dtenterprise.Rows.Count > 0 && classtype != -1)
                    {
                        rangeresult = isRange(logname, LocationDate, classtype, attendtime, Latitude, Longitude);
                    }
                    // Success strings from isRange begin with "1-". Its error texts have no
                    // hyphen, so they fail this test.
                    if (rangeresult.Contains("1-"))
                    {
                        if (logname.Length > 0)
                        {
                            if (dtenterprise.Rows.Count > 0 && Latitude.Length > 0)
                            {
                                // By this point isRange has already written the attendance row. If
                                // this insert fails, the client gets "no" but the attendance row
                                // remains. The distance column takes rangeresult with "1-"
                                // removed, so "1-61" stores "61".
                                string strSql = "insert into tbl_location(EnterID,logname,Latitude,Longitude,LocationDate,UploadDate,SubType,Adress,LocationType,distance)values(" + dtenterprise.Rows[0]["Id"].ToString() + ",'" + sqlEscape(logname) + "','" + sqlEscape(Latitude) + "','" + sqlEscape(Longitude) + "','" + sqlEscape(LocationDate) + "','" + DateTime.Now.ToString() + "','" + sqlEscape(subtype) + "','" + MyCode.gb2312_iso8859(sqlEscape(Adress)) + "','" + sqlEscape(LocationType) + "','" + rangeresult.Replace("1-", "").ToString() + "')";
                                result = CommonMethod.ExecuteSql(strSql);
                            }
                        }
                        //回传值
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
                        // Passes isRange's text through unchanged, or "no" when no range check
                        // ran.
                        context.Response.Write("[{\"result\":\"" + rangeresult + "\"}]");
                    }
                }
                else
                {//不按上/下班排班默认直接添加
                    if (logname.Length > 0)
                    {
                        // Hourly uploads skip the schedule and distance check and leave the
                        // distance column out.
                        DataTable dtenterprise = CommonMethod.GetDataTable("select * from tbl_enterpriseu where Acount='" + sqlEscape(name) + "'");
                        if (dtenterprise.Rows.Count > 0 && Latitude.Length > 0)
                        {
                            string strSql = "insert into tbl_location(EnterID,logname,Latitude,Longitude,LocationDate,UploadDate,SubType,Adress,LocationType)values(" + dtenterprise.Rows[0]["Id"].ToString() + ",'" + sqlEscape(logname) + "','" + sqlEscape(Latitude) + "','" + sqlEscape(Longitude) + "','" + sqlEscape(LocationDate) + "','" + DateTime.Now.ToString() + "','" + sqlEscape(subtype) + "','" + MyCode.gb2312_iso8859(sqlEscape(Adress)) + "','" + sqlEscape(LocationType) + "')";
                            result = CommonMethod.ExecuteSql(strSql);
                           
                        }
                    }
                    //回传值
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
            catch (Exception ee)
            {
                // Logs the whole exception, including its stack trace, with the local writeLogo.
                writeLogo("data 异常=", ee.ToString());
                context.Response.Write("[{\"result\":\"no\"}]");
            }

        }

        public void checkingIn()
        {



        }

        /// <summary>
        /// 判断打卡位置是否在范围内
        /// </summary>
        public string isRange(string logname, string LocationDate, int classtype, string attendtime, string latphone, string lngphone)
        {
            string message = "";
            // No tbl_user row for the login gives the "set a shift first" message (请先设置班次).
            DataTable dtclass = CommonMethod.GetDataTable("select classid,EnterID from tbl_user where logname='" + sqlEscape(logname) + "'");
            if (dtclass.Rows.Count > 0)
            {
                string classid = dtclass.Rows[0]["classid"].ToString();
                // ProcessRequest has already turned '~' into a space, so this usually splits the
                // whole value on '-'. "yyyy-MM-dd HH:mm:ss" gives dt[0] = yyyy and dt[1] = MM, and
                // the key becomes classid-yyyy-MM. An empty LocationDate leaves dt with one
                // element, dt[1] throws, and the caller answers "no".
                string[] dt = LocationDate.Split(new char[] { '~' })[0].Split(new char[] { '-' });
                string classtype1 = classid + "-" + dt[0] + "-" + dt[1];
                DataTable dtscheduling = CommonMethod.GetDataTable("select * from tbl_check where class_type='" + sqlEscape(classtype1) + "' ");
                if (dtscheduling.Rows.Count > 0)
                {
                    string positionrang = dtscheduling.Rows[0]["check_range"].ToString();//打卡范围
                    string lnglat = dtscheduling.Rows[0]["Check_lnglat"].ToString();//打卡经纬度
                    // Check_lnglat holds longitude-latitude, so piece 1 is the latitude and piece
                    // 0 the longitude.
                    string latitude = lnglat.Split(new char[] { '-' })[1];
                    string longitude = lnglat.Split(new char[] { '-' })[0];

                    //计算距离
                    double distance = GeoBaiduPhone.GetDistance(double.Parse(latphone), double.Parse(lngphone), double.Parse(latitude), double.Parse(longitude));
                    //避免间误差
                    if (Math.Abs(distance - 39) < double.Parse(positionrang))
                    {
                        //打卡范围内，记录考勤信息
                        int a = CommonMethod.ExecuteSql(MyCode.gb2312_iso8859("insert into tbl_attendinfo(logname,attendtype,attendtime,attendclass,attenddate,enterid)values('" + sqlEscape(logname) + "'," + classtype + ",'" + sqlEscape(attendtime) + "','手机打卡','" + sqlEscape(attendtime) + "','" + sqlEscape(dtclass.Rows[0]["EnterID"].ToString()) + "')"));
                        // Rounds up, so 60.2 becomes "1-61", which ProcessRequest stores as the
                        // distance.
                        message = "1-" + Math.Ceiling(Math.Abs(distance - 39)).ToString();
                    }
                    else
                    {
                        message = "不在打卡范围内,距离打卡范围相差" + Math.Ceiling(Math.Abs(distance - 39 - double.Parse(positionrang))) + "米";
                    }
                }
                else
                {
                    // No tbl_check row for classid-yyyy-MM gives the "set a schedule first"
                    // message (请先设置排班).
                    message = "请先设置排班";
                }
            }
            else
            {
                message = "请先设置班次";
            }

            return message;
        }
        /// <summary>
        /// Returns false, so each request gets a fresh handler instance.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// 记录程序日志
        /// </summary>
        /// <param name="title"> 日志标题</param>
        /// <param name="info">日志信息</param>
        public static void writeLogo(string title, string info)
        {
            // Any IO failure is swallowed, so logging never breaks the request that called it.
            try
            {
                // MapPath resolves "log" against the current request's path. The folder is created
                // if missing, and AppendText creates the file if it does not exist.
                string path = HttpContext.Current.Server.MapPath("log").ToString();
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // The file is opened, appended to and closed on every call.
                StreamWriter sr = File.AppendText(HttpContext.Current.Server.MapPath("log\\ServerLog.txt"));
                sr.Write(title);
                sr.WriteLine((DateTime.Now).ToString() + " " + info);
                sr.Close();
            }
            catch { }
        }
        /// <summary>
        /// 转义SQL字符串中的特殊字符
        /// </summary>
        private static string sqlEscape(string value)
        {
            // Null becomes an empty string, so concatenation yields '' instead of throwing.
            return value == null ? "" : MySqlHelper.EscapeString(value);
        }
    }
}
