// スタブ（代替実装）: Windows の Jet OLE DB プロバイダ（Access .mdb）の代わりに、
// System.Data.OleDb のうち HcCSV2XML が呼ぶメンバだけを SQLite（Microsoft.Data.Sqlite）で実装したもの。
// 接続文字列の Data Source= が作業データベースのファイルを指す。
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection _connection;

        /// <summary>
        /// Only Data Source is read and Provider is ignored. SQLite creates a missing file on Open,
        /// whereas Jet throws.
        /// </summary>
        public OleDbConnection(string connectionString)
        {
            string dataSource = "";
            foreach (string part in connectionString.Split(';'))
            {
                string[] kv = part.Split(new char[] { '=' }, 2);
                if (kv.Length == 2 && kv[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    dataSource = kv[1].Trim().Replace('\\', Path.DirectorySeparatorChar);
                }
            }
            SqliteConnectionStringBuilder sb = new SqliteConnectionStringBuilder();
            sb.DataSource = dataSource;
            sb.Pooling = false;
            _connection = new SqliteConnection(sb.ToString());
        }

        public void Open()
        {
            _connection.Open();
        }

        public void Close()
        {
            _connection.Close();
        }
    }
}
