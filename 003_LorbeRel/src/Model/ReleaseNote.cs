/*
 * Keeps a list of release versions, each with typed notes, loads and saves it as JSON, and exports
 * it as CSV through ReleaseNoteExport. SortVersions orders versions newest first by major, minor
 * and build, and both add methods and GetLatestVersion call it so that index 0 is the newest. New
 * versions start unreleased. ValidateStatus marks every version except the one at index 0 as
 * released, and GetLatestVersion reports the newest released one. IsLoaded and VersionIsUpdated
 * are not serialized.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LorbeRel.Model
{
    public class ReleaseNote
    {
        [JsonIgnore]
        public bool IsLoaded;

        public List<ReleaseVersion> Versions = new List<ReleaseVersion>();

        public ReleaseVersion AddReleaseVersion()
        {
            // With no existing versions, the new one keeps the defaults 1.0.0.
            ReleaseVersion ver = new ReleaseVersion();
            if (Versions.Count > 0)
            {
                // Sorting first puts the highest version at index 0, so the new one bumps its
                // build. Example: with 1.2.3 and 1.0.9 present, the new version is 1.2.4.
                SortVersions();
                ver.Major = Versions[0].Major;
                ver.Minor = Versions[0].Minor;
                ver.Build = Versions[0].Build + 1;
            }
            Versions.Add(ver);
            SortVersions();
            return ver;
        }

        public ReleaseVersion CheckAndAddReleaseVersion(int Major, int Minor, int Build)
        {
            // An existing triple returns that same instance, so no duplicate is made. A new one
            // keeps Unreleased true.
            var ver = Versions.FirstOrDefault(v => v.Major == Major && v.Minor == Minor && v.Build == Build);
            if (ver == null)
            {
                var newVersion = new ReleaseVersion();
                newVersion.Major = Major;
                newVersion.Minor = Minor;
                newVersion.Build = Build;
                Versions.Add(newVersion);
                SortVersions();
                return newVersion;
            }
            else
            {
                return ver;
            }
        }

        public void RemoveReleaseVersion(ReleaseVersion ver)
        {
            if (Versions.Contains(ver))
            {
                Versions.Remove(ver);
            }
        }

        public bool IsVersionExist(int major, int minor, int build)
        {
            return Versions.Any(v => major == v.Major && minor == v.Minor && build == v.Build);
        }

        public bool IsVersionExist(int major, int minor, int build, ReleaseVersion currentVersion)
        {
            // Skips currentVersion itself, so a version being edited is not reported as clashing
            // with its own numbers.
            return Versions.Any(v => v != currentVersion && major == v.Major && minor == v.Minor && build == v.Build);
        }

        public string GetLatestVersion()
        {
            SortVersions();
            // Skips unreleased versions. When none is released, the result is 1.0.0.
            var releaseVersion = Versions.FirstOrDefault(v => !v.Unreleased);
            return !object.ReferenceEquals(releaseVersion, null) ? releaseVersion.Version : "1.0.0";
        }

        public void SortVersions()
        {
            // Compares major, then minor, then build. CompareValue returns -1 when the first value
            // is larger, which puts higher versions first. Example: 2.0.0 precedes 1.9.9, and
            // 1.10.0 precedes 1.9.0 because numbers are compared, not strings.
            Versions.Sort(delegate (ReleaseVersion v1, ReleaseVersion v2) { return (CompareValue(v1.Major, v2.Major) == 0) ? (CompareValue(v1.Minor, v2.Minor) == 0 ? CompareValue(v1.Build, v2.Build) : CompareValue(v1.Minor, v2.Minor)) : CompareValue(v1.Major, v2.Major); });
        }

        public void ValidateStatus()
        {
            if (Versions.Count > 0)
            {
                // Starts at 1, so index 0 keeps its status. That entry is the newest only if the
                // list was sorted beforehand.
                for (int i = 1; i < Versions.Count; i++)
                {
                    Versions[i].Unreleased = false;
                }
            }
        }

        private int CompareValue(int a, int b, bool acc = false)
        {
            if (a > b) return -1;
            if (a < b) return 1;
            return 0;
        }

        public void Save(string savePath, string exportPath)
        {
            // JSON is written only when savePath passes the check, but the CSV export runs either
            // way.
            if (!QuickMethods.IsNullOrEmpty(savePath))
            {
                File.WriteAllText(savePath, Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented));
            }
            ReleaseNoteExport exporter = new ReleaseNoteExport();
            exporter.SaveCSV(exportPath, this);
        }

        public static ReleaseNote LoadData(string jsonData)
        {
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<ReleaseNote>(jsonData);
            // IsLoaded is excluded from JSON, so it is set here after deserializing. Loaded
            // versions keep the file's order until a sorting method runs.
            data.IsLoaded = true;
            return data; 
        }

        public static ReleaseNote LoadDataFromPath(string path)
        {
            ReleaseNote data = Newtonsoft.Json.JsonConvert.DeserializeObject<ReleaseNote>(File.ReadAllText(path));
            data.IsLoaded = true;
            return data;
        }
    }

    public class ReleaseVersion
    {
        private int _major = 1;
        private int _minor;
        private int _build;

        [JsonIgnore]
        public bool VersionIsUpdated;

        public bool Unreleased { get; set; } = true;

        public int Major
        {
            get
            {
                return _major;
            }
            set
            {
                // Deserialization goes through these setters, so a loaded version whose numbers
                // differ from 1.0.0 comes back with VersionIsUpdated already true. Nothing shown
                // clears the flag.
                if (_major != value)
                {
                    _major = value;
                    VersionIsUpdated = true;
                }
            }
        }

        public int Minor
        {
            get
            {
                return _minor;
            }
            set
            {
                if (_minor != value)
                {
                    _minor = value;
                    VersionIsUpdated = true;
                }
            }
        }

        public int Build
        {
            get
            {
                return _build;
            }
            set
            {
                if (_build != value)
                {
                    _build = value;
                    VersionIsUpdated = true;
                }
            }
        }

        [JsonIgnore]
        public string Version
        {
            get
            {
                // The same major.minor.build text is written by the CSV export for each version
                // row.
                return String.Format("{0}.{1}.{2}", Major, Minor, Build);
            }
        }

        public List<ReleaseNoteElement> Notes = new List<ReleaseNoteElement>();

        public void RemoveNote(ReleaseNoteElement note)
        {
            if (Notes.Contains(note))
            {
                Notes.Remove(note);
            }
        }
    }

    public class ReleaseNoteElement
    {
        public string Message;
        /// <summary>
        /// Stored in JSON by enum name rather than by number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ReleaseType Type = ReleaseType.Added;

        public ReleaseNoteElement Clone()
        {
            // Copies both fields, Message and Type, into a new instance.
            return new ReleaseNoteElement() { Message = this.Message, Type = this.Type };
        }

        public void SetData(ReleaseNoteElement data)
        {
            this.Message = data.Message;
            this.Type = data.Type;
        }
    }
}
