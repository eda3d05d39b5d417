/*
 * Copies CSV files into a work database and reads their rows back by key. The constructor turns
 * each definition row into a column with a name, a file number and a 1-based CSV column.
 * LoadAllCSVFile creates one table per file and inserts each usable line, holding back rows with
 * an overlong value. GetValues then fills one flat array, in definition order, from the first
 * matching row of each table. The calls run in this order: constructor, LoadAllCSVFile,
 * OpenMDBTable and GetValues for each key set, then Clear.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;

namespace HcCSV2XML
{
    /// <summary>
    /// -f で指定したCSVファイルを読み込む作業用データベース（作業ディレクトリ内の .mdb）
    /// ファイルごとに１テーブル（テーブル名はファイルのタグ）で、列は変換定義テーブルの行の順
    /// </summary>
    class MDBTable
    {
        private string _workDir;
        private string _csvDir;
        private string[] _fileNames;
        /// <summary>
        /// Number of leading lines to skip in each CSV, indexed by file number minus one, like
        /// _fileNames.
        /// </summary>
        private int[] _skipLines;
        private string _mdbName;

        /// <summary>
        /// Read with 1-based file numbers, from 1 to _numFiles.
        /// </summary>
        private string[] _fileTags;
        /// <summary>
        /// _fileKey[j, f] is key j of file f, or null when file f has no key j; two files share a
        /// key when their strings are equal.
        /// </summary>
        private string[,] _fileKey;
        private int _numFiles;
        private int _numKeys;

        private string[] _fieldNames;   // 全テーブルの列名（定義順）
        private int[] _fieldFiles;      // その列のファイル番号
        private int[] _fieldColumns;    // その列のCSVの列番号（１から）

        public MDBTable(string workDir, Csv2xmlDefTable defTable, string csvDir, string[] fileNames, int[] skipLines)
        {
            _workDir = workDir;
            _csvDir = csvDir;
            _fileNames = fileNames;
            _skipLines = skipLines;
            // The name depends only on the local start time to the second, and the file lives at
            // workDir\name.mdb.
            _mdbName = "C2X" + DateTime.Now.ToString("yyyyMMddHHmmss");

            _fileTags = defTable.GetFileTags();
            _fileKey = defTable.GetFileKey();
            _numFiles = defTable.GetNumberFiles();
            _numKeys = defTable.GetNumberKeys();

            DataTable def = defTable.GetCSVDefTable();
            _fieldNames = new string[def.Rows.Count];
            _fieldFiles = new int[def.Rows.Count];
            _fieldColumns = new int[def.Rows.Count];
            for (int i = 0; i < def.Rows.Count; i++)
            {
                // FILE and COLUMN are held as strings, so a non-numeric value throws here.
                _fieldFiles[i] = int.Parse((string)def.Rows[i]["FILE"]);
                _fieldColumns[i] = int.Parse((string)def.Rows[i]["COLUMN"]);
                string key = def.Rows[i]["KEY"] as string;
                if (key != null && key.Length > 0)
                {
                    // A key column is named KEY, then its key number, then its file number. For
                    // example, key 2 of file 3 gives "KEY2_3". LoadAllCSVFile, the DELETE and
                    // GetValues build their SQL from this pattern.
                    _fieldNames[i] = "KEY" + key + "_" + _fieldFiles[i];
                }
                else
                {
                    _fieldNames[i] = (string)def.Rows[i]["FIELD"];
                }
            }
        }

        public string GetMDBFilename()
        {
            return _mdbName;
        }

        private string GetMDBPath()
        {
            return _workDir + "\\" + _mdbName + ".mdb";
        }

        public OleDbConnection OpenMDBTable()
        {
            OleDbConnection cn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + GetMDBPath());
            cn.Open();
            return cn;
        }

        private static string Quote(object value)
        {
            // Doubles each single quote so the value stays inside the SQL literal: O'Neil becomes
            // 'O''Neil'.
            return "'" + value.ToString().Replace("'", "''") + "'";
        }

        // 指定したファイルの列（_fieldNames の添字）
        private List<int> GetFileFields(int file)
        {
            // Indices come in definition order. CREATE TABLE uses this order, so INSERT without a
            // column list and GetValues's positional read match it.
            List<int> fields = new List<int>();
            for (int k = 0; k < _fieldNames.Length; k++)
            {
                if (_fieldFiles[k] == file)
                {
                    fields.Add(k);
                }
            }
            return fields;
        }

        // すべてのCSVファイルを作業用データベースに読み込む
        public void LoadAllCSVFile()
        {
            OleDbConnection cn = OpenMDBTable();
            try
            {
                for (int f = 1; f <= _numFiles; f++)
                {
                    List<int> fields = GetFileFields(f);
                    StringBuilder sql = new StringBuilder("CREATE TABLE [" + _fileTags[f] + "] (");
                    for (int k = 0; k < fields.Count; k++)
                    {
                        string name = _fieldNames[fields[k]];
                        // Any column whose name starts with KEY gets TEXT(255), and all others get
                        // LONGTEXT.
                        sql.Append((k > 0 ? ", [" : "[") + name + (name.StartsWith("KEY") ? "] TEXT(255)" : "] LONGTEXT"));
                    }
                    sql.Append(")");
                    new OleDbCommand(sql.ToString(), cn).ExecuteNonQuery();

                    StreamReader sr = new StreamReader(_csvDir + "\\" + _fileNames[f - 1], Encoding.Default);
                    try
                    {
                        int lineNo = 0;
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            // lineNo counts every physical line, including skipped and empty ones,
                            // so messages give the line number in the file.
                            if (++lineNo <= _skipLines[f - 1] || line.Length == 0)
                            {
                                continue;
                            }
                            // Every comma splits a field. A mapped column past the last item reads
                            // as an empty string: column 5 on a three-item line gives "".
                            string[] items = line.Split(',');
                            string[] values = new string[fields.Count];
                            bool tooLong = false;
                            for (int k = 0; k < fields.Count; k++)
                            {
                                int col = _fieldColumns[fields[k]];
                                values[k] = col <= items.Length ? items[col - 1] : "";
                                // The limit is 256 characters of String.Length, not bytes.
                                if (values[k].Length > 256)
                                {
                                    if (HcCSV2XML._cut256OutputFlag)
                                    {
                                        Console.WriteLine("警告: " + _fileNames[f - 1] + " " + lineNo + "行目の" + _fieldNames[fields[k]] + "が256文字を超えたので256文字に切り詰めた");
                                        values[k] = values[k].Substring(0, 256);
                                    }
                                    else
                                    {
                                        Console.WriteLine("エラー: " + _fileNames[f - 1] + " " + lineNo + "行目の" + _fieldNames[fields[k]] + "が256文字を超えたので、この受診者は変換しない");
                                        // The loop goes on after a rejection so that every
                                        // overlong column of the line is reported.
                                        tooLong = true;
                                    }
                                }
                            }

                            // Values follow the table's column order. The continue skips the key
                            // deletion below.
                            if (!tooLong)
                            {
                                sql = new StringBuilder("INSERT INTO [" + _fileTags[f] + "] VALUES (");
                                for (int k = 0; k < values.Length; k++)
                                {
                                    sql.Append((k > 0 ? ", " : "") + Quote(values[k]));
                                }
                                new OleDbCommand(sql.Append(")").ToString(), cn).ExecuteNonQuery();
                                continue;
                            }

                            // 読み込み済みの１番目のファイルから、同じキーの受診者を除く
                            for (int j = 1; j <= _numKeys; j++)
                            {
                                // Files load in ascending order, so when f > 1 file 1 is complete.
                                // The DELETE removes every file-1 row with the rejected row's key
                                // j. For example, file 2 rejects KEY1_2 = 'A001' and file 1 shares
                                // key 1, which runs DELETE FROM [tag1] WHERE KEY1_1 = 'A001'. A
                                // rejected row in file 1 is simply not inserted.
                                if (f > 1 && _fileKey[j, f] != null && _fileKey[j, f] == _fileKey[j, 1])
                                {
                                    // Maps the global index of the KEYj_f field to its position
                                    // within this file's values.
                                    int k = fields.IndexOf(Array.IndexOf(_fieldNames, "KEY" + j + "_" + f));
                                    new OleDbCommand("DELETE FROM [" + _fileTags[1] + "] WHERE KEY" + j + "_1 = " + Quote(values[k]), cn).ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    finally
                    {
                        sr.Close();
                    }
                }
            }
            finally
            {
                cn.Close();
            }
        }

        public int GetAllFieldNumber()
        {
            return _fieldNames.Length;
        }

        public string GetFieldName(int i)
        {
            return _fieldNames[i];
        }

        // 結合クエリが返したキーの組から、各ファイルの行を引いて mdbValues をフィールド順に埋める
        public void GetValues(OleDbConnection cn, OleDbDataReader reader, object[] sqlValues, ref object[] mdbValues)
        {
            // Fields of files with no row found stay DBNull, which DbNullProc turns into "".
            for (int k = 0; k < mdbValues.Length; k++)
            {
                mdbValues[k] = DBNull.Value;
            }

            // s walks sqlValues taking one value per defined key, file by file and key by key.
            // With file 1 keyed on 1 and 2 and file 2 on 1, slots 0, 1 and 2 are KEY1_1, KEY2_1
            // and KEY1_2.
            int s = 0;
            for (int f = 1; f <= _numFiles; f++)
            {
                StringBuilder where = new StringBuilder();
                bool matched = true;
                for (int j = 1; j <= _numKeys; j++)
                {
                    if (_fileKey[j, f] == null)
                    {
                        continue;
                    }
                    object v = sqlValues[s++];
                    // A DBNull key skips this file, but s still moves past the file's remaining
                    // keys.
                    if (v == DBNull.Value)
                    {
                        matched = false;
                    }
                    else
                    {
                        where.Append((where.Length == 0 ? " WHERE KEY" : " AND KEY") + j + "_" + f + " = " + Quote(v));
                    }
                }
                if (!matched)
                {
                    continue;
                }

                List<int> fields = GetFileFields(f);
                // A file with no defined key has an empty WHERE, so the first row of its whole
                // table is used.
                OleDbDataReader r = new OleDbCommand("SELECT * FROM [" + _fileTags[f] + "]" + where.ToString(), cn).ExecuteReader();
                try
                {
                    // Only the first matching row is used.
                    if (r.Read())
                    {
                        object[] row = new object[fields.Count];
                        r.GetValues(row);
                        for (int k = 0; k < fields.Count; k++)
                        {
                            mdbValues[fields[k]] = row[k];
                        }
                    }
                }
                finally
                {
                    r.Close();
                }
            }
        }

        public string GetFieldValue(object[] values, string name)
        {
            // An unknown name gives "" instead of throwing.
            int i = Array.IndexOf(_fieldNames, name);
            if (i < 0)
            {
                return "";
            }
            return DbNullProc(values[i]);
        }

        public string DbNullProc(object obj)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return "";
            }
            return obj.ToString();
        }

        // 作業用データベースを削除する（-a のときは呼ばれない）
        public void Clear()
        {
            // Deletes only the file. Connections opened on it must be closed before this call.
            if (File.Exists(GetMDBPath()))
            {
                File.Delete(GetMDBPath());
            }
        }
    }
}
