/*
 * Wraps the password-policy database calls: stored procedures for login, password changes, resets,
 * security questions and user setup, plus a few plain-text SQL queries. Each method opens its own
 * SqlConnection from the inherited connection string `constr`, runs one command, copies output
 * parameters into `out` arguments, and closes the connection. Callers pass in plain passwords. The
 * methods compute MD5 hashes through PasswordPolicyHelper and send both forms to the procedures. A
 * procedure reports failure by putting "ERROR:" in its @Msg output. The method then throws that
 * text as an exception, and the catch block logs it with the method's name before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Web.Security;

namespace PasswordPolicyCL
{
    /// <summary>
    /// Holds no state of its own beyond the inherited `constr`, so instances can be shared. Every
    /// method builds and disposes its own connection and command, and no method relies on another
    /// having run first.
    /// </summary>
    public class PasswordPolicyRepository : PasswordPolicyConnection
    {
        #region Public Methods For executeScalar Query Option
        /// <summary>
        /// Use For Select Query
        /// </summary>
        /// <param name="query">string</param>
        /// <returns>string</returns>
        public string executeScalar(string query)
        {
            // Starts as an empty string, so a query that returns no rows, or whose first cell is
            // NULL-less nothing, gives "" rather than null to the caller.
            string result = string.Empty;
            try
            {
                // The `using` blocks dispose the command and connection even when the query
                // throws, so the connection goes back to the pool on failure too.
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        con.Open();
                        // ExecuteScalar returns only the first column of the first row. Extra rows
                        // and columns are dropped, and an empty result set gives null.
                        object obj = cmd.ExecuteScalar();
                        // A SQL NULL in the first cell comes back as DBNull, which is not null. It
                        // passes this check, and its ToString() gives "", so the caller sees "" in
                        // both cases.
                        if (obj != null)
                        {
                            result = obj.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        ///  use For Update ,Delete And Insert Query
        /// </summary>
        /// <param name="query">string</param>
        /// <returns>int</returns>
        public int executeNonQuery(string query)
        {
            // Stays 0 only if the command throws. That path leaves through the catch, so a
            // returned value always comes from ExecuteNonQuery.
            int result = 0;
            try
            {
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        con.Open();
                        // Holds the rows affected as SQL Server reports them. It can be -1 when
                        // the batch sets NOCOUNT ON or runs no data-changing statement, so callers
                        // should not treat -1 as an error by itself.
                        result = cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion Executable Query

        /// <summary>
        /// Asks pr_GetSecurityQuestionOfUser which security question belongs to the user. It
        /// returns the procedure's message, a page name for the caller to go to, and the question's
        /// id. When the procedure leaves the id NULL, questionID is 0, so 0 means "no question".
        /// </summary>
        public void getUsersSecurityQuestion(string userName, bool isJaltelioPortal, out string Msg, out string PageName, out int questionID)
        {
            try
            {

                string query = "pr_GetSecurityQuestionOfUser";
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        // The parameter takes the login name from userName. The portal bit on the
                        // next line lets the same procedure serve both portals.
                        cmd.Parameters.Add(new SqlParameter("@userId", SqlDbType.NVarChar)).Value = userName;
                        cmd.Parameters.Add(new SqlParameter("@IsJALTELIOPortal", SqlDbType.Bit)).Value = isJaltelioPortal;
                        // Output parameters need an explicit size for variable-length types. 800
                        // characters is the longest message this call can get back, and 200 is the
                        // longest page name.
                        SqlParameter msgParam = new SqlParameter("@Msg", SqlDbType.NVarChar, 800);
                        msgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(msgParam);
                        SqlParameter pageNameParam = new SqlParameter("@PageName", SqlDbType.NVarChar, 200);
                        pageNameParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(pageNameParam);
                        SqlParameter questionIDParam = new SqlParameter("@questionID", SqlDbType.Int);
                        questionIDParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(questionIDParam);
                        // CommandType must be StoredProcedure so the text
                        // "pr_GetSecurityQuestionOfUser" runs as a procedure name with the named
                        // parameters bound.
                        cmd.CommandType = CommandType.StoredProcedure;
                        con.Open();
                        // Output parameter values exist only after the procedure has finished, so
                        // the reads below must follow this call.
                        cmd.ExecuteNonQuery();
                        // Convert.ToString turns DBNull and null into "", so Msg and PageName are
                        // never null after these lines. This is why the "ERROR:" check below can
                        // call Contains without a null guard.
                        Msg = Convert.ToString(msgParam.Value);
                        PageName = Convert.ToString(pageNameParam.Value);
                        // A DBNull id maps to 0. Otherwise the value is converted with
                        // Convert.ToInt32; for example, a returned 7 gives questionID = 7.
                        questionID = questionIDParam.Value == DBNull.Value ? 0 : Convert.ToInt32(questionIDParam.Value);
                        con.Close();
                        // Turns a procedure-reported failure into an exception that carries the
                        // full message. The out values were already assigned above, and the catch
                        // block below logs the message before it reaches the caller.
                        if (Msg.Contains("ERROR:")) throw new Exception(Msg);
                    }
                }
            }
            catch (Exception ex)
            {
                // The log line is prefixed with the method name so that failures from the many
                // nearly identical methods here can be told apart.
                PasswordPolicyLogger.WriteToLog("getUsersSecurityQuestion() " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Stores a password for a user through pr_SetAutoPasswordInPassPoly, sending both the
        /// plain value and its MD5 hash. It returns the procedure's message and two mail texts, one
        /// for the user name and one for the password. The caller is expected to send them, since
        /// nothing here does.
        /// </summary>
        public void SetAutoPasswordInPassPoly(string UserID, bool isJaltelioPortal, string UserName, string Name, string Password, out string Msg, out string MailMsgUserName,out string MailMessagePass)
        {
            try
            {

                string query = "pr_SetAutoPasswordInPassPoly";
                // The hash is computed before the connection opens, so a failure in
                // PasswordPolicyHelper.MD5Hash leaves no connection to clean up and is logged like
                // any other error.
                string MD5Password = PasswordPolicyHelper.MD5Hash(Password);
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        cmd.Parameters.Add(new SqlParameter("@UserID", SqlDbType.NVarChar)).Value = UserID;
                        cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.NVarChar)).Value = UserName;
                        cmd.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar)).Value = Name;
                        cmd.Parameters.Add(new SqlParameter("@Password", SqlDbType.NVarChar)).Value = Password;
                        cmd.Parameters.Add(new SqlParameter("@MD5Password", SqlDbType.NVarChar)).Value = MD5Password;
                        cmd.Parameters.Add(new SqlParameter("@IsJALTELIOPortal", SqlDbType.Bit)).Value = isJaltelioPortal;
                        // Msg is limited to 200 characters here, unlike the 800 used by most other
                        // methods. The two mail bodies get 2500 each.
                        SqlParameter msgParam = new SqlParameter("@Msg", SqlDbType.NVarChar, 200);
                        msgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(msgParam);
                        SqlParameter MailMsgUserParam = new SqlParameter("@MailMsgUser", SqlDbType.NVarChar, 2500);
                        MailMsgUserParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(MailMsgUserParam);
                        SqlParameter MailMsgPassParam = new SqlParameter("@MailMsgPass", SqlDbType.NVarChar, 2500);
                        MailMsgPassParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(MailMsgPassParam);
                        cmd.CommandType = CommandType.StoredProcedure;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        Msg = Convert.ToString(msgParam.Value);
                        MailMsgUserName = Convert.ToString(MailMsgUserParam.Value);
                        MailMessagePass = Convert.ToString(MailMsgPassParam.Value);
                        con.Close();
                        // Unlike getUsersSecurityQuestion, this check also guards against an empty
                        // message, although Convert.ToString already makes Msg non-null. An empty
                        // Msg counts as success.
                        if (!string.IsNullOrEmpty(Msg) && Msg.Contains("ERROR:")) throw new Exception(Msg);
                    }
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("SetAutoPasswordInPassPoly() " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the login check in pr_LoginWithPasswordPolicy. It sends the entered password in
        /// plain and MD5 form, the client IP, and whether the password meets the current policy.
        /// The procedure decides the outcome and returns a message and the page to go to, for
        /// example a change-password page when the policy check fails.
        /// </summary>
        public void LoginWithPasswordPolicy(PasswordPolicyCL.Models.LoginViewModel model, string ipAddress, out string Msg, out string PageName, bool isJaltelioPortal)
        {
            try
            {

                string query = "pr_LoginWithPasswordPolicy";
                string MD5Password = PasswordPolicyHelper.MD5Hash(model.Password);
                // Checks the policy in code before the call and only reports the result. A
                // non-compliant password is not rejected here; the procedure receives the flag and
                // decides.
                bool checkFollowPasswordPolicy = PasswordPolicyHelper.CheckPasswordPolicy(model.Password);
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        cmd.Parameters.Add(new SqlParameter("@UserId", SqlDbType.NVarChar)).Value = model.UserName;
                        cmd.Parameters.Add(new SqlParameter("@Password", SqlDbType.NVarChar)).Value = model.Password;
                        cmd.Parameters.Add(new SqlParameter("@Md5", SqlDbType.NVarChar)).Value = MD5Password;
                        cmd.Parameters.Add(new SqlParameter("@IpAddress", SqlDbType.NVarChar)).Value = ipAddress;
                        // The flag is a bool passed with NVarChar type, so SqlClient converts it
                        // to text before it reaches the procedure.
                        cmd.Parameters.Add(new SqlParameter("@IsFollowsPasswordPolicy", SqlDbType.NVarChar)).Value = checkFollowPasswordPolicy;
                        cmd.Parameters.Add(new SqlParameter("@IsJALTELIOPortal", SqlDbType.Bit)).Value = isJaltelioPortal;
                        SqlParameter msgParam = new SqlParameter("@Msg", SqlDbType.NVarChar, 800);
                        msgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(msgParam);
                        SqlParameter pageNameParam = new SqlParameter("@PageName", SqlDbType.NVarChar, 200);
                        pageNameParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(pageNameParam);
                        cmd.CommandType = CommandType.StoredProcedure;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        Msg = Convert.ToString(msgParam.Value);
                        PageName = Convert.ToString(pageNameParam.Value);
                        con.Close();
                        // An "ERROR:" message, such as a failed login reported by the procedure,
                        // surfaces as an exception. Any other message, including "", comes back
                        // through Msg with PageName for the caller to act on.
                        if (!string.IsNullOrEmpty(Msg) && Msg.Contains("ERROR:")) throw new Exception(Msg);
                    }
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("LoginWithPasswordPolicy() " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Changes a user's password through pr_PwdPolicy_ChangePassword after checking the new
        /// password against the policy in code. The current and new passwords are both sent in
        /// plain and MD5 form. On success the procedure returns a page name, the user's email
        /// address and a mail body for the caller to send.
        /// </summary>
        public void ChangePassword(PasswordPolicyCL.Models.ChangePasswordModel model, bool isJaltelioPortal, out string Msg, out string PageName, out string EmailID, out string MailMsg)
        {
            try
            {
                bool checkFollowPasswordPolicy = PasswordPolicyHelper.CheckPasswordPolicy(model.NewPassword);
                // Rejects a non-compliant new password before any database work. This exception is
                // caught below, logged as "ChangePassword() Password does not follows password
                // policy!", and rethrown.
                if (!checkFollowPasswordPolicy) throw new Exception("Password does not follows password policy!");
                string query = "pr_PwdPolicy_ChangePassword";
                string oldMD5Password = PasswordPolicyHelper.MD5Hash(model.CurrentPassword);
                string newMD5Password = PasswordPolicyHelper.MD5Hash(model.NewPassword);
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        cmd.Parameters.Add(new SqlParameter("@userId", SqlDbType.NVarChar)).Value = model.UserName;
                        cmd.Parameters.Add(new SqlParameter("@oldPassword", SqlDbType.NVarChar)).Value = model.CurrentPassword;
                        cmd.Parameters.Add(new SqlParameter("@newPassword", SqlDbType.NVarChar)).Value = model.NewPassword;
                        // The parameter name is spelled "@MD5OldPassord". It must match the
                        // procedure's parameter name exactly, or SQL Server rejects the call.
                        cmd.Parameters.Add(new SqlParameter("@MD5OldPassord", SqlDbType.NVarChar)).Value = oldMD5Password;
                        cmd.Parameters.Add(new SqlParameter("@MD5NewPassword", SqlDbType.NVarChar)).Value = newMD5Password;
                        cmd.Parameters.Add(new SqlParameter("@IsJALTELIOPortal", SqlDbType.Bit)).Value = isJaltelioPortal;
                        SqlParameter msgParam = new SqlParameter("@Msg", SqlDbType.NVarChar, 800);
                        msgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(msgParam);
                        SqlParameter pageNameParam = new SqlParameter("@PageName", SqlDbType.NVarChar, 200);
                        pageNameParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(pageNameParam);
                        SqlParameter emailIDParam = new SqlParameter("@EmailID", SqlDbType.NVarChar, 200);
                        emailIDParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(emailIDParam);
                        SqlParameter mailMsgParam = new SqlParameter("@MailMsg", SqlDbType.NVarChar, 2500);
                        mailMsgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(mailMsgParam);
                        cmd.CommandType = CommandType.StoredProcedure;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        Msg = Convert.ToString(msgParam.Value);
                        PageName = Convert.ToString(pageNameParam.Value);
                        EmailID = Convert.ToString(emailIDParam.Value);
                        MailMsg = Convert.ToString(mailMsgParam.Value);
                        con.Close();
                        // Outputs are copied before this check, so EmailID and MailMsg are already
                        // set in the caller's variables even when the call then throws.
                        if (!string.IsNullOrEmpty(Msg) && Msg.Contains("ERROR:")) throw new Exception(Msg);
                    }
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("ChangePassword() " + ex.Message);
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Saves a security question and answer for a user through pr_SetSecurityQuestionAnswer.
        /// The answer goes to the database as entered, with no hashing here. The procedure's
        /// message and next page come back to the caller.
        /// </summary>
        public void SetSecurityQuestionAnswer(PasswordPolicyCL.Models.AddSecurityQuestionAnswerModel model, bool isJaltelioPortal, out string Msg, out string PageName)
        {
            try
            {
                string query = "pr_SetSecurityQuestionAnswer";
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        cmd.Parameters.Add(new SqlParameter("@userId", SqlDbType.NVarChar)).Value = model.UserName;
                        // The question id is sent as NVarChar here, while
                        // EditSecurityQuestionAnswer sends it as Int. Each must match what its own
                        // procedure accepts.
                        cmd.Parameters.Add(new SqlParameter("@questionId", SqlDbType.NVarChar)).Value = model.QuestionId;
                        cmd.Parameters.Add(new SqlParameter("@answer", SqlDbType.NVarChar)).Value = model.Answer;
                        // isActive is passed as a bit, so the procedure can store the pair as
                        // active or inactive.
                        cmd.Parameters.Add(new SqlParameter("@isActive", SqlDbType.Bit)).Value = model.isActive;
                        cmd.Parameters.Add(new SqlParameter("@IsJALTELIOPortal", SqlDbType.Bit)).Value = isJaltelioPortal;
                        SqlParameter msgParam = new SqlParameter("@Msg", SqlDbType.NVarChar, 800);
                        msgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(msgParam);
                        SqlParameter pageNameParam = new SqlParameter("@PageName", SqlDbType.NVarChar, 200);
                        pageNameParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(pageNameParam);
                        cmd.CommandType = CommandType.StoredProcedure;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        Msg = Convert.ToString(msgParam.Value);
                        PageName = Convert.ToString(pageNameParam.Value);
                        con.Close();
                        // Success and failure are both reported only through Msg. An empty or
                        // non-error message returns normally with PageName set.
                        if (!string.IsNullOrEmpty(Msg) && Msg.Contains("ERROR:")) throw new Exception(Msg);
                    }
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("SetSecurityQuestionAnswer() " + ex.Message);
                throw ex;
            }
        }

        public void EditSecurityQuestionAnswer(PasswordPolicyCL.Models.EditSecurityQuestionAnswerModel model, bool isJaltelioPortal, out string Msg, out string PageName)
        {
            try
            {
                string query = "pr_EditSecurityQuestionAnswer";
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        cmd.Parameters.Add(new SqlParameter("@userId", SqlDbType.NVarChar)).Value = model.UserName;
                        // Typed as Int, so the value of model.QuestionId must convert to an
                        // integer when the command runs. Otherwise ExecuteNonQuery throws, and the
                        // error is logged and rethrown below.
                        cmd.Parameters.Add(new SqlParameter("@questionId", SqlDbType.Int)).Value = model.QuestionId;
                        cmd.Parameters.Add(new SqlParameter("@answer", SqlDbType.NVarChar)).Value = model.Answer;
                        cmd.Parameters.Add(new SqlParameter("@isActive", SqlDbType.Bit)).Value = model.isActive;
                        cmd.Parameters.Add(new SqlParameter("@IsJALTELIOPortal", SqlDbType.Bit)).Value = isJaltelioPortal;
                        SqlParameter msgParam = new SqlParameter("@Msg", SqlDbType.NVarChar, 800);
                        msgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(msgParam);
                        SqlParameter pageNameParam = new SqlParameter("@PageName", SqlDbType.NVarChar, 200);
                        pageNameParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(pageNameParam);
                        cmd.CommandType = CommandType.StoredProcedure;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        Msg = Convert.ToString(msgParam.Value);
                        PageName = Convert.ToString(pageNameParam.Value);
                        con.Close();
                        if (!string.IsNullOrEmpty(Msg) && Msg.Contains("ERROR:")) throw new Exception(Msg);
                    }
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("EditSecurityQuestionAnswer() " + ex.Message);
                throw ex;
            }
        }
        /// <summary>
        /// Resets a user's password for an administrator. It generates a temporary password, hashes
        /// it, and sends both forms through pr_AdminPasswordReset. The procedure returns the email
        /// address and mail body, which are the only ways the new password can reach the user,
        /// because the method itself returns nothing.
        /// </summary>
        public void ResetPassowrd(PasswordPolicyCL.Models.ResetuserPassowrd model, bool isJaltelioPortal, out string Msg, out string PageName, out string EmailID, out string MailMsg)
        {
            try
            {
                // The temporary password length comes from PasswordPolicySettings, so changing
                // that setting changes the length of every password generated by both this method
                // and ForgotPassword.
                string newPassword = PasswordPolicyHelper.GeneratePassword(PasswordPolicySettings.getTemperoryPasswordLength());
                string newMD5Password = PasswordPolicyHelper.MD5Hash(newPassword);
                string query = "pr_AdminPasswordReset";
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        cmd.Parameters.Add(new SqlParameter("@userId", SqlDbType.NVarChar)).Value = model.UserName;
                        cmd.Parameters.Add(new SqlParameter("@IpAddress", SqlDbType.NVarChar)).Value = model.IpAddress;
                        cmd.Parameters.Add(new SqlParameter("@newPassword", SqlDbType.NVarChar)).Value = newPassword;
                        cmd.Parameters.Add(new SqlParameter("@MD5NewPassword", SqlDbType.NVarChar)).Value = newMD5Password;
                        // model.isHoleModuleReset is passed straight through as a bit. Its meaning
                        // is decided by the procedure.
                        cmd.Parameters.Add(new SqlParameter("@IsHoleModuleReset", SqlDbType.Bit)).Value = model.isHoleModuleReset;
                        cmd.Parameters.Add(new SqlParameter("@IsJALTELIOPortal", SqlDbType.Bit)).Value = isJaltelioPortal;
                        SqlParameter msgParam = new SqlParameter("@Msg", SqlDbType.NVarChar, 800);
                        msgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(msgParam);
                        SqlParameter pageNameParam = new SqlParameter("@PageName", SqlDbType.NVarChar, 200);
                        pageNameParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(pageNameParam);
                        SqlParameter emailIDParam = new SqlParameter("@EmailID", SqlDbType.NVarChar, 200);
                        emailIDParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(emailIDParam);
                        SqlParameter mailMsgParam = new SqlParameter("@MailMsg", SqlDbType.NVarChar, 2500);
                        mailMsgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(mailMsgParam);
                        cmd.CommandType = CommandType.StoredProcedure;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        Msg = Convert.ToString(msgParam.Value);
                        PageName = Convert.ToString(pageNameParam.Value);
                        EmailID = Convert.ToString(emailIDParam.Value);
                        MailMsg = Convert.ToString(mailMsgParam.Value);
                        con.Close();
                        // If the procedure reports an "ERROR:" message, the generated password is
                        // lost with the exception. The caller gets only the logged message, and a
                        // new password has to be generated on the next attempt.
                        if (!string.IsNullOrEmpty(Msg) && Msg.Contains("ERROR:")) throw new Exception(Msg);
                    }
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("ResetPassowrd() " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a self-service password reset. The user's security question id and answer are
        /// sent with a newly generated temporary password and its hash to pr_ForgotPassword. The
        /// procedure decides whether the answer matches, and on success returns the email address
        /// and a mail body for the caller to send.
        /// </summary>
        public void ForgotPassword(PasswordPolicyCL.Models.ForgotPasswordModel model, bool isJaltelioPortal, out string Msg, out string PageName, out string EmailID, out string MailMsg)
        {
            try
            {
                // The password is generated before the answer is checked, so each call makes a new
                // one even when the procedure then rejects the answer.
                string newPassword = PasswordPolicyHelper.GeneratePassword(PasswordPolicySettings.getTemperoryPasswordLength());
                string newMD5Password = PasswordPolicyHelper.MD5Hash(newPassword);
                string query = "pr_ForgotPassword";
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        cmd.Parameters.Add(new SqlParameter("@userId", SqlDbType.NVarChar)).Value = model.UserName;
                        // Sent as NVarChar like in SetSecurityQuestionAnswer. The answer on the
                        // next line is compared by the procedure, not here.
                        cmd.Parameters.Add(new SqlParameter("@QuestionID", SqlDbType.NVarChar)).Value = model.QuestionId;
                        cmd.Parameters.Add(new SqlParameter("@SecurityAnswer", SqlDbType.NVarChar)).Value = model.SecurityAnswer;
                        cmd.Parameters.Add(new SqlParameter("@IpAddress", SqlDbType.NVarChar)).Value = model.IpAddress;
                        cmd.Parameters.Add(new SqlParameter("@newPassword", SqlDbType.NVarChar)).Value = newPassword;
                        cmd.Parameters.Add(new SqlParameter("@MD5NewPassword", SqlDbType.NVarChar)).Value = newMD5Password;
                        cmd.Parameters.Add(new SqlParameter("@IsJALTELIOPortal", SqlDbType.Bit)).Value = isJaltelioPortal;
                        SqlParameter msgParam = new SqlParameter("@Msg", SqlDbType.NVarChar, 800);
                        msgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(msgParam);
                        SqlParameter pageNameParam = new SqlParameter("@PageName", SqlDbType.NVarChar, 200);
                        pageNameParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(pageNameParam);
                        SqlParameter emailIDParam = new SqlParameter("@EmailID", SqlDbType.NVarChar, 200);
                        emailIDParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(emailIDParam);
                        SqlParameter mailMsgParam = new SqlParameter("@MailMsg", SqlDbType.NVarChar, 2500);
                        mailMsgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(mailMsgParam);
                        cmd.CommandType = CommandType.StoredProcedure;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        Msg = Convert.ToString(msgParam.Value);
                        PageName = Convert.ToString(pageNameParam.Value);
                        EmailID = Convert.ToString(emailIDParam.Value);
                        MailMsg = Convert.ToString(mailMsgParam.Value);
                        con.Close();
                        // A wrong answer or unknown user, if the procedure reports it with
                        // "ERROR:", becomes an exception here. The caller should not send mail
                        // unless this line is passed.
                        if (!string.IsNullOrEmpty(Msg) && Msg.Contains("ERROR:")) throw new Exception(Msg);
                    }
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("ForgotPassword() " + ex.Message);
                throw ex;
            }
        }


        public DataTable getExpiredUserDetails(out string Msg)
        {

            // Created before the try, so the table can be returned after the using blocks. When
            // the procedure returns no rows, the caller gets an empty table, not null.
            DataTable dt = new DataTable();
            try
            {
                string query = "pr_GetExpiredUserDetails";
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {                        
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlParameter msgParam = new SqlParameter("@Msg", SqlDbType.NVarChar, 800);
                        msgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(msgParam);
                        // SqlDataAdapter.Fill opens the closed connection itself and closes it
                        // again afterwards, which is why this method never calls con.Open.
                        SqlDataAdapter da = new SqlDataAdapter();
                        da.SelectCommand = cmd;
                        da.Fill(dt);
                        // Read after Fill because output values are available only after all
                        // result rows have been read.
                        Msg = Convert.ToString(msgParam.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("getExpiredUserDetails() " + ex.Message);
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Reads every policy setting row, sorted by KeyName, as three columns: KeyName, value and
        /// Dtype. The value column has '&lt;' replaced by '{{' and '&gt;' by '}}'. For example, the
        /// stored value '&lt;b&gt;Hi&lt;/b&gt;' comes back as '{{b}}Hi{{/b}}'.
        /// </summary>
        public DataTable getPasswordPolicySettingFromDB()
        {

            DataTable dt = new DataTable();
            try
            {
                // Dtype is 'INT' when SQL Server's ISNUMERIC accepts the value and 'STRING'
                // otherwise. For example, '90' gives INT and 'abc' gives STRING. ISNUMERIC also
                // accepts forms such as '1e5' or '1.5', which are still labelled INT.
                string query = "Select KeyName,replace(replace(value,'<','{{'),'>','}}') as value,(CASE WHEN ISNUMERIC(value) = 0  then 'STRING' ELSE 'INT' end) as Dtype from PPASSWORDPOLICYSETTINGS order by KeyName";
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        SqlDataAdapter da = new SqlDataAdapter();
                        da.SelectCommand = cmd;
                        da.Fill(dt);
                    }
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("getPasswordPolicySettingFromDB() " + ex.Message);
                throw ex;
            }
            return dt;
        }


        /// <summary>
        /// Pushes the password expiry date forward for the given users whose expiry date is set and
        /// already reached. UserIds is a comma-separated list. The method returns a message for
        /// display instead of a row count, and throws only on database errors.
        /// </summary>
        public string ExtendExpiryDateOfUsers(string UserIds)
        {
            try
            {
                // A null or empty list returns the "Please provide users." message without
                // touching the database.
                if (!string.IsNullOrEmpty(UserIds))
                {

                    // Split keeps empty and untrimmed pieces. "a,,b" gives three ids, "a", "" and
                    // "b", and "a, b" gives "a" and " b", each of which must match USERID exactly.
                    List<string> userIDsList = UserIds.Split(',').ToList();
                    string Users = string.Empty;
                    List<SqlParameter> userParams = new List<SqlParameter>();
                    int index = 0;
                    foreach (var UserId in userIDsList)
                    {
                        // Each id gets its own numbered parameter. For "u1,u2" this builds Users =
                        // "@UserId0,@UserId1" after the trailing comma is trimmed, and two
                        // NVarChar parameters with the values "u1" and "u2".
                        string paramName = "@UserId" + index++;
                        Users += paramName + ",";
                        userParams.Add(new SqlParameter(paramName, SqlDbType.NVarChar) { Value = UserId });
                    }
                    Users = Users.TrimEnd(',');
                    // The number of days comes from the temporary-password expiry setting. Zero or
                    // a negative value skips the update and returns a message instead.
                    int ExtendExpiryDays = PasswordPolicySettings.getTemperoryPasswordExpiredDays();
                    if (ExtendExpiryDays > 0)
                    {
                        // Only the day count, an int, is formatted into the SQL text. The ids stay
                        // in parameters. With 7 days, each matching row gets EXPIRYDATE = now + 7
                        // days. Rows whose expiry is NULL or still in the future are left
                        // unchanged.
                        string query = string.Format("UPDATE [PAASSWORDPOLICY] SET EXPIRYDATE=DATEADD(DAY,{0},GETDATE()) WHERE EXPIRYDATE IS NOT NULL AND EXPIRYDATE<=GETDATE() AND USERID IN({1})", ExtendExpiryDays, Users);
                        using (SqlConnection con = new SqlConnection(constr))
                        {
                            using (SqlCommand cmd = new SqlCommand(query, con))
                            {
                                cmd.Parameters.AddRange(userParams.ToArray());
                                con.Open();
                                cmd.ExecuteNonQuery();
                                con.Close();
                            }
                        }
                        // The same message is returned however many rows were updated, including
                        // none when no listed user had expired.
                        return string.Format("Password Expiry Date is extended by {0} days for selected users.", ExtendExpiryDays);
                    }
                    else
                    {
                        return "Sorry Extend Expiry Days are not set in settings";
                    }
                }
                else
                {
                    return "Please provide users.";
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("ExtendExpiredDateOfExpiredUsers "+ex.Message);
                // Unlike the other methods, the exception is rethrown with a bare `throw`, which
                // keeps its original stack trace.
                throw;
            }
        }


        /// <summary>
        /// Changes a user's login id through pr_UpdateUserLoginId and returns the procedure's
        /// message and a mail text. Both outputs are limited to 200 characters.
        /// </summary>
        public void UpdateUserLoginIdOnly(string UserID, string LoginID, bool isJaltelioPortal, out string Msg, out string MailMsg)
        {
            try
            {

                string query = "pr_UpdateUserLoginId";
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        cmd.Parameters.Add(new SqlParameter("@UserID", SqlDbType.NVarChar)).Value = UserID;
                        cmd.Parameters.Add(new SqlParameter("@LoginID", SqlDbType.NVarChar)).Value = LoginID;
                        cmd.Parameters.Add(new SqlParameter("@IsJALTELIOPortal", SqlDbType.Bit)).Value = isJaltelioPortal;
                        SqlParameter msgParam = new SqlParameter("@Msg", SqlDbType.NVarChar, 200);
                        msgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(msgParam);
                        // This mail text is limited to 200 characters, unlike the 2500 used for
                        // mail bodies elsewhere in this class.
                        SqlParameter MailMsgParam = new SqlParameter("@MailMsg", SqlDbType.NVarChar, 200);
                        MailMsgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(MailMsgParam);
                        cmd.CommandType = CommandType.StoredProcedure;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        Msg = Convert.ToString(msgParam.Value);
                        MailMsg = Convert.ToString(MailMsgParam.Value);
                        con.Close();
                        // A message containing "ERROR:", for example a refused login id change
                        // reported by the procedure, becomes an exception. That exception is
                        // logged below and rethrown.
                        if (!string.IsNullOrEmpty(Msg) && Msg.Contains("ERROR:")) throw new Exception(Msg);
                    }
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("UpdateUserLoginIdOnly() " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Adds a user to the password-policy tables through pr_AddNewUser. The initial password is
        /// sent in plain and MD5 form, along with the user id, user name, full name and portal bit.
        /// The procedure's message and a mail text come back to the caller.
        /// </summary>
        public void AddNewUserInPasswordPolicy(string UserID, bool isJaltelioPortal, string UserName, string FullName, string Password, out string Msg, out string MailMsg)
        {
            try
            {
                string query = "pr_AddNewUser";
                // The hash is made here from the same Password sent below, so both forms always
                // describe one password.
                string MD5Password = PasswordPolicyHelper.MD5Hash(Password);
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        cmd.Parameters.Add(new SqlParameter("@UserID", SqlDbType.NVarChar)).Value = UserID;
                        cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.NVarChar)).Value = UserName;
                        cmd.Parameters.Add(new SqlParameter("@FullName", SqlDbType.NVarChar)).Value = FullName;
                        cmd.Parameters.Add(new SqlParameter("@Password", SqlDbType.NVarChar)).Value = Password;
                        cmd.Parameters.Add(new SqlParameter("@MD5Password", SqlDbType.NVarChar)).Value = MD5Password;
                        cmd.Parameters.Add(new SqlParameter("@IsJALTELIOPortal", SqlDbType.Bit)).Value = isJaltelioPortal;
                        SqlParameter msgParam = new SqlParameter("@Msg", SqlDbType.NVarChar, 200);
                        msgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(msgParam);
                        SqlParameter MailMsgParam = new SqlParameter("@MailMsg", SqlDbType.NVarChar, 200);
                        MailMsgParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(MailMsgParam);
                        cmd.CommandType = CommandType.StoredProcedure;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        Msg = Convert.ToString(msgParam.Value);
                        MailMsg = Convert.ToString(MailMsgParam.Value);
                        con.Close();
                        // Outputs are assigned before this check. A procedure-reported "ERROR:",
                        // such as an existing user if the procedure reports it that way, leaves
                        // through the catch below, where it is logged under
                        // "AddNewUserInPasswordPolicy()".
                        if (!string.IsNullOrEmpty(Msg) && Msg.Contains("ERROR:")) throw new Exception(Msg);
                    }
                }
            }
            catch (Exception ex)
            {
                PasswordPolicyLogger.WriteToLog("AddNewUserInPasswordPolicy() " + ex.Message);
                throw ex;
            }
        }
    }
}
