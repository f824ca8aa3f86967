using System;

/// <summary>
/// The login page in its plainest form: it shows the message that other pages leave in
/// Session["ErrorMessagePasswordPoly"], and its Forgot Password action hands the login id to
/// ForgotPassword.aspx in Session["TempUserID"].
/// </summary>
public class DynamicLogin : System.Web.UI.Page
{
    protected global::System.Web.UI.WebControls.Label lblMessage;
    protected global::System.Web.UI.WebControls.TextBox txtLoginId;

    protected void Page_Load(object sender, EventArgs e)
    {
        lblMessage.Text = Convert.ToString(Session["ErrorMessagePasswordPoly"]);
    }

    protected void btnForgotPassword_Click(object sender, EventArgs e)
    {
        Session["TempUserID"] = txtLoginId.Text;
        Response.Redirect("ForgotPassword.aspx");
    }
}
