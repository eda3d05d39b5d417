/*
 * Gives each test a private folder, starts the converter there as a child process and reads back
 * what it leaves under CSV2XM_UserOutput. It returns sorted HL7 file names, one examinee's
 * document, the error and process logs, and an item's observation, value and section looked up by
 * JLAC code. Kihon builds input rows from one fixed sample row.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace HcCSV2XML.Tests
{
    // 作業フォルダ（カレントフォルダ）に例の CSV2XM_UserDefs / CSV2XM_UserFiles を複写し、HcCSV2XML.exe を mono で起動する
    internal class Workspace
    {
        public static readonly XNamespace Hl7 = "urn:hl7-org:v3";
        public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        public string Dir { get; private set; }
        public string Console { get; private set; }

        public Workspace()
        {
            string example = BinDir;
            // Walks up from the binaries folder until a parent holds 001_HcCSV2XML; TrimEnd stops
            // GetDirectoryName from only dropping the trailing slash.
            while (!Directory.Exists(Path.Combine(example, "001_HcCSV2XML")))
            {
                example = Path.GetDirectoryName(example.TrimEnd('/'));
            }
            example = Path.Combine(example, "001_HcCSV2XML", "example");
            // A GUID subfolder gives every Workspace its own fresh copy; nothing here removes it
            // afterwards.
            Dir = Path.Combine(BinDir, "work", Guid.NewGuid().ToString("N"));
            foreach (string sub in new[] { "CSV2XM_UserDefs", "CSV2XM_UserFiles" })
            {
                Directory.CreateDirectory(Path.Combine(Dir, sub));
                foreach (string f in Directory.GetFiles(Path.Combine(example, sub)))
                {
                    File.Copy(f, Path.Combine(Dir, sub, Path.GetFileName(f)));
                }
            }
        }

        public string PathOf(params string[] parts) { return Path.Combine(new[] { Dir }.Concat(parts).ToArray()); }

        public void Write(string relativePath, params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(relativePath)));
            File.WriteAllText(PathOf(relativePath), string.Join("\n", lines) + "\n");
        }

        // kihon.csv の 0001 の行を元に、列（１から）を置き換えた行
        public static string Kihon(string id, params object[] columnValues)
        {
            // The sample row has thirty columns. Arguments come in pairs of a column number
            // counted from 1 and a string value, so Kihon("0002", 8, "1234567") replaces the
            // postal code. A column past 30 throws, which is why callers append extra columns to
            // the result.
            string[] cols = "0001,06130012,１２３,4567,ヤマダタロウ,1,19650401,160-0001,東京都新宿区片町一丁目,20260410,1310000002,新宿健診クリニック,0333334444,160-0002,東京都新宿区四谷一丁目,20270331,26000000001,170.5,72.0,24.8,86.0,135,82,1,1,2,1,特定保健指導の対象,1,高血圧のため".Split(',');
            cols[0] = id;
            for (int i = 0; i < columnValues.Length; i += 2)
            {
                cols[(int)columnValues[i] - 1] = (string)columnValues[i + 1];
            }
            return string.Join(",", cols);
        }

        public string Run(params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono",
                "\"" + Path.Combine(BinDir, "HcCSV2XML.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            psi.WorkingDirectory = Dir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.StandardOutputEncoding = Encoding.UTF8;
            // MONO_IOMAP=all lets mono resolve paths without matching case or separators.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (Process p = Process.Start(psi))
            {
                // Reading to the end before WaitForExit keeps a full output pipe from blocking the
                // child.
                Console = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            return Console;
        }

        public string Output(params string[] parts) { return PathOf(new[] { "CSV2XM_UserOutput" }.Concat(parts).ToArray()); }

        public string[] XmlFiles()
        {
            return Directory.Exists(Output("HL7")) ? Directory.GetFiles(Output("HL7")).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }

        // 受診者ID の CDA 文書
        public XDocument Xml(string id)
        {
            // Exactly one file must match the ID between underscores, or Single throws.
            return XDocument.Load(Directory.GetFiles(Output("HL7"), "*_" + id + "_*.xml").Single());
        }

        /// <summary>
        /// The error log is in the Log subfolder and the process log in the output folder itself;
        /// each must be unique.
        /// </summary>
        public string ErrorLog() { return File.ReadAllText(Directory.GetFiles(Output("Log"), "HC_EWLog_*.txt").Single()); }
        public string ProcessLog() { return File.ReadAllText(Directory.GetFiles(Output(), "HC_PLog_*.txt").Single()); }

        // 項目の observation（なければ null）
        public static XElement Observation(XDocument doc, string jlac)
        {
            // The same JLAC code in two observations throws.
            return doc.Descendants(Hl7 + "observation").SingleOrDefault(o => (string)o.Element(Hl7 + "code").Attribute("code") == jlac);
        }

        // 項目の値（PQ, CD, CO は属性、ST は本文）
        public static string Value(XDocument doc, string jlac)
        {
            XElement obs = Observation(doc, jlac);
            if (obs == null) return null;
            XElement value = obs.Element(Hl7 + "value");
            // Checked in order: value for PQ, code for CD and CO, nullFlavor such as NI, then the
            // text for ST.
            return (string)value.Attribute("value") ?? (string)value.Attribute("code") ?? (string)value.Attribute("nullFlavor") ?? value.Value;
        }

        // 項目が入っているセクションのコード
        public static string SectionOf(XDocument doc, string jlac)
        {
            // The observation must exist and sit in exactly one section.
            return (string)Observation(doc, jlac).Ancestors(Hl7 + "section").Single().Element(Hl7 + "code").Attribute("code");
        }
    }
}
