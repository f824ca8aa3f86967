// Stand-in for AjaxControlToolkit.TabPanel: a plain panel that renders its child controls.
namespace AjaxControlToolkit
{
    public class TabPanel : System.Web.UI.WebControls.Panel
    {
    }
}
