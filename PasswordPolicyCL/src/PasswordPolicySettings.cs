using System.Data;
using System.Data.SqlClient;

namespace PasswordPolicyCL
{
    /// <summary>
    /// Values of the PPASSWORDPOLICYSETTINGS table (KeyName, value).
    /// </summary>
    public static class PasswordPolicySettings
    {
        public static int getTemperoryPasswordLength()
        {
            return getIntSetting("TEMPERORYPASSWORDLENGTH");
        }

        public static int getTemperoryPasswordExpiredDays()
        {
            return getIntSetting("TEMPERORYPASSWORDEXPIREDDAYS");
        }

        /// <summary>
        /// 0 when the row is missing or its value is not a number.
        /// </summary>
        private static int getIntSetting(string keyName)
        {
            // An instance reads the connection string from configuration into constr.
            new PasswordPolicyConnection();
            using (SqlConnection con = new SqlConnection(PasswordPolicyConnection.constr))
            {
                using (SqlCommand cmd = new SqlCommand("select value from PPASSWORDPOLICYSETTINGS where KeyName=@KeyName", con))
                {
                    cmd.Parameters.Add(new SqlParameter("@KeyName", SqlDbType.NVarChar)).Value = keyName;
                    con.Open();
                    int value;
                    return int.TryParse(System.Convert.ToString(cmd.ExecuteScalar()), out value) ? value : 0;
                }
            }
        }
    }
}
