/*
 * Builds the contacts page's three panels as raw HTML on the first request: colleagues in the same
 * enterprise, linked wx users, and chat groups. Page_Load sends visitors without a session state
 * to the login page, then each loader queries a table keyed by a session value, appends one small
 * table per row, and assigns the result to a server container. Rows link to talk.aspx; displayed
 * text is HTML-encoded, and link values are JavaScript-escaped and then attribute-encoded.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MySql.Data.MySqlClient;

namespace ALVENEX
{
    public partial class contacts : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Panels are built only on the initial request, never on postbacks.
            if (!IsPostBack)
            {
                if (Session["state"] == null)
                {

                    // By default Redirect ends the response, so the loaders below, which read
                    // enterid and logname from Session, do not run for visitors who are not signed
                    // in.
                    Response.Redirect("~/login.aspx");
                }

                LoadAllUser();
                LoadWxUser();
                LoadGroup();
            }
        }


        private void LoadAllUser()
        {
            string siteurl = Request.Url.GetLeftPart(UriPartial.Authority);
            // Lists only users with activestate 0 in the enterprise stored in the session.
            string sql = "select * from tbl_user where 1=1 and activestate=0 and  enterid=" + Session["enterid"].ToString();
            DataTable dt = CommonMethod.GetDataTable(sql);

            string strlstdata = "<input type=\"text\" class=\"taginput\">\r\n";
            foreach (DataRow dr in dt.Rows)
            {
                strlstdata += "<table border=\"0\">\r\n";
                strlstdata += "<tr onclick=\"window.location.href='talk.aspx?logname=" + JsAttributeEncode(dr["logname"].ToString()) + "';\">\r\n";
                strlstdata += "<td width=\"15%\" style=\"padding:0.12rem;\" valign=\"top\" align=\"right\"><img onclick='alert(this.width);' class=\"img\" class=\"img\" src=\"" + HttpUtility.HtmlAttributeEncode(dr["ImageUrl"].ToString().Length > 0 ? siteurl.Split(':')[0] + ":" + siteurl.Split(':')[1] + ":100" + dr["ImageUrl"].ToString() : siteurl.Split(':')[0] + ":" + siteurl.Split(':')[1] + ":8081/gif/inner_send.gif") + "\" width=\"40\" height=\"40\" alt=\"\"></td>\r\n";
                // The name goes through MyCode.iso8859_gb2312 before HTML-encoding, matching the
                // other panels.
                strlstdata += "<td><p>" + HttpUtility.HtmlEncode(MyCode.iso8859_gb2312(dr["name"].ToString())) + "</p></td>\r\n";
                strlstdata += "</tr>\r\n";
                strlstdata += "</table>\r\n";
            }
            tagContent0.InnerHtml = strlstdata;
        }
        private void LoadWxUser()
        {
            string sql = "select * from tbl_wxuser where 1=1 and userid=@userid";
            DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, new MySqlParameter[] { new MySqlParameter("@userid", Session["logname"].ToString()) });

            string strlstdata = "<input type=\"text\" class=\"taginput\">\r\n";
            foreach (DataRow dr in dt.Rows)
            {
                strlstdata += "<table border=\"0\">\r\n";
                strlstdata += "<tr onclick=\"window.location.href='talk.aspx';\">\r\n";
                strlstdata += "<td width=\"15%\" style=\"padding:0.12rem;\" valign=\"top\" align=\"right\"><img class=\"img\" class=\"img\" src=\"http:" + HttpUtility.HtmlAttributeEncode(dr["headimgurl"].ToString()) + "\" width=\"40\" height=\"40\" alt=\"\"></td>\r\n";
                strlstdata += "<td><p>" + HttpUtility.HtmlEncode(MyCode.iso8859_gb2312(dr["name"].ToString())) + "</p></td>\r\n";
                strlstdata += "</tr>\r\n";
                strlstdata += "</table>\r\n";
            }
            // With no rows, tagContent2 keeps whatever markup the page declares.
            if (dt.Rows.Count > 0)
                tagContent2.InnerHtml = strlstdata;
        }

        private void LoadGroup()
        {
            string sql = "select * from tbl_entergroup where id in(select GroupID from tbl_groupuser where UserID=@userid)";
            DataTable dt = CommonMethod.GetDataTable_MySqlParameter(sql, new MySqlParameter[] { new MySqlParameter("@userid", Session["logname"].ToString()) });

            string strlstdata = "<input type=\"text\" class=\"taginput\">\r\n";
               strlstdata += "<table border=\"0\">\r\n";
             // A fixed first entry with logname -1 always precedes the user's own groups.
             strlstdata += "<tr onclick=\"window.location.href='talk.aspx?logname=-1';\">\r\n";
             strlstdata += "<td width=\"15%\" style=\"padding:0.12rem;\" valign=\"top\" align=\"right\"><img class=\"img\" class=\"img\" src=\"../images/head/renrovel.jpg\" width=\"40\" height=\"40\" alt=\"\"></td>\r\n";
             strlstdata += "<td><p>全体工号</p></td>\r\n";
             strlstdata += "</tr>\r\n";
             strlstdata += "</table>\r\n";
            foreach (DataRow dr in dt.Rows)
            {
                strlstdata += "<table border=\"0\">\r\n";
                // The link value joins Id and converted name with "~", for example Id 5 and
                // "Sales" gives "5~Sales".
                strlstdata += "<tr onclick=\"window.location.href='talk.aspx?logname=" + JsAttributeEncode(dr["Id"].ToString() + "~" + MyCode.iso8859_gb2312(dr["GroupName"].ToString())) + "';\">\r\n";
                strlstdata += "<td width=\"15%\" style=\"padding:0.12rem;\" valign=\"top\" align=\"right\"><img class=\"img\" class=\"img\" src=\"../images/head/renrovel.jpg\" width=\"40\" height=\"40\" alt=\"\"></td>\r\n";
                strlstdata += "<td><p>" + HttpUtility.HtmlEncode(MyCode.iso8859_gb2312(dr["GroupName"].ToString())) + "</p></td>\r\n";
                strlstdata += "</tr>\r\n";
                strlstdata += "</table>\r\n";
            }
            tagContent1.InnerHtml = strlstdata;
        }

        /// <summary>
        /// JavaScript escaping runs first because the browser decodes attribute entities before it
        /// runs the onclick script. Attribute encoding then keeps the value inside the
        /// double-quoted attribute.
        /// </summary>
        private static string JsAttributeEncode(string value)
        {
            return HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(value));
        }

    }

}
