using System.IO;
using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// The kiosk's folders, all under Application.dataPath:
    /// Json/ (device and media JSON), Database/, Temp/ and Temp/Media/ (captured media),
    /// MediaAsset/media_{id}/ (a media's assets: layouts, languages, icons, App/, Particles/),
    /// Graphics/, Mods/{name}/{name}.umod, CustomMods/, AssetBundles/, CustomBundles/,
    /// CustomSkinning/, CustomAudio/, Apps/ and Logs/.
    /// The media-dependent paths follow MediaId, MediaIsApp and NewPath, which the program sets when
    /// the media changes.
    /// </summary>
    public class MMApplication : IMMApplication
    {
        static MMApplication _instance;
        public static MMApplication Instance
        {
            get { return _instance ?? (_instance = new MMApplication()); }
        }

        /// <summary>
        /// The folder the application's own folders live in (the data folder); LoggerTool's
        /// Logs folder and the Apps folder sit in it.
        /// </summary>
        public static string DEFAULT_APPASSET_DIRNAME
        {
            get { return Application.dataPath; }
        }

        /// <summary>
        /// The .umod file of a shared mod: Mods/{name}/{name}.umod, as a full path.
        /// </summary>
        public static string GetModAssetPath(string modName)
        {
            return Path.GetFullPath(Path.Combine(Path.Combine(Instance.ModAssetDir, modName), modName + ".umod"));
        }

        /// <summary>
        /// The folder holding every media's asset folder.
        /// </summary>
        public string _mediaAssetPath { get { return Path.Combine(DEFAULT_APPASSET_DIRNAME, "MediaAsset"); } }

        public string MediaId { get; set; }
        public bool MediaIsApp { get; set; }
        public bool NewPath { get; set; } = true;
        public bool IsCustomApp { get; set; }

        public string MMBaseDir { get { return DEFAULT_APPASSET_DIRNAME; } }

        /// <summary>
        /// The current app media's asset folder, or the base folder when no app media is running.
        /// </summary>
        public string AppAssetPath
        {
            get { return MediaIsApp && !MediaId.IsNullOrEmpty() ? GetAsssetPath(MediaId, NewPath) : MMBaseDir; }
        }

        /// <summary>
        /// The current media's asset folder, ending with a separator so a file name can be
        /// appended.
        /// </summary>
        public string MediaAssetPath
        {
            get
            {
                var path = MediaId.IsNullOrEmpty() ? _mediaAssetPath : GetAsssetPath(MediaId, NewPath);
                return path.TrimEnd('/', '\\') + "/";
            }
        }

        /// <summary>
        /// The Json folder; while an app media runs, its own file Json/Media_{id}.json.
        /// </summary>
        public string JsonPath
        {
            get
            {
                var dir = Path.Combine(MMBaseDir, "Json");
                return MediaIsApp && !MediaId.IsNullOrEmpty() ? Path.Combine(dir, string.Format("Media_{0}.json", MediaId)) : dir;
            }
        }

        /// <summary>
        /// Created when first asked for, since the database file is opened in it.
        /// </summary>
        public string DatabasePath
        {
            get
            {
                var dir = Path.Combine(MMBaseDir, "Database");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public string MMAssetBundleDir { get { return Path.Combine(MMBaseDir, "AssetBundles"); } }
        public string MMCustomBundleDir { get { return Path.Combine(MMBaseDir, "CustomBundles"); } }
        public string MMCustomSkiningDir { get { return Path.Combine(MMBaseDir, "CustomSkinning"); } }
        public string MMCustomAudioDir { get { return Path.Combine(MMBaseDir, "CustomAudio"); } }
        public string MMTempDir { get { return Path.Combine(MMBaseDir, "Temp"); } }
        /// <summary>
        /// Created when first asked for, since captured photos and videos are written in it.
        /// </summary>
        public string MMTempMediaDir
        {
            get
            {
                var dir = Path.Combine(MMTempDir, "Media");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public string ModAssetDir { get { return Path.Combine(MMBaseDir, "Mods"); } }
        public string CustomModDir { get { return Path.Combine(MMBaseDir, "CustomMods"); } }

        /// <summary>
        /// A media's asset folder: MediaAsset/media_{id} in the new layout, MediaAsset/{id} in the
        /// old one.
        /// </summary>
        public string GetAsssetPath(string mediaId, bool newPath)
        {
            return Path.Combine(_mediaAssetPath, newPath ? "media_" + mediaId : mediaId);
        }

        /// <summary>
        /// A shared UI graphic file: Graphics/{fileName}.
        /// </summary>
        public string GetGraphics(string fileName)
        {
            return Path.Combine(Path.Combine(MMBaseDir, "Graphics"), fileName);
        }
    }
}
