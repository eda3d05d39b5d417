/*
 * Checks header values by exact yyyyMMdd parsing and by comparing a string's Shift_JIS (code page
 * 932) byte count with its length.
 */
using System;
using System.Globalization;
using System.Text;

namespace generateHL7CDAcp
{
    /// <summary>
    /// 見出し部の値の形式を検証する
    /// </summary>
    public static class Checker
    {
        private static Encoding _sjis = Encoding.GetEncoding(932);

        /// <summary>
        /// yyyyMMdd の8桁で実在する日付か
        /// </summary>
        public static bool DateFormatCheck(string s)
        {
            DateTime d;
            // A length of 8 is required as well as exact parsing, so a month of 13 or a day of 30
            // in February fails.
            return s != null && s.Length == 8
                && DateTime.TryParseExact(s, "yyyyMMdd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out d);
        }

        /// <summary>
        /// すべての文字が半角か
        /// </summary>
        public static bool IsHankaku(string s)
        {
            // Half-width characters take one byte in Shift_JIS and full-width ones two. An empty
            // string passes both checks.
            return GetByteLength(s) == s.Length;
        }

        /// <summary>
        /// すべての文字が全角か
        /// </summary>
        public static bool IsZenkaku(string s)
        {
            return GetByteLength(s) == s.Length * 2;
        }

        /// <summary>
        /// Shift_JIS でのバイト長
        /// </summary>
        public static int GetByteLength(string s)
        {
            return _sjis.GetByteCount(s);
        }
    }
}
