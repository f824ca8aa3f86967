/*
 * Calls the repository's raw query helpers, settings reads and expiry extension directly against
 * the seeded database, then checks the effects through Db. Tests that change a seeded settings row
 * put it back afterwards, because other tests read the same values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace PasswordPolicyCL.Tests
{
    public class RepositoryQueryTests
    {
        readonly PasswordPolicyRepository repository = new PasswordPolicyRepository();

        [Fact]
        public void ExecuteScalarSelectsAndRunsTheUpdateThatForgotPasswordSends()
        {
            // executeScalar returns the first value as a string, and the seed holds TRUE for this
            // key.
            Assert.Equal("TRUE", repository.executeScalar("select value from PPASSWORDPOLICYSETTINGS where keyname='SEQURITYQUESTIONMANDATORY'"));
            // The doubled quote inside the SQL literal stores the login as o'brien.
            Db.Scalar("INSERT INTO PAASSWORDPOLICY (USERID, LoginID, CURRENTPASSWORD) VALUES ('9', 'o''brien', 'old')");
            // Concatenated the way the test name gives for ForgotPassword's update. Replace turns
            // o'brien into o''brien so the string literal stays closed.
            string query = "Update PAASSWORDPOLICY set CURRENTPASSWORD='" + "abc123" + "' where LoginID = '" + "o'brien".Replace("'", "''") + "'";
            // An UPDATE returns no result set, and executeScalar reports that as an empty string.
            Assert.Equal("", repository.executeScalar(query));
            Assert.Equal("abc123", Db.Scalar("SELECT CURRENTPASSWORD FROM PAASSWORDPOLICY WHERE LoginID = ?", "o'brien"));
        }

        [Fact]
        public void ExecuteNonQueryGivesTheRowCount()
        {
            // Both rows have ids above 70, so the update and the delete each count 2, and the
            // delete also removes them again.
            Db.Scalar("INSERT INTO PSECURITYQUESTIONS (id, question) VALUES (71, 'a'), (72, 'b')");
            Assert.Equal(2, repository.executeNonQuery("UPDATE PSECURITYQUESTIONS SET question = 'changed' WHERE id > 70"));
            Assert.Equal(2, repository.executeNonQuery("DELETE FROM PSECURITYQUESTIONS WHERE id > 70"));
        }

        [Fact]
        public void PasswordPolicySettingsShowsEveryKeyWithItsBracketsAndType()
        {
            // The angle brackets exercise the conversion to double braces. The row is deleted
            // right after the read, before any assertion can fail.
            Db.Scalar("INSERT INTO PPASSWORDPOLICYSETTINGS (KeyName, value) VALUES ('ZMAILFOOTER', '<b>Admin</b>')");
            DataTable settings = repository.getPasswordPolicySettingFromDB();
            Db.Scalar("DELETE FROM PPASSWORDPOLICYSETTINGS WHERE KeyName = 'ZMAILFOOTER'");
            DataRow[] rows = settings.Rows.Cast<DataRow>().ToArray();
            // The table was read while the extra row existed, so it holds one row more than the
            // count taken after the deletion.
            Assert.Equal(Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM PPASSWORDPOLICYSETTINGS")) + 1, rows.Length);
            // Last() expects the added row to come after every seeded key. Its brackets must come
            // back as {{ }} and its type as STRING.
            Assert.Equal(new[] { "{{b}}Admin{{/b}}", "STRING" }, new[] { rows.Last()["value"], rows.Last()["Dtype"] });
            DataRow length = rows.Single(row => (string)row["KeyName"] == "TEMPERORYPASSWORDLENGTH");
            // A numeric value is typed INT.
            Assert.Equal(new[] { "10", "INT" }, new[] { length["value"], length["Dtype"] });
        }

        [Fact]
        public void ExtendExpiryDateMovesOnlyTheExpiredUsers()
        {
            // 301 expired yesterday and 302 expires far in the future, so only 301 should move.
            Db.Scalar("INSERT INTO PAASSWORDPOLICY (USERID, LoginID, EXPIRYDATE) VALUES ('301', 'expired', NOW() - INTERVAL 1 DAY), ('302', 'current', '2099-01-01')");
            Assert.Equal("Password Expiry Date is extended by 7 days for selected users.", repository.ExtendExpiryDateOfUsers("301,302"));
            // Seven days from now, the seeded TEMPERORYPASSWORDEXPIREDDAYS value, which the next
            // test shows this call reads.
            Assert.Equal(7L, Convert.ToInt64(Db.Scalar("SELECT DATEDIFF(EXPIRYDATE, NOW()) FROM PAASSWORDPOLICY WHERE USERID = '301'")));
            Assert.Equal(new DateTime(2099, 1, 1), Db.Scalar("SELECT EXPIRYDATE FROM PAASSWORDPOLICY WHERE USERID = '302'"));
        }

        [Fact]
        public void ExtendExpiryDateAnswersWithoutUsersOrWithoutTheSetting()
        {
            // An empty user list is answered with a message.
            Assert.Equal("Please provide users.", repository.ExtendExpiryDateOfUsers(""));
            // A value that is not a number counts as not set. The finally block restores 7 so that
            // tests reading this setting are unaffected.
            Db.Scalar("UPDATE PPASSWORDPOLICYSETTINGS SET value = 'none' WHERE KeyName = 'TEMPERORYPASSWORDEXPIREDDAYS'");
            try
            {
                Assert.Equal("Sorry Extend Expiry Days are not set in settings", repository.ExtendExpiryDateOfUsers("301"));
            }
            finally
            {
                Db.Scalar("UPDATE PPASSWORDPOLICYSETTINGS SET value = '7' WHERE KeyName = 'TEMPERORYPASSWORDEXPIREDDAYS'");
            }
        }

        [Fact]
        public void SettingsAndQuestionsAreReadFromTheDatabase()
        {
            // Both figures come from the seeded settings rows.
            Assert.Equal(10, PasswordPolicySettings.getTemperoryPasswordLength());
            Assert.Equal(7, PasswordPolicySettings.getTemperoryPasswordExpiredDays());
            DataTable questions = PasswordPolicyRepositoryFunction.getQuestions();
            Assert.Equal(Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM PSECURITYQUESTIONS")), questions.Rows.Count);
            // DataTable.Select filters the rows by the expression id = 2.
            Assert.Equal("In which city were you born?", questions.Select("id = 2")[0]["question"]);
        }

        [Fact]
        public void AStatementThatMariaDbRefusesReachesTheCaller()
        {
            // The failure reaches the caller as a SqlException rather than an ODBC one, and its
            // message names the table in some letter case.
            SqlException refused = Assert.Throws<SqlException>(() => repository.executeNonQuery("UPDATE NOSUCHTABLE SET a = 1"));
            Assert.Contains("nosuchtable", refused.Message.ToLowerInvariant());
        }
    }
}
