/*
 * Resets the password of the user whose login is held in Session["TempUserID"], then sends that
 * user back to DynamicLogin.html with a status message in Session["ErrorMessagePasswordPoly"]. On
 * the first load, Page_Load reads the SEQURITYQUESTIONMANDATORY setting. If it is on and the user
 * has a security question, the question is shown locked in the dropdown and the reset waits for
 * btnSubmitForgotPass_Click, which passes the answer to the password policy repository. Otherwise
 * a new five-character password is generated, stored as an MD5 hex hash and emailed in plain text.
 * The question id is kept in both ViewState and Session so the postback can use it.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Net;
using System.Security.Cryptography;
using System.Text;

public class ForgotPassword : global::System.Web.UI.Page {
    
    /// <summary>
    /// ToolkitScriptManager1 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::AjaxControlToolkit.ToolkitScriptManager ToolkitScriptManager1;
    
    /// <summary>
    /// Label1 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Label Label1;
    
    /// <summary>
    /// Image2 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Image Image2;
    
    /// <summary>
    /// Label2 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Label Label2;
    
    /// <summary>
    /// Label3 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Label Label3;
    
    /// <summary>
    /// lblForPass control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Label lblForPass;
    
    /// <summary>
    /// ddlForgotPass control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.WebControls.DropDownList ddlForgotPass;
    
    /// <summary>
    /// Txtanswer control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.WebControls.TextBox Txtanswer;
    
    /// <summary>
    /// lblmessage control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Label lblmessage;
    
    /// <summary>
    /// btnSubmitForgotPass control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Button btnSubmitForgotPass;
    
    /// <summary>
    /// btnResetForgotPass control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Button btnResetForgotPass;
    
    /// <summary>
    /// btnCancle control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Button btnCancle;
    
    /// <summary>
    /// TabPan_ForgotPass2 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::AjaxControlToolkit.TabPanel TabPan_ForgotPass2;
    
    /// <summary>
    /// FoogotPassTab control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::AjaxControlToolkit.TabContainer FoogotPassTab;
    
    /// <summary>
    /// form1 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// </remarks>
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    
    /// <summary>
    /// Connection used only by Page_Load; the other handlers open their own or go through the
    /// repository.
    /// </summary>
    private OdbcConnection conn;
    /// <summary>
    /// Filled by getUsersSecurityQuestion; a value above zero means the user has a stored question
    /// and must answer it.
    /// </summary>
    private int selectedQuestionId;
    private bool isApplyPasswordPolicyOn;
    
    /// <summary>
    /// Used by the submit handler; Page_Load builds its own repository instance.
    /// </summary>
    private PasswordPolicyCL.PasswordPolicyRepository ppRepository = new PasswordPolicyCL.PasswordPolicyRepository();
    /// <summary>
    /// These fields start empty on every request, so values that must survive a postback go through
    /// Session or ViewState.
    /// </summary>
    private string UserID = string.Empty;
    private string pageName = string.Empty;
    private string msg = string.Empty;
    private string emailID = string.Empty;
    private string MailMsg = string.Empty;
    private CLImport.TestMailImport testMailImport = new CLImport.TestMailImport();
    private GenClass cmGen = new GenClass();
    private Export exp = new Export();
    /// <summary>
    /// Set at the top of every Page_Load, postbacks included, so the click handlers that run after
    /// it can pass it to getIPAdd.
    /// </summary>
    private string strConnectionString = string.Empty;
    
    public ForgotPassword() {
    }
    
    protected void Page_Load(object sender, EventArgs e) {
        strConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];
        // Postbacks skip the whole reset, because it must run once per visit. Without a session
        // user the page just renders with nothing bound.
        if (IsPostBack || Session["TempUserID"] == null) {
            return;
        }
        
        UserID = Session["TempUserID"].ToString();
        pageName = string.Empty;
        msg = string.Empty;
        PasswordPolicyCL.PasswordPolicyRepository repository = new PasswordPolicyCL.PasswordPolicyRepository();
        string settingQuery = "select value from PPASSWORDPOLICYSETTINGS where keyname='SEQURITYQUESTIONMANDATORY'";
        string questionMandatory = repository.executeScalar(settingQuery);
        
        // The setting is compared case-insensitively, so "true" and "True" both turn the question
        // path on.
        if (questionMandatory.ToUpper().Equals("TRUE")) {
            repository.getUsersSecurityQuestion(UserID, false, out msg, out pageName, out selectedQuestionId);
            // The submit handler reads ViewState for the model's QuestionId and Session to restore
            // the dropdown selection.
            ViewState["UsersQuestionID"] = selectedQuestionId;
            Session["UsersQuestionID"] = selectedQuestionId;
            if (selectedQuestionId > 0) {
                DataTable questions = PasswordPolicyCL.PasswordPolicyRepositoryFunction.getQuestions();
                ddlForgotPass.DataSource = questions;
                ddlForgotPass.DataTextField = "question";
                ddlForgotPass.DataValueField = "id";
                ddlForgotPass.DataBind();
                ddlForgotPass.SelectedValue = Convert.ToString(selectedQuestionId);
                // Locks the dropdown so the user answers only their own question. A disabled
                // select is not posted back, so the submit handler restores its value from
                // Session.
                ddlForgotPass.Attributes.Add("disabled", "disabled");
                exp.WriteToLog(" In Page_Load in if (selectedQuestionId > 0) ", "ForgotPassword.aspx");
                // Ends the load with the question shown; the reset itself happens in
                // btnSubmitForgotPass_Click.
                return;
            }
            
            // Questions are mandatory but this user has none, so the password is reset directly
            // and the user is registered in the policy store.
            conn = new OdbcConnection(strConnectionString);
            conn.Open();
            // The hash is the 16-byte MD5 digest written as 32 lowercase hex characters; for
            // example, byte 0x0A becomes "0a".
            string newPassword = GeneratePassword(5);
            MD5 md5 = new MD5CryptoServiceProvider();
            md5.ComputeHash(Encoding.ASCII.GetBytes(newPassword));
            byte[] hash = md5.Hash;
            StringBuilder hashBuilder = new StringBuilder();
            for (int index = 0; index < hash.Length; index++) {
                hashBuilder.Append(hash[index].ToString("x2"));
            }
            string hashedPassword = hashBuilder.ToString();
            // Closes and reopens, so the connection is open either way before the queries.
            if (conn.State == ConnectionState.Open) {
                conn.Close();
            }
            conn.Open();
            
            // Counts rows first so that an unknown login ends in "Invalid user" instead of empty
            // lookups.
            OdbcCommand command = new OdbcCommand("select count(*) from usermaster where login= ?", conn);
            command.Parameters.Add(new OdbcParameter("login", OdbcType.VarChar)).Value = UserID;
            int userCount = Convert.ToInt32(command.ExecuteScalar().ToString());
            if (userCount > 0) {
                // Only CommandText changes, so each lookup reuses the same bound login parameter.
                command.CommandText = "SELECT Emailid FROM USERMASTER WHERE Login = ?";
                string userEmail = Convert.ToString(command.ExecuteScalar());
                command.CommandText = "SELECT Name FROM USERMASTER WHERE Login = ?";
                string userName = Convert.ToString(command.ExecuteScalar());
                command.CommandText = "SELECT Id FROM USERMASTER WHERE Login = ?";
                string userId = Convert.ToString(command.ExecuteScalar());
                string policyMessage;
                // The outcome is read from the text of msg: "successfully" continues the reset,
                // and "User already exists" sends the user to set up questions.
                repository.AddNewUserInPasswordPolicy(userId, false, UserID, userName, newPassword, out msg, out policyMessage);
                if (msg.Contains("successfully")) {
                    // The stored hash changes only if the mail went out. If sending fails, the old
                    // password stays and msg keeps the repository's text.
                    if (testMailImport.sendMailAboutPassword(userEmail, newPassword, userName, UserID)) {
                        command.CommandText = "Update Usermaster set Password=? where Login = ?";
                        // ODBC parameters bind by position to each ?, so they are cleared and
                        // re-added in placeholder order: password, then login.
                        command.Parameters.Clear();
                        command.Parameters.Add(new OdbcParameter("password", OdbcType.VarChar)).Value = hashedPassword;
                        command.Parameters.Add(new OdbcParameter("login", OdbcType.VarChar)).Value = UserID;
                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                        msg = "Please check email for new password.";
                    }
                } else if (msg.Contains("User already exists")) {
                    conn.Close();
                    Session["TempUserID"] = UserID;
                    Server.Transfer("SecurityQuestions.aspx");
                }
            } else {
                msg = "Invalid user";
            }
            conn.Close();
            // DynamicLogin.html reads the outcome from this session key.
            Session["ErrorMessagePasswordPoly"] = msg;
            pageName = "DynamicLogin.html";
            Response.Redirect(pageName);
            return;
        }
        
        // Questions are not mandatory, so the password is reset without asking anything.
        conn = new OdbcConnection(strConnectionString);
        if (conn.State == ConnectionState.Closed) {
            conn.Open();
        }
        string query = "SELECT Emailid FROM USERMASTER WHERE Login = ?";
        OdbcCommand userCommand = new OdbcCommand(query, conn);
        userCommand.Parameters.Add(new OdbcParameter("login", OdbcType.VarChar)).Value = UserID;
        object email = userCommand.ExecuteScalar();
        // ExecuteScalar returns null when no row matches the login, which is treated as an unknown
        // user.
        if (email == null) {
            conn.Close();
            Session["ErrorMessagePasswordPoly"] = "Invalid user";
            Response.Redirect("DynamicLogin.html");
            return;
        }
        emailID = email.ToString();
        query = "SELECT Name FROM USERMASTER WHERE Login = ?";
        userCommand = new OdbcCommand(query, conn);
        userCommand.Parameters.Add(new OdbcParameter("login", OdbcType.VarChar)).Value = UserID;
        string name = userCommand.ExecuteScalar().ToString();
        
        string generatedPassword = GeneratePassword(5);
        MD5 passwordHasher = new MD5CryptoServiceProvider();
        passwordHasher.ComputeHash(Encoding.ASCII.GetBytes(generatedPassword));
        byte[] passwordHash = passwordHasher.Hash;
        StringBuilder passwordBuilder = new StringBuilder();
        for (int index = 0; index < passwordHash.Length; index++) {
            passwordBuilder.Append(passwordHash[index].ToString("x2"));
        }
        string passwordHex = passwordBuilder.ToString();
        
        // Reuses the command with its parameters rebuilt in placeholder order. CommandTimeout 0
        // removes the time limit.
        userCommand.CommandText = "Update Usermaster set Password=? where Login = ?";
        userCommand.Parameters.Clear();
        userCommand.Parameters.Add(new OdbcParameter("password", OdbcType.VarChar)).Value = passwordHex;
        userCommand.Parameters.Add(new OdbcParameter("login", OdbcType.VarChar)).Value = UserID;
        userCommand.CommandTimeout = 0;
        userCommand.ExecuteNonQuery();
        // Closed before the policy update, which runs through the repository rather than this
        // connection.
        conn.Close();
        
        try {
            // Stores the same hex hash in the policy table. Quotes in the login are doubled, so
            // O'Neil becomes O''Neil. A failure here is only logged, and the main password has
            // already changed.
            query = "Update PAASSWORDPOLICY set CURRENTPASSWORD='" + passwordHex + "' where LoginID = '" + UserID.Replace("'", "''") + "'";
            repository.executeScalar(query);
        } catch (Exception ex) {
            exp.WriteToLog("ForgotPassword.aspx.cs :updating password in PasswordPolicy_ ", ex.ToString());
        }
        
        // The mail body is HTML and carries the generated password in plain text.
        MailMsg = "Hello <b>" + name + "</b>, <BR/><BR/>Your password  is <b>" + generatedPassword
            + "</b>.<BR/> You can reset your expiring password from the Dashboard using ChangePassword TAB. <BR/>.";
        PasswordPolicyCL.SelsalixDetails selsalixDetails = new PasswordPolicyCL.SelsalixDetails();
        PasswordPolicyCL.MailDetails mailDetails = new PasswordPolicyCL.MailDetails();
        mailDetails.ToEmailID = emailID;
        mailDetails.Subject = "Forgot Password";
        mailDetails.MessageBody = MailMsg;
        selsalixDetails.SendMail(mailDetails);
        msg = "Please check email for new password.";
        Session["ErrorMessagePasswordPoly"] = msg;
        Response.Redirect("DynamicLogin.html");
    }
    
    /// <summary>
    /// The space-separated list splits into 69 tokens: 17 digits and symbols, 26 lowercase letters
    /// and 26 uppercase letters. Each character takes four random bytes read as a uint, reduced
    /// modulo 69. For example, 140 % 69 = 2 picks tokens[2], which is "3". A limit of 0 returns an
    /// empty string.
    /// </summary>
    public static string GeneratePassword(int limit) {
        string characters = "1 2 3 4 5 6 7 8 9 0 ! @ # $ % & ?";
        characters += " a b c d e f g h i j k l m n o p q r s t u v w x y z";
        characters += " A B C D E F G H I J K L M N O P Q R S T U V W X Y Z";
        string[] tokens = characters.Split(' ');
        string password = "";
        using (RandomNumberGenerator random = RandomNumberGenerator.Create()) {
            byte[] buffer = new byte[4];
            for (int index = 0; index < limit; index++) {
                random.GetBytes(buffer);
                int pick = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)tokens.Length);
                password += tokens[pick];
            }
        }
        return password;
    }
    
    /// <summary>
    /// Runs after Page_Load on the postback. Since fields are reset per request, the login is read
    /// again from Session and stays empty if the session has expired.
    /// </summary>
    protected void btnSubmitForgotPass_Click(object sender, EventArgs e) {
        if (Session["TempUserID"] != null) {
            UserID = Session["TempUserID"].ToString();
        }
        PasswordPolicyCL.Models.ForgotPasswordModel model = new PasswordPolicyCL.Models.ForgotPasswordModel();
        model.SecurityAnswer = Txtanswer.Text;
        model.UserName = UserID;
        // Convert.ToInt32 gives 0 when the ViewState entry is missing.
        model.QuestionId = Convert.ToInt32(ViewState["UsersQuestionID"]);
        model.IpAddress = getIPAdd(strConnectionString);
        ddlForgotPass.SelectedValue = Convert.ToString(Session["UsersQuestionID"]);
        exp.WriteToLog("Call To ForgotPassword Method", "ForgotPassword.aspx");
        // The repository checks the answer and returns the message, the recipient address and the
        // mail body through its out parameters.
        ppRepository.ForgotPassword(model, false, out msg, out pageName, out emailID, out MailMsg);
        // An empty message means the repository gave no result, so the user is asked to retry on
        // the same page.
        if (string.IsNullOrEmpty(msg)) {
            lblmessage.Text = "Please try again";
            return;
        }
        // Mail is sent only when the message reports success and both the address and the body are
        // present. Any other message, such as a rejected answer, is shown in lblmessage.
        if (msg.Contains("Please check email for new password") && !string.IsNullOrEmpty(emailID) && !string.IsNullOrEmpty(MailMsg)) {
            PasswordPolicyCL.SelsalixDetails selsalixDetails = new PasswordPolicyCL.SelsalixDetails();
            PasswordPolicyCL.MailDetails mailDetails = new PasswordPolicyCL.MailDetails();
            mailDetails.ToEmailID = emailID;
            mailDetails.Subject = "Forgot Password";
            mailDetails.MessageBody = MailMsg;
            selsalixDetails.SendMail(mailDetails);
            exp.WriteToLog(" In btnSubmitForgotPass_Click after selsalixDetails.SendMail() function ", "ForgotPassword.aspx");
            Session["ErrorMessagePasswordPoly"] = msg;
            Response.Redirect("DynamicLogin.html");
            return;
        }
        lblmessage.Text = msg;
    }
    
    /// <summary>
    /// Marks the currently selected question item disabled and clears the typed answer.
    /// </summary>
    protected void btnResetForgotPass_Click(object sender, EventArgs e) {
        ddlForgotPass.SelectedItem.Enabled = false;
        Txtanswer.Text = "";
    }
    
    /// <summary>
    /// The settings row IPADDRESS names which server variable holds the client address. If the
    /// value found is loopback or empty, the server's own host addresses are used instead, and the
    /// loop keeps the last one. ODBC errors are logged and return null; other exceptions propagate.
    /// </summary>
    public string getIPAdd(string connectionString) {
        string ipAddress = "";
        string variableName = "";
        try {
            OdbcConnection connection = new OdbcConnection(connectionString);
            connection.Open();
            OdbcCommand command = new OdbcCommand("select name from settings where id = 'IPADDRESS'", connection);
            if (command.ExecuteScalar() != null) {
                variableName = command.ExecuteScalar().ToString();
            }
            connection.Close();
            ipAddress = Request.ServerVariables[variableName];
            if (ipAddress == "127.0.0.1" || ipAddress == null || ipAddress == "" || ipAddress == "::1") {
                string hostName = Dns.GetHostName();
                IPHostEntry hostEntry = Dns.GetHostByName(hostName);
                foreach (IPAddress address in hostEntry.AddressList) {
                    ipAddress = address.ToString();
                }
            }
            return ipAddress;
        } catch (OdbcException ex) {
            exp.WriteToLog("getIPAdd()", ex.Message);
            return null;
        }
    }
    
    /// <summary>
    /// Leaves without resetting anything; the session user stays as it was.
    /// </summary>
    protected void btnCancle_Click(object sender, EventArgs e) {
        Response.Redirect("DynamicLogin.html");
    }
}
