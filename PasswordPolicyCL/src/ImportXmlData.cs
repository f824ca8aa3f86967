/*
 * Stores queued mail, SMS and TELEGRAM records, favourite-report definitions with their per-user
 * rows, and gateway settings as XML files, each with one root element and one child element per
 * record. Most methods call getPath first, which opens an ODBC connection and reads the storage
 * folder from a settings table row, and then append a fixed file name to it. The TELEGRAM read,
 * update and delete methods, and the settings load, use a Documents folder beside the running
 * executable instead. Readers load the whole file, select record nodes by XPath and copy child
 * text into the nested record classes. Inserters append a new record node, first calling
 * CreateXMLfile when the file is missing, while updaters and deleters match records by id text and
 * save the whole document. Every method catches its own exceptions and passes them to WriteToLog,
 * which writes to a daily log file whose name is fixed when the instance is built.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace PasswordPolicyCL
{
    /// <summary>
    /// Stores queued mail, SMS, Telegram, favourite-report and SMS-setting records as XML files.
    /// Each public method loads the whole file, changes it in memory and saves it back. Errors are
    /// logged and reported as an empty list or false rather than thrown.
    /// </summary>
    public class ImportXmlData
    {
        /// <summary>
        /// Reassigned on every getPath call from appSettings["ConnectionString"] and then used to
        /// build the ODBC connection. A value set from outside before a call is overwritten by that
        /// call.
        /// </summary>
        public string connectionString;

        public string SqlConnectionString;
        /// <summary>
        /// Overwritten by almost every public method. Readers store the storage folder here, while
        /// inserters, updaters and deleters store the full file path that they then load and save.
        /// After a call it holds whatever the most recent method put there, so code that reads it
        /// must know which method ran last.
        /// </summary>
        public string pathstr;
        /// <summary>
        /// Set only by the readers that use getPath, to the full file path they check and load.
        /// Other methods leave it holding the last reader's file.
        /// </summary>
        public string FileNamePathstr;
        /// <summary>
        /// MaxId is set to 0 in the constructor. Counter is incremented by
        /// ReadToFavouriteReportXml.
        /// </summary>
        public int MaxId, Counter;
        /// <summary>
        /// Replaced by a new OdbcConnection on every getPath call and closed in that call's finally
        /// block. No connection is kept open between calls.
        /// </summary>
        OdbcConnection conn;
        /// <summary>
        /// logFilePath is rebuilt on each WriteToLog call from the logger's base folder. logFile is
        /// the file name only, chosen once in the constructor.
        /// </summary>
        private String logFilePath = "", logFile;
        /// <summary>
        /// Only sets fields. It touches no database, file or configuration, so building an instance
        /// does not fail because of a missing setting. Those failures surface on the first method
        /// call instead.
        /// </summary>
        public ImportXmlData()
        {
            pathstr = string.Empty;
            FileNamePathstr = string.Empty;
            logFilePath = "";

            // The log file name is fixed to the date when this instance is built. An instance that
            // lives past midnight keeps writing to the earlier day's file, for example
            // EscalationMailsLog_20240101.txt.
            logFile = "EscalationMailsLog_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";

            MaxId = 0;
            Counter = 0;
        }

        /// <summary>
        /// Holds one FAVOURITEREPORT record as plain strings, with no parsing or validation. Each
        /// property maps to the child element of the same name, except ExecutePerUser, whose
        /// element is spelled Executeperuser. SendAt is converted to a number only inside
        /// updateXmlNodeFavouriteReport.
        /// </summary>
        public class FavouriteReport
        {
            private string _id;
            private string _controlId;
            private string _userId;
            private string _reportTitle;
            private string _criteria;
            private string _format;
            private string _action;
            private string _frequency;
            private string _executedOn;
            private string _executePerUser;
            private string _isCompanyDashboard;
            private string _sendMailAs;
            private string _dayFrequency;
            private string _sendAt;
            private string _timeFrequency;
            private string _startEndTime;

            private string _criteriaControlValue;
            public string Id
            {
                get { return _id; }
                set { _id = value; }
            }
            public string ControlId
            {
                get { return _controlId; }
                set { _controlId = value; }
            }
            public string UserId
            {
                get { return _userId; }
                set { _userId = value; }
            }
            public string ReportTitle
            {
                get { return _reportTitle; }
                set { _reportTitle = value; }
            }
            public string Criteria
            {
                get { return _criteria; }
                set { _criteria = value; }
            }
            public string Format
            {
                get { return _format; }
                set { _format = value; }
            }
            public string Action
            {
                get { return _action; }
                set { _action = value; }
            }
            public string Frequency
            {
                get { return _frequency; }
                set { _frequency = value; }
            }
            public string ExecutedOn
            {
                get { return _executedOn; }
                set { _executedOn = value; }
            }
            public string ExecutePerUser
            {
                get { return _executePerUser; }
                set { _executePerUser = value; }
            }
            public string IsCompanyDashboard
            {
                get { return _isCompanyDashboard; }
                set { _isCompanyDashboard = value; }
            }
            public string SendMailAs
            {
                get { return _sendMailAs; }
                set { _sendMailAs = value; }
            }
            public string DayFrequency
            {
                get { return _dayFrequency; }
                set { _dayFrequency = value; }
            }
            public string SendAt
            {
                get { return _sendAt; }
                set { _sendAt = value; }
            }
            public string TimeFrequency
            {
                get { return _timeFrequency; }
                set { _timeFrequency = value; }
            }
            public string StartEndTime
            {
                get { return _startEndTime; }
                set { _startEndTime = value; }
            }

            public string CriteriaControlValue
            {
                get { return _criteriaControlValue; }
                set { _criteriaControlValue = value; }
            }
        }


        /// <summary>
        /// Holds one FAVOURITEREPORTUSERS row. FavouriteId is the key that the update and both
        /// delete methods match on. The update and the string delete compare it as text, and the
        /// int delete compares it as a number.
        /// </summary>
        public class FavouriteReportUsers
        {

            private string _FavouriteId;
            private string _GraphType;
            private string _IsPreProcessed;
            private string _DisplayOrder;

            private string _UserId;

            private string _IsDashboard;

            public string FavouriteId
            {
                get { return _FavouriteId; }
                set { _FavouriteId = value; }
            }
            public string UserId
            {
                get { return _UserId; }
                set { _UserId = value; }
            }

            public string IsDashboard
            {
                get { return _IsDashboard; }
                set { _IsDashboard = value; }
            }
            public string GraphType
            {
                get { return _GraphType; }
                set { _GraphType = value; }
            }
            public string IsPreProcessed
            {
                get { return _IsPreProcessed; }
                set { _IsPreProcessed = value; }
            }
            public string DisplayOrder
            {
                get { return _DisplayOrder; }
                set { _DisplayOrder = value; }
            }


            /// <summary>
            /// Returns the larger of the two values. When they are equal, oldval is returned.
            /// </summary>
            public int getMax(int oldval, int newVal)
            {
                if (newVal > oldval)
                    return newVal;
                else
                    return oldval;
            }
        }

        /// <summary>
        /// Holds one Mail record of MailSent.xml. The sender is kept in the property MailFor but
        /// stored in the MailFrom element, and the subject property and element are both spelled
        /// MailSubjet. The read, insert and update methods rely on these exact element names.
        /// </summary>
        public class MailSent
        {
            private string _id;
            private string _scheduledDateTime;
            private string _MailForm;
            private string _mailto;
            private string _mailcc;
            private string _mailBcc;
            private string _mailbodyformat;
            private string _mailImportance;
            private string _mailBody;
            private string _mailsubject;
            private string _mailAs;
            private string _Mmilattachmemntpath;
            private string _SentOn;
            private string _ZipAttachement;




            public string ID
            {
                get { return _id; }
                set { _id = value; }
            }
            public string ScheduledDateTime
            {
                get { return _scheduledDateTime; }
                set { _scheduledDateTime = value; }
            }
            public string MailFor
            {
                get { return _MailForm; }
                set { _MailForm = value; }
            }
            public string MailTo
            {
                get { return _mailto; }
                set { _mailto = value; }
            }
            public string MailCC
            {
                get { return _mailcc; }
                set { _mailcc = value; }
            }
            public string MailBCC
            {
                get { return _mailBcc; }
                set { _mailBcc = value; }
            }
            public string MailBodyFormat
            {
                get { return _mailbodyformat; }
                set { _mailbodyformat = value; }
            }
            public string MailImportance
            {
                get { return _mailImportance; }
                set { _mailImportance = value; }
            }
            public string MailBody
            {
                get { return _mailBody; }
                set { _mailBody = value; }
            }
            public string MailSubjet
            {
                get { return _mailsubject; }
                set { _mailsubject = value; }
            }
            public string MailAs
            {
                get { return _mailAs; }
                set { _mailAs = value; }
            }
            public string MailAttachmentsPath
            {
                get { return _Mmilattachmemntpath; }
                set { _Mmilattachmemntpath = value; }
            }
            public string SentOn
            {
                get { return _SentOn; }
                set { _SentOn = value; }
            }
            public string ZipAttachement
            {
                get { return _ZipAttachement; }
                set { _ZipAttachement = value; }
            }



            /// <summary>
            /// Same larger-of-two rule as the FavouriteReportUsers helper. For example, getMax(4,
            /// 9) returns 9 and getMax(9, 4) returns 9.
            /// </summary>
            public int getMax(int oldval, int newVal)
            {
                if (newVal > oldval)
                    return newVal;
                else
                    return oldval;
            }
        }



        /// <summary>
        /// Record type that ReadToPendingMailXml and updateXmlNodePendingMai use for
        /// PendingMail.xml. Its sender property is MailForm, mapped to the MailFrom element. The
        /// insert method takes PendingMailXML instead, so a new field must be added to both types
        /// and to every method that names the element.
        /// </summary>
        public class PenddingXml
        {
            private string _id;
            private string _scheduledDateTime;
            private string _mailfor;
            private string _mailto;
            private string _mailcc;
            private string _mailBcc;
            private string _mailbodyformat;
            private string _mailImportance;
            private string _mailBody;
            private string _mailsubject;
            private string _mailAs;
            private string _Mmilattachmemntpath;
            private string _SentOn;
            private string _ZipAttachement;


            public string ID
            {
                get { return _id; }
                set { _id = value; }
            }
            public string ScheduledDateTime
            {
                get { return _scheduledDateTime; }
                set { _scheduledDateTime = value; }
            }
            public string MailForm
            {
                get { return _mailfor; }
                set { _mailfor = value; }
            }
            public string MailTo
            {
                get { return _mailto; }
                set { _mailto = value; }
            }
            public string MailCC
            {
                get { return _mailcc; }
                set { _mailcc = value; }
            }
            public string MailBCC
            {
                get { return _mailBcc; }
                set { _mailBcc = value; }
            }
            public string MailBodyFormat
            {
                get { return _mailbodyformat; }
                set { _mailbodyformat = value; }
            }
            public string MailImportance
            {
                get { return _mailImportance; }
                set { _mailImportance = value; }
            }
            public string MailBody
            {
                get { return _mailBody; }
                set { _mailBody = value; }
            }
            public string MailSubjet
            {
                get { return _mailsubject; }
                set { _mailsubject = value; }
            }
            public string MailAs
            {
                get { return _mailAs; }
                set { _mailAs = value; }
            }
            public string MailAttachmentsPath
            {
                get { return _Mmilattachmemntpath; }
                set { _Mmilattachmemntpath = value; }
            }
            public string ZipAttachement
            {
                get { return _ZipAttachement; }
                set { _ZipAttachement = value; }
            }
            public string SentOn
            {
                get { return _SentOn; }
                set { _SentOn = value; }
            }
            /// <summary>
            /// Returns newVal only when it is strictly greater than oldval, so getMax(0, -1)
            /// returns 0.
            /// </summary>
            public int getMax(int oldval, int newVal)
            {
                if (newVal > oldval)
                    return newVal;
                else
                    return oldval;
            }
        }

        /// <summary>
        /// One TELEGRAM record. It has the SMS record's fields, with MESSAGE in place of MSG, plus
        /// TOKENID and CHATID. Every value is a string taken from or written to the child element
        /// with the same upper-case name.
        /// </summary>
        public class PenddingTelegram
        {
            private string _teleid;
            private string _mobile;
            private string _msg;
            private string _flag;
            private string _date;
            private string _schedulerdate;
            private string _pendingflag;
            private string _expirydate;
            private string _tokenid;
            private string _chatid;

            public string TelegramID
            {
                get { return _teleid; }
                set { _teleid = value; }
            }

            public string MOBILE
            {
                get { return _mobile; }
                set { _mobile = value; }
            }
            public string MESSAGE
            {
                get { return _msg; }
                set { _msg = value; }
            }
            public string FLAG
            {
                get { return _flag; }
                set { _flag = value; }
            }
            public string DATE
            {
                get { return _date; }
                set { _date = value; }
            }
            public string SCHEDULERDATE
            {
                get { return _schedulerdate; }
                set { _schedulerdate = value; }
            }
            public string PENDINGFLAG
            {
                get { return _pendingflag; }
                set { _pendingflag = value; }
            }
            public string EXPIRYDATE
            {
                get { return _expirydate; }
                set { _expirydate = value; }
            }
            public string TOKENID
            {
                get { return _tokenid; }
                set { _tokenid = value; }
            }
            public string CHATID
            {
                get { return _chatid; }
                set { _chatid = value; }
            }
            public int getMax(int oldval, int newVal)
            {
                if (newVal > oldval)
                    return newVal;
                else
                    return oldval;
            }
        }

        /// <summary>
        /// One SMS record of PendingSMS.xml, keyed by SMSID in updateXmlNodePendingSMS. Flags and
        /// dates are kept as raw element text, so any date format in the file passes through
        /// unchanged.
        /// </summary>
        public class PenddingSMSXml
        {
            private string _smsid;
            private string _mobile;
            private string _msg;
            private string _flag;
            private string _date;
            private string _schedulerdate;
            private string _pendingflag;
            private string _expirydate;

            public string SMSID
            {
                get { return _smsid; }
                set { _smsid = value; }
            }

            public string MOBILE
            {
                get { return _mobile; }
                set { _mobile = value; }
            }
            public string MSG
            {
                get { return _msg; }
                set { _msg = value; }
            }
            public string FLAG
            {
                get { return _flag; }
                set { _flag = value; }
            }
            public string DATE
            {
                get { return _date; }
                set { _date = value; }
            }
            public string SCHEDULERDATE
            {
                get { return _schedulerdate; }
                set { _schedulerdate = value; }
            }
            public string PENDINGFLAG
            {
                get { return _pendingflag; }
                set { _pendingflag = value; }
            }
            public string EXPIRYDATE
            {
                get { return _expirydate; }
                set { _expirydate = value; }
            }
            /// <summary>
            /// Larger-of-two helper identical to the others. Equal inputs return oldval, which has
            /// the same value.
            /// </summary>
            public int getMax(int oldval, int newVal)
            {
                if (newVal > oldval)
                    return newVal;
                else
                    return oldval;
            }
        }

        /// <summary>
        /// Gateway settings object filled by ReadTosettings from the children of the Setting root.
        /// It offers getters and setters only.
        /// </summary>
        public class SmSSetting
        {
            /// <summary>
            /// Holds the SMS gateway settings read from Settings.xml. Every field stays null when
            /// its element is empty.
            /// </summary>
            private string _userName;
            private string _url;
            private string _urlpassword;
            private string _msgSendReport;
            private string _sUserPassword;
            private string _urlUserName;
            private string _websites;

            public string SUserName
            {
                get { return _userName; }
                set { _userName = value; }
            }
            public string Url
            {
                get { return _url; }
                set { _url = value; }
            }
            public string UrlPassword
            {
                get { return _urlpassword; }
                set { _urlpassword = value; }
            }
            public string MsgSendReport
            {
                get { return _msgSendReport; }
                set { _msgSendReport = value; }
            }
            public string SUserPassword
            {
                get { return _sUserPassword; }
                set { _sUserPassword = value; }
            }
            public string UrlUserName
            {
                get { return _urlUserName; }
                set { _urlUserName = value; }
            }
            public string Websites
            {
                get { return _websites; }
                set { _websites = value; }
            }
            public int getMax(int oldval, int newVal)
            {
                if (newVal > oldval)
                    return newVal;
                else
                    return oldval;
            }
        }

        /// <summary>
        /// Carries a new pending mail record into insertXmlNodePendingMail. Each property becomes
        /// one child element of the new Mail node under the element name that matches the property,
        /// MailFrom included.
        /// </summary>
        public class PendingMailXML
        {
            private string _id;
            private string _scheduledDateTime;
            private string _mailFrom;
            private string _mailTo;
            private string _mailCC;
            private string _mailBCC;
            private string _mailBodyFormat;
            private string _mailImportance;
            private string _mailSubjet;
            private string _mailBody;
            private string _mailAs;
            private string _mailAttachmentsPath;
            private string _sentOn;
            private string _zipAttachement;

            public string ID
            {
                get { return _id; }
                set { _id = value; }
            }

            public string ScheduledDateTime
            {
                get { return _scheduledDateTime; }
                set { _scheduledDateTime = value; }
            }
            public string MailFrom
            {
                get { return _mailFrom; }
                set { _mailFrom = value; }
            }
            public string MailTo
            {
                get { return _mailTo; }
                set { _mailTo = value; }
            }
            public string MailCC
            {
                get { return _mailCC; }
                set { _mailCC = value; }
            }
            public string MailBCC
            {
                get { return _mailBCC; }
                set { _mailBCC = value; }
            }
            public string MailBodyFormat
            {
                get { return _mailBodyFormat; }
                set { _mailBodyFormat = value; }
            }
            public string MailImportance
            {
                get { return _mailImportance; }
                set { _mailImportance = value; }
            }
            public string MailSubjet
            {
                get { return _mailSubjet; }
                set { _mailSubjet = value; }
            }
            public string MailBody
            {
                get { return _mailBody; }
                set { _mailBody = value; }
            }
            public string MailAs
            {
                get { return _mailAs; }
                set { _mailAs = value; }
            }
            public string MailAttachmentsPath
            {
                get { return _mailAttachmentsPath; }
                set { _mailAttachmentsPath = value; }
            }
            public string SentOn
            {
                get { return _sentOn; }
                set { _sentOn = value; }
            }
            public string ZipAttachement
            {
                get { return _zipAttachement; }
                set { _zipAttachement = value; }
            }
        }

        /// <summary>
        /// Returns one FavouriteReport per FAVOURITEREPORT node. A missing file gives an empty
        /// list. A node that lacks any expected child element raises a NullReferenceException,
        /// which is logged, and the list read so far is returned.
        /// </summary>
        public List<FavouriteReport> ReadToFavouriteReportXml()
        {
            // Created before the try so that the method never returns null. After an exception it
            // returns whatever records were added before the failure.
            List<FavouriteReport> list = new List<FavouriteReport>();
            try
            {
                // getPath queries the database on every call. Its result is a folder prefix to
                // which the file name is appended with no separator, so the stored folder must end
                // with one. For example, a stored C:\Data\ gives C:\Data\FavouriteReport.xml.
                pathstr = getPath();
                FileNamePathstr = pathstr + "FavouriteReport.xml";
                // A missing file is logged and gives an empty list, so a caller cannot tell an
                // absent file from a file with no records.
                if (!File.Exists(FileNamePathstr))
                {
                    WriteToLog("ReadToFavouriteReportXml()", "FavouriteReport.xml does not exists at given path");
                    return list;
                }

                XmlDocument doc = new XmlDocument();
                // The whole file is parsed in memory. Malformed XML throws an XmlException, which
                // the catch logs, and the empty list is returned.
                doc.Load(FileNamePathstr);

                // Absolute path from the document root, so records must sit directly under a
                // DocumentElement root. This is the root that insertXmlNodeFavouriteReport gives a
                // new file.
                XmlNodeList xn = doc.SelectNodes("/DocumentElement/FAVOURITEREPORT");
                foreach (XmlNode node in xn)
                {
                    FavouriteReport report = new FavouriteReport();
                    // Counter is an instance field that is never reset, so it counts nodes across
                    // every call on this instance.
                    Counter++;

                    // Id is copied even when empty. Every other field is left null when its
                    // element is empty.
                    report.Id = node.SelectSingleNode("Id").InnerText;

                    // Each child is looked up twice, once for the emptiness test and once for the
                    // value. A renamed element therefore needs both string literals of the pair
                    // changed together.
                    if (node.SelectSingleNode("ControlId").InnerText != "")
                    {
                        report.ControlId = node.SelectSingleNode("ControlId").InnerText;
                    }

                    if (node.SelectSingleNode("UserId").InnerText != "")
                    {
                        report.UserId = node.SelectSingleNode("UserId").InnerText;
                    }

                    if (node.SelectSingleNode("ReportTitle").InnerText != "")
                    {
                        report.ReportTitle = node.SelectSingleNode("ReportTitle").InnerText;
                    }

                    if (node.SelectSingleNode("Criteria").InnerText != "")
                    {
                        report.Criteria = node.SelectSingleNode("Criteria").InnerText;
                    }

                    if (node.SelectSingleNode("Format").InnerText != "")
                    {
                        report.Format = node.SelectSingleNode("Format").InnerText;
                    }

                    if (node.SelectSingleNode("Action").InnerText != "")
                    {
                        report.Action = node.SelectSingleNode("Action").InnerText;
                    }

                    if (node.SelectSingleNode("Frequency").InnerText != "")
                    {
                        report.Frequency = node.SelectSingleNode("Frequency").InnerText;
                    }

                    if (node.SelectSingleNode("ExecutedOn").InnerText != "")
                    {
                        report.ExecutedOn = node.SelectSingleNode("ExecutedOn").InnerText;
                    }

                    // The element is Executeperuser, with lower-case p and u, the same spelling
                    // that the insert and update methods write.
                    if (node.SelectSingleNode("Executeperuser").InnerText != "")
                    {
                        report.ExecutePerUser = node.SelectSingleNode("Executeperuser").InnerText;
                    }

                    if (node.SelectSingleNode("IsCompanyDashboard").InnerText != "")
                    {
                        report.IsCompanyDashboard = node.SelectSingleNode("IsCompanyDashboard").InnerText;
                    }

                    if (node.SelectSingleNode("SendMailAs").InnerText != "")
                    {
                        report.SendMailAs = node.SelectSingleNode("SendMailAs").InnerText;
                    }

                    if (node.SelectSingleNode("DayFrequency").InnerText != "")
                    {
                        report.DayFrequency = node.SelectSingleNode("DayFrequency").InnerText;
                    }

                    if (node.SelectSingleNode("SendAt").InnerText != "")
                    {
                        report.SendAt = node.SelectSingleNode("SendAt").InnerText;
                    }

                    if (node.SelectSingleNode("TimeFrequency").InnerText != "")
                    {
                        report.TimeFrequency = node.SelectSingleNode("TimeFrequency").InnerText;
                    }

                    if (node.SelectSingleNode("StartEndTime").InnerText != "")
                    {
                        report.StartEndTime = node.SelectSingleNode("StartEndTime").InnerText;
                    }

                    if (node.SelectSingleNode("CriteriaControlValue").InnerText != "")
                    {
                        report.CriteriaControlValue = node.SelectSingleNode("CriteriaControlValue").InnerText;
                    }
                    else
                    {
                        // CriteriaControlValue is the one field that becomes an empty string
                        // rather than staying null when its element is blank.
                        report.CriteriaControlValue = string.Empty;
                    }

                    // The record is added only after all seventeen children were read. A node that
                    // throws part way is therefore never in the result, and neither is any node
                    // after it.
                    list.Add(report);
                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception(ReadToPendingXml):", e.ToString());
            }
            // The list is in document order and may be partial after an exception. It is never
            // null.
            return list;
        }



        /// <summary>
        /// Returns the Mail records of MailSent.xml, or an empty list if the file is missing. A
        /// record missing any expected child stops the read, and the partial list is returned.
        /// </summary>
        public List<MailSent> ReadToMailSentXml()
        {
            // A missing file and an exception both give an empty list. Fewer records than the file
            // holds means a record was malformed, and the log entry says which exception occurred.
            List<MailSent> list = new List<MailSent>();
            try
            {
                // FileNamePathstr serves only the existence check. The Load below builds its own
                // path string from pathstr.
                pathstr = getPath();
                FileNamePathstr = pathstr + "MailSent.xml";
                if (!File.Exists(FileNamePathstr))
                {
                    WriteToLog("ReadToMailSentXml()", "MailSent.xml does not exists at given path");
                    return list;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(pathstr + "\\MailSent.xml");
                // Records are Mail elements directly under a MailSent root, the root name that
                // insertXmlNodeMailSent gives a new file.
                XmlNodeList xn = doc.SelectNodes("/MailSent/Mail");




                foreach (XmlNode node in xn)
                {
                    MailSent mail = new MailSent();

                    // ID is copied even when empty, so every returned record has a non-null ID.
                    // Empty elements of the other fields leave their properties null.
                    mail.ID = node.SelectSingleNode("ID").InnerText;

                    if (node.SelectSingleNode("ScheduledDateTime").InnerText != "")
                    {
                        mail.ScheduledDateTime = node.SelectSingleNode("ScheduledDateTime").InnerText;
                    }

                    if (node.SelectSingleNode("MailFrom").InnerText != "")
                    {
                        // The MailFrom element's text is stored in the property MailFor.
                        mail.MailFor = node.SelectSingleNode("MailFrom").InnerText;
                    }

                    if (node.SelectSingleNode("MailTo").InnerText != "")
                    {
                        mail.MailTo = node.SelectSingleNode("MailTo").InnerText;
                    }

                    if (node.SelectSingleNode("MailCC").InnerText != "")
                    {
                        mail.MailCC = node.SelectSingleNode("MailCC").InnerText;
                    }

                    if (node.SelectSingleNode("MailBCC").InnerText != "")
                    {
                        mail.MailBCC = node.SelectSingleNode("MailBCC").InnerText;
                    }


                    if (node.SelectSingleNode("MailBodyFormat").InnerText != "")
                    {
                        mail.MailBodyFormat = node.SelectSingleNode("MailBodyFormat").InnerText;
                    }


                    if (node.SelectSingleNode("MailImportance").InnerText != "")
                    {
                        mail.MailImportance = node.SelectSingleNode("MailImportance").InnerText;
                    }

                    if (node.SelectSingleNode("MailSubjet").InnerText != "")
                    {
                        mail.MailSubjet = node.SelectSingleNode("MailSubjet").InnerText;
                    }



                    if (node.SelectSingleNode("MailBody").InnerText != "")
                    {
                        mail.MailBody = node.SelectSingleNode("MailBody").InnerText;
                    }

                    if (node.SelectSingleNode("MailAs").InnerText != "")
                    {
                        mail.MailAs = node.SelectSingleNode("MailAs").InnerText;
                    }

                    if (node.SelectSingleNode("MailAttachmentsPath").InnerText != "")
                    {
                        mail.MailAttachmentsPath = node.SelectSingleNode("MailAttachmentsPath").InnerText;
                    }

                    if (node.SelectSingleNode("SentOn").InnerText != "")
                    {
                        mail.SentOn = node.SelectSingleNode("SentOn").InnerText;
                    }

                    if (node.SelectSingleNode("ZipAttachement").InnerText != "")
                    {
                        mail.ZipAttachement = node.SelectSingleNode("ZipAttachement").InnerText;
                    }

                    // Added only after all fourteen children were read. A record missing one of
                    // them throws before this line and ends the loop.
                    list.Add(mail);
                }
            }
            catch (Exception ex)
            {
                WriteToLog("Exception(ReadToMailSentXml):", ex.ToString());
            }
            return list;
        }


        /// <summary>
        /// Reads from the Documents folder beside the executable, not from the database-configured
        /// folder that getPath returns.
        /// </summary>
        public List<PenddingTelegram> ReadToPendingTelegram()
        {
            // The folder comes from the running process's main module path. The result therefore
            // depends on which executable hosts this library, not on the working directory or the
            // database setting.
            string pathString = Process.GetCurrentProcess().MainModule.FileName;
            string path = System.IO.Path.GetDirectoryName(pathString);
            List<PenddingTelegram> list = new List<PenddingTelegram>();
            try
            {
                // A missing file is logged as information and an empty list is returned. It is not
                // treated as an exception.
                if (File.Exists(path + "\\Documents\\PendingTelegram.xml"))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path + "\\Documents\\PendingTelegram.xml");
                    // Records are TELEGRAM elements directly under a PendingTelegram root, the
                    // root that insertteleXmlNode gives a new file.
                    XmlNodeList xn = doc.SelectNodes("/PendingTelegram/TELEGRAM");


                    foreach (XmlNode node in xn)
                    {
                        PenddingTelegram telegram = new PenddingTelegram();

                        // Empty elements leave the matching property null. A missing element
                        // throws, which is logged, and the records read so far are returned.
                        if (node.SelectSingleNode("TelegramID").InnerText != "")
                        {
                            telegram.TelegramID = node.SelectSingleNode("TelegramID").InnerText;
                        }
                        if (node.SelectSingleNode("MOBILE").InnerText != "")
                        {
                            telegram.MOBILE = node.SelectSingleNode("MOBILE").InnerText;
                        }
                        if (node.SelectSingleNode("MESSAGE").InnerText != "")
                        {
                            telegram.MESSAGE = node.SelectSingleNode("MESSAGE").InnerText;
                        }
                        if (node.SelectSingleNode("FLAG").InnerText != "")
                        {
                            telegram.FLAG = node.SelectSingleNode("FLAG").InnerText;
                        }
                        if (node.SelectSingleNode("DATE").InnerText != "")
                        {
                            telegram.DATE = node.SelectSingleNode("DATE").InnerText;
                        }
                        if (node.SelectSingleNode("SCHEDULERDATE").InnerText != "")
                        {
                            telegram.SCHEDULERDATE = node.SelectSingleNode("SCHEDULERDATE").InnerText;
                        }
                        if (node.SelectSingleNode("PENDINGFLAG").InnerText != "")
                        {
                            telegram.PENDINGFLAG = node.SelectSingleNode("PENDINGFLAG").InnerText;
                        }
                        if (node.SelectSingleNode("EXPIRYDATE").InnerText != "")
                        {
                            telegram.EXPIRYDATE = node.SelectSingleNode("EXPIRYDATE").InnerText;
                        }
                        if (node.SelectSingleNode("TOKENID").InnerText != "")
                        {
                            telegram.TOKENID = node.SelectSingleNode("TOKENID").InnerText;
                        }
                        if (node.SelectSingleNode("CHATID").InnerText != "")
                        {
                            telegram.CHATID = node.SelectSingleNode("CHATID").InnerText;
                        }
                        // Unlike the mail and SMS readers, even the id is guarded by the emptiness
                        // test. A record with an empty TelegramID element comes back with
                        // TelegramID null.
                        list.Add(telegram);
                    }

                }
                else
                {
                    WriteToLog("Info:- PendingTelegram.xml not exists", "");
                }

            }
            catch (Exception ex)
            {
                WriteToLog("Exception(ReadToPendingTeleGram):", ex.ToString());
            }
            return list;
        }


        /// <summary>
        /// Returns the Mail records under DocumentElement in PendingMail\PendingMail.xml, or an
        /// empty list if the file is absent or on error after logging.
        /// </summary>
        public List<PenddingXml> ReadToPendingMailXml()
        {
            List<PenddingXml> list = new List<PenddingXml>();
            try
            {
                pathstr = getPath();
                // The file sits in a PendingMail subfolder of the storage folder. The verbatim
                // string keeps the backslash literal. For a stored C:\Data\ the path is
                // C:\Data\PendingMail\PendingMail.xml.
                FileNamePathstr = pathstr + @"PendingMail\PendingMail.xml";
                if (!File.Exists(FileNamePathstr))
                {
                    WriteToLog("ReadToPendingMailXml()", "PendingMail.xml does not exists at given path");
                    return list;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(FileNamePathstr);
                // Records are Mail elements under a DocumentElement root, the root
                // insertXmlNodePendingMail gives a new file.
                XmlNodeList xn = doc.SelectNodes("/DocumentElement/Mail");
                foreach (XmlNode node in xn)
                {
                    PenddingXml mail = new PenddingXml();


                    // ID is copied unconditionally, as in the MailSent reader, so it is an empty
                    // string rather than null when blank.
                    mail.ID = node.SelectSingleNode("ID").InnerText;

                    if (node.SelectSingleNode("ScheduledDateTime").InnerText != "")
                    {
                        mail.ScheduledDateTime = node.SelectSingleNode("ScheduledDateTime").InnerText;
                    }

                    if (node.SelectSingleNode("MailFrom").InnerText != "")
                    {
                        // The MailFrom element's text goes into the MailForm property of
                        // PenddingXml.
                        mail.MailForm = node.SelectSingleNode("MailFrom").InnerText;
                    }

                    if (node.SelectSingleNode("MailTo").InnerText != "")
                    {
                        mail.MailTo = node.SelectSingleNode("MailTo").InnerText;
                    }
                    if (node.SelectSingleNode("MailCC").InnerText != "")
                    {
                        mail.MailCC = node.SelectSingleNode("MailCC").InnerText;
                    }

                    if (node.SelectSingleNode("MailBCC").InnerText != "")
                    {
                        mail.MailBCC = node.SelectSingleNode("MailBCC").InnerText;
                    }


                    if (node.SelectSingleNode("MailBodyFormat").InnerText != "")
                    {
                        mail.MailBodyFormat = node.SelectSingleNode("MailBodyFormat").InnerText;
                    }


                    if (node.SelectSingleNode("MailImportance").InnerText != "")
                    {
                        mail.MailImportance = node.SelectSingleNode("MailImportance").InnerText;
                    }


                    if (node.SelectSingleNode("MailSubjet").InnerText != "")
                    {
                        mail.MailSubjet = node.SelectSingleNode("MailSubjet").InnerText;
                    }

                    if (node.SelectSingleNode("MailBody").InnerText != "")
                    {
                        mail.MailBody = node.SelectSingleNode("MailBody").InnerText;
                    }

                    if (node.SelectSingleNode("MailAs").InnerText != "")
                    {
                        mail.MailAs = node.SelectSingleNode("MailAs").InnerText;
                    }

                    if (node.SelectSingleNode("MailAttachmentsPath").InnerText != "")
                    {
                        mail.MailAttachmentsPath = node.SelectSingleNode("MailAttachmentsPath").InnerText;
                    }

                    if (node.SelectSingleNode("SentOn").InnerText != "")
                    {
                        mail.SentOn = node.SelectSingleNode("SentOn").InnerText;
                    }

                    if (node.SelectSingleNode("ZipAttachement").InnerText != "")
                    {
                        mail.ZipAttachement = node.SelectSingleNode("ZipAttachement").InnerText;
                    }

                    // A node missing any of its fourteen children throws before this line. The
                    // records after it in the file are then not read.
                    list.Add(mail);
                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception(ReadToPendingMailXml):", e.ToString());
            }
            return list;
        }





        /// <summary>
        /// Returns the SMS records of PendingSMS.xml. SMSID is copied even when empty, and other
        /// empty elements leave their properties null.
        /// </summary>
        public List<PenddingSMSXml> ReadToPendingSMSXml()
        {

            List<PenddingSMSXml> list = new List<PenddingSMSXml>();
            try
            {
                pathstr = getPath();
                // The same folder-plus-backslash string is built by insertXmlNodePendingSMS, when
                // path is empty, and by updateXmlNodePendingSMS, so all three reach the same
                // PendingSMS.xml.
                FileNamePathstr = pathstr + @"\PendingSMS.xml";
                if (!File.Exists(FileNamePathstr))
                {
                    WriteToLog("ReadToPendingSMSXml()", "PenddingSMSXml.xml does not exists at given path");
                    return list;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(FileNamePathstr);
                // Records are SMS elements directly under a PendingSMS root, the root that
                // insertXmlNodePendingSMS creates.
                XmlNodeList xn = doc.SelectNodes("/PendingSMS/SMS");
                foreach (XmlNode node in xn)
                {
                    PenddingSMSXml sms = new PenddingSMSXml();


                    sms.SMSID = node.SelectSingleNode("SMSID").InnerText;

                    if (node.SelectSingleNode("MOBILE").InnerText != "")
                    {
                        sms.MOBILE = node.SelectSingleNode("MOBILE").InnerText;
                    }
                    if (node.SelectSingleNode("MSG").InnerText != "")
                    {
                        sms.MSG = node.SelectSingleNode("MSG").InnerText;
                    }
                    if (node.SelectSingleNode("FLAG").InnerText != "")
                    {
                        sms.FLAG = node.SelectSingleNode("FLAG").InnerText;
                    }

                    if (node.SelectSingleNode("DATE").InnerText != "")
                    {
                        sms.DATE = node.SelectSingleNode("DATE").InnerText;
                    }


                    if (node.SelectSingleNode("SCHEDULERDATE").InnerText != "")
                    {
                        sms.SCHEDULERDATE = node.SelectSingleNode("SCHEDULERDATE").InnerText;
                    }

                    if (node.SelectSingleNode("PENDINGFLAG").InnerText != "")
                    {
                        sms.PENDINGFLAG = node.SelectSingleNode("PENDINGFLAG").InnerText;
                    }


                    if (node.SelectSingleNode("EXPIRYDATE").InnerText != "")
                    {
                        sms.EXPIRYDATE = node.SelectSingleNode("EXPIRYDATE").InnerText;
                    }



                    // Reached only when all eight children were found. A missing child throws and
                    // ends the read with the records gathered so far.
                    list.Add(sms);
                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception(ReadToPendingSMSXml):", e.ToString());
            }
            return list;
        }

        /// <summary>
        /// UserId is always copied. The remaining fields stay null when their elements are empty.
        /// </summary>
        public List<FavouriteReportUsers> ReadToFavouriteReportUsersXml()
        {
            List<FavouriteReportUsers> list = new List<FavouriteReportUsers>();
            try
            {
                pathstr = getPath();
                // No separator is added here either, so the stored folder must end with one.
                // C:\Data\ gives C:\Data\FavouriteReportUsers.xml.
                FileNamePathstr = pathstr + "FavouriteReportUsers.xml";
                if (!File.Exists(FileNamePathstr))
                {
                    WriteToLog("ReadToFavouriteReportUsersXml()", "FavouriteReportUsers.xml does not exists at given path");
                    return list;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(FileNamePathstr);
                // Rows are FAVOURITEREPORTUSERS elements under DocumentElement, the layout that
                // insertXmlNodeFavouriteReportUsers writes.
                XmlNodeList xn = doc.SelectNodes("/DocumentElement/FAVOURITEREPORTUSERS");
                foreach (XmlNode node in xn)
                {
                    FavouriteReportUsers reportUser = new FavouriteReportUsers();

                    // Copied without the emptiness test, so a blank UserId comes back as an empty
                    // string while the other blank fields stay null.
                    reportUser.UserId = node.SelectSingleNode("UserId").InnerText;
                    if (node.SelectSingleNode("FavouriteId").InnerText != "")
                    {
                        reportUser.FavouriteId = node.SelectSingleNode("FavouriteId").InnerText;
                    }
                    if (node.SelectSingleNode("IsDashboard").InnerText != "")
                    {
                        reportUser.IsDashboard = node.SelectSingleNode("IsDashboard").InnerText;
                    }

                    if (node.SelectSingleNode("GraphType").InnerText != "")
                    {
                        reportUser.GraphType = node.SelectSingleNode("GraphType").InnerText;
                    }

                    if (node.SelectSingleNode("IsPreProcessed").InnerText != "")
                    {
                        reportUser.IsPreProcessed = node.SelectSingleNode("IsPreProcessed").InnerText;
                    }
                    if (node.SelectSingleNode("DisplayOrder").InnerText != "")
                    {
                        reportUser.DisplayOrder = node.SelectSingleNode("DisplayOrder").InnerText;
                    }


                    // Rows come back in file order. Inserts always append at the end, and updates
                    // change a row in place without moving it.
                    list.Add(reportUser);
                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception(ReadToFavouriteReportUsersXml):", e.ToString());
            }
            return list;
        }
        /// <summary>
        /// The existence check uses the storage folder from getPath, but the document is loaded
        /// from the Documents folder beside the executable. Both files must exist for any settings
        /// to be returned.
        /// </summary>
        public List<SmSSetting> ReadTosettings()
        {
            // The load path is taken from the running executable's folder, as in
            // ReadToPendingTelegram.
            string pathString = Process.GetCurrentProcess().MainModule.FileName;
            string path = System.IO.Path.GetDirectoryName(pathString);
            List<SmSSetting> list = new List<SmSSetting>();
            try
            {
                pathstr = getPath();
                FileNamePathstr = pathstr + "Settings.xml";
                if (!File.Exists(FileNamePathstr))
                {
                    WriteToLog("ReadTosettings()", "MailSent.xml does not exists at given path");
                    return list;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(path + "\\Documents\\Settings.xml");
                // The XPath selects the root element itself, and XML allows only one root. A valid
                // file therefore yields at most one settings object, and none unless the root is
                // named Setting.
                XmlNodeList xn = doc.SelectNodes("/Setting");


                foreach (XmlNode node in xn)
                {
                    SmSSetting objSetting = new SmSSetting();


                    // All seven children must be present. One missing child throws before
                    // list.Add, so the returned list stays empty.
                    if (node.SelectSingleNode("SUserName").InnerText != "")
                    {
                        objSetting.SUserName = node.SelectSingleNode("SUserName").InnerText;
                    }
                    if (node.SelectSingleNode("Url").InnerText != "")
                    {
                        objSetting.Url = node.SelectSingleNode("Url").InnerText;
                    }
                    if (node.SelectSingleNode("UrlPassword").InnerText != "")
                    {
                        objSetting.UrlPassword = node.SelectSingleNode("UrlPassword").InnerText;
                    }

                    if (node.SelectSingleNode("MsgSendReport").InnerText != "")
                    {
                        objSetting.MsgSendReport = node.SelectSingleNode("MsgSendReport").InnerText;
                    }


                    if (node.SelectSingleNode("SUserPassword").InnerText != "")
                    {
                        objSetting.SUserPassword = node.SelectSingleNode("SUserPassword").InnerText;
                    }


                    if (node.SelectSingleNode("UrlUserName").InnerText != "")
                    {
                        objSetting.UrlUserName = node.SelectSingleNode("UrlUserName").InnerText;
                    }


                    if (node.SelectSingleNode("Websites").InnerText != "")
                    {
                        objSetting.Websites = node.SelectSingleNode("Websites").InnerText;
                    }
                    list.Add(objSetting);

                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception(ReadTosettings):", e.ToString());
            }
            return list;
        }

        /// <summary>
        /// Overwrites only the fields of UpdateElement that are non-empty, so a null or empty
        /// property leaves the stored value as it was. Returns true only if at least one
        /// FAVOURITEREPORT with the same Id was found and saved.
        /// </summary>
        public bool updateXmlNodeFavouriteReport(string path, FavouriteReport UpdateElement)
        {
            // pathstr ends up as the full file path, and both Load and Save below use it, so the
            // record is written back to the same file it was read from.
            pathstr = getPath();
            pathstr += "FavouriteReport.xml";
            bool isSaved = false;
            // A missing file is logged and false is returned without creating anything. Unlike the
            // inserts, updates never create the file.
            if (File.Exists(pathstr))
            {



                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);


                    // The loop walks every record and does not stop at the first match.
                    XmlNodeList xn = doc.SelectNodes("/DocumentElement/FAVOURITEREPORT");

                    // The foreach casts each node to XmlElement. This XPath selects only elements,
                    // so the cast holds for files in the expected layout.
                    foreach (XmlElement node in xn)
                    {
                        // Ids are compared as exact strings, so "7" and "07" are treated as
                        // different records.
                        if (node.SelectSingleNode("Id").InnerText == UpdateElement.Id)
                        {
                            // Writing Id back leaves it unchanged, because it already equals
                            // UpdateElement.Id at this point.
                            node.SelectSingleNode("Id").InnerText = UpdateElement.Id;
                            // A null or empty property means keep the stored value, so this method
                            // cannot set a field to empty, apart from the StartEndTime case below.
                            // For example, with ControlId null and ReportTitle "Sales", only
                            // ReportTitle changes.
                            if (!String.IsNullOrEmpty(UpdateElement.ControlId))
                                node.SelectSingleNode("ControlId").InnerText = UpdateElement.ControlId;
                            if (!String.IsNullOrEmpty(UpdateElement.UserId))
                                node.SelectSingleNode("UserId").InnerText = UpdateElement.UserId;
                            if (!String.IsNullOrEmpty(UpdateElement.ReportTitle))
                                node.SelectSingleNode("ReportTitle").InnerText = UpdateElement.ReportTitle;
                            if (!String.IsNullOrEmpty(UpdateElement.Criteria))
                                node.SelectSingleNode("Criteria").InnerText = UpdateElement.Criteria;
                            if (!String.IsNullOrEmpty(UpdateElement.Format))
                                node.SelectSingleNode("Format").InnerText = UpdateElement.Format;
                            if (!String.IsNullOrEmpty(UpdateElement.Action))
                                node.SelectSingleNode("Action").InnerText = UpdateElement.Action;
                            if (!String.IsNullOrEmpty(UpdateElement.Frequency))
                                node.SelectSingleNode("Frequency").InnerText = UpdateElement.Frequency;
                            if (!String.IsNullOrEmpty(UpdateElement.ExecutedOn))
                                node.SelectSingleNode("ExecutedOn").InnerText = UpdateElement.ExecutedOn;
                            // The property ExecutePerUser is written to the Executeperuser
                            // element, the spelling the reader and inserter use.
                            if (!String.IsNullOrEmpty(UpdateElement.ExecutePerUser))
                                node.SelectSingleNode("Executeperuser").InnerText = UpdateElement.ExecutePerUser;
                            if (!String.IsNullOrEmpty(UpdateElement.IsCompanyDashboard))
                                node.SelectSingleNode("IsCompanyDashboard").InnerText = UpdateElement.IsCompanyDashboard;
                            if (!String.IsNullOrEmpty(UpdateElement.SendMailAs))
                                node.SelectSingleNode("SendMailAs").InnerText = UpdateElement.SendMailAs;
                            if (!String.IsNullOrEmpty(UpdateElement.DayFrequency))
                                node.SelectSingleNode("DayFrequency").InnerText = UpdateElement.DayFrequency;
                            if (!String.IsNullOrEmpty(UpdateElement.SendAt))
                                node.SelectSingleNode("SendAt").InnerText = UpdateElement.SendAt;
                            if (!String.IsNullOrEmpty(UpdateElement.TimeFrequency))
                                node.SelectSingleNode("TimeFrequency").InnerText = UpdateElement.TimeFrequency;
                            // StartEndTime depends on SendAt. When SendAt is "0", StartEndTime is
                            // always written, even if empty, which clears it. For any other
                            // SendAt, an empty StartEndTime leaves the stored value alone.
                            if (!String.IsNullOrEmpty(UpdateElement.SendAt))
                            {
                                // Convert.ToInt32 throws for a non-numeric SendAt such as "08:30".
                                // The catch then logs it and nothing is saved for this record.
                                if (Convert.ToInt32(UpdateElement.SendAt) == 0)
                                {
                                    // With SendAt "0" and StartEndTime null or empty, the element
                                    // ends up with empty text, clearing any stored range.
                                    node.SelectSingleNode("StartEndTime").InnerText = UpdateElement.StartEndTime;
                                }
                                else
                                {
                                    if (!String.IsNullOrEmpty(UpdateElement.StartEndTime))
                                        node.SelectSingleNode("StartEndTime").InnerText = UpdateElement.StartEndTime;
                                }

                            }
                            if (!String.IsNullOrEmpty(UpdateElement.CriteriaControlValue))
                                node.SelectSingleNode("CriteriaControlValue").InnerText = UpdateElement.CriteriaControlValue;
                            // The file is saved inside the loop. With duplicate Ids, every
                            // matching record is updated and the file is written once per match.
                            doc.Save(pathstr);
                            // Once set, isSaved stays true even if a later duplicate match throws
                            // in the SendAt conversion. By then the earlier match has already been
                            // saved to the file.
                            isSaved = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteToLog("Exception(updateXmlNodeFavouriteReport()):", e.ToString());
                }
            }
            else
            {
                WriteToLog("updateXmlNodeFavouriteReport()", "FavouriteReport.xml does not exists at given path");
            }
            return isSaved;
        }
        /// <summary>
        /// Returns true only if a matching node was found and saved. Nothing is written when no
        /// node matches.
        /// </summary>
        public bool UpdateXmlNodeFavouriteReportUsers(string path, FavouriteReportUsers UpdateElement)
        {
            // The file is always FavouriteReportUsers.xml in the storage folder, with no separator
            // added before the name.
            pathstr = getPath();
            pathstr += "FavouriteReportUsers.xml";
            bool isSaved = false;
            if (File.Exists(pathstr))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    XmlNodeList xn = doc.SelectNodes("/DocumentElement/FAVOURITEREPORTUSERS");
                    foreach (XmlElement node in xn)
                    {
                        // Matches on FavouriteId text alone, with UserId not part of the test.
                        // With two rows for favourite "5", one per user, both are overwritten, and
                        // both end up with UpdateElement.UserId.
                        if (node.SelectSingleNode("FavouriteId").InnerText == UpdateElement.FavouriteId)
                        {

                            // Every field is overwritten, unlike updateXmlNodeFavouriteReport. A
                            // null property therefore empties its element, which the reader then
                            // returns as null, or as an empty string for UserId.
                            node.SelectSingleNode("FavouriteId").InnerText = UpdateElement.FavouriteId;
                            node.SelectSingleNode("UserId").InnerText = UpdateElement.UserId;
                            node.SelectSingleNode("IsDashboard").InnerText = UpdateElement.IsDashboard;
                            node.SelectSingleNode("GraphType").InnerText = UpdateElement.GraphType;
                            node.SelectSingleNode("IsPreProcessed").InnerText = UpdateElement.IsPreProcessed;
                            node.SelectSingleNode("DisplayOrder").InnerText = UpdateElement.DisplayOrder;


                            // The file is saved once for each matching row, so the last save holds
                            // all changes.
                            doc.Save(pathstr);
                            isSaved = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteToLog("Exception(UpdateXmlNodeFavouriteReportUsers()):", e.ToString());
                }
            }
            else
            {
                WriteToLog("UpdateXmlNodeFavouriteReportUsers()", "FavouriteReportUsers.xml does not exists at given path");
            }
            return isSaved;
        }

        /// <summary>
        /// Unlike the favourite-report update, every field is overwritten. Null properties become
        /// empty elements.
        /// </summary>
        public bool updateXmlNodePendingMai(string path, PenddingXml UpdateElement)
        {
            pathstr = getPath();
            pathstr += @"\PendingMail\PendingMail.xml";
            bool isSaved = false;
            if (File.Exists(pathstr))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    // Uses the same DocumentElement/Mail layout that ReadToPendingMailXml and
                    // insertXmlNodePendingMail use.
                    XmlNodeList xn = doc.SelectNodes("/DocumentElement/Mail");
                    foreach (XmlElement node in xn)
                    {
                        // Matches on the ID text exactly. If no record has that ID, nothing is
                        // saved and false is returned.
                        if (node.SelectSingleNode("ID").InnerText == UpdateElement.ID)
                        {
                            node.SelectSingleNode("ID").InnerText = UpdateElement.ID;
                            node.SelectSingleNode("ScheduledDateTime").InnerText = UpdateElement.ScheduledDateTime;
                            // The sender comes from MailForm and is written to the MailFrom
                            // element, the reverse of the reader's mapping.
                            node.SelectSingleNode("MailFrom").InnerText = UpdateElement.MailForm;
                            node.SelectSingleNode("MailTo").InnerText = UpdateElement.MailTo;
                            node.SelectSingleNode("MailCC").InnerText = UpdateElement.MailCC;
                            node.SelectSingleNode("MailBCC").InnerText = UpdateElement.MailBCC;
                            node.SelectSingleNode("MailBodyFormat").InnerText = UpdateElement.MailBodyFormat;
                            node.SelectSingleNode("MailImportance").InnerText = UpdateElement.MailImportance;
                            node.SelectSingleNode("MailSubjet").InnerText = UpdateElement.MailSubjet;
                            node.SelectSingleNode("MailBody").InnerText = UpdateElement.MailBody;
                            node.SelectSingleNode("MailAs").InnerText = UpdateElement.MailAs;
                            node.SelectSingleNode("MailAttachmentsPath").InnerText = UpdateElement.MailAttachmentsPath;
                            node.SelectSingleNode("SentOn").InnerText = UpdateElement.SentOn;
                            node.SelectSingleNode("ZipAttachement").InnerText = UpdateElement.ZipAttachement;

                            // Saved inside the loop, once per record with the matching ID. Several
                            // records sharing an ID all receive the same values.
                            doc.Save(pathstr);
                            isSaved = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteToLog("Exception(updateXmlNodePendingMai()):", e.ToString());
                }
            }
            else
            {
                WriteToLog("updateXmlNodePendingMai()", "PenddingXml.xml does not exists at given path");
            }
            return isSaved;
        }


        /// <summary>
        /// path is a bare file name without extension, resolved under the Documents folder next to
        /// the running executable. For example, "PendingTelegram" becomes &lt;exe
        /// folder&gt;\Documents\PendingTelegram.xml.
        /// </summary>
        public bool updateTELEXmlNode(string path, PenddingTelegram createelement)
        {

            string pathString = Process.GetCurrentProcess().MainModule.FileName;
            string pathtele = System.IO.Path.GetDirectoryName(pathString);
            path = pathtele + "\\Documents\\" + path + ".xml";
            bool isSaved = false;
            // There is no existence check here. A missing file makes Load throw, which is logged,
            // and false is returned.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                // The double-slash XPath finds TELEGRAM elements at any depth below a
                // PendingTelegram element anywhere in the document. For files written by
                // insertteleXmlNode this selects the same nodes as the reader's absolute path.
                XmlNodeList xn = doc.SelectNodes("//PendingTelegram//TELEGRAM");
                foreach (XmlElement node in xn)
                {
                    // Exact text match. A null TelegramID never matches, because element text is
                    // never null, so a record with an empty id can only be updated by passing an
                    // empty string.
                    if (node.SelectSingleNode("TelegramID").InnerText == createelement.TelegramID)
                    {
                        node.SelectSingleNode("TelegramID").InnerText = createelement.TelegramID;
                        node.SelectSingleNode("MOBILE").InnerText = createelement.MOBILE;
                        node.SelectSingleNode("MESSAGE").InnerText = createelement.MESSAGE;
                        node.SelectSingleNode("FLAG").InnerText = createelement.FLAG;
                        node.SelectSingleNode("DATE").InnerText = createelement.DATE;
                        node.SelectSingleNode("SCHEDULERDATE").InnerText = createelement.SCHEDULERDATE;
                        node.SelectSingleNode("PENDINGFLAG").InnerText = createelement.PENDINGFLAG;
                        node.SelectSingleNode("EXPIRYDATE").InnerText = createelement.EXPIRYDATE;
                        node.SelectSingleNode("TOKENID").InnerText = createelement.TOKENID;
                        node.SelectSingleNode("CHATID").InnerText = createelement.CHATID;
                        // Saved once per matching record. isSaved becomes true on the first save.
                        doc.Save(path);
                        isSaved = true;
                    }
                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception (updateTeleXmlNode):", e.ToString());
            }
            return isSaved;
        }

        /// <summary>
        /// Overwrites every SMS field of the record with matching SMSID. Null properties are
        /// written as empty text.
        /// </summary>
        public bool updateXmlNodePendingSMS(string path, PenddingSMSXml UpdateElement)
        {
            pathstr = getPath();
            // Builds the same PendingSMS.xml path as ReadToPendingSMSXml, so an update reaches the
            // file the reader loads.
            pathstr += @"\PendingSMS.xml";
            bool isSaved = false;
            if (File.Exists(pathstr))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);

                    XmlNodeList xn = doc.SelectNodes("/PendingSMS/SMS");

                    foreach (XmlElement node in xn)
                    {
                        // Exact text match on SMSID. Every record sharing that SMSID is
                        // overwritten with the same values.
                        if (node.SelectSingleNode("SMSID").InnerText == UpdateElement.SMSID)
                        {
                            node.SelectSingleNode("SMSID").InnerText = UpdateElement.SMSID;
                            node.SelectSingleNode("MOBILE").InnerText = UpdateElement.MOBILE;
                            node.SelectSingleNode("MSG").InnerText = UpdateElement.MSG;
                            node.SelectSingleNode("FLAG").InnerText = UpdateElement.FLAG;
                            node.SelectSingleNode("DATE").InnerText = UpdateElement.DATE;
                            node.SelectSingleNode("SCHEDULERDATE").InnerText = UpdateElement.SCHEDULERDATE;
                            node.SelectSingleNode("PENDINGFLAG").InnerText = UpdateElement.PENDINGFLAG;
                            node.SelectSingleNode("EXPIRYDATE").InnerText = UpdateElement.EXPIRYDATE;


                            // The file is written once per match. When no record matches it is not
                            // written at all.
                            doc.Save(pathstr);
                            isSaved = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteToLog("Exception(updateXmlNodePendingSMS()):", e.ToString());
                }
            }
            else
            {
                WriteToLog("updateXmlNodePendingSMS()", "PenddingSMS.xml does not exists at given path");
            }
            return isSaved;
        }


        /// <summary>
        /// Overwrites every field of the Mail record with matching ID, including null properties as
        /// empty text.
        /// </summary>
        public bool updateXmlNodeMailSent(string path, MailSent UpdateElement)
        {
            pathstr = getPath();
            pathstr += @"MailSent.xml";
            bool isSaved = false;
            if (File.Exists(pathstr))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    // Descendant XPath: finds Mail elements at any depth below any MailSent
                    // element, which for files from insertXmlNodeMailSent is the root's direct
                    // children.
                    XmlNodeList xn = doc.SelectNodes("//MailSent//Mail");
                    foreach (XmlElement node in xn)
                    {
                        if (node.SelectSingleNode("ID").InnerText == UpdateElement.ID)
                        {
                            node.SelectSingleNode("ID").InnerText = UpdateElement.ID;
                            node.SelectSingleNode("ScheduledDateTime").InnerText = UpdateElement.ScheduledDateTime;
                            // MailFor supplies the MailFrom element, mirroring the mapping in
                            // ReadToMailSentXml.
                            node.SelectSingleNode("MailFrom").InnerText = UpdateElement.MailFor;
                            node.SelectSingleNode("MailTo").InnerText = UpdateElement.MailTo;
                            node.SelectSingleNode("MailCC").InnerText = UpdateElement.MailCC;
                            node.SelectSingleNode("MailBCC").InnerText = UpdateElement.MailBCC;
                            node.SelectSingleNode("MailBodyFormat").InnerText = UpdateElement.MailBodyFormat;
                            node.SelectSingleNode("MailImportance").InnerText = UpdateElement.MailImportance;
                            node.SelectSingleNode("MailSubjet").InnerText = UpdateElement.MailSubjet;
                            node.SelectSingleNode("MailBody").InnerText = UpdateElement.MailBody;
                            node.SelectSingleNode("MailAs").InnerText = UpdateElement.MailAs;
                            node.SelectSingleNode("MailAttachmentsPath").InnerText = UpdateElement.MailAttachmentsPath;
                            node.SelectSingleNode("SentOn").InnerText = UpdateElement.SentOn;
                            node.SelectSingleNode("ZipAttachement").InnerText = UpdateElement.ZipAttachement;

                            // Saved once per record whose ID matches. A missing child element in a
                            // matching record throws and stops the loop before its save.
                            doc.Save(pathstr);
                            isSaved = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteToLog("Exception(updateXmlNodePendingMai()):", e.ToString());
                }
            }
            else
            {
                WriteToLog("updateXmlNodeMailSent()", "MailSent.xml does not exists at given path");
            }
            return isSaved;
        }



        /// <summary>
        /// Appends a FAVOURITEREPORT record, creating the file with an empty root first if needed.
        /// No check is made for an existing record with the same Id.
        /// </summary>
        public bool insertXmlNodeFavouriteReport(string path, FavouriteReport createelement)
        {
            bool isSaved = false;
            try
            {
                // The path is resolved inside the try. A failed folder lookup still yields
                // FavouriteReport.xml relative to the working directory, and the record is written
                // there.
                pathstr = getPath();
                pathstr += "FavouriteReport.xml";
                if (!File.Exists(pathstr))
                {
                    // The new file gets the root element DocumentElement, which the reads select. The
                    // record is then appended as a child of that root.
                    CreateXMLfile(pathstr, "DocumentElement");
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    // CreateNode with a null namespace makes an unqualified FAVOURITEREPORT
                    // element, which is what the readers' XPath matches.
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "FAVOURITEREPORT", null);


                    // All seventeen children are created even when their values are null, so a
                    // later read never finds one missing. A null is stored as empty text, which
                    // the reader turns back into null, or into an empty string for
                    // CriteriaControlValue.
                    XmlNode newelement = doc.CreateElement("Id");
                    newelement.InnerText = createelement.Id;

                    XmlNode newelement2 = doc.CreateElement("ControlId");
                    newelement2.InnerText = createelement.ControlId;

                    XmlNode newelement3 = doc.CreateElement("UserId");
                    newelement3.InnerText = createelement.UserId;

                    XmlNode newelement4 = doc.CreateElement("ReportTitle");
                    newelement4.InnerText = createelement.ReportTitle;

                    XmlNode newelement5 = doc.CreateElement("Criteria");
                    newelement5.InnerText = createelement.Criteria;

                    XmlNode newelement6 = doc.CreateElement("Format");
                    newelement6.InnerText = createelement.Format;

                    XmlNode newelement7 = doc.CreateElement("Action");
                    newelement7.InnerText = createelement.Action;

                    XmlNode newelement8 = doc.CreateElement("Frequency");
                    newelement8.InnerText = createelement.Frequency;

                    XmlNode newelement9 = doc.CreateElement("ExecutedOn");
                    newelement9.InnerText = createelement.ExecutedOn;

                    // The Executeperuser spelling must stay identical to the one the reader and
                    // updater look up.
                    XmlNode newelement10 = doc.CreateElement("Executeperuser");
                    newelement10.InnerText = createelement.ExecutePerUser;

                    XmlNode newelement11 = doc.CreateElement("IsCompanyDashboard");
                    newelement11.InnerText = createelement.IsCompanyDashboard;

                    XmlNode newelement12 = doc.CreateElement("SendMailAs");
                    newelement12.InnerText = createelement.SendMailAs;

                    XmlNode newelement13 = doc.CreateElement("DayFrequency");
                    newelement13.InnerText = createelement.DayFrequency;

                    XmlNode newelement14 = doc.CreateElement("SendAt");
                    newelement14.InnerText = createelement.SendAt;

                    XmlNode newelement15 = doc.CreateElement("TimeFrequency");
                    newelement15.InnerText = createelement.TimeFrequency;


                    XmlNode newelement16 = doc.CreateElement("StartEndTime");
                    newelement16.InnerText = createelement.StartEndTime;

                    XmlNode newelement17 = doc.CreateElement("CriteriaControlValue");
                    newelement17.InnerText = createelement.CriteriaControlValue;

                    // The children are appended in a fixed order. The readers look children up by
                    // name, so the order matters only to anything that reads the file
                    // positionally.
                    newel.AppendChild(newelement);
                    newel.AppendChild(newelement2);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);
                    newel.AppendChild(newelement8);
                    newel.AppendChild(newelement9);
                    newel.AppendChild(newelement10);
                    newel.AppendChild(newelement11);
                    newel.AppendChild(newelement12);
                    newel.AppendChild(newelement13);
                    newel.AppendChild(newelement14);
                    newel.AppendChild(newelement15);
                    newel.AppendChild(newelement16);
                    newel.AppendChild(newelement17);



                    // Appended as the last child of the root, so records stay in insertion order.
                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
                else
                {
                    // The existing-file branch repeats the record construction, and only the
                    // file-creation step differs. A new field must be added to both branches.
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "FAVOURITEREPORT", null);


                    XmlNode newelement = doc.CreateElement("Id");
                    newelement.InnerText = createelement.Id;

                    XmlNode newelement2 = doc.CreateElement("ControlId");
                    newelement2.InnerText = createelement.ControlId;

                    XmlNode newelement3 = doc.CreateElement("UserId");
                    newelement3.InnerText = createelement.UserId;

                    XmlNode newelement4 = doc.CreateElement("ReportTitle");
                    newelement4.InnerText = createelement.ReportTitle;

                    XmlNode newelement5 = doc.CreateElement("Criteria");
                    newelement5.InnerText = createelement.Criteria;

                    XmlNode newelement6 = doc.CreateElement("Format");
                    newelement6.InnerText = createelement.Format;

                    XmlNode newelement7 = doc.CreateElement("Action");
                    newelement7.InnerText = createelement.Action;

                    XmlNode newelement8 = doc.CreateElement("Frequency");
                    newelement8.InnerText = createelement.Frequency;

                    XmlNode newelement9 = doc.CreateElement("ExecutedOn");
                    newelement9.InnerText = createelement.ExecutedOn;

                    XmlNode newelement10 = doc.CreateElement("Executeperuser");
                    newelement10.InnerText = createelement.ExecutePerUser;

                    XmlNode newelement11 = doc.CreateElement("IsCompanyDashboard");
                    newelement11.InnerText = createelement.IsCompanyDashboard;

                    XmlNode newelement12 = doc.CreateElement("SendMailAs");
                    newelement12.InnerText = createelement.SendMailAs;

                    XmlNode newelement13 = doc.CreateElement("DayFrequency");
                    newelement13.InnerText = createelement.DayFrequency;

                    XmlNode newelement14 = doc.CreateElement("SendAt");
                    newelement14.InnerText = createelement.SendAt;

                    XmlNode newelement15 = doc.CreateElement("TimeFrequency");
                    newelement15.InnerText = createelement.TimeFrequency;

                    XmlNode newelement16 = doc.CreateElement("StartEndTime");
                    newelement16.InnerText = createelement.StartEndTime;

                    XmlNode newelement17 = doc.CreateElement("CriteriaControlValue");
                    newelement17.InnerText = createelement.CriteriaControlValue;

                    newel.AppendChild(newelement);
                    newel.AppendChild(newelement2);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);
                    newel.AppendChild(newelement8);
                    newel.AppendChild(newelement9);
                    newel.AppendChild(newelement10);
                    newel.AppendChild(newelement11);
                    newel.AppendChild(newelement12);
                    newel.AppendChild(newelement13);
                    newel.AppendChild(newelement14);
                    newel.AppendChild(newelement15);
                    newel.AppendChild(newelement16);
                    newel.AppendChild(newelement17);




                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception(insertXmlNodeFavouriteReport()):", e.ToString());
            }
            return isSaved;
        }

        /// <summary>
        /// Appends a FAVOURITEREPORTUSERS record, creating the file first if needed. Duplicates are
        /// not checked.
        /// </summary>
        public bool insertXmlNodeFavouriteReportUsers(string path, FavouriteReportUsers CreateElement)
        {
            bool isSaved = false;
            try
            {
                pathstr = getPath();
                // No separator is added before the file name, as in the FavouriteReportUsers
                // reader.
                pathstr += "FavouriteReportUsers.xml";
                if (!File.Exists(pathstr))
                {
                    // A new file gets a DocumentElement root, the root under which the reader and
                    // updater select rows.
                    CreateXMLfile(pathstr, "DocumentElement");
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    // Creates an unqualified FAVOURITEREPORTUSERS element to hold the new row's
                    // six children.
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "FAVOURITEREPORTUSERS", null);

                    // All six children are written even when null. Empty ones read back as null,
                    // except UserId, which reads back as an empty string.
                    XmlNode newel1 = doc.CreateElement("FavouriteId");
                    newel1.InnerText = CreateElement.FavouriteId;

                    XmlNode newelement3 = doc.CreateElement("UserId");
                    newelement3.InnerText = CreateElement.UserId;

                    XmlNode newelement4 = doc.CreateElement("IsDashboard");
                    newelement4.InnerText = CreateElement.IsDashboard;

                    XmlNode newelement5 = doc.CreateElement("GraphType");
                    newelement5.InnerText = CreateElement.GraphType;

                    XmlNode newelement6 = doc.CreateElement("IsPreProcessed");
                    newelement6.InnerText = CreateElement.IsPreProcessed;

                    XmlNode newelement7 = doc.CreateElement("DisplayOrder");
                    newelement7.InnerText = CreateElement.DisplayOrder;



                    newel.AppendChild(newel1);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);

                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
                else
                {
                    // Builds the same six children in the same order as the new-file branch. Keep
                    // the two branches aligned when fields change.
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "FAVOURITEREPORTUSERS", null);

                    XmlNode newel1 = doc.CreateElement("FavouriteId");
                    newel1.InnerText = CreateElement.FavouriteId;

                    XmlNode newelement3 = doc.CreateElement("UserId");
                    newelement3.InnerText = CreateElement.UserId;

                    XmlNode newelement4 = doc.CreateElement("IsDashboard");
                    newelement4.InnerText = CreateElement.IsDashboard;

                    XmlNode newelement5 = doc.CreateElement("GraphType");
                    newelement5.InnerText = CreateElement.GraphType;

                    XmlNode newelement6 = doc.CreateElement("IsPreProcessed");
                    newelement6.InnerText = CreateElement.IsPreProcessed;

                    XmlNode newelement7 = doc.CreateElement("DisplayOrder");
                    newelement7.InnerText = CreateElement.DisplayOrder;

                    newel.AppendChild(newel1);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);

                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception(insertXmlNodeFavouriteReportUsers()):", e.ToString());
            }
            return isSaved;
        }

        /// <summary>
        /// Appends a Mail record to MailSent.xml, creating the file with a MailSent root if it does
        /// not exist. IDs are not checked for duplicates.
        /// </summary>
        public bool insertXmlNodeMailSent(string path, MailSent createelement)
        {
            bool isSaved = false;
            try
            {
                pathstr = getPath();
                pathstr += "MailSent.xml";
                if (!File.Exists(pathstr))
                {
                    // A new file's root is MailSent, the name required by the reader's
                    // /MailSent/Mail path and by the updater's //MailSent//Mail.
                    CreateXMLfile(pathstr, "MailSent");
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "Mail", null);


                    XmlNode newelement = doc.CreateElement("ID");
                    newelement.InnerText = createelement.ID;

                    XmlNode newelement2 = doc.CreateElement("ScheduledDateTime");
                    newelement2.InnerText = createelement.ScheduledDateTime;

                    // The MailFor property is written to the MailFrom element.
                    XmlNode newelement3 = doc.CreateElement("MailFrom");
                    newelement3.InnerText = createelement.MailFor;

                    XmlNode newelement4 = doc.CreateElement("MailTo");
                    newelement4.InnerText = createelement.MailTo;

                    XmlNode newelement5 = doc.CreateElement("MailCC");
                    newelement5.InnerText = createelement.MailCC;

                    XmlNode newelement6 = doc.CreateElement("MailBCC");
                    newelement6.InnerText = createelement.MailBCC;

                    XmlNode newelement7 = doc.CreateElement("MailBodyFormat");
                    newelement7.InnerText = createelement.MailBodyFormat;

                    XmlNode newelement8 = doc.CreateElement("MailImportance");
                    newelement8.InnerText = createelement.MailImportance;

                    XmlNode newelement9 = doc.CreateElement("MailSubjet");
                    newelement9.InnerText = createelement.MailSubjet;

                    XmlNode newelement10 = doc.CreateElement("MailBody");
                    newelement10.InnerText = createelement.MailBody;

                    XmlNode newelement11 = doc.CreateElement("MailAs");
                    newelement11.InnerText = createelement.MailAs;

                    XmlNode newelement12 = doc.CreateElement("MailAttachmentsPath");
                    newelement12.InnerText = createelement.MailAttachmentsPath;

                    XmlNode newelement13 = doc.CreateElement("SentOn");
                    newelement13.InnerText = createelement.SentOn;

                    XmlNode newelement14 = doc.CreateElement("ZipAttachement");
                    newelement14.InnerText = createelement.ZipAttachement;



                    newel.AppendChild(newelement);
                    newel.AppendChild(newelement2);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);
                    newel.AppendChild(newelement8);
                    newel.AppendChild(newelement9);
                    newel.AppendChild(newelement10);
                    newel.AppendChild(newelement11);
                    newel.AppendChild(newelement12);
                    newel.AppendChild(newelement13);
                    newel.AppendChild(newelement14);

                    // The record is appended after the existing Mail records, so the file keeps
                    // them in insertion order.
                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
                else
                {
                    // The existing-file branch builds the same fourteen children as the new-file
                    // branch.
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "Mail", null);


                    XmlNode newelement = doc.CreateElement("ID");
                    newelement.InnerText = createelement.ID;

                    XmlNode newelement2 = doc.CreateElement("ScheduledDateTime");
                    newelement2.InnerText = createelement.ScheduledDateTime;

                    XmlNode newelement3 = doc.CreateElement("MailFrom");
                    newelement3.InnerText = createelement.MailFor;

                    XmlNode newelement4 = doc.CreateElement("MailTo");
                    newelement4.InnerText = createelement.MailTo;

                    XmlNode newelement5 = doc.CreateElement("MailCC");
                    newelement5.InnerText = createelement.MailCC;

                    XmlNode newelement6 = doc.CreateElement("MailBCC");
                    newelement6.InnerText = createelement.MailBCC;

                    XmlNode newelement7 = doc.CreateElement("MailBodyFormat");
                    newelement7.InnerText = createelement.MailBodyFormat;

                    XmlNode newelement8 = doc.CreateElement("MailImportance");
                    newelement8.InnerText = createelement.MailImportance;

                    XmlNode newelement9 = doc.CreateElement("MailSubjet");
                    newelement9.InnerText = createelement.MailSubjet;

                    XmlNode newelement10 = doc.CreateElement("MailBody");
                    newelement10.InnerText = createelement.MailBody;

                    XmlNode newelement11 = doc.CreateElement("MailAs");
                    newelement11.InnerText = createelement.MailAs;

                    XmlNode newelement12 = doc.CreateElement("MailAttachmentsPath");
                    newelement12.InnerText = createelement.MailAttachmentsPath;

                    XmlNode newelement13 = doc.CreateElement("SentOn");
                    newelement13.InnerText = createelement.SentOn;

                    XmlNode newelement14 = doc.CreateElement("ZipAttachement");
                    newelement14.InnerText = createelement.ZipAttachement;

                    newel.AppendChild(newelement);
                    newel.AppendChild(newelement2);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);
                    newel.AppendChild(newelement8);
                    newel.AppendChild(newelement9);
                    newel.AppendChild(newelement10);
                    newel.AppendChild(newelement11);
                    newel.AppendChild(newelement12);
                    newel.AppendChild(newelement13);
                    newel.AppendChild(newelement14);


                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception(insertXmlNodeMailSent()):", e.ToString());
            }
            return isSaved;
        }

        /// <summary>
        /// When path is null or empty, the storage folder from getPath is used. Otherwise path is
        /// treated as the folder and must end with a separator, because
        /// "PendingMail\PendingMail.xml" is appended with no separator in front.
        /// </summary>
        public bool insertXmlNodePendingMail(string path, PendingMailXML createelement)
        {
            bool isSaved = false;
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    pathstr = getPath();
                    // In this branch a backslash goes before PendingMail, so a stored folder of
                    // C:\Data gives C:\Data\PendingMail\PendingMail.xml.
                    pathstr += @"\PendingMail\PendingMail.xml";
                }
                else
                {
                    // For example, path C:\Queue\ gives C:\Queue\PendingMail\PendingMail.xml.
                    pathstr = path + @"PendingMail\PendingMail.xml";
                }
                if (!File.Exists(pathstr))
                {


                    // The PendingMail subfolder must already exist. If it does not, CreateXMLfile
                    // logs the failure and the Load below throws, which is logged again, and false
                    // is returned.
                    CreateXMLfile(pathstr, "DocumentElement");
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    // Each record is a Mail element with fourteen children, the layout that
                    // ReadToPendingMailXml reads.
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "Mail", null);
                    XmlNode newelement = doc.CreateElement("ID");
                    newelement.InnerText = createelement.ID;

                    XmlNode newelement2 = doc.CreateElement("ScheduledDateTime");
                    newelement2.InnerText = createelement.ScheduledDateTime;

                    XmlNode newelement3 = doc.CreateElement("MailFrom");
                    // PendingMailXML exposes MailFrom directly, so the property name and the
                    // element name are the same here.
                    newelement3.InnerText = createelement.MailFrom;

                    XmlNode newelement4 = doc.CreateElement("MailTo");
                    newelement4.InnerText = createelement.MailTo;

                    XmlNode newelement5 = doc.CreateElement("MailCC");
                    newelement5.InnerText = createelement.MailCC;

                    XmlNode newelement6 = doc.CreateElement("MailBCC");
                    newelement6.InnerText = createelement.MailBCC;

                    XmlNode newelement7 = doc.CreateElement("MailBodyFormat");
                    newelement7.InnerText = createelement.MailBodyFormat;

                    XmlNode newelement8 = doc.CreateElement("MailImportance");
                    newelement8.InnerText = createelement.MailImportance;

                    XmlNode newelement9 = doc.CreateElement("MailSubjet");
                    newelement9.InnerText = createelement.MailSubjet;

                    XmlNode newelement10 = doc.CreateElement("MailBody");
                    newelement10.InnerText = createelement.MailBody;

                    XmlNode newelement11 = doc.CreateElement("MailAs");
                    newelement11.InnerText = createelement.MailAs;

                    XmlNode newelement12 = doc.CreateElement("MailAttachmentsPath");
                    newelement12.InnerText = createelement.MailAttachmentsPath;

                    XmlNode newelement13 = doc.CreateElement("SentOn");
                    newelement13.InnerText = createelement.SentOn;

                    XmlNode newelement14 = doc.CreateElement("ZipAttachement");
                    newelement14.InnerText = createelement.ZipAttachement;



                    newel.AppendChild(newelement);
                    newel.AppendChild(newelement2);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);
                    newel.AppendChild(newelement8);
                    newel.AppendChild(newelement9);
                    newel.AppendChild(newelement10);
                    newel.AppendChild(newelement11);
                    newel.AppendChild(newelement12);
                    newel.AppendChild(newelement13);
                    newel.AppendChild(newelement14);




                    // Appended as the last child of the DocumentElement root created just above.
                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
                else
                {
                    // The existing-file branch appends the same fourteen-child Mail record to the
                    // loaded root.
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "Mail", null);
                    XmlNode newelement = doc.CreateElement("ID");
                    newelement.InnerText = createelement.ID;

                    XmlNode newelement2 = doc.CreateElement("ScheduledDateTime");
                    newelement2.InnerText = createelement.ScheduledDateTime;

                    XmlNode newelement3 = doc.CreateElement("MailFrom");
                    newelement3.InnerText = createelement.MailFrom;

                    XmlNode newelement4 = doc.CreateElement("MailTo");
                    newelement4.InnerText = createelement.MailTo;

                    XmlNode newelement5 = doc.CreateElement("MailCC");
                    newelement5.InnerText = createelement.MailCC;

                    XmlNode newelement6 = doc.CreateElement("MailBCC");
                    newelement6.InnerText = createelement.MailBCC;

                    XmlNode newelement7 = doc.CreateElement("MailBodyFormat");
                    newelement7.InnerText = createelement.MailBodyFormat;

                    XmlNode newelement8 = doc.CreateElement("MailImportance");
                    newelement8.InnerText = createelement.MailImportance;

                    XmlNode newelement9 = doc.CreateElement("MailSubjet");
                    newelement9.InnerText = createelement.MailSubjet;

                    XmlNode newelement10 = doc.CreateElement("MailBody");
                    newelement10.InnerText = createelement.MailBody;

                    XmlNode newelement11 = doc.CreateElement("MailAs");
                    newelement11.InnerText = createelement.MailAs;

                    XmlNode newelement12 = doc.CreateElement("MailAttachmentsPath");
                    newelement12.InnerText = createelement.MailAttachmentsPath;

                    XmlNode newelement13 = doc.CreateElement("SentOn");
                    newelement13.InnerText = createelement.SentOn;

                    XmlNode newelement14 = doc.CreateElement("ZipAttachement");
                    newelement14.InnerText = createelement.ZipAttachement;

                    newel.AppendChild(newelement);
                    newel.AppendChild(newelement2);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);
                    newel.AppendChild(newelement8);
                    newel.AppendChild(newelement9);
                    newel.AppendChild(newelement10);
                    newel.AppendChild(newelement11);
                    newel.AppendChild(newelement12);
                    newel.AppendChild(newelement13);
                    newel.AppendChild(newelement14);



                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception(insertXmlNodePendingMai()):", e.ToString());
            }
            return isSaved;
        }


        /// <summary>
        /// When path is null or empty, the storage folder from getPath is used. Otherwise the file
        /// PendingTelegram.xml is placed directly inside path.
        /// </summary>
        public bool insertteleXmlNode(string path, PenddingTelegram createelement)
        {
            bool isSaved = false;
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    pathstr = getPath();
                    // With the storage folder C:\Data this gives C:\Data\PendingTelegram.xml. For
                    // ReadToPendingTelegram to see the record, the folder must be the Documents
                    // folder beside the executable, because that is where it reads.
                    pathstr += @"\PendingTelegram.xml";
                }
                else
                {
                    // path is used as the folder, and a backslash is added before the file name.
                    // C:\App\Documents gives C:\App\Documents\PendingTelegram.xml.
                    pathstr = path + @"\PendingTelegram.xml";
                }
                if (!File.Exists(pathstr))
                {
                    // A new file gets a PendingTelegram root, the root that the reader, updater
                    // and deleter select under.
                    CreateXMLfile(pathstr, "PendingTelegram");
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    // Each TELEGRAM record gets ten children, in the order the class declares its
                    // properties. Null values become empty elements, which the reader maps back to
                    // null.
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "TELEGRAM", null);

                    XmlNode newelement = doc.CreateElement("TelegramID");
                    newelement.InnerText = createelement.TelegramID;

                    XmlNode newelement2 = doc.CreateElement("MOBILE");
                    newelement2.InnerText = createelement.MOBILE;

                    XmlNode newelement3 = doc.CreateElement("MESSAGE");
                    newelement3.InnerText = createelement.MESSAGE;

                    XmlNode newelement4 = doc.CreateElement("FLAG");
                    newelement4.InnerText = createelement.FLAG;

                    XmlNode newelement5 = doc.CreateElement("DATE");
                    newelement5.InnerText = createelement.DATE;

                    XmlNode newelement6 = doc.CreateElement("SCHEDULERDATE");
                    newelement6.InnerText = createelement.SCHEDULERDATE;

                    XmlNode newelement7 = doc.CreateElement("PENDINGFLAG");
                    newelement7.InnerText = createelement.PENDINGFLAG;

                    XmlNode newelement8 = doc.CreateElement("EXPIRYDATE");
                    newelement8.InnerText = createelement.EXPIRYDATE;

                    XmlNode newelement9 = doc.CreateElement("TOKENID");
                    newelement9.InnerText = createelement.TOKENID;

                    XmlNode newelement10 = doc.CreateElement("CHATID");
                    newelement10.InnerText = createelement.CHATID;

                    newel.AppendChild(newelement);
                    newel.AppendChild(newelement2);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);
                    newel.AppendChild(newelement8);
                    newel.AppendChild(newelement9);
                    newel.AppendChild(newelement10);


                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
                else
                {
                    // The existing-file branch builds the same ten children and appends them to
                    // the loaded root.
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "TELEGRAM", null);

                    XmlNode newelement = doc.CreateElement("TelegramID");
                    newelement.InnerText = createelement.TelegramID;

                    XmlNode newelement2 = doc.CreateElement("MOBILE");
                    newelement2.InnerText = createelement.MOBILE;

                    XmlNode newelement3 = doc.CreateElement("MESSAGE");
                    newelement3.InnerText = createelement.MESSAGE;

                    XmlNode newelement4 = doc.CreateElement("FLAG");
                    newelement4.InnerText = createelement.FLAG;

                    XmlNode newelement5 = doc.CreateElement("DATE");
                    newelement5.InnerText = createelement.DATE;

                    XmlNode newelement6 = doc.CreateElement("SCHEDULERDATE");
                    newelement6.InnerText = createelement.SCHEDULERDATE;

                    XmlNode newelement7 = doc.CreateElement("PENDINGFLAG");
                    newelement7.InnerText = createelement.PENDINGFLAG;

                    XmlNode newelement8 = doc.CreateElement("EXPIRYDATE");
                    newelement8.InnerText = createelement.EXPIRYDATE;

                    XmlNode newelement9 = doc.CreateElement("TOKENID");
                    newelement9.InnerText = createelement.TOKENID;

                    XmlNode newelement10 = doc.CreateElement("CHATID");
                    newelement10.InnerText = createelement.CHATID;

                    newel.AppendChild(newelement);
                    newel.AppendChild(newelement2);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);
                    newel.AppendChild(newelement8);
                    newel.AppendChild(newelement9);
                    newel.AppendChild(newelement10);



                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception(insertSMSXmlNode):", e.ToString());
            }
            return isSaved;
        }
    

    /// <summary>
    /// When path is null or empty, the storage folder is used. Otherwise PendingSMS.xml is placed
    /// inside path. The SMSID is stored as given, without a uniqueness check.
    /// </summary>
    public bool insertXmlNodePendingSMS(string path, PenddingSMSXml createelement)
        {
            bool isSaved = false;
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    pathstr = getPath();
                    // With a stored folder of C:\Data this gives C:\Data\PendingSMS.xml, the same
                    // string the SMS reader and updater build.
                    pathstr += @"\PendingSMS.xml";
                }
                else
                {
                    // For example, path C:\Queue gives C:\Queue\PendingSMS.xml.
                    pathstr = path + @"\PendingSMS.xml";
                }
                if (!File.Exists(pathstr))
                {
                    // A new file gets a PendingSMS root, the root the reader's /PendingSMS/SMS
                    // path needs.
                    CreateXMLfile(pathstr, "PendingSMS");
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    // Each SMS record gets eight children. Null values become empty elements,
                    // which the reader maps back to null, except SMSID, which comes back as an
                    // empty string.
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "SMS", null);

                    XmlNode newelement = doc.CreateElement("SMSID");
                    newelement.InnerText = createelement.SMSID;

                    XmlNode newelement2 = doc.CreateElement("MOBILE");
                    newelement2.InnerText = createelement.MOBILE;

                    XmlNode newelement3 = doc.CreateElement("MSG");
                    newelement3.InnerText = createelement.MSG;

                    XmlNode newelement4 = doc.CreateElement("FLAG");
                    newelement4.InnerText = createelement.FLAG;

                    XmlNode newelement5 = doc.CreateElement("DATE");
                    newelement5.InnerText = createelement.DATE;

                    XmlNode newelement6 = doc.CreateElement("SCHEDULERDATE");
                    newelement6.InnerText = createelement.SCHEDULERDATE;

                    XmlNode newelement7 = doc.CreateElement("PENDINGFLAG");
                    newelement7.InnerText = createelement.PENDINGFLAG;

                    XmlNode newelement8 = doc.CreateElement("EXPIRYDATE");
                    newelement8.InnerText = createelement.EXPIRYDATE;


                    newel.AppendChild(newelement);
                    newel.AppendChild(newelement2);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);
                    newel.AppendChild(newelement8);


                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
                else
                {
                    // The existing-file branch appends the same eight-child SMS record after the
                    // existing ones.
                    XmlDocument doc = new XmlDocument();
                    doc.Load(pathstr);
                    XmlNode newel = doc.CreateNode(XmlNodeType.Element, "SMS", null);

                    XmlNode newelement = doc.CreateElement("SMSID");
                    newelement.InnerText = createelement.SMSID;

                    XmlNode newelement2 = doc.CreateElement("MOBILE");
                    newelement2.InnerText = createelement.MOBILE;

                    XmlNode newelement3 = doc.CreateElement("MSG");
                    newelement3.InnerText = createelement.MSG;

                    XmlNode newelement4 = doc.CreateElement("FLAG");
                    newelement4.InnerText = createelement.FLAG;

                    XmlNode newelement5 = doc.CreateElement("DATE");
                    newelement5.InnerText = createelement.DATE;

                    XmlNode newelement6 = doc.CreateElement("SCHEDULERDATE");
                    newelement6.InnerText = createelement.SCHEDULERDATE;

                    XmlNode newelement7 = doc.CreateElement("PENDINGFLAG");
                    newelement7.InnerText = createelement.PENDINGFLAG;

                    XmlNode newelement8 = doc.CreateElement("EXPIRYDATE");
                    newelement8.InnerText = createelement.EXPIRYDATE;


                    newel.AppendChild(newelement);
                    newel.AppendChild(newelement2);
                    newel.AppendChild(newelement3);
                    newel.AppendChild(newelement4);
                    newel.AppendChild(newelement5);
                    newel.AppendChild(newelement6);
                    newel.AppendChild(newelement7);
                    newel.AppendChild(newelement8);



                    doc.DocumentElement.AppendChild(newel);
                    doc.Save(pathstr);
                    isSaved = true;
                }
            }
            catch (Exception e)
            {
                WriteToLog("Exception(insertXmlNodePendingMai()):", e.ToString());
            }
            return isSaved;
        }

        /// <summary>
        /// pathXml is a file name appended directly to the storage folder, for example
        /// "FavouriteReport.xml". Every record whose Id equals Deleteelement.Id is removed.
        /// </summary>
        public bool deleteXmlNodeFavouriteReport(string pathXml, FavouriteReport Deleteelement)
        {
            pathstr = getPath();
            // No existence check is made. A missing file makes Load throw, which is logged, and
            // false is returned.
            pathstr += pathXml;
            bool isSaved = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(pathstr);


                // Descendant XPath: finds FAVOURITEREPORT elements under any DocumentElement.
                XmlNodeList xn = doc.SelectNodes("//DocumentElement//FAVOURITEREPORT");

                foreach (XmlElement node in xn)
                {
                    if (node.SelectSingleNode("Id").InnerText == Deleteelement.Id)
                    {
                        // Removes the record from its parent, the root, so the record and all its
                        // children are gone from the saved file.
                        node.ParentNode.RemoveChild(node);
                    }
                }
                // The file is saved and true is returned even when no record matched. A true
                // result means only that loading and saving succeeded.
                doc.Save(pathstr);
                isSaved = true;
            }
            catch (Exception e)
            {
                WriteToLog("Exception(deleteXmlNodeFavouriteReport()):", e.ToString());
            }
            return isSaved;
        }

        /// <summary>
        /// Removes every FAVOURITEREPORTUSERS record whose FavouriteId equals favId numerically.
        /// The Deleteelement argument is not read.
        /// </summary>
        public bool deleteXmlNodeFavouriteReportUsers(string pathXml, FavouriteReportUsers Deleteelement, int favId)
        {
            pathstr = getPath();
            pathstr += pathXml;
            // Holds the parsed FavouriteId of the row being checked, and is reset on each pass of
            // the loop.
            int favouriteId = 0;
            bool isSaved = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(pathstr);


                XmlNodeList xn = doc.SelectNodes("//DocumentElement//FAVOURITEREPORTUSERS");

                foreach (XmlElement node in xn)
                {
                    // A FavouriteId that is empty or not an integer makes Convert.ToInt32 throw.
                    // That aborts the whole delete before anything is saved, and false is
                    // returned.
                    favouriteId = Convert.ToInt32(node.SelectSingleNode("FavouriteId").InnerText);
                    // The numeric comparison means a stored "07" matches favId 7, which the string
                    // overload would not match.
                    if (favouriteId == favId)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                }
                // Saved even when no row matched, so true only means that the file was loaded and
                // written.
                doc.Save(pathstr);
                isSaved = true;
            }
            catch (Exception e)
            {
                WriteToLog("Exception(deleteXmlNodeFavouriteReportUsers()):", e.ToString());
            }
            return isSaved;
        }


        /// <summary>
        /// Same removal as deleteXmlNodeFavouriteReport, but keyed by the Id string alone.
        /// </summary>
        public bool deleteXmlNodeFavouriteReportNew(string pathXml, string id)
        {
            pathstr = getPath();
            // pathXml is appended directly to the storage folder. A missing file throws in Load
            // and false is returned.
            pathstr += pathXml;
            bool isSaved = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(pathstr);


                XmlNodeList xn = doc.SelectNodes("//DocumentElement//FAVOURITEREPORT");

                foreach (XmlElement node in xn)
                {
                    // Exact text comparison. A null id matches no record, because element text is
                    // never null, yet the file is still saved and true returned.
                    if (node.SelectSingleNode("Id").InnerText == id)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                }
                doc.Save(pathstr);
                isSaved = true;
            }
            catch (Exception e)
            {
                WriteToLog("Exception(deleteXmlNodeFavouriteReport()):", e.ToString());
            }
            return isSaved;
        }

        /// <summary>
        /// path is a bare name without extension under the Documents folder beside the executable,
        /// as in updateTELEXmlNode. All TELEGRAM records with the given TelegramID are removed.
        /// </summary>
        public bool deleteTeleNode(string path, PenddingTelegram createelement)
        {
            string pathString = Process.GetCurrentProcess().MainModule.FileName;
            string pathtele = System.IO.Path.GetDirectoryName(pathString);
            path = pathtele + "\\Documents\\" + path + ".xml";
            bool isSaved = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                XmlNodeList xn = doc.SelectNodes("//PendingTelegram//TELEGRAM");
                foreach (XmlElement node in xn)
                {
                    if (node.SelectSingleNode("TelegramID").InnerText == createelement.TelegramID)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                }
                // Saved and true is returned even when no TELEGRAM record matched, as in the other
                // deletes.
                doc.Save(path);
                isSaved = true;
            }
            catch (Exception e)
            {
                WriteToLog("Exception(deleteSMSXmlNode):", e.ToString());
            }
            return isSaved;
        }
        /// <summary>
        /// Compares FavouriteId as a string, so "7" does not match "07". A non-numeric id does not
        /// throw here, unlike the int overload.
        /// </summary>
        public bool deleteXmlNodeFavouriteReportUsersNew(string pathXml, string favId)
        {
            pathstr = getPath();
            // pathXml is appended directly to the storage folder, for example
            // "FavouriteReportUsers.xml".
            pathstr += pathXml;
            bool isSaved = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(pathstr);


                XmlNodeList xn = doc.SelectNodes("//DocumentElement//FAVOURITEREPORTUSERS");

                foreach (XmlElement node in xn)
                {
                    // Exact text comparison, so the stored text must equal favId character for
                    // character.
                    if (node.SelectSingleNode("FavouriteId").InnerText == favId)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                }
                // Saved even when nothing matched. A true result only means the load and save
                // succeeded.
                doc.Save(pathstr);
                isSaved = true;
            }
            catch (Exception e)
            {
                WriteToLog("Exception(deleteXmlNodeFavouriteReportUsers()):", e.ToString());
            }
            return isSaved;
        }
        /// <summary>
        /// Reads the storage folder from the settings table row whose id is SAPLMAILERPATH, using
        /// the ODBC connection string in appSettings["ConnectionString"]. Any failure is logged and
        /// an empty string is returned, so the file name the caller appends then resolves against
        /// the current working directory.
        /// </summary>
        public string getPath()
        {
            String folderPath = "";
            try
            {
                // ConfigurationSettings.AppSettings reads the same appSettings section as
                // ConfigurationManager. A missing ConnectionString key gives null, and the
                // connection then fails by the time Open is called, which lands in the catch.
                connectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];
                SqlConnectionString = System.Configuration.ConfigurationSettings.AppSettings["SqlConnectionString"];
                // conn is replaced on each call, and the finally below closes the connection this
                // call created.
                conn = new OdbcConnection(connectionString);




                // A new connection is opened on every call, and every read, insert, update and
                // delete calls this method at least once. It is closed before the method returns.
                conn.Open();
                OdbcCommand command = new OdbcCommand();
                // The folder text is the name column of the settings row. It is returned
                // unchanged, so whether it ends in a separator depends on the stored value, and
                // callers append file names directly to it.
                command.CommandText = "select name from settings where id='SAPLMAILERPATH'";
                command.Connection = conn;
                // ExecuteScalar returns null when no row matches, and calling ToString on that
                // throws. The catch below then turns it into an empty result.
                folderPath += command.ExecuteScalar().ToString();
            }

            catch (Exception e)
            {
                WriteToLog("Exception(getPath()):", e.ToString());
            }
            finally
            {
                // Runs even when Open failed. Closing a connection that was never opened does
                // nothing.
                if (conn != null) conn.Close();
            }
            // Returns the stored folder text, or an empty string after any failure.
            return folderPath;
        }
        /// <summary>
        /// Writes a new document holding only a UTF-8 declaration and an empty root element,
        /// replacing any file already at path. Failures are logged, not thrown, so callers find out
        /// only when their own Load fails.
        /// </summary>
        public void CreateXMLfile(string path, string RootNamestr)
        {
            try
            {
                XmlDocument xmldocument = new XmlDocument();
                // The declaration names UTF-8, and XmlDocument.Save to a file path writes with the
                // encoding given in the declaration.
                XmlDeclaration xmldeclaration = xmldocument.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement root = xmldocument.CreateElement(RootNamestr);
                // The declaration is inserted before the root is appended, so it ends up as the
                // first node of the saved file.
                xmldocument.InsertBefore(xmldeclaration, xmldocument.DocumentElement);
                xmldocument.AppendChild(root);

                // Save overwrites any existing file, so calling this on a file that has records
                // empties it. The inserters call it only after File.Exists returned false.
                xmldocument.Save(path);
            }
            catch (Exception e)
            {
                WriteToLog("Exception(CreateXMLfile()):", e.ToString());
            }

        }

        /// <summary>
        /// Appends a separator line, a timestamp and "FunctionName ### message" to the day's log
        /// file. All exceptions are swallowed so that logging can never throw into a caller's catch
        /// block.
        /// </summary>
        public void WriteToLog(String FunctionName, String message)
        {
            try
            {
                // The base folder is fetched from PasswordPolicyLogger on every call, so a change
                // there takes effect on the next entry.
                logFilePath = PasswordPolicyLogger.getPasswordPolicyErrorLogFilePath();

                // The log folder is a "Log" subfolder of the path returned by
                // PasswordPolicyLogger. It is created on first use.
                logFilePath += "//Log//";
                if (!System.IO.Directory.Exists(logFilePath))
                {
                    System.IO.Directory.CreateDirectory(logFilePath);
                }
                // The empty file is created and its stream closed at once, releasing the handle
                // before the StreamWriter below opens the same file.
                if (!System.IO.File.Exists(logFilePath + logFile))
                {

                    FileStream newLogFile = File.Create(logFilePath + logFile);
                    newLogFile.Close();
                }

                // Opened in append mode, so existing entries are kept. The writer is closed before
                // returning, which releases the file for the next call.
                System.IO.TextWriter logWriter = new System.IO.StreamWriter(logFilePath + logFile, true);

                logWriter.WriteLine(" ------------------------------------------- ");
                // DateTime.Now is written in the current culture's default date and time format.
                logWriter.WriteLine(DateTime.Now);
                // For example, a failed folder lookup writes "Exception(getPath()): ### " followed
                // by the exception's full text and stack trace.
                logWriter.WriteLine(FunctionName + " ### " + message);

                logWriter.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Wraps the Win32 private-profile API for reading and writing key=value entries in a .ini
        /// file at path.
        /// </summary>
        public class IniFile
        {
            /// <summary>
            /// Full path to the .ini file, passed to every API call. The Windows profile API looks
            /// up a name given without a full path in the Windows directory, not the working
            /// directory.
            /// </summary>
            public string path;
            /// <summary>
            /// WritePrivateProfileString creates the file, section or key as needed, and a null
            /// value removes the key.
            /// </summary>
            [DllImport("kernel32")]
            private static extern long WritePrivateProfileString(
            string section, string key, string val, string filePath
            );

            /// <summary>
            /// GetPrivateProfileString copies the value into retVal and returns the number of
            /// characters copied, not counting the terminating null.
            /// </summary>
            [DllImport("kernel32")]
            private static extern int GetPrivateProfileString(
            string section, string key, string def, StringBuilder retVal,
            int size, string filePath
            );

            /// <summary>
            /// Stores the path only. The file is not opened or checked until a read or write call.
            /// </summary>
            public IniFile(string INIPath)
            {
                path = INIPath;
            }

            /// <summary>
            /// Writes Key=Value under the [Section] header. For example, IniWriteValue("Main",
            /// "Folder", "C:\\Data") leaves the line Folder=C:\Data under [Main].
            /// </summary>
            public void IniWriteValue(
            string Section,
            string Key,
            string Value
            )
            {
                // The return value is ignored, so a failed write is silent.
                WritePrivateProfileString(Section, Key, Value, this.path);
            }

            public string IniReadValue(
            string Section,
            string Key
            )
            {
                // Values are read into a 255-character buffer, so longer values come back
                // truncated.
                StringBuilder temp =
                   new StringBuilder(255);
                // A missing section or key yields the "" default, so an absent key and an empty
                // value look the same to the caller.
                GetPrivateProfileString(
                   Section,
                   Key, "", temp,
                   255, this.path);
                // ToString returns the characters the API copied, up to the terminating null it
                // wrote, so no padding from the 255-character capacity is included.
                return temp.ToString();
            }
        }
    }
}
