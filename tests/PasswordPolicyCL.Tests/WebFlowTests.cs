/*
 * Drives the forgot-password page with a Browser through its branches: a right answer, a wrong
 * answer, a user missing from the policy, a user without a question, an unknown login, and the
 * setting that makes questions optional. Users are arranged straight in the database with AddUser.
 * Outcomes are checked in three places: the page text, the hashes stored in usermaster and
 * PAASSWORDPOLICY, and the mail queued in PendingMail.xml under the SAPLMAILERPATH folder. Steps
 * that can reach the database also run through AssertLeavesNoConnectionOpen, which compares the
 * app user's connection count before and after.
 */
using System;
using System.Linq;
using System.Xml;
using Xunit;

namespace PasswordPolicyCL.Tests
{
    /// <summary>
    /// The page's flows from DynamicLogin.html, over HTTP through nginx and the FastCGI server.
    /// </summary>
    public class WebFlowTests
    {
        readonly Browser browser = new Browser();

        static void AddUser(string login, bool inPolicy, int questionId)
        {
            // Every user starts with the password Old#Pass1, stored as its MD5 hash.
            Db.Scalar("INSERT INTO usermaster (Login, Name, Emailid, Password) VALUES (?, ?, ?, ?)", login, "Name of " + login, login + "@example.com", PasswordPolicyHelper.MD5Hash("Old#Pass1"));
            // inPolicy false leaves the user only in usermaster. questionId 0 leaves it without an
            // answer, and any other id stores the answer Pune.
            if (inPolicy) Db.Scalar("INSERT INTO PAASSWORDPOLICY (USERID, LoginID, CURRENTPASSWORD, EXPIRYDATE) SELECT Id, Login, Password, NOW() + INTERVAL 30 DAY FROM usermaster WHERE Login = ?", login);
            if (questionId > 0) Db.Scalar("INSERT INTO PUSERSECURITYANSWERS (LoginID, QUESTIONID, ANSWER, ISACTIVE) VALUES (?, ?, 'Pune', TRUE)", login, questionId);
        }

        void ForgotPasswordOf(string login)
        {
            browser.Open("DynamicLogin.html");
            browser.Click("btnForgotPassword", "txtLoginId", login);
        }

        /// <summary>The body of the last mail queued for the login's address.</summary>
        static string QueuedMail(string login)
        {
            XmlDocument mails = new XmlDocument();
            // The mail folder comes from the settings row SAPLMAILERPATH, which must end with a
            // separator for this concatenation to form a path.
            mails.Load(Db.Scalar("SELECT name FROM settings WHERE id = 'SAPLMAILERPATH'") + "PendingMail/PendingMail.xml");
            // Last with a predicate throws when no mail matches, so a flow that queued nothing
            // fails here.
            return mails.SelectNodes("/DocumentElement/Mail").Cast<XmlNode>().Last(mail => mail["MailTo"].InnerText == login + "@example.com")["MailBody"].InnerText;
        }

        static void AssertStoresHoldTheMailedPassword(string login, string mailedPassword)
        {
            // Both tables must hold the same hash of the password found in the mail.
            string md5 = PasswordPolicyHelper.MD5Hash(mailedPassword);
            Assert.Equal(md5, Db.Scalar("SELECT Password FROM usermaster WHERE Login = ?", login));
            Assert.Equal(md5, Db.Scalar("SELECT CURRENTPASSWORD FROM PAASSWORDPOLICY WHERE LoginID = ?", login));
        }

        /// <summary>
        /// Takes the step once, then three times more, each time asserting that it leaves no more
        /// database connections open than before it.
        /// </summary>
        static void AssertLeavesNoConnectionOpen(Action step)
        {
            // Only later runs are measured, so any connection the first run leaves behind becomes
            // part of the baseline.
            step();
            for (int run = 0; run < 3; run++)
            {
                int open = Db.OpenConnections();
                step();
                // Each repeat may close connections but must not add any.
                Assert.InRange(Db.OpenConnections(), 0, open);
            }
        }

        /// <summary>
        /// The ' +' lets one or more spaces stand between "password" and "is" in the mail text.
        /// </summary>
        static string PasswordIn(string mail) => System.Text.RegularExpressions.Regex.Match(mail, "password +is <b>([^<]+)</b>").Groups[1].Value;

