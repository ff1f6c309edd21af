namespace TalvaVio.Layouts.LorlevoOCR
{
    public partial class ocrconfigdelete
    {
        protected global::System.Web.UI.WebControls.Label lblDel;

        protected global::System.Web.UI.WebControls.Button bOk;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden tbAction;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden tbBackURL;
    }
}
