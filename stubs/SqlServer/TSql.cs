// Stand-in for SQL Server: what MariaDB can't read of the T-SQL that reaches it, in MariaDB's form.
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public static class TSql
{
    const RegexOptions Options = RegexOptions.IgnoreCase;
    const string Argument = @"((?:[^(),]|\([^()]*\))+?)";

    public static string ToMariaDb(string sql)
    {
        sql = Regex.Replace(sql, @"\[([^\]]*)\]", "`$1`");
        sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "NOW()", Options);
        sql = Regex.Replace(sql, @"\bDATEADD\s*\(\s*(\w+)\s*,\s*" + Argument + @"\s*,\s*" + Argument + @"\s*\)",
            m => $"DATE_ADD({m.Groups[3].Value}, INTERVAL {m.Groups[2].Value} {m.Groups[1].Value})", Options);
        // Only signed decimal digits count as numeric here, while SQL Server's ISNUMERIC also
        // accepts forms like '1e5'.
        sql = Regex.Replace(sql, @"\bISNUMERIC\s*\(\s*" + Argument + @"\s*\)",
            m => $"COALESCE({m.Groups[1].Value} REGEXP '^[-+]?([0-9]+\\\\.?[0-9]*|\\\\.[0-9]+)$', 0)", Options);
        return sql;
    }
}
