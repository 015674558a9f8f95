/*
 * Starts a kiosk with an app mod and a core release note, then opens the version panels with F12
 * followed by V. It checks the text each VersionDisplay shows and pages the app panel to its older
 * version. The same two keys close both panels again. Last, it runs the VersionReader coroutine on
 * the main host and checks the label-and-value texts and the full note list that it fills in.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 22: the version panels show the running app mod's and the core's versions and release
    // notes.
    public class VersionPanelTests
    {
        [Fact]
        public void PanelsShowTheAppAndCoreVersionsAndNotes()
        {
            // The kiosk gets only a Device.json, built by StartedKiosk.AppDevice.
            using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.AppDevice())))
            {
                // The app mod and the core's Resources/ReleaseNote.json are written before Start,
                // so the data path already holds them when the kiosk starts.
                TestMods.WriteApp(kiosk.Store.DataPath);
                Directory.CreateDirectory(Path.Combine(kiosk.Store.DataPath, "Resources"));
                File.WriteAllText(Path.Combine(kiosk.Store.DataPath, "Resources", "ReleaseNote.json"),
                    "{\"Versions\":[{\"Major\":1,\"Minor\":0,\"Build\":3,\"Notes\":[{\"Message\":\"Kiosk\",\"Type\":\"New\"}]}]}");
                kiosk.Start();
                kiosk.Run(1);
                // The true argument lets FindObjectOfType return inactive objects, which matters
                // because the app panel starts hidden.
                var app = UnityEngine.Object.FindObjectOfType<AppVersionProvider>(true).GetComponent<VersionDisplay>();
                var core = UnityEngine.Object.FindObjectOfType<CoreVersionProvider>(true).GetComponent<VersionDisplay>();
                Assert.False(app.gameObject.activeSelf);
                kiosk.Type("key F12");
                kiosk.Type("key V");

                // The main text is the name, the version and "(Mod x)", then two spaces; the core
                // line adds "SDK 2019.4" after those spaces, while the app line ends there.
                Assert.Equal("Foo 1.2.0 (Mod 2.0)  ", app.MainText.text);
                Assert.Equal("1.2.0", app.CurVersionText.text);
                Assert.Equal("<b>Added</b>: Photo frames" + Environment.NewLine, app.CurVersionNote.text);
                // Versions run newest first: the panel opens on 1.2.0, and one Next click moves to
                // 1.1.0. That is the last version, so Next turns off and Prev turns on.
                Assert.True(app.NextButton.interactable);
                kiosk.Type("click NextVersionButton");
                Assert.Equal("1.1.0", app.CurVersionText.text);
                Assert.False(app.NextButton.interactable);
                Assert.True(app.PrevButton.interactable);

                Assert.Equal("Core " + Application.version + " (Mod 2.0)  SDK 2019.4", core.MainText.text);
                // The core note file holds only 1.0.3, and the panel shows it with "(Unreleased)".
                Assert.Equal("1.0.3 (Unreleased)", core.CurVersionText.text);
                kiosk.Type("key F12");
                kiosk.Type("key V");
                Assert.False(app.gameObject.activeSelf || core.gameObject.activeSelf);

                // The reader panel: "label:" texts keep their label and get the new value; the notes are
                // listed in full.
                var reader = VersionReader.Instance;
                // The text is preset to "Bar" so the check below shows that the part before the
                // colon is kept and only the value is replaced.
                reader.AppModName.text = "Name: Bar";
                reader.StartCoroutine(reader.ReadDisplayVersion(ModManager.Instance.MainHost));
                // Two frames of 0.02 s let the coroutine finish.
                PlayerLoop.Frames(2, 0.02f);
                Assert.Equal("Name: Foo", reader.AppModName.text);
                // Values go after the label's colon with a leading space.
                Assert.Equal(" 1.2.0", reader.AppVersion.text);
                Assert.Equal(" " + Application.version, reader.CoreBuildVersion.text);
                Assert.Equal(" 2.0", reader.CoreModVersion.text);
                var nl = Environment.NewLine;
                // Unlike the display's bold tag, the reader writes "Type: Message" lines under
                // each version, across all versions.
                Assert.Equal("1.2.0" + nl + "Added: Photo frames" + nl + "1.1.0" + nl + "Fixed: Timeout" + nl, reader.ReleaseNoteText.text);
            }
        }
    }
}
