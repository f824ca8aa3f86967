namespace CLImport
{
    public class TestMailImport
    {
        /// <summary>
        /// Queues the mail that tells a user just added to the password policy the login id and
        /// password; true when it was queued.
        /// </summary>
        public bool sendMailAboutPassword(string email, string password, string name, string loginId)
        {
            PasswordPolicyCL.MailDetails mailDetails = new PasswordPolicyCL.MailDetails();
            mailDetails.ToEmailID = email;
            mailDetails.Subject = "Login Details";
            mailDetails.MessageBody = "Hello <b>" + name + "</b>, <BR/><BR/>Your login id is <b>" + loginId
                + "</b> and your password is <b>" + password + "</b>.<BR/>";
            return new PasswordPolicyCL.SelsalixDetails().SendMail(mailDetails);
        }
    }
}
