namespace ALVENEX
{
    public partial class login
    {
        protected global::System.Web.UI.HtmlControls.HtmlInputText logname;

        protected global::System.Web.UI.HtmlControls.HtmlInputPassword password;

        protected global::System.Web.UI.WebControls.Button signin;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl msg;
    }
}
