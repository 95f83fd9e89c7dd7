/*
 * Static helper routines for a System.Web site: byte-aware string cutting and splitting, Chinese
 * text-encoding conversions, turning a count of seconds into clock or Chinese-unit text, Chinese
 * weekday names, converting one chat token into safe HTML, picking the next visitor id from the
 * database, appending to log files and masking phone numbers. The methods share no state and need
 * no call order. Several results depend on the machine's settings: Encoding.Default and the OEM
 * code page returned by GetOEMCP decide how bytes are counted and converted. IsWebLink is private
 * and serves only TextToImage.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using System.Collections;
using ALVENEX;
using System.Data.SqlClient;


namespace ALVENEX
{
    /// <summary>
    /// Summary description for funsub
    /// </summary>
    public sealed class funsub
    {
         /// <summary>
         /// Native call that returns the process's OEM code page number; gbtobig and chtorch both
         /// depend on its value.
         /// </summary>
         [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern int GetOEMCP();
        /// <summary>
        /// The private constructor stops outside code from creating an instance, so callers use the
        /// static members.
        /// </summary>
        private funsub()
        {

        }

        //处理专家列表专家身份问题

        public static string Tosub(string a)
        {
            string ll = "";
            if (a == "0")
            {
                ll = "";

            }
            else
            {
                ll = a;
            }
            return ll;
        }



        /// <summary>
        /// 截取字符串
        /// </summary>
        /// <param name="str">要处理的字符串</param>
        /// <param name="len">要保留的字符长度(字节)</param>
        /// <returns></returns>
        public static string CutString(string str, int len)
        {
            // Trims first, so the byte limit applies to the trimmed text; a null str throws here.
            str = str.Trim();
            // 默认系统编码获取字符串字节数组

            byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
            // 超出限定长度
            if (bytes.Length > len)
            {

                string val = "";

                // Appends one character at a time while the text built so far is shorter than len
                // in Default bytes, so the final character can push the result past len. With a
                // Default encoding that stores 中 as two bytes, "ab中文" with len 3 gives "ab中" (4
                // bytes). No ellipsis is added.
                for (int i = 0; i < str.Length; i++)
                {
                    byte[] valBytes = System.Text.Encoding.Default.GetBytes(val);
                    if (valBytes.Length < len)
                    {
                        val += str.Substring(i, 1);
                    }
                    else
                    {
                        break;
                    }
                }
                return val;
            }

            return str;
        }

        public static string stringformat(string str, int n)
        {
            string Temp = string.Empty;
            // The length check uses Encoding.Default, but the loop below counts bytes by character
            // range, so the two counts can differ on encodings other than a double-byte Chinese
            // one.
            if (Encoding.Default.GetByteCount(str) > n)
            {
                int byteCount = 0;
                char[] mystr = str.ToCharArray();
                // Characters in U+4E00..U+9FA5 count as two bytes and all others as one. The loop
                // stops once byteCount reaches n, so the last character may push byteCount one past n. For
                // "ab中文c" with n=5, the result is "ab中文...".
                for (int i = 0; i < mystr.Length && byteCount < n; i++)
                {
                    if (mystr[i] >= '\u4e00' && mystr[i] <= '\u9fa5')
                    {
                        Temp += mystr[i].ToString();
                        byteCount += 2;
                    }
                    else
                    {
                        Temp += mystr[i].ToString();
                        byteCount += 1;
                    }
                }
                Temp += "...";
                return Temp;
            }
            else
            {
                return str;
            }
        }

        public static string Addfilesize(string a)
        {
            return a + "KB";
        }

        /// <summary>
        /// Works like a split on a whole separator string that keeps empty pieces: "a,,b" on ","
        /// gives "a", "", "b"; text without the separator gives one element; a trailing separator
        /// gives a trailing empty string.
        /// </summary>
        public static string[] SplitString(string str,string separator)
        {
            string temp = str;
            Hashtable ht = new Hashtable();
            int index=0;
            int i = temp.IndexOf(separator);
            while (i!=-1)
            {
                // Pieces are stored under consecutive integer keys 0..index, which lets the copy
                // loop below read them back in order from the unordered Hashtable.
                ht.Add(index, temp.Substring(0, i));
                temp=temp.Substring(i + separator.Length);
                i = temp.IndexOf(separator);
                index++;
            }
            ht.Add(index, temp);
            string[] strResult = new string[ht.Count];

            for (int j = 0; j < ht.Count; j++)
                strResult[j] = ht[j].ToString();
            return strResult;
        }

        /// <summary>
        /// 十六进制转字符串
        /// </summary>
        /// <param name="hexstring">十六进制字符串</param>
        /// <returns></returns>
        public static string hexstr2str(string hexstring)
        {
            Encoding chs = Encoding.GetEncoding("GB2312");
            // Each pair of hex digits becomes one byte, so an odd trailing digit is dropped; "41"
            // becomes one byte 0x41 and decodes to "A". A non-hex pair makes Convert.ToByte throw.
            byte[] bytes = new byte[hexstring.Length / 2];
            for (int i = 0; i < hexstring.Length / 2; i++)
            {
                bytes[i] = Convert.ToByte("0x" + hexstring.Substring(i * 2, 2), 16);
            }
            return chs.GetString(bytes);
        }

        //大陆港澳繁体转成简体
        public static string bigtogb(string str)
        {
            // Encodes the string with Encoding.Default, treats those bytes as Big5, converts them
            // to GBK, and then decodes the result again with Encoding.Default. The output is only
            // meaningful when the Default code page matches the byte formats being assumed.
            return System.Text.Encoding.Default.GetString(
                System.Text.Encoding.Convert(
                System.Text.Encoding.GetEncoding("big5"),
                System.Text.Encoding.GetEncoding("GBK"),
                System.Text.Encoding.Default.GetBytes(str)));
        }
        //简体转成大陆繁体
        public static string gbtobig(string str)
        {
            // Mirrors bigtogb: bytes made with Encoding.Default are treated as text in the OEM
            // code page, converted to Big5 and decoded with Encoding.Default.
            return System.Text.Encoding.Default.GetString(
                System.Text.Encoding.Convert(
                System.Text.Encoding.GetEncoding(funsub.GetOEMCP()),
                System.Text.Encoding.GetEncoding("big5"),
                System.Text.Encoding.Default.GetBytes(str)));
        }
        //判断当前繁体简体显示哪个字符串
        public static string chtorch(string cht,string ch)
        {
            // Returns cht only when the OEM code page is 950 and ch for any other code page.
            if (funsub.GetOEMCP() == 950)
            {
                return cht;
            }
            else
            {
                return ch;
            }
        }


        public void changeS(string state)
        {
        }

        public static string cal(long second)
        {
            long hour = 0, min = 0, sec = 0;
            // time holds the seconds left after whole hours. Example: 3725 gives hour 1, time 125,
            // min 2, sec 5, formatted as "01:02:05".
            long time = second % 3600;
            if (second >= 3600)
            {
                hour = second / 3600;
                if (time != 0)
                {
                    if (time >= 60)
                    {
                        min = time / 60;
                        if (time % 60 != 0)
                        {
                            sec = time % 60;
                        }
                    }
                    else
                    {
                        sec = time;
                    }
                }
            }
            else
            {
                // Under one hour all seconds are split into minutes and seconds, so hour stays 0
                // and prints as "00".
                min = second / 60;
                if (second % 60 != 0)
                {
                    sec = second % 60;
                }
            }
            string ch = "";
            string cm = "";
            string cs = "";
            // Each part is padded to two digits only when it is below 10; 100 hours or more prints
            // with three or more digits.
            if (hour < 10)
            {
                ch = "0" + hour.ToString();

            }
            else
            {
                ch = hour.ToString();
            }
            if (min < 10)
            {
                cm = "0" + min.ToString();
            }
            else
            {
                cm = min.ToString();
            }
            if (sec < 10)
            {
                cs = "0" + sec.ToString();
            }
            else
            {
                cs = sec.ToString();
            }
            return ch + ":" + cm + ":" + cs;
        }
        public static string cal(double second)
        {
            double hour = 0, min = 0, sec = 0;
            double time = second % 3600;
            if (second >= 3600)
            {
                // This division is fractional, unlike the integer overloads, so each part is
                // truncated below. For 5400.0, hour 1.5 gives 1 and min 30, so "01:30:00".
                hour = second / 3600;
                if (time != 0)
                {
                    if (time >= 60)
                    {
                        min = time / 60;
                        if (time % 60 != 0)
                        {
                            sec = time % 60;
                        }
                    }
                    else
                    {
                        sec = time;
                    }
                }
            }
            else
            {
                // Below one hour the minutes are fractional too; 90.7 gives min 1.51 and sec 30.7,
                // floored below to "00:01:30".
                min = second / 60;
                if (second % 60 != 0)
                {
                    sec = second % 60;
                }
            }

            // Flooring happens after the split, so fractional seconds are dropped, never rounded
            // up.
            hour = Math.Floor(hour);
            min = Math.Floor(min);
            sec = Math.Floor(sec);

            string ch = "";
            string cm = "";
            string cs = "";
            if (hour < 10)
            {
                ch = "0" + hour.ToString();

            }
            else
            {
                ch = hour.ToString();
            }
            if (min < 10)
            {
                cm = "0" + min.ToString();
            }
            else
            {
                cm = min.ToString();
            }
            if (sec < 10)
            {
                cs = "0" + sec.ToString();
            }
            else
            {
                cs = sec.ToString();
            }
            return ch + ":" + cm + ":" + cs;
        }
        /// <summary>
        /// Same computation as the long overload, on int.
        /// </summary>
        public static string cal(int second)
        {
            int hour = 0, min = 0, sec = 0;
            int time = second % 3600;
            if (second >= 3600)
            {
                hour = second / 3600;
                if (time != 0)
                {
                    if (time >= 60)
                    {
                        min = time / 60;
                        if (time % 60 != 0)
                        {
                            sec = time % 60;
                        }
                    }
                    else
                    {
                        sec = time;
                    }
                }
            }
            else
            {
                min = second / 60;
                if (second % 60 != 0)
                {
                    sec = second % 60;
                }
            }
            string ch = "";
            string cm = "";
            string cs = "";
            if (hour < 10)
            {
                ch = "0" + hour.ToString();

            }
            else
            {
                ch = hour.ToString();
            }
            if (min < 10)
            {
                cm = "0" + min.ToString();
            }
            else
            {
                cm = min.ToString();
            }
            if (sec < 10)
            {
                cs = "0" + sec.ToString();
            }
            else
            {
                cs = sec.ToString();
            }
            return ch + ":" + cm + ":" + cs;
        }

        public static string cal1(int second)
        {
            int hour = 0, min = 0, sec = 0;
            int time = second % 3600;
            if (second >= 3600)
            {
                hour = second / 3600;
                if (time != 0)
                {
                    if (time >= 60)
                    {
                        min = time / 60;
                        if (time % 60 != 0)
                        {
                            sec = time % 60;
                        }
                    }
                    else
                    {
                        sec = time;
                    }
                }
            }
            else
            {
                min = second / 60;
                if (second % 60 != 0)
                {
                    sec = second % 60;
                }
            }
            string ch = "";
            string cm = "";
            string cs = "";
            if (hour < 10)
            {
                ch = "0" + hour.ToString();

            }
            else
            {
                ch = hour.ToString();
            }
            if (min < 10)
            {
                cm = "0" + min.ToString();
            }
            else
            {
                cm = min.ToString();
            }
            if (sec < 10)
            {
                cs = "0" + sec.ToString();
            }
            else
            {
                cs = sec.ToString();
            }
            // Unlike cal, the hour field is left out under one hour: 125 gives "02:05" and 3725
            // gives "01:02:05".
            if (second < 3600)
            {
                return  cm + ":" + cs;
            }
            else
                return ch + ":" + cm + ":" + cs;


        }

        public static string cal2(int second)
        {
            int hour = 0, min = 0, sec = 0;
            int time = second % 3600;
            if (second >= 3600)
            {
                hour = second / 3600;
                if (time != 0)
                {
                    if (time >= 60)
                    {
                        min = time / 60;
                        if (time % 60 != 0)
                        {
                            sec = time % 60;
                        }
                    }
                    else
                    {
                        sec = time;
                    }
                }
            }
            else
            {
                min = second / 60;
                if (second % 60 != 0)
                {
                    sec = second % 60;
                }
            }
            string ch = "";
            string cm = "";
            string cs = "";
            if (hour < 10)
            {
                ch = "0" + hour.ToString();

            }
            else
            {
                ch = hour.ToString();
            }
            if (min < 10)
            {
                cm = "0" + min.ToString();
            }
            else
            {
                cm = min.ToString();
            }
            if (sec < 10)
            {
                cs = "0" + sec.ToString();
            }
            else
            {
                cs = sec.ToString();
            }
            // Same split as cal1, but joined with Chinese hour, minute and second words instead of
            // colons; 125 gives "02分钟05秒".
            if (second < 3600)
            {
                return cm + "分钟" + cs + "秒";
            }
            else
                return ch+"小时"+ cm + "分钟" + cs + "秒";


        }

        public static string getWeek(string sDate)
        {
            //传入一个日期字符串转换后在选择中

            string DayOfWeek0 = System.Convert.ToDateTime(sDate).DayOfWeek.ToString();//得到当天英文星期
            string DayOfWeek = "";
            switch (DayOfWeek0)
            {

                case "Monday":

                    DayOfWeek = "周一";

                    break;

                case "Tuesday":

                    DayOfWeek = "周二";

                    break;

                case "Wednesday":

                    DayOfWeek = "周三";

                    break;

                case "Thursday":

                    DayOfWeek = "周四";

                    break;

                case "Friday":

                    DayOfWeek = "周五";

                    break;

                case "Saturday":

                    DayOfWeek = "周六";

                    break;

                case "Sunday":

                    DayOfWeek = "周日";

                    break;




            }
            return DayOfWeek;
        }
        /// <summary>
        /// Turns one chat token into HTML. "{afd" tokens become a face image, "[URL=...]text[/URL]"
        /// tokens become a link or plain text, and anything else is HTML encoded.
        /// </summary>
        public static string TextToImage(string strContent)
        {

            if (strContent.StartsWith("{afd"))
            {
                // Takes the two characters at positions 5 and 6, after the prefix and one more
                // character. "{afd_01}" gives "01". Input shorter than seven characters throws.
                string img = strContent.Substring(5, 2);
                strContent = "<img src='../img/face/s_afd_" + HttpUtility.HtmlAttributeEncode(img) + ".gif' >";
            }
            else if (strContent.StartsWith("[URL="))
            {
                // The URL is the text between "=" and the first "]". The link text runs from after
                // that "]" up to the last six characters, the length of "[/URL]". For
                // "[URL=x]go[/URL]" (length 15, "]" at 6), strurl is "x" and strword is
                // Substring(7, 2) = "go".
                string strurl = strContent.Substring(5, (strContent.IndexOf("]") - 5));
                string strword = strContent.Substring((strContent.IndexOf("]") + 1), strContent.Length - 6 - strContent.IndexOf("]") - 1);
                //超链接弹出新窗体  target=_blank
                if (IsWebLink(strurl))
                {
                    // Both parts are encoded before they go into the markup; the anchor is built
                    // only after IsWebLink accepts the URL.
                    strContent = "<a href='" + HttpUtility.HtmlAttributeEncode(strurl) + "' target=_blank>" + HttpUtility.HtmlEncode(strword) + "</a>";
                }
                else
                {
                    strContent = HttpUtility.HtmlEncode(strword);
                }
            }
            else
            {
                // Text with neither prefix is shown as text: it is HTML encoded.
                strContent = HttpUtility.HtmlEncode(strContent);
            }
            return strContent;
        }

        /// <summary>
        /// Accepts absolute http or https URIs, and relative URIs only when the text has no colon.
        /// Anything that cannot be parsed returns false.
        /// </summary>
        private static bool IsWebLink(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url.Trim(), UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }
            if (!uri.IsAbsoluteUri)
            {
                // Any colon in a relative reference makes it fail this check, so forms like
                // "javascript:..." are refused even if Uri parses them as relative.
                return url.IndexOf(':') < 0;
            }
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }
        public static string Cyytype(string strContent)
        {

            // Maps "0" to the Chinese label for a temporary category and returns any other value
            // unchanged.
            if (strContent == "0")
            {
                return "临时分类";
            }
            else
            {
                return strContent;
            }


        }
        public static string GetVisitID()
        {
            string visitid = "";
            // Reads the highest Vistorid, with ifnull making an empty table give 0. The next id is
            // that value plus one.
            string sql = "select ifnull(max(Vistorid),0) maxid from tbl_vistor";
            object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql);
            // With no rows, a null result or a maximum of 0, the id comes from MyRandom.GetRandom4
            // instead of the sequence.
            if (obj == null || obj.ToString() == "0") visitid = MyRandom.GetRandom4(0, 9, 10);
            else
            {
                // The increment is done on Int64, so a stored value that is not numeric makes
                // Convert.ToInt64 throw.
                visitid = (Convert.ToInt64(obj.ToString()) + 1).ToString();
            }
            return visitid;
        }
        public static void writeLogo(string title, string info)
        {
            try
            {
                // Paths are resolved by Server.MapPath against the current request, so this works
                // only while HttpContext.Current is set. Without it the exception is caught and
                // nothing is logged.
                String dirPath = HttpContext.Current.Server.MapPath("log");
                if (!Directory.Exists(dirPath)) //目录不存在时，创建目录
                {
                    Directory.CreateDirectory(dirPath);
                }
                // Appends the title, then the local time, a space and info on the same line,
                // creating ServerLog.txt if it is missing.
                StreamWriter file = File.AppendText(HttpContext.Current.Server.MapPath("log\\ServerLog.txt"));
                file.Write(title);
                file.WriteLine(DateTime.Now.ToString() + " " + info);
                file.Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same as writeLogo, but the entry goes to log\ClientLog.txt.
        /// </summary>
        public static void writeLogoC(string title, string info)
        {
            try
            {
                String dirPath = HttpContext.Current.Server.MapPath("log");
                if (!Directory.Exists(dirPath)) //目录不存在时，创建目录
                {
                    Directory.CreateDirectory(dirPath);
                }
                StreamWriter file = File.AppendText(HttpContext.Current.Server.MapPath("log\\ClientLog.txt"));
                file.Write(title);
                file.WriteLine(DateTime.Now.ToString() + " " + info);
                file.Close();
            }
            catch
            {
            }
        }

        public static string HidePhone(string phone)
        {
            string str1 = "";
            try
            {
                for (int i = 0; i < phone.Length; i++)
                {
                    // Replaces the characters at indexes 3, 4 and 5 with "*": "13812345678"
                    // becomes "138***45678". Strings of three characters or fewer come back
                    // unchanged.
                    if (i > 2 && i < 6)
                    {
                        str1 += "*";
                    }
                    else
                        str1 += phone.Substring(i, 1);
                }
            }
            catch
            {

            }
            return str1;
        }
    }
}
