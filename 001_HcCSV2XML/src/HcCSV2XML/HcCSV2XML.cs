/*
 * Converts one or more CSV files of health-checkup results into HL7 CDA XML output, with every
 * choice made by command-line options read in Main. Main first maps the current drive to a network
 * path and connects to that share. It then validates the options, resolves the system, user-data,
 * user-definition and output directories, and checks that the named files exist. Next it loads the
 * conversion definition table and turns the -s codes into an ordered section list. Only when the
 * number of -f files equals the number the table defines does it load the CSVs into an MDBTable
 * and pass that to a Csv2XmlHandler set up with sections, check level, dates and missing-item
 * level. Results and errors go to the console in mode 1 or a message box in mode 2, and the
 * MDBTable working data is cleared at the end unless -a was given.
 */
using generateHL7CDAcp;
using System;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;


namespace HcCSV2XML
{
    /// <summary>
    /// 特定健康診断ＣＳＶファイルを標準的健診結果データＣＤＡに変換する実行モジュールのクラスです。
    /// </summary>
    class HcCSV2XML
    {
        /// <summary>
        /// Starts true, and the argument loop sets it to false when -L appears; nothing in Main
        /// sets it back to true.
        /// </summary>
        public static bool _cut256OutputFlag = true;    // trueなら256制限で文字を削って出し、falseならエラー＆出力しない

