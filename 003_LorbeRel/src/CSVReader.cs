using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LorbeRel
{
    /// <summary>
    /// Reads a CSV file whose first line names the columns. Quoted fields may hold commas, line
    /// breaks and doubled quotes ("").
    /// </summary>
    public static class CSVReader
    {
        /// <summary>
        /// One T per data line, keyed by the column names (the header line itself is not a row).
        /// A short line gets "" for its missing columns; blank lines are skipped. A missing file
        /// gives an empty list.
        /// </summary>
        public static List<T> ReadPath<T>(string path) where T : Dictionary<string, object>, new()
        {
            var result = new List<T>();
            if (!QuickMethods.FileExist(path)) return result;

            var lines = Parse(File.ReadAllText(path, Encoding.UTF8));
            if (lines.Count == 0) return result;

            var headers = lines[0];
            for (int i = 1; i < lines.Count; i++)
            {
                var cells = lines[i];
                if (cells.Count == 1 && cells[0].Length == 0) continue;
                var row = new T();
                for (int c = 0; c < headers.Count; c++)
                {
                    var header = headers[c].Trim();
                    if (header.Length == 0) continue;
                    row[header] = c < cells.Count ? cells[c] : "";
                }
                result.Add(row);
            }
            return result;
        }

        static List<List<string>> Parse(string text)
        {
            var lines = new List<List<string>>();
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                        else quoted = false;
                    }
                    else cell.Append(ch);
                }
                else if (ch == '"') quoted = true;
                else if (ch == ',') { cells.Add(cell.ToString()); cell.Length = 0; }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    cells.Add(cell.ToString()); cell.Length = 0;
                    lines.Add(cells);
                    cells = new List<string>();
                }
                else cell.Append(ch);
            }
            if (cell.Length > 0 || cells.Count > 0)
            {
                cells.Add(cell.ToString());
                lines.Add(cells);
            }
            return lines;
        }
    }
}
