/*
 * Keeps the checkup items entered for one document in the inherited data table, keyed by item
 * code, and checks them against item definitions loaded into an HcXmlItemInfo at construction.
 * AddItem is the entry point. A known code gets a row with a computed section label, and a
 * repeated code only fills a blank or 未実施 value. A code whose XMLITEM_OBS is "0" is passed to
 * AddAuthor, which writes the value into the AUTHOR column of each linked author row. The Check
 * methods read those rows back, together with the definitions, to decide presence, reasons,
 * targets and dependency conditions.
 */
using System;
using System.Data;

namespace generateHL7CDAcp
{
    public class HcPrnDataPack : HcgPrnCommonDataPack
    {
        private HcXmlItemInfo _hcXmlItemInfo;
        private HcCDAHandler _CDAHandler;

        public HcPrnDataPack(HcCDAHandler aHandler, string infoFileName, string extraFileName)
        {
            _CDAHandler = aHandler;

            // The handler's template supplies the directory from which the info and extra files
            // are read.
            _hcXmlItemInfo = new HcXmlItemInfo(aHandler.GetTemplate().GetcdaTemplateDirectoryPath(), infoFileName, extraFileName);
        }
        public HcXmlItemInfo GetHcXmlItemInfo()
        {
            return (_hcXmlItemInfo);
        }
        public void Clean()
        {
            // Clearing is done entirely by the inherited SuperClean.
            this.SuperClean();
        }
        public bool AddAuthor(string jlacCode, string val)
        {
            string[] arrAuthorCode = new string[10];      // 原因著者コード最大10個まで
            int counte;
            int idx;

            // GetAuthorSource fills the array with the author codes linked to this code and
            // returns how many there are; zero means nothing is written and false is returned.
            counte = _hcXmlItemInfo.GetAuthorSource(jlacCode, arrAuthorCode);
            if (counte == 0) return false;
            DataRow rw;

            for (idx = 0; idx < counte; idx++)
            {
                // Author codes with no definition are skipped.
                if (_hcXmlItemInfo.GetRow(arrAuthorCode[idx]) != null)
                {
                    if ((rw = _aDataTable.Rows.Find(arrAuthorCode[idx])) != null)
                    {
                        rw[(int)DataTableColumnIndex.AUTHOR] = val;
                    }
                    else
                    {
                        // A missing author row is first created with an empty value. AddItem sends
                        // a code whose XMLITEM_OBS is "0" back into AddAuthor instead of creating
                        // a row, so this second Find can still come back empty.
                        this.AddItem(arrAuthorCode[idx], "");
                        if ((rw = _aDataTable.Rows.Find(arrAuthorCode[idx])) != null) rw[(int)DataTableColumnIndex.AUTHOR] = val;
                    }
                }
            }

            return (true);
        }
        public bool CheckExistReason(string jlac)
        {
            string cd1;

            // An item with no reason code defined needs nothing, so the check passes.
            if ((cd1 = _hcXmlItemInfo.GetBatteryRson(jlac)) == null) return true;

            // データテーブルにこの項目は存在するか?
            DataRow rw;
            if ((rw = this._aDataTable.Rows.Find(cd1)) != null)
            {
                // 入力されているかチェック
                if (((string)rw[(int)DataTableColumnIndex.VALUE]).Trim() != "") return true; else return false;
            }

            // A defined reason whose row was never added counts as missing.
            return false;
        }
        public bool CheckExistTarget(string jlac)
        {
            string cd1;

            // Null means there is no target rule, so the check passes, while an empty code fails
            // outright.
            if ((cd1 = _hcXmlItemInfo.GetBatteryRson1(jlac)) == null) return true;
            if (cd1 == "") return false;

            // データテーブルにこの項目は存在するか?
            DataRow rw;
            if ((rw = this._aDataTable.Rows.Find(cd1)) != null)
            {
                // 入力されているかチェック
                string value1 = ((string)rw[(int)DataTableColumnIndex.VALUE]).Trim();
                if (value1 != "")
                {
                    // Only the stored values "1" and "2" count as a present target; any other text
                    // fails.
                    if (value1 == "1" || value1 == "2") return true; else return false;
                }
                else return false;
            }

            return false;
        }
        public bool isDependent(string jlac)
        {
            string cd1;
            if ((cd1 = _hcXmlItemInfo.GetdependedCode(jlac)) == null) return false;
            // True only when a non-empty dependency code is defined for the item.
            if (cd1.Length > 0) return true; else return false;
        }
        public bool CheckDependent(bool validFlag, string jlac)
        {
            string cd1;
            int chkVal;
            int critVal;

            // Items with no dependency code pass.
            if ((cd1 = _hcXmlItemInfo.GetdependedCode(jlac)) == null) return true;
            if (cd1.Length == 0) return true;

            // 依存コードの検査
            string dimStr;
            string sign;
            // Both the threshold and the comparison sign must be defined for the dependency,
            // otherwise the check fails.
            if ((dimStr = _hcXmlItemInfo.GetColumnData(cd1, "XMLITEM_ABNORMAL")) == null) return false;
            if ((sign = _hcXmlItemInfo.GetColumnData(cd1, "XMLITEM_ABFLAG")) == null) return false;

            // 依存する要素の値を取得
            DataRow rw;
            // An absent dependency row gives the inverse of validFlag.
            if ((rw = this._aDataTable.Rows.Find(cd1)) == null) return (!validFlag);

            try
            {
                // A stored value or threshold that is not an integer makes the check fail.
                chkVal = int.Parse((string)rw[(int)DataTableColumnIndex.VALUE]);
                critVal = int.Parse(dimStr);
            }
            catch
            {
                return false;
            }

            // Signs "1" to "4" select greater than, not equal, less than and equal. When the
            // comparison holds the result is !validFlag, otherwise validFlag; sign "1", threshold
            // "100", stored "120" and validFlag true give false.
            if (sign == "1")
            {
                if (chkVal > critVal) return (!validFlag); else return (validFlag);
            }
            else if (sign == "2")
            {
                if (chkVal != critVal) return (!validFlag); else return (validFlag);
            }
            else if (sign == "3")
            {
                if (chkVal < critVal) return (!validFlag); else return (validFlag);
            }
            else if (sign == "4")
            {
                if (chkVal == critVal) return (!validFlag); else return (validFlag);
            }

            // Any other sign fails.
            return false;
        }
        public string GetValidValue(string jlac)
        {
            DataRow rw;
            // GetStoredRow is the inherited lookup, and a missing row yields an empty string
            // rather than null.
            if ((rw = GetStoredRow(jlac)) != null) return (string)rw[(int)DataTableColumnIndex.VALUE];
            return ("");
        }
        public bool CheckValidExisted(string jlac)
        {
            DataRow rw;
            bool flag = false;
            // value check
            if ((rw = GetStoredRow(jlac)) != null)
            {
                // Blank, 未実施 and 測定不能 all count as no result, which leaves the decision to the
                // author check below.
                if ((string)rw[(int)DataTableColumnIndex.VALUE] == "" || (string)rw[(int)DataTableColumnIndex.VALUE] == "未実施" || (string)rw[(int)DataTableColumnIndex.VALUE] == "測定不能") flag = false; else flag = true;
            }
            else flag = false;
            // author check
            if (flag == false)
            {
                string[] arrAuthorCode = new string[10];      // 原因著者コード最大10個まで
                int counte;

                // 原因コード->原因著者コードを取得
                if ((counte = _hcXmlItemInfo.GetAuthorSource(jlac, arrAuthorCode)) == 0) return false;
                for (int idx = 0; idx < counte; idx++)
                {
                    // 著者が見つかったか
                    if ((rw = this._aDataTable.Rows.Find(arrAuthorCode[idx])) != null)
                    {
                        // The first linked author row with a non-empty AUTHOR value makes the item
                        // count as present; author codes with no row are passed over.
                        if ((string)rw[(int)DataTableColumnIndex.AUTHOR] == "") flag = false; else return true;
                    }
                    else flag = false;
                }
            }
            return flag;
        }
        public bool CheckExisted(string jlac)
        {
            DataRow rw;
            bool flag = false;
            // value check
            if ((rw = GetStoredRow(jlac)) != null)
            {
                // Unlike CheckValidExisted, only an empty string counts as missing here, so 未実施
                // and 測定不能 are treated as present.
                if ((string)rw[(int)DataTableColumnIndex.VALUE] == "") flag = false; else flag = true;
            }
            else flag = false;
            // author check
            if (flag == false)
            {
                string[] arrAuthorCode = new string[10];      // 原因著者コード最大10個まで
                int counte;

                // 原因コード->原因著者コードを取得
                if ((counte = _hcXmlItemInfo.GetAuthorSource(jlac, arrAuthorCode)) == 0) return (false);
                for (int idx = 0; idx < counte; idx++)
                {
                    // 著者が見つかったか
                    if ((rw = this._aDataTable.Rows.Find(arrAuthorCode[idx])) != null)
                    {
                        if ((string)rw[(int)DataTableColumnIndex.AUTHOR] == "") flag = false; else return true;
                    }
                    else flag = false;
                }
            }
            return flag;
        }
        public bool AddItem(string jlacCode, string val)
        {
            // 情報ファイルからコードから表示位置を取得する
            DataRow rw;
            DataRow rwInfo;
            // A code with no definition is ignored but still reported as success.
            if ((rwInfo = _hcXmlItemInfo.GetRow(jlacCode)) != null)
            {
                // １項目の情報取得
                if ((rw = this._aDataTable.Rows.Find(jlacCode)) != null)
                {
                    // An existing row is overwritten only while it holds nothing or 未実施; otherwise
                    // the first value stays and false is returned.
                    if ((string)rw[(int)DataTableColumnIndex.VALUE] == "" || (string)rw[(int)DataTableColumnIndex.VALUE] == "未実施")
                    {
                        rw[(int)DataTableColumnIndex.VALUE] = val;
                        return true;
                    }
                    else return (false);
                }
                // Items with XMLITEM_OBS "0" get no row of their own, and their value goes into
                // the AUTHOR column of the linked authors.
                if ((string)rwInfo["XMLITEM_OBS"] == "0")
                {
                    // 著者と見做して納める
                    return (this.AddAuthor(jlacCode, val));
                }

                // 行を生成する
                rw = this._aDataTable.NewRow();
                // The first two columns are copied from the definition under the inherited column
                // names.
                rw[0] = rwInfo[_aDataTableColumnName[0]];
                rw[1] = rwInfo[_aDataTableColumnName[1]];
                rw[(int)DataTableColumnIndex.XMLITEM_17CODE] = jlacCode;

                // 比較方法ラベルを算出
                string tmp_case10 = "0";
                // Of CASE06 to CASE10, the last one that is not "0" wins, so CASE07 "2" and CASE09
                // "5" give "5", and all "0" leave "0".
                if ((string)rwInfo["XMLITEM_CASE06"] != "0") tmp_case10 = (string)rwInfo["XMLITEM_CASE06"];
                if ((string)rwInfo["XMLITEM_CASE07"] != "0") tmp_case10 = (string)rwInfo["XMLITEM_CASE07"];
                if ((string)rwInfo["XMLITEM_CASE08"] != "0") tmp_case10 = (string)rwInfo["XMLITEM_CASE08"];
                if ((string)rwInfo["XMLITEM_CASE09"] != "0") tmp_case10 = (string)rwInfo["XMLITEM_CASE09"];
                if ((string)rwInfo["XMLITEM_CASE10"] != "0") tmp_case10 = (string)rwInfo["XMLITEM_CASE10"];
                // The section label joins CASE01 to CASE05, the value chosen above, CASE11 and
                // CASE12 into one string.
                rw[(int)DataTableColumnIndex.SECTION] = string.Concat(
                              (string)rwInfo["XMLITEM_CASE01"],
                              (string)rwInfo["XMLITEM_CASE02"],
                              (string)rwInfo["XMLITEM_CASE03"],
                              (string)rwInfo["XMLITEM_CASE04"],
                              (string)rwInfo["XMLITEM_CASE05"],
                              tmp_case10,
                              (string)rwInfo["XMLITEM_CASE11"],
                              (string)rwInfo["XMLITEM_CASE12"]);

                // needed reasons code for author id generation
                rw[(int)DataTableColumnIndex.AUTHOR] = "";

                // The AUTHOR column is set to an empty string just above so that the later string
                // casts and comparisons on it work for every new row.
                rw[(int)DataTableColumnIndex.VALUE] = val;
                this._aDataTable.Rows.Add(rw);
            }

            return (true);
        }
        public int CheckData()
        {
            // Delegates to the inherited check and returns its result unchanged.
            return (this.SuperCheckData());
        }
    }
}
