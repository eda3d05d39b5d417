/*
 * Holds the authoring organisation's number, name, phone, postal code and address, plus an
 * authoring date, as plain strings for use when the document is written.
 */
namespace generateHL7CDAcp
{
    public class CHAuthorOrgInfo
    {
        private string _date;
        private string _no;
        private string _name;
        private string _telno;
        private string _postalCode;
        private string _postalAddr;

        public void SetOrgInfo(string no, string name,
            string telno, string postalCode, string postalAddr)
        {
            this._no = no;
            this._name = name;
            // Stored with a "tel:" prefix, so after SetOrgInfo with "123" GetTelno(true) gives
            // "tel:123" and GetTelno(false) strips the first four characters to give "123".
            this._telno = "tel:" + telno;
            this._postalCode = postalCode;
            this._postalAddr = postalAddr;
        }

        public void SetAuthoringDate(string d)
        {
            this._date = d;
        }

        public string GetAuthoringDate() { return (_date); }

        public string GetNo() { return (_no); }
        public string GetName() { return (_name); }
        public string GetTelno(bool prefix)
        {
            // Null or empty numbers are returned unchanged, which avoids calling Substring on a
            // string shorter than four characters.
            if (prefix || string.IsNullOrEmpty(_telno)) { return (_telno); }
            return _telno.Substring(4);
        }
        public string GetPostalCode() { return (_postalCode); }
        public string GetPostalAddr() { return (_postalAddr); }

        /// <summary>
        /// Sets every field to an empty string rather than null.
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
