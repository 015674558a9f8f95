/*
 * Bridges the embedded wayfinding web page and the app. Every frame, while the browser is active
 * with a URL, it calls the page's ReadEvent function and treats the reply as an event of the form
 * name:value. In response it answers map initialisation requests, delivers a pending shop route,
 * counts routes, raises an app change or writes usage rows to the wayfinding database.
 * SwitchToWayFinding selects the wayfinding media and stores the shop in the static
 * WayFindingRoute, which the next page event then sends. The ID fields tag each usage row and are
 * cleared by WebBrowserController.Unload.
 */
using System;
using System.Linq;
using UMod;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;
using static Assets.WayFindingDB.WayFindingDB;

public class WayFindingManager : MonoBehaviour, LorbeRel.IWayFindingManager
{
    public string Schedule_ID;
    public string Playlist_ID;
    public string Media_ID;
    public string Device_ID;
    /// <summary>
    /// Pending shop name for the page, shared by all instances; the first page event after it is
    /// set sends it and empties it.
    /// </summary>
    public static string WayFindingRoute;

    private static WayFindingManager instance;
    private Assets.WayFindingDB.WayFindingDB db;
    private int _routeCount = 0;
    public ValueChangeEvent OnRouteCountChanged = new ValueChangeEvent();
    public ChangeAppEvent OnAppChangeClicked = new ChangeAppEvent();
    /// <summary>
    /// Set only in Awake; it stays null until a WayFindingManager in the scene has woken, since
    /// nothing creates one here.
    /// </summary>
    public static WayFindingManager Instance
    {
        get
        {
            return instance;
        }
    }
    public int RouteCount
    {
        get
        {
            return _routeCount;
        }
        // Raises OnRouteCountChanged on every assignment, even when the value is unchanged.
        set
        {
            _routeCount = value;
            OnRouteCountChanged.Invoke(_routeCount);
        }
    }

    public void ResetRouteCount()
    {
        RouteCount = 0;
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // The database is created in Start, so InsertIntoSQLite events rely on Start having run.
        db = new Assets.WayFindingDB.WayFindingDB();
    }


    void Update()
    {
        if (WebBrowserController.Instance.browser != null && WebBrowserController.Instance.browser.gameObject != null)
        {
            if (WebBrowserController.Instance.browser.gameObject.activeSelf && !LorbeRel.QuickMethods.IsNullOrEmpty(WebBrowserController.Instance.browser.Url))
            {
                // The call is asynchronous, so its reply reaches OnEventTrigger in a later
                // callback; a new call is made every frame while the condition holds.
                WebBrowserController.Instance.browser.CallFunction("ReadEvent", ""
                                   ).Then((json) =>
                                   {
                                       OnEventTrigger(json);
                                   });
            }
        }
    }
    public bool IsSupportWayFinding
    {
        get
        {
            return HasWayFinding();
        }
    }
    private void OnEventTrigger(JSONNode json)
    {
        if (!String.IsNullOrEmpty(json))
        {
            String data = json.Value.ToString();
            // Splits at the first colon: "InsertIntoSQLite:shop|Cafe" gives the event
            // InsertIntoSQLite and the value "shop|Cafe". Text without a colon is all event name,
            // with an empty value.
            int pos = data.IndexOf(":");
            string eventName = (pos != -1 ? data.Substring(0, pos) : data);
            string parameterValue = (pos != -1 ? data.Substring(pos + 1) : "");
            if (eventName == "initializeMap")
            {
                WebBrowserController.Instance.browser.CallFunction(eventName, MMScheduleDataManager.Instance.AppDataString);
            }
            Debug.Log(WayFindingRoute);
            // Any event, not only initializeMap, triggers delivery: the route goes through a page
            // function named after that event and is then cleared, so it is sent once.
            if (WayFindingRoute != null && WayFindingRoute != "")
            {
                WebBrowserController.Instance.browser.CallFunction(eventName, WayFindingRoute);
                WayFindingRoute = "";
            }
            if (eventName == "RouteCount")
            {
                Debug.Log(eventName + "in - " + RouteCount);
                RouteCount += 1;
                Debug.Log(eventName + "out - " + RouteCount);
            }
            if (eventName == "ChangeApp")
            {
                OnAppChangeClicked.Invoke();
            }
            if (eventName == "InsertIntoSQLite")
            {
                // The value splits at the first bar into type and name: "shop|Cafe" gives type
                // shop and name Cafe, and with no bar the name is empty.
                int insertPos = parameterValue.IndexOf("|");
                string type = (insertPos != -1 ? parameterValue.Substring(0, insertPos) : parameterValue);
                string name = (insertPos != -1 ? parameterValue.Substring(insertPos + 1) : "");
                wayFindingUsage wayFindingUsage = new wayFindingUsage
                {
                    type = type,
                    name = name,
                    scheduleId = Schedule_ID,
                    playlistId = Playlist_ID,
                    mediaId = Media_ID,
                    deviceId = Device_ID,
                    createdDateTime = DateTime.Now,
                    status = "",
                    isSync = false
                };

                db.InsertDB(wayFindingUsage);
            }
        }
    }

    public void ShowWayFinding()
    {
        SwitchToWayFinding(MMScheduleDataManager.Instance.MediaData.Id);
    }
    public void ShowWayFinding(string MediaId)
    {
        SwitchToWayFinding(MediaId);
    }
    /// <summary>
    /// Shows the wayfinding media and queues the shop linked to MediaId; nothing changes when no
    /// wayfinding media or shop matches.
    /// </summary>
    public void SwitchToWayFinding(string MediaId)
    {
        var mediaId = GetWayFindingId();
        String ShopName = "";

        if (String.IsNullOrEmpty(mediaId))
        {
            return;
        }
        var MediaList = MagicMirrorManager.Instance.CurrentWayFindingList;
        // When several entries share this MediaId, the last one visited sets ShopName.
        foreach (String key in MediaList.Keys)
        {
            if (MediaList[key].MediaId == MediaId)
            {
                ShopName = MediaList[key].ShopName;
            }
        }

        if (!String.IsNullOrEmpty(ShopName))
        {
            // Selecting the wayfinding media and queuing the route happen together, so the page
            // receives the shop on its next event.
            MagicMirrorManager.Instance.MediaSelector.Key = mediaId;
            WayFindingRoute = ShopName;
        }
    }

    public bool HasWayFinding()
    {
        if (string.IsNullOrEmpty(GetWayFindingId()))
        {
            return false;
        }
        var MediaList = MagicMirrorManager.Instance.CurrentWayFindingList;
        // True only when the current media appears in the wayfinding list.
        return MediaList.Keys.Any(k => MediaList[k].MediaId == MagicMirrorManager.Instance.CurrentMediaId);
    }
    public string GetWayFindingId()
    {
        // Picks the first Web media whose file path contains wayfinding in any letter case; an
        // empty string means there is none.
        var media = MagicMirrorManager.Instance.DeviceData.Medias.FirstOrDefault(m => m.Type == "Web" && m.FilePath.ToLower().Contains("wayfinding"));
        if (media)
        {
            return media.Id;
        }
        return "";
    }
}
