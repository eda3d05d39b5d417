/*
 * Runs the converter with options and edited definition files. The cases cover local method codes
 * mapped through JlacMethodConv.csv, reference ranges taken from examinee columns, sex and
 * organisation, and header values from -c, -r, -p, -t, -T, extra columns and KikanInfo.csv. They
 * also rename the folders and files. One case reads HcItemBasicInfo directly on a file written
 * beside the binaries.
 */
using System.IO;
using generateHL7CDAcp;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace HcCSV2XML.Tests
{
    public class OptionTests
    {
        private static readonly XNamespace H = Workspace.Hl7;

        private static XElement Range(XDocument doc, string jlac, string bound)
        {
            // SingleOrDefault makes more than one low or high element under the observation a
            // failure.
            return Workspace.Observation(doc, jlac).Descendants(H + bound).SingleOrDefault();
        }

        [Fact]
        public void LocalMethodCodesAreConvertedToJlacMethods()
        {
            Workspace ws = new Workspace();
            File.AppendAllText(ws.PathOf("CSV2XM_UserDefs", "JlacMethodConv.csv"), "\n");   // 空行は読み飛ばす
            string console = ws.Run("-f", "kihon.csv=1", "kensa.csv");
            // The ZZZ in 3F0150000023ZZZ01 with method A becomes 271, giving 3F015000002327101;
            // method Q has no row, so ZZZ becomes 999 and the console names the pair.
            Assert.Equal("150", Workspace.Value(ws.Xml("0001"), "3F015000002327101"));   // A → 271
            Assert.Equal("90", Workspace.Value(ws.Xml("0002"), "3F015000002399901"));    // Q は変換表にない → 999
            Assert.Contains("変換できなかった JLAC=3F0150000023ZZZ01 Method=Q", console);

            ws = new Workspace();
            // Without the table the method codes cannot be converted and no document is written at
            // all.
            File.Delete(ws.PathOf("CSV2XM_UserDefs", "JlacMethodConv.csv"));
            console = ws.Run("-f", "kihon.csv=1", "kensa.csv");
            Assert.Contains("JLAC１０コードに変換する定義ファイルがない. JLAC=3F0150000023ZZZ01 Method=A", console);
            Assert.Contains("0001,CDAデータの作成処理でエラーが発生した.", ws.ProcessLog());
            Assert.Empty(ws.XmlFiles());

            // 変換できなかった受診者（0002）の値や行番号は次の受診者に残らない
            ws = new Workspace();
            // The Q row added here makes 0002 fail rather than fall back to 999.
            File.AppendAllText(ws.PathOf("CSV2XM_UserDefs", "JlacMethodConv.csv"), "3F0150000023ZZZ01,Q,2710000000000000\n");
            ws.Run("-f", "kihon.csv=1", "kensa.csv");
            Assert.Contains("0002,CDAデータの作成処理でエラーが発生した.", ws.ProcessLog());
            Assert.Equal("165.0", Workspace.Value(ws.Xml("0003"), "9N001000000000001"));
            Assert.Contains("W,0003,000003,受診券番号がない", ws.ErrorLog());
        }

        [Fact]
        public void ReferenceRangesComeFromTheExamineeTheSexAndTheOrganisation()
        {
            Workspace ws = new Workspace();
            // 0004: 女性、健診機関 1310000001
            ws.Write("CSV2XM_UserFiles/kihon.csv", "見出し", Workspace.Kihon("0001"), Workspace.Kihon("0004", 6, "2", 11, "1310000001"));
            // Columns four to six are the 3F070 value with its low and high limits, and the ninth
            // is the not-done flag for the 3D010 value in the eighth.
            ws.Write("CSV2XM_UserFiles/kensa.csv", "0001,150,A,38,40,80,140,105,0,6.1", "0004,150,A,50,,,140,105,1,5.2");
            ws.Run("-f", "kihon.csv=1", "kensa.csv");
            XDocument man = ws.Xml("0001");
            XDocument woman = ws.Xml("0004");

            Assert.Equal("40", (string)Range(man, "3F070000002327101", "low").Attribute("value"));      // 3F070000002327101_LOW
            Assert.Equal("80", (string)Range(man, "3F070000002327101", "high").Attribute("value"));
            Assert.Equal("84.9", (string)Range(man, "9N016160100000001", "high").Attribute("value"));    // 男性
            Assert.Equal("89.9", (string)Range(woman, "9N016160100000001", "high").Attribute("value"));  // 女性
            // The woman's waist of 86.0 is under 89.9, so it gets no flag.
            Assert.Null(Workspace.Observation(woman, "9N016160100000001").Element(H + "interpretationCode"));
            Assert.Equal("139", (string)Range(man, "3F077000002327101", "high").Attribute("value"));     // 1310000002 の基準値
            Assert.Equal("119", (string)Range(woman, "3F077000002327101", "high").Attribute("value"));   // 共通の基準値
            Assert.Equal("105", Workspace.Value(man, "3D010000001926101"));
            Assert.Equal("NI", Workspace.Value(woman, "3D010000001926101"));                              // _NONEXEC=1 は未実施
        }

        [Fact]
        public void ReferenceRangesOfCodesShorterThan17Characters()
        {
            // A GUID in the name keeps each run's file apart.
            string file = Path.Combine(Workspace.BinDir, "short-" + System.Guid.NewGuid().ToString("N") + ".csv");
            // The lines are a title, a header, a heading and one data row, the same layout the
            // definition tables use; the code ABC is only three characters.
            File.WriteAllLines(file, new[] { "基準値", "JLAC10,NAME,MLOW,MHIGH,FLOW,FHIGH,INPUTLOW,INPUTHIGH", "見出し", "ABC,独自項目,1,9,2,8,0,99" });
            HcItemBasicInfo info = new HcItemBasicInfo("", file);
            Assert.Equal("99", info.GetInputHigh("ABC"));
            info.SetNormalized("XYZ", "3", "7");
            info.SetNormalized("XYZ", "4", "6");
            // The second SetNormalized call for a code replaces the first, so 6, not 7, is
            // returned.
            Assert.Equal("6", info.GetNormalizedMaleHigh("XYZ"));
        }

        [Fact]
        public void HeaderValuesComeFromOptionsColumnsAndKikanInfo()
        {
            Workspace ws = new Workspace();
            // program.csv is the example table plus a row mapping column 31 of file 1 to the
            // program kind; the sample row has 30 columns, so rows get the 31st by appending text.
            File.WriteAllText(ws.PathOf("CSV2XM_UserDefs", "program.csv"), File.ReadAllText(ws.PathOf("CSV2XM_UserDefs", "C2XDTBL.csv")) + "1,31,健診プログラム種別,\n");
            // 0002 は健診プログラム種別 030、0003 は健診機関番号なし
            ws.Write("CSV2XM_UserFiles/kihon.csv", "見出し", Workspace.Kihon("0001") + ",", Workspace.Kihon("0002") + ",030", Workspace.Kihon("0003", 11, "", 12, "") + ",");
            // -r 3 makes the document code 30, -t sets the author time and -T the effective time.
            ws.Run("-c", "program.csv", "-r", "3", "-p", "020", "-t", "20260501", "-T", "20260502", "-f", "kihon.csv=1", "kensa.csv");
            XDocument first = ws.Xml("0001");
            Assert.Equal("30", (string)first.Root.Element(H + "code").Attribute("code"));
            Assert.Equal("20260502", (string)first.Root.Element(H + "effectiveTime").Attribute("value"));
            Assert.Equal("20260501", (string)first.Root.Element(H + "author").Element(H + "time").Attribute("value"));
            XElement service = first.Root.Element(H + "documentationOf").Element(H + "serviceEvent");
            // The -p value is used where column 31 is empty, and 0002's column value 030 overrides
            // it.
            Assert.Equal("020", (string)service.Element(H + "code").Attribute("code"));
            Assert.Equal("030", (string)ws.Xml("0002").Root.Element(H + "documentationOf").Element(H + "serviceEvent").Element(H + "code").Attribute("code"));
            // 0003 has no organisation in columns 11 and 12, so the performer comes from
            // KikanInfo.csv.
            XElement org = ws.Xml("0003").Descendants(H + "performer").Single().Descendants(H + "representedOrganization").Single();
            Assert.Equal("1310000001", (string)org.Element(H + "id").Attribute("extension"));
            Assert.Equal("サンプル健診センター", org.Element(H + "name").Value);

            // KikanInfo.csv に健診実施機関がなければ、その受診者はエラー
            ws = new Workspace();
            File.WriteAllLines(ws.PathOf("CSV2XM_UserDefs", "KikanInfo.csv"), File.ReadAllLines(ws.PathOf("CSV2XM_UserDefs", "KikanInfo.csv")).Where(l => !l.StartsWith("実施機関")));
            ws.Write("CSV2XM_UserFiles/kihon.csv", "見出し", Workspace.Kihon("0001"), Workspace.Kihon("0003", 11, ""));
            string console = ws.Run("-f", "kihon.csv=1", "kensa.csv");
            Assert.Contains("機関情報初期設定ファイル内の健診機関番号が不正", console);
            // 0003 fails while 0001 still converts.
            Assert.Equal(new[] { "0001" }, ws.XmlFiles().Select(f => f.Split('_')[1]));
        }

        [Fact]
        public void FoldersAndFilesCanBeNamed()
        {
            Workspace ws = new Workspace();
            Directory.Move(ws.PathOf("CSV2XM_UserFiles"), ws.PathOf("in"));
            Directory.Move(ws.PathOf("CSV2XM_UserDefs"), ws.PathOf("defs"));
            // -e points at sys, so the system files, one renamed for -i, are copied there first.
            Directory.CreateDirectory(ws.PathOf("sys"));
            Directory.CreateDirectory(ws.PathOf("out"));
            foreach (string f in Directory.GetFiles(Path.Combine(Workspace.BinDir, "CSV2XM_SystemFiles")))
            {
                File.Copy(f, ws.PathOf("sys", Path.GetFileName(f).Replace("XMLhc18tab", "master")));
            }
            // 拡張項目マスタの項目（握力）と、それを読む変換定義テーブル
            string[] master = File.ReadAllLines(ws.PathOf("sys", "master.csv"));
            // ext.csv keeps the master's first three lines and one item row with its code, name
            // and unit replaced.
            File.WriteAllLines(ws.PathOf("sys", "ext.csv"), master.Take(3).Concat(new[] { master[3].Replace("9N001000000000001,身長", "9Z001000000000001,握力").Replace(",cm,", ",kg,") }));
            File.WriteAllText(ws.PathOf("defs", "table.csv"), File.ReadAllText(ws.PathOf("defs", "C2XDTBL.csv")) + "2,11,9Z001000000000001,\n");
            // The eleventh column of this kensa row carries the new item's value.
            File.WriteAllText(ws.PathOf("in", "kensa.csv"), "0001,150,A,38,40,80,140,105,0,6.1,35.5\n");

            ws.Run("-u", ws.PathOf("in"), "-d", ws.PathOf("defs"), "-e", ws.PathOf("sys"), "-o", ws.PathOf("out"),
                "-c", "table.csv", "-i", "master.csv", "-j", "ext.csv", "-f", "kihon.csv=1", "kensa.csv");
            string[] written = Directory.GetFiles(ws.PathOf("out", "HL7"));
            Assert.Equal(3, written.Length);
            XDocument doc = XDocument.Load(written.Single(f => f.Contains("_0001_")));
            Assert.Equal("35.5", Workspace.Value(doc, "9Z001000000000001"));
            // With -o the default output folder is never created.
            Assert.False(Directory.Exists(ws.Output()));

            // -O は出力フォルダを空にして作り直す
            File.WriteAllText(ws.PathOf("out", "old.txt"), "");
            ws.Run("-u", ws.PathOf("in"), "-d", ws.PathOf("defs"), "-e", ws.PathOf("sys"), "-O", ws.PathOf("out"),
                "-c", "table.csv", "-i", "master.csv", "-j", "ext.csv", "-f", "kihon.csv=1", "kensa.csv");
            Assert.False(File.Exists(ws.PathOf("out", "old.txt")));
            Assert.Equal(3, Directory.GetFiles(ws.PathOf("out", "HL7")).Length);
        }
    }
}
