using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System;
using System.Linq;
using generateHL7CDAcp;

namespace HcCSV2XML
{
    /// <summary>
    /// Builds one SQL join over the MDB tables and writes one CDA XML file per result row, meaning
    /// one per examinee. Each row's failure is logged and counted without stopping the rest.
    /// </summary>
    class Csv2XmlHandler
    {
        private CDAErrorLevelManager _CDAErrorLevelManager;

        /// <summary>
        /// Fixed at 10 sections, matching SetSectionList and the section check loop.
        /// </summary>
        private CHSectionInfo.SectionType[] _secList = new CHSectionInfo.SectionType[10];
        private string[] _fileTags;
        /// <summary>
        /// Indexed [key, file] from 1. A null entry means that file has no such key. Files with
        /// equal non-null names for key j are joined on it.
        /// </summary>
        private string[,]    _fileKey;

        private int _numFiles;
        private int _numKeys;

        private DataTable        _csv2xmlDefTbl = null;
        private string           _systemEnvDirectoryPath = null;
        private string           _userOutputDirectoryPath = null;
        private string           _userDefinitionPath = null;

        private string           _infoFileName = null;
        private string           _extraFileName = null;
        private StreamWriter     _procLogStream = null;
        private string           _logFilePath = "";

        private JlacMethodConverter _jlacMethodConverter = null;

        private int              _savedFilesCounter;
        private int              _errorFilesCounter;

        private bool             _negationOutput;
        private string           _errorMessage = "";
        private string           _creationDate = "";
        private string           _issueDate = "";
        private string           _checkSection = "";

        private bool           _detailItem2OptionalSection;
        private bool           _hba1c2OptionalSection;

        /// <summary>
        /// Negation output stays off with this constructor. Use the other one to set it.
        /// </summary>
        public Csv2XmlHandler(string systemEnvDir, string userDataDir, string userDefinitionPath, string userInfoFileName,
                              string userExtraFileName, Csv2xmlDefTable defTable,
                              CDAErrorLevelManager.OutputLevel eol, bool detailItem2OptionalSection, bool hba1c2OptionalSection)
        {
            _fileTags   = defTable.GetFileTags();
            _fileKey    = defTable.GetFileKey();
            _numFiles   = defTable.GetNumberFiles();
            _numKeys    = defTable.GetNumberKeys();
            _csv2xmlDefTbl = defTable.GetCSVDefTable();
            
            _detailItem2OptionalSection = detailItem2OptionalSection;
            _hba1c2OptionalSection = hba1c2OptionalSection;
            
            _systemEnvDirectoryPath  = systemEnvDir;
            _userOutputDirectoryPath = userDataDir;
            _userDefinitionPath = userDefinitionPath;

            _infoFileName = userInfoFileName;
            _extraFileName = userExtraFileName;

            _logFilePath = _userOutputDirectoryPath + "\\log.txt";

            _CDAErrorLevelManager = new CDAErrorLevelManager();
            _CDAErrorLevelManager.Set(eol);

            _jlacMethodConverter = defTable.GetJlacMethodConvTable();
            _savedFilesCounter = 0;
            _errorFilesCounter = 0;
            _negationOutput = false;
        }

        public Csv2XmlHandler(string systemEnvDir, string userDataDir, string userDefinitionPath, string userInfoFileName,
                              string userExtraFileName, Csv2xmlDefTable defTable,
                              CDAErrorLevelManager.OutputLevel eol, bool negationOutput, bool detailItem2OptionalSection, bool hba1c2OptionalSection)
        {
            _fileTags   = defTable.GetFileTags();
            _fileKey    = defTable.GetFileKey();
            _numFiles   = defTable.GetNumberFiles();
            _numKeys    = defTable.GetNumberKeys();
            _csv2xmlDefTbl = defTable.GetCSVDefTable();
            
            _hba1c2OptionalSection = hba1c2OptionalSection;
            _detailItem2OptionalSection = detailItem2OptionalSection;

            _systemEnvDirectoryPath  = systemEnvDir;
            _userOutputDirectoryPath = userDataDir;
            _userDefinitionPath = userDefinitionPath;

            _infoFileName = userInfoFileName;
            _extraFileName = userExtraFileName;

            _logFilePath = _userOutputDirectoryPath + "\\log.txt";

            _CDAErrorLevelManager = new CDAErrorLevelManager();
            _CDAErrorLevelManager.Set(eol);

            _jlacMethodConverter = defTable.GetJlacMethodConvTable();
            _savedFilesCounter = 0;
            _errorFilesCounter = 0;
            _negationOutput = negationOutput;
        }

