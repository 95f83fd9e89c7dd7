namespace ALVENEX
{
    public partial class account
    {
        protected global::System.Web.UI.HtmlControls.HtmlInputText AF;

        protected global::System.Web.UI.HtmlControls.HtmlInputText logname;

        protected global::System.Web.UI.HtmlControls.HtmlInputText name;

        protected global::System.Web.UI.WebControls.Button logout;
    }
}
