/*
 * Reads and writes header values in a CDA XmlDocument through XPath expressions supplied by a
 * CDATemplate. For each header item name the template gives a read path, and optionally a remove
 * path that is used when the value is empty. ConsoleWrite prints the whole document for
 * inspection.
 */
using System;
using System.Xml;

namespace generateHL7CDAcp
{
    public class CDAHeader
    {
        private XmlDocument _xmlCDADocument;
        private XmlNamespaceManager _xmlManager;
        private CDATemplate _cdaTemplate;
        private int _errorCount = 0;
        private int _warnCount = 0;

        public CDAHeader(CDATemplate cdaTemplate, XmlDocument cdaDoc)
        {
            this._xmlCDADocument = cdaDoc;
            this._xmlManager = cdaTemplate.GetNameSpaceManager();
            this._cdaTemplate = cdaTemplate;
        }

        public int GetError() { return this._errorCount; }
        public int GetWarn() { return this._warnCount; }
        public void ResetErrorWarn() { this._errorCount = 0; this._warnCount = 0; }

        /// <summary>
        /// Takes the XPath text from the template node's Value, selects that node in the document
        /// and returns its value with surrounding whitespace trimmed.
        /// </summary>
        public string GetCDAHeaderData(string name)
        {
            XmlNode readPath = this._cdaTemplate.GetCDAHeaderReadPath(name);
            XmlNode valueNode = this._xmlCDADocument.SelectSingleNode(readPath.Value, this._xmlManager);
            return (valueNode.Value.Trim());
        }

        /// <summary>
        /// An empty value removes the header element when the template defines a remove path;
        /// otherwise the trimmed value is written into the node at the read path. When the method
        /// returns it returns true, and a failed selection in the write branch propagates as an
        /// exception.
        /// </summary>
        public bool SetCDAHeaderData(string name, string value)
        {
            if (value.Length == 0)
            {
                XmlNode removePath = this._cdaTemplate.GetCDAHeaderRemovePath(name);
                if (removePath != null)
                {
                    try
                    {
                        // If the node is not present, SelectSingleNode returns null and the
                        // resulting exception is swallowed, so removing an absent element does
                        // nothing.
                        XmlNode removedNode = this._xmlCDADocument.SelectSingleNode(removePath.Value, this._xmlManager);
                        removedNode.ParentNode.RemoveChild(removedNode);
                    }
                    catch
                    {
                        ;
                    }
                   
                    return(true);
                }
            }
            // Also reached with an empty value when no remove path exists, in which case an empty
            // string is written.
            XmlNode readPath = this._cdaTemplate.GetCDAHeaderReadPath(name);
            XmlNode valueNode = this._xmlCDADocument.SelectSingleNode(readPath.Value, this._xmlManager);
            valueNode.Value = value.Trim();
            return (true);
        }

        public void ConsoleWrite()
        {
            Console.WriteLine("============================");
            // Indented output keeps the dump readable; Flush runs before the trailing newline so
            // the XML appears ahead of it.
            XmlTextWriter xtw = new XmlTextWriter(Console.Out);
            xtw.Formatting = Formatting.Indented;
            this._xmlCDADocument.WriteTo(xtw);
            xtw.Flush();
            Console.WriteLine();
        }

    }
}
