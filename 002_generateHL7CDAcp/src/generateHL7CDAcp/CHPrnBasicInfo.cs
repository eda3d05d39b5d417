namespace generateHL7CDAcp
{
    /// <summary>
    /// 受診券基本情報
    /// </summary>
    public class CHPrnBasicInfo
    {
        private string _hkNo;
        private string _hhKigo;
        private string _hhNo;
        private string _seiriNo1;
        private string _seiriNo2;

        private string _postalCode;
        private string _postalAddr;
        private string _kanaName;
        private string _sexCode;
        private string _birthDate;

        /// <summary>
        /// 保険記号、医療記号および保険者番号を設定します。
        /// </summary>
        /// <param name="hkNo">保険者番号</param>
        /// <param name="hhKigo">被保険者記号</param>
        /// <param name="hhNo">被保険者番号</param>
        public void SetHoken(string hkNo, string hhKigo, string hhNo)
        {
            _hkNo = hkNo;
            _hhKigo = hhKigo;
            _hhNo = hhNo;
        }
        /// <summary>
        /// 整理番号 1 項目を設定します。
        /// </summary>
        /// <param name="s"></param>
        public void SetSeiriNo1(string s) { _seiriNo1 = s; }
        /// <summary>
        /// 整理番号 2 項目を設定します。
        /// </summary>
        /// <param name="s"></param>
        public void SetSeiriNo2(string s) { _seiriNo2 = s; }
        /// <summary>
        /// 保険者番号を取得します。
        /// </summary>
        /// <returns></returns>
        public string GetHKNo() { return _hkNo; }
        /// <summary>
        /// 被保険者記号を取得します。
        /// </summary>
        /// <returns></returns>
        public string GetHHKigo() { return _hhKigo; }
        /// <summary>
        /// 被保険者番号を取得します。
        /// </summary>
        /// <returns></returns>
        public string GetHHNo() { return _hhNo; }
        /// <summary>
        /// 整理番号 1 を取得します。
        /// </summary>
        /// <returns></returns>
        public string GetSeiriNo1() { return _seiriNo1; }
        /// <summary>
        /// 整理番号 2 を取得します。
        /// </summary>
        /// <returns></returns>
        public string GetSeiriNo2() { return _seiriNo2; }

        /// <summary>
        /// 属性情報を設定します。
        /// </summary>
        /// <param name="postalCode"></param>
        /// <param name="postalAddr"></param>
        /// <param name="name"></param>
        /// <param name="sex"></param>
        /// <param name="birth"></param>
        public void SetDemographic(string postalCode, string postalAddr, string name, string sex, string birth)
        {
             _postalCode =postalCode;
             _postalAddr = postalAddr;
             _kanaName =  name;
             _sexCode = sex;
             _birthDate = birth;
        }
        /// <summary>
        /// 郵便番号を取得します。
        /// </summary>
        /// <returns></returns>
         public string GetPostalCode() { return _postalCode; }
        /// <summary>
        /// 住所を取得します。
        /// </summary>
        /// <returns></returns>
         public string GetPostalAddr() { return _postalAddr; }
        /// <summary>
        /// 氏名を取得します。
        /// </summary>
        /// <returns></returns>
         public string GetKanaName() { return _kanaName; }
        /// <summary>
        /// 性別コードを取得します。
        /// </summary>
        /// <returns></returns>
         public string GetSexCode() { return _sexCode; }
        /// <summary>
        /// 生年月日を取得します。
        /// </summary>
        /// <returns></returns>
         public string GetBirthDate() { return _birthDate; }
    }
}
