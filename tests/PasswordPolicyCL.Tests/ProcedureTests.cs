/*
 * Calls each PasswordPolicyRepository operation against the live database and checks what it
 * reports through its out parameters and what it leaves in usermaster, PAASSWORDPOLICY and
 * PUSERSECURITYANSWERS. Tests arrange their own users with AddUser, which writes the same MD5 hash
 * into both user tables. They then read the stored hashes back and compare them with
 * PasswordPolicyHelper.MD5Hash of the expected password. Passwords that a call generates are taken
 * from the mail text it returns, so the mail and the stored hash are checked against each other.
 * Each test uses its own logins, since rows go straight into the shared database and are not
 * removed here.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using PasswordPolicyCL.Models;
using Xunit;

namespace PasswordPolicyCL.Tests
{
    public class ProcedureTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these fields only catch out parameters and
        /// are never shared between tests.
        /// </summary>
        readonly PasswordPolicyRepository repository = new PasswordPolicyRepository();
        string msg, pageName, emailID, mailMsg;

        /// <summary>A user in usermaster and in the policy, whose password expires in the given days.</summary>
        static void AddUser(string login, string password, int expiresInDays)
        {
            // The password is stored as an MD5 hash, the same form the assertions later compare
            // against.
            Db.Scalar("INSERT INTO usermaster (Login, Name, Emailid, Password) VALUES (?, ?, ?, ?)", login, "Name of " + login, login + "@example.com", PasswordPolicyHelper.MD5Hash(password));
            // Copies Id, Login and the hash from the row just inserted, so it must run after the
            // first insert. A negative expiresInDays, such as -2, gives an expiry date already in
            // the past.
            Db.Scalar("INSERT INTO PAASSWORDPOLICY (USERID, LoginID, CURRENTPASSWORD, EXPIRYDATE) SELECT Id, Login, Password, NOW() + INTERVAL ? DAY FROM usermaster WHERE Login = ?", expiresInDays, login);
        }

        /// <summary>
        /// Db.Scalar gives null when no row matches, so these helpers return null for an unknown
        /// login.
        /// </summary>
        static string PolicyPassword(string login) => (string)Db.Scalar("SELECT CURRENTPASSWORD FROM PAASSWORDPOLICY WHERE LoginID = ?", login);
        static string UserPassword(string login) => (string)Db.Scalar("SELECT Password FROM usermaster WHERE Login = ?", login);
        /// <summary>
        /// Takes the text between 'password is &lt;b&gt;' and '&lt;/b&gt;'. With no match the group
        /// value is an empty string, which then fails the comparison.
        /// </summary>
        static string MailedPassword(string mail) => Regex.Match(mail, "password is <b>([^<]+)</b>").Groups[1].Value;

        [Fact]
        public void AddNewUserStoresTheMd5PasswordOnceAndSaysWhenTheUserExists()
        {
            repository.AddNewUserInPasswordPolicy("501", false, "newuser", "New User", "Start#2024", out msg, out mailMsg);
            Assert.Contains("successfully", msg);
            Assert.Equal("Start#2024", MailedPassword(mailMsg));
            Assert.Equal(PasswordPolicyHelper.MD5Hash("Start#2024"), PolicyPassword("newuser"));
            // DATEDIFF counts whole days, so an expiry set seven days from now reads as 7.
            Assert.Equal(7L, Convert.ToInt64(Db.Scalar("SELECT DATEDIFF(EXPIRYDATE, NOW()) FROM PAASSWORDPOLICY WHERE LoginID = 'newuser'")));
            // A second add with another password must leave the first hash in place.
            repository.AddNewUserInPasswordPolicy("501", false, "newuser", "New User", "Other#2024", out msg, out mailMsg);
            Assert.Contains("User already exists", msg);
            Assert.Equal(PasswordPolicyHelper.MD5Hash("Start#2024"), PolicyPassword("newuser"));
        }

        [Fact]
        public void SecurityQuestionIsSetThenEditedAndRead()
        {
            int questionId;
            // asker has no usermaster row, and a user without an answer reads as question 0.
            repository.getUsersSecurityQuestion("asker", false, out msg, out pageName, out questionId);
            Assert.Equal(0, questionId);
            repository.SetSecurityQuestionAnswer(new AddSecurityQuestionAnswerModel { UserName = "asker", QuestionId = 1, Answer = "Hill School", isActive = true }, false, out msg, out pageName);
            Assert.Contains("successfully", msg);
            repository.getUsersSecurityQuestion("asker", false, out msg, out pageName, out questionId);
            Assert.Equal(1, questionId);
            // The edit moves the same user from question 1 to question 3, which the following read
            // must show.
            repository.EditSecurityQuestionAnswer(new EditSecurityQuestionAnswerModel { UserName = "asker", QuestionId = 3, Answer = "Rex", isActive = true }, false, out msg, out pageName);
            Assert.Contains("updated successfully", msg);
            repository.getUsersSecurityQuestion("asker", false, out msg, out pageName, out questionId);
            Assert.Equal(3, questionId);
        }

        [Fact]
        public void ForgotPasswordWithTheRightAnswerStoresAndMailsANewPassword()
        {
            AddUser("forgetful", "Old#Pass1", 30);
            repository.SetSecurityQuestionAnswer(new AddSecurityQuestionAnswerModel { UserName = "forgetful", QuestionId = 2, Answer = "Pune", isActive = true }, false, out msg, out pageName);
            // The answer matches the one just set, so this takes the path that generates and mails
            // a new password.
            repository.ForgotPassword(new ForgotPasswordModel { UserName = "forgetful", QuestionId = 2, SecurityAnswer = "Pune", IpAddress = "10.0.0.5" }, false, out msg, out pageName, out emailID, out mailMsg);
            Assert.Equal("Please check email for new password.", msg);
            Assert.Equal("forgetful@example.com", emailID);
            // The generated password is read from the mail. It must be 10 characters long, pass
            // the policy check, and be stored as its hash in both tables.
            string newPassword = Regex.Match(mailMsg, "new password is <b>([^<]+)</b>").Groups[1].Value;
            Assert.Equal(10, newPassword.Length);
            Assert.True(PasswordPolicyHelper.CheckPasswordPolicy(newPassword));
            Assert.Equal(PasswordPolicyHelper.MD5Hash(newPassword), PolicyPassword("forgetful"));
            Assert.Equal(PasswordPolicyHelper.MD5Hash(newPassword), UserPassword("forgetful"));
        }

        [Fact]
        public void LoginWithPasswordPolicySucceedsAndRecordsTheAddress()
        {
            AddUser("walker", "Good#Pass1", 30);
            repository.LoginWithPasswordPolicy(new LoginViewModel { UserName = "walker", Password = "Good#Pass1" }, "10.0.0.9", out msg, out pageName, false);
            Assert.Equal(new[] { "Login successful.", "Dashboard.aspx" }, new[] { msg, pageName });
            // The address passed to the login call is what LASTLOGINIP must hold.
            Assert.Equal("10.0.0.9", Db.Scalar("SELECT LASTLOGINIP FROM PAASSWORDPOLICY WHERE LoginID = 'walker'"));
        }

        [Fact]
        public void ChangePasswordStoresTheNewPasswordAndTellsTheUser()
        {
            // Starting with an expiry one day out means a later reading of 90 shows that the
            // change reset the date.
            AddUser("changer", "Old#Pass1", 1);
            repository.ChangePassword(new ChangePasswordModel { UserName = "changer", CurrentPassword = "Old#Pass1", NewPassword = "New#Pass2" }, false, out msg, out pageName, out emailID, out mailMsg);
            Assert.Equal("Password changed successfully.", msg);
            Assert.Equal("changer@example.com", emailID);
            Assert.Contains("changed", mailMsg);
            Assert.Equal(PasswordPolicyHelper.MD5Hash("New#Pass2"), PolicyPassword("changer"));
            Assert.Equal(PasswordPolicyHelper.MD5Hash("New#Pass2"), UserPassword("changer"));
            Assert.Equal(90L, Convert.ToInt64(Db.Scalar("SELECT DATEDIFF(EXPIRYDATE, NOW()) FROM PAASSWORDPOLICY WHERE LoginID = 'changer'")));
        }

        [Fact]
        public void ResetPasswordStoresATemporaryPasswordAndAWholeResetClearsTheAnswers()
        {
            AddUser("resetme", "Old#Pass1", 30);
            repository.SetSecurityQuestionAnswer(new AddSecurityQuestionAnswerModel { UserName = "resetme", QuestionId = 1, Answer = "x", isActive = true }, false, out msg, out pageName);
            // isHoleModuleReset set to true asks for the whole reset, which must also delete the
            // answer stored just before.
            repository.ResetPassowrd(new ResetuserPassowrd { UserName = "resetme", IpAddress = "10.0.0.1", isHoleModuleReset = true }, false, out msg, out pageName, out emailID, out mailMsg);
            Assert.Equal("Password reset successfully.", msg);
            Assert.Equal("resetme@example.com", emailID);
            string newPassword = Regex.Match(mailMsg, "new password is <b>([^<]+)</b>").Groups[1].Value;
            Assert.Equal(PasswordPolicyHelper.MD5Hash(newPassword), PolicyPassword("resetme"));
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM PUSERSECURITYANSWERS WHERE LoginID = 'resetme'")));
        }

        [Fact]
        public void SetAutoPasswordAddsTheUserOrSetsThePassword()
        {
            string mailUser, mailPass;
            // The first call adds autouser and the second only replaces its password. That leaves
            // a single policy row holding the second hash.
            repository.SetAutoPasswordInPassPoly("601", false, "autouser", "Auto User", "Auto#Pass1", out msg, out mailUser, out mailPass);
            Assert.Contains("autouser", mailUser);
            Assert.Equal("Auto#Pass1", MailedPassword(mailPass));
            repository.SetAutoPasswordInPassPoly("601", false, "autouser", "Auto User", "Auto#Pass2", out msg, out mailUser, out mailPass);
            Assert.Equal(PasswordPolicyHelper.MD5Hash("Auto#Pass2"), PolicyPassword("autouser"));
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM PAASSWORDPOLICY WHERE LoginID = 'autouser'")));
        }

        [Fact]
        public void ExpiredUserDetailsListsTheExpiredUsers()
        {
            // The password expired two days ago, so this login must appear in the list.
            AddUser("lapsed", "Old#Pass1", -2);
            DataTable expired = repository.getExpiredUserDetails(out msg);
            Assert.Contains("lapsed", expired.Rows.Cast<DataRow>().Select(row => (string)row["LoginID"]));
            // walker is added by another test with thirty days left, and this check holds whether
            // or not that row exists.
            Assert.DoesNotContain("walker", expired.Rows.Cast<DataRow>().Select(row => (string)row["LoginID"]));
            // The message carries the row count of the same table, so other expired users already
            // in the database do not break it.
            Assert.Equal(expired.Rows.Count + " users have expired passwords.", msg);
        }

        [Fact]
        public void UpdateUserLoginIdChangesOnlyThatUsersLogin()
        {
            AddUser("renamed", "Old#Pass1", 30);
            AddUser("bystander", "Old#Pass1", 30);
            // USERID came from usermaster's Id in AddUser and is read back as text for the call.
            string userId = Convert.ToString(Db.Scalar("SELECT USERID FROM PAASSWORDPOLICY WHERE LoginID = 'renamed'"));
            repository.UpdateUserLoginIdOnly(userId, "renamed2", false, out msg, out mailMsg);
            Assert.Contains("successfully", msg);
            Assert.Equal("renamed2", Db.Scalar("SELECT LoginID FROM PAASSWORDPOLICY WHERE USERID = ?", userId));
            // bystander still has a policy row under its own login, which shows the rename reached
            // no other user.
            Assert.NotNull(PolicyPassword("bystander"));
        }

        [Fact]
        public void WrongAnswersAndPasswordsAreRefusedWithAMessage()
        {
            AddUser("guarded", "Good#Pass1", 30);
            repository.SetSecurityQuestionAnswer(new AddSecurityQuestionAnswerModel { UserName = "guarded", QuestionId = 2, Answer = "Pune", isActive = true }, false, out msg, out pageName);
            // A wrong answer gives the message with an empty email and an empty mail text, so
            // nothing is mailed.
            repository.ForgotPassword(new ForgotPasswordModel { UserName = "guarded", QuestionId = 2, SecurityAnswer = "Delhi", IpAddress = "10.0.0.5" }, false, out msg, out pageName, out emailID, out mailMsg);
            Assert.Equal(new[] { "Security answer is wrong.", "", "" }, new[] { msg, emailID, mailMsg });
            // A wrong current password is refused with a message instead of an exception, and the
            // stored hash stays as it was.
            repository.ChangePassword(new ChangePasswordModel { UserName = "guarded", CurrentPassword = "Bad#Pass1", NewPassword = "New#Pass2" }, false, out msg, out pageName, out emailID, out mailMsg);
            Assert.Equal("Old password is wrong.", msg);
            Assert.Equal(PasswordPolicyHelper.MD5Hash("Good#Pass1"), PolicyPassword("guarded"));
        }

        /// <summary>
        /// Each row gives the login, the password AddUser stores (null for none), the days until
        /// expiry, the password typed, and the expected message and page. For weak, the stored
        /// goodpass is typed correctly but has no capital, digit or symbol.
        /// </summary>
        [Theory]
        [InlineData("nosuchlogin", null, 30, "Good#Pass1", "Invalid login id or password.", "DynamicLogin.html")]
        [InlineData("refused", "Good#Pass1", 30, "Bad#Pass1", "Invalid login id or password.", "DynamicLogin.html")]
        [InlineData("outdated", "Good#Pass1", -1, "Good#Pass1", "Your password has expired. Please change your password.", "ChangePassword.aspx")]
        [InlineData("weak", "goodpass", 30, "goodpass", "Your password does not follow the password policy. Please change your password.", "ChangePassword.aspx")]
        public void LoginIsRefusedForAnUnknownLoginAWrongOrExpiredPasswordOrOneOutsideThePolicy(string login, string storedPassword, int expiresInDays, string password, string expectedMsg, string expectedPage)
        {
            // A null stored password keeps the login out of both tables, which gives the
            // unknown-login case.
            if (storedPassword != null) AddUser(login, storedPassword, expiresInDays);
            repository.LoginWithPasswordPolicy(new LoginViewModel { UserName = login, Password = password }, "10.0.0.9", out msg, out pageName, false);
            Assert.Equal(new[] { expectedMsg, expectedPage }, new[] { msg, pageName });
        }
    }
}