        public void SetMissingErrorLevel(CDAErrorLevelManager.MissingErrorLogLevel missingErrorLevel) 
        {
            _CDAErrorLevelManager.SetMissingErrorLogLevel(missingErrorLevel);
        }

        /// <summary>
        /// Needed between runs, because ConvertCSV2XMLs adds to these counters and returns the
        /// running total.
        /// </summary>
        public void ClearErrorCounter()
        {
            _savedFilesCounter = 0;
            _errorFilesCounter = 0;
            _errorMessage = "";
        }

        public int GetErrorCounter()
        {
            return _errorFilesCounter;
        }

        public string GetErrorMessage()
        {
            return _errorMessage;
        }

        public void SetSectionList(CHSectionInfo.SectionType[] secList)
        {
            // Copies exactly 10 entries, so secList must hold at least 10 or this throws. Put END
            // after the last real section.
            for (int k = 0; k < 10; k++)
            {
                _secList[k] = secList[k];
            }
        }

        public void SetDateInfo(string creationDate, string issueDate)
        {
            _creationDate = creationDate;
            _issueDate = issueDate;
        }

        public void SetCheckSection(string checkSection)
        {
            _checkSection = checkSection;
        }

        /// <summary>
        /// Takes effect only if called before ConvertCSV2XMLs, which opens the log. The file name
        /// is placed in the output directory.
        /// </summary>
        public void SetLog(string filename)
        {
            _logFilePath = _userOutputDirectoryPath + "\\" + filename;
        }

