/*
 * Looks up connection strings in the application config file. Each constructor reads an
 * appSettings key whose value names a connection string entry, then stores that entry's text in a
 * static field. All instances of the class share that field. Until a constructor runs with the key
 * present, the field stays empty.
 */
using System.Configuration;

namespace PasswordPolicyCL
{
    public class PasswordPolicyConnection
    {
        /// <summary>
        /// This is static, so each constructed instance overwrites the value for every reader.
        /// </summary>
        public static string constr=string.Empty;
        public string pwdPolicyConStrName = string.Empty;
        public PasswordPolicyConnection()
        {
            string appSettingKey = "PasswordPolicyDbConnStrNameKey";
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings[appSettingKey]))
            {
                pwdPolicyConStrName = ConfigurationManager.AppSettings[appSettingKey];
                // If no connection string has this name, the indexer returns null and ToString
                // throws NullReferenceException.
                constr = ConfigurationManager.ConnectionStrings[pwdPolicyConStrName].ToString();
            }
        }
    }

    public class SelsalixConnectionString
    {
        public static string constr=string.Empty;
        public string SelsalixConStrName = string.Empty;
        public SelsalixConnectionString()
        {
            string appSettingKey = "CurrentDBConnStrNameKey";
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings[appSettingKey]))
            {
                SelsalixConStrName = ConfigurationManager.AppSettings[appSettingKey];
                constr = ConfigurationManager.ConnectionStrings[SelsalixConStrName].ToString();
            }
        }

        /// <summary>
        /// Despite its name, this returns this class's own static constr, set by its last
        /// constructor run. It returns empty if none has run.
        /// </summary>
        public static string getPasswordPolicyConnString()
        {
            return constr;
        }
    }
}
