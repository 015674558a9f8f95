using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorbeRel;
using LorbeRel.Model;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Jobs 1, 9 and 10 as LorbeRel carries them: the schedule in force from the device JSON, and
    // an app's LayoutInfo and Language CSV files read from its media asset folder.
    public class LorbeRelDataTests : IDisposable
    {
        readonly string _dataPath = Path.Combine(Path.GetTempPath(), "mm-lorbe-" + Guid.NewGuid().ToString("N"));
        readonly string _savedDataPath = Application.dataPath;

        public LorbeRelDataTests()
        {
            PlayerLoop.Reset();
            Directory.CreateDirectory(_dataPath);
            Application.dataPath = _dataPath;
        }

        public void Dispose()
        {
            MMApplication.Instance.MediaId = null;
            MMApplication.Instance.MediaIsApp = false;
            Application.dataPath = _savedDataPath;
            PlayerLoop.Reset();
            Directory.Delete(_dataPath, true);
        }

        static string Day(DateTime d) { return d.ToString("yyyy-MM-dd") + "T00:00:00"; }

        static string Schedule(string id, string type, DateTime start, DateTime end, string from, string to, params DayOfWeek[] days)
        {
            return "{\"Id\":\"" + id + "\",\"OccuranceType\":\"" + type + "\",\"PlaylistId\":\"pl-" + id + "\"," +
                   "\"StartDate\":\"" + Day(start) + "\",\"EndDate\":\"" + Day(end) + "\"," +
                   "\"StartTime\":\"2000-01-01T" + from + "\",\"EndTime\":\"2000-01-01T" + to + "\"," +
                   "\"Days\":[" + string.Join(",", days.Select(d => (int)d)) + "]}";
        }

        [Fact]
        public void DeviceScheduleInForceAndNextStart()
        {
            var today = DateTime.Today;
            var tomorrow = today.AddDays(1).DayOfWeek;
            var json = "{\"Id\":\"dev\",\"PlaylistSchedules\":[" +
                       Schedule("tomorrow", "Weekly", today.AddDays(-7), today.AddDays(30), "00:00:00", "00:00:00", tomorrow) + "," +
                       Schedule("allday", "Weekly", today.AddDays(-7), today.AddDays(30), "00:00:00", "00:00:00") + "," +
                       Schedule("later", "Once", today.AddDays(3), today.AddDays(4), "09:30:00", "18:00:00") + "]}";
            var schedules = JsonConvert.DeserializeObject<MMDevice>(json).PlaylistSchedules;

            // MagicMirrorManager takes the first schedule in force, and the earliest next start.
            Assert.Equal("allday", schedules.First(s => s.IsNow).Id);
            var next = schedules.Where(s => !s.IsNow).OrderBy(s => s.GetNextStartTime()).ToList();
            Assert.Equal(new[] { "tomorrow", "later" }, next.Select(s => s.Id));
            Assert.Equal(today.AddDays(1), next[0].LastestNextStartTime);
            Assert.Equal(today.AddDays(3).AddHours(9.5), next[1].LastestNextStartTime);
        }

        [Fact]
        public void ScheduleRules()
        {
            var today = DateTime.Today;
            var now = DateTime.Now;
            var json = "[" +
                Schedule("ended", "Once", today.AddDays(-5), today.AddDays(-4), "00:00:00", "00:00:00") + "," +
                Schedule("once-now", "Once", today.AddDays(-1), today.AddDays(1), "23:59:59", "00:00:01") + "," +
                Schedule("not-today", "Weekly", today.AddDays(-7), today.AddDays(7), "00:00:00", "00:00:00", today.AddDays(2).DayOfWeek, today.AddDays(3).DayOfWeek) + "," +
                Schedule("over", "Weekly", today.AddDays(-7), today.AddDays(-1), "00:00:00", "00:00:00") + "]";
            var s = JsonConvert.DeserializeObject<List<MMPlaylistSchedule>>(json).ToDictionary(x => x.Id);

            // A finished one-off schedule has no next start (it is not "Next Schedule").
            Assert.False(s["ended"].IsNow);
            Assert.Equal(default(DateTime), s["ended"].GetNextStartTime());
            // A one-off schedule is in force for its whole date range, whatever the hours.
            Assert.True(s["once-now"].IsNow);
            // Weekly days other than today are not in force and start on the first listed day.
            Assert.False(s["not-today"].IsNow);
            Assert.Equal(today.AddDays(2), s["not-today"].GetNextStartTime());
            // A midnight end runs to the end of the end date; past it nothing starts again.
            Assert.Equal(today, s["over"].EndDateTime);
            Assert.False(s["over"].IsNow);
            Assert.Equal(default(DateTime), s["over"].GetNextStartTime());
        }

        // MagicMirrorManager's pair: the playlist's media by index drive the media by id, whose
        // changes end and start the play logs under the selector's SessionId.
        [Fact]
        public void MediaSelectorsRaiseChangesWithANewSessionEach()
        {
            var media = new MediaSelectorPair();
            var s0 = media.Medias.SessionId;
            media.Playlist.UpdateListData(new List<MMPlaylistMedia> { new MMPlaylistMedia("a"), new MMPlaylistMedia("b") });
            var s1 = media.Medias.SessionId;
            media.Playlist.Next();
            var s2 = media.Medias.SessionId;
            media.Playlist++;
            var s3 = media.Medias.SessionId;
            // The media already shown is not selected again.
            media.Medias.Key = "a";
            media.Medias.Key = null;

            Assert.Equal(new[] { "-:a " + s0, "a", "a:b " + s1, "b", "b:a " + s2, "a", "a:- " + s3, "-" }, media.Log);
            Assert.Equal(5, new[] { s0, s1, s2, s3, media.Medias.SessionId }.Distinct().Count());
        }

        class MediaSelectorPair
        {
            public readonly List<string> Log = new List<string>();
            public ListDataSelector<MMPlaylistMedia> Playlist;
            public readonly ListDataSelector<string, MMMedia> Medias;

            public MediaSelectorPair()
            {
                Playlist = new ListDataSelector<MMPlaylistMedia>(null, pm => Medias.Key = pm.Id);
                Medias = new ListDataSelector<string, MMMedia>(null, m => m.Id) { NotAllowNullData = false, AllowSameDataChanging = false };
                Medias.OnDataChanging.AddListener((from, to) => Log.Add((from?.Id ?? "-") + ":" + (to?.Id ?? "-") + " " + Medias.SessionId));
                Medias.OnDataChanged.AddListener(m => Log.Add(m?.Id ?? "-"));
                Medias.UpdateListData(new List<MMMedia> { new MMMedia { Id = "a" }, new MMMedia { Id = "b" } });
            }
        }

        [Fact]
        public void SelectorRules()
        {
            // By default the same data selected again is a change with a new session; clearing
            // to null is silent.
            var index = new ListDataSelector<MMMedia>(new List<MMMedia> { new MMMedia { Id = "x" }, new MMMedia { Id = "y" }, new MMMedia { Id = "z" } });
            var changed = new List<string>();
            index.OnDataChanged.AddListener(m => changed.Add(m.Id));
            var session = index.SessionId;
            index.Index = 0;
            Assert.NotEqual(session, index.SessionId);
            index.RemoveCurrentData();
            Assert.Null(index.Data);
            // Looping wraps both ways; without it the index stops at the ends.
            index.Index = -1;
            index--;
            index.Index = 4;
            index.AllowLooping = false;
            index.Index = 7;
            index.Index = -3;
            Assert.Equal(new[] { "x", "z", "y", "y", "z", "x" }, changed);
            Assert.True(index.GotoIndex(m => m.Id == "y"));
            Assert.False(index.GotoIndex(m => m.Id == "w"));
            Assert.Equal(1, index.Index);
            // An empty list or Clear leaves nothing selected, and the arrows after Clear select nothing.
            var once = new ListDataSelector<MMMedia>(new List<MMMedia> { new MMMedia { Id = "x" } }) { AllowSameDataChanging = false };
            once.UpdateListData(new List<MMMedia>());
            Assert.Null(once.Data);
            once.UpdateListData(new List<MMMedia> { new MMMedia { Id = "x" } });
            once.Clear();
            Assert.Null(once.Data);
            once.Next();
            once.AllowLooping = false;
            once.UpdateListData(new List<MMMedia>());
            Assert.Null(once.Data);

            // By key: an unknown key clears the selection; new data is re-read by ResetCurrentData.
            var pair = new MediaSelectorPair();
            pair.Medias.Key = "b";
            pair.Medias.Key = "nothing";
            Assert.Null(pair.Medias.Data);
            pair.Medias.Key = "b";
            var fresh = new MMMedia { Id = "b", Name = "new" };
            pair.Medias.UpdateListData(new List<MMMedia> { fresh });
            Assert.Equal("b", pair.Medias.Key);
            pair.Medias.ResetCurrentData();
            Assert.Same(fresh, pair.Medias.Data);
            pair.Medias.SetSelectedData(fresh);
            Assert.Equal(new[] { "-:b", "b:-", "-:b", "b:b" }, pair.Log.Where(l => l.Contains(" ")).Select(l => l.Split(' ')[0]));
            // A key gone from the new data is no longer selected.
            pair.Medias.UpdateListData(new List<MMMedia>());
            pair.Medias.ResetCurrentData();
            Assert.Null(pair.Medias.Data);
        }

        string MediaFolder()
        {
            var app = MMApplication.Instance;
            app.MediaId = "m1";
            app.MediaIsApp = true;
            var folder = app.MediaAssetPath;
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void LayoutInfoCsvLoadsIntoLayouts()
        {
            var folder = MediaFolder();
            File.WriteAllText(folder + "LayoutInfo.csv",
                "PageId,Template,DisplayName,IconPath,Image1,Text1,Link1\n" +
                "p1,Info,,icon.png,a.png,\"Welcome, guest\",App:m2\n" +
                "p2,Gallery,Our Gallery,,,,\n");

            var layouts = DorvaRoInterop.Instance.LayoutManager;
            var infos = layouts.LoadLayoutInfos(folder + "LayoutInfo.csv");

            Assert.Equal(new[] { "p1", "p2" }, infos.Select(i => i.Id));
            var p1 = layouts.GetLayoutInfoById("p1");
            Assert.Equal("Info", p1.DisplayName);
            Assert.Equal("Our Gallery", layouts.GetLayoutInfoById("p2").DisplayName);
            Assert.Equal("Welcome, guest", p1.GetString("Text1"));
            Assert.Equal("App:m2", p1.GetLink(1));
            Assert.Equal(Path.Combine(folder, "a.png"), p1.GetImageWithPath(1));
            Assert.Equal(new[] { p1 }, layouts.GetLayoutInfoWithIcon());
        }

        [Fact]
        public void LayoutInfoFromJson()
        {
            // A null entry counts as empty; the keys of read-only properties (Id, Type) leave the
            // settable LayoutAssetPath filled.
            var info = JsonConvert.DeserializeObject<MMLayoutInfo>("{\"PageId\":null,\"Id\":\"p3\",\"Type\":\"Info\",\"Image1\":null,\"LayoutAssetPath\":\"/assets\"}");
            Assert.Equal("p3", info.Id);
            Assert.False(info.HasImage(1));
            Assert.Equal("/assets", info.LayoutAssetPath);
        }

        [Fact]
        public void LanguageCsvLoadsAndSwitches()
        {
            var folder = MediaFolder();
            File.WriteAllText(folder + "Language.csv",
                "Key,fr,en\n" +
                "title,\"Bonjour, le \"\"monde\"\"\",\"Hello, world\"\n" +
                "body,\"ligne 1\nligne 2\",Text\n");

            var localization = LocalizationManager.Instance;
            var changes = new List<Dictionary<string, LocalizationData>>();
            localization.OnLocalizationDataChanged.AddListener(changes.Add);
            localization.LoadLocalizedData(Directory.GetFiles(folder, "Language.*").First());

            Assert.Equal(new[] { "fr", "en" }, localization.LanguageDic.Keys);
            Assert.Single(changes);
            Assert.Equal("en", localization.LanguageCode);
            Assert.Equal("Hello, world", localization.GetLocalizedValue("title"));
            Assert.Equal("Hi", localization.SerializeText("{greeting:Hi}"));
            localization.ChangeLanguage("FR");
            Assert.Equal("Bonjour, le \"monde\"", localization.SerializeText("{title}"));
            Assert.Equal("ligne 1\nligne 2", localization.GetLocalizedValue("BODY", "x"));
        }

        [Fact]
        public void LanguageCsvRules()
        {
            var localization = LocalizationManager.Instance;
            var path = Path.Combine(_dataPath, "Language.txt");

            // Any extension but .db and .json is read as CSV; header names ignore case; a single
            // row is a table; a short row leaves its last columns empty.
            File.WriteAllText(path, "\uFEFFKEY,EN,zh-Hant\nok,OK,好\n");
            localization.LoadLocalizedData(path);
            Assert.Equal("OK", localization.GetLocalizedValue("ok"));
            File.WriteAllText(path, "Key,en,zh-Hant\nok,OK\nyes,Yes,是\n");
            localization.LoadLocalizedData(path);
            localization.ChangeLanguage("zh-hant");
            Assert.Equal("", localization.GetLocalizedValue("ok", "none"));
            Assert.Equal("是", localization.GetLocalizedValue("yes"));

            // No English: the first language is chosen. A missing file or a table without a Key
            // column loads no language, and every lookup gives its default.
            File.WriteAllText(path, "Key,ja\nok,はい\n");
            localization.LoadLocalizedData(path);
            Assert.Equal("ja", localization.LanguageCode);
            localization.LoadLocalizedData(Path.Combine(_dataPath, "none.csv"));
            Assert.False(localization.HasData);
            File.WriteAllText(path, "Name,en\nok,OK\n");
            localization.LoadLocalizedData(path);
            Assert.False(localization.HasData);
            Assert.Equal("d", localization.GetLocalizedValue("ok", "d"));

            // A LocalizationManager placed in the scene takes over from the one made on first use.
            var placed = new GameObject("Localization").AddComponent<LocalizationManager>();
            PlayerLoop.Frame(0.02f);
            Assert.False(localization);
            Assert.Same(placed, LocalizationManager.Instance);
        }
    }
}
