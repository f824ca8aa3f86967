using System;

namespace PasswordPolicyCL
{
    public class MailDetails
    {
        public string ToEmailID { get; set; }
        public string Subject { get; set; }
        public string MessageBody { get; set; }
    }

    /// <summary>
    /// Sends mail by queueing it in the pending-mail store of ImportXmlData; a mailer outside this
    /// program sends what is queued.
    /// </summary>
    public class SelsalixDetails
    {
        /// <summary>
        /// Queues the mail with the next free ID; true when it was queued.
        /// </summary>
        public bool SendMail(MailDetails mailDetails)
        {
            ImportXmlData mailQueue = new ImportXmlData();
            ImportXmlData.PenddingXml counter = new ImportXmlData.PenddingXml();
            int maxId = 0;
            foreach (ImportXmlData.PenddingXml queued in mailQueue.ReadToPendingMailXml())
            {
                maxId = counter.getMax(maxId, Convert.ToInt32(queued.ID));
            }
            ImportXmlData.PendingMailXML mail = new ImportXmlData.PendingMailXML();
            mail.ID = Convert.ToString(maxId + 1);
            mail.ScheduledDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            mail.MailTo = mailDetails.ToEmailID;
            mail.MailSubjet = mailDetails.Subject;
            mail.MailBody = mailDetails.MessageBody;
            mail.MailBodyFormat = "HTML";
            return mailQueue.insertXmlNodePendingMail("", mail);
        }
    }
}
