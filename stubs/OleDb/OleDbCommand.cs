// スタブ（代替実装）: Jet OLE DB の OleDbCommand の代わりに SQL を SQLite へ渡す。
// Jet は FROM 1 LEFT JOIN 2 のように数字だけの表名を受け付けるが SQLite は受け付けないので [1] のように括って渡す。
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbCommand
    {
        private SqliteCommand _command;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            _command = connection._connection.CreateCommand();
            _command.CommandText = Regex.Replace(cmdText, @"\b(FROM|JOIN)([\s(]+)(\d+)\b", "$1$2[$3]", RegexOptions.IgnoreCase);
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(_command.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return _command.ExecuteNonQuery();
        }
    }
}
