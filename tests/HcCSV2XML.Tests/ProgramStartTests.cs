/*
 * Starts the converter with -h and with invalid arguments and checks the console text; a bad
 * argument must print its message and leave no document.
 */
using System.IO;
using Xunit;

namespace HcCSV2XML.Tests
{
    public class ProgramStartTests
    {
        [Fact]
        public void HelpPrintsUsage()
        {
            string console = new Workspace().Run("-h");
            Assert.Contains("使用方法 HcCSV2XML V3.1", console);
            Assert.Contains(" -v ファイル出力モード", console);
        }

        [Fact]
        public void BadArgumentsAreReportedAndNothingIsConverted()
        {
            // Each case breaks one thing: a bad code or level value, a short -t date, a missing
            // user folder, no -f, a missing input file, or a file count that does not match.
            var cases = new[]
            {
                new { Args = new[] { "-r", "7", "-f", "kihon.csv=1", "kensa.csv" }, Message = "-r 報告区分コード7が不正です" },
                new { Args = new[] { "-p", "123", "-f", "kihon.csv=1", "kensa.csv" }, Message = "-p プログラム種別コード 123が不正です" },
                new { Args = new[] { "-v", "9", "-f", "kihon.csv=1", "kensa.csv" }, Message = "与えらえたモードは不正です" },
                new { Args = new[] { "-t", "2024", "-f", "kihon.csv=1", "kensa.csv" }, Message = "-t　ファイル作成日付はYYYYMMDDの8桁文字列でなければなりません。" },
                new { Args = new[] { "-s", "9", "-f", "kihon.csv=1", "kensa.csv" }, Message = "-s セクションコード 9が不正です" },
                new { Args = new[] { "-u", "nodir", "-f", "kihon.csv=1", "kensa.csv" }, Message = "-u 指定したユーザデータディレクトリ（nodir）は存在していません" },
                new { Args = new[] { "-a" }, Message = "-f で変換元ファイルを指定していません" },
                new { Args = new[] { "-f", "kihon.csv=1", "none.csv" }, Message = "none.csvが存在しません" },
                new { Args = new[] { "-f", "kihon.csv=1", "kensa.csv", "kensa.csv" }, Message = "ファイル数とが一致しません" },
            };
            foreach (var c in cases)
            {
                Workspace ws = new Workspace();
                // Each case gets a fresh Workspace, so no output from an earlier case can satisfy
                // Empty.
                Assert.Contains(c.Message, ws.Run(c.Args));
                Assert.Empty(ws.XmlFiles());
            }
        }
    }
}
