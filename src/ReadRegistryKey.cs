/*
 * Reads per-enterprise settings from an SQLite file whose folder is stored in the registry,
 * logging failures to a text file. ReadReg chooses the registry view from a WMI query of processor
 * width; CDKeyConnection joins the folder with the file name; GetAD and GetPower each open a
 * connection, read the cdkey row for enterid, and on any exception log via writeLogo and return a
 * default.
 */
using System;
using Microsoft.Win32;
using System.Data;
using System.IO;
using System.Management;
using System.Data.SQLite;
using System.Web;
public class ReadRegistryKey
{
    private ReadRegistryKey()
	{
	}
    //连接数据库
    public static string CDKeyConnection()
    {
        string con = "Data Source=";
        // AppPath is joined without a separator, so it must end in one.
        con = con + ReadReg() + "Sh1Config.dat; Password=YOUR_DB_PASSWORD";

       
        return con;
    }
    //从注册表中读取Web文件路径
    public static string ReadReg()
    {
        RegistryKey RootKey=null;
        //确定系统是32位还是64位
        if (Detect32or64() == "32")
        {
            RootKey = Registry.LocalMachine.OpenSubKey("SOFTWARE", false);
        }
        else if (Detect32or64() == "64")
        {
            // On 64-bit Windows the 32-bit registry view sits under Wow6432Node.
            RootKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", false);
        }

        // If detection returned an empty string, RootKey is still null here and this call throws.
        RegistryKey SubKey = RootKey.OpenSubKey("ShCti", false);
        string AppPath = (string)SubKey.GetValue("AppPath");
        return AppPath;
    }
    //确定系统是32位还是64位
    private static string Detect32or64()
    {
        try
        {
            string address = string.Empty;
            ConnectionOptions conn = new ConnectionOptions();
            ManagementScope mgScope = new ManagementScope(@"\\localhost", conn);
            ObjectQuery objQuery = new ObjectQuery(@"select AddressWidth from Win32_Processor");
            ManagementObjectSearcher moSearch = new ManagementObjectSearcher(mgScope, objQuery);
            ManagementObjectCollection mocollection = moSearch.Get();
            foreach (ManagementObject mo in mocollection)
            {
                // Each processor overwrites address, so the last one reported wins; the value is
                // "32" or "64" as a string.
                address = mo["AddressWidth"].ToString();
            }
            return address;
        }
        catch (System.Exception err)
        {
            System.Console.WriteLine(err.ToString());
            return string.Empty;
        }
    }
    //读取接口广告设置
    public static int GetAD(int enterid,out int isad)
    {
        try
        {
            SQLiteConnection conn = new SQLiteConnection(CDKeyConnection());
            conn.Open();
            SQLiteCommand comm = new SQLiteCommand("select AdSwitch from cdkey where enterid=" + enterid, conn);
            SQLiteDataReader da = comm.ExecuteReader();
            // No matching row gives 0; isad and the return value always carry the same number.
            if (da.Read())
            {
                isad = Convert.ToInt32(da[0]);
            }
            else
            {
                isad = 0;
              
            }

            da.Close();
            da.Dispose();
           
            conn.Close();
            conn.Dispose();
            return isad;
        }
        catch (Exception e)
        {
            writeLogo("GetAD：", e.Message);
            isad = 0;
            return isad;
        }
    }
    //获取接口权限
    public static  string GetPower(int enterid,out string eccpower)
    {
        try
        {
            SQLiteConnection conn = new SQLiteConnection(CDKeyConnection());
            conn.Open();
            SQLiteCommand comm = new SQLiteCommand("select expiredate,seatnum,callseatnum from cdkey where enterid=" + enterid, conn);
            SQLiteDataReader da = comm.ExecuteReader();
            if (da.Read())
            {
                // The three columns are joined with "|", so with seatnum 5 and callseatnum 2 the
                // string ends in "|5|2"; no row or an error gives "|" alone.
                eccpower = Convert.ToString(da[0]) + "|" + Convert.ToString(da[1]) + "|" + Convert.ToString(da[2]);
            }
            else
            {
                eccpower = "|";
            }

            da.Close();
            da.Dispose();

            conn.Close();
            conn.Dispose();
            return eccpower;
        }
        catch (Exception e)
        {
            writeLogo("GetPower：", e.Message);
            eccpower = "|";
            return eccpower;
        }
    }
    public static void writeLogo(string title, string info)
    {
        // MapPath with a relative path resolves against the current request's folder and needs
        // HttpContext.Current, so logging works only during a request.
        string path = HttpContext.Current.Server.MapPath("log").ToString();
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        StreamWriter sw = File.AppendText(HttpContext.Current.Server.MapPath(@"log\ServerLog.txt"));
        sw.Write(title);
        // Each entry is the title, then the local time, a space and the message.
        sw.WriteLine(DateTime.Now.ToString() + " " + info);
        sw.Close();

    }
}
