/*
 * Collects the header data shared by each document type: a two-character report class code,
 * document and file dates, the examinee's insurance numbers and demographics, the voucher data,
 * and the authoring and service organisations. Most of it is stored in four helper objects, and
 * the item rows go into a DataTable keyed on XMLITEM_17CODE. Each Check method validates one field
 * and adds to the shared _errorCount, or for a missing voucher number to _warnCount.
 * SuperCheckData runs every check in a fixed order and logs each failure through ErrorLogHandler.
 * Sort must run after rows are added and before GetItemValue reads them, and SuperClean resets
 * everything for reuse.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace generateHL7CDAcp
{
    /// <summary>
    /// 文書種別共通項目クラス.
    /// </summary>
    public class HcgPrnCommonDataPack
    {
        /// <summary>
        /// 実施区分
        /// </summary>
        protected string _jisshiKubun;
        /// <summary>
        /// 実施区分の枝番
        /// </summary>
        protected string _jisshiJiten;
        /// <summary>
        /// 報告区分
        /// </summary>
        protected string _houkokuKubun;
        /// <summary>
        /// 文書作成日
        /// </summary>
        protected string _docDate;
        /// <summary>
        /// 受診者基本情報
        /// </summary>
        protected CHPrnBasicInfo _aCHPrnBasicInfo;
        /// <summary>
        /// 機関情報
        /// </summary>
        protected CHAuthorOrgInfo _aCHAuthorOrgInfo;
        /// <summary>
        /// 受診券情報
        /// </summary>
        protected CHPrnServiceInfo _aCHPrnJushinken;
        /// <summary>
        /// サービス実施情報
        /// </summary>
        protected CHServiceInfo _aCHServiceInfo;
        /// <summary>
        /// アイテム格納用 DataTable
        /// </summary>
        protected DataTable _aDataTable;
        /// <summary>
        /// エラー数
        /// </summary>
        protected int _errorCount;
        /// <summary>
        /// ワーニング数
        /// </summary>
        protected int _warnCount;

        /// <summary>
        /// ソート済み
        /// </summary>
        private DataRow[] _sortedRows;

        /// <summary>
        /// DataTable テーブル列インデックス定義
        /// </summary>
        public enum DataTableColumnIndex
        {
            /// <summary>
            /// XMLITEM_CATNO
            /// </summary>
            XMLITEM_CATNO = 0,
            /// <summary>
            /// XMLITEM_SEQNO
            /// </summary>
            XMLITEM_SEQNO = 1,
            /// <summary>
            /// XMLITEM_17CODE
            /// </summary>
            XMLITEM_17CODE = 2,
            /// <summary>
            /// VALUE
            /// </summary>
            VALUE = 3,
            /// <summary>
            /// NI_REASON
            /// </summary>
            NI_REASON = 4,
            /// <summary>
            /// AUTHOR
            /// </summary>
            AUTHOR = 5,
            /// <summary>
            /// SECTION
            /// </summary>
            SECTION = 6
        };

        /// <summary>
        /// DataColumnの名称を管理
        /// </summary>
        public string[] _aDataTableColumnName = { "XMLITEM_CATNO", "XMLITEM_SEQNO", "XMLITEM_17CODE", "VALUE",
                                                  "NI_REASON", "AUTHOR","SECTION"};

        /// <summary>
        /// エラーカウントを返す.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int GetError()
        {
            // Holds the running total since construction or the last SuperClean. Each failing
            // Check call adds one, whether SuperCheckData made the call or a caller did, so
            // running SuperCheckData twice without a reset counts every failure twice.
            return _errorCount;
        }

        /// <summary>
        /// ワーニングカウントを返す.
        /// <para>戻り値:ワーニング数</para>
        /// </summary>
        /// <returns></returns>
        public int GetWarning()
        {
            // In the code shown, only CheckJushinkenNo raises this count, and only when the
            // voucher number is an empty string.
            return _warnCount;
        }

        /// <summary>
        /// DataTable をソートし、値を取得できるようにする
        /// <para>ソート前に値を取得するとソートされていないままの状態となる</para>
        /// <para>このメソッドを呼ぶ前に SetAt の呼び出しを行うと値が取得できない(値がソートされていないため)</para>
        /// </summary>
        public void Sort()
        {
            // DataTable.Select takes the filter expression first and the sort order second. This
            // empty string is the filter, so every row is selected.
            string sort = "";
            // The enum member's name is the same text as the column name, so ToString gives the
            // sort expression "XMLITEM_SEQNO", ascending by default.
            string filterSeqNo = DataTableColumnIndex.XMLITEM_SEQNO.ToString();
            // The column is a string column, so rows are ordered by text and not by number: "10"
            // comes before "9". The result is a snapshot array, so rows added after this call are
            // missing from GetItemValue until Sort runs again.
            _sortedRows = _aDataTable.Select(sort, filterSeqNo);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected HcgPrnCommonDataPack()
        {
            // Fields start as empty strings and not null. A fresh instance therefore fails
            // CheckKubun, and GetJisshiKubun throws on it, until SetKubun is called.
            _jisshiKubun = "";
            _jisshiJiten = "";
            _houkokuKubun= "";
            _docDate = "";
            _errorCount = 0;
            _warnCount = 0;
            // The four holder objects keep the examinee, authoring organisation, voucher and
            // service data. Their Set and Get methods are reached only through the wrappers below.
            _aCHPrnBasicInfo = new CHPrnBasicInfo();
            _aCHAuthorOrgInfo = new CHAuthorOrgInfo();
            _aCHPrnJushinken = new CHPrnServiceInfo();
            _aCHServiceInfo = new CHServiceInfo();
            // _aDataTableColumnName is an instance field initializer, so it is already filled in
            // when this body runs and the loop below can read it.
            _aDataTable = new DataTable();

            //DataTableでの項目列作成
            DataColumn aDataTableColumn;
            // Adds one string column per name, in array order. The position of each column then
            // equals the number of its DataTableColumnIndex member, which GetOrgItemValue and
            // GetItemValue depend on when given an index such as (int)VALUE, which is 3.
            for (int i = 0; i < _aDataTableColumnName.Length; i++)
            {
                aDataTableColumn = new DataColumn();
                // Type.GetType("System.String") gives the same type as typeof(string), so every
                // cell holds text, or DBNull when nothing was set.
                aDataTableColumn.DataType = System.Type.GetType("System.String");
                aDataTableColumn.ColumnName = _aDataTableColumnName[i];
                aDataTableColumn.AutoIncrement = false;
                aDataTableColumn.ReadOnly = false;
                aDataTableColumn.Unique = false;

                // The columns are added one at a time, so the table keeps the loop order.
                _aDataTable.Columns.Add(aDataTableColumn);
            }

            //JLACをデーテーブルの主キーにセット
            DataColumn[] PrimaryKeyColumn = new DataColumn[1];
            // XMLITEM_17CODE becomes the single primary key column. Adding a second row with the
            // same code, or a row with no code, throws a ConstraintException, and GetStoredRow's
            // Rows.Find searches this key.
            PrimaryKeyColumn[0] = _aDataTable.Columns["XMLITEM_17CODE"];
            _aDataTable.PrimaryKey = PrimaryKeyColumn;
        }

        /// <summary>
        /// すべての情報をクリアする.
        /// </summary>
        protected void SuperClean()
        {
            // Repeats the constructor's setup on an existing instance. Both counters return to
            // zero and every holder object and the DataTable are replaced. _sortedRows is not
            // touched, so GetItemValue keeps returning rows of the replaced table until Sort is
            // called again.
            _jisshiKubun = "";
            _jisshiJiten = "";
            _houkokuKubun = "";
            _docDate = "";
            _errorCount = 0;
            _warnCount = 0;
            _aCHPrnBasicInfo = new CHPrnBasicInfo();
            _aCHAuthorOrgInfo = new CHAuthorOrgInfo();
            _aCHPrnJushinken = new CHPrnServiceInfo();
            _aCHServiceInfo = new CHServiceInfo();
            _aDataTable = new DataTable();

            //DataTableでの項目列作成
            DataColumn aDataTableColumn;
            // The column loop and primary key must match the constructor's exactly, or the
            // index-based getters would read other columns after a reset.
            for (int i = 0; i < _aDataTableColumnName.Length; i++)
            {
                aDataTableColumn = new DataColumn();
                aDataTableColumn.DataType = System.Type.GetType("System.String");
                aDataTableColumn.ColumnName = _aDataTableColumnName[i];
                aDataTableColumn.AutoIncrement = false;
                aDataTableColumn.ReadOnly = false;
                aDataTableColumn.Unique = false;

                _aDataTable.Columns.Add(aDataTableColumn);
            }

            //JLACをデーテーブルの主キーにセット
            DataColumn[] PrimaryKeyColumn = new DataColumn[1];
            PrimaryKeyColumn[0] = _aDataTable.Columns["XMLITEM_17CODE"];
            _aDataTable.PrimaryKey = PrimaryKeyColumn;
        }

        /// <summary>
        /// 必須項目がそろっているか検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        protected int SuperCheckData()
        {
            // Each check adds to _errorCount itself and returns either 0 or the updated running
            // total. This method only tests for a value above zero and writes the log, each time
            // in the order SetErrorMsg, SetErrorLevel, OutLog. Every check runs even after an
            // earlier one fails, so one call can log many errors.
            if (CheckKubun() > 0)
            {
                ErrorLogHandler.SetErrorMsg("報告区分が不正");           //報告区分が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckDocFormatDate() > 0)
            {
                ErrorLogHandler.SetErrorMsg("文書発行日付形式が不正");         //文書発行日付形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckAuthoringDate() > 0)
            {
                ErrorLogHandler.SetErrorMsg("ファイル作成日付形式が不正"); //ファイル作成日付形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckServiceDate() > 0)
            {
                ErrorLogHandler.SetErrorMsg("サービス実施日付形式が不正"); //サービス実施日付形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckHokenNo() > 0)
            {
                ErrorLogHandler.SetErrorMsg("保険者番号形式が不正");    //保険者番号形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckHiHokenKgNo() > 0)
            {
                ErrorLogHandler.SetErrorMsg("被保険者記号または番号形式が不正"); //被保険者記号または番号形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckPrnPostalCode() > 0)
            {
                ErrorLogHandler.SetErrorMsg("受診者の郵便番号形式が不正");  //受診者の郵便番号形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckPrnPostalAddr() > 0)
            {
                ErrorLogHandler.SetErrorMsg("受診者の住所形式が不正"); //受診者の住所形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckPrnKanaName() > 0)
            {
                ErrorLogHandler.SetErrorMsg("受診者のカナ氏名形式が不正");  //受診者のカナ氏名形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckPrnSexCode() > 0)
            {
                ErrorLogHandler.SetErrorMsg("受診者の性別が不正"); //受診者の性別が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckPrnBirthDate() > 0)
            {
                ErrorLogHandler.SetErrorMsg("受診者の生年月日形式が不正"); //受診者の生年月日形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckAuthorOrgNo() > 0)
            {
                ErrorLogHandler.SetErrorMsg("ファイル作成機関の機関番号形式が不正");          //ファイル作成機関の機関番号形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckAuthorName() > 0)
            {
                ErrorLogHandler.SetErrorMsg("ファイル作成機関の機関名称形式が不正");       //ファイル作成機関の機関名称形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckAuthorTel() > 0)
            {
                ErrorLogHandler.SetErrorMsg("ファイル作成機関の電話番号形式が不正");        //ファイル作成機関の電話番号形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckAuthorPostalCode() > 0)
            {
                ErrorLogHandler.SetErrorMsg("ファイル作成機関の郵便番号形式が不正");        //ファイル作成機関の郵便番号形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckAuthorPostalAddr() > 0)
            {
                ErrorLogHandler.SetErrorMsg("ファイル作成機関の住所形式が不正");      //ファイル作成機関の住所形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }

            // The voucher number check alone has three results: -1 when the number is empty,
            // counted as a warning; 0 when it is valid; and above zero on a format error.
            int aCheckResult = 0;
            aCheckResult = CheckJushinkenNo();
            // An empty voucher number is logged at level "W" and not "E". It adds to _warnCount
            // and not to _errorCount.
            if (aCheckResult < 0)
            {
                ErrorLogHandler.SetErrorMsg("受診券番号がない");                //受診券番号がない
                ErrorLogHandler.SetErrorLevel("W");
                ErrorLogHandler.OutLog();
            }
            if (aCheckResult > 0)
            {
                ErrorLogHandler.SetErrorMsg("受診券の番号形式が不正");                //受診券の番号形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            // The expiry date and issuer checks run only when a voucher number is present, valid
            // or not. For an empty number they are skipped, so they add nothing to the count.
            if (aCheckResult >= 0 && CheckJushinkenHighDate() > 0)
            {
                ErrorLogHandler.SetErrorMsg("受診券の期限日付の形式が不正");             //受診券の期限日付の形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (aCheckResult >= 0 && CheckJushinkenHkNo() > 0)
            {
                ErrorLogHandler.SetErrorMsg("受診券の発行保険者番号の形式が不正");               //受診券の発行保険者番号の形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            // From here on the checks cover the service organisation and program code held in
            // _aCHServiceInfo, whatever the voucher result was.
            if (CheckOrgNo() > 0)
            {
                ErrorLogHandler.SetErrorMsg("サービス実施機関の機関番号形式が不正");             //サービス実施機関の機関番号形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckOrgName() > 0)
            {
                ErrorLogHandler.SetErrorMsg("サービス実施機関の名称形式が不正");            //サービス実施機関の名称形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckOrgTel() > 0)
            {
                ErrorLogHandler.SetErrorMsg("サービス実施機関の電話番号形式が不正");            //サービス実施機関の電話番号形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckOrgPostalCode() > 0)
            {
                ErrorLogHandler.SetErrorMsg("サービス実施機関の郵便番号形式が不正");            //サービス実施機関の郵便番号形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckOrgPostalAddr() > 0)
            {
                ErrorLogHandler.SetErrorMsg("サービス実施機関の住所形式が不正");            //サービス実施機関の住所形式が不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }
            if (CheckServiceCode() > 0)
            {
                ErrorLogHandler.SetErrorMsg("サービスプログラムコードが不正");            //サービスプログラムコードが不正
                ErrorLogHandler.SetErrorLevel("E");
                ErrorLogHandler.OutLog();
            }

            // Returns the running total and not just this run's failures. Five errors from an
            // earlier call plus two now gives 7.
            return _errorCount;
        }

        /// <summary>
        /// ＠制度コードをセットする
        /// </summary>
        /// <param name="jisshi"></param>
        public void SetKubun(string jisshi)
        {
            // Passes an empty branch code, which the two-argument overload replaces with "0". For
            // example, "1" is stored as "10".
            SetKubun(jisshi, "");
        }
        /// <summary>
        /// ＠制度コードをセットする
        /// </summary>
        /// <param name="jisshi"></param>
        /// <param name="jiten"></param>
        public void SetKubun(string jisshi, string jiten)
        {
            // An empty branch code becomes "0", so the stored code always has a second character,
            // and GetJitenKubun maps that "0" back to "".
            if (jiten == "")
            {
                jiten = "0";
            }
            // Joins the two parts and keeps only the first two characters. "2" and "3" give "23",
            // and "21" with "" gives "210", cut to "21". A joined length below two, as with "" and
            // "", makes Substring throw ArgumentOutOfRangeException.
            _houkokuKubun = (jisshi + jiten).Substring(0, 2);
        }
        /// <summary>
        /// ＠制度の実施区分部分を返す
        /// </summary>
        /// <returns></returns>
        public string GetJisshiKubun()
        {
            // Returns the first character of the stored code. It throws if SetKubun was never
            // called, since the field is then "".
            return _houkokuKubun.Substring(0, 1);
        }
        /// <summary>
        /// ＠制度の実施区分の枝番部分を返す
        /// </summary>
        /// <returns></returns>
        public string GetJitenKubun()
        {
            // A second character of "0" means no branch was given. "10" returns "", while "23"
            // returns "3".
            if (_houkokuKubun.Substring(1, 1) == "0")
            {
                return "";
            }
            return _houkokuKubun.Substring(1, 1);
        }
        /// <summary>
        /// ＠制度の制度コードCD部分を取得する
        /// </summary>
        /// <returns></returns>
        public string GetKubun()
        {
            return _houkokuKubun;
        }
        /// <summary>
        /// ＠制度の制度コードCD値検証
        /// </summary>
        /// <returns></returns>
        public int CheckKubun()
        {
            // Only the seven listed two-character codes pass. Any other value, including "" and
            // "20", adds one error and returns the new total.
            switch (_houkokuKubun)
            {
                case "10":
                        return 0;
                case "21":
                        return 0;
                case "22":
                        return 0;
                case "23":
                        return 0;
                case "24":
                        return 0;
                case "30":
                        return 0;
                case "40":
                        return 0;
                default:
                    _errorCount++;
                    return _errorCount;
            }
        }

        /// <summary>
        /// 文書発行日をセットする(Today)
        /// </summary>
        public void SetDocFormalDateToday()
        {
            // InvariantInfo keeps the Gregorian calendar and ASCII digits in the eight-character
            // yyyyMMdd text, whatever the thread culture is. A Japanese-era calendar in the
            // current culture would otherwise change the year digits.
            _docDate = System.DateTime.Today.ToString("yyyyMMdd",System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        #region 文書作成日

        /// <summary>
        /// 文書発行日をセットする.
        /// </summary>
        /// <param name="ds">文書発行日付(YYYYMMDD)</param>
        public void SetDocFormalDate(string ds)
        {
            // The string is stored as given. Its format is checked only later, by
            // CheckDocFormatDate.
            _docDate = ds;
        }

        /// <summary>
        /// 文書発行日をセットする.
        /// </summary>
        /// <param name="y">文書発行年(YYYY)</param>
        /// <param name="m">文書発行月(MM)</param>
        /// <param name="d">文書発行日(DD)</param>
        public void SetDocFormalDate(string y, string m, string d)
        {
            // Left-pads month and day with "00" and keeps the last two characters. "3" becomes
            // "003" and then "03", and "12" stays "12". A longer input keeps only its last two
            // characters, so "123" becomes "23".
            string aMonth = "00" + m;
            string aDay = "00" + d;
            aMonth = aMonth.Substring(aMonth.Length - 2, 2);
            aDay = aDay.Substring(aDay.Length - 2, 2);
            // The year is cut to its first four characters, and a year string shorter than four
            // throws ArgumentOutOfRangeException. The joined result is not checked here.
            _docDate = y.Substring(0, 4) + aMonth + aDay;
        }

        /// <summary>
        /// 文書発行日を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckDocFormatDate()
        {
            // The format test is left to Checker.DateFormatCheck. On failure the running error
            // total is returned, as in the other checks.
            if (Checker.DateFormatCheck(_docDate))
            {
                return 0;
            }
            _errorCount++;
            return _errorCount;
        }

        #endregion

        #region ファイル作成日付

        /// <summary>
        /// ファイル作成年月日をセットする(Today).
        /// </summary>
        public void SetFileGenerationDateToday()
        {
            // Formats today's date the same way as SetDocFormalDateToday, but stores it as the
            // authoring date in the authoring organisation holder instead of _docDate.
            _aCHAuthorOrgInfo.SetAuthoringDate(System.DateTime.Today.ToString("yyyyMMdd",System.Globalization.DateTimeFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// ファイル作成年月日をセットする
        /// </summary>
        /// <param name="ds"></param>
        public void SetFileGenerationDate(string ds)
        {
            // The file generation date lives in _aCHAuthorOrgInfo and not in a field of this
            // class. CheckAuthoringDate reads it from there.
            _aCHAuthorOrgInfo.SetAuthoringDate(ds);
        }

        /// <summary>
        /// ファイル作成年月日を取得する
        /// </summary>
        /// <returns></returns>
        public string GetFileGenerationDate()
        {
            return _aCHAuthorOrgInfo.GetAuthoringDate();
        }
        
        /// <summary>
        /// ファイル作成年月日が8桁のyyyymmddであることを検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckAuthoringDate()
        {
            // Uses the same Checker.DateFormatCheck test as the document date, applied to the
            // authoring holder's value.
            if (Checker.DateFormatCheck(_aCHAuthorOrgInfo.GetAuthoringDate()))
            {
                return 0;
            }
            _errorCount++;
            return _errorCount;
        }
        #endregion

        #region 受診者情報からセット共用の部分

        /// <summary>
        /// 文書作成日とファイル作成日付をセットする.
        /// </summary>
        /// <param name="ds">文書発行日付(YYYYMMDD)</param>
        public void SetDocumentDate(string ds)
        {
            // Writes one string to both the file generation date and the document date, so the two
            // always agree after this call.
            SetFileGenerationDate(ds);
            SetDocFormalDate(ds);
        }
        /// <summary>
        /// 文書発行日とファイル作成日付をセットする(Today)
        /// </summary>
        public void SetDocumentDateToday()
        {
            // Each of the two calls reads DateTime.Today separately and formats it as yyyyMMdd.
            SetFileGenerationDateToday();
            SetDocFormalDateToday();
        }

        /// <summary>
        /// 文書作成日を取得する
        /// </summary>
        /// <returns></returns>
        public string GetDocumentDate()
        {
            return _docDate;
        }

        #endregion

        #region サービス実施日付

        /// <summary>
        /// サービス実施日付をセットする
        /// </summary>
        /// <param name="ds">サービス実施日付(YYYYMMDD)</param>
        public void SetServiceDate(string ds)
        {
            // The service date is stored as given in the service holder. Checking is left to
            // CheckServiceDate.
            _aCHServiceInfo.SetServiceDate(ds);
        }

        /// <summary>
        /// サービス実施日付をセットする.
        /// </summary>
        /// <param name="y">サービス実施年(YYYY)</param>
        /// <param name="m">サービス実施月(MM)</param>
        /// <param name="d">サービス実施日(DD)</param>
        public void SetServiceDate(string y, string m, string d)
        {
            // Pads month and day the same way as SetDocFormalDate: "7" becomes "07", and only the
            // last two characters are kept.
            string aMonth = "00" + m;
            string aDay = "00" + d;
            aMonth = aMonth.Substring(aMonth.Length - 2, 2);
            aDay = aDay.Substring(aDay.Length - 2, 2);
            // A year shorter than four characters throws here before anything is stored.
            _aCHServiceInfo.SetServiceDate(y.Substring(0, 4) + aMonth + aDay);
        }
        /// <summary>
        /// サービス実施日を取得する
        /// </summary>
        /// <returns></returns>
        public string GetServiceDate()
        {
            return _aCHServiceInfo.GetServiceDate();
        }
        /// <summary>
        /// サービス実施日を検証する
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckServiceDate()
        {
            // The thrown FormatException is caught just below. A false result and any exception
            // from DateFormatCheck both end up adding one error.
            try
            {
                // Parseの場合はFalseならExceptionが投げられるので使用しない
                if (Checker.DateFormatCheck(_aCHServiceInfo.GetServiceDate()))
                {
                    return 0;
                }
                throw new FormatException();
            }
            catch
            {
                _errorCount++;
                return _errorCount;
            }
        }
        #endregion

        #region 被保険者番号

        /// <summary>
        /// 保険者情報をセットする.
        /// </summary>
        /// <param name="hkNo">保険者番号(8ケタ数値文字列)</param>
        /// <param name="hhKigo">被保険者記号</param>
        /// <param name="hhNo">被保険者番号</param>
        public void SetHoken(string hkNo, string hhKigo, string hhNo)
        {
            // The insurer number, symbol and number are kept together in the examinee holder.
            // GetHokenNo is also what the two-argument SetJushinken copies from.
            _aCHPrnBasicInfo.SetHoken(hkNo, hhKigo, hhNo);
        }

        /// <summary>
        /// 保険者番号を返す.
        /// <para>戻り値:保険者番号</para>
        /// </summary>
        /// <returns></returns>
        public string GetHokenNo()
        {
            return _aCHPrnBasicInfo.GetHKNo();
        }
        /// <summary>
        /// 保険者番号を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckHokenNo()
        {
            // The insurer number must be exactly eight ASCII digits, with no spaces or hyphens.
            // Regex.IsMatch throws ArgumentNullException if the holder returns null.
            string hkNo = _aCHPrnBasicInfo.GetHKNo();
            Regex checknum = new Regex(@"^[0-9]{8}$");
            if (!checknum.IsMatch(hkNo))
            {
                _errorCount++;
                return _errorCount;
            }
            return 0;
        }
        /// <summary>
        /// 被保険者番号を返す.
        /// <para>戻り値:被保険者番号</para>
        /// </summary>
        /// <returns></returns>
        public string GetHiHokenNo()
        {
            return _aCHPrnBasicInfo.GetHHNo();
        }
        /// <summary>
        /// 被保険者記号を返す.
        /// <para>戻り値:被保険者記号</para>
        /// </summary>
        /// <returns></returns>
        public string GetHiHokenKigo()
        {
            return _aCHPrnBasicInfo.GetHHKigo();
        }
        /// <summary>
        /// 被保険者番号・被保険者記号の検証
        /// </summary>
        /// <returns></returns>
        public int CheckHiHokenKgNo()
        {
            // The symbol is checked first and the number second. The method returns at the first
            // failure, so one call adds at most one error.
            string s = _aCHPrnBasicInfo.GetHHKigo();
            if (s == null)
            {
                return _errorCount = _errorCount + 1;
            }
            else if ((!Checker.IsHankaku(s)) && (!Checker.IsZenkaku(s)))
            {
                return _errorCount = _errorCount + 1;
            }
            else if (Checker.GetByteLength(s) > 40)
            {
                return _errorCount = _errorCount + 1;
            }

            // The number must be non-null and pass the same IsHankaku or IsZenkaku test as the
            // symbol.
            s = _aCHPrnBasicInfo.GetHHNo();
            if (s == null)
            {
                return _errorCount = _errorCount + 1;
            }
            else if ((!Checker.IsHankaku(s)) && (!Checker.IsZenkaku(s)))
            {
                return _errorCount = _errorCount + 1;
            }
            return 0;
        }
        /// <summary>
        /// 整理番号1をセットする.
        /// </summary>
        /// <param name="s"></param>
        public void SetSeiriNo1(string s)
        {
            // The reference numbers are passed on to the examinee holder and are not checked by
            // SuperCheckData.
            _aCHPrnBasicInfo.SetSeiriNo1(s);
        }
        /// <summary>
        /// 整理番号2をセットする.
        /// </summary>
        /// <param name="s"></param>
        public void SetSeiriNo2(string s)
        {
            _aCHPrnBasicInfo.SetSeiriNo2(s);
        }
        /// <summary>
        /// 整理番号1を取得する.
        /// Nullを返すこともある。
        /// </summary>
        /// <returns></returns>
        public string GetSeiriNo1()
        {
            return _aCHPrnBasicInfo.GetSeiriNo1();
        }
        /// <summary>
        /// 整理番号2を取得する.
        /// Nullを返すこともある。
        /// </summary>
        /// <returns></returns>
        public string GetSeiriNo2()
        {
            return _aCHPrnBasicInfo.GetSeiriNo2();
        }

        /// <summary>
        /// 受診者情報をセットする.
        /// </summary>
        /// <param name="postalCode">郵便番号</param>
        /// <param name="postalAddr">住所</param>
        /// <param name="name">カナ氏名</param>
        /// <param name="sex">性別コード</param>
        /// <param name="birth">生年月日YYYYMMDD</param>
        public void SetDemographics(string postalCode, string postalAddr, string name, string sex, string birth)
        {
            // All five demographic values are set in one call. Each is then checked on its own by
            // CheckPrnPostalCode, CheckPrnPostalAddr, CheckPrnKanaName, CheckPrnSexCode and
            // CheckPrnBirthDate.
            _aCHPrnBasicInfo.SetDemographic(postalCode, postalAddr, name, sex, birth);
        }
        /// <summary>
        /// 受診者郵便番号を返す.
        /// <para>戻り値:受診者郵便番号</para>
        /// </summary>
        /// <returns></returns>
        public string GetPrnPostalCode()
        {
            return _aCHPrnBasicInfo.GetPostalCode();
        }
        /// <summary>
        /// 受診者住所名を返す.
        /// <para>戻り値:受診者住所名</para>
        /// </summary>
        /// <returns></returns>
        public string GetPrnPostalAddr()
        {
            return _aCHPrnBasicInfo.GetPostalAddr();
        }
        /// <summary>
        /// 受診者カナ氏名を返す.
        /// <para>戻り値:受診者カナ氏名</para>
        /// </summary>
        /// <returns></returns>
        public string GetPrnKanaName()
        {
            return _aCHPrnBasicInfo.GetKanaName();
        }
        /// <summary>
        /// 受診者性別コードを返す.
        /// <para>戻り値:受診者性別コード</para>
        /// </summary>
        /// <returns></returns>
        public string GetPrnSexCode()
        {
            return _aCHPrnBasicInfo.GetSexCode();
        }
        /// <summary>
        /// 受診者生年月日を返す.
        /// <para>戻り値:受診者生年月日</para>
        /// </summary>
        /// <returns></returns>
        public string GetPrnBirthDate()
        {
            return _aCHPrnBasicInfo.GetBirthDate();
        }
        /// <summary>
        /// 受診者郵便番号を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckPrnPostalCode()
        {
            // A null postal code is counted before the regex runs, since Regex.IsMatch would throw
            // on null.
            string bef = _aCHPrnBasicInfo.GetPostalCode();
            if (bef == null)
            {
                _errorCount++;
                return _errorCount;
            }
            // Requires three digits, a hyphen and four digits, eight characters in all. Seven
            // digits without the hyphen fail.
            Regex checknum = new Regex(@"^[0-9]{3}[-][0-9]{4}$");

            if (!checknum.IsMatch(bef))
            {
                return _errorCount = _errorCount + 1;
            }
            return 0;
        }
        /// <summary>
        /// 受診者住所名を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckPrnPostalAddr()
        {
            // A null address counts as one error before the Checker calls are reached.
            string bef = _aCHPrnBasicInfo.GetPostalAddr();
            if (bef == null)
            {
                _errorCount++;
                return _errorCount;
            }
            // The address passes only if Checker.IsZenkaku accepts it and its
            // Checker.GetByteLength is at most 80.
            if (!Checker.IsZenkaku(bef) || Checker.GetByteLength(bef) > 80)
            {
                _errorCount++;
                return _errorCount;
            }
            return 0;
        }
        /// <summary>
        /// 受診者カナ名を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckPrnKanaName()
        {
            // A null name counts as one error before either regex runs.
            string bef = _aCHPrnBasicInfo.GetKanaName();
            if (bef == null)
            {
                _errorCount++;
                return _errorCount;
            }

            // Any whitespace character, including a full-width space between family and given
            // names, fails here before the character class test.
            Regex checknum = new Regex(@"\s");
            if (checknum.IsMatch(bef))
            {
                _errorCount++;
                return _errorCount;
            }
            checknum = null;

            // Allows one or more characters from the katakana range ァ (U+30A1) to ヴ (U+30F4), plus
            // "!", the long vowel mark ー and the two sound marks. An empty string fails because of
            // the "+".
            checknum = new Regex(@"^[ァ-ヴ!ー゛゜]+$");
            if (!checknum.IsMatch(bef))
            {
                _errorCount++;
                return _errorCount;
            }


            return 0;
        }
        /// <summary>
        /// 受診者性別コードを検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckPrnSexCode()
        {
            // Only the exact strings "1" and "2" pass. null, "", " 1" and "01" each count as one
            // error.
            string bef = _aCHPrnBasicInfo.GetSexCode();
            if (bef == "1" || bef == "2")
            {
                return 0;
            }
            else
            {
                _errorCount++;
                return _errorCount;
            }
        }
        /// <summary>
        /// 受診者生年月日を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckPrnBirthDate()
        {
            // The birth date is checked only for format by Checker.DateFormatCheck, with no range
            // test.
            string bef = _aCHPrnBasicInfo.GetBirthDate();
            if (Checker.DateFormatCheck(bef))
            {
                return 0;
            }
            _errorCount++;
            return _errorCount;
        }

        
        #endregion

        #region ＠ファイル作成機関

        /// <summary>
        /// ファイル作成機関情報をセットする
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="telno"></param>
        /// <param name="postalCode"></param>
        /// <param name="postalAddr"></param>
        public void SetAuthorOrgInfo(string no, string name, string telno, string postalCode, string postalAddr)
        {
            // Sets only the authoring organisation. SetOrgInfo sets both this and the service
            // organisation with the same values.
            _aCHAuthorOrgInfo.SetOrgInfo(no, name, telno, postalCode, postalAddr);
        }

        /// <summary>
        /// 機関番号を取得する.
        /// </summary>
        /// <returns></returns>
        public string GetAuthorOrgNo()
        {
            // Reads from _aCHAuthorOrgInfo. GetOrgNo reads the service organisation's number
            // instead.
            return _aCHAuthorOrgInfo.GetNo();
        }
        /// <summary>
        /// @ファイル作成機関の機関番号を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckAuthorOrgNo()
        {
            // Requires exactly ten ASCII digits by regex. CheckOrgNo tests the same length for the
            // service organisation with long.Parse instead.
            string no = _aCHAuthorOrgInfo.GetNo();
            Regex checknum = new Regex(@"^[0-9]{10}$");
            if (!checknum.IsMatch(no))
            {
                return _errorCount = _errorCount + 1;
            }
            return 0;
        }
        /// <summary>
        /// 機関名称を取得する.
        /// </summary>
        /// <returns></returns>
        public string GetAuthorName()
        {
            return _aCHAuthorOrgInfo.GetName();
        }
        /// <summary>
        /// @ファイル作成機関の機関名称を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckAuthorName()
        {
            // A null name and a name shorter than two characters each count as one error.
            string name = _aCHAuthorOrgInfo.GetName();
            if (name == null)
            {
                _errorCount++;
                return _errorCount;
            }
            // Only the length is checked here. CheckOrgName additionally requires
            // Checker.IsZenkaku and at most 40 by GetByteLength.
            if (name.Length < 2)
            {
                _errorCount++;
                return _errorCount;
            }
            return 0;
        }
        /// <summary>
        /// 機関電話番号を取得する.
        /// <para>電話番号の頭つきにするか</para>
        /// </summary>
        /// <param name="prefix">prefixをつけるか</param>
        /// <returns></returns>
        public string GetAuthorTel(bool prefix)
        {
            // The prefix flag is passed through to the holder's GetTelno. The checks below always
            // ask for false.
            return _aCHAuthorOrgInfo.GetTelno(prefix);
        }
        /// <summary>
        /// @ファイル作成機関の機関電話番号を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckAuthorTel()
        {
            // The number is checked in the form returned for false, so a prefix the holder adds
            // for true plays no part in the check.
            string telno = _aCHAuthorOrgInfo.GetTelno(false);
            if (telno == null)
            {
                _errorCount++;
                return _errorCount;
            }
            // Requires four or more ASCII digits and nothing else, so hyphens or brackets in the
            // stored number fail.
            Regex checknum = new Regex(@"^[0-9]{4,}$");
            if (!checknum.IsMatch(telno))
            {
                return _errorCount = _errorCount + 1;
            }
            return 0;
        }
        /// <summary>
        /// 機関郵便番号を取得する.
        /// </summary>
        /// <returns></returns>
        public string GetAuthorPostalCode()
        {
            return _aCHAuthorOrgInfo.GetPostalCode();
        }
        /// <summary>
        /// @ファイル作成機関の機関郵便番号を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckAuthorPostalCode()
        {
            // The postal code is counted as an error when null or shorter than eight characters,
            // before the regex runs.
            string postalCode = _aCHAuthorOrgInfo.GetPostalCode();
            if (postalCode == null)
            {
                _errorCount++;
                return _errorCount;
            }
            if (postalCode.Length < 8)
            {
                _errorCount++;
                return _errorCount;
            }
            // Accepts only three digits, a hyphen and four digits, which also rules out anything
            // longer than eight characters.
            Regex checknum = new Regex(@"^[0-9]{3}[-][0-9]{4}$");

            if (!checknum.IsMatch(postalCode))
            {
                return _errorCount = _errorCount + 1;
            }
            return 0;
        }
        /// <summary>
        /// 機関住所を取得する.
        /// </summary>
        /// <returns></returns>
        public string GetAuthorPostalAddr()
        {
            return _aCHAuthorOrgInfo.GetPostalAddr();
        }
        /// <summary>
        /// @ファイル作成機関の機関住所を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckAuthorPostalAddr()
        {
            // Same rule as the examinee address: Checker.IsZenkaku must accept it and
            // GetByteLength must be at most 80.
            string postalAddr = _aCHAuthorOrgInfo.GetPostalAddr();
            if (postalAddr == null)
            {
                _errorCount++;
                return _errorCount;
            }
            if (!Checker.IsZenkaku(postalAddr) || Checker.GetByteLength(postalAddr) > 80)
            {
                _errorCount++;
                return _errorCount;
            }
            return 0;
        }
        #endregion

        #region ＠受診券

        /// <summary>
        /// 受診券情報をセットする
        /// </summary>
        /// <param name="hkNo"></param>
        /// <param name="highDate"></param>
        /// <param name="kenNo"></param>
        public void SetJushinken(string hkNo, string highDate, string kenNo)
        {
            // The issuing insurer number is given explicitly here. The "1" is always passed as
            // SetKen's second argument by both overloads.
            _aCHPrnJushinken.SetKen(hkNo, "1", highDate, kenNo);
        }
        /// <summary>
        /// 受診券情報をセットする.
        /// <para>保険者番号は自身の保険者番号をセットする</para>
        /// </summary>
        /// <param name="highDate">受診券高齢受給者証期限日付(YYYYMMDD)</param>
        /// <param name="kenNo">受診券番号</param>
        public void SetJushinken(string highDate, string kenNo)
        {
            // Copies the insurer number currently held by the examinee holder, so SetHoken must be
            // called first. Otherwise the voucher gets whatever number that holder had then, and
            // later changes through SetHoken do not reach it.
            _aCHPrnJushinken.SetKen(GetHokenNo(), "1", highDate, kenNo);
        }

        /// <summary>
        /// 受診券コードを返す.
        /// <para>戻り値:受診券コード</para>
        /// </summary>
        /// <returns></returns>
        public string GetJushinkenCode()
        {
            // Returns whatever the voucher holder keeps as its code, including the "1" that both
            // SetJushinken overloads pass.
            return _aCHPrnJushinken.GetKenCode();
        }

        /// <summary>
        /// 受診券番号を返す.
        /// <para>戻り値:受診券番号</para>
        /// </summary>
        /// <returns></returns>
        public string GetJushinkenNo()
        {
            return _aCHPrnJushinken.GetKenNo();
        }

        /// <summary>
        /// 受診券番号の形式を検証する.
        /// <para>不備がある場合 -1 が戻っているので戻り値をチェックし記載不備の警告を促すのが戻り値が -1 の場合</para>
        /// <para>戻り値: -1 - 記載不備です , 0 - 正常 , 1以上 - エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckJushinkenNo()
        {
            // Reads .Length directly, so a null voucher number throws NullReferenceException
            // instead of counting. Only the empty string takes the warning path.
            string bef = _aCHPrnJushinken.GetKenNo();
            if (bef.Length == 0)
            {
                // Adds to _warnCount and not to _errorCount, and returns -1. SuperCheckData uses
                // that -1 to skip the expiry date and issuer checks.
                _warnCount++;
                return -1;
            }
            // A present voucher number must be exactly eleven ASCII digits. Ten digits, or digits
            // with a hyphen, fail.
            Regex checknum = new Regex(@"^[0-9]{11}$");
            if (!checknum.IsMatch(bef))
            {
                return _errorCount = _errorCount + 1;
            }
            return 0;
        }

        /// <summary>
        /// 受診券期限日付を返す.
        /// <para>戻り値:受診券期限日付</para>
        /// </summary>
        /// <returns></returns>
        public string GetJushinkenHighDate()
        {
            // The expiry date is read from the voucher holder as stored.
            return _aCHPrnJushinken.GetHighDate();
        }

        /// <summary>
        /// 受診券の期限日付の形式を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckJushinkenHighDate()
        {
            // The thrown FormatException is caught locally, the same way as in CheckServiceDate,
            // so any failure adds exactly one error.
            string bef = _aCHPrnJushinken.GetHighDate();
            try
            {
                // Parseの場合はFalseならExceptionが投げられるので使用しない
                if (Checker.DateFormatCheck(bef))
                {
                    return 0;
                }
                throw new FormatException();
            }
            catch
            {
                _errorCount++;
                return _errorCount;
            }
        }

        /// <summary>
        /// 受診券保険者番号を返す.
        /// <para>戻り値:受診券保険者番号</para>
        /// </summary>
        /// <returns></returns>
        public string GetJushinkenHkNo()
        {
            // Reads the voucher's own insurer number, which may differ from GetHokenNo if the
            // three-argument SetJushinken was used.
            return _aCHPrnJushinken.GetHkNo();
        }

        /// <summary>
        /// 受診券の発行保険者番号の形式を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckJushinkenHkNo()
        {
            // long.Parse runs first, so text that is not a number, a null value
            // (ArgumentNullException) and values beyond long's range (OverflowException) all go to
            // the catch.
            string bef = _aCHPrnJushinken.GetHkNo();
            try
            {
                long.Parse(bef);
                // After a successful parse the text must be eight characters long. Parsing alone
                // would accept "123", so the length is tested as well.
                if (bef.Length != 8)
                {
                    throw new Exception();
                }
                return 0;
            }
            catch
            {
                _errorCount++;
                return _errorCount;
            }
        }

        #endregion

        #region ＠サービス実施機関

        /// <summary>
        /// サービス実施機関情報をセットする
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="telno"></param>
        /// <param name="postalCode"></param>
        /// <param name="postalAddr"></param>
        public void SetServiceOrgInfo(string no, string name, string telno, string postalCode, string postalAddr)
        {
            // Sets only the service organisation, leaving the authoring organisation as it was.
            _aCHServiceInfo.SetOrgInfo(no, name, telno, postalCode, postalAddr);
        }
        /// <summary>
        /// @ファイル作成機関と@サービス実施機関に機関情報をセットする.
        /// </summary>
        /// <param name="no">機関番号</param>
        /// <param name="name">機関名称</param>
        /// <param name="telno">機関電話番号</param>
        /// <param name="postalCode">機関郵便番号</param>
        /// <param name="postalAddr">機関住所</param>
        public void SetOrgInfo(string no, string name, string telno, string postalCode, string postalAddr)
        {
            // Used when one institution both writes the file and performs the service. Both
            // holders get identical values, and both sets of checks run on them.
            _aCHAuthorOrgInfo.SetOrgInfo(no, name, telno, postalCode, postalAddr);
            _aCHServiceInfo.SetOrgInfo(no, name, telno, postalCode, postalAddr);
        }

        /// <summary>
        /// サービス実施機関の機関番号を取得する.
        /// </summary>
        /// <returns></returns>
        public string GetOrgNo()
        {
            // Reads from _aCHServiceInfo. GetAuthorOrgNo reads the authoring organisation's number
            // instead.
            return _aCHServiceInfo.GetNo();
        }
        /// <summary>
        /// サービス実施機関の機関番号を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckOrgNo()
        {
            // Parses with long.Parse and then requires ten characters. A failed parse, a null
            // value and a wrong length all land in the one catch and count once.
            string bef = _aCHServiceInfo.GetNo();
            try
            {
                long.Parse(bef);
                if (bef.Length != 10)
                {
                    throw new Exception();
                }
                return 0;
            }
            catch
            {
                _errorCount++;
                return _errorCount;
            }
        }
        /// <summary>
        /// サービス実施機関の機関名称を取得する.
        /// </summary>
        /// <returns></returns>
        public string GetOrgName()
        {
            // Returns the service organisation's name as stored, without the full-width test that
            // CheckOrgName applies.
            return _aCHServiceInfo.GetName();
        }
        /// <summary>
        /// サービス実施機関の機関名称の形式を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckOrgName()
        {
            // A null name counts as one error before the Checker calls run.
            string bef = _aCHServiceInfo.GetName();
            if (bef == null)
            {
                _errorCount++;
                return _errorCount;
            }
            // Must pass Checker.IsZenkaku and be at most 40 by GetByteLength. This is stricter
            // than CheckAuthorName's minimum length of two.
            if (!Checker.IsZenkaku(bef) || Checker.GetByteLength(bef) > 40)
            {
                _errorCount++;
                return _errorCount;
            }
            return 0;
        }
        /// <summary>
        /// サービス実施機関の機関電話番号を取得する.
        /// <para>電話番号の頭つきにするか</para>
        /// </summary>
        /// <param name="prefix">prefixをつけるか</param>
        /// <returns></returns>
        public string GetOrgTel(bool prefix)
        {
            // The prefix flag goes to the service holder's GetTelno. The check below uses false.
            return _aCHServiceInfo.GetTelno(prefix);
        }
        /// <summary>
        /// サービス実施機関の機関電話番号を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckOrgTel()
        {
            // Null, then length, then numeric parse are tested in that order, and each failure
            // returns after adding one error.
            string bef = _aCHServiceInfo.GetTelno(false);
            if (bef == null)
            {
                _errorCount++;
                return _errorCount;
            }
            // Fewer than four characters fails before parsing, so "123" counts as an error even
            // though it parses.
            if (bef.Length < 4)
            {
                _errorCount++;
                return _errorCount;
            }
            try
            {
                // Non-numeric text such as a hyphenated number throws here. A string of more than
                // 19 digits overflows long and also ends in the catch.
                long.Parse(bef);
                return 0;
            }
            catch
            {
                _errorCount++;
                return _errorCount;
            }
        }
        /// <summary>
        /// サービス実施機関の機関郵便番号を取得する.
        /// </summary>
        /// <returns></returns>
        public string GetOrgPostalCode()
        {
            return _aCHServiceInfo.GetPostalCode();
        }
        /// <summary>
        /// サービス実施機関の機関郵便番号を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckOrgPostalCode()
        {
            // Null and lengths under eight are counted before the regex, as in
            // CheckAuthorPostalCode.
            string bef = _aCHServiceInfo.GetPostalCode();
            if (bef == null)
            {
                _errorCount++;
                return _errorCount;
            }
            if (bef.Length < 8)
            {
                _errorCount++;
                return _errorCount;
            }
            // Requires three digits, a hyphen and four digits, the same pattern used for the other
            // two postal codes.
            Regex checknum = new Regex(@"^[0-9]{3}[-][0-9]{4}$");

            if (!checknum.IsMatch(bef))
            {
                return _errorCount = _errorCount + 1;
            }
            return 0;
        }
        /// <summary>
        /// サービス実施機関の機関住所を取得する.
        /// </summary>
        /// <returns></returns>
        public string GetOrgPostalAddr()
        {
            return _aCHServiceInfo.GetPostalAddr();
        }
        /// <summary>
        /// サービス実施機関の機関住所を検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckOrgPostalAddr()
        {
            // Same rule as the other two addresses: Checker.IsZenkaku must accept it and it must
            // be at most 80 by GetByteLength.
            string bef = _aCHServiceInfo.GetPostalAddr();
            if (bef == null)
            {
                _errorCount++;
                return _errorCount;
            }
            if (!Checker.IsZenkaku(bef) || Checker.GetByteLength(bef) > 80)
            {
                _errorCount++;
                return _errorCount;
            }
            return 0;
        }
        /// <summary>
        /// サービスプログラムコードをセットする.
        /// </summary>
        /// <param name="code"></param>
        public void SetServiceCode(string code)
        {
            // The code is stored without checking. CheckServiceCode validates it later against a
            // fixed list.
            _aCHServiceInfo.SetServiceCode(code);
        }
        /// <summary>
        /// サービスプログラムコードを取得する.
        /// <para>戻り値:サービスプログラムコード</para>
        /// </summary>
        /// <returns></returns>
        public string GetServiceCode()
        {
            return _aCHServiceInfo.GetServiceCode();
        }
        /// <summary>
        /// サービスプログラムコードを検証する.
        /// <para>戻り値:エラー数</para>
        /// </summary>
        /// <returns></returns>
        public int CheckServiceCode()
        {
            // A null code matches no case and falls to default, counting as one error.
            string scode = _aCHServiceInfo.GetServiceCode();

            // Only these nine three-character codes pass. An unpadded form such as "10" fails.
            switch (scode)
            {
                case "010":
                case "020":
                case "030":
                case "040":
                case "050":
                case "060":
                case "070":
                case "990":
                case "100":
                    return 0;
                default:
                    _errorCount++;
                    return _errorCount;
            }
        }

        #endregion

        #region データの検索


        /// <summary>
        /// 現在格納されているデータカウント値を返す.
        /// </summary>
        /// <returns></returns>
        public int GetItemCount()
        {
            // Counts every row in the live table, including rows added after the last Sort, so it
            // can be larger than the sorted snapshot that GetItemValue indexes.
            return _aDataTable.Rows.Count;
        }
        /// <summary>
        /// 取り込んだ内容を取り出す.
        /// <para>指定したアイテムの内容を返すため量が一致しない場合ExceptionやNullが返る</para>
        /// <para>取り込んだ順にゲットする場合、このメソッドは使用しない</para>
        /// </summary>
        /// <param name="i">コレクションのりスト集合番号</param>
        /// <param name="j">DataTableColumnIndex</param>
        /// <returns></returns>
        public string GetOrgItemValue(int i, int j)
        {
            // Reads row i in the table's own insertion order, with j as a DataTableColumnIndex
            // value. An index out of range throws, and a cell that was never set holds DBNull,
            // which makes the string cast throw InvalidCastException.
            return (string)_aDataTable.Rows[i][j];
        }
        /// <summary>
        /// 保存した順番どおりに値を取り出す.
        /// <para>SetAt メソッドでアイテムを設定したあと、Sort メソッドを一度も呼んでいない場合は値が取得できない</para>
        /// </summary>
        /// <param name="i">コレクションのりスト集合番号</param>
        /// <param name="j">DataTableColumnIndex</param>
        /// <returns></returns>
        public string GetItemValue(int i, int j)
        {
            // Reads from the snapshot taken by the last Sort, in XMLITEM_SEQNO text order. Before
            // any Sort the array is null and this throws.
            return (string)_sortedRows[i][j];
        }
        /// <summary>
        /// 指定した値を持つのDataRowを取得する.
        /// </summary>
        /// <param name="jlac"></param>
        /// <returns></returns>
        public DataRow GetStoredRow(string jlac)
        {
            // Looks the row up by the primary key XMLITEM_17CODE and returns null when no row has
            // that code.
            return _aDataTable.Rows.Find(jlac);
        }
        #endregion
    }
}
