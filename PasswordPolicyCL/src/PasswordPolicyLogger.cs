using System;
using System.Configuration;
using System.IO;

namespace PasswordPolicyCL
{
    /// <summary>
    /// Error log of the password policy. The folder is the appSettings key
    /// PasswordPolicyErrorLogFilePath (a relative folder lies in the application's folder), else
    /// the application's folder.
    /// </summary>
    public static class PasswordPolicyLogger
    {
        public static string getPasswordPolicyErrorLogFilePath()
        {
            string path = ConfigurationManager.AppSettings["PasswordPolicyErrorLogFilePath"];
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path ?? "");
        }

        /// <summary>
        /// Appends a timestamped line to the day's log file. Logging never throws into a caller's
        /// catch block.
        /// </summary>
        public static void WriteToLog(string message)
        {
            try
            {
                string folder = getPasswordPolicyErrorLogFilePath();
                Directory.CreateDirectory(folder);
                string logFile = Path.Combine(folder, "PasswordPolicyLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                File.AppendAllText(logFile, DateTime.Now + " " + message + Environment.NewLine);
            }
            catch (Exception) { }
        }
    }
}