        /// <summary>
        /// Every option or conversion problem is raised as an Exception carrying a Japanese
        /// message, so control jumps straight to the inner catch, which shows that message with the
        /// file counts reached so far.
        /// </summary>
        private static void Main(string[] args)
        {
            // These defaults hold when the matching option is absent: report code 1, program code
            // 010, console mode 1, and the always-error level for missing items.
            string reportCode = "1";    // 報告区分コード
            string valueForceLevel = ""; // 欠損項目チェックを指定制度に強制する時に指定する制度コード
            string programCode = "010";  // プログラムコード
            // Ten slots, but -s accepts at most nine codes, which leaves room for the "9" marker
            // written after each stored code; the section mapping loop relies on that marker.
            string[] sectionCodes = new string[10]; // セクションコードのリスト
            int numSectionCode = 0; // セクションリストのサイズ
            string systemDataDir = "";      // -e で指定したシステムデータディレクトリ
            // Starts as a bare folder name and is later prefixed with the executable's startup
            // directory, while the CSV, user-definition and output defaults below are prefixed
            // with the current working directory instead.
            string systemDataPath = "CSV2XM_SystemFiles"; // システムデータディレクトリのフルパス
            string csvDataDir = "CSV2XM_UserFiles";         // CSVデータファイルディレクトリ
            string csvDataDirOption = "";                   // -u で指定したCSVデータファイルディレクトリ
            string outFileDir = "CSV2XM_UserOutput";         // 出力ファイルディレクトリ
            string outFileDirOption = "";                    // -o / -O で指定した出力ファイルディレクトリ
            string userDefinitionDir = "CSV2XM_UserDefs";   // ユーザ定義ファイルディレクトリ
            string userDefinitionDirOption = "";            // -d で指定したユーザ定義ファイルディレクトリ
            string systemTable = "XMLhc18tab.csv";           // システム定義情報ファイル名
            string systemTableExt = "XMLhc18ext.csv";           // システム定義情報ファイル名
            string outdirHL7 = "HL7";                    // ＦＭＤ形式出力ディレクトリ名
            string outdirLog = "Log";                    // 変換ログ出力ディレクトリ名
            string transTableCSV = "C2XDTBL.csv";       // 変換定義情報ファイル名
            string ffileDay = "";                       // ユーザ指定 出力ファイル作成日付
            int execMode = 1;                           // 実行モード
            // Default of 1000; -k may replace it with any non-negative integer.
            int dataSplitCount = 1000;                 // 仕分け件数
            // -b replaces this by casting its value, 1 to 5, to the enum.
            CDAErrorLevelManager.MissingErrorLogLevel missingErrLevel = CDAErrorLevelManager.MissingErrorLogLevel.AlwaysError;

            // Briefly holds the network connection result and is then reset, so that only the
            // handler's message reaches the final summary.
            string msg = "";            // 変換処理終了時に帰すメッセージ
            int dataFileNameCount = 0;   // 入力ファイルの個数
            string inFileprocMode = "1"; // ファイル出力モード
            int outputFileCount = 0;     // 出力ファイル数
            int outputFileErrorCount = 0; // エラーのある出力ファイル数
            // dataFileName and SkipLines are parallel arrays indexed by input position; -f fills
            // at most ten entries, and dataFileNameCount tells how many are valid.
            string[] dataFileName = new string[10]; // 入力ファイル名表
            int[] SkipLines = new int[10]; // 入力ファイルがある場合にスキップする行数
            string targetDay = ""; // 文書発行日

            // These three switches start off and are turned on only by -q, -R and -n; they go
            // unchanged into the Csv2XmlHandler constructor.
            bool forceAddSplementSectionOption = false; // 10時間越え採血の場合のHbA1cを追加セクションに強制出力する
            bool addExamineNoReasonOnSupliment = false; // 健診理由なしデータを追加健診に移動させる
            bool negationOutputOption = false; // 必須項目の欠落時には未実施データとして自動的に出力する

            // The outer try catches anything thrown by the network setup or by the cleanup in the
            // finally below, prints only the message and returns.
            try
            {
                // The same WNetUse object is used for every directory-existence check below, not
                // only for the connection.
                WNetUse net = new WNetUse();

                // ネットワークパスでない場合（c:,d:などの場合）にはネットワークパスを取得
                string curPATH = System.IO.Directory.GetCurrentDirectory();
                string neturi = "";
                // Only a path that starts with a drive letter and colon, such as "D:\work", is
                // looked up, and just its first two characters "D:" are passed; a current path in
                // UNC form leaves neturi empty.
                if ((curPATH[0] >= 'A' && curPATH[0] <= 'Z') || (curPATH[0] >= 'a' && curPATH[0] <= 'z'))
                {
                    if (curPATH[1] == ':')  // c:, D：\A など
                    {
                        neturi = net.GetNetPathFromLocalDevice(curPATH.Substring(0, 2));    // C:\\hoge1\\hoge2 => C:
                    }
                }

                // ネットワークに接続しているならここでデフォルトユーザ・パスワードで接続実施
                if (neturi.Length > 0 && neturi[0] == '\\' && neturi[1] == '\\')　// "//"というなんかのコメントかと思われるといけないから書いておく。
                {
                    // When the lookup gives a UNC path beginning with two backslashes, the share
                    // is connected with default credentials before any file is touched, and the
                    // return code is turned into its Win32 message text for the console line.
                    int dret = net.Connect(neturi);
                    msg = new System.ComponentModel.Win32Exception(dret).Message;
                    Console.WriteLine(neturi + "へデフォルトユーザ・パスワードで接続実施：" + msg);
                    // Cleared so the connection text is not carried into the end-of-run summary.
                    msg = "";
                }

                // Stays null until the file-count check passes, which lets the finally skip
                // cleanup when nothing was loaded.
                MDBTable database = null;

                // 終了時にMDB関連の情報をクリアする
                bool mdbDeleteFlag = true;
                // The finally below runs whether conversion succeeded, failed, or stopped on an
                // option error.
                try
                {
                    // Every validation and conversion failure below ends up in the matching catch,
                    // which reports it according to execMode.
                    try
                    {
                        // 必要なコマンドライン引数の取得とその内容がおかしいかどうかの確認
                        for (int argi = 0; argi < args.Length; argi++)
                        {
                            // Options are tested with separate if statements rather than else-if,
                            // and the loop does not skip the value after an option, so each value
                            // is itself compared against every option name on the next pass; for
                            // single-value options a later repeat overrides an earlier one.
                            if (args[argi] == "-v") // 実行モード（エラーの有無によってはＦＭＤ出力をしない場合に、出力する="1")
                            {
                                if (argi + 1 < args.Length)
                                {
                                    // The accepted values 1, 2 and 3 are mapped to output levels
                                    // after the definition table is loaded.
                                    inFileprocMode = args[argi + 1];
                                    if (inFileprocMode != "1" && inFileprocMode != "2" && inFileprocMode != "3")
                                    {
                                        throw new Exception("-v 出力モードは 1(常に出力＝初期値） 2（エラーのないファイルだけ出力） 3（一切出力しないでレポートだけ作成） のどれかです。与えらえたモードは不正です");
                                    }
                                }
                                else
                                {
                                    throw new Exception("-v のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-b") // 健診項目記録群にデータがなかった場合の出力モード(実施のこと)
                            {
                                if (argi + 1 < args.Length)
                                {
                                    string wmode = args[argi + 1];
                                    if (wmode != "1" && wmode != "2" && wmode != "3" && wmode != "4" && wmode != "5")
                                    {
                                        throw new Exception("-b 出力モードは 1,2,3,5,4のどれかです。与えらえたモードは不正です");
                                    }
                                    // int.Parse cannot fail here because wmode was already checked
                                    // to be one of "1" to "5"; the number is cast straight to
                                    // MissingErrorLogLevel, so the enum's numeric values have to
                                    // line up with these codes.
                                    missingErrLevel = ((CDAErrorLevelManager.MissingErrorLogLevel)int.Parse(wmode));
                                }
                                else
                                {
                                    throw new Exception("-b のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-L") // 出力をC#の256書き込み制限のためにカットしない（デフォルトはカットする。この指定がされていたらカットしない）add 150120
                            {
                                // Takes no value.
                                _cut256OutputFlag = false;
                            }
                            if (args[argi] == "-r")  // 報告区分コード
                            {
                                if (argi + 1 < args.Length)
                                {
                                    reportCode = args[argi + 1];
                                    // Accepted report codes are 1 to 5 and 9.
                                    if (reportCode != "1" && reportCode != "2" && reportCode != "3" && reportCode != "4" && reportCode != "5" && reportCode != "9")
                                    {
                                        throw new Exception("-r 報告区分コード" + reportCode + "が不正です");
                                    }
                                }
                                else
                                {
                                    throw new Exception("-r のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-s") // セクションコードの指定
                            {
                                if (argi + 1 < args.Length)
                                {
                                    // With nine codes already stored the tenth is rejected; for
                                    // example after eight codes numSectionCode is 8, the ninth
                                    // goes to index 8 and the marker to index 9, the highest slot
                                    // ever written.
                                    if (numSectionCode >= 9) // add 150522
                                    {
                                        throw new Exception("-s セクションコードの指定が多すぎます");
                                    }
                                    // 対象となるのは1から8であり、0ではない。
                                    if (args[argi + 1] != "1" && args[argi + 1] != "2" && args[argi + 1] != "3" && args[argi + 1] != "4" && args[argi + 1] != "5" && args[argi + 1] != "6" && args[argi + 1] != "7" && args[argi + 1] != "8")
                                    {
                                        throw new Exception("-s セクションコード " + args[argi + 1] + "が不正です");
                                    }
                                    sectionCodes[numSectionCode++] = args[argi + 1];
                                    // A "9" after the last real code matches none of the section
                                    // tests in the mapping loop, so that loop stops taking codes
                                    // once it reaches the end of the stored list.
                                    sectionCodes[numSectionCode] = "9"; // ダミー入れ add 150522 つまり、必ず9は入っているのでオーバーフローしない。
                                }
                                else
                                {
                                    throw new Exception("-s のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-S") // 項目欠落チェックを強制的に指定内容でチェックする
                            {
                                if (argi + 1 < args.Length)
                                {
                                    // Only stored here and later passed to SetCheckSection; the
                                    // accepted codes are 2 to 7 and 9.
                                    valueForceLevel = args[argi + 1];
                                    if (valueForceLevel != "2" && valueForceLevel != "3" && valueForceLevel != "4" && valueForceLevel != "5" && valueForceLevel != "6" && valueForceLevel != "7" && valueForceLevel != "9")
                                    {
                                        throw new Exception("-S 欠損項目チェック制度強制指定コード" + valueForceLevel + "が不正です");
                                    }
                                }
                                else
                                {
                                    throw new Exception("-S のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-p")  // プログラムコード
                            {
                                if (argi + 1 < args.Length)
                                {
                                    // The program code has to be one of these eight three-digit
                                    // strings.
                                    if (args[argi + 1] != "010" && args[argi + 1] != "020" && args[argi + 1] != "030" && args[argi + 1] != "040"
                                        && args[argi + 1] != "050" && args[argi + 1] != "060" && args[argi + 1] != "090" && args[argi + 1] != "990")
                                    {
                                        throw new Exception("-p プログラム種別コード " + args[argi + 1] + "が不正です");
                                    }
                                    programCode = args[argi + 1];
                                }
                                else
                                {
                                    throw new Exception("-p のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-u")  // 入力データファイルディレクトリ
                            {
                                if (argi + 1 < args.Length)
                                {
                                    csvDataDirOption = args[argi + 1];
                                    if (!net.DirectoryExists(csvDataDirOption))
                                    {
                                        throw new Exception("-u 指定したユーザデータディレクトリ（" + csvDataDirOption + "）は存在していません");
                                    }
                                }
                                else
                                {
                                    throw new Exception("-u のあとに値がありません");
                                }
                            }

                            if (args[argi] == "-d")  // ユーザ定義テーブルファイルディレクトリ
                            {
                                if (argi + 1 < args.Length)
                                {
                                    userDefinitionDirOption = args[argi + 1];
                                    if (!net.DirectoryExists(userDefinitionDirOption))
                                    {
                                        throw new Exception("-d 指定したユーザ定義ディレクトリ（" + userDefinitionDirOption + "）は存在していません");
                                    }
                                }
                                else
                                {
                                    throw new Exception("-d のあとに値がありません");
                                }
                            }

                            if (args[argi] == "-i")  // システム定義テーブルファイル
                            {
                                if (argi + 1 < args.Length)
                                {
                                    // -i, -j and -c only take file names; the -c file's existence
                                    // is checked after all options are read, while -i and -j are
                                    // passed on without a check in Main.
                                    systemTable = args[argi + 1];
                                }
                                else
                                {
                                    throw new Exception("-i のあとに値がありません");
                                }
                            }

                            if (args[argi] == "-j")  // システム定義テーブル拡張ファイル
                            {
                                if (argi + 1 < args.Length)
                                {
                                    systemTableExt = args[argi + 1];
                                }
                                else
                                {
                                    throw new Exception("-j のあとに値がありません");
                                }
                            }

                            if (args[argi] == "-c")  // 変換定義テーブルファイル
                            {
                                if (argi + 1 < args.Length)
                                {
                                    transTableCSV = args[argi + 1];
                                }
                                else
                                {
                                    throw new Exception("-c のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-n") // 健診項目記録群にデータがなかった場合に自動的に未実施データとして出力する例外モード
                            {
                                // Takes no value.
                                negationOutputOption = true;
                            }
                            if (args[argi] == "-e")  // システム定義ファイルディレクトリ
                            {
                                if (argi + 1 < args.Length)
                                {
                                    systemDataDir = args[argi + 1];
                                    if (!net.DirectoryExists(systemDataDir))
                                    {
                                        throw new Exception("-e 指定したシステム定義ディレクトリ（" + systemDataDir + "）は存在していません");
                                    }
                                }
                                else
                                {
                                    throw new Exception("-e のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-o")  // 出力データファイルディレクトリ
                            {
                                if (argi + 1 < args.Length)
                                {
                                    outFileDirOption = args[argi + 1];
                                    if (!net.DirectoryExists(outFileDirOption))
                                    {
                                        throw new Exception("-o 指定した出力用ディレクトリ（" + outFileDirOption + "）は存在していません");
                                    }
                                }
                                else
                                {
                                    throw new Exception("-o のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-O")  // 出力データファイルディレクトリ
                            {
                                if (argi + 1 < args.Length)
                                {
                                    outFileDirOption = args[argi + 1];
                                    // Unlike -o, which needs an existing directory and keeps its
                                    // contents, -O deletes any existing directory with everything
                                    // in it and creates it again empty; both write
                                    // outFileDirOption, so whichever appears last wins.
                                    if (net.DirectoryExists(outFileDirOption))
                                    {
                                        Directory.Delete(outFileDirOption, true);
                                    }
                                    Directory.CreateDirectory(outFileDirOption);
                                }
                                else
                                {
                                    throw new Exception("-O のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-m")  // 実行モード
                            {
                                if (argi + 1 < args.Length)
                                {
                                    // A non-numeric value makes int.Parse throw a FormatException,
                                    // which reaches the inner catch like the other option errors.
                                    execMode = int.Parse(args[argi + 1]);
                                    if (execMode != 1 && execMode != 2)
                                    {
                                        throw new Exception("-m 実行モード指定が１でも２でもありません");
                                    }
                                }
                                else
                                {
                                    throw new Exception("-m のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-k")  // 仕分け件数
                            {
                                if (argi + 1 < args.Length)
                                {
                                    int datacnt;
                                    // A value that does not parse is ignored and the previous
                                    // count kept; only a parsed negative number is rejected, and 0
                                    // is accepted.
                                    if (int.TryParse(args[argi + 1], out datacnt))
                                    {
                                        dataSplitCount = datacnt;
                                    }
                                    if (dataSplitCount < 0)
                                    {
                                        throw new Exception("-k 仕分け件数指定が負数です");
                                    }
                                }
                                else
                                {
                                    throw new Exception("-k のあとに値がありません");
                                }
                            }
                            if (args[argi] == "-a") // ここに書いてある場合にはMDB関係を終了時にデリートしないで終了する。
                            {
                                // Only stops the final Clear call; the MDBTable working data is
                                // left in place.
                                mdbDeleteFlag = false;
                            }
                            if (args[argi] == "-R") // 「詳細な健診」理由なしデータを追加健診に移動
                            {
                                addExamineNoReasonOnSupliment = true;
                            }
                            if (args[argi] == "-q") // HbA1cは強制的に追加健診に人れる
                            {
                                forceAddSplementSectionOption = true;
                            }
                            if (args[argi] == "-t") // ファイル作成日
                            {
                                if (argi + 1 < args.Length)
                                {
                                    // A following argument that starts with '-' is taken as the
                                    // next option, so a missing value is reported instead of the
                                    // option name being used as a date.
                                    if (args[argi + 1][0] != '-')
                                    {
                                        ffileDay = args[argi + 1];
                                        if (ffileDay.Length > 0)
                                        {
                                            // Demands exactly eight digits and nothing more; it
                                            // does not check that the date exists, so "20191399"
                                            // passes.
                                            Regex reg1 = new Regex(@"^[0-9]{8}$");
                                            if (!reg1.IsMatch(ffileDay))
                                            {
                                                throw new Exception("-t　ファイル作成日付はYYYYMMDDの8桁文字列でなければなりません。");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("-t のあとに値がありません");
                                    }
                                }
                                else
                                {
                                    throw new Exception("-t のあとに値がありません");
                                }
                            }

                            if (args[argi] == "-T") // 文書発行日
                            {
                                if (argi + 1 < args.Length)
                                {
                                    // Same handling as -t: a following option counts as a missing
                                    // value and the value must be exactly eight digits.
                                    if (args[argi + 1][0] != '-')
                                    {
                                        targetDay = args[argi + 1];
                                        if (targetDay.Length > 0)
                                        {
                                            Regex reg1 = new Regex(@"^[0-9]{8}$");
                                            if (!reg1.IsMatch(targetDay))
                                            {
                                                throw new Exception("-T　文書発行日付はYYYYMMDDの8桁文字列でなければなりません。");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("-T のあとに値がありません");
                                    }
                                }
                                else
                                {
                                    throw new Exception("-T のあとに値がありません");
                                }
                            }

                            // Tests args[0] rather than the current argument, so the help prints
                            // only when "-h" is the single argument and the mode is still 1; the
                            // run then continues and, with no -f given, ends in the "-f not
                            // specified" error after the help text.
                            if (args[0] == "-h" && args.Length == 1 && execMode == 1) // ヘルプ（ただし、実行モード２の場合には表示しない）
                            {
                                System.Console.WriteLine("使用方法 HcCSV2XML V3.1 R20190302 2018年度改訂対応　");
                                System.Console.WriteLine(" -a これだけ単独で指定された場合に作業ディレクトリを終了時に消去しない");
                                System.Console.WriteLine(" -b 必須項目欠落時のエラーログ出力モード（1:常にエラー（オプション省略時）、2:未実施／測定不能は警告とする、3:未実施／測定不能はエラーや警告にしない、4：常に警告、5：常に警告もしない）");
                                System.Console.WriteLine(" -c 変換定義テーブルCSVファイル名");
                                System.Console.WriteLine(" -d ユーザ定義テーブルディレクトリ");
                                System.Console.WriteLine(" -e システム定義ディレクトリ");
                                System.Console.WriteLine(" -f CSVファイル名リスト(１個以上必須)");
                                System.Console.WriteLine(" -h これだけ単独で指定された場合に引数の説明を表示");
                                System.Console.WriteLine(" -i システム情報ファイル　デフォルト＝XMLhc18tab.csv");
                                System.Console.WriteLine(" -j システム情報拡張ファイル　デフォルト＝XMLhc18ext.csv");
                                System.Console.WriteLine(" -k （未実装）出力時の仕分け件数を指定（ない場合には1000個ごとに別フォルダ、０だと別フォルダにしない)");
                                System.Console.WriteLine(" -L データ長オーバー警告をコンソールに出力しない");
                                System.Console.WriteLine(" -m モード（未対応）（1=コンソールから起動(省略時１) 2=Windows環境から呼び出される）");
                                System.Console.WriteLine(" -n 必須項目の欠落時には未実施データとして自動的に出力する（省略時　出力しない）");
                                System.Console.WriteLine(" -o 既存出力ディレクトリ");
                                System.Console.WriteLine(" -O 出力ディレクトリ自動作成（あれば削除して作成）");
                                System.Console.WriteLine(" -p プログラム種別コード（３桁：省略時010）");
                                System.Console.WriteLine(" -q 10時間越え採血の場合のＨｂＡ１ｃを追加セクションに強制出力する");
                                System.Console.WriteLine(" -r 報告区分１桁（省略時１=特定健診、4:他の健診分）");
                                System.Console.WriteLine(" -R 実施理由のない「詳細な健診」結果は追加項目セクションに出力させる");
                                System.Console.WriteLine(" -s 出力するセクションコード（繰り返し可）（1=特定健診・・）");
                                System.Console.WriteLine(" -S 項目欠落チェックを特定健診ベースで実施するのではなく指定した制度(2:広域保健、3:労安、4:学校、9:チェックしない)でチェックする（-s 1　がある場合にのみ有効)");
                                System.Console.WriteLine(" -t ファイル作成年月日(YYYYMMDD) ファイル名には反映しない。ＸＭＬ内の値だけこれに設定される。省略時は本日");
                                System.Console.WriteLine(" -T 文書発行年月日(YYYYMMDD)　ファイル名には反映しない。ＸＭＬ内の値だけこれに設定される。省略時は本日");
                                System.Console.WriteLine(" -u データディレクトリ(必須)");
                                System.Console.WriteLine(" -v ファイル出力モード（1:省略時　常に出力、2:エラーのないときだけ出力、3:レポートのみ）");
                            }

                            if (args[argi] == "-f")  // 変換入力ファイル名
                            {
                                // Collects every following argument up to the next one starting
                                // with '-'; each may be "name=N" with N lines skipped at the top
                                // of that file, so "a.csv=2" gives a.csv with SkipLines 2, while
                                // plain "b.csv" gets 0. argi is not advanced, so the outer loop
                                // revisits these names, which match no option.
                                for (int argiw = argi + 1; argiw < args.Length; argiw++)
                                {
                                    if (args[argiw][0] == '-')
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // Up to ten names are stored; the next one raises the
                                        // exception.
                                        if (dataFileNameCount < 10)
                                        {
                                            string[] splitw = args[argiw].Split('=');
                                            dataFileName[dataFileNameCount] = splitw[0];
                                            SkipLines[dataFileNameCount] = 0;

                                            if (splitw.Length == 2)
                                            {
                                                int tryval;
                                                if (int.TryParse(splitw[1], out tryval))
                                                {
                                                    SkipLines[dataFileNameCount] = tryval;
                                                }
                                                else
                                                {
                                                    throw new Exception("-f で指定しているファイル " + splitw[0] + " の直後のスキップ行数指定が不正です");
                                                }
                                            }
                                            dataFileNameCount++;
                                        }
                                        else
                                        {
                                            throw new Exception("-f で指定しているファイル数が９個を超えています");
                                        }
                                    }
                                }
                            }
                        }

                        // Checked only after the whole loop, so -f may appear anywhere on the
                        // command line.
                        if (dataFileNameCount == 0)
                        {
                            throw new Exception("-f で変換元ファイルを指定していません");
                        }


                        // The default output directory sits under the current working directory;
                        // the HL7 and Log subfolders are then created under whichever directory
                        // was chosen, and the log file is opened in the Log folder later.
                        if (outFileDirOption == "")
                        {
                            outFileDir = System.IO.Directory.GetCurrentDirectory() + "\\" + outFileDir;
                        }
                        else
                        {
                            outFileDir = outFileDirOption;
                        }

                        if (!net.DirectoryExists(outFileDir))
                        {
                            System.IO.Directory.CreateDirectory(outFileDir);
                        }

                        if (!net.DirectoryExists(outFileDir + "\\" + outdirHL7))
                        {
                            System.IO.Directory.CreateDirectory(outFileDir + "\\" + outdirHL7);
                        }
                        if (!net.DirectoryExists(outFileDir + "\\" + outdirLog))
                        {
                            System.IO.Directory.CreateDirectory(outFileDir + "\\" + outdirLog);
                        }

                        // システム情報ファイル取得
                        if (systemDataDir == "")
                        {
                            // The default system directory is looked up beside the executable, so
                            // it does not depend on where the program is started; unlike the
                            // output folders it is never created, and a missing one stops the run.
                            systemDataPath = System.Windows.Forms.Application.StartupPath + "\\" + systemDataPath;
                        }
                        else
                        {
                            systemDataPath = systemDataDir;
                        }
                        if (!net.DirectoryExists(systemDataPath))
                        {
                            throw new Exception("システム定義情報が存在すべき" + systemDataPath + " ディレクトリが存在しません.");
                        }

                        // ユーザデータ・ユーザ定義ディレクトリ取得
                        if (csvDataDirOption == "")
                        {
                            csvDataDir = System.IO.Directory.GetCurrentDirectory() + "\\" + csvDataDir;
                        }
                        else
                        {
                            csvDataDir = csvDataDirOption;
                        }
                        if (userDefinitionDirOption == "")
                        {
                            userDefinitionDir = System.IO.Directory.GetCurrentDirectory() + "\\" + userDefinitionDir;
                        }
                        else
                        {
                            userDefinitionDir = userDefinitionDirOption;
                        }
                        // Each input name is resolved against the CSV data directory, not the
                        // current directory; a single missing file stops the run before the
                        // definition table is read.
                        for (int argi = 0; argi < dataFileNameCount; argi++)
                        {
                            if (!File.Exists(csvDataDir + "\\" + dataFileName[argi]))
                            {
                                throw new Exception("-f で指定したＣＳＶファイル" + csvDataDir + "\\" + dataFileName[argi] + "が存在しません");
                            }
                        }
                        // The -c file is looked up in the user-definition directory, not the
                        // current directory.
                        if (!File.Exists(userDefinitionDir + "\\" + transTableCSV))
                        {
                            throw new Exception("-c で指定した定義情報ファイル" + userDefinitionDir + "\\" + transTableCSV + "が存在しません");
                        }

                        // 変換テーブルＣＳＶを読み込む
                        Csv2xmlDefTable ctd;

                        // Load errors are rethrown with a prefix so the final message shows where
                        // they came from; only the original message text is kept.
                        try
                        {
                            ctd = new Csv2xmlDefTable();
                            ctd.Load(userDefinitionDir + "\\" + transTableCSV);
                        }
                        catch (Exception ee)
                        {
                            throw new Exception("変換定義情報ファイルのロード時エラー:" + ee.Message);
                        }


                        // セクションコードは最大指定すれば９個入る配列
                        CHSectionInfo.SectionType[] sections = new CHSectionInfo.SectionType[10];
                        // All ten slots start as END, so every slot after the chosen sections
                        // stays END, and with no -s option the whole list is END.
                        for (int argi = 0; argi < 10; argi++)
                        {
                            sections[argi] = CHSectionInfo.SectionType.END;
                        }

                        int numSections = 0;
                        // Keeps the -s order. Each pass runs the eight tests in turn on the
                        // current position, so a run of rising codes can be taken in one pass: for
                        // -s 1 -s 2, stored as "1","2","9", the first test maps index 0 to
                        // TOKUTEI, the second sees index 1 and maps KOUIKI, and the rest see the
                        // "9" marker. Since every stored code is 1 to 8, each pass advances at
                        // least once and the loop ends.
                        while (numSections < numSectionCode) // 指定順に並べる
                        {
                            if (sectionCodes[numSections] == "1") // 特定健診
                            {
                                sections[numSections++] = CHSectionInfo.SectionType.TOKUTEI;
                            }
                            if (sectionCodes[numSections] == "2") // 広域連合
                            {
                                sections[numSections++] = CHSectionInfo.SectionType.KOUIKI;
                            }
                            if (sectionCodes[numSections] == "3") // 労働安全衛生法
                            {
                                sections[numSections++] = CHSectionInfo.SectionType.JIGYOSHA;
                            }
                            if (sectionCodes[numSections] == "4") // 学校保健法
                            {
                                sections[numSections++] = CHSectionInfo.SectionType.GAKKO;
                            }
                            if (sectionCodes[numSections] == "5") // 生活機能評価
                            {
                                sections[numSections++] = CHSectionInfo.SectionType.SEIKATSU;
                            }
                            if (sectionCodes[numSections] == "6") // がん検診
                            {
                                sections[numSections++] = CHSectionInfo.SectionType.GAN;
                            }
                            if (sectionCodes[numSections] == "7") // 肝炎検診
                            {
                                sections[numSections++] = CHSectionInfo.SectionType.KANEN;
                            }
                            if (sectionCodes[numSections] == "8") // 追加項目
                            {
                                sections[numSections++] = CHSectionInfo.SectionType.TSUIKA;
                            }
                        }

                        // 変換テーブルで定義したファイル数と一致する場合だけ変換する
                        if (dataFileNameCount == ctd.GetNumberFiles())
                        {
                            // Built from the output directory, the definition table, the data
                            // directory and the parallel name and skip-line arrays;
                            // ConvertCSV2XMLs is later given this same object.
                            database = new MDBTable(outFileDir, ctd, csvDataDir, dataFileName, SkipLines);

                            // The -v value picks the level: 1 gives AlwaysOutput, 2 gives
                            // OutputFileOnValid, 3 gives NoOutput; without -v the mode stays "1".
                            CDAErrorLevelManager.OutputLevel outputLevel = CDAErrorLevelManager.OutputLevel.AlwaysOutput;
                            if (inFileprocMode == "1")
                            {
                                outputLevel = CDAErrorLevelManager.OutputLevel.AlwaysOutput;
                            }
                            if (inFileprocMode == "2")
                            {
                                outputLevel = CDAErrorLevelManager.OutputLevel.OutputFileOnValid;
                            }
                            if (inFileprocMode == "3")
                            {
                                outputLevel = CDAErrorLevelManager.OutputLevel.NoOutput;
                            }

                            // DBに読み込む
                            try
                            {
                                // 実際の処理部

                                try
                                {
                                    // The CSV files are loaded into database here, before the
                                    // handler is built.
                                    database.LoadAllCSVFile();
                                }
                                catch (Exception ee)
                                {
                                    throw new Exception("MDBTable.LoadAllCSVFile()でエラー：" + ee.Message);
                                }

                                // CSV2XML変換処理
                                Csv2XmlHandler ch;
                                try
                                {
                                    // Settings go in through setters after construction and before
                                    // any conversion; a failure in the constructor or any setter
                                    // is reported under the same prefix.
                                    ch = new Csv2XmlHandler(systemDataPath, outFileDir, userDefinitionDir, systemTable, systemTableExt, ctd, outputLevel, negationOutputOption, addExamineNoReasonOnSupliment, forceAddSplementSectionOption);
                                    ch.SetSectionList(sections);
                                    ch.SetCheckSection(valueForceLevel);
                                    ch.SetDateInfo(ffileDay, targetDay);
                                    ch.SetMissingErrorLevel(missingErrLevel);
                                }
                                catch (Exception ee)
                                {
                                    throw new Exception("new Csv2XmlHandler(..)でエラー：" + ee.Message);
                                }

                                // ログファイルを開く
                                ErrorLogHandler.Open(outFileDir + "\\" + outdirLog + "\\HC_EWLog_" + database.GetMDBFilename() + ".txt");
                                // Both log names carry the MDBTable file name, so the EW log
                                // opened in the Log folder and the P log handed to the handler
                                // belong to the same run.
                                ch.SetLog("HC_PLog_" + database.GetMDBFilename() + ".txt");

                                // 特定のセクションだけを出力するモードも、１処理ごとにエラーカウンタを初期化してやればできる
                                try
                                {
                                    // Reset before the conversion so that GetErrorCounter
                                    // afterwards counts only the files from this call.
                                    ch.ClearErrorCounter();
                                    try
                                    {

                                        // Returns the number of output files; a negative result is
                                        // handled below as a message-only outcome.
                                        outputFileCount = ch.ConvertCSV2XMLs(database, reportCode, programCode);

                                    }
                                    catch (Exception ee)
                                    {
                                        throw new Exception("Csv2XmlHandler.ConvertCSV2XMLs(0)でエラー：" + ee.Message);
                                    }

                                    outputFileErrorCount = ch.GetErrorCounter();
                                    // Holds the handler's message, which mode 1 appends to its
                                    // summary line.
                                    msg = ch.GetErrorMessage();
                                }
                                catch (Exception ee)
                                {
                                    throw new Exception("Csv2XmlHandler.ConvertCSV2XMLs(00)でエラー：" + ee.Message);
                                }
                            }
                            catch (Exception ee)
                            {
                                throw ee;
                            }

                            if (execMode == 1)
                            {
                                // A negative count prints the handler message on its own line and
                                // is then shown as 0; in mode 1 the same message is also appended
                                // to the summary line below.
                                if (outputFileCount < 0)
                                {
                                    Console.WriteLine(msg);
                                    outputFileCount = 0;
                                }

                                Console.WriteLine("終了: 出力ファイル総数 = " + outputFileCount.ToString() + msg + " （うちエラーのある出力ファイル数 = " + outputFileErrorCount.ToString() + "）");
                            }
                            else if (execMode == 2)
                            {
                                if (outputFileCount < 0)
                                {
                                    Console.WriteLine(msg);
                                    outputFileCount = 0;
                                }

                                // Mode 2 shows the counts in a message box without the handler
                                // message.
                                MessageBox.Show("終了: 出力ファイル総数 = " + outputFileCount.ToString() + " （うちエラーのある出力ファイル数 = " + outputFileErrorCount.ToString() + "）", "終了",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        else if (execMode == 1)
                        {
                            Console.WriteLine("エラー:ＣＳＶ変換定義ファイルで定義したデータファイル数と、コマンドパラメータで与えられたファイル数とが一致しません。");
                        }
                        else if (execMode == 2)
                        {
                            MessageBox.Show("エラー:ＣＳＶ変換定義ファイルで定義したデータファイル数と、コマンドパラメータで与えられたファイル数とが一致しません。", "終了",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    catch (Exception ee)
                    {
                        // Counts shown are those reached before the failure, such as 0 when an
                        // option was rejected; execMode is whatever was parsed so far, so an error
                        // raised before -m 2 is read still goes to the console.
                        if (execMode == 1)
                        {
                            Console.WriteLine("エラー終了。出力ファイル総数 = " + outputFileCount.ToString() + " （うちエラーのある出力ファイル数 = " + outputFileErrorCount.ToString() + "）" + ee.Message);
                        }
                        else if (execMode == 2)
                        {
                            string msg1 = ee.Message;
                            MessageBox.Show(msg1, "エラー終了。出力ファイル総数 = " + outputFileCount.ToString() + " （うちエラーのある出力ファイル数 = " + outputFileErrorCount.ToString() + "）",
                                MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }
                    }
                }
                finally
                {
                    // 最後にディレクトリを掃除する
                    if (mdbDeleteFlag && database != null)
                    {
                        // Runs only when an MDBTable was created and -a was not given; an
                        // exception thrown here reaches the outer catch.
                        database.Clear();
                    }
                }
            }
            catch (Exception ee)
            {
                // Prints only the message, without the file counts the inner catch would add.
                System.Console.WriteLine(ee.Message);
                return;
            }
        }

    }
}
