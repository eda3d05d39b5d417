/*
 * Loads a comma-separated mapping table into an in-memory DataTable keyed on the pair
 * (JLAC_MATCHED, LOCAL_METHOD), then answers lookups of JLAC_METHOD for a code and a local method
 * name. The constructor reads the whole file once, and GetJalcMethod only reads the table
 * afterwards. If the file is absent the table stays null and every lookup returns null.
 */
using System.Data;
using System.IO;
using System.Text;

namespace HcCSV2XML
{
    public class JlacMethodConverter
    {
        /// <summary>
        /// Null until a file has been loaded; GetJalcMethod treats null as "no mapping".
        /// </summary>
        DataTable jlacMethodConvTable = null;

        public JlacMethodConverter(string filePath)
        {
            // A missing file is not an error: the constructor returns and leaves the table null.
            if (File.Exists(filePath) != true)
            { 
                return;
            }
            string[] columnNames = null;
            string[] labels = null;

            StreamReader sr1;
            try
            {
                sr1 = new StreamReader(filePath, Encoding.Default);
            }
            catch (System.Exception e)
            {
                throw e;
            }

            try
            {
                string rl;
                rl = sr1.ReadLine();
                columnNames = rl.Split(',');

                // The second line supplies the column names and the third is only read past, so
                // data rows start on the fourth line.
                rl = sr1.ReadLine();
                columnNames = rl.Split(',');
                rl = sr1.ReadLine();
                labels = rl.Split(',');

                jlacMethodConvTable = new DataTable("jlacMethod");

                for (int colLoop1 = 0; colLoop1 < columnNames.Length; colLoop1++)
                {
                    DataColumn dc = new DataColumn();
                    dc.DataType = System.Type.GetType("System.String");
                    dc.ColumnName = columnNames[colLoop1];
                    dc.AutoIncrement = false;
                    dc.ReadOnly = false;
                    dc.Unique = false;
                    this.jlacMethodConvTable.Columns.Add(dc);
                }
                // The composite key lets GetJalcMethod use Rows.Find, and a repeated
                // (JLAC_MATCHED, LOCAL_METHOD) pair in the data makes Rows.Add throw a constraint
                // error.
                DataColumn[] keyColumn = new DataColumn[2];
                keyColumn[0] = this.jlacMethodConvTable.Columns["JLAC_MATCHED"];
                keyColumn[1] = this.jlacMethodConvTable.Columns["LOCAL_METHOD"];
                this.jlacMethodConvTable.PrimaryKey = keyColumn;

                while (sr1.EndOfStream == false)
                {
                    rl = sr1.ReadLine();
                    // Empty lines and lines starting with '#' are skipped as comments.
                    if (rl.Length > 0 && rl[0] != '#')
                    {
                        string[] readTemp = rl.Split(',');

                        DataRow dRow = jlacMethodConvTable.NewRow();
                        for (int col = 0; col < columnNames.Length; col++)
                        {
                            // Short lines are padded with empty strings so every column holds a
                            // string, and fields past the header's column count are dropped; e.g.
                            // "A,B" against four columns gives A, B, "", "".
                            if (col >= readTemp.Length) { dRow[col] = ""; }
                            else { dRow[col] = readTemp[col]; }

                        }
                        this.jlacMethodConvTable.Rows.Add(dRow);
                    }
                }

            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                sr1.Close();
            }
        }
        /// <summary>
        /// Looks up in two steps. It first tries the row whose JLAC_MATCHED is the seventeen-Z
        /// wildcard for this local method, which wins whatever jlacMatched is. Only if that row is
        /// missing does it try the exact (jlacMatched, localMethod) pair. Returns null when neither
        /// row exists or no file was loaded.
        /// </summary>
        public string GetJalcMethod(string jlacMatched, string localMethod)
        {
            if (this.jlacMethodConvTable == null) { return null; }
            DataRow drow;
            string[] key = new string[2];
            key[0] = "ZZZZZZZZZZZZZZZZZ";
            key[1] = localMethod;
            drow = this.jlacMethodConvTable.Rows.Find(key);
            if (drow != null)
            {
                return (string)drow["JLAC_METHOD"];
            }
            key[0] = jlacMatched;
            drow = this.jlacMethodConvTable.Rows.Find(key);
            if (drow != null)
            {
                return (string)drow["JLAC_METHOD"];
            }
            return null;
        }
    }

}
