/*
 * Wraps a node of a CDA XML document and appends namespaced child elements to it, with optional
 * attributes and text. The document, namespace manager and namespace prefix are static. An
 * instance built with the full constructor must therefore exist before any node-only instance
 * appends. The error and warning counters are shared by every instance too.
 */
using System;
using System.Linq;
using System.Xml;

namespace generateHL7CDAcp
{
    class CDAElement
    {
        protected XmlNode _cdaElement;

        protected static XmlDocument _cdaDocument;
        protected static XmlNamespaceManager _xmlManager;
        protected static string _nameSpace;

        protected static int _errorCount = 0;
        protected static int _warnCount = 0;

        #region Constructors

        /// <summary>
        /// Overwrites the shared document, manager and prefix for all instances, not just this one.
        /// </summary>
        protected CDAElement(XmlNode cdaElement, XmlDocument xmlDoc, XmlNamespaceManager nsManager, string ns)
        {
            _cdaElement = cdaElement;

            _cdaDocument = xmlDoc;
            _xmlManager = nsManager;
            _nameSpace = ns;
        }

        protected CDAElement(XmlNode cdaElement)
        {
            _cdaElement = cdaElement;
        }
        #endregion

        #region General Methods

        public int GetError()
        {
            return _errorCount;
        }

        public int GetWarn()
        {
            return _warnCount;
        }

        /// <summary>
        /// Clears the counters for every instance, since they are static.
        /// </summary>
        public void ResetErrorWarn()
        {
            _errorCount = 0;
            _warnCount = 0;
        }
        #endregion

        #region CDA Append methods

        public XmlNode AppendCDABodyElement(string elementName)
        {
            return this.AppendCDABodyElement(elementName, "");
        }

        public XmlNode AppendCDABodyElement(string elementName, string datum)
        {
            // The element's namespace URI comes from looking up the stored prefix in the manager.
            XmlElement element = _cdaDocument.CreateElement(elementName, _xmlManager.LookupNamespace(_nameSpace));
            // A null or empty datum yields an element with no text node.
            if (datum != null && !datum.Equals(""))
            {
                XmlNode node = _cdaDocument.CreateTextNode(datum);
                element.AppendChild(node);
            }
            _cdaElement.AppendChild(element);
            // Returned so callers can append further children under it.
            return element;
        }

        public XmlNode AppendCDABodyElement(string elementName, String[,] attributes)
        {
            return this.AppendCDABodyElement(elementName, attributes, "");
        }

        public XmlNode AppendCDABodyElement(string elementName, String[,] attributes, string datum)
        {
            XmlElement element = _cdaDocument.CreateElement(elementName, _xmlManager.LookupNamespace(_nameSpace));

            // Each row of attributes is a name/value pair: column 0 holds the name, column 1 the
            // value.
            for (var cntAttr = 0; cntAttr < attributes.GetLength(0); cntAttr++)
            {

                // A prefixed name such as xsi:type is split, and the local part type is set in the
                // namespace the manager maps to xsi.
                if (attributes[cntAttr, 0].Contains(":"))
                {
                    String[] arr_attr = attributes[cntAttr, 0].Split(':');
                    element.SetAttribute(arr_attr[1], _xmlManager.LookupNamespace(arr_attr[0]), attributes[cntAttr, 1]);
                }
                else
                {
                    element.SetAttribute(attributes[cntAttr, 0], attributes[cntAttr, 1]);
                }
            }
            if (datum != null && !datum.Equals("")){
               XmlNode node = _cdaDocument.CreateTextNode(datum);
               element.AppendChild(node);
            }
            _cdaElement.AppendChild(element);
            return element;
        }


        #endregion

    }
}
