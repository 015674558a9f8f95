/*
 * Exercises localization end to end. Each test writes language data and images into the media
 * asset folder of an app media, attaches LocalizedText and LocalizedImage components to scene
 * objects, loads the data through LocalizationManager and checks that switching language updates
 * them. The first test builds a SQLite Language table and a LanguagePanelController wired to a
 * toggle template, then drives it with simulated pointer clicks, including while
 * MMScheduleDataManager reports the app in use. The second test loads a Language.json instead and
 * checks the fallbacks for a missing key, a null image value and a missing image file.
 */
using System;
using System.IO;
using System.Linq;
using LorbeRel;
using LorbeRel.Video;
using SQLite4Unity3d;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 10: an app's languages (here its SQLite database) give the language panel one toggle each;
    // a click switches the language, and LocalizedText, LocalizedImage and LocalizedValue follow.
    public class LanguageTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own data path from TestMods, which Dispose hands back to
        /// TestMods.Cleanup.
        /// </summary>
        readonly string _dataPath = TestMods.NewDataPath();

        /// <summary>
        /// Undoes the static state the tests set, so later tests start with no media and no data
        /// manager; AppInUse is cleared too, in case an assertion failed while it was on.
        /// </summary>
        public void Dispose()
        {
            LorbeRel.MagicMirror.Main.DataManager = null;
            MMScheduleDataManager.Instance.AppInUse = false;
            MMApplication.Instance.MediaId = null;
            MMApplication.Instance.MediaIsApp = false;
            TestMods.Cleanup(_dataPath);
        }

        /// <summary>
        /// Writes a blank PNG of the given width and a height of 2; the banners are told apart only
        /// by width: 4 for English, 6 for French.
        /// </summary>
        static void Image(string path, int width)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new Texture2D(width, 2).EncodeToPNG());
        }

        /// <summary>
        /// The false argument parents without keeping world position, so the child sits in its
        /// parent's local UI space; a null parent leaves it at the scene root.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent) go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Sends a pointer click through the event system, so the Toggle handles it as it would a
        /// touch instead of isOn being set directly.
        /// </summary>
        static void Click(Toggle toggle)
        {
            ExecuteEvents.Execute(toggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }

        [Fact]
        public void LanguagePanelSwitchesLocalizedTextImageAndValue()
        {
            var app = MMApplication.Instance;
            // Set before MediaAssetPath and GetGraphics are read; every file the test writes goes
            // where these report for this media.
            app.MediaId = "m1";
            app.MediaIsApp = true;
            var folder = app.MediaAssetPath;
            Directory.CreateDirectory(folder);
            // One row per key and one column per language code; the panel is expected to list en
            // and fr, in that order, as its toggle keys.
            using (var db = new SQLiteConnection(folder + "database.db", SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false))
            {
                db.Execute("CREATE TABLE Language (Key TEXT, en TEXT, fr TEXT)");
                db.Execute("INSERT INTO Language VALUES (?, ?, ?)", "title", "Welcome", "Bienvenue");
                db.Execute("INSERT INTO Language VALUES (?, ?, ?)", "banner", "banner_en.png", "banner_fr.png");
            }
            Image(folder + "banner_en.png", 4);
            Image(folder + "banner_fr.png", 6);
            // One flag icon per language under lang_<code>.png; the fr toggle's icon path is
            // checked against it below.
            foreach (var code in new[] { "en", "fr" }) Image(app.GetGraphics("lang_" + code + ".png"), 2);
            LorbeRel.MagicMirror.Main.DataManager = MMScheduleDataManager.Instance;

            // The scene's language panel: a toggle template (normal and selected icon) in a group.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var panelObject = Child(null, "LanguagePanel");
            // Inactive while its fields are wired: a component added to an inactive object gets
            // Awake only on activation, so the panel starts with MainGroup and TemplateButton
            // already set.
            panelObject.SetActive(false);
            var panel = panelObject.AddComponent<LanguagePanelController>();
            panel.MainGroup = Child(panelObject, "MainGroup").transform;
            var template = Child(panel.MainGroup.gameObject, "LanguageButton").AddComponent<Toggle>();
            // The ToggleGroup makes the toggles exclusive, which is why selecting fr turns en off.
            template.group = panel.MainGroup.gameObject.AddComponent<ToggleGroup>();
            template.targetGraphic = Child(template.gameObject, "Icon").AddComponent<MediaPlayerGUI>();
            template.graphic = Child(template.gameObject, "SelectedIcon").AddComponent<MediaPlayerGUI>();
            panel.TemplateButton = template.gameObject;
            panelObject.SetActive(true);
            var title = Child(null, "Title").AddComponent<Text>();
            title.gameObject.AddComponent<LocalizedText>().Key = "title";
            var banner = Child(null, "Banner").AddComponent<RawImage>();
            banner.gameObject.AddComponent<LocalizedImage>().Key = "banner";
            // One frame runs the start-up of the panel and the localized components before any
            // data is loaded.
            PlayerLoop.Frame(0.02f);

            // No language is chosen here, yet the checks expect en selected, its toggle on, the
            // English title and the 4-pixel banner.
            LocalizationManager.Instance.LoadLocalizedData(folder + "database.db");
            // Created after loading and read again after each switch, showing it follows the
            // current language; it is disposed at the end.
            var value = new LocalizedValue("title", "-");
            Assert.Equal(new[] { "en", "fr" }, panel.LanguageButtons.Keys);
            Assert.True(panel.LanguageButtons["en"].isOn);
            Assert.Equal("Welcome", title.text);
            Assert.Equal(4, banner.texture.width);
            Assert.Equal(app.GetGraphics("lang_fr.png"), ((MediaPlayerGUI)panel.LanguageButtons["fr"].targetGraphic).MediaPath);

            // Clicking fr changes LanguageCode, turns en off through the group and updates the
            // text, the banner (now 6 wide) and the LocalizedValue.
            Click(panel.LanguageButtons["fr"]);
            Assert.Equal("fr", LocalizationManager.Instance.LanguageCode);
            Assert.False(panel.LanguageButtons["en"].isOn);
            Assert.Equal("Bienvenue", title.text);
            Assert.Equal(6, banner.texture.width);
            Assert.Equal("Bienvenue", value.Value);

            // While the kiosk's app is in use the panel fades out and takes no clicks.
            MMScheduleDataManager.Instance.AppInUse = true;
            // 30 frames of 0.05 s give the panel 1.5 simulated seconds to fade its CanvasGroup to
            // 0; the click that follows must leave the French title.
            PlayerLoop.Frames(30, 0.05f);
            Assert.Equal(0f, panelObject.GetComponent<CanvasGroup>().alpha);
            Click(panel.LanguageButtons["en"]);
            Assert.Equal("Bienvenue", title.text);
            MMScheduleDataManager.Instance.AppInUse = false;
            // After the same time with the app no longer in use, the panel takes clicks again and
            // en restores the English title and value.
            PlayerLoop.Frames(30, 0.05f);
            Click(panel.LanguageButtons["en"]);
            Assert.Equal("Welcome", title.text);
            Assert.Equal("Welcome", value.Value);
            value.Dispose();
        }

        [Fact]
        public void LanguageJsonAndTheFallbacksOfTextAndImage()
        {
            var app = MMApplication.Instance;
            app.MediaId = "m1";
            app.MediaIsApp = true;
            var folder = app.MediaAssetPath;
            // Only the French banner exists; the ja entry names a file that is never written.
            Image(folder + "banner_fr.png", 6);
            // The languages in file order are fr, de and ja; de has no title and a padded null for
            // its banner, and ja's banner names a missing file.
            File.WriteAllText(folder + "Language.json", "{\"Languages\":[" +
                "{\"Code\":\"fr\",\"Items\":{\"title\":\"Bonjour\",\"banner\":\"banner_fr.png\"}}," +
                "{\"Code\":\"de\",\"Items\":{\"banner\":\" null \"}}," +
                "{\"Code\":\"ja\",\"Items\":{\"banner\":\"missing.png\"}}]}");
            var title = Child(null, "Title").AddComponent<Text>();
            title.text = "Title";
            title.gameObject.AddComponent<LocalizedText>().Key = "title";
            var banner = Child(null, "Banner").AddComponent<RawImage>();
            // The texture set in the scene before localization; it is kept so the missing-file
            // case can check that this same object comes back.
            var designed = banner.texture = new Texture2D(3, 2);
            banner.gameObject.AddComponent<LocalizedImage>().Key = "banner";
            PlayerLoop.Frame(0.02f);

            // Without English the first language is chosen.
            LocalizationManager.Instance.LoadLocalizedData(folder + "Language.json");
            Assert.Equal("fr", LocalizationManager.Instance.LanguageCode);
            Assert.Equal("Bonjour", title.text);
            Assert.Equal(6, banner.texture.width);
            // A missing key gives the scene's text; "Null" clears the image, a missing file restores it.
            LocalizationManager.Instance.ChangeLanguage("de");
            Assert.Equal("Title", title.text);
            Assert.Null(banner.texture);
            LocalizationManager.Instance.ChangeLanguage("ja");
            Assert.Same(designed, banner.texture);
            // The current language is now ja, which has no title key, so the {key:default} string
            // yields its default Hi.
            Assert.Equal("Hi", LocalizedValue.CreateLocalizedValue("{title:Hi}").Value);
        }
    }
}
