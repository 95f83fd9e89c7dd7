namespace ALVENEX
{
    public partial class contacts
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl tagContent0;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl tagContent1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl tagContent2;
    }
}