        // ＭＤＢファイルのテーブルを結合して読み込み、
        // 受診者ごとにＣＤＡ（ＸＭＬ）ファイルを作成する
        public int ConvertCSV2XMLs(MDBTable mdb, string houkokuKubun, string serviceCode)
        {

           HcCDAHandler handler = null;
           OleDbConnection cn = null;
           try
           {
              try
              {
                 // The log is overwritten on each run and written in the system's default ANSI
                 // code page.
                 _procLogStream = new StreamWriter(_logFilePath, false, Encoding.Default);
              }
              catch (Exception e)
              {
                 throw new Exception("Csv2XmlHadler.ConvertCSV2XMLs() " + "ログファイル作成時エラー：" + e.Message);
              }

              try
              {
                 // The template file name is fixed and is read from the system environment
                 // directory.
                 handler = new HcCDAHandler(_systemEnvDirectoryPath + @"\CDAtemplate-hc18.xml", _userDefinitionPath, _infoFileName, _extraFileName);
              }
              catch (Exception e)
              {
                 throw new Exception("Csv2XmlHadler.ConvertCSV2XMLs(HcCDAHandler) error：" + _userDefinitionPath + "," + _infoFileName + "," + _extraFileName + "=" + e.Message);
              }

              try
              {
                 handler.SetNormalizedInfo(_userDefinitionPath, "ITEMBasicInfo.csv");
              }
              catch (Exception e)
              {
                 throw new Exception("Csv2XmlHadler.ConvertCSV2XMLs() " + "テンプレートまたは基準値の準備でエラー：" + e.Message);
              }

              try
              {
                 cn = mdb.OpenMDBTable();
              }
              catch (Exception e)
              {
                 throw new Exception("Csv2XmlHadler.ConvertCSV2XMLs() " + "MDBファイルのオープン時にエラー：" + e.Message);
              }

              OleDbCommand cmd = null;
              OleDbDataReader reader = null;
              try
              {
                 StringBuilder csvSql = new StringBuilder();
                 csvSql.Append("SELECT ");
                 bool isFirst = true;
                 // Selects every defined key column as [tag].KEYj_i. Example: key 1 in files 1 and
                 // 2 with tags "1" and "2" gives "SELECT [1].KEY1_1,[2].KEY1_2".
                 for (int i = 1; i <= _numFiles; i++)
                 {
                     for (int j = 1; j <= _numKeys; j++)
                     {
                         if (_fileKey[j, i] != null)
                         {
                             if (! isFirst)
                             {
                                csvSql.Append(",");
                             }
                             csvSql.Append("[" + _fileTags[i] + "]." + "KEY" + j + "_" + i);
                             isFirst = false;
                         }
                     }
                 }
                 csvSql.Append(" FROM ");
                 string joinSql = "";
                 if (_numFiles > 1)
                 {
                    // Keys and files are indexed from 1, so this table limits both _numKeys and
                    // _numFiles to at most 9.
                    bool[,] checkJoined = new bool[10,10];
                    for (int i = 1; i <= _numFiles; i++)
                    {
                        for (int j = 1; j <= _numKeys; j++)
                        {
                            if (_fileKey[j, i] != null)
                            {
                                 for (int ii = i + 1; ii <= _numFiles; ii++)
                                 {
                                     if (_fileKey[j, ii] != null && _fileKey[j, i] == _fileKey[j, ii])
                                     {
                                         // A pair is joined only if neither side was already
                                         // joined on key j, so no table is joined twice on one
                                         // key. File 1 is exempt so it can join every later file
                                         // on the same key; in the example, the pair 2–3 is then
                                         // skipped.
                                         if ((!checkJoined[j, i] && !checkJoined[j, ii]) || i == 1)
                                         {
                                             if (joinSql.Length == 0)
                                             {
                                                 joinSql = _fileTags[i];
                                             }
                                             else
                                             {
                                                 joinSql = "(" + joinSql + ")";
                                             }
                                             // Jet/Access SQL needs each earlier join wrapped in
                                             // parentheses before the next LEFT JOIN. Example:
                                             // files 1, 2 and 3 sharing key 1 give "(1 LEFT JOIN 2
                                             // ON [1].KEY1_1 = [2].KEY1_2) LEFT JOIN 3 ON
                                             // [1].KEY1_1 = [3].KEY1_3".
                                             joinSql = joinSql + " LEFT JOIN " + _fileTags[ii] + " ON [" + _fileTags[i] + "]." + "KEY" + string.Format("{0:d}_{1:d}",j,i) + " = [" + _fileTags[ii] + "]." + "KEY" + string.Format("{0:d}_{1:d}",j,ii);
                                             checkJoined[j, i] = true;
                                             checkJoined[j, ii] = true;
                                         }
                                     }
                                 }
                             }
                         }
                     }
                     
                 }
                 else
                 {
                     // With one file, both the FROM clause and the ORDER BY below name the table
                     // literally as 1, so the first file's tag must be "1".
                     joinSql = " 1 ";
                 }
                 // Rows come back in KEY1_1 order, so the row counter and the progress numbers
                 // follow that order.
                 joinSql += " ORDER BY [1].KEY1_1";
                 csvSql.Append(joinSql);

                 cmd = new OleDbCommand(csvSql.ToString(), cn);
                 reader = cmd.ExecuteReader();

                 // フィールド名から検査項目と基準値等の位置を解析する処理
                 int num   = mdb.GetAllFieldNumber();
                 int[]    orderedIndex;
                 string[] orderedJlac;
                 int[]    orderedDataIndex;
                 int[]    orderedDataIndexLow;
                 int[]    orderedDataIndexHigh;
                 int[]    orderedDataIndexNonexec;

                 bool[]   fieldAnalyzed;
                 int  numAnalyzed = 0;

                 orderedIndex = new int[num];
                 orderedJlac = new string[num];
                 orderedDataIndex = new int[num];
                 orderedDataIndexLow = new int[num];
                 orderedDataIndexHigh = new int[num];
                 orderedDataIndexNonexec = new int[num];
                 fieldAnalyzed = new bool[num];

                 for (int i = 0; i < num; i++)
                 {
                    orderedIndex[i] = -1;
                    fieldAnalyzed[i] = false;
                    // Only names of exactly 17 characters that start with a digit or 'Z' can be
                    // item fields. Every other field is marked analyzed up front so it is never
                    // taken for an item.
                    if (mdb.GetFieldName(i).Length != 17
                      || !((mdb.GetFieldName(i)[0] >= '0' && mdb.GetFieldName(i)[0] <= '9')
                        || mdb.GetFieldName(i)[0] == 'Z'))
                    {
                       fieldAnalyzed[i] = true;
                    }
                 }

                 string lossedMethod = "";
                 bool isFound = false;
                 for (int i = 0; i < handler.GetPrnDataPack().GetHcXmlItemInfo().GetCounts(); i++)
                 {
                    isFound = false;
                    //他と異なるモードの取得方法。他はフィールド名を開いてIndexを取得するが、ここは型内に格納された値を使っている
                    string seekJlac = handler.GetPrnDataPack().GetHcXmlItemInfo().GetOrderedJlac(i);

                    for (int j = 0; j < num; j++)
                    {
                       if (seekJlac == mdb.GetFieldName(j))
                       {
                          // The ordered* arrays are packed by numAnalyzed. A slot is filled here
                          // but kept only when isFound, so an item that is not found is
                          // overwritten by the next one.
                          orderedJlac[numAnalyzed] = seekJlac;
                          orderedIndex[numAnalyzed] = j;
                          fieldAnalyzed[j] = true;
                          isFound = true;
                          break;
                       }                       
                    }
                    if (!isFound)
                    {

                        // JLAC検査手法がWILD CARDのものを拾う
                        seekJlac = seekJlac.Substring(0, 12) + "ZZZ" + seekJlac.Substring(15, 2);

                        for (int j = 0; j < num; j++)
                        {
                            if (seekJlac == mdb.GetFieldName(j))
                            {
                                lossedMethod = seekJlac;

                                orderedJlac[numAnalyzed] = seekJlac;
                                orderedIndex[numAnalyzed] = j;
                                fieldAnalyzed[j] = true;

                                orderedDataIndex[numAnalyzed] = -1;
                                for (int k = 0; k < num; k++)
                                {
                                    // A wildcard item needs a companion "<code>_METHOD" column
                                    // holding the local method code. Without it the whole
                                    // conversion stops, not just one row.
                                    if (mdb.GetFieldName(k) == lossedMethod + "_METHOD")
                                    {
                                        orderedDataIndex[numAnalyzed] = k;
                                        fieldAnalyzed[k] = true;
                                        break;
                                    }
                                }
                                if (orderedDataIndex[numAnalyzed] < 0)
                                {
                                  throw new Exception("Csv2XmlHadler.ConvertCSV2XMLs() 定義情報中に検査手法を必要とする検査項目があるのに対応する検査手法の項目定義がない" + orderedJlac[numAnalyzed]);
                                }
                                isFound = true;
                                break;
                            }
                        }
                    }

                    orderedDataIndexLow[numAnalyzed] = -1;
                    orderedDataIndexHigh[numAnalyzed] = -1;
                    orderedDataIndexNonexec[numAnalyzed] = -1;

                    if (isFound)
                    {
                        for (int k = 0; k < num; k++)
                        {
                            if (mdb.GetFieldName(k) == orderedJlac[numAnalyzed] + "_LOW")
                            {
                                orderedDataIndexLow[numAnalyzed] = k;
                                fieldAnalyzed[k] = true;
                            }
                            else if (mdb.GetFieldName(k) == orderedJlac[numAnalyzed] + "_HIGH")
                            {
                                orderedDataIndexHigh[numAnalyzed] = k;
                                fieldAnalyzed[k] = true;
                            }
                            else if (mdb.GetFieldName(k) == orderedJlac[numAnalyzed] + "_NONEXEC")
                            {
                                orderedDataIndexNonexec[numAnalyzed] = k;
                                fieldAnalyzed[k] = true;
                            }
                        }
                        // Reference ranges must come in pairs. Having only _LOW or only _HIGH
                        // aborts the conversion, which is why the range code below tests only for
                        // both.
                        if ((orderedDataIndexHigh[numAnalyzed] == -1 && orderedDataIndexLow[numAnalyzed] >= 0)
                          || (orderedDataIndexHigh[numAnalyzed] >=  0 && orderedDataIndexLow[numAnalyzed] == -1))
                        {
                            throw new Exception("Csv2XmlHadler.ConvertCSV2XMLs() 変換定義ファイル中で、基準値のうち上限または下限のどちらか一方の項目だけが定義された" + orderedJlac[numAnalyzed]);
                        }
                        ++numAnalyzed;
                    }
                }

                object[] mdbValues;
                object[] sqlValues;

                mdbValues = new object[num];
                // Sized to the joined query's columns. mdb.GetValues then fills mdbValues, which
                // has one slot per MDB field.
                sqlValues = new object[reader.GetSchemaTable().Rows.Count];

                int line;
                CDADocument   targetDocument = null;
       
                bool notError;
                bool conversionFailed;
                bool countedAsOutput;

                line = 1;

                while (reader.Read())
                {
                   // Progress is printed on rows 1, 101, 201 and so on.
                   if (line % 100 == 1)
                   {
                      if (_savedFilesCounter > 0)
                      {
                          
                         System.Console.Write(_savedFilesCounter);
                         System.Console.WriteLine("  件のファイルが保存されました.");
                      }
                      System.Console.Write(line);
                      System.Console.Write(" 件目のファイルを処理します.   ");
                   }
                   // Per-row outcome flags. They are reset so one row's result never leaks into
                   // the next.
                   notError = false;
                   conversionFailed = false;
                   countedAsOutput = false;

                   HcPrnDataPack   prnDataPack = null;

                   try
                   {
		      reader.GetValues(sqlValues);
                      mdb.GetValues(cn, reader, sqlValues, ref mdbValues);

                      //////////////////////////// ここから変換処理

                      prnDataPack = handler.GetPrnDataPack();

                      targetDocument = new CDADocument(handler.GetTemplate());
                      handler.SetTargetDocument(targetDocument);

                      ErrorLogHandler.SetErrorKey1(mdb.GetFieldValue(mdbValues, "KEY1_1"));
                      // Key 2 is the row number zero-padded to 6 digits, for example 42 becomes
                      // "000042", so error log entries point back to the input row.
                      ErrorLogHandler.SetErrorKey2(line.ToString("000000"));

                      // （見出し部関連）３）被保険者保険者番号等の入力
                      prnDataPack.SetHoken(
                          mdb.GetFieldValue(mdbValues, "受診者保険者番号"),
                          mdb.GetFieldValue(mdbValues, "受診者被保険者記号"),
                          mdb.GetFieldValue(mdbValues, "受診者被保険者番号"));

                      // （見出し部関連）１）個人の属性情報等の入力
                      prnDataPack.SetDemographics(
                          mdb.GetFieldValue(mdbValues, "受診者郵便番号"),
                          mdb.GetFieldValue(mdbValues, "受診者住所"),
                          mdb.GetFieldValue(mdbValues, "受診者氏名"),
                          mdb.GetFieldValue(mdbValues, "受診者性別"),
                          mdb.GetFieldValue(mdbValues, "受診者生年月日"));

                      // （見出し部関連）６）該当情報ファイルの作成日時の入力
                      if (_creationDate.Length == 0)
                      {
                          prnDataPack.SetFileGenerationDateToday();
                      }
                      else
                      {
                          prnDataPack.SetFileGenerationDate(_creationDate);
                      }

                      // （見出し部関連）８）報告書等の作成日時の入力
                      if (_issueDate.Length == 0)
                      {
                          prnDataPack.SetDocFormalDateToday();
                      }
                      else
                      {
                          prnDataPack.SetDocFormalDate(_issueDate);
                      }

                      // （見出し部関連）１１）報告書区分の入力
                      prnDataPack.SetKubun(houkokuKubun);

                      // （見出し部関連）１２）受診券イベント固有の健診コードの入力
                      if (serviceCode.Length == 0) 
                      {
                          // 健診コードの指定がない場合は "000" とする
                          serviceCode = "000";
                          prnDataPack.SetServiceCode(serviceCode);
                      }
                      else
                      {
                          prnDataPack.SetServiceCode(serviceCode);
                      }

                      // データ中に健診プログラム種別があればそれを優先する
                      if (mdb.GetFieldValue(mdbValues, "健診プログラム種別") != "") 
                      {
                          prnDataPack.SetServiceCode(mdb.GetFieldValue(mdbValues, "健診プログラム種別"));
                      }

                      // （見出し部関連）１３）実施年月日の入力
                      prnDataPack.SetServiceDate(
                          mdb.GetFieldValue(mdbValues, "健診実施年月日"));

                      // （見出し部関連）１５）健診実施機関の入力    
                      string orgNo = "";

                      // 健診機関番号
                      if (mdb.GetFieldValue(mdbValues, "健診機関番号") != "")
                      {
                          prnDataPack.SetOrgInfo(
                              mdb.GetFieldValue(mdbValues, "健診機関番号"),
                              mdb.GetFieldValue(mdbValues, "健診機関名称"),
                              mdb.GetFieldValue(mdbValues, "健診機関電話番号"),
                              mdb.GetFieldValue(mdbValues, "健診機関郵便番号"),
                              mdb.GetFieldValue(mdbValues, "健診機関所在地"));
                          orgNo = mdb.GetFieldValue(mdbValues, "健診機関番号");
                      }
                      else
                      {
                          // ユーザ指定ファイルDefaultOrgInfo.csv内の健診機関のデフォルトが入る
                          if (handler.GetTemplate().GetDefaultServiceOrgInfo().GetNo() != null)
                          {
                              if (handler.GetTemplate().GetDefaultServiceOrgInfo().GetNo().Length > 0)
                              {
                                  prnDataPack.SetOrgInfo(
                                     handler.GetTemplate().GetDefaultServiceOrgInfo().GetNo(),
                                     handler.GetTemplate().GetDefaultServiceOrgInfo().GetName(),
                                     handler.GetTemplate().GetDefaultServiceOrgInfo().GetTelno(false),
                                     handler.GetTemplate().GetDefaultServiceOrgInfo().GetPostalCode(),
                                     handler.GetTemplate().GetDefaultServiceOrgInfo().GetPostalAddr());
                              }
                              else
                              {
                                  throw new Exception("ユーザ定義フォルダの機関情報初期設定ファイル内の健診機関番号が不正（長さ０）文字列です。");
                              }
                          }
                          else
                          {
                              throw new Exception("ユーザ定義フォルダの機関情報初期設定ファイル内の健診機関番号が不正（長さ０）文字列です。");
                          }
                          orgNo = handler.GetTemplate().GetDefaultServiceOrgInfo().GetNo();
                      }
                      handler.GetHcXmlItemInfo().SetKenshinNo(orgNo);

                      // （見出し部関連）１６）責任者（作成者）の情報の入力
                      // ユーザ指定ファイルDefaultOrgInfo.csv内の健診機関のデフォルトが入る
                      if (handler.GetTemplate().GetDefaultAuthorOrgInfo().GetNo() != null && handler.GetTemplate().GetDefaultAuthorOrgInfo().GetNo().Length > 0)
                      {
                          prnDataPack.SetAuthorOrgInfo(
                             handler.GetTemplate().GetDefaultAuthorOrgInfo().GetNo(),
                             handler.GetTemplate().GetDefaultAuthorOrgInfo().GetName(),
                             handler.GetTemplate().GetDefaultAuthorOrgInfo().GetTelno(false),
                             handler.GetTemplate().GetDefaultAuthorOrgInfo().GetPostalCode(),
                             handler.GetTemplate().GetDefaultAuthorOrgInfo().GetPostalAddr());
                      }

                      // （見出し部関連）１８）受診券の情報の入力
                      prnDataPack.SetJushinken(
                          mdb.GetFieldValue(mdbValues, "受診券有効期限"),
                          mdb.GetFieldValue(mdbValues, "受診券整理番号"));

                      // ＭＡＰ劣化版情報欠損エラーチェック用の性別情報の格納
                      handler.GetPrnDataPack().GetHcXmlItemInfo().SetSex(mdb.GetFieldValue(mdbValues, "受診者性別"));

                      for (int i = 0; i < numAnalyzed; i++)
                      {
                         // execute conversion
                         // there are the case to modify the local-method of JLAC10-Code
                         // for a example, one use the method code in sectetary's house but the
                         // template of standard demands Japan widely code for a JLAC10-Code
                         String fieldName = mdb.GetFieldName(orderedIndex[i]);

                         if (fieldName.Substring(12, 3) == "ZZZ")
                         {
                             String methodName = mdb.DbNullProc(mdbValues[orderedDataIndex[i]]);

                             if (_jlacMethodConverter == null)
                             {
                                 throw new Exception("変換定義テーブルに現れたローカル検査手法コードをJLAC１０コードに変換する定義ファイルがない. JLAC=" + fieldName + " Method=" + methodName);
                             }
                             String method = _jlacMethodConverter.GetJalcMethod(fieldName, methodName);

                             if (method == null)
                             {
                                 // An unmapped method becomes "999" and the row continues. A
                                 // warning is printed only when the row actually had a local
                                 // method code.
                                 method = "999";
                                 if (methodName != "")
                                 {
                                     System.Console.WriteLine("変換定義テーブルに現れたローカル検査手法コードをJLAC１０コードに変換できなかった JLAC=" + fieldName + " Method=" + methodName + "ＪＬＡＣコードの手法部分を不明９９９にして処理続行.");
                                 }
                             }
                             if (method.Length >= 0 && method.Length <= 15)
                             {
                                 // Writes the method code right-aligned into the method part,
                                 // which ends at position 15, and keeps the 2-character suffix.
                                 // Example: "xxxxxxxxxxxxZZZyy" with method "023" becomes
                                 // "xxxxxxxxxxxx023yy". A 2-character code leaves one Z in place.
                                 // A code of 4 to 15 characters also overwrites characters before
                                 // position 12.
                                 fieldName = fieldName.Substring(0, 15 - method.Length) + method + fieldName.Substring(15, 2);
                             }
                             else
                             {
                                 throw new Exception("変換定義テーブルに現れたローカル検査手法コードに対応するJLAC１０コード部分コードが１５桁を超えていた。 JLAC=" + fieldName + " Method=" + methodName);
                             } 
                         }

                         // set base range to the class HcXmlItemInfo for check missing values
                         string normalizedLow = "";
                         string normalizedHigh = "";
                         // A range is stored only when both bounds exist. Empty bound values are
                         // still passed on as empty strings.
                         if (orderedDataIndexLow[i] >= 0)
                         {
                             normalizedLow = mdb.DbNullProc(mdbValues[orderedDataIndexLow[i]]);
                             if (orderedDataIndexHigh[i] >= 0)
                             {
                                 normalizedHigh = mdb.DbNullProc(mdbValues[orderedDataIndexHigh[i]]);
                                 handler.GetHcXmlItemInfo().SetNormalized(fieldName, normalizedLow, normalizedHigh);
                             }
                         }

                         // execute conversion
                         string val = mdb.DbNullProc(mdbValues[orderedIndex[i]]);
                         if (orderedDataIndexNonexec[i] >= 0)
                         {
                             string nonexec = mdb.DbNullProc(mdbValues[orderedDataIndexNonexec[i]]);
                             // Any non-empty NONEXEC value other than "0" replaces the result with
                             // the not-performed marker, even when a result value exists.
                             if (nonexec.Length > 0 && nonexec != "0")
                             {
                                val = "未実施";
                             }
                         }
                         // Empty results are not added, so the item is absent from the document
                         // rather than empty.
                         if (val.Length > 0)
                         {
                             handler.GetPrnDataPack().AddItem(fieldName, val);
                         }
                      }

                       // Set after all items are added, before the mandatory-section checks read
                       // them.
                       handler.SetSectionIndex(_secList);

                       // セクションの必須項目のチェック
                       int missNum = 0;
                       // The key is set again right before the section check so its messages carry
                       // this row's key.
                       ErrorLogHandler.SetErrorKey1(mdb.GetFieldValue(mdbValues, "KEY1_1"));

                       for (int i = 0; i < 10; i ++)
                       {
                           // The section list is read up to its first END entry or 10 entries,
                           // whichever comes first.
                           if (_secList[i] == CHSectionInfo.SectionType.END) break;

                           if (_secList[i] == CHSectionInfo.SectionType.TOKUTEI)
                           {
                               if (_checkSection != "") 
                               {                            
                                   string secNo = _checkSection;

                                   int no = int.Parse(secNo);
                                   if (no >= 2 && no <= 7)
                                   {
                                       // _checkSection must be numeric. int.Parse throws on
                                       // anything else and fails each row. Values 2–7 replace
                                       // TOKUTEI with the section type whose value is no-1, so "3"
                                       // gives value 2. 9 skips the check, and any other number
                                       // checks TOKUTEI itself.
                                       CHSectionInfo.SectionType newSec = ((CHSectionInfo.SectionType)(no - 1));

                                       missNum += handler.CheckSectionMandatory(
                                                  newSec,true, _CDAErrorLevelManager.GetMissingErrorLogLevel(), _negationOutput);
                                   }
                                   else if (no == 9)
                                   {
                                       // セクション9はチェック対象外
                                   }
                                   else
                                   {
                                       missNum += handler.CheckSectionMandatory(_secList[i], 
                                                  true, _CDAErrorLevelManager.GetMissingErrorLogLevel(), _negationOutput);

                                   }
                               }
                               else
                               {
                                   missNum += handler.CheckSectionMandatory(_secList[i], 
                                              true, _CDAErrorLevelManager.GetMissingErrorLogLevel(), _negationOutput);
                               }
                           }
                           else 
                           {
                               missNum += handler.CheckSectionMandatory(_secList[i], 
                                          true, _CDAErrorLevelManager.GetMissingErrorLogLevel(), _negationOutput);
                           }
                       }

                       if (missNum > 0)
                       {
                           _procLogStream.WriteLine(mdb.GetFieldValue(mdbValues, "KEY1_1") + "," + "セクションに必須の項目にデータが存在しないものがあった" + ",件数=" + missNum.ToString());
                       }
                   }
                   catch (Exception e)
                   {
                       // targetDocument is null again after each cleanup, so this only holds for a
                       // failure after this row's document was created. Such a row is never
                       // written.
                       if (targetDocument != null)
                       {
                            System.Console.WriteLine("Csv2XmlHandler.ConvertCSV2XMLs(): " + "エラー(1)：" + e.Message);
                            targetDocument.IncrementError();
                            _procLogStream.WriteLine(mdb.GetFieldValue(mdbValues, "KEY1_1") + "," + "CDAデータの作成処理でエラーが発生した.");
                        }
                        conversionFailed = true;
                        countedAsOutput = false;
                    }

                    targetDocument?.GetError();
                    
                    //////////////////////////// 変換ここまで

                    if (! conversionFailed)
                    {
                       // save xml file to a file system
                       try
                       {
                           // File name is "h" + org number + today's date as yyyyMMdd (invariant
                           // culture) + "0" + jisshi kubun + "_" + KEY1_1 + "_" + insurer number.
                           // It uses the run date, not _creationDate, so rerunning on another day
                           // gives other names.
                           string outputFileName = "h" + prnDataPack.GetOrgNo()
                               + System.DateTime.Today.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                               + "0"
                               + prnDataPack.GetJisshiKubun()
                               + "_"
                               + mdb.GetFieldValue(mdbValues, "KEY1_1")
                               + "_" + prnDataPack.GetHokenNo();



                           if (targetDocument != null)
                           {
                               // write receives the output level, and the error count is checked
                               // only afterwards. Whether a document with errors is kept depends
                               // on that level, as the log lines below report.
                               handler.write(
                                   _userOutputDirectoryPath + @"\HL7\" + outputFileName, @"", _CDAErrorLevelManager.Get(), _detailItem2OptionalSection, _hba1c2OptionalSection);
                           }

                           if (targetDocument != null)
                           {
                               if (targetDocument.GetError() > 0)
                               {
                                   notError = false;
                                   if (_CDAErrorLevelManager.Get() == CDAErrorLevelManager.OutputLevel.AlwaysOutput)
                                   {
                                        countedAsOutput = true;
                                          _procLogStream.WriteLine(mdb.GetFieldValue(mdbValues, "KEY1_1") + "," + "CDAデータの作成処理でエラーが発生したが保存した" + ",ERROR数=" + targetDocument.GetError().ToString());
                                    }
                                    else
                                    {
                                       countedAsOutput = false;
                                        _procLogStream.WriteLine(mdb.GetFieldValue(mdbValues, "KEY1_1") + "," + "CDAデータの作成処理でエラーが発生し保存されなかった" + ",ERROR数=" + targetDocument.GetError().ToString());
                                    }
                               }
                               else
                               {
                                   notError = true;
                                   countedAsOutput = true;
                                   _procLogStream.WriteLine(mdb.GetFieldValue(mdbValues, "KEY1_1") + "," + "変換成功" + ",ERROR数=" + targetDocument.GetError().ToString());
                               }
                           }
                           else
                           {
                               notError = false;
                               countedAsOutput = false;
                           }

                           // _savedFilesCounter counts every kept file, including those kept with
                           // errors. _errorFilesCounter counts only kept files that had errors;
                           // rejected files add to neither.
                           if (countedAsOutput)
                           {
                             _savedFilesCounter += 1;
                           }
                           // A file kept despite errors counts as both saved and error.
                           if (countedAsOutput && !notError)
                           {
                            _errorFilesCounter += 1;
                           }
                       }
                       catch (Exception e)
                       {
                           notError = false;
                           countedAsOutput = false;
                           System.Console.WriteLine("Csv2XmlHandler.ConvertCSV2XMLs(): " + "エラー(2)：" + e.Message);
                           _procLogStream.WriteLine(mdb.GetFieldValue(mdbValues, "KEY1_1") + "," + "CDAデータの作成処理でエラーが致命的エラーが発生した");
                            if (countedAsOutput)
                            {
                                _savedFilesCounter += 1;
                            }
                            if (countedAsOutput && !notError)
                            {
                               _errorFilesCounter += 1;
                            }
                       }
                    }

                       // cleanup
                       try
                       {
                           // The handler and its data pack are reused for every row, so they are
                           // reset here even after a failed row. Otherwise one examinee's values
                           // and ranges would carry into the next.
                           handler.GetHcXmlItemInfo().ResetNormalizedInfo();
                           //clean prnDataPack values
                           handler.GetPrnDataPack().Clean();
                           targetDocument = null;
                       }
                       catch (Exception e)
                       {
                           System.Console.WriteLine("Csv2XmlHandler.ConvertCSV2XMLs(): " + "エラー(3)：" + e.Message);
                           _procLogStream.WriteLine(mdb.GetFieldValue(mdbValues, "KEY1_1") + "," + "CDAデータ変換後の後始末処理でエラーが致命的エラーが発生した.");

                       }
                       line++;
                  }   // while (reader.Read())

               
               }
               catch (Exception e)
               {
                   System.Console.WriteLine("Csv2XmlHandler.ConvertCSV2XMLs(): " + "エラー(4)：" + e.Message);
                   // Rethrown so the outer catch records the message and the method returns -1.
                   // The inner finally still closes the reader, error log, log stream and
                   // connection first.
                   throw new Exception("Csv2XmlHandler.ConvertCSV2XMLs() " + " 致命的エラー " + e.Message);
               }
               finally
               {
                  if (reader != null)
                  {
                     reader.Close();
                  }
                  ErrorLogHandler.Close();
                  _procLogStream.Close();

                  if (cn != null)
                  {
                     cn.Close();
                     cn = null;
                  }
               }
               _errorMessage = "";

               if (cn != null)
               {
                  cn.Close();
                  cn = null;
               }
               // The count is cumulative across calls unless ClearErrorCounter is called in
               // between. -1 means a setup or fatal error, and GetErrorMessage then holds its
               // text.
               return _savedFilesCounter;
           }
           catch (Exception e)
           {
               System.Console.WriteLine("Csv2XmlHandler.ConvertCSV2XMLs(): "+"エラー(5)：" + e.Message);
               _errorMessage = e.Message;

               return -1;
           }
           finally
           {
              if (cn != null)
              {
                 cn.Close();
                 cn = null;
              }
              // Also closes the log when setup failed before the inner try was reached.
              if (_procLogStream != null)
              {
                 _procLogStream.Close();
              }
           }
        } // ConvertCSV2XMLs
    }
}
