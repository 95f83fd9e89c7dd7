/*
 * Converts strings between character encodings and to and from Base64, with every method gated by
 * the isutf8 app setting. When that setting is "1" each method returns its input unchanged; when
 * it is missing or holds any other value the conversion runs, so the two conversion branches in
 * each method are identical. The iso8859 pair repairs or recreates text whose bytes were carried
 * as Latin-1 characters, the utf8 pair round-trips through byte conversion, and the Base64 pair
 * encodes with the server's ANSI code page.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Configuration;
using System.Management;
using System.Web.UI.HtmlControls;
using System.Net.NetworkInformation;
public sealed class MyCode
{
    private MyCode()
    {
    }

    /// <summary>
    /// Latin-1 maps each character 0-255 to one byte, so GetBytes recovers the raw bytes that had
    /// been read as single characters; decoding them as GB2312 joins each two-byte pair into one
    /// Chinese character, so two Chinese characters held as four Latin-1 characters come back as
    /// two characters.
    /// </summary>
    public static string iso8859_gb2312(string src)
    {
        if (ConfigurationManager.AppSettings["isutf8"] != null)
        {
            if (ConfigurationManager.AppSettings["isutf8"] == "1")
            {
                return src;
            }
            else
            {
                System.Text.Encoding iso8859 = System.Text.Encoding.GetEncoding("iso8859-1");
                System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("gb2312");
                byte[] pBuff = iso8859.GetBytes(src);
                return gb2312.GetString(pBuff);
            }
        }
        else {
            System.Text.Encoding iso8859 = System.Text.Encoding.GetEncoding("iso8859-1");
            System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("gb2312");
            byte[] pBuff = iso8859.GetBytes(src);
            return gb2312.GetString(pBuff);
        }
    }
    /// <summary>
    /// Inverse of iso8859_gb2312: each GB2312 character becomes one or two bytes and each byte
    /// becomes one Latin-1 character, so two Chinese characters give a four-character string;
    /// characters GB2312 lacks are replaced by the encoder's fallback first.
    /// </summary>
    public static string gb2312_iso8859(string src)
    {
        if (ConfigurationManager.AppSettings["isutf8"] != null)
        {
            if (ConfigurationManager.AppSettings["isutf8"] == "1")
            {
                return src;
            }
            else
            {
                System.Text.Encoding iso8859 = System.Text.Encoding.GetEncoding("iso8859-1");
                System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("gb2312");
                byte[] pBuff = gb2312.GetBytes(src);
                return iso8859.GetString(pBuff);
            }
        }
        else {
            System.Text.Encoding iso8859 = System.Text.Encoding.GetEncoding("iso8859-1");
            System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("gb2312");
            byte[] pBuff = gb2312.GetBytes(src);
            return iso8859.GetString(pBuff);

        }
    }
    /// <summary>
    /// The GB2312 bytes are converted to UTF-8 bytes and decoded again as UTF-8, so the result
    /// equals the input for every character GB2312 can represent and differs only where the
    /// fallback character was substituted.
    /// </summary>
    public static string gb2312_utf8(string src)
    {
        if (ConfigurationManager.AppSettings["isutf8"] != null)
        {
            if (ConfigurationManager.AppSettings["isutf8"] == "1")
            {
                return src;
            }
            else
            {
                System.Text.Encoding u8 = System.Text.Encoding.GetEncoding("UTF-8");
                System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("GB2312");
                byte[] pBuff = gb2312.GetBytes(src);
                pBuff = System.Text.Encoding.Convert(gb2312, u8, pBuff);
                return u8.GetString(pBuff);
            }
        }
        else {


            System.Text.Encoding u8 = System.Text.Encoding.GetEncoding("UTF-8");
            System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("GB2312");
            byte[] pBuff = gb2312.GetBytes(src);
            pBuff = System.Text.Encoding.Convert(gb2312, u8, pBuff);
            return u8.GetString(pBuff);
        }
    }
    /// <summary>
    /// Mirror of gb2312_utf8: encoding to UTF-8 loses nothing, and Encoding.Convert then
    /// substitutes the GB2312 fallback for characters that code page lacks, so only those
    /// characters change.
    /// </summary>
    public static string utf8_gb2312(string src)
    {
        if (ConfigurationManager.AppSettings["isutf8"] != null)
        {
            if (ConfigurationManager.AppSettings["isutf8"] == "1")
            {
                return src;
            }
            else
            {
                System.Text.Encoding u8 = System.Text.Encoding.GetEncoding("utf-8");
                System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("gb2312");
                byte[] pBuff = u8.GetBytes(src);
                pBuff = System.Text.Encoding.Convert(u8, gb2312, pBuff);
                return gb2312.GetString(pBuff);
            }
        }
        else {
            System.Text.Encoding u8 = System.Text.Encoding.GetEncoding("utf-8");
            System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("gb2312");
            byte[] pBuff = u8.GetBytes(src);
            pBuff = System.Text.Encoding.Convert(u8, gb2312, pBuff);
            return gb2312.GetString(pBuff);
        }
    }
    /// <summary>
    /// Encoding.Default is the server's ANSI code page, so the output depends on machine locale.
    /// For example, "ab" gives bytes 61 62, which gives "YWI=". ConvertStrByBaseStr reverses it.
    /// </summary>
    public static string ConvertBaseStr(string basestr)
    {
        if (ConfigurationManager.AppSettings["isutf8"] != null)
        {
            if (ConfigurationManager.AppSettings["isutf8"] == "1")
            {
                return basestr;
            }
            else
            {
                byte[] mbyte = System.Text.Encoding.Default.GetBytes(basestr);
                return Convert.ToBase64String(mbyte);
            }
        }
        else {
            byte[] mbyte = System.Text.Encoding.Default.GetBytes(basestr);
            return Convert.ToBase64String(mbyte);
        }
    }
    /// <summary>
    /// Convert.FromBase64String throws FormatException for input that is not valid Base64, such as
    /// a plain string stored while isutf8 was "1" and read back after it changed.
    /// </summary>
    public static string ConvertStrByBaseStr(string str)
    {
        if (ConfigurationManager.AppSettings["isutf8"] != null)
        {
            if (ConfigurationManager.AppSettings["isutf8"] == "1")
            {
                return str;
            }
            else
            {
                byte[] outputb = Convert.FromBase64String(str);
                str = System.Text.Encoding.Default.GetString(outputb);
                return str;
            }
        }
        else {

            byte[] outputb = Convert.FromBase64String(str);
            str = System.Text.Encoding.Default.GetString(outputb);
            return str;
        }
    }
}
