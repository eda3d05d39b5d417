/*
 * Checks how the input CSVs are read: kihon.csv and kensa.csv values joined per examinee ID,
 * values longer than 256 characters cut or, with -L, the examinee skipped, and the work .mdb
 * database removed from the output folder unless -a is given.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace HcCSV2XML.Tests
{
    public class CsvReadingTests
    {
        [Fact]
        public void TwoFilesAreJoinedOnTheirKeyWithoutLeaking()
        {
            Workspace ws = new Workspace();
            ws.Run("-f", "kihon.csv=1", "kensa.csv");
            Assert.Equal(3, ws.XmlFiles().Length);

            XDocument first = ws.Xml("0001");
            // kihon.csv is file 1 per -f, and kensa.csv supplies the lab values for the same ID.
            Assert.Equal("170.5", Workspace.Value(first, "9N001000000000001"));    // kihon.csv
            Assert.Equal("38", Workspace.Value(first, "3F070000002327101"));       // kensa.csv
            Assert.Equal("65", Workspace.Value(ws.Xml("0002"), "3F070000002327101"));

            // 0003 は kensa.csv にないので kihon.csv の値だけ、前の受診者の検査値は入らない
            XDocument third = ws.Xml("0003");
            Assert.Equal("165.0", Workspace.Value(third, "9N001000000000001"));
            Assert.Null(Workspace.Observation(third, "3F070000002327101"));
            Assert.Null(Workspace.Observation(third, "3D046000001906202"));
        }

        [Fact]
        public void ValuesOver256CharactersAreCutOrTheExamineeIsNotConvertedWithL()
        {
            // Column 28 of kihon row 0001 and the third kensa column of 0002 both get 300
            // characters.
            string longText = new string('ア', 300);
            Workspace ws = new Workspace();
            ws.Write("CSV2XM_UserFiles/kihon.csv", "見出し", Workspace.Kihon("0001", 28, longText), Workspace.Kihon("0002"), Workspace.Kihon("0003"));
            ws.Write("CSV2XM_UserFiles/kensa.csv", "0002,90,A" + longText + ",65,,,110,,1,5.2");
            Assert.Contains("256文字に切り詰めた", ws.Run("-f", "kihon.csv=1", "kensa.csv"));
            // The value keeps exactly its first 256 characters.
            Assert.Equal(new string('ア', 256), Workspace.Value(ws.Xml("0001"), "9N501000000000011"));

            ws = new Workspace();
            ws.Write("CSV2XM_UserFiles/kihon.csv", "見出し", Workspace.Kihon("0001", 28, longText), Workspace.Kihon("0002"), Workspace.Kihon("0003"));
            ws.Write("CSV2XM_UserFiles/kensa.csv", "0002,90,A" + longText + ",65,,,110,,1,5.2");
            Assert.Contains("この受診者は変換しない", ws.Run("-L", "-f", "kihon.csv=1", "kensa.csv"));
            // With -L both 0001 and 0002 are dropped, leaving only 0003.
            Assert.Single(ws.XmlFiles());
            Assert.NotNull(ws.Xml("0003"));
        }

        [Fact]
        public void WorkDatabaseIsDeletedUnlessA()
        {
            Workspace ws = new Workspace();
            ws.Run("-f", "kihon.csv=1", "kensa.csv");
            // Without -a no .mdb file is left in the output folder; with it exactly one remains.
            Assert.Empty(Directory.GetFiles(ws.Output(), "*.mdb"));

            ws = new Workspace();
            ws.Run("-a", "-f", "kihon.csv=1", "kensa.csv");
            Assert.Single(Directory.GetFiles(ws.Output(), "*.mdb"));
        }
    }
}
