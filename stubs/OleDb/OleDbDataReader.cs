// スタブ（代替実装）: Jet OLE DB の OleDbDataReader の代わりに SQLite の結果を読む。
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Only these four members exist and the class is not a DbDataReader, unlike the public
    /// OleDbDataReader, which also offers typed getters, indexers, FieldCount and Dispose.
    /// </summary>
    public class OleDbDataReader
    {
        private SqliteDataReader _reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            _reader = reader;
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public int GetValues(object[] values)
        {
            return _reader.GetValues(values);
        }

        public DataTable GetSchemaTable()
        {
            return _reader.GetSchemaTable();
        }

        public void Close()
        {
            _reader.Close();
        }
    }
}
