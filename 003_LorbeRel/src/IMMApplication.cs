/*
 * Application model with the current media id and flags for app media, custom apps and new paths.
 * It also exposes read-only directory paths for assets, the database, JSON, bundles, audio,
 * temporary files and mods.
 */
namespace LorbeRel
{
	public interface IMMApplication
    {
		string MediaId { get; set; }
		bool MediaIsApp { get; set; }
		bool NewPath {get;set;}
        bool IsCustomApp { get; set; }
        string AppAssetPath { get; }
		string DatabasePath { get; }
        string MediaAssetPath{ get; }
        string JsonPath { get; }
		string MMAssetBundleDir { get; }
		string MMCustomBundleDir { get; }
		string MMCustomSkiningDir { get; }
        string MMCustomAudioDir { get; }
        string MMTempDir { get; }
        string MMTempMediaDir { get; }
        string ModAssetDir { get; }
        string CustomModDir { get; }
        string MMBaseDir { get; }
    }
}
