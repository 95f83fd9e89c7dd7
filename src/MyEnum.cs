/*
 * Keeps a site path as the first line of App_Data/Base.config and one DBHelper shared by all
 * callers.
 */
using System;
using System.Text;
using System.Data.SqlClient;

public class MyEnum
{
    public MyEnum()
    {
    }
    /// <summary>获取或设置网站路径</summary>
    public static String RootText
    {
        get
        {
            string Root="";
            System.IO.StreamReader fileReader = new System.IO.StreamReader(AppDomain.CurrentDomain.BaseDirectory+"App_Data/Base.config",Encoding.UTF8);
            // ReadLine gives null for an empty file.
            Root = fileReader.ReadLine();
            fileReader.Close();//关闭指定的流，释放所有的资源。  
            return Root;
        }
        set
        {
            // false overwrites the file, so the getter then reads back this value.
            System.IO.StreamWriter fileWriter = new System.IO.StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "App_Data/Base.config",false, Encoding.UTF8);
            fileWriter.WriteLine(value);//把something写入流，并自动add一个回车符  
            fileWriter.Close();//关闭流  
        }
    }
    //数据库访问接口
    public static ALVENEX.DBHelper DBDB = new ALVENEX.DBHelper();
   
}
