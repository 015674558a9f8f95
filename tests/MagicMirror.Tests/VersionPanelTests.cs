using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 22: the version panels show the running app mod's and the core's versions and release
    // notes.
    public class VersionPanelTests : IDisposable
    {
        readonly string _data;

        public VersionPanelTests()
        {
            _data = TestMods.NewDataPath();
        }

        public void Dispose()
        {
            TestMods.Cleanup(_data);
        }

        static T Child<T>(GameObject parent, string name, string text = null) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            var c = go.AddComponent<T>();
            if (text != null) (c as Text).text = text;
            return c;
        }

        // A version panel as the scene holds it: its provider, texts and buttons wired before it wakes.
        static VersionDisplay Panel<TProvider>(string title) where TProvider : AbstractVersionProvider
        {
            var go = new GameObject(typeof(TProvider).Name);
            go.SetActive(false);
            go.AddComponent<TProvider>().Title = title;
            var panel = go.AddComponent<VersionDisplay>();
            panel.MainText = Child<Text>(go, "Main");
            panel.CurVersionText = Child<Text>(go, "Version");
            panel.CurVersionNote = Child<Text>(go, "Note");
            panel.NextButton = Child<Button>(go, "Next");
            panel.PrevButton = Child<Button>(go, "Prev");
            go.SetActive(true);
            return panel;
        }

        [Fact]
        public void PanelsShowTheAppAndCoreVersionsAndNotes()
        {
            TestMods.WriteApp(_data);
            Directory.CreateDirectory(Path.Combine(_data, "Resources"));
            File.WriteAllText(Path.Combine(_data, "Resources", "ReleaseNote.json"),
                "{\"Versions\":[{\"Major\":1,\"Minor\":0,\"Build\":3,\"Notes\":[{\"Message\":\"Kiosk\",\"Type\":\"New\"}]}]}");
            var mmm = TestMods.StartScene();
            Assert.True(TestMods.LoadApp(mmm, TestMods.AppMedia("m1")));

            var app = Panel<AppVersionProvider>("");
            var core = Panel<CoreVersionProvider>("Core");
            var controller = new GameObject("Versions").AddComponent<VersioningDisplayController>();
            PlayerLoop.Frame(0.02f);
            Assert.False(app.gameObject.activeSelf);
            controller.Toggle();
            PlayerLoop.Frame(0.02f);

            Assert.Equal("Foo 1.2.0 (Mod 2.0)  ", app.MainText.text);
            Assert.Equal("1.2.0", app.CurVersionText.text);
            Assert.Equal("<b>Added</b>: Photo frames" + Environment.NewLine, app.CurVersionNote.text);
            Assert.True(app.NextButton.interactable);
            app.NextButton.onClick.Invoke();
            PlayerLoop.Frame(0.02f);
            Assert.Equal("1.1.0", app.CurVersionText.text);
            Assert.False(app.NextButton.interactable);
            Assert.True(app.PrevButton.interactable);

            Assert.Equal("Core " + Application.version + " (Mod 2.0)  SDK 2019.4", core.MainText.text);
            Assert.Equal("1.0.3 (Unreleased)", core.CurVersionText.text);

            // The reader panel: "label:" texts get the values, the notes are listed in full.
            var go = new GameObject("VersionReader");
            go.SetActive(false);
            var reader = go.AddComponent<VersionReader>();
            reader.AppModName = Child<Text>(go, "Name", "Name:");
            reader.AppVersion = Child<Text>(go, "AppVersion", "Version:");
            reader.AppModVersion = Child<Text>(go, "AppMod", "Mod:");
            reader.CoreBuildVersion = Child<Text>(go, "Core", "Core: 0.9");
            reader.CoreModVersion = Child<Text>(go, "UMod", "uMod:");
            reader.ReleaseNoteText = Child<Text>(go, "Notes");
            reader.VersionPanel = Child<CanvasGroup>(go, "Panel").gameObject;
            go.SetActive(true);
            reader.StartCoroutine(reader.ReadDisplayVersion(ModManager.Instance.MainHost));
            PlayerLoop.Frames(2, 0.02f);
            Assert.Equal("Name: Foo", reader.AppModName.text);
            Assert.Equal("Version: 1.2.0", reader.AppVersion.text);
            Assert.Equal("Core: " + Application.version, reader.CoreBuildVersion.text);
            Assert.Equal("uMod: 2.0", reader.CoreModVersion.text);
            var nl = Environment.NewLine;
            Assert.Equal("1.2.0" + nl + "Added: Photo frames" + nl + "1.1.0" + nl + "Fixed: Timeout" + nl, reader.ReleaseNoteText.text);
        }
    }
}
