/*
 * Exercises the ImportXmlData stores by inserting, reading, updating and deleting records,
 * checking both the returned flags and what reads back. Every test gets its own temporary folder,
 * and the constructor writes that folder into the settings row SAPLMAILERPATH, so calls given an
 * empty path land there. Dispose puts the old row value back and deletes the folder. Telegram and
 * settings files go to a Documents folder beside the running executable, so Dispose also deletes
 * those two files by name. Tests cover which fields an update keeps, refusals that leave a file
 * unchanged, missing files reading as empty lists, and the IniFile writer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PasswordPolicyCL.Tests
{
    /// <summary>
    /// Runs against a fresh folder named by the settings row SAPLMAILERPATH, restored afterwards.
    /// </summary>
    public class XmlStoreTests : IDisposable
    {
        readonly ImportXmlData store = new ImportXmlData();
        /// <summary>
        /// The Guid in N form makes the folder name unique for each test. The trailing slash lets
        /// later code append file names directly.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "xmlstore-" + Guid.NewGuid().ToString("N")) + "/";
        /// <summary>
        /// MainModule is the host process, so Documents sits beside the program that runs the
        /// tests.
        /// </summary>
        readonly string documents = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "/Documents/";
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the row's value
        /// before the constructor overwrites it.
        /// </summary>
        readonly object mailerPath = Db.Scalar("SELECT name FROM settings WHERE id = 'SAPLMAILERPATH'");

        public XmlStoreTests()
        {
            // Creates the folder and its PendingMail subfolder in one call.
            Directory.CreateDirectory(folder + "PendingMail");
            Directory.CreateDirectory(documents);
            Db.Scalar("UPDATE settings SET name = ? WHERE id = 'SAPLMAILERPATH'", folder);
        }

        public void Dispose()
        {
            // Restores the captured value, then removes the folder and both Documents files.
            // File.Delete does nothing when a file is absent.
            Db.Scalar("UPDATE settings SET name = ? WHERE id = 'SAPLMAILERPATH'", mailerPath);
            Directory.Delete(folder, true);
            File.Delete(documents + "PendingTelegram.xml");
            File.Delete(documents + "Settings.xml");
        }

        /// <summary>
        /// Fills every field, so an update that sets only a few fields can be checked for keeping
        /// the rest.
        /// </summary>
        static ImportXmlData.FavouriteReport Report(string id, string title) => new ImportXmlData.FavouriteReport
        {
            Id = id, ControlId = "c" + id, UserId = "u1", ReportTitle = title, Criteria = "all", Format = "PDF", Action = "mail",
            Frequency = "daily", ExecutedOn = "2026-01-01", ExecutePerUser = "0", IsCompanyDashboard = "0", SendMailAs = "attachment",
            DayFrequency = "1", SendAt = "5", TimeFrequency = "1", StartEndTime = "08:00-18:00", CriteriaControlValue = "x",
        };

        [Fact]
        public void FavouriteReportsAreInsertedReadUpdatedAndDeleted()
        {
            // An empty path sends the file to the folder held in SAPLMAILERPATH.
            Assert.True(store.insertXmlNodeFavouriteReport("", Report("1", "Sales")));
            Assert.True(store.insertXmlNodeFavouriteReport("", Report("2", "Stock")));
            Assert.True(store.insertXmlNodeFavouriteReport("", Report("3", "Staff")));
            Assert.True(store.updateXmlNodeFavouriteReport("", new ImportXmlData.FavouriteReport { Id = "2", ReportTitle = "Stock by site" }));
            // Reads keep insertion order, and the update changed only the title of report 2.
            Assert.Equal(new[] { "Sales", "Stock by site", "Staff" }, store.ReadToFavouriteReportXml().Select(report => report.ReportTitle));
            // Deletes take the file name. This one matches by a model's Id, and the New variant
            // matches by the id as a string.
            Assert.True(store.deleteXmlNodeFavouriteReport("FavouriteReport.xml", new ImportXmlData.FavouriteReport { Id = "1" }));
            Assert.True(store.deleteXmlNodeFavouriteReportNew("FavouriteReport.xml", "3"));
            Assert.Equal(new[] { "2" }, store.ReadToFavouriteReportXml().Select(report => report.Id));
        }

        [Fact]
        public void UpdatingAFavouriteReportKeepsEmptyFieldsAndFollowsSendAt()
        {
            store.insertXmlNodeFavouriteReport("", Report("7", "Sales"));
            // Format and SendAt change, while every field left unset keeps its stored value.
            store.updateXmlNodeFavouriteReport("", new ImportXmlData.FavouriteReport { Id = "7", Format = "XLS", SendAt = "9" });
            ImportXmlData.FavouriteReport kept = store.ReadToFavouriteReportXml().Single();
            Assert.Equal(new[] { "Sales", "XLS", "9", "08:00-18:00", "c7" }, new[] { kept.ReportTitle, kept.Format, kept.SendAt, kept.StartEndTime, kept.ControlId });
            // A SendAt that is not a whole number makes the whole update fail, so the title stays
            // Sales.
            Assert.False(store.updateXmlNodeFavouriteReport("", new ImportXmlData.FavouriteReport { Id = "7", ReportTitle = "Lost", SendAt = "08:30" }));
            Assert.Equal("Sales", store.ReadToFavouriteReportXml().Single().ReportTitle);
            // SendAt 0 clears StartEndTime, which then reads back as null.
            Assert.True(store.updateXmlNodeFavouriteReport("", new ImportXmlData.FavouriteReport { Id = "7", SendAt = "0" }));
            Assert.Null(store.ReadToFavouriteReportXml().Single().StartEndTime);
        }

        [Fact]
        public void FavouriteReportUsersAreInsertedReadUpdatedAndDeleted()
        {
            foreach (string id in new[] { "10", "11", "12" })
            {
                Assert.True(store.insertXmlNodeFavouriteReportUsers("", new ImportXmlData.FavouriteReportUsers { FavouriteId = id, UserId = "u" + id, IsDashboard = "0", GraphType = "bar", IsPreProcessed = "0", DisplayOrder = id }));
            }
            // Every field given for FavouriteId 11 replaces the stored one.
            Assert.True(store.UpdateXmlNodeFavouriteReportUsers("", new ImportXmlData.FavouriteReportUsers { FavouriteId = "11", UserId = "u99", IsDashboard = "1", GraphType = "pie", IsPreProcessed = "1", DisplayOrder = "1" }));
            ImportXmlData.FavouriteReportUsers updated = store.ReadToFavouriteReportUsersXml().Single(user => user.FavouriteId == "11");
            Assert.Equal(new[] { "u99", "1", "pie", "1", "1" }, new[] { updated.UserId, updated.IsDashboard, updated.GraphType, updated.IsPreProcessed, updated.DisplayOrder });
            // This delete takes the id as the number 10, and the New variant takes it as the
            // string 12.
            Assert.True(store.deleteXmlNodeFavouriteReportUsers("FavouriteReportUsers.xml", null, 10));
            Assert.True(store.deleteXmlNodeFavouriteReportUsersNew("FavouriteReportUsers.xml", "12"));
            Assert.Equal(new[] { "11" }, store.ReadToFavouriteReportUsersXml().Select(user => user.FavouriteId));
        }

        [Fact]
        public void DeletingFavouriteReportUsersByNumberFailsWholeOnAnIdThatIsNotANumber()
        {
            store.insertXmlNodeFavouriteReportUsers("", new ImportXmlData.FavouriteReportUsers { FavouriteId = "10", UserId = "u1" });
            // 'ten' is a FavouriteId that cannot be read as a number.
            store.insertXmlNodeFavouriteReportUsers("", new ImportXmlData.FavouriteReportUsers { FavouriteId = "ten", UserId = "u2" });
            string before = File.ReadAllText(folder + "FavouriteReportUsers.xml");
            // The numeric delete fails and the file text stays exactly as before, so no record was
            // removed.
            Assert.False(store.deleteXmlNodeFavouriteReportUsers("FavouriteReportUsers.xml", null, 10));
            Assert.Equal(before, File.ReadAllText(folder + "FavouriteReportUsers.xml"));
        }

        [Fact]
        public void SentMailIsInsertedReadAndUpdated()
        {
            Assert.True(store.insertXmlNodeMailSent("", new ImportXmlData.MailSent { ID = "1", MailTo = "a@example.com", MailSubjet = "One" }));
            Assert.True(store.insertXmlNodeMailSent("", new ImportXmlData.MailSent { ID = "2", MailTo = "b@example.com", MailSubjet = "Two", MailBody = "Body two", SentOn = "2026-01-02" }));
            ImportXmlData.MailSent second = store.ReadToMailSentXml().Last();
            // The record is changed in memory and written back, matched by its ID.
            second.MailTo = "c@example.com";
            Assert.True(store.updateXmlNodeMailSent("", second));
            Assert.Equal(new[] { "a@example.com", "c@example.com" }, store.ReadToMailSentXml().Select(mail => mail.MailTo));
            second = store.ReadToMailSentXml().Last();
            // Fields not touched on the read copy still come back as they were inserted.
            Assert.Equal(new[] { "Body two", "2026-01-02" }, new[] { second.MailBody, second.SentOn });
        }

        [Fact]
        public void PendingMailIsInsertedReadAndUpdated()
        {
            Assert.True(store.insertXmlNodePendingMail("", new ImportXmlData.PendingMailXML { ID = "1", MailTo = "a@example.com", MailSubjet = "One", MailBody = "Body one", MailAs = "HTML", ZipAttachement = "1" }));
            // Passing the folder itself lands in the same file as the empty path, as the read of
            // both records shows.
            Assert.True(store.insertXmlNodePendingMail(folder, new ImportXmlData.PendingMailXML { ID = "2", MailTo = "b@example.com", MailSubjet = "Two" }));
            // Reads return PenddingXml, which is the type the update takes.
            ImportXmlData.PenddingXml first = store.ReadToPendingMailXml().First();
            first.MailSubjet = "One again";
            Assert.True(store.updateXmlNodePendingMai("", first));
            Assert.Equal(new[] { "One again", "Two" }, store.ReadToPendingMailXml().Select(mail => mail.MailSubjet));
            first = store.ReadToPendingMailXml().First();
            // The body, MailAs and ZipAttachement survive the subject change.
            Assert.Equal(new[] { "Body one", "HTML", "1" }, new[] { first.MailBody, first.MailAs, first.ZipAttachement });
        }

        [Fact]
        public void PendingSmsIsInsertedReadAndUpdated()
        {
            Assert.True(store.insertXmlNodePendingSMS("", new ImportXmlData.PenddingSMSXml { SMSID = "1", MOBILE = "5550001", MSG = "one" }));
            Assert.True(store.insertXmlNodePendingSMS(folder, new ImportXmlData.PenddingSMSXml { SMSID = "2", MOBILE = "5550002", MSG = "two" }));
            // Matches SMS 2 and replaces its message, leaving SMS 1 untouched.
            Assert.True(store.updateXmlNodePendingSMS("", new ImportXmlData.PenddingSMSXml { SMSID = "2", MOBILE = "5550002", MSG = "sent", FLAG = "1" }));
            Assert.Equal(new[] { "one", "sent" }, store.ReadToPendingSMSXml().Select(sms => sms.MSG));
        }

        [Fact]
        public void PendingTelegramIsKeptInTheDocumentsFolder()
        {
            // Telegrams use the Documents path. Update and delete take the file's name without its
            // extension.
            Assert.True(store.insertteleXmlNode(documents, new ImportXmlData.PenddingTelegram { TelegramID = "1", MESSAGE = "one", CHATID = "c1" }));
            Assert.True(store.insertteleXmlNode(documents, new ImportXmlData.PenddingTelegram { TelegramID = "2", MESSAGE = "two", CHATID = "c2" }));
            Assert.True(store.updateTELEXmlNode("PendingTelegram", new ImportXmlData.PenddingTelegram { TelegramID = "2", MESSAGE = "sent", CHATID = "c2" }));
            Assert.Equal(new[] { "one", "sent" }, store.ReadToPendingTelegram().Select(telegram => telegram.MESSAGE));
            Assert.True(store.deleteTeleNode("PendingTelegram", new ImportXmlData.PenddingTelegram { TelegramID = "1" }));
            Assert.Equal(new[] { "2" }, store.ReadToPendingTelegram().Select(telegram => telegram.TelegramID));
        }

        [Fact]
        public void SmsSettingsAreReadFromSettingsXml()
        {
            // MsgSendReport is left empty to check that it reads back as null.
            string settings = "<Setting><SUserName>sender</SUserName><Url>http://sms.example/send</Url><UrlPassword>pw</UrlPassword>"
                + "<MsgSendReport></MsgSendReport><SUserPassword>spw</SUserPassword><UrlUserName>user</UrlUserName><Websites>site</Websites></Setting>";
            // The same text goes to both folders, so the result does not depend on which one
            // ReadTosettings opens.
            File.WriteAllText(folder + "Settings.xml", settings);
            File.WriteAllText(documents + "Settings.xml", settings);
            // One Setting element gives exactly one record.
            ImportXmlData.SmSSetting setting = store.ReadTosettings().Single();
            Assert.Equal(new[] { "sender", "http://sms.example/send", null, "site" }, new[] { setting.SUserName, setting.Url, setting.MsgSendReport, setting.Websites });
        }

        [Fact]
        public void TheStoresCloseTheirDatabaseConnections()
        {
            // The count is taken before the reads, and afterwards it may fall but not rise.
            int open = Db.OpenConnections();
            store.ReadToPendingMailXml();
            store.ReadToMailSentXml();
            Assert.InRange(Db.OpenConnections(), 0, open);
        }

        [Fact]
        public void MissingFilesReadAsEmptyLists()
        {
            // The folder is new and Dispose removes the Documents files, so no store file exists
            // yet.
            Assert.Empty(store.ReadToFavouriteReportXml());
            Assert.Empty(store.ReadToFavouriteReportUsersXml());
            Assert.Empty(store.ReadToMailSentXml());
            Assert.Empty(store.ReadToPendingMailXml());
            Assert.Empty(store.ReadToPendingSMSXml());
            Assert.Empty(store.ReadToPendingTelegram());
            Assert.Empty(store.ReadTosettings());
        }

        [Fact]
        public void IniFileWritesThenReadsAndAMissingKeyReadsEmpty()
        {
            // The ini file lives in the per-test folder, so it starts out absent.
            ImportXmlData.IniFile ini = new ImportXmlData.IniFile(folder + "app.ini");
            ini.IniWriteValue("Mail", "Server", "smtp.example");
            ini.IniWriteValue("Sms", "Url", "http://sms.example");
            ini.IniWriteValue("Mail", "Port", "25");
            ini.IniWriteValue("Mail", "Server", "mail.example");
            // Sections keep the order of their first write and keys follow in order under each.
            // Rewriting Server replaces its line in place, and every line ends with \n.
            Assert.Equal("[Mail]\nServer=mail.example\nPort=25\n[Sms]\nUrl=http://sms.example\n", File.ReadAllText(folder + "app.ini"));
            Assert.Equal("mail.example", ini.IniReadValue("Mail", "Server"));
            // A missing key and a missing section both read as an empty string.
            Assert.Equal("", ini.IniReadValue("Mail", "User"));
            Assert.Equal("", ini.IniReadValue("Ftp", "Server"));
        }
    }
}
