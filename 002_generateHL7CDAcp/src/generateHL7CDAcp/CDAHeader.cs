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

        public string GetCDAHeaderData(string name)
        {
            XmlNode xn1 = this._cdaTemplate.GetCDAHeaderReadPath(name);
            XmlNode xn2 = this._xmlCDADocument.SelectSingleNode(xn1.Value, this._xmlManager);
            return (xn2.Value.Trim());
        }

        public bool SetCDAHeaderData(string name, string value)
        {
            if (value.Length == 0)
            {
                XmlNode xn4 = this._cdaTemplate.GetCDAHeaderRemovePath(name);
                if (xn4 != null)
                {
                    try
                    {
                        XmlNode xn5 = this._xmlCDADocument.SelectSingleNode(xn4.Value, this._xmlManager);
                        XmlNode xn6 = xn5.ParentNode;
                        xn6.RemoveChild(xn5);
                    }
                    catch
                    {
                        ;
                    }
                   
                    return(true);
                }
            }
            XmlNode xn3 = this._cdaTemplate.GetCDAHeaderReadPath(name);
            XmlNode xn;
            xn = this._xmlCDADocument.SelectSingleNode(xn3.Value, this._xmlManager);
            xn.Value = value.Trim();
            return (true);
        }

        public void ConsoleWrite()
        {
            Console.WriteLine("============================");
            XmlTextWriter xtw = new XmlTextWriter(Console.Out);
            xtw.Formatting = Formatting.Indented;
            this._xmlCDADocument.WriteTo(xtw);
            xtw.Flush();
            Console.WriteLine();
        }

    }
}
