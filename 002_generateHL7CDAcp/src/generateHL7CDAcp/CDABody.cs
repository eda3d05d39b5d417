/*
 * Builds the structuredBody part of an HL7 CDA document held in an XmlDocument. The constructor
 * locates ClinicalDocument/component and makes sure a structuredBody child exists. Each Append
 * finds or creates the component/section whose code matches the section argument, then calls
 * HcCDAElement.WriteSuperEntry with that section as the target node. Error and warning counts are
 * copied from the HcCDAElement instances used, so GetError and GetWarn report only the latest
 * constructor or Append step.
 */
using System.Xml;

namespace generateHL7CDAcp
{
    public class CDABody
    {
        private XmlDocument _xmlCDADocument;
        private XmlNamespaceManager _xmlManager;
        private CDATemplate _cdaTemplate;
        private string _nameSpace;
        /// <summary>
        /// The structuredBody node; every new section component is appended under it.
        /// </summary>
        private XmlNode _structuredNode;
        /// <summary>
        /// Scratch position reused across calls: the component node after construction, and the
        /// target section during Append.
        /// </summary>
        private XmlNode _currentTargetNode;
        private string _currentSectionCode;
        private int _errorCount = 0;
        private int _warnCount = 0;

        public int GetError() { return this._errorCount; }
        public int GetWarn() { return this._warnCount; }
        public void ResetErrorWarn() { this._errorCount = 0; this._warnCount = 0; }

        public CDABody(CDATemplate cdaTemplate, XmlDocument cdaDoc)
        {
            this._cdaTemplate = cdaTemplate;
            this._xmlCDADocument = cdaDoc;
            this._xmlManager = cdaTemplate.GetNameSpaceManager();
            this._nameSpace = this._cdaTemplate.GetNameSpace();
            // Found before the structuredBody check because a missing structuredBody is appended
            // under this component node.
            this._currentTargetNode = 
                this._xmlCDADocument.SelectSingleNode("/hl7:ClinicalDocument/hl7:component", this._xmlManager);
            ResetErrorWarn();
            // An existing structuredBody is reused, so constructing another CDABody on the same
            // document does not add a second one.
            if ((this._structuredNode = this._xmlCDADocument.SelectSingleNode
                ("/hl7:ClinicalDocument/hl7:component/hl7:structuredBody", this._xmlManager)) == null)
            {
                HcCDAElement cdaElement = new HcCDAElement(this._currentTargetNode, 
                    this._xmlCDADocument, this._xmlManager, this._nameSpace);
                cdaElement.ResetErrorWarn();
                this._currentTargetNode = cdaElement.AppendCDABodyElement("structuredBody");
                this._structuredNode = this._currentTargetNode;
                // Counts are copied, not added, from the element writer used for the append.
                this._errorCount = cdaElement.GetError();
                this._warnCount = cdaElement.GetWarn();
            }
        }

        public void SetSectionCode(string sectionCode) { _currentSectionCode = sectionCode; }

        /// <summary>
        /// Same as the five-argument Append with an empty author.
        /// </summary>
        public void Append(string section, string jlacCode, string val, HcgPrnCommonDataPack dPack)
        {
            Append(section, jlacCode, val, "", dPack);
        }

        public void Append(string section, string jlacCode, string val, string author, 
            HcgPrnCommonDataPack dPack)
        {
            // Selects the code element of an existing section whose code attribute equals section;
            // the section node itself is its parent.
            _currentTargetNode =
                _xmlCDADocument.SelectSingleNode
                (@"/hl7:ClinicalDocument/hl7:component/hl7:structuredBody/hl7:component/hl7:section/hl7:code[@code='" + section + "']",
                _xmlManager);

            if (_currentTargetNode == null)
            {
                // section が見つからないとき
                string secName = CHSectionInfo.FindSectinoName(section);
                HcCDAElement cdaElement = new HcCDAElement(this._structuredNode, 
                    this._xmlCDADocument, this._xmlManager, this._nameSpace);
                // component
                XmlNode currentNode = cdaElement.AppendCDABodyElement("component");
                cdaElement = new HcCDAElement(currentNode,
                    this._xmlCDADocument, this._xmlManager, this._nameSpace);
                // section
                currentNode = cdaElement.AppendCDABodyElement("section");
                cdaElement = new HcCDAElement(currentNode,
                    this._xmlCDADocument, this._xmlManager, this._nameSpace);
                // code
                if (secName == "")
                {
                    // Without a known display name the code element gets only code and codeSystem;
                    // with one, displayName is added as a third attribute.
                    string[,] attr = { { "code", "" },
                                           { "codeSystem", "1.2.392.200119.6.1010" } };
                    attr[0, 1] = section;
                    cdaElement.AppendCDABodyElement("code", attr);
                }
                else
                {
                    string[,] attr = { { "code", "" },
                                           { "codeSystem", "1.2.392.200119.6.1010" },
                                           { "displayName", "" } };
                    attr[0, 1] = section;
                    attr[2, 1] = secName;
                    cdaElement.AppendCDABodyElement("code", attr);
                }

                // text
                cdaElement.AppendCDABodyElement("text");
                _currentTargetNode = currentNode;
            }
            else
            {
                // Moves from the matched code element up to its section.
                _currentTargetNode = _currentTargetNode.ParentNode;
            }

            HcCDAElement cdaElement2 = new HcCDAElement(_currentTargetNode,
                this._xmlCDADocument, this._xmlManager, this._nameSpace);
            // dPack must be an HcPrnDataPack or the cast throws InvalidCastException; its
            // HcXmlItemInfo is passed to the writer along with the code, value and author.
            cdaElement2.WriteSuperEntry(((HcPrnDataPack)dPack).GetHcXmlItemInfo(), jlacCode, val, author);
            // Because earlier counts are overwritten here, reading GetError after each Append is
            // the only way to total errors across sections.
            this._errorCount = cdaElement2.GetError();
            this._warnCount = cdaElement2.GetWarn();
            return;
        }
    }
}
