/*
 * Builds each error entry from static fields and writes it as one comma-separated line to a single
 * shared log file. Open creates the writer and must come before OutLog and Close, because both use
 * it. The setters fill in the level, two keys and the message before each OutLog call. OutLog
 * keeps the first key, so several entries share it until it is set again or Clear runs.
 */
using System.Text;

namespace generateHL7CDAcp
{
    public static class ErrorLogHandler
    {
        private static System.IO.StreamWriter _errLogStream;
        private static string _keyString1;
        private static string _keyString2;
        private static string _errString;
        private static string _errorLevel;
        /// <summary>
        /// When false, OutLog still flushes and clears its fields but writes no line; it starts as
        /// true.
        /// </summary>
        private static bool _outputSwitch = true;
        public static bool ErrorCorrection = true;

        public static void SetOutputSwitch(bool sw)
        {
            _outputSwitch = sw;
        }
        /// <summary>
        /// エラーログファイルを開く
        /// </summary>
        public static void Open(string logFilePath)
        {
            // Passing false for append overwrites any existing file; the level field is not reset
            // here.
            _errLogStream = new System.IO.StreamWriter(logFilePath, false, Encoding.Default);
            _keyString1 = "";
            _keyString2 = "";
            _errString = "";
        }
        /// <summary>
        /// Same as the one-argument Open, except that append true adds lines to an existing file.
        /// </summary>
        public static void Open(string logFilePath, bool append)
        {
            _errLogStream = new System.IO.StreamWriter(logFilePath, append, Encoding.Default);
            _keyString1 = "";
            _keyString2 = "";
            _errString = "";
        }
        /// <summary>
        /// キー１を設定する
        /// </summary>
        /// <param name="s"></param>
        public static void SetErrorKey1(string s) { _keyString1 = s; }
        /// <summary>
        /// キー２を設定する
        /// </summary>
        /// <param name="s"></param>
        public static void SetErrorKey2(string s) { _keyString2 = s; }
        /// <summary>
        /// エラーメッセージを設定する
        /// </summary>
        /// <param name="s"></param>
        public static void SetErrorMsg(string s) { _errString = s; }
        /// <summary>
        /// エラーメッセージ種別を設定する
        /// </summary>
        /// <param name="s"></param>
        public static void SetErrorLevel(string s) { _errorLevel = s; }
        /// <summary>
        /// ログファイルに以上までの情報を出力する
        /// </summary>
        public static void OutLog()
        {
            // Each line is level, key1, key2, message, for example "Error,K1,K2,msg".
            if (_outputSwitch) _errLogStream.WriteLine(_errorLevel + "," + _keyString1 + "," + _keyString2 + "," + _errString);
            _errLogStream.Flush();
            // Key1 is left as is, so later entries for the same record reuse it.
            _errorLevel = "";
            _keyString2 = "";
            _errString = "";
        }
        /// <summary>
        /// 全ての情報をクリアする
        /// </summary>
        public static void Clear()
        {
            // Unlike OutLog, this also resets key1.
            _errorLevel = "";
            _keyString1 = "";
            _keyString2 = "";
            _errString = "";
        }
        /// <summary>
        /// ログファイルを閉じる
        /// </summary>

        public static void Close()
        {
            _errLogStream.Close();
        }
    }
}
