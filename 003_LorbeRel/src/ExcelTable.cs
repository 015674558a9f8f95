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
}
