using System;
using UnityEngine;

using LorbeRel;
using LorbeRel.Model;

/// <summary>
/// The schedule data in force (MagicMirror.Main.DataManager): MagicMirrorManager sets the schedule,
/// playlist, media and the media's app data as they change. The interactable blocker keeps the
/// kiosk's UI from taking touches for a while (ModManager sets it while an app scene loads).
/// </summary>
public class MMScheduleDataManager : IScheduleDataManager
{
    private static MMScheduleDataManager _instance;
    public static MMScheduleDataManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MMScheduleDataManager();
            }
            return _instance;
        }
    }

    private MMMedia _mediaData;
    private DateTime _mediaStartTime = DateTime.Now;
    private float _blockedUntil = float.MinValue;

    /// <summary>
    /// Setting it starts the media's run time.
    /// </summary>
    public MMMedia MediaData
    {
        get { return _mediaData; }
        set
        {
            _mediaData = value;
            _mediaStartTime = DateTime.Now;
        }
    }

    public MMPlaylist PlaylistData { get; set; }

    public MMPlaylistSchedule PlaylistScheduleData { get; set; }

    public bool AppInUse { get; set; }

    public string AppDataString { get; set; }

    /// <summary>
    /// How long the current media has run, as hh:mm:ss; empty with no media.
    /// </summary>
    public string GetEventTotalRunTime()
    {
        if (_mediaData == null)
            return "";
        return (DateTime.Now - _mediaStartTime).ToString(@"hh\:mm\:ss");
    }

    public bool IsInteractable
    {
        get { return Time.realtimeSinceStartup >= _blockedUntil; }
    }

    /// <summary>
    /// Blocks touches for the given seconds from now.
    /// </summary>
    public void SetInteractableBlocker(float seconds)
    {
        _blockedUntil = Time.realtimeSinceStartup + seconds;
    }

    public void RemoveInteractableBlocker()
    {
        _blockedUntil = float.MinValue;
    }
}
