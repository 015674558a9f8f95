/*
 * Turns a ReleaseNote into rows: a single-cell row with each version's number, followed by one row
 * per note holding the quoted message and the type name. SaveCSV joins these rows with commas and
 * writes them to a file. SaveExcel only builds the rows in excelData and writes nothing.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LorbeRel.Model
{
    /// <summary>
    /// csvData and excelData hold the rows of the last call.
    /// </summary>
    public class ReleaseNoteExport
    {
        private string[] temp;
        public List<string[]> csvData = new List<string[]>();
        public List<string[]> excelData = new List<string[]>();

        public void SaveCSV(string path, ReleaseNote data)
        {
            csvData.Clear();
            foreach(ReleaseVersion version in data.Versions)
            {
                temp = new string[1];
                temp[0] = version.Major + "." + version.Minor + "." + version.Build;
                csvData.Add(temp);
                temp = new string[2];
                foreach(ReleaseNoteElement note in version.Notes)
                {
                    // Doubling inner quotes and wrapping the whole message in quotes keeps commas
                    // and quotes inside one CSV field. Example: say "hi", ok becomes "say ""hi"",
                    // ok". A null message becomes an empty quoted field.
                    temp[0] = string.Format("\"{0}\"", (note.Message ?? string.Empty).Replace("\"", "\"\""));
                    temp[1] = note.Type.ToString();
                    csvData.Add(temp);
                    // A fresh array per row is needed because csvData keeps references. Reusing
                    // temp would make every note row show the last note.
                    temp = new string[2];
                }
            }
            string[][] output = new string[csvData.Count][];

            for (int i = 0; i < output.Length; i++)
            {
                output[i] = csvData[i];
            }

            string del = ",";

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            for (int index = 0; index < output.Length; index++)
                sb.AppendLine(string.Join(del, output[index]));

            // CreateText replaces any existing file. WriteLine after the final AppendLine leaves
            // an extra blank line at the end.
            StreamWriter outStream = System.IO.File.CreateText(path);
            outStream.WriteLine(sb);
            outStream.Close();
        }

        public void SaveExcel(string path, ReleaseNote data)
        {
            excelData.Clear();
            foreach (ReleaseVersion version in data.Versions)
            {
                temp = new string[1];
                temp[0] = version.Major + "." + version.Minor + "." + version.Build;
                excelData.Add(temp);
                temp = new string[2];
                foreach (ReleaseNoteElement note in version.Notes)
                {
                    // Unlike SaveCSV, inner quotes are not doubled here, and a null message gives
                    // an empty pair of quotes.
                    temp[0] = string.Format("\"{0}\"", note.Message);
                    temp[1] = note.Type.ToString();
                    excelData.Add(temp);
                    temp = new string[2];
                }
            }
        }
    }
}
