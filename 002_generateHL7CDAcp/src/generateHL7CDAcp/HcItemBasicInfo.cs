/*
 * Loads a comma-separated table of reference ranges for examination items into a DataTable keyed
 * by item code plus a 17-character institution number, then answers lookups against it. The
 * constructor parses the file and keeps a snapshot of the result, and Reset puts a fresh copy of
 * that snapshot back as the working table. SetKenshinNo picks the institution whose rows are tried
 * first. Every getter and SetNormalized fall back to the row stored under the all-X default number
 * when that institution has no row. Keys are built the same way everywhere: the item code
 * left-padded with underscores to 17 characters, an underscore, then the institution number.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace generateHL7CDAcp
{
    /// <summary>
    /// 健診機関用の検査項目基準値を管理する。
    /// </summary>
    public class HcItemBasicInfo
    {
        /// <summary>
        /// 健診機関番号が指定されていない時に使う17桁の値
        /// </summary>
        private const string all17x = "XXXXXXXXXXXXXXXXX";


        /// <summary>
        /// 健診機関用の基準値。適用される地域、性別、年齢等に依存しない標準的な基準値リスト。通常はItemInfoNormal.csvを読み込んだものが入っている。
        /// </summary>
        protected DataTable hcItemBasicInfoTable;

        /// <summary>
        /// 健診機関用の基準値。適用される地域、性別、年齢等に依存しない標準的な基準値リスト。通常はItemInfoNormal.csvを読み込んだものが入っている。
        /// Resetすると、コピーするのに使う
        /// </summary>
        private DataTable hcItemBasicInfoTableOriginal = null;
        /// <summary>
        /// Number of columns named in the header line read by the constructor; AddNormalized uses
        /// it to blank every field of a new row before it fills the range columns.
        /// </summary>
        private int _fieldCount;

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
            if (hcItemBasicInfoTableOriginal != null)
            {
                // A copy is taken rather than the snapshot itself, so later edits never reach the
                // snapshot and Reset can be repeated; rows added or changed by SetNormalized are
                // discarded, while the selected institution number is kept.
                hcItemBasicInfoTable = hcItemBasicInfoTableOriginal.Copy();
            }
        }

        /// <summary>
        /// 対象とする健診機関番号。検査項目基準値を明示的に指定していた時に、これを健診機関番号だと見なしてやる。
        /// </summary>
        private string _targetKenshinKikan = all17x;

        /// <summary>
        /// 対象とする健診機関番号。検査項目基準値を明示的に指定していた時に、これを健診機関番号だと見なしてやる。
        /// </summary>
        public void SetKenshinNo(string no)
        {
            // Left-padding with X gives short numbers the same form as the group marker lines in
            // the file, e.g. "1234567890" becomes "XXXXXXX1234567890"; a number of 17 or more
            // characters is kept unchanged.
            _targetKenshinKikan = no.PadLeft(17, 'X');
        }
        /// <summary>
        /// basicパスと検査項目基準値が通常はどのcsvファイルに書かれているかの情報を元に、初期化する。
        /// </summary>
        /// <param name="path">csvアイルの置き場所を示す。</param>
        /// <param name="itemNormalFileName">通常の健診機関用の検査項目基準値用csvファイル名を指定する。</param>
        public HcItemBasicInfo(string path, string itemNormalFileName)
        {
            string file;
            // An empty path uses the file name as given, resolved against the working directory;
            // otherwise a backslash separator is inserted between path and name.
            if (path.Length == 0)
            {
                file = itemNormalFileName;
            }
            else
            {
                file = path + @"\" + itemNormalFileName;
            }
            if (File.Exists(file))
            {
                string[] items;

                // The file is decoded with the platform's default encoding, so it must be saved in
                // that encoding for column names and values to match.
                StreamReader cReader = new StreamReader(file, Encoding.Default);
                try
                {
                    string strLine = cReader.ReadLine();
                    string[] cols = strLine.Split(',');

                    // カラム定義を取得します。１行目はEXCELTag
                    strLine = cReader.ReadLine();
                    // The second line supplies the column names, and its field count sets how many
                    // values each data line needs; a data line with fewer fields makes items[i]
                    // throw, which fails the whole load.
                    string[] format = strLine.Split(',');

                    // The third line is consumed here so that data parsing begins at the fourth
                    // line.
                    strLine = cReader.ReadLine(); //３行目の読み捨て
                    string[] nullFlavorRow = strLine.Split(',');

                    // 内部テーブルを作成
                    hcItemBasicInfoTable = new DataTable("xmlItemInfo");

                    // Index of the JLAC10 column; if the name appears more than once the last
                    // occurrence wins, and -1 means no column gets key handling.
                    int key = -1;

                    _fieldCount = format.Length;

                    for (int i = 0; i < format.Length; ++i)
                    {
                        // アイテムを作成します。
                        DataColumn column = new DataColumn();

                        // Every column is typed as string, which is what lets the getters cast
                        // values with (string).
                        column.DataType = System.Type.GetType("System.String");

                        column.ColumnName = format[i];

                        if (format[i] == "JLAC10")
                            key = i;
                        column.AutoIncrement = false;
                        column.ReadOnly = false;
                        column.Unique = false;
                        // テーブルにアイテムを追加
                        hcItemBasicInfoTable.Columns.Add(column);
                    }

                    // このデータテーブルの主キーはJLAC10
                    DataColumn[] columns = new DataColumn[1];
                    columns[0] = hcItemBasicInfoTable.Columns["JLAC10"];
                    // Making JLAC10 the primary key enables Rows.Find and makes Rows.Add reject a
                    // duplicate combined key; that exception is caught below and reported as a
                    // load error, so an item code may appear only once per institution group.
                    hcItemBasicInfoTable.PrimaryKey = columns;

                    // JLAC10が17の長さを持っている場合に、その中にXXXXXXXXXXXXXXXXXがあったら、__GROUP_NOをXXXXXXXXXXXXXXXXXに汚染する。
                    string __GROUP_NO = all17x;
                    // Marks the current line as a group marker so it is not inserted; reset for
                    // every data line.
                    bool setVirus = false;

                    while (!cReader.EndOfStream)
                    {
                        // Empty lines and lines starting with # are skipped without changing the
                        // current group.
                        strLine = cReader.ReadLine();
                        // 行頭が#以外の場合
                        if (strLine.Length > 0 && strLine[0] != '#')
                        {
                            // １行ずつカンマで分解して配列に設定
                            items = strLine.Split(',');

                            // テーブルの作成
                            setVirus = false;
                            DataRow row = hcItemBasicInfoTable.NewRow();
                            for (int i = 0; i < format.Length; ++i)
                            {
                                // この列のタグがJLAC10の時
                                if (i == key)
                                {
                                    // 明示的な健診機関番号を使って健診機関用の基準値csvファイルを通常は作ってもらっているはずなので、
                                    // そういうデータが来た時はXXXXXXXXXXXXXXXXXを省略して100_1234567890 と書けば良いことにする。
                                    // 17桁なのに__GROUP_NOより前に_が２文字以上出てくるのはエラーにする。
                                    if (items[i].Substring(0, 2) == "XX" && items[i].Length != 17)
                                    {
                                        // Codes starting with XX must be full 17-character
                                        // institution numbers. A code shorter than two characters
                                        // makes Substring throw, which also surfaces as a load
                                        // error.
                                        throw new Exception("健診機関用の基準値項目ファイルに、XXで始まる17桁でないコードがあった.健診機関番号の１７桁化の方法が間違っているのではないか？" + items[i]);
                                    }
                                    // A 17-character value with seven leading X's is a marker
                                    // line: it becomes the group for all following rows until the
                                    // next marker, and its own row is dropped. Example: after
                                    // "XXXXXXX1234567890", item "1A020" gets key
                                    // "____________1A020_XXXXXXX1234567890".
                                    if (items[i].Length == 17 && items[i].Substring(0, 7) == "XXXXXXX")
                                    {
                                        __GROUP_NO = items[i];
                                        setVirus = true;
                                    }
                                    else if (items[i].Length < 17)
                                    {
                                        // Short codes are left-padded with underscores to 17
                                        // characters, so the Substring below takes the whole
                                        // padded value.
                                        items[i] = items[i].PadLeft(17, '_');
                                        row[i] = items[i].Substring(items[i].Length - 17, 17) + "_" + __GROUP_NO;
                                    }
                                    else
                                    {
                                        // Codes of 17 or more characters that are not markers are
                                        // used neither padded nor truncated.
                                        row[i] = items[i] + "_" + __GROUP_NO;
                                    }
                                }
                                else
                                {
                                    // Lines are split on every comma, so a value cannot itself
                                    // contain a comma.
                                    row[i] = items[i];
                                }
                            }

                            // setVirus=trueな時はインサートしない。これをtrueにした後の__GROUP_NOがxxxxxxxxxxxxxxxxxなら、tsunikaのfileの作られ方から言って、何もいない筈なので、fileがない と同義だからだ。
                            if (!setVirus)
                            {
                                // Before any marker line, rows are stored under the all-X default
                                // number, which is the fallback every lookup uses.
                                hcItemBasicInfoTable.Rows.Add(row);
                            }
                        }
                    }
                    // これはItemInfoNormal.csvをロードした直後のことだと思われる
                    hcItemBasicInfoTableOriginal = hcItemBasicInfoTable.Copy();

                    // ファイルを閉じる
                    cReader.Close();
                }
                catch (Exception e)
                {
                    // The reader is also closed here because the try block closes it only on
                    // success; the new exception keeps only the message of the original one, not
                    // its type.
                    cReader.Close();
                    throw new Exception("健診機関用の基準値項目ファイルの読み込み中にエラーが発生." + e.Message);
                }
            }
            else
            {
                // A missing file aborts construction, so every instance holds a loaded table and
                // snapshot.
                throw new Exception("健診機関用の基準値項目ファイルが見つかりません.エラー");
            }
        }

        /// <summary>
        /// 健診機関用csvファイルには「通常パス」に記述されている項目基準値の中に同じ健診機関以外の項目基準値が入っている場合があり、
        /// そのままの記述方法だと、同じ検査項目について複数の検査項目基準値がcsvに書かれていることになって不適切になることがある。
        /// そこでそれを健診機関対応に正規化する作業をするためのメソッド。
        /// </summary>
        private void AddNormalized(string jlac, string low, string high, string kenshinNo)
        {
            // NewRow only gives the row the table's schema; it joins the table at Rows.Add.
            DataRow row = hcItemBasicInfoTable.NewRow();
            if (jlac.Length < 17)
            {
                // Padding again does nothing to a code SetNormalized has already padded.
                jlac = jlac.PadLeft(17, '_');
            }
            for (int i = 0; i < _fieldCount; i++)
            {
                // Every field starts as empty text, so columns other than the four range columns
                // hold "" rather than DBNull, which keeps the getters' (string) casts valid.
                row[i] = "";
            }
            row["JLAC10"] = jlac + "_" + kenshinNo.PadLeft(17, 'X');
            // The same low and high go into the male and female columns, so one range serves both
            // sexes.
            row["MLOW"] = low;
            row["MHIGH"] = high;
            row["FLOW"] = low;
            row["FHIGH"] = high;
            // SetNormalized calls this only after finding no row under the target key, so this add
            // cannot collide on the primary key.
            hcItemBasicInfoTable.Rows.Add(row);
        }

        /// <summary>
        /// 健診機関用csvファイルには「通常パス」に記述されている項目基準値の中に同じ健診機関以外の項目基準値が入っている場合があり、
        /// そのままの記述方法だと、同じ検査項目について複数の検査項目基準値がcsvに書かれていることになって不適切になることがある。
        /// そこでそれを健診機関対応に正規化する作業をするためのメソッド。
        /// </summary>
        public void SetNormalized(string jlac, string low, string high)
        {
            jlac = jlac.PadLeft(17, '_');
            // The selected institution's row is tried first.
            DataRow row = hcItemBasicInfoTable.Rows.Find(jlac + "_" + _targetKenshinKikan);
            if (row == null)
            {
                // When the fallback finds the default-institution row, that shared row is the one
                // overwritten, so the new range also applies to every other institution without a
                // row of its own.
                row = hcItemBasicInfoTable.Rows.Find(jlac + "_" + all17x);
            }
            if (row != null)
            {
                row["MLOW"] = low;
                row["MHIGH"] = high;
                row["FLOW"] = low;
                row["FHIGH"] = high;
            }
            else
                AddNormalized(jlac, low, high, _targetKenshinKikan);
        }


        /// <summary>
        /// 特定健診用の標準検査項目基準値テーブルを引き、指定したJLAC10コードについて、男性の代表基準値（下限）を取得する
        /// 健診機関用の検査項目基準値テーブルにその検査項目コードが見つからない時は、特定健診用の標準検査項目基準値テーブルをひき、
        /// それでも見つからない時はnullを返す。
        /// </summary>
        public string GetNormalizedMaleLow(string jlac)
        {
            DataRow row;
            // Pads as the constructor did, so "1A020" is looked up as "____________1A020_"
            // followed by the institution number.
            jlac = jlac.PadLeft(17, '_');
            try
            {
                row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + _targetKenshinKikan);
            }
            catch (Exception e)
            {
                throw new Exception("HcItemBasicInfo.GetNormalizedMaleLow(" + jlac + "_" + _targetKenshinKikan + ")  エラー" + e.Message);
            }
            try
            {
                if (row == null)
                {
                    // No row for the selected institution, so the default all-X row is tried.
                    row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + all17x);
                }
                if (row != null)
                {
                    // MLOW holds text from the file or "" from AddNormalized, so a row that exists
                    // returns a string, possibly empty, while null means the code is in neither
                    // row.
                    return (string)row["MLOW"];
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                // The message names the default key even when the row came from the first lookup.
                throw new Exception("HcItemBasicInfo.GetNormalizedMaleLow(" + jlac + "_" + all17x + ")  エラー" + e.Message);
            }
        }

        /// <summary>
        /// 特定健診用の標準検査項目基準値テーブルを引き、指定したJLAC10コードについて、男性の代表基準値（上限）を取得する
        /// 健診機関用の検査項目基準値テーブルにその検査項目コードが見つからない時は、特定健診用の標準検査項目基準値テーブルをひき、
        /// それでも見つからない時はnullを返す。
        /// </summary>
        public string GetNormalizedMaleHigh(string jlac)
        {
            DataRow row;
            // Same two-step lookup as GetNormalizedMaleLow, but reads MHIGH.
            jlac = jlac.PadLeft(17, '_');
            try
            {
                row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + _targetKenshinKikan);
            }
            catch (Exception e)
            {
                throw new Exception("HcItemBasicInfo.GetNormalizedMaleHigh(" + jlac + "_" + _targetKenshinKikan + ")  エラー" + e.Message);
            }
            try
            {
                if (row == null)
                {
                    row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + all17x);
                }
                if (row != null)
                {
                    return (string)row["MHIGH"];
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                throw new Exception("HcItemBasicInfo.GetNormalizedMaleHigh(" + jlac + "_" + all17x + ")  エラー" + e.Message);
            }
        }

        /// <summary>
        /// 特定健診用の標準検査項目基準値テーブルを引き、指定したJLAC10コードについて、女性の代表基準値（下限）を取得する
        /// 健診機関用の検査項目基準値テーブルにその検査項目コードが見つからない時は、特定健診用の標準検査項目基準値テーブルをひき、
        /// それでも見つからない時はnullを返す。
        /// </summary>
        public string GetNormalizedFemaleLow(string jlac)
        {
            DataRow row;
            // Same two-step lookup, reading FLOW; after SetNormalized it equals MLOW.
            jlac = jlac.PadLeft(17, '_');
            try
            {
                row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + _targetKenshinKikan);
            }
            catch (Exception e)
            {
                throw new Exception("HcItemBasicInfo.GetNormalizedFemaleLow(" + jlac + "_" + _targetKenshinKikan + ")  エラー" + e.Message);
            }
            try
            {
                if (row == null)
                {
                    row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + all17x);
                }
                if (row != null)
                {
                    return (string)row["FLOW"];
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                throw new Exception("HcItemBasicInfo.GetNormalizedFemaleLow(" + jlac + "_" + all17x + ")  エラー" + e.Message);
            }
        }

        /// <summary>
        /// 特定健診用の標準検査項目基準値テーブルを引き、指定したJLAC10コードについて、女性の代表基準値（上限）を取得する
        /// 健診機関用の検査項目基準値テーブルにその検査項目コードが見つからない時は、特定健診用の標準検査項目基準値テーブルをひき、
        /// それでも見つからない時はnullを返す。
        /// </summary>
        public string GetNormalizedFemaleHigh(string jlac)
        {
            DataRow row;
            // Same two-step lookup, reading FHIGH; after SetNormalized it equals MHIGH.
            jlac = jlac.PadLeft(17, '_');
            try
            {
                row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + _targetKenshinKikan);
            }
            catch (Exception e)
            {
                throw new Exception("HcItemBasicInfo.GetNormalizedFemaleHigh(" + jlac + "_" + _targetKenshinKikan + ")  エラー" + e.Message);
            }
            try
            {
                if (row == null)
                {
                    row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + all17x);
                }
                if (row != null)
                {
                    return (string)row["FHIGH"];
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                throw new Exception("HcItemBasicInfo.GetNormalizedFemaleHigh(" + jlac + "_" + all17x + ")  エラー" + e.Message);
            }
        }

        /// <summary>
        /// 特定健診用の標準検査項目基準値テーブルを引き、指定したJLAC10コードについて、入力値の下限値を取得する
        /// 健診機関用の検査項目基準値テーブルにその検査項目コードが見つからない時は、特定健診用の標準検査項目基準値テーブルをひき、
        /// それでも見つからない時はnullを返す。
        /// </summary>
        public string GetInputLow(string jlac)
        {
            DataRow row;
            jlac = jlac.PadLeft(17, '_');
            try
            {
                row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + _targetKenshinKikan);
            }
            catch (Exception e)
            {
                throw new Exception("HcItemBasicInfo.GetInputLow(" + jlac + "_" + _targetKenshinKikan + ")  エラー" + e.Message);
            }
            try
            {
                if (row == null)
                {
                    row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + all17x);
                }
                if (row != null)
                {
                    // INPUTLOW must be among the header's column names; otherwise the indexer
                    // throws and the error is rewrapped here. Rows made by AddNormalized hold ""
                    // in this column.
                    return (string)row["INPUTLOW"];
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                throw new Exception("HcItemBasicInfo.GetInputLow(" + jlac + "_" + all17x + ")  エラー" + e.Message);
            }
        }

        /// <summary>
        /// 特定健診用の標準検査項目基準値テーブルを引き、指定したJLAC10コードについて、入力値の上限値を取得する
        /// 健診機関用の検査項目基準値テーブルにその検査項目コードが見つからない時は、特定健診用の標準検査項目基準値テーブルをひき、
        /// それでも見つからない時はnullを返す。
        /// </summary>
        public string GetInputHigh(string jlac)
        {
            DataRow row;
            jlac = jlac.PadLeft(17, '_');
            try
            {
                row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + _targetKenshinKikan);
            }
            catch (Exception e)
            {
                throw new Exception("HcItemBasicInfo.GetInputHigh(" + jlac + "_" + _targetKenshinKikan + ")  エラー" + e.Message);
            }
            try
            {
                if (row == null)
                {
                    row = this.hcItemBasicInfoTable.Rows.Find(jlac + "_" + all17x);
                }
                if (row != null)
                {
                    // INPUTHIGH, like INPUTLOW, is never written by SetNormalized, so it keeps the
                    // loaded value or "" for rows it added.
                    return (string)row["INPUTHIGH"];
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                throw new Exception("HcItemBasicInfo.GetInputHigh(" + jlac + "_" + all17x + ")  エラー" + e.Message);
            }
        }
    }
}
