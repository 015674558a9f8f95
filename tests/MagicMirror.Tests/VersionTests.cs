/*
 * Loads the test release note and adds a new release version holding a note whose message contains
 * quotes and a comma. It saves the note as JSON and CSV, then reloads the JSON to check version
 * order, the unreleased flag and the latest version. It also checks the exact CSV lines. One
 * ReleaseNoteExport is then run twice for each format to show that the output does not build up.
 * Each test gets its own data path, which Dispose deletes.
 */
using System;
using System.IO;
using LorbeRel.Model;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 22: ReleaseNote saves its JSON and exports the CSV (the panels: VersionPanelTests).
    public class VersionTests : IDisposable
    {
        readonly string _data;

        public VersionTests()
        {
            _data = TestMods.NewDataPath();
        }

        public void Dispose()
        {
            TestMods.Cleanup(_data);
        }

        [Fact]
        public void ReleaseNoteSavesJsonAndExportsCsv()
        {
            var note = ReleaseNote.LoadData(TestMods.ReleaseNote);
            // The added version becomes 1.2.1 and goes to the front of Versions.
            var next = note.AddReleaseVersion();
            next.Notes.Add(new ReleaseNoteElement { Message = "Say \"hi\", now", Type = ReleaseType.Fixed });
            string json = Path.Combine(_data, "ReleaseNote.json"), csv = Path.Combine(_data, "ReleaseNote.csv");
            note.Save(json, csv);

            var saved = ReleaseNote.LoadDataFromPath(json);
            Assert.Equal(new[] { "1.2.1", "1.2.0", "1.1.0" }, saved.Versions.ConvertAll(v => v.Version));
            Assert.True(saved.Versions[0].Unreleased);
            // The latest version is 1.2.0, not the newer but unreleased 1.2.1.
            Assert.Equal("1.2.0", saved.GetLatestVersion());
            // Each version is one line, followed by one line per note: the message in quotes with
            // its inner quotes doubled, a comma, then the type. For example, Say "hi", now becomes
            // "Say ""hi"", now",Fixed. The file ends with a newline and one blank line, so
            // splitting it gives two empty strings at the end.
            Assert.Equal(new[] { "1.2.1", "\"Say \"\"hi\"\", now\",Fixed", "1.2.0", "\"Photo frames\",Added", "1.1.0", "\"Timeout\",Fixed", "", "" },
                File.ReadAllText(csv).Split(new[] { Environment.NewLine }, StringSplitOptions.None));

            // One exporter used twice gives the same rows again.
            string text = File.ReadAllText(csv);
            var exporter = new ReleaseNoteExport();
            // Saving twice through one exporter and then exporting to Excel at the same path
            // leaves the file exactly as Save wrote it. The CSV and Excel row lists also end up
            // the same size.
            exporter.SaveCSV(csv, note);
            exporter.SaveCSV(csv, note);
            exporter.SaveExcel(csv, note);
            exporter.SaveExcel(csv, note);
            Assert.Equal(text, File.ReadAllText(csv));
            Assert.Equal(exporter.csvData.Count, exporter.excelData.Count);
        }
    }
}
