using System.Data;
using System.Data.SqlClient;

namespace PasswordPolicyCL
{
    public static class PasswordPolicyRepositoryFunction
    {
        /// <summary>
        /// Every security question, with the columns id and question.
        /// </summary>
        public static DataTable getQuestions()
        {
            // An instance reads the connection string from configuration into constr.
            new PasswordPolicyConnection();
            DataTable dt = new DataTable();
            using (SqlConnection con = new SqlConnection(PasswordPolicyConnection.constr))
            {
                using (SqlDataAdapter da = new SqlDataAdapter("select id, question from PSECURITYQUESTIONS order by id", con))
                {
                    da.Fill(dt);
                }
            }
            return dt;
        }
    }
}