        [Fact]
        public void TheRightAnswerMailsANewPassword()
        {
            AddUser("webright", true, 2);
            ForgotPasswordOf("webright");
            Assert.EndsWith("/ForgotPassword.aspx", browser.Address.AbsolutePath);
            // The page must have the user's stored question 2 already selected.
            Assert.Contains("<option selected=\"selected\" value=\"2\">In which city were you born?</option>", browser.Page);
            browser.Click("btnSubmitForgotPass", "Txtanswer", "Pune");
            Assert.EndsWith("/DynamicLogin.html", browser.Address.AbsolutePath);
            Assert.Equal("Please check email for new password.", browser.Text("lblMessage"));
            // The stored hashes must match the password in the last mail queued for this user.
            AssertStoresHoldTheMailedPassword("webright", PasswordIn(QueuedMail("webright")));
        }

        [Fact]
        public void AWrongAnswerIsShownAndResetAndCancelWork()
        {
            AddUser("webwrong", true, 2);
            ForgotPasswordOf("webwrong");
            // Through the leak check, the wrong answer is submitted four times in all.
            AssertLeavesNoConnectionOpen(() => browser.Click("btnSubmitForgotPass", "Txtanswer", "Delhi"));
            Assert.Equal("Security answer is wrong.", browser.Text("lblmessage"));
            // The stored password is still Old#Pass1 after the wrong answers.
            Assert.Equal(PasswordPolicyHelper.MD5Hash("Old#Pass1"), Db.Scalar("SELECT Password FROM usermaster WHERE Login = 'webwrong'"));
            browser.Click("btnResetForgotPass", "Txtanswer", "Delhi");
            // The reset button clears the typed answer from the page.
            Assert.DoesNotContain("Delhi", browser.Page);
            browser.Click("btnCancle");
            Assert.EndsWith("/DynamicLogin.html", browser.Address.AbsolutePath);
        }

        [Fact]
        public void AUserNewToThePolicyIsAddedAndMailed()
        {
            // A user outside the policy and without a question is added and mailed at once, and
            // the mail shows the login in bold.
            AddUser("webnew", false, 0);
            ForgotPasswordOf("webnew");
            Assert.Equal("Please check email for new password.", browser.Text("lblMessage"));
            string mail = QueuedMail("webnew");
            Assert.Contains("<b>webnew</b>", mail);
            AssertStoresHoldTheMailedPassword("webnew", PasswordIn(mail));
        }

        [Fact]
        public void AUserInThePolicyWithoutAQuestionSetsOne()
        {
            AddUser("webnoquestion", true, 0);
            // A policy user without a question gets the form for choosing one instead of the
            // answer form.
            AssertLeavesNoConnectionOpen(() => ForgotPasswordOf("webnoquestion"));
            Assert.Contains("<select name=\"ddlQuestion\"", browser.Page);
            browser.Click("btnSubmit", "ddlQuestion", "3", "txtAnswer", "Rex");
            Assert.Equal("Security question and answer saved successfully.", browser.Text("lblMessage"));
            // ISACTIVE standing alone in the WHERE clause requires the stored answer to be marked
            // active.
            Assert.Equal("Rex", Db.Scalar("SELECT ANSWER FROM PUSERSECURITYANSWERS WHERE LoginID = 'webnoquestion' AND QUESTIONID = 3 AND ISACTIVE"));
        }

        [Fact]
        public void ALoginThatUsermasterLacksIsAnInvalidUser()
        {
            // webnobody is never added, so the flow ends back on the login page.
            AssertLeavesNoConnectionOpen(() => ForgotPasswordOf("webnobody"));
            Assert.EndsWith("/DynamicLogin.html", browser.Address.AbsolutePath);
            Assert.Equal("Invalid user", browser.Text("lblMessage"));
        }

        [Fact]
        public void WithoutMandatoryQuestionsANewPasswordIsMailedToAKnownLoginOnly()
        {
            AddUser("webplain", true, 0);
            // With questions made optional, a known login gets its new password mailed at once.
            Db.Scalar("UPDATE PPASSWORDPOLICYSETTINGS SET value = 'FALSE' WHERE KeyName = 'SEQURITYQUESTIONMANDATORY'");
            try
            {
                AssertLeavesNoConnectionOpen(() => ForgotPasswordOf("webplain"));
                Assert.Equal("Please check email for new password.", browser.Text("lblMessage"));
                // This is still inside try, so the unknown login also meets the optional setting.
                ForgotPasswordOf("webnobody");
            }
            finally
            {
                // The finally block restores TRUE even when an assertion above fails, since other
                // tests expect questions to be mandatory.
                Db.Scalar("UPDATE PPASSWORDPOLICYSETTINGS SET value = 'TRUE' WHERE KeyName = 'SEQURITYQUESTIONMANDATORY'");
            }
            // Reads the label on the page fetched for webnobody, after the setting has been
            // restored.
            Assert.Equal("Invalid user", browser.Text("lblMessage"));
            AssertStoresHoldTheMailedPassword("webplain", PasswordIn(QueuedMail("webplain")));
        }
    }
}
