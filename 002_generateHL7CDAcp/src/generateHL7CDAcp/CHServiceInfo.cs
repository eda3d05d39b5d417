/*
 * Holds the service type code, the service date and the performing organisation's details as
 * strings. It also lists the fixed service codes, with an enum giving each code's position in the
 * list.
 */
namespace generateHL7CDAcp
{
    public class CHServiceInfo
    {
        public static string[] ServiceCode = {"010", "020", "030", "040", "050", "060",
                                               "090", "990", "100"};

        /// <summary>
        /// Values are indexes into ServiceCode: ServiceCode[(int)ServiceCodeIndex.OTHER_KENSHIN] is
        /// "990" and TOKUTEI_HOKENSHIDO (8) gives "100". The enum order does not follow the numeric
        /// order of the codes.
        /// </summary>
        public enum ServiceCodeIndex
        {
            TOKUTEI_KENSHIN = 0,
            KOUIKI_HOKEN = 1,
            JIGYOSHA_KENSHIN = 2,
            GAKKO_KENSHIN = 3,
            SEIKATSU_KENSHIN = 4,
            GAN_KENSHIN = 5,
            KANEN_KENSHIN = 6,
            OTHER_KENSHIN = 7,
            TOKUTEI_HOKENSHIDO = 8
        }

        private string _serviceCode;
        private string _date;
        private string _no;
        private string _name;
        private string _telno;
        private string _postalCode;
        private string _postalAddr;
        public void SetServiceCode(string code)
        {
            this._serviceCode = code;
        }

        public string GetServiceCode() { return (_serviceCode); }

        public void SetOrgInfo(string no, string name, 
            string telno, string postalCode, string postalAddr)
        {
            this._no = no;
            this._name = name;
            // Same "tel:" prefix convention as the author organisation; GetTelno(false) removes it
            // again.
            this._telno = "tel:" + telno;
            this._postalCode = postalCode;
            this._postalAddr = postalAddr;
        }

        public void  SetServiceDate(string d)
        {
            this._date = d;
        }

        public string GetServiceDate() { return (_date); }

        public string GetNo() { return (_no); }
        public string GetName() { return (_name); }
        public string GetTelno(bool prefix) 
        {
            // Null or empty numbers skip Substring, which would fail on fewer than four
            // characters.
            if (prefix || string.IsNullOrEmpty(_telno)) { return (_telno); }
            return _telno.Substring(4);
        }
        public string GetPostalCode() { return (_postalCode); }
        public string GetPostalAddr() { return (_postalAddr); }

        /// <summary>
        /// Resets the organisation fields and date to empty strings; the service code is left as it
        /// was set.
        /// </summary>
        public void Clear()
        {
            this._date = "";
            this._no = "";
            this._name = "";
            this._telno = "";
            this._postalCode = "";
            this._postalAddr = "";
        }
    }
}
