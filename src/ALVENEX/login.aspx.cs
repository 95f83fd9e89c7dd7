/*
 * Sign-in handler. It runs a parameterized lookup of the entered logname and password in tbl_user;
 * on a match it puts the stored logname and EnterID into Session and redirects.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
namespace ALVENEX
{
    public partial class login : System.Web.UI.Page
    {
        protected void signin_Click(object sender, EventArgs e)
        {
            if (logname.Value.Length > 0 && password.Value.Length > 0)
            {
                string sql = "select logname,EnterID from tbl_user where logname=@logname and password=@password";
                DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, new MySqlParameter[] { new MySqlParameter("@logname", logname.Value), new MySqlParameter("@password", password.Value) });
                if (dt.Rows.Count > 0)
                {
                    Session["state"] = "1";
                    Session["logname"] = dt.Rows[0]["logname"].ToString();
                    Session["enterid"] = dt.Rows[0]["EnterID"].ToString();
                    // Response.Redirect with one argument ends the response by throwing
                    // ThreadAbortException. The message below is therefore set only when a field
                    // was empty or no row matched.
                    Response.Redirect("~/account.aspx");
                }
            }
            msg.InnerText = "工号或密码错误";
        }
    }
}
