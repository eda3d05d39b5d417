/*
 * Reads the conversion definition CSV into a DataTable of string columns. Row by row it records
 * the highest FILE number, the highest KEY number and, for each key and file, the FIELD that
 * carries that key. The first and third lines are skipped and the second supplies the column
 * names, so FILE, FIELD and KEY are found by header name, not by position. Load has to run first:
 * every getter hands back state it fills, and the method-conversion lookup builds its path from
 * the stored definition path.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace HcCSV2XML
{
    /// <summary>
    /// 変換定義テーブル（C2XDTBL.csv）
    /// 列 FILE（-f の何番目のファイルか 1～9）, COLUMN（CSVの列番号 1～）, FIELD（フィールド名）, KEY（結合キー番号 1～9 または空）
    /// </summary>
    class Csv2xmlDefTable
    {
        private string _path;
        private DataTable _defTable;
        /// <summary>
        /// Indexed [key, file] with slot 0 unused; a KEY or FILE of 10 or more throws
        /// IndexOutOfRangeException during Load.
        /// </summary>
        private string[,] _fileKey = new string[10, 10];
        private int _numFiles = 0;
        private int _numKeys = 0;

        public void Load(string path)
        {
            _path = path;
            _defTable = new DataTable("csv2xmlDef");
            StreamReader sr = new StreamReader(path, Encoding.Default);
            try
            {
                sr.ReadLine();  // １行目は表題
                foreach (string name in sr.ReadLine().Split(','))
                {
                    _defTable.Columns.Add(name.Trim(), typeof(string));
                }
                sr.ReadLine();  // ３行目は見出し

                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // Checking the trimmed length first keeps line[0] from running on an empty
                    // line; a '#' after leading spaces does not mark a comment.
                    if (line.Trim().Length == 0 || line[0] == '#')
                    {
                        continue;
                    }
                    string[] items = line.Split(',');
                    DataRow row = _defTable.NewRow();
                    // Items beyond the header's column count are dropped and missing ones stay
                    // DBNull, which the as-cast below turns into null, so a short row simply has
                    // no key.
                    for (int i = 0; i < items.Length && i < _defTable.Columns.Count; i++)
                    {
                        row[i] = items[i].Trim();
                    }
                    _defTable.Rows.Add(row);

                    int file = int.Parse((string)row["FILE"]);
                    // Holds the highest FILE value, not a count: rows for files 1 and 3 give 3.
                    _numFiles = Math.Max(_numFiles, file);
                    string key = row["KEY"] as string;
                    if (key != null && key.Length > 0)
                    {
                        int k = int.Parse(key);
                        _fileKey[k, file] = (string)row["FIELD"];
                        _numKeys = Math.Max(_numKeys, k);
                    }
                }
            }
            finally
            {
                sr.Close();
            }
        }

        // ファイルのタグ（作業テーブル名）。添字は１から
        public string[] GetFileTags()
        {
            string[] tags = new string[_numFiles + 1];
            for (int i = 1; i <= _numFiles; i++)
            {
                tags[i] = i.ToString();
            }
            return tags;
        }

        // [キー番号, ファイル番号] のキー名。そのキーがないファイルは null
        public string[,] GetFileKey()
        {
            return _fileKey;
        }

        public int GetNumberFiles()
        {
            return _numFiles;
        }

        public int GetNumberKeys()
        {
            return _numKeys;
        }

        public DataTable GetCSVDefTable()
        {
            return _defTable;
        }

        // 変換定義テーブルと同じフォルダに JlacMethodConv.csv があれば検査手法の変換表を返す
        public JlacMethodConverter GetJlacMethodConvTable()
        {
            string convPath = Path.Combine(Path.GetDirectoryName(_path), "JlacMethodConv.csv");
            if (!File.Exists(convPath))
            {
                return null;
            }
            return new JlacMethodConverter(convPath);
        }
    }
}
