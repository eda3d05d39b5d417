namespace generateHL7CDAcp
{
    public class CDAErrorLevelManager
    {
        // 不備コードを検出した時のログ出力レベルの設定
        // log output level setting when detect empty error code
        public enum MissingErrorLogLevel
        {
            AlwaysError = 1,          // 常に Error と判断する
            OnEmptyErrorElseWarn = 2, // empty==Error elseWarn
            OnEmptyErrorElseOk = 3,   // empty==Error elseOk
            AlwaysWarn = 4,           // 常にWarn と判断する
            AlwaysOk = 5              // 常になんでもなかったとする
        }

        // 全体的なログ出力レベルの設定です
        // Whole log output level settings are designed
        public enum OutputLevel
        {
            NoOutput  = 0,      // 何も出力せず、エラーもワーニングも発生しなかった事にする
            OutputFileOnValid = 1, // 検診票がValidになる時だけ出力する
            AlwaysOutput = 2        // 常に全てのログを出力する
        }
        // long output control flag
        private MissingErrorLogLevel _missingErrorLevel = MissingErrorLogLevel.AlwaysError;
        
        private OutputLevel _errorOutputLevel = OutputLevel.OutputFileOnValid;

        public void Reset()
        {
            this._errorOutputLevel = OutputLevel.OutputFileOnValid;
        }

        public void Set(OutputLevel s) { this._errorOutputLevel = s; }
        public OutputLevel Get() { return (this._errorOutputLevel); }
        /// <summary>
        /// フラグを初期設定する
        /// </summary>
        /// <param name="s"></param>
        public void SetMissingErrorLogLevel(MissingErrorLogLevel s)
        {
            this._missingErrorLevel = s;
        }
        /// <summary>
        /// 設定を取得する
        /// </summary>
        /// <returns></returns>
        public MissingErrorLogLevel GetMissingErrorLogLevel() { return (this._missingErrorLevel); }
    }
}
