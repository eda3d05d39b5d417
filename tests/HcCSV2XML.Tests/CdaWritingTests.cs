/*
 * Runs the converter end to end in a fresh Workspace and checks the CDA documents, the error and
 * process logs and the console output it leaves. Input rows come from Workspace.Kihon with chosen
 * columns replaced, so each case changes only the columns it is about. The cases cover header
 * fields, how the -v level decides which documents with errors are saved, how -s, -S and -b make
 * missing or not-done items errors or warnings, the section each item lands in, and type and range
 * checks on values. One case calls HcCDAHandler and CDABody directly.
 */
using System;
using System.IO;
using System.Xml;
using generateHL7CDAcp;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace HcCSV2XML.Tests
{
    public class CdaWritingTests
    {
        private static readonly XNamespace H = Workspace.Hl7;

        /// <summary>
        /// Follows direct children from the root, one path step at a time; a missing step leaves
        /// null and the next step throws, so a missing element fails the case instead of returning
        /// null.
        /// </summary>
        private static string At(XDocument doc, string path, string attribute)
        {
            XElement e = doc.Root;
            foreach (string name in path.Split('/'))
            {
                e = e.Element(H + name);
            }
            // With no attribute the first text node is read rather than Value, so for addr the
            // street text is returned without the postal code held in its child element.
            return attribute == null ? e.Nodes().OfType<XText>().First().Value : (string)e.Attribute(attribute);
        }

        [Fact]
        public void ExampleIsConvertedToOneDocumentPerExaminee()
        {
            Workspace ws = new Workspace();
            string console = ws.Run("-f", "kihon.csv=1", "kensa.csv");
            string today = DateTime.Today.ToString("yyyyMMdd");
            // XmlFiles sorts the names, so this order is by name, not by input row; each name
            // carries the examinee ID between underscores, which Xml and later cases rely on.
            Assert.Equal(new[] { "h1310000001" + today + "01_0003_39130013.xml", "h1310000002" + today + "01_0001_06130012.xml", "h1310000002" + today + "01_0002_06130012.xml" }, ws.XmlFiles());
            Assert.Contains("終了: 出力ファイル総数 = 3 （うちエラーのある出力ファイル数 = 0）", console);
            Assert.Equal(3, ws.ProcessLog().Split('\n').Count(l => l.Contains(",変換成功,ERROR数=0")));
            // A missing ticket number is only a warning, so 0003 still gets a document.
            Assert.Contains("W,0003,000003,受診券番号がない", ws.ErrorLog());

            XDocument doc = ws.Xml("0001");
            Assert.Equal("urn:hl7-org:v3", doc.Root.Name.NamespaceName);
            XElement patient = doc.Root.Element(H + "recordTarget").Element(H + "patientRole");
            // The three id extensions follow Kihon columns 2, 3 and 4 in order, with full-width
            // digits kept as given.
            Assert.Equal(new[] { "06130012", "１２３", "4567" }, patient.Elements(H + "id").Select(i => (string)i.Attribute("extension")));
            Assert.Equal("160-0001", At(doc, "recordTarget/patientRole/addr/postalCode", null));
            Assert.Equal("東京都新宿区片町一丁目", At(doc, "recordTarget/patientRole/addr", null));
            Assert.Equal("ヤマダタロウ", At(doc, "recordTarget/patientRole/patient/name", null));
            Assert.Equal("1", At(doc, "recordTarget/patientRole/patient/administrativeGenderCode", "code"));
            Assert.Equal("19650401", At(doc, "recordTarget/patientRole/patient/birthTime", "value"));
            Assert.Equal("10", At(doc, "code", "code"));
            Assert.Equal(today, At(doc, "effectiveTime", "value"));
            Assert.Equal(today, At(doc, "author/time", "value"));
            Assert.Equal("1310000001", At(doc, "author/assignedAuthor/representedOrganization/id", "extension"));
            Assert.Equal("tel:0312345678", At(doc, "author/assignedAuthor/representedOrganization/telecom", "value"));
            // The participant and performer values asserted here come from columns 16, 17, 10, 11
            // and 12 of the sample row.
            Assert.Equal("20270331", At(doc, "participant/time/high", "value"));
            Assert.Equal("26000000001", At(doc, "participant/associatedEntity/id", "extension"));
            Assert.Equal("010", At(doc, "documentationOf/serviceEvent/code", "code"));
            Assert.Equal("20260410", At(doc, "documentationOf/serviceEvent/effectiveTime", "value"));
            Assert.Equal("1310000002", At(doc, "documentationOf/serviceEvent/performer/assignedEntity/representedOrganization/id", "extension"));
            Assert.Equal("新宿健診クリニック", At(doc, "documentationOf/serviceEvent/performer/assignedEntity/representedOrganization/name", null));

            XElement height = Workspace.Observation(doc, "9N001000000000001");
            Assert.Equal("身長", (string)height.Element(H + "code").Attribute("displayName"));
            XElement value = height.Element(H + "value");
            // xsi:type is read in the XML Schema instance namespace; the height from column 18 is
            // a PQ with unit cm.
            Assert.Equal(new[] { "PQ", "170.5", "cm" }, new[] { (string)value.Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "type"), (string)value.Attribute("value"), (string)value.Attribute("unit") });
            Assert.Equal("01010", Workspace.SectionOf(doc, "9N001000000000001"));
            Assert.Equal("高血圧のため", Workspace.Value(doc, "9A110161000000049"));
            Assert.Equal("1", Workspace.Value(doc, "1A020000000190111"));
            // 同じグループの項目は１つの organizer に入る
            Assert.Equal("BS", (string)Workspace.Observation(doc, "3D046000001906202").Parent.Parent.Element(H + "code").Attribute("code"));
            // The observation's parent is a component and its grandparent the organizer, which
            // must hold exactly two components.
            Assert.Equal(2, Workspace.Observation(doc, "3D046000001906202").Parent.Parent.Elements(H + "component").Count());
            // 受診券のない受診者は participant を出さない
            Assert.Null(ws.Xml("0003").Root.Element(H + "participant"));
        }

        [Fact]
        public void BadHeaderValuesAreLoggedAndTheOutputLevelDecidesTheFile()
        {
            // Row 0002 gets a postal code without a hyphen in column 8, sex 3 in column 6 and
            // half-width kana in column 5, giving three errors.
            string bad = Workspace.Kihon("0002", 8, "1234567", 6, "3", 5, "ﾔﾏﾀﾞ");
            foreach (string level in new[] { "1", "2", "3" })
            {
                Workspace ws = new Workspace();
                // Writing kihon.csv replaces the example file, so only 0001 and 0002 are read.
                ws.Write("CSV2XM_UserFiles/kihon.csv", "見出し", Workspace.Kihon("0001"), bad);
                string console = ws.Run("-v", level, "-f", "kihon.csv=1", "kensa.csv");
                string log = ws.ErrorLog();
                // Only the postal-code error carries the six-digit field after the ID; the name
                // and sex errors leave it empty.
                Assert.Contains("E,0002,000002,受診者の郵便番号形式が不正", log);
                Assert.Contains("E,0002,,受診者のカナ氏名形式が不正", log);
                Assert.Contains("E,0002,,受診者の性別が不正", log);
                Assert.DoesNotContain("E,0001", log);
                if (level == "1")
                {
                    Assert.Equal(2, ws.XmlFiles().Length);
                    Assert.Contains("出力ファイル総数 = 2 （うちエラーのある出力ファイル数 = 1）", console);
                    Assert.Contains("0002,CDAデータの作成処理でエラーが発生したが保存した,ERROR数=3", ws.ProcessLog());
                }
                else if (level == "2")
                {
                    Assert.Equal(new[] { "0001" }, ws.XmlFiles().Select(f => f.Split('_')[1]));
                    Assert.Contains("0002,CDAデータの作成処理でエラーが発生し保存されなかった,ERROR数=3", ws.ProcessLog());
                }
                else
                {
                    // At level 3 no document is written, not even for 0001, which has no errors.
                    Assert.Empty(ws.XmlFiles());
                }
            }

            // 実施日と受診券有効期限は YYYYMMDD の日付
            Workspace dates = new Workspace();
            // Month 13 and February 31 are both rejected, so eight digits alone do not pass.
            dates.Write("CSV2XM_UserFiles/kihon.csv", "見出し", Workspace.Kihon("0001", 10, "20261340", 16, "20270231"));
            dates.Run("-f", "kihon.csv=1", "kensa.csv");
            Assert.Contains("E,0001,000001,サービス実施日付形式が不正", dates.ErrorLog());
            Assert.Contains("E,0001,,受診券の期限日付の形式が不正", dates.ErrorLog());
        }

        [Fact]
        public void MissingMandatoryItemsFollowTheLogLevelAndTheCheckedSection()
        {
            // 0001: 腹囲がない、尿糖が未実施
            string[] kihon = { "見出し", Workspace.Kihon("0001", 21, "", 24, "未実施") };
            // Each expected value is the first letter of the matching log line, E or W, or empty
            // when that line is absent.
            var cases = new[]
            {
                new { Args = new[] { "-s", "1" }, Waist = "E", Sugar = "E" },
                new { Args = new[] { "-s", "1", "-b", "3" }, Waist = "E", Sugar = "" },
                new { Args = new[] { "-s", "1", "-b", "4" }, Waist = "W", Sugar = "W" },
                new { Args = new[] { "-s", "1", "-b", "5" }, Waist = "", Sugar = "" },
                new { Args = new[] { "-s", "1", "-S", "2" }, Waist = "", Sugar = "E" },   // 広域連合では腹囲は必須でない
                new { Args = new[] { "-s", "1", "-S", "9" }, Waist = "", Sugar = "" },
                new { Args = new string[0], Waist = "", Sugar = "" },                     // -s なしはチェックしない
            };
            foreach (var c in cases)
            {
                Workspace ws = new Workspace();
                ws.Write("CSV2XM_UserFiles/kihon.csv", kihon);
                ws.Run(c.Args.Concat(new[] { "-f", "kihon.csv=1", "kensa.csv" }).ToArray());
                string[] log = ws.ErrorLog().Split('\n');
                // SingleOrDefault also makes each message appear at most once; the first character
                // of the line is its level.
                Assert.Equal(c.Waist, log.Where(l => l.Contains("腹囲(実測) がない")).Select(l => l.Substring(0, 1)).SingleOrDefault() ?? "");
                Assert.Equal(c.Sugar, log.Where(l => l.Contains("尿糖 が未実施または測定不能")).Select(l => l.Substring(0, 1)).SingleOrDefault() ?? "");
                // Without -n the missing waist gets no observation, whatever the check level.
                Assert.Null(Workspace.Observation(ws.Xml("0001"), "9N016160100000001"));
            }

            Workspace n = new Workspace();
            n.Write("CSV2XM_UserFiles/kihon.csv", kihon);
            n.Run("-s", "1", "-n", "-f", "kihon.csv=1", "kensa.csv");
            // With -n the waist is written with nullFlavor NI, which Value returns.
            Assert.Equal("NI", Workspace.Value(n.Xml("0001"), "9N016160100000001"));
        }

        [Fact]
        public void ItemsGoToTheChosenSectionsOrToTheAdditionalSection()
        {
            // 0002: 心電図に実施理由がない、空腹時血糖は未実施
            string[] kihon = { "見出し", Workspace.Kihon("0001"), Workspace.Kihon("0002", 30, "") };
            Workspace ws = new Workspace();
            ws.Write("CSV2XM_UserFiles/kihon.csv", kihon);
            // With -s 2 an item outside that section goes to 01990, and -R sends an ECG without a
            // reason there too.
            ws.Run("-s", "2", "-R", "-f", "kihon.csv=1", "kensa.csv");
            XDocument first = ws.Xml("0001");
            Assert.Equal("01020", Workspace.SectionOf(first, "9N001000000000001"));
            Assert.Equal("01990", Workspace.SectionOf(first, "9N016160100000001"));   // 広域連合の項目でない
            Assert.Equal("01020", Workspace.SectionOf(first, "9A110160700000011"));   // 実施理由あり
            Assert.Equal("01020", Workspace.SectionOf(first, "3D046000001906202"));   // -q なし
            Assert.Equal("01990", Workspace.SectionOf(ws.Xml("0002"), "9A110160700000011"));

            ws = new Workspace();
            ws.Write("CSV2XM_UserFiles/kihon.csv", kihon);
            // With -q and no -s, a fasting glucose that was done moves to 01990 while one not done
            // stays in 01010.
            ws.Run("-q", "-f", "kihon.csv=1", "kensa.csv");
            Assert.Equal("01990", Workspace.SectionOf(ws.Xml("0001"), "3D046000001906202"));   // 空腹時血糖あり
            Assert.Equal("01010", Workspace.SectionOf(ws.Xml("0002"), "3D046000001906202"));   // 空腹時血糖は未実施
            Assert.Equal("01010", Workspace.SectionOf(ws.Xml("0002"), "9A110160700000011"));   // -R なし

            // -s は指定した順に使う
            ws = new Workspace();
            // Uses the example files as copied; the height, one of section 2's items, goes to
            // 01020, and the waist, which is not, falls to 01010 from the second -s.
            ws.Run("-s", "2", "-s", "1", "-f", "kihon.csv=1", "kensa.csv");
            Assert.Equal("01020", Workspace.SectionOf(ws.Xml("0001"), "9N001000000000001"));
            Assert.Equal("01010", Workspace.SectionOf(ws.Xml("0001"), "9N016160100000001"));
        }

        [Fact]
        public void SectionsGoIntoAStructuredBodyThatIsAlreadyThere()
        {
            string defs = new Workspace().PathOf("CSV2XM_UserDefs");
            HcCDAHandler handler = new HcCDAHandler(Path.Combine(Workspace.BinDir, "CSV2XM_SystemFiles", "CDAtemplate-hc18.xml"), defs, "XMLhc18tab.csv", "XMLhc18ext.csv");
            handler.SetNormalizedInfo(defs, "ITEMBasicInfo.csv");
            // A clone is edited so the template document returned by GetTemplate is left without
            // the added structuredBody.
            XmlDocument doc = (XmlDocument)handler.GetTemplate().GetCDATemplate().Clone();
            XmlNamespaceManager ns = handler.GetTemplate().GetNameSpaceManager();
            doc.SelectSingleNode("/hl7:ClinicalDocument/hl7:component", ns).AppendChild(doc.CreateElement("structuredBody", Workspace.Hl7.NamespaceName));
            new CDABody(handler.GetTemplate(), doc).Append("01010", "9N001000000000001", "170.5", handler.GetPrnDataPack());
            // The section must be found under a structuredBody/component path, with the
            // structuredBody already present before Append ran.
            Assert.NotNull(doc.SelectSingleNode("/hl7:ClinicalDocument/hl7:component/hl7:structuredBody/hl7:component/hl7:section", ns));
        }

        [Fact]
        public void ValuesAreCheckedByTypeAndRange()
        {
            Workspace ws = new Workspace();
            // Column 18 gets non-numeric text, 19 an out-of-range weight, 20 a low value and 25 a
            // not-measurable result.
            ws.Write("CSV2XM_UserFiles/kihon.csv", "見出し", Workspace.Kihon("0001", 18, "abc", 19, "999", 20, "15.0", 25, "測定不能"));
            ws.Run("-f", "kihon.csv=1", "kensa.csv");
            string log = ws.ErrorLog();
            Assert.Contains("9N001000000000001 身長 の値(abc)が数値ではない", log);
            Assert.Contains("9N006000000000001 体重 の値(999)が入力範囲外", log);
            // Two errors are counted and the document is still saved at the default output level.
            Assert.Contains("0001,CDAデータの作成処理でエラーが発生したが保存した,ERROR数=2", ws.ProcessLog());

            XDocument doc = ws.Xml("0001");
            Assert.Equal("OTH", Workspace.Value(doc, "1A010000000190111"));
            Assert.Equal("L", (string)Workspace.Observation(doc, "9N011000000000001").Element(H + "interpretationCode").Attribute("code"));
            // The waist from column 21 is 86.0, above the male upper limit of 84.9, so it is
            // flagged H.
            Assert.Equal("H", (string)Workspace.Observation(doc, "9N016160100000001").Element(H + "interpretationCode").Attribute("code"));
            // A value that failed the numeric check gets no interpretation code.
            Assert.Null(Workspace.Observation(doc, "9N001000000000001").Element(H + "interpretationCode"));
        }
    }
}
