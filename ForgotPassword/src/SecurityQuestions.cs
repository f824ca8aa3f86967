/*
 * Shows the security questions from PSECURITYQUESTIONS in a drop-down and saves the chosen
 * question and answer through PasswordPolicyRepository for the login id in Session["TempUserID"].
 * On success the message goes to Session["ErrorMessagePasswordPoly"] before the redirect;
 * otherwise it appears on this page.
 */
using System;

/// <summary>
/// Sets the security question and answer of the user in Session["TempUserID"].
/// </summary>
public class SecurityQuestions : System.Web.UI.Page
{
    protected global::System.Web.UI.WebControls.DropDownList ddlQuestion;
    protected global::System.Web.UI.WebControls.TextBox txtAnswer;
    protected global::System.Web.UI.WebControls.Label lblMessage;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Binding only on the first request keeps a postback from rebuilding the list, which would
        // lose the user's selection before the click handler reads it.
        if (IsPostBack) {
            return;
        }
        ddlQuestion.DataSource = PasswordPolicyCL.PasswordPolicyRepositoryFunction.getQuestions();
        ddlQuestion.DataTextField = "question";
        ddlQuestion.DataValueField = "id";
        ddlQuestion.DataBind();
    }

    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        PasswordPolicyCL.Models.AddSecurityQuestionAnswerModel model = new PasswordPolicyCL.Models.AddSecurityQuestionAnswerModel();
        model.UserName = Convert.ToString(Session["TempUserID"]);
        model.QuestionId = Convert.ToInt32(ddlQuestion.SelectedValue);
        model.Answer = txtAnswer.Text;
        model.isActive = true;
        string msg, pageName;
        new PasswordPolicyCL.PasswordPolicyRepository().SetSecurityQuestionAnswer(model, false, out msg, out pageName);
        if (msg.Contains("successfully")) {
            Session["ErrorMessagePasswordPoly"] = msg;
            Response.Redirect("DynamicLogin.html");
            return;
        }
        lblMessage.Text = msg;
    }
}
