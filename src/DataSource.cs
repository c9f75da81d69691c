using System;
using System.Data;

namespace PowerPointCreator
{
    // The rows that a template node with DataSource="Name" is repeated for (Functions.ReplaceInXmlNode).
    public class DataSource
    {
        private DataTable mi_Table;

        public DataSource (DataTable i_Table)
        {
            mi_Table = i_Table;
        }

        public int RowCount
        {
            get { return mi_Table.Rows.Count; }
        }

        public string[] ColumnNames
        {
            get
            {
                string[] s_Names = new string[mi_Table.Columns.Count];

                for (int c = 0; c < s_Names.Length; c++)
                {
                    s_Names[c] = mi_Table.Columns[c].ColumnName;
                }

                return s_Names;
            }
        }

        // The cell as a string, since InsertReplacements casts every replacement to string.
        public string GetValueAt (string s_Column, int s32_Row)
        {
            return Functions.ToStr(mi_Table.Rows[s32_Row][s_Column]);
        }
    }
}
