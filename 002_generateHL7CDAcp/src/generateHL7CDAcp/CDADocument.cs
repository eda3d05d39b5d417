/*
 * Builds one editable CDA XML document by cloning a template's XmlDocument and handing that clone
 * to a header object and a body object, so both work on the same tree. Alongside it, the class
 * keeps error and warning counters that callers can set, add to, read and reset.
 */
using System.Xml;

namespace generateHL7CDAcp
{
    public class CDADocument
    {
        private XmlDocument _xmlCDADocument;
        private XmlNamespaceManager _xmlManager;
        private CDATemplate _cdaTemplate;
        private CDAHeader _CDAHeader;
        private CDABody _CDABody;
        private int _errorCount = 0;
        private int _warnCount = 0;

        public int GetError() { return this._errorCount; }
        public int GetWarn() { return this._warnCount; }
        public void SetError(int e) { this._errorCount = e; }
        public void SetWarn(int w) { this._warnCount = w; }
        public void ResetErrorWarn() { this._errorCount = 0; this._warnCount = 0; }
        public int IncrementError() { this._errorCount++; return _errorCount; }
        /// <summary>
        /// Adds inc and returns the new total; for example, a count of 2 with inc 3 gives 5.
        /// </summary>
        public int IncrementError(int inc) { this._errorCount = this._errorCount + inc; return _errorCount; }
        public int IncrementWarn() { this._warnCount++; return _warnCount; }
        public int IncrementWarn(int inc) { this._warnCount = this._warnCount + inc; return _warnCount; }

        public CDADocument(CDATemplate cdaTemplate)
        {
            // Clone returns XmlNode, hence the cast. Working on a copy keeps header and body edits
            // out of the template's own document, and both of them receive this copy.
            this._xmlCDADocument = (XmlDocument)cdaTemplate.GetCDATemplate().Clone();
            this._xmlManager = cdaTemplate.GetNameSpaceManager();
            this._cdaTemplate = cdaTemplate;
            this._CDAHeader = new CDAHeader(cdaTemplate, this._xmlCDADocument);
            this._CDABody = new CDABody(cdaTemplate, this._xmlCDADocument);
        }

        public CDAHeader GetCDAHeader() { return this._CDAHeader; }
        public CDABody GetCDABody() { return this._CDABody; }
        public XmlDocument GetDocument() { return this._xmlCDADocument; }
    }
}
