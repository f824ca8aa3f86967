using System.Configuration;
using System.Data.Odbc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PasswordPolicyCL.Tests
{
    /// <summary>
    /// Arranges and reads rows straight in MariaDB through ODBC, the page's own way in.
    /// </summary>
    public static class Db
    {
        public static object Scalar(string sql, params object[] values)
        {
            using (OdbcConnection connection = new OdbcConnection(ConfigurationManager.AppSettings["ConnectionString"]))
            using (OdbcCommand command = new OdbcCommand(sql, connection))
            {
                foreach (object value in values)
                {
                    command.Parameters.AddWithValue("p", value);
                }
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>How many connections the application's user holds open in MariaDB.</summary>
        public static int OpenConnections()
        {
            return System.Convert.ToInt32(Scalar("SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE USER = 'app'"));
        }
    }
}
