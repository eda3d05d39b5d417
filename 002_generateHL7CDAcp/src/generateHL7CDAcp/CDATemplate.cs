/*
 * Loads an HL7 CDA XML template, empties its component element and writes header values into it.
 * The constructor runs these steps in order. It parses the template and builds an
 * XmlNamespaceManager. It parses cdaHeaderInfo.xml from the template's directory, whose item
 * elements, keyed by name, carry read, write and remove XPaths and a default. It lets
 * KikanInfo.csv overwrite those defaults by name. Then it writes each default into the template at
 * its read XPath, gathering the values at fixed author and performer organization paths into two
 * CHAuthorOrgInfo objects. The getters then expose the modified template, the namespace manager
 * and the per-item XPaths.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Text;

namespace generateHL7CDAcp
{
public class CDATemplate
{
    /// <summary>
    /// Holds the parsed cdaHeaderInfo.xml. Its /header/sub/item elements are found by their name
    /// attribute, and each may hold readxpath, writexpath, removexpath and default children. The
    /// three getters and updateCDAFromHeaderInfo read these children, and SetDefaultKikanInfo edits
    /// the default children in place.
    /// </summary>
    private XmlDocument _xmlCDAHeaderInfo;//テンプレートヘッダ部を記述するファイル
    //CDAテンプレート
    private XmlDocument _xmlCDATemplate;//テンプレート
    
    //CDAテンプレートから名前空間
    private XmlNamespaceManager _xmlManager;
    
    //処理施設情報
    public CHAuthorOrgInfo _defaultAuthorOrgInfo;
    //担当医療機関情報
    public CHAuthorOrgInfo _defaultServiceOrgInfo;
      
    //CDA Template 管理用のパス情報
    string _cdaTemplateDirectoryPath;
    public string GetcdaTemplateDirectoryPath(){return _cdaTemplateDirectoryPath;}
    //ヘッダ情報等、システム情報
    static string _KikanInfo = "KikanInfo.csv";
    string _KikanInfoPath;
      
    /// <summary>
    /// This file is looked for in the directory of the template file, not in the KikanInfo
    /// directory.
    /// </summary>
    static string _CDAHeaderInfoFilename = "cdaHeaderInfo.xml";   
    string _nameSpace ="hl7";//プレフィックス
    
    //初期化が重要
    public CDATemplate(string filePath, string kikanInfoDirectory)
    {
        // Each step needs the one before it. The namespace manager must exist before read XPaths
        // can be evaluated, and the header document must exist before KikanInfo.csv can update its
        // items. A missing template or cdaHeaderInfo.xml throws. A missing KikanInfo.csv only logs
        // a message, and the template keeps its own header values. Every exception raised inside
        // the try is rethrown with a "CDATemplate:" prefix, so messages from inner methods arrive
        // nested inside it.
        _defaultAuthorOrgInfo = new CHAuthorOrgInfo();
        _defaultServiceOrgInfo = new CHAuthorOrgInfo();
        
        //通常ファイルを開く方法で読み込む
        try
        {
            // A missing or unreadable template file throws here, before the directory fields are
            // set.
            StreamReader sr = new StreamReader(filePath);
            
            _cdaTemplateDirectoryPath = Path.GetDirectoryName(filePath);
            _KikanInfoPath = kikanInfoDirectory;
            // LoadCDATemplate closes sr itself. It returns false only for a null reader, which a
            // constructed StreamReader never is, so its failures reach this point as exceptions.
            if(LoadCDATemplate(sr))
            {
                //読み込みに成功
                //cdaHeaderInfo.xmlを読み込む
                if(LoadCDAHeaderInfo() == true)
                {
                    //KikanInfo.csvからdefault情報をCDAHeaderInfoへ
                    if(this.SetDefaultKikanInfo() == true)
                    {
                        //施設・施設行政官情報、文書作成日等を記録する
                        this.updateCDAFromHeaderInfo();//処理施設情報をテンプレートに記録
                    }else
                    {
                        Console.WriteLine("CDATemplate: "+"システム環境ファイルのひとつ"+_KikanInfoPath +"\\"+_KikanInfo+"ファイルが正常にロードできませんでした.処理継続します.");
                    }
                }else
                {
                    throw new Exception("CDATemplate: "+"システム環境ファイルのひとつ"+_CDAHeaderInfoFilename+"ファイルが正常にロードできませんでした:エラー ");
                }
            }else
            {
                throw new Exception("CDATemplate: "+"テンプレートファイルが正常にロードできませんでした:エラー ");
            }
        }
        catch (Exception e)
        {
            throw new Exception("CDATemplate:" + "エラー " + e.Message);
        }
    }
    public XmlDocument GetCDATemplate()
    {
        return _xmlCDATemplate;
    }
    
    public XmlNamespaceManager GetNameSpaceManager()
    {
        return (_xmlManager);
    }
    
    //cdaテンプレート
    public String GetNameSpace()
    {
        return _nameSpace;
    }    

    //CDA Header Info
    public XmlNode GetCDAHeaderRemovePath(string name)
    {
        string path;
        
        // The name is inserted into the XPath as given, and only the first matching item under any
        // sub element is used. An item without a removexpath child, or whose child has no text,
        // gives null. An unknown name leaves node null, and the NullReferenceException that
        // follows is rethrown as a plain Exception.
        path = "/header/sub[*]/item[@name='"+name+"']";
        
        try
        {
            XmlNode node = _xmlCDAHeaderInfo.SelectSingleNode(path);
            
            return node.SelectSingleNode("removexpath/text()");
        }
        catch(Exception e)
        {
            throw new Exception("CDATemplate.GetCDAHeaderRemovePath() エラー " + e.Message);
        }
    }
    public XmlNode GetCDAHeaderReadPath(string name)
    {
        string path;
        
        // Uses the same lookup and failure behaviour as GetCDAHeaderRemovePath, but returns the
        // readxpath text. These readxpath strings are the paths that updateCDAFromHeaderInfo
        // evaluates against the template.
        path = "/header/sub[*]/item[@name='"+name+"']";
       
        try
        {
            XmlNode node = _xmlCDAHeaderInfo.SelectSingleNode(path);
            
            return node.SelectSingleNode("readxpath/text()");
        }
        catch(Exception e)
        {
            throw new Exception("CDATemplate.GetCDAHeaderReadPath() エラー " + e.Message);
        }
    }
    public XmlNode GetCDAHeaderWritePath(string name)
    {
        string path;
        
        // Uses the same lookup as the two getters above and returns the writexpath text node. An
        // unknown name throws, and a missing writexpath child gives null.
        path = "/header/sub[*]/item[@name='"+name+"']";
        
        try
        {
            XmlNode node = _xmlCDAHeaderInfo.SelectSingleNode(path);
            
            return node.SelectSingleNode("writexpath/text()");
        }
        catch(Exception e)
        {
            throw new Exception("CDATemplate.GetCDAHeaderWritePath() エラー " + e.Message);
        }
    }

    /// <summary>
    /// Parses the template and sets _xmlManager. It returns true on success and false only when
    /// ioStr is null, and throws on any parse or namespace error. ioStr is closed in the finally
    /// block whether or not parsing succeeds.
    /// </summary>
    private bool LoadCDATemplate(StreamReader ioStr)
    {
        if(ioStr != null)
        {
            
            try
            {                
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = false;
                settings.ValidationType  = ValidationType.None;
                
                try
                {
                    XmlReader  xmlReader = XmlReader.Create(ioStr,settings);
                    
                    //テンプレートファイルから名前空間と、プレフィックスを読む
                    _xmlCDATemplate = new XmlDocument();
                    _xmlCDATemplate.Load(xmlReader);
                }
                catch (Exception e)
                {
                    throw new Exception("CDATemplate.LoadCDATemplate() エラー(1) " + e.Message);
                }
                finally
                {
                    ioStr.Close();
                }
                
                // The root element must be the document's last child node, because its namespace
                // URI and xsi mapping are read from ChildNodes[Count - 1]. If the template has no
                // child nodes, that index is -1 and the call throws, which surfaces as error (2).
                _xmlManager = new XmlNamespaceManager(_xmlCDATemplate.NameTable);
                try
                { 
                    // ネームスペース
                    _xmlManager.AddNamespace(_nameSpace, _xmlCDATemplate.ChildNodes[_xmlCDATemplate.ChildNodes.Count -1].NamespaceURI);//通常ファイル・ネームススペースを読む方式
                    _xmlManager.AddNamespace(string.Empty, _xmlCDATemplate.ChildNodes[_xmlCDATemplate.ChildNodes.Count -1].NamespaceURI);//通常ファイル・ネームススペースを読む方式
                    _xmlManager.AddNamespace("xsi", _xmlCDATemplate.ChildNodes[_xmlCDATemplate.ChildNodes.Count -1].GetNamespaceOfPrefix("xsi"));//通常ファイル・ネームススペースを読む方式

                    // テンプレートから component 要素の中身を取り除く
                    XmlNode node = _xmlCDATemplate.SelectSingleNode("/ClinicalDocument/component".Replace("/","/"+_nameSpace+":"),_xmlManager);
                    // The Replace turns /ClinicalDocument/component into
                    // /hl7:ClinicalDocument/hl7:component. RemoveAll drops the element's children
                    // and attributes but keeps the element itself. A template without this element
                    // loads unchanged.
                    if(node != null)
                    {
                        node.RemoveAll();
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("CDATemplate.LoadCDATemplate()  エラー(2) " + e.Message);
                }

                return true;
            }
            catch(Exception e)
            {
                
                throw e;
            }
        }
        
        return false;
    }
    
    //CDAヘッダ情報の読み込み
    bool LoadCDAHeaderInfo()
    { 
        //cdaHeaderInfo.xmlファイルの読み込み
        if(File.Exists(_cdaTemplateDirectoryPath + "\\" + _CDAHeaderInfoFilename) == true)
        {
            // Returns false only when the file does not exist. An unreadable or malformed file
            // throws, which the constructor reports as its own load error.
            XmlReader reader = System.Xml.XmlReader.Create(_cdaTemplateDirectoryPath + "\\" + _CDAHeaderInfoFilename);
            
            try
            {
                _xmlCDAHeaderInfo = new XmlDocument();
                _xmlCDAHeaderInfo.Load(reader);
            }
            catch (Exception e)
            {
                throw new Exception ("CDATemplate.LoadCDAHeaderInfo()  エラー: " + _CDAHeaderInfoFilename +" が読めないか形式異常. " + e.Message);
            }
            finally
            {
                reader.Close();
            }
        }else
        {
            return false;
        }

        return true;
    }

    
    /// <summary>
    /// Reads KikanInfo.csv as lines of name,value and overwrites or adds the default of the header
    /// item with that name. It returns false only when the file does not exist. A read or XPath
    /// error on any line is logged and ends the loop, but the method still returns true and keeps
    /// the defaults set from earlier lines.
    /// </summary>
    bool SetDefaultKikanInfo()
    {
        string str;
        string[] items;
        StreamReader sr = null;

        if(File.Exists(_KikanInfoPath + "\\" + _KikanInfo) == true)
        {      
            try
            {
                //encodingを指定しないと、文字化けが発生する場合があった
                sr = new StreamReader(_KikanInfoPath + "\\" + _KikanInfo, System.Text.Encoding.Default);
                
                while(!sr.EndOfStream)
                {
                    str = sr.ReadLine();
                    // Only the first two fields are used. For example, the line "A,b,c" sets item
                    // A's default to "b".
                    items = str.Split(new char[]{','});
                    
                    // Empty lines and lines whose name starts with # are skipped. A name with no
                    // matching item is ignored.
                    if(items[0].Length > 0 && items[0][0] != '#')
                    {
                        XmlNode node = _xmlCDAHeaderInfo.SelectSingleNode("/header/sub[*]/item[@name='"+items[0]+"']");
                        
                        if(node != null)
                        {
                            XmlNode defaultnode = node.SelectSingleNode("default/text()");
                            
                                
                            if(defaultnode != null)
                            {
                                // An existing default text is overwritten with the trimmed value.
                                // A line with only a name leaves that text as it was.
                                if(items.Length >= 2)
                                {
                                    defaultnode.Value = items[1].Trim();
                                }
                            }else
                            {
                                // With no default text, a new default element is appended, and it
                                // stays empty when the line has no value. If an item already has
                                // an empty default element, it gets a second one, and
                                // default/text() later finds the text in that second element.
                                XmlElement element = _xmlCDAHeaderInfo.CreateElement("default");
                                
                                if(element != null)
                                {
                                    if(items.Length >= 2)
                                    {
                                        element.InnerText = items[1].Trim();
                                    }
                                }
                                node.AppendChild(element);
                            }
                        }
                    }
                }
                sr.Close();
                return true;
            }
            catch(Exception e)
            {
                Console.WriteLine("CDATemplate.SetDefaultKikanInfo()   " + ":KikanInfo.csvを処理しようとしたが形式がおかしいので処理しなかった。" + e.Message);
            }finally
            {
                if(sr != null)
                    sr.Close();
            }
            return true;
        }
        return false;
    }

    //CDAヘッダ情報によって、CDATemplateを更新する
    public void updateCDAFromHeaderInfo()
    {
        string path;
        // Writes each item's default into the template at its readxpath. Items are skipped when
        // they lack default text or readxpath text, or when the path matches no template node.
        // This call has to follow the loading of both documents and the KikanInfo.csv defaults. It
        // can be called again to rewrite the template from the current header defaults.
        path = "/header/sub[*]/item[*]";//全件

        try
        {
            XmlNodeList nodes = _xmlCDAHeaderInfo.SelectNodes(path);
            
            if(nodes != null)
            {
                IEnumerator nodesEnumerator = nodes.GetEnumerator();
                
                // The collected values start empty. If an org path is absent from the header file,
                // or matches no template node, that field reaches SetOrgInfo as an empty string.
                string defaultOrgId;
                string defaultOrgName;
                string defaultOrgPhoneNumber;
                string defaultOrgCode;
                string defaultOrgAddress;

                string defaultSOrgId;
                string defaultSOrgName;
                string defaultSOrgPhoneNumber;
                string defaultSOrgCode;
                string defaultSOrgAddress;
                
                defaultOrgId = "";
                defaultOrgName = "";
                defaultOrgPhoneNumber="";
                defaultOrgCode="";
                defaultOrgAddress="";

                defaultSOrgId="";
                defaultSOrgName="";
                defaultSOrgPhoneNumber="";
                defaultSOrgCode="";
                defaultSOrgAddress="";
                
                while(nodesEnumerator.MoveNext())
                {
                    XmlNode node = (XmlNode)nodesEnumerator.Current;
                    if(nodesEnumerator != null)
                    {
                        XmlNode defaultNode = node.SelectSingleNode("default/text()");
                        
                        if(defaultNode != null)
                        {
                            XmlNode readNode = node.SelectSingleNode("readxpath/text()");
                            
                            if(readNode != null)
                            {
                                // The readxpath is evaluated with _xmlManager, so an unprefixed
                                // step matches nothing and the item is skipped.
                                XmlNode targetNode = _xmlCDATemplate.SelectSingleNode(readNode.Value,_xmlManager);
                                
                                if(targetNode != null)
                                {
                                    // The org fields are picked by exact string equality with the
                                    // readxpath text. A path written with different spacing or a
                                    // different predicate still updates the template but leaves
                                    // the org field empty.
                                    string str = defaultNode.Value.Trim();
                                    
                                    //処理施設情報                             
                                    if(readNode.Value == "/hl7:ClinicalDocument/hl7:author/hl7:assignedAuthor/hl7:representedOrganization/hl7:id/@extension[../@root='1.2.392.200119.6.102']")
                                    {
                                        defaultOrgId = str;
                                    }
                                    
                                    if(readNode.Value == "/hl7:ClinicalDocument/hl7:author/hl7:assignedAuthor/hl7:representedOrganization/hl7:name/text()")
                                    {
                                        defaultOrgName = str;
                                    }
                                    if(readNode.Value == "/hl7:ClinicalDocument/hl7:author/hl7:assignedAuthor/hl7:representedOrganization/hl7:addr/hl7:postalCode/text()")
                                    {
                                        defaultOrgCode = str;
                                    }
                                    if(readNode.Value == "/hl7:ClinicalDocument/hl7:author/hl7:assignedAuthor/hl7:representedOrganization/hl7:addr/text()")
                                    {
                                        defaultOrgAddress = str;
                                    }
                                    if(readNode.Value == "/hl7:ClinicalDocument/hl7:author/hl7:assignedAuthor/hl7:representedOrganization/hl7:telecom/@value")
                                    {
                                        defaultOrgPhoneNumber = str;
                                    }
                                
                                    //担当医療機関情報
                                    if(readNode.Value == "/hl7:ClinicalDocument/hl7:documentationOf/hl7:serviceEvent/hl7:performer/hl7:assignedEntity/hl7:representedOrganization/hl7:id/@extension[../@root='1.2.392.200119.6.102']")
                                    {
                                        defaultSOrgId = str;
                                    }
                                    if(readNode.Value == "/hl7:ClinicalDocument/hl7:documentationOf/hl7:serviceEvent/hl7:performer/hl7:assignedEntity/hl7:representedOrganization/hl7:name/text()")
                                    {
                                        defaultSOrgName = str;
                                    }
                                    if(readNode.Value == "/hl7:ClinicalDocument/hl7:documentationOf/hl7:serviceEvent/hl7:performer/hl7:assignedEntity/hl7:representedOrganization/hl7:addr/hl7:postalCode/text()")
                                    {
                                        defaultSOrgCode = str;
                                    }
                                    if(readNode.Value == "/hl7:ClinicalDocument/hl7:documentationOf/hl7:serviceEvent/hl7:performer/hl7:assignedEntity/hl7:representedOrganization/hl7:addr/text()")
                                    {
                                        defaultSOrgAddress = str;
                                    }
                                    if(readNode.Value == "/hl7:ClinicalDocument/hl7:documentationOf/hl7:serviceEvent/hl7:performer/hl7:assignedEntity/hl7:representedOrganization/hl7:telecom/@value")
                                    {
                                        defaultSOrgPhoneNumber = str;
                                    }
                                    // The org info captures the trimmed value before this prefix
                                    // is added. For a default of " 0123 ", the org info holds
                                    // "0123" while the template's telecom value becomes
                                    // "tel:0123". A value already starting with "tel:" is left as
                                    // is.
                                    if(readNode.Value.EndsWith("telecom/@value")==true)
                                    {
                                        if(str.StartsWith("tel:")==false)
                                        {
                                            str = "tel:" + str;
                                        }
                                    }                                    
                                    // Setting Value works on the attribute and text nodes these
                                    // paths select. An item whose readxpath selects an element
                                    // throws, which ends the loop in the catch below.
                                    targetNode.Value = str;
                                }
                            }
                        }
                    }
                }
                                
                // This runs only if the whole loop finished without an exception. Otherwise both
                // org infos keep their previous values.
                _defaultAuthorOrgInfo.SetOrgInfo(defaultOrgId, defaultOrgName, defaultOrgPhoneNumber, defaultOrgCode, defaultOrgAddress);
                _defaultServiceOrgInfo.SetOrgInfo(defaultSOrgId, defaultSOrgName, defaultSOrgPhoneNumber, defaultSOrgCode, defaultSOrgAddress);
            }
        }
        catch(Exception e)
        {
            // The error is logged along with the whole header document printed to the console, and
            // it is not rethrown. The constructor therefore still succeeds, leaving the template
            // partly updated.
            Console.WriteLine("CDATemplate.updateCDAFromHeaderInfo()   " + ":KikanInfo.csvを処理しようとしたが形式がおかしいので処理しなかった。" + e.Message);
            Console.WriteLine("===== _xmlCDAHeaderInfo =======");

            XmlTextWriter tw = new XmlTextWriter(Console.Out);
            tw.Formatting = Formatting.Indented;
            _xmlCDAHeaderInfo.WriteTo(tw);
            tw.Flush();
            Console.WriteLine();
            
            Console.WriteLine("===== _xmlCDAHeaderInfo =======");
        }
    }
    
    public CHAuthorOrgInfo GetDefaultAuthorOrgInfo()
    {
        return _defaultAuthorOrgInfo;
    }
    
    public CHAuthorOrgInfo GetDefaultServiceOrgInfo()
    {
        return _defaultServiceOrgInfo;
    }
}

}
