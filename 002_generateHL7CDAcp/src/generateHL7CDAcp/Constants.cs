namespace generateHL7CDAcp
{
    /// <summary>
    /// CHセクション情報
    /// </summary>
    public class CHSectionInfo
    {
        /// <summary>
        /// CHセクションの種別
        /// </summary>
        public enum SectionType
        {
            /// <summary>
            /// 特定健診セクション
            /// </summary>
            TOKUTEI,

            /// <summary>
            /// 広域連合セクション
            /// </summary>
            KOUIKI,

            /// <summary>
            /// 健診事業者情報セクション
            /// </summary>
            JIGYOSHA,

            /// <summary>
            /// 学校保健法健診セクション
            /// </summary>
            GAKKO,

            /// <summary>
            /// 生活機能評価セクション
            /// </summary>
            SEIKATSU,

            /// <summary>
            /// がん検診セクション
            /// </summary>
            GAN,

            /// <summary>
            /// 肝炎検診セクション
            /// </summary>
            KANEN,

            /// <summary>
            /// 追加項目セクション
            /// </summary>
            TSUIKA,

            /// <summary>
            /// 番兵
            /// </summary>
            END
        }

        /// <summary>
        /// CH管理コード
        /// </summary>
        public static string[] _sectionCodes = new string[] {
            "01010",
            "01020",
            "01030",
            "01040",
            "01050",
            "01060",
            "01090",
            "01990"};

        /// <summary>
        /// CH管理項目
        /// </summary>
        public static string[] _sectionNames = new string[] {
            "特定健診検査・問診セクション",
            "広域連合保健事業セクション",
            "労働安全衛生法健診セクション",
            "学校保健法健診セクション",
            "生活機能評価セクション",
            "がん検診セクション",
            "肝炎検診セクション",
            "追加項目セクション"};

        /// <summary>
        /// CH管理コードの取得
        /// </summary>
        /// <param name="i">種別</param>
        /// <returns>管理コード</returns>
        public static string GetSectionCode(SectionType i)
        {
            // The enum order must match the order of _sectionCodes, because the member's number is
            // used as the index. END casts to 8, one past the last code, so passing it throws
            // IndexOutOfRangeException.
            return _sectionCodes[(int)i];
        }

        /// <summary>
        /// CH管理コードの取得
        /// </summary>
        /// <param name="i">No</param>
        /// <returns>管理コード</returns>
        public static string GetSectionCode(int i)
        {
            // Valid numbers are 0 up to GetSectionCount() - 1. Anything else throws
            // IndexOutOfRangeException.
            return _sectionCodes[i];
        }
        /// <summary>
        /// CH管理コードの数の取得
        /// </summary>
        /// <returns>項目数</returns>
        public static int GetSectionCount()
        {
            // For this one-dimensional array this equals Length, which is 8, the same number as
            // END.
            return _sectionCodes.GetLength(0);
        }
        /// <summary>
        /// CH管理項目の取得
        /// </summary>
        /// <param name="i">種別</param>
        /// <returns>管理項目</returns>
        public static string GetSectionName(SectionType i)
        {
            // Indexed by the same enum number as the codes, so the two arrays must stay in the
            // same order.
            return _sectionNames[(int)i];
        }

        /// <summary>
        /// CH管理項目の取得
        /// </summary>
        /// <param name="i">No</param>
        /// <returns>管理項目</returns>
        public static string GetSectionName(int i)
        {
            return _sectionNames[i];
        }

        /// <summary>
        /// CH管理コードのリストを取得する
        /// </summary>
        /// <returns>CH管理コードのリスト</returns>
        public static string[] GetSectionCodeList()
        {
            // This returns the shared array itself, so a caller that writes into it changes every
            // later lookup.
            return _sectionCodes;
        }
        /// <summary>
        /// CH管理項目のリストを取得する
        /// </summary>
        /// <returns>CH管理項目のリスト</returns>
        public static string[] GetSectionNameList()
        {
            return _sectionNames;
        }

        /// <summary>
        /// CH管理コードからCH管理項目を逆引きする
        /// </summary>
        /// <param name="section">CH管理コード</param>
        /// <returns>CH管理項目</returns>
        public static string FindSectinoName(string section)
        {
            for (int i = 0; i < _sectionCodes.Length; i ++)
            {
                // This is an exact, case-sensitive match, and the first match wins.
                if (section == _sectionCodes[i])
                    return _sectionNames[i];
            }
            // An unknown or null code gives an empty string, never null.
            return "";
        }
    }
}
