/*
 * Holds a workbook as a list of named tables. AddTable appends an empty table even when the name
 * already exists, and ShowLog logs each table in list order.
 */
using System.Collections.Generic;


namespace LorbeRel
{
    public class Excel
    {
        public List<ExcelTable> Tables = new List<ExcelTable>();

        public Excel()
        {

        }
        public void ShowLog()
        {
            for (int i = 0; i < Tables.Count; i++) Tables[i].ShowLog();
        }
        public void AddTable(string name)
        {
            ExcelTable table = new ExcelTable();
            table.TableName = name;
            Tables.Add(table);
        }
    }
}
