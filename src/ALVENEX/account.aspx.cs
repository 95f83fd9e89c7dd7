/*
 * Shows the logged-in user's account details and handles logout, treating the session key state as
 * the login flag. A first load without that key redirects to the login page; otherwise the row for
 * the session's logname fills three inputs.
 */
using System;
using System.Data;
namespace ALVENEX
{
    public partial class account : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (Session["state"] == null)
                {
                    Response.Redirect("~/login.aspx");
                }
                //从数据库读取数据赋值给文本框
                LoadData(Session["logname"].ToString());
            }

        }
        public  void LoadData(string logname)
        {
            // Single quotes are doubled so the name stays one SQL literal; the left join gives an
            // empty Acount when no enterprise row matches.
            string sql = "select a.*,b.Acount from tbl_user a left outer join tbl_enterpriseu b on a.EnterID=b.Id  where a.logname='" + logname.Replace("'", "''") + "'";
            DataTable dt = CommonMethod.GetDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                this.AF.Value=dt.Rows[0]["Acount"].ToString();
                this.name.Value = MyCode.iso8859_gb2312(dt.Rows[0]["name"].ToString());
                this.logname.Value =dt.Rows[0]["logname"].ToString();
            }
        }

        protected void logout_Click(object sender, EventArgs e)
        {
            Session["state"] = null;
            Session.Remove("state");
            Response.Redirect("~/login.aspx");
        }
    }
}
