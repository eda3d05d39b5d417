/*
 * Builds one examinee's CDA document. The constructor loads the template and the data pack, and
 * SetTargetDocument must run before CheckSectionMandatory or write, which both add counts to that
 * document. CheckSectionMandatory counts missing mandatory items of a section and can add not-done
 * items to the pack. write fills the header, adds the pack's check errors, then appends each
 * sorted item to the body section chosen by GetItemSection. Last, it saves the file if the output
 * level and error count allow it.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace generateHL7CDAcp
{
    /// <summary>
    /// 受診者１人分のデータパックから健診結果ＣＤＡ文書を作成する
    /// </summary>
    public class HcCDAHandler
    {
        private CDATemplate _template;
        private HcPrnDataPack _prnDataPack;
        private CDADocument _targetDocument;
        /// <summary>
        /// An empty list means no -s was given, and sections then come from each item's flags.
        /// </summary>
        private List<CHSectionInfo.SectionType> _sections = new List<CHSectionInfo.SectionType>();

        public HcCDAHandler(string templatePath, string userDefinitionDir, string infoFileName, string extraFileName)
        {
            _template = new CDATemplate(templatePath, userDefinitionDir);
            _prnDataPack = new HcPrnDataPack(this, infoFileName, extraFileName);
        }

        public CDATemplate GetTemplate() { return _template; }
        public HcPrnDataPack GetPrnDataPack() { return _prnDataPack; }
        public HcXmlItemInfo GetHcXmlItemInfo() { return _prnDataPack.GetHcXmlItemInfo(); }

        public void SetNormalizedInfo(string path, string itemNormalFileName)
        {
            GetHcXmlItemInfo().SetNormalizedInfo(path, itemNormalFileName);
        }

        public void SetTargetDocument(CDADocument doc) { _targetDocument = doc; }

        // -s で指定されたセクションの並び（END まで）
        public void SetSectionIndex(CHSectionInfo.SectionType[] sections)
        {
            _sections.Clear();
            foreach (CHSectionInfo.SectionType s in sections)
            {
                // Entries after END are ignored.
                if (s == CHSectionInfo.SectionType.END) break;
                _sections.Add(s);
            }
        }

        // 項目マスタの XMLITEM_CASE01～12 からセクションごとの区分（0:対象外 1:必須 2:任意）を求める
        private string GetSectionFlags(string jlac)
        {
            HcXmlItemInfo info = GetHcXmlItemInfo();
            string gan = "0";
            // CASE06 to CASE10 fold into one character, the last of them that is not "0". For
            // example "0", "2", "1", "0", "0" gives "1". The result has eight characters, one per
            // section, indexed by (int)section.
            for (int i = 6; i <= 10; i++)
            {
                string c = info.GetColumnData(jlac, "XMLITEM_CASE" + i.ToString("00"));
                if (c != "0") gan = c;
            }
            return info.GetColumnData(jlac, "XMLITEM_CASE01") + info.GetColumnData(jlac, "XMLITEM_CASE02")
                + info.GetColumnData(jlac, "XMLITEM_CASE03") + info.GetColumnData(jlac, "XMLITEM_CASE04")
                + info.GetColumnData(jlac, "XMLITEM_CASE05") + gan
                + info.GetColumnData(jlac, "XMLITEM_CASE11") + info.GetColumnData(jlac, "XMLITEM_CASE12");
        }

        // セクションの必須項目の欠落をチェックし、欠落（または未実施・測定不能）の件数を返す
        public int CheckSectionMandatory(CHSectionInfo.SectionType section, bool logIt,
            CDAErrorLevelManager.MissingErrorLogLevel missingLevel, bool negationOutput)
        {
            HcXmlItemInfo info = GetHcXmlItemInfo();
            List<string> checkedGroups = new List<string>();
            int missing = 0;
            for (int i = 0; i < info.GetCounts(); i++)
            {
                string jlac = info.GetOrderedJlac(i);
                if (GetSectionFlags(jlac)[(int)section] != '1') continue;
                // Dependent items whose dependency check fails are not required.
                if (_prnDataPack.isDependent(jlac) && !_prnDataPack.CheckDependent(false, jlac)) continue;

                // グループ項目はどれか１つあればよい
                List<string> members = new List<string>();
                string group = info.GetGroupCode(jlac);
                if (group != null && group.Length > 0)
                {
                    // A group is checked once, under whichever member comes first in the ordered
                    // list. Any member with a valid value satisfies it.
                    if (checkedGroups.Contains(group)) continue;
                    checkedGroups.Add(group);
                    members.AddRange(info.GetJlacListFromGroupCode(group));
                }
                else
                {
                    members.Add(jlac);
                }

                bool existed = false;
                bool valid = false;
                foreach (string m in members)
                {
                    // existed means the item is present at all. valid also requires a usable
                    // value, so present but invalid is reported as not done or unmeasurable.
                    existed |= _prnDataPack.CheckExisted(m);
                    valid |= _prnDataPack.CheckValidExisted(m);
                }
                if (valid) continue;
                missing++;

                string level = "";
                // With OnEmptyErrorElseWarn, absent gives E and present but invalid gives W.
                // OnEmptyErrorElseOk logs only absent items. The item counts as missing whether or
                // not it is logged.
                switch (missingLevel)
                {
                    case CDAErrorLevelManager.MissingErrorLogLevel.AlwaysError:
                        level = "E";
                        break;
                    case CDAErrorLevelManager.MissingErrorLogLevel.OnEmptyErrorElseWarn:
                        level = existed ? "W" : "E";
                        break;
                    case CDAErrorLevelManager.MissingErrorLogLevel.OnEmptyErrorElseOk:
                        level = existed ? "" : "E";
                        break;
                    case CDAErrorLevelManager.MissingErrorLogLevel.AlwaysWarn:
                        level = "W";
                        break;
                }
                if (logIt && level.Length > 0)
                {
                    ErrorLogHandler.SetErrorMsg(CHSectionInfo.GetSectionName(section) + "の必須項目 " + jlac + " " + info.GetXmlName(jlac)
                        + (existed ? " が未実施または測定不能" : " がない"));
                    ErrorLogHandler.SetErrorLevel(level);
                    ErrorLogHandler.OutLog();
                    if (level == "E") _targetDocument.IncrementError(); else _targetDocument.IncrementWarn();
                }
                // Only wholly absent items get a 未実施 entry. For a group that entry uses the first
                // member reached.
                if (negationOutput && !existed)
                {
                    _prnDataPack.AddItem(jlac, "未実施");
                }
            }
            return missing;
        }

        // 項目を出力するセクション
        private CHSectionInfo.SectionType GetItemSection(string jlac, string flags, bool detailItem2OptionalSection, bool hba1c2OptionalSection)
        {
            // A detail item without a reason, judged by CheckExistReason, goes to TSUIKA when that
            // option is on.
            if (detailItem2OptionalSection && !_prnDataPack.CheckExistReason(jlac))
            {
                return CHSectionInfo.SectionType.TSUIKA;
            }
            if (hba1c2OptionalSection && jlac.StartsWith("3D046"))
            {
                // 空腹時血糖（食後10時間以上の採血）があれば HbA1c は追加項目へ
                for (int i = 0; i < _prnDataPack.GetItemCount(); i++)
                {
                    string code = _prnDataPack.GetItemValue(i, (int)HcgPrnCommonDataPack.DataTableColumnIndex.XMLITEM_17CODE);
                    if (code.StartsWith("3D0100000") && _prnDataPack.CheckValidExisted(code))
                    {
                        return CHSectionInfo.SectionType.TSUIKA;
                    }
                }
            }
            // With -s, the first listed section whose flag is not '0' is used, and if none
            // qualifies TSUIKA. For example, list [A, B] with flag '0' at A and '2' at B gives B.
            if (_sections.Count > 0)
            {
                foreach (CHSectionInfo.SectionType s in _sections)
                {
                    if (flags[(int)s] != '0') return s;
                }
                return CHSectionInfo.SectionType.TSUIKA;
            }
            // Without -s, the first position holding '1' or '2' is cast to SectionType, so flag
            // positions must follow the enum's order.
            int first = flags.IndexOfAny(new char[] { '1', '2' });
            return first < 0 ? CHSectionInfo.SectionType.TSUIKA : (CHSectionInfo.SectionType)first;
        }

        private static string Nz(string s) { return s == null ? "" : s; }

        // 見出し部と本文を作成し、出力レベルに従って path + suffix（省略時 .xml）に保存する
        public void write(string path, string suffix, CDAErrorLevelManager.OutputLevel outputLevel,
            bool detailItem2OptionalSection, bool hba1c2OptionalSection)
        {
            HcPrnDataPack p = _prnDataPack;
            CDAHeader header = _targetDocument.GetCDAHeader();
            // Label and value pairs for the header. Nz turns a missing value into "".
            string[,] items = {
                { "報告区分", p.GetKubun() },
                { "文書作成日", p.GetDocumentDate() },
                { "保険者番号", p.GetHokenNo() },
                { "被保険者記号", p.GetHiHokenKigo() },
                { "被保険者番号", p.GetHiHokenNo() },
                { "受診者郵便番号", p.GetPrnPostalCode() },
                { "受診者住所", p.GetPrnPostalAddr() },
                { "受診者氏名", p.GetPrnKanaName() },
                { "受診者性別", p.GetPrnSexCode() },
                { "受診者生年月日", p.GetPrnBirthDate() },
                { "ファイル作成日", p.GetFileGenerationDate() },
                { "作成機関番号", p.GetAuthorOrgNo() },
                { "作成機関名称", p.GetAuthorName() },
                { "作成機関電話番号", p.GetAuthorTel(true) },
                { "作成機関郵便番号", p.GetAuthorPostalCode() },
                { "作成機関所在地", p.GetAuthorPostalAddr() },
                { "受診券有効期限", p.GetJushinkenHighDate() },
                { "受診券保険者番号", p.GetJushinkenHkNo() },
                { "受診券整理番号", p.GetJushinkenNo() },
                { "健診プログラム種別", p.GetServiceCode() },
                { "健診実施日", p.GetServiceDate() },
                { "実施機関番号", p.GetOrgNo() },
                { "実施機関名称", p.GetOrgName() },
                { "実施機関電話番号", p.GetOrgTel(true) },
                { "実施機関郵便番号", p.GetOrgPostalCode() },
                { "実施機関所在地", p.GetOrgPostalAddr() } };
            for (int i = 0; i < items.GetLength(0); i++)
            {
                header.SetCDAHeaderData(items[i, 0], Nz(items[i, 1]));
            }
            _targetDocument.IncrementError(p.CheckData());

            CDABody body = _targetDocument.GetCDABody();
            // The body is appended in sorted order. Each item's flags come from the pack's SECTION
            // column.
            p.Sort();
            for (int i = 0; i < p.GetItemCount(); i++)
            {
                string jlac = p.GetItemValue(i, (int)HcgPrnCommonDataPack.DataTableColumnIndex.XMLITEM_17CODE);
                string flags = p.GetItemValue(i, (int)HcgPrnCommonDataPack.DataTableColumnIndex.SECTION);
                CHSectionInfo.SectionType section = GetItemSection(jlac, flags, detailItem2OptionalSection, hba1c2OptionalSection);
                body.Append(CHSectionInfo.GetSectionCode(section), jlac,
                    p.GetItemValue(i, (int)HcgPrnCommonDataPack.DataTableColumnIndex.VALUE),
                    Nz(p.GetItemValue(i, (int)HcgPrnCommonDataPack.DataTableColumnIndex.AUTHOR)), p);
            }
            _targetDocument.IncrementError(body.GetError());
            _targetDocument.IncrementWarn(body.GetWarn());

            // OutputFileOnValid saves only when the document's total error count, including
            // earlier CheckSectionMandatory errors, is zero. Other levels than these two write
            // nothing.
            if (outputLevel == CDAErrorLevelManager.OutputLevel.AlwaysOutput
                || (outputLevel == CDAErrorLevelManager.OutputLevel.OutputFileOnValid && _targetDocument.GetError() == 0))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.Encoding = new UTF8Encoding(false);
                // UTF-8 without BOM. An empty suffix gives ".xml", and any other suffix is
                // appended as is: "out/123" with ".cda" gives "out/123.cda".
                using (XmlWriter writer = XmlWriter.Create(path + (suffix == "" ? ".xml" : suffix), settings))
                {
                    _targetDocument.GetDocument().Save(writer);
                }
            }
        }
    }
}
