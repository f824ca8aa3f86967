// Stand-in for AjaxControlToolkit.TabContainer: a plain panel that renders its tab panels one
// below the other.
namespace AjaxControlToolkit
{
    public class TabContainer : System.Web.UI.WebControls.Panel
    {
    }
}
