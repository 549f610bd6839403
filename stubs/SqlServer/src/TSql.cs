// Stand-in for SQL Server: the few T-SQL forms that the project's statements use and that
// SQLite writes otherwise.
using System.Text.RegularExpressions;

namespace SqlServer
{
    internal static class TSql
    {
        /// <summary>
        /// T-SQL to SQLite: <c>SELECT [ALL|DISTINCT] TOP n …</c> becomes <c>SELECT … LIMIT n</c>.
        /// Brackets around names, SELECT ALL and @ parameters are SQLite's own.
        /// </summary>
        public static string ToSqlite(string text)
        {
            Match top = Regex.Match(text, @"^\s*SELECT\s+(ALL\s+|DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
            if (top.Success)
                text = "SELECT " + top.Groups[1].Value + text.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
            return text;
        }
    }
}
