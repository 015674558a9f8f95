     using System;
using System.Collections.Generic;

namespace LorbeRel
{
    public enum ExcelTableCellType
    {
        Label, TextField, Enumerator, TextArea
    }

    /// <summary>
    /// One cell addressed by row and column index. Width defaults to 50 and type to TextField.
    /// </summary>
    public class ExcelTableCell
    {
        public int RowIndex;
        public int ColumnIndex;
        public string Value;
        /// <summary>
        /// Starts empty rather than null, so callers can add to it without a check.
        /// </summary>
        public List<string> ValueSelected = new List<string>();
        public float width = 50;
        public ExcelTableCellType Type = ExcelTableCellType.TextField;
        public ExcelTableCell(int row, int column, string value)
        {
            RowIndex = row;
            ColumnIndex = column;
            Value = value;
        }
    }

    /// <summary>
    /// One named sheet of a workbook: its cells in the order they were added.
    /// </summary>
    public class ExcelTable
    {
        public string TableName { get; set; }
        public List<ExcelTableCell> Cells = new List<ExcelTableCell>();

        /// <summary>
        /// Writes the table name, then one line per cell: "[row,column] value".
        /// </summary>
        public void ShowLog()
        {
            var log = new System.Text.StringBuilder(TableName);
            foreach (var cell in Cells)
            {
                log.AppendLine().AppendFormat("[{0},{1}] {2}", cell.RowIndex, cell.ColumnIndex, cell.Value);
            }
            UnityEngine.Debug.Log(log.ToString());
        }
    }
}
