/*
 * Holds the cost-sharing details for one card. SetOrgInfo parses the incoming amount, rate and
 * limit into six-digit zero-padded strings. Depending on the category code, it then blanks the
 * fields that do not apply and records a separate OR amount. The string getters return the stored
 * text, and the Int getters parse it back, giving 0 for blank or unparsable fields.
 */
namespace generateHL7CDAcp
{
    class HcCardObligationInfo
    {
        private string _code;      // 負担区分コード

        private string _ORamount;  // OR負担金額
        private string _amount;    // 負担金額
        private string _rate;      // 負担率
        private string _maxAmount; // 負担限度額

        /// <summary>
        /// 保険者から送られてきた負担情報の見え消しする項目の設定と
        /// グローバルインスタンスの下記項目を更新
        /// </summary>
        public void SetOrgInfo(string code, string amount, string rate, string maxAmount)
        {
            int intValue;
            // Input that is not numeric leaves the field blank, while amount "1500" is stored as
            // "001500".
            if (int.TryParse(amount, out intValue)) _amount = intValue.ToString("000000");
            else _amount = "";
            if (int.TryParse(maxAmount, out intValue)) _maxAmount = intValue.ToString("000000");
            else _maxAmount = "";
            // The rate is scaled by 1000 before padding, so rate "3" becomes "003000".
            if (int.TryParse(rate, out intValue)) _rate = (intValue * 1000).ToString("000000");
            else _rate = "";

            // With any other code, _code and _ORamount keep their earlier values, but the three
            // parsed fields keep the new values set above.
            if (code == "1" || code == "2" || code == "3" || code == "4")
            {
                _code = code;

                if (code == "1")
                {
                    // 00:負担なし
                    _amount = "";
                    _rate = "";
                    _maxAmount = "";
                    _ORamount = "";
                }
                else if (code == "2")
                {
                    // 定額
                    _rate = "";
                    _maxAmount = "";
                    // The fixed-amount case keeps the raw input text as the OR amount, not the
                    // padded _amount.
                    _ORamount = amount;
                }
                else if (code == "3")
                {
                    // 定率
                    _amount = "";
                    _maxAmount = "";
                    _ORamount = "";
                }
                else if (code == "4")
                {
                    // NO:上限額
                    _amount = "";
                    _rate = "";
                    // The limit case copies the padded limit, so maxAmount "50000" gives an OR
                    // amount of "050000".
                    _ORamount = _maxAmount;
                }
            }
        }
        /// <summary>
        /// 負担区分を戻します(未設定の場合null)
        /// </summary>
        /// <returns></returns> 
        public string GetCode()
        {
            return _code;
        }
        /// <summary>
        /// 負担額を戻します(未設定の場合null)
        /// </summary>
        /// <returns></returns> 
        public string GetAmount()
        {
            return _amount;
        }
        public int GetAmountInt()
        {
            int retVal; 
            if ( int.TryParse(_amount, out retVal)) return (retVal);
            return (0);
        }
        /// <summary>
        /// 負担率を戻します(未設定の場合null)
        /// </summary>
        /// <returns></returns> 
        public string GetRate()
        {
            return _rate;
        }
        public int GetRateInt()
        {
            int retVal;
            // This divides by 100 after the x1000 scaling in SetOrgInfo, so rate "3", stored as
            // "003000", comes back as 30.
            if (int.TryParse(_rate, out retVal)) return (retVal / 100);
            return (0);
        }

        /// <summary>
        /// 負担限度額を戻します(未設定の場合null)
        /// </summary>
        /// <returns></returns> 
        public string GetMaxAmount()
        {
            return _maxAmount;
        }
        public int GetMaxAmountInt()
        {
            int retVal;
            if (int.TryParse(_maxAmount, out retVal)) return (retVal);
            return (0);
        }
        /// <summary>
        /// 情報をクリアする
        /// </summary>
        public void Clear()
        {
            _code = "";
            _amount = "";
            _rate = "";
            _maxAmount = "";
        }
    }
}
