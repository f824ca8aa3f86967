// Stand-in for AjaxControlToolkit.ToolkitScriptManager: a plain control that renders its child
// controls and no scripts.
namespace AjaxControlToolkit
{
    public class ToolkitScriptManager : System.Web.UI.Control
    {
    }
}
