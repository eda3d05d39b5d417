/*
 * Holds four string values that are set together in one call and read back one at a time.
 */
namespace  generateHL7CDAcp
{
    public class CHPrnServiceInfo
    {
        private string _hkNo;
        private string _kenCode;
        private string _highDate;
        private string _kenNo;

        /// <summary>
        /// All four fields are replaced in one call; before this runs, each getter returns null.
        /// </summary>
        public void SetKen(string hkNo, string kenCode, string highDate, string kenNo)
        {
            this._hkNo = hkNo; this._kenCode = kenCode; this._highDate = highDate; this._kenNo = kenNo;
        }

        public string GetHkNo() { return this._hkNo; }
        public string GetKenCode() { return this._kenCode; }
        public string GetHighDate() { return this._highDate; }
        public string GetKenNo() { return this._kenNo; }

    }
}
