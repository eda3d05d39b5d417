/*
 * Loads a per-item definition table from a comma-separated file into one DataTable keyed by a
 * 17-character JLAC code, optionally extended by a second user file with the same columns, and
 * answers per-code questions about it. Most lookups go through Rows.Find on that key and return
 * null for unknown codes, while group queries scan or filter the XMLITEM_BAT and XMLITEM_BATREL
 * columns. Reference ranges are delegated to an HcItemBasicInfo that SetNormalizedInfo must create
 * first, and SetSex chooses whether its male or female ranges are read. Most methods wrap failures
 * in a new Exception naming the method.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Text;

namespace generateHL7CDAcp
{
    public class HcXmlItemInfo
    {
        /// <summary>
        /// One row per item, kept in load order (main file first, then the extension file); every
        /// column is a string and XMLITEM_17CODE is the primary key.
        /// </summary>
        protected DataTable hcItemInfoTable;

        private HcItemBasicInfo _hcItemBasicInfo;
        /// <summary>
        /// Sex code set by SetSex; only "1" selects male ranges.
        /// </summary>
        private string _personalSex;

        public HcXmlItemInfo(string path, string infoFileName, string extraFileName)
        {
            string fileName = infoFileName;

            // A backslash separator is placed between path and file name.
            string fullName = path + @"\" + fileName;
            string[] columnNames = null;
            string[] extColumnNames = null;
            string[] extLabels = null;

            string[] readTemp;
            StreamReader sr1;
            string rl = null;
            // rl, columnCount and rowColumnCount are declared before the try so the catch blocks
            // can report the line being read and its field count.
            int columnCount = 0;
            int rowColumnCount = 0;
            DataColumn dc;
            DataRow dRow;
            int keyPos = 0;
            int col;
            DataColumn[] keyColumn;
            int colLoop1;

            try
            {
                sr1 = new StreamReader(fullName, System.Text.Encoding.Default);
                try
                {
                    // The first header line is discarded, the second gives the column names and
                    // the third is only read past, so data starts on the fourth line.
                    rl = sr1.ReadLine();
                    columnNames = rl.Split(',');
                    columnCount = 0;
                    rl = sr1.ReadLine();
                    columnNames = rl.Split(',');
                    rl = sr1.ReadLine();
                    extColumnNames = rl.Split(',');

                    this.hcItemInfoTable = new DataTable("xmlItemInfo");
                    keyPos = 0;
                    columnCount = columnNames.Length;

                    for (colLoop1 = 0; colLoop1 < columnNames.Length; colLoop1++)
                    {
                        dc = new DataColumn();
                        dc.DataType = System.Type.GetType("System.String");
                        dc.ColumnName = columnNames[colLoop1];
                        // Remembers the key column's position so each data line's key field can be
                        // length-checked before its row is built.
                        if (columnNames[colLoop1] == "XMLITEM_17CODE") { keyPos = colLoop1; }
                        dc.AutoIncrement = false;
                        dc.ReadOnly = false;
                        dc.Unique = false;
                        this.hcItemInfoTable.Columns.Add(dc);
                    }
                    // Setting the primary key enables Rows.Find in the lookup methods and rejects
                    // duplicate codes as rows are added.
                    keyColumn = new DataColumn[1];
                    keyColumn[0] = this.hcItemInfoTable.Columns["XMLITEM_17CODE"];
                    this.hcItemInfoTable.PrimaryKey = keyColumn;

                    while (sr1.EndOfStream == false)
                    {
                        rl = sr1.ReadLine();
                        readTemp = rl.Split(',');
                        rowColumnCount = readTemp.Length;
                        // Every main-file code must be exactly 17 characters, and nothing is
                        // padded here, unlike the extension file. An empty line also fails this
                        // check, because its single field has length 0.
                        if (readTemp[keyPos].Length < 17 || readTemp[keyPos].Length > 17)
                        {
                            throw new Exception(fileName + "にコード長が１７桁未満または17桁以上の検査コードが存在したので終了(" + readTemp[keyPos] + ")");

                        }
                        dRow = this.hcItemInfoTable.NewRow();
                        // Fields fill columns by position: a line with more fields than columns
                        // throws, and columns beyond the line's last field stay DBNull.
                        for (col = 0; col < readTemp.Length; col++)
                        {
                            dRow[col] = readTemp[col];
                            
                        }
                        // A duplicate XMLITEM_17CODE makes Rows.Add throw a constraint error.
                        this.hcItemInfoTable.Rows.Add(dRow);
                    }
                }
                catch (Exception e)
                {
                    // The message carries the column count, the failing line's field count and the
                    // line text; the outer catch then wraps it again with the file path.
                    throw new Exception("HcXmlItemInfo.HcXmlItemInfo(*)  エラー" + columnCount.ToString() + ":" + rowColumnCount.ToString() + rl + e.Message);
                }
                finally
                {
                    sr1.Close();
                }
            }
            catch (Exception e)
            {
                throw new Exception("HcXmlItemInfo.HcXmlItemInfo(*)  エラー1" + fullName + e.Message);

            }

            fileName = extraFileName;
            fullName = path + @"\" + fileName;
            // The extension file is optional; when it is absent the table holds only the main
            // file's rows.
            if (File.Exists(fullName) == true)
            {
                sr1 = new StreamReader(fullName, System.Text.Encoding.Default);

                try
                {
                    // The extension file uses the same three-line header layout as the main file,
                    // and only its second line, the column names, is used.
                    rl = sr1.ReadLine();
                    extLabels = rl.Split(',');
                    rl = sr1.ReadLine();
                    extColumnNames = rl.Split(',');
                    rl = sr1.ReadLine();
                    extLabels = rl.Split(',');
                    // Each position stays 0 if its column name is absent from the header.
                    int code17Pos = 0;
                    int authorItem17Pos = 0;
                    int depend17Pos = 0;
                    for (col = 0; col < extColumnNames.Length; col++)
                    {
                        // The extension file must list exactly the main file's columns in the same
                        // order, since its rows go into the same table by position.
                        if (columnNames.Length != extColumnNames.Length || columnNames[col] != extColumnNames[col])
                        {
                            throw new Exception(fileName + "とXMLhc18tab.csvとでフィールド構成が異なるので処理できない.");
                        }
                        else
                        {
                            if (columnNames[col] == "XMLITEM_17CODE")
                            {
                                code17Pos = col;
                            }
                            if (columnNames[col] == "XMLITEM_AUTHORITEM")
                            {
                                authorItem17Pos = col;
                            }
                            if (columnNames[col] == "XMLITEM_DEPEND")
                            {
                                depend17Pos = col;
                            }
                        }
                    }

                    while (sr1.EndOfStream == false)
                    {
                        rl = sr1.ReadLine();
                        readTemp = rl.Split(',');
                        // Extension codes shorter than 17 characters are left-padded with '_' to
                        // the key length, so "ABC" becomes fourteen underscores followed by "ABC".
                        // Empty fields stay empty and longer ones abort loading. Lookups for such
                        // items must use the padded form.
                        if (readTemp[code17Pos].Length < 17 && readTemp[code17Pos].Length > 0)
                        {
                            readTemp[code17Pos] = readTemp[code17Pos].PadLeft(17, '_');
                        }
                        else if (readTemp[code17Pos].Length > 17)
                        {
                            throw new Exception(fileName + "にコード長が１７桁を超える検査コードが存在したので終了(" + readTemp[code17Pos] + ")");

                        }
                        // Author-item and dependency codes are padded the same way, so they
                        // compare equal to padded XMLITEM_17CODE values in the filters and lookups
                        // that use them.
                        if (readTemp[authorItem17Pos].Length < 17 && readTemp[authorItem17Pos].Length > 0)
                        {
                            readTemp[authorItem17Pos] = readTemp[authorItem17Pos].PadLeft(17, '_');
                        }
                        else if (readTemp[authorItem17Pos].Length > 17)
                        {
                            throw new Exception(fileName + "にコード長が１７桁を超える検査コードが存在したので終了(" + readTemp[authorItem17Pos] + ")");

                        }
                        if (readTemp[depend17Pos].Length < 17 && readTemp[depend17Pos].Length > 0)
                        {
                            readTemp[depend17Pos] = readTemp[depend17Pos].PadLeft(17, '_');
                        }
                        else if (readTemp[depend17Pos].Length > 17)
                        {
                            throw new Exception(fileName + "にコード長が１７桁を超える検査コードが存在したので終了(" + readTemp[depend17Pos] + ")");

                        }
                        // Rows join the main file's rows in the same table, so an extension code
                        // equal to an existing code throws a constraint error.
                        dRow = this.hcItemInfoTable.NewRow();
                        for (col = 0; col < readTemp.Length; col++)
                        {
                            dRow[col] = readTemp[col];
                        }
                        this.hcItemInfoTable.Rows.Add(dRow);

                    }
                }
                catch (Exception e)
                {
                    throw new Exception("HcXmlItemInfo.HcXmlItemInfo()  ユーザ拡張項目情報の追加エラー" + e.Message);
                }
                finally
                {

                    sr1.Close();
                }

            }

        }

        /// <summary>
        /// Builds the range data from path and itemNormalFileName and replaces any earlier
        /// instance; until this runs, every method that uses _hcItemBasicInfo throws on the null
        /// field. Any failure is rethrown with this method's name prefixed to the message.
        /// </summary>
        public void SetNormalizedInfo(string path, string itemNormalFileName)
        {
            try
            {
                _hcItemBasicInfo = new HcItemBasicInfo(path, itemNormalFileName);
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.SetNormalizedInfo()  エラー" + e.Message);
            }
        }

        public void ResetNormalizedInfo()
        {
            _hcItemBasicInfo.Reset();
        }

        public void SetKenshinNo(string no)
        {
            _hcItemBasicInfo.SetKenshinNo(no);
        }

        /// <summary>
        /// The value persists until the next SetSex, so it has to be set for each person before
        /// their ranges are read.
        /// </summary>
        public void SetSex(string sex)
        {
            _personalSex = sex;
        }

        public string GetSex()
        {
            return (_personalSex);
        }


        public HcItemBasicInfo GetSetNormalizedInfo()
        {
            return(this._hcItemBasicInfo);
        }

        /// <summary>
        /// Number of loaded rows, main and extension files together.
        /// </summary>
        public int GetCounts()
        {
            try
            {
                return this.hcItemInfoTable.Rows.Count;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetCounts()  エラー" + e.Message);
            }

        }

        /// <summary>
        /// Gives the code at position i in load order, so callers can walk every item with
        /// GetCounts. An index at or past the end returns "" instead of throwing, while a negative
        /// index throws.
        /// </summary>
        public string GetOrderedJlac(int i)
        {
            try
            {
                if (i >= this.hcItemInfoTable.Rows.Count) { return ""; }
                return (string)this.hcItemInfoTable.Rows[i]["XMLITEM_17CODE"];
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetOrderedJlac()  エラー" + e.Message);
            }
        }

        /// <summary>
        /// Scans every row and collects the codes whose XMLITEM_BAT equals groupCode, in load
        /// order; no match gives an empty collection.
        /// </summary>
        public Collection<string> GetJlacListFromGroupCode(string groupCode)
        {
            Collection<string> retList = new Collection<string>();
            try
            {
                string thisGrp;
                for (int i = 0; i < this.hcItemInfoTable.Rows.Count; i++)
                {
                    thisGrp = (string)this.hcItemInfoTable.Rows[i]["XMLITEM_BAT"];
                    if (groupCode == thisGrp)
                    {
                        retList.Add((string)this.hcItemInfoTable.Rows[i]["XMLITEM_17CODE"]);
                    }
                }
                return retList;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetJlacListFromGroupCode()  エラー" + e.Message);
            }
        }

        /// <summary>
        /// Passes the code and range straight to the HcItemBasicInfo, so SetNormalizedInfo has to
        /// have run first.
        /// </summary>
        public void SetNormalized(string jlac, string low, string high)
        {
            _hcItemBasicInfo.SetNormalized(jlac, low, high);
        }

        /// <summary>
        /// Any sex value other than "1", including null before SetSex is called, reads the female
        /// range.
        /// </summary>
        public string GetNormalizedLow(string jlac)
        {
            try
            {
                if (_personalSex == "1") 
                {
                    return (this._hcItemBasicInfo.GetNormalizedMaleLow(jlac));
                }
                return (this._hcItemBasicInfo.GetNormalizedFemaleLow(jlac));
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetNormalizedLow(" + jlac + ")  エラー" + e.Message);
            }
        }

        public string GetNormalizedHigh(string jlac)
        {
            try
            {
                if (_personalSex == "1")
                {
                    return (this._hcItemBasicInfo.GetNormalizedMaleHigh(jlac));
                }
                return (this._hcItemBasicInfo.GetNormalizedFemaleHigh(jlac));
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetNormalizedHigh(" + jlac + ")  エラー" + e.Message);
            }
        }

        /// <summary>
        /// Input limits come from HcItemBasicInfo without regard to sex, unlike the normalized
        /// range.
        /// </summary>
        public string GetInputLow(string jlac)
        {
            try
            {
                return (this._hcItemBasicInfo.GetInputLow(jlac));
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetInputLow(" + jlac + ")  エラー" + e.Message);
            }
        }

        public string GetInputHigh(string jlac)
        {
            try
            {
                return (this._hcItemBasicInfo.GetInputHigh(jlac));
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetInputHigh(" + jlac + ")  エラー" + e.Message);
            }
        }

        /// <summary>
        /// This getter and the single-column getters after it find the row by its exact
        /// 17-character key and return null when the code is unknown.
        /// </summary>
        public string GetXmlUnit(string jlac)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    return (string)drow["XMLITEM_UNIT"];
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetXmlUnit()  エラー" + e.Message);
            }

        }

        public string GetMethod(string jlac)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    return (string)drow["XMLITEM_METHOD"];
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetMethod()  エラー" + e.Message);
            }
        }

        public string GetDataType(string jlac)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    return (string)drow["XMLITEM_TYPE"];
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetDataType()  エラー" + e.Message);
            }
        }

        public string GetDataFormatLength(string jlac)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    return (string)drow["XMLITEM_FORMAT"];
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.FormatLength()  エラー" + e.Message);
            }
        }


        public string GetCode(string jlac)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    return (string)drow["XMLITEM_17CODE"];
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetCode()  エラー" + e.Message);
            }

        }

        public string GetXmlName(string jlac)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    return (string)drow["XMLITEM_NAME"];
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetXmlName()  エラー" + e.Message);
            }
        }

        public string GetValueOid(string jlac)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    return (string)drow["XMLITEM_CODEOID"];
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetValueOid()  エラー" + e.Message);
            }
        }

        public string GetItemOid(string jlac)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    return (string)drow["XMLITEM_ITEMOID"];
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetItemOid()  エラー" + e.Message);
            }
        }

        public string GetGroupCode(string jlac)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    return (string)drow["XMLITEM_BAT"];
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetGroupCode()  エラー" + e.Message);
            }
        }

        public string GetGroupRelationCode(string jlac)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    // Keeps only the first four characters of XMLITEM_BATREL, so "RSON1" gives
                    // "RSON"; a value shorter than four characters throws.
                    return ((string)drow["XMLITEM_BATREL"]).Substring(0, 4);
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetGroupRelationCode()  エラー" + e.Message);
            }
        }

        /// <summary>
        /// Fills authJlacs with the codes of all rows whose XMLITEM_AUTHORITEM equals jlac and
        /// returns how many there are. It returns 0 and leaves authJlacs untouched when jlac is not
        /// in the table, when no row names it, or when ten or more do. The caller's array therefore
        /// needs room for up to nine codes.
        /// </summary>
        public int GetAuthorSource(string jlac, string[] authJlacs)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    // Single quotes are doubled so the code can sit inside a quoted DataTable
                    // filter literal.
                    string crt = "XMLITEM_AUTHORITEM = '" + jlac.Replace("'", "''") + @"'";
                    string srt = "";
                    DataRow[] dsubrow;
                    dsubrow = this.hcItemInfoTable.Select(crt, srt);
                    if ((dsubrow.Length <= 0) || (dsubrow.Length >= 10))
                    {
                        return 0;
                    }
                    int authCodeCounts = 0;
                    for (int i = 0; i < dsubrow.Length; i++)
                    {
                        authCodeCounts++;
                        authJlacs[i] = (string)dsubrow[i]["XMLITEM_17CODE"];
                    }
                    return authCodeCounts;
                }
                return 0;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetGroupRelationCode()  エラー" + e.Message);
            }
        }


        /// <summary>
        /// Returns null both for an unknown code and for an empty XMLITEM_DEPEND, so callers only
        /// need to test for null.
        /// </summary>
        public string GetdependedCode(string jlac)
        {
            string rcode;
            rcode = this.GetColumnData(jlac, "XMLITEM_DEPEND");
            if (rcode == null) { return null; }
            if (rcode == "") { return null; }
            return rcode;
        }


        /// <summary>
        /// Looks up the group of jlac, then returns the code of the first row in that group whose
        /// XMLITEM_BATREL is exactly "RSON". Returns null if jlac is unknown, has no group, or its
        /// group has no such row.
        /// </summary>
        public string GetBatteryRson(string jlac)
        {
            string rcode;
            rcode = GetColumnData(jlac, "XMLITEM_BAT");
            if (rcode == null) { return null; }
            if (rcode == "") { return null; }

            DataRow[] relRow;
            string crt = "XMLITEM_BAT = '" + rcode.Replace("'", "''") + @"'";
            string srt = "";

            // The empty sort string leaves the row order to DataTable.Select, and the first
            // matching row found is the one returned.
            relRow=this.hcItemInfoTable.Select(crt,srt);
            for (int i = 0; i < relRow.Length; i++)
            {
                if ((string)relRow[i]["XMLITEM_BATREL"] == "RSON")
                {
                    return (string)relRow[i]["XMLITEM_17CODE"];
                }
            }
            return null;
        }


        /// <summary>
        /// Same search for "RSON1", except that a group without such a row yields "", while an
        /// unknown code or an empty group still yields null.
        /// </summary>
        public string GetBatteryRson1(string jlac)
        {
            string rcode;
            rcode = GetColumnData(jlac, "XMLITEM_BAT");
            if (rcode == null) { return null; }
            if (rcode == "") { return null; }

            DataRow[] relRow;
            string crt = "XMLITEM_BAT = '" + rcode.Replace("'", "''") + @"'";
            string srt = "";

            relRow = this.hcItemInfoTable.Select(crt, srt);
            for (int i = 0; i < relRow.Length; i++)
            {
                if ((string)relRow[i]["XMLITEM_BATREL"] == "RSON1")
                {
                    return (string)relRow[i]["XMLITEM_17CODE"];
                }
            }
            return "";
        }


        /// <summary>
        /// Generic single-column lookup; an unknown column name throws, and the error is rethrown
        /// with this method's name.
        /// </summary>
        public string GetColumnData(string jlac, string colName)
        {
            try
            {
                DataRow drow = this.hcItemInfoTable.Rows.Find(jlac);
                if (drow != null)
                {
                    return (string)drow[colName];
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetColumnData()  エラー" + e.Message);
            }
        }

        /// <summary>
        /// Returns the whole row, or null for an unknown code.
        /// </summary>
        public DataRow GetRow(string jlac)
        {
            try
            {
                return this.hcItemInfoTable.Rows.Find(jlac);
                
            }
            catch (System.Exception e)
            {
                throw new System.Exception("HcXmlItemInfo.GetRow()  エラー" + e.Message);
            }
        }

    }
}
