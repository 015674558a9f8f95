/*
 * Drives the display loop of this Unity scene: it loads a device JSON file, picks the playlist
 * whose schedule applies now, and steps through that playlist's media, presenting each as an
 * image, video, web page or loaded mod. Control passes through two selectors. A move of
 * PlaylistMediaSelector sets MediaSelector's key. MediaSelector's changing event closes out the
 * old media (end logs, RabbitMQ consumer), and its changed event runs ValidateMedia, which sets up
 * the new media and starts the DelayChangeMedia timer that advances the playlist again. Shared
 * state is pushed into MMScheduleDataManager.Instance (schedule, playlist, media, app data) for
 * the other managers to read. Start builds the selectors, wires the services and loads the JSON;
 * Update then handles the F5 load panel, the navigation fade, shortcut keys, pipe reads, the
 * scheduled playlist refresh and a drag-down exit button, while a System.Timers timer pushes local
 * log databases every five minutes.
 */
using UnityEngine;
using System.Collections;
using LorbeRel.Model;
using System;
using UnityEngine.UI;
using LorbeRel;
using RenderHeads.Media.AVProMovieCapture;
using KinectLibs;
using System.Collections.Generic;
using UMod;
using System.IO;
using System.Linq;
using Assets.Scripts.Models;
using UnityEngine.Events;
using Newtonsoft.Json;
using UnityEngine.Networking;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System.Text;
using UnityEngine.SceneManagement;
using System.Timers;
using LorbeRel.Database;
using Assets.WayFindingDB;
using Assets.Scripts.MagicMirrorExtend;

public class MagicMirrorManager: MonoBehaviour
{
    //Singleton
    private static MagicMirrorManager _instance;
    /// <summary>
    /// Set in Awake with no check for an earlier instance, so the last MagicMirrorManager to wake
    /// is the one returned.
    /// </summary>
    public static MagicMirrorManager Instance { get { return _instance; } }

    /// <summary>
    /// Public, but Start overwrites it with the first MainIdlePanelController found among this
    /// object's children, so an Inspector value is replaced whenever that search finds one.
    /// </summary>
    public MainIdlePanelController IdlePanelController;

    /// <summary>
    /// Connection and channel of the RabbitMQ consumer for the media now shown; ConsumeRabbitmq
    /// replaces them and CloseConsumeRabbitmq closes and clears them.
    /// </summary>
    private IConnection connection;
    private IModel channel;
    private ConnectionFactory factory;

    /// <summary>
    /// Set in OnApplicationQuit before the media key is cleared, so the end-play log written during
    /// shutdown gets false as its last argument instead of true.
    /// </summary>
    bool ApplicationIsQuit = false;

    //參照到ReleaseNote的物件
    public string ReleaseNote;

    public GameObject WebBrowser;

    /// <summary>
    /// Raised from OnMediaChanged after ValidateMedia has set up the new media, so listeners see
    /// the prepared state.
    /// </summary>
    public MediaChangedEvent MediaChanged = new MediaChangedEvent();
    /// <summary>
    /// Raised by the CurrentPlaylist setter after ValidatePlaylist has refilled the playlist
    /// selector.
    /// </summary>
    public PlaylistChangedEvent PlaylistChanged = new PlaylistChangedEvent();
    public DataLoadingOption DataLoading = new DataLoadingOption();
    public NavigationOption Navigation = new NavigationOption();

    /// <summary>
    /// 所有的Json檔案路徑
    /// </summary>
    List<string> DeviceJsonFiles;

    /// <summary>
    /// 目前裝置的資訊
    /// </summary>
    public MMDevice DeviceData;

    /// <summary>
    /// 下次Playlist更新日期時間
    /// </summary>
    private DateTime nextPlaylistUpdateDateTime;


    /// <summary>
    /// 目前執行的排程
    /// </summary>
    MMPlaylistSchedule _currentPlaylistSchedule;

    /// <summary>
    /// 目前撥放列表
    /// </summary>
    MMPlaylist _currentPlaylist;




    /// <summary>
    /// 撥放列表的資料選擇器
    /// </summary>
    public ListDataSelector<MMPlaylistMedia> PlaylistMediaSelector;


    /// <summary>
    /// 媒體資料選擇器
    /// </summary>
    public ListDataSelector<string, MMMedia> MediaSelector;

    /// <summary>
    /// 要求關閉應用程式
    /// </summary>
    public bool QuitRequired;

    /// <summary>
    /// 媒體是否正在顯示中
    /// </summary>
    private bool MediaIsDisplaying;

    /// <summary>
    /// The running media timer (DelayChangeMedia), which a key press restarts alone.
    /// </summary>
    private Coroutine delayChangeMedia;

    /// <summary>
    /// 尋路本地資料庫
    /// </summary>
    private WayFindingDB wayfindingDB;

    /// <summary>
    /// 推送本地資料庫日誌的計時器
    /// </summary>
    private System.Timers.Timer timer;

    /// <summary>
    /// State of the exit gesture: the press position, the button's resting y, whether it is shown,
    /// and whether a press started in the top strip.
    /// </summary>
    private Vector2 initialMousePosition;
    private float exitButtonInitialY;
    private bool showExit;
    private bool exitTrigger;

    public RectTransform exitButton;

    /// <summary>
    /// 目前路徑列表
    /// </summary>
    private Dictionary<string, MMWayFinding> _currentWayFindingList = new Dictionary<string, MMWayFinding>();
    /// <summary>
    /// Rebuilt by LoadDeviceJson from the device's WayFinding entries, keyed by MediaId; when a
    /// device file has no entries the previous map is kept.
    /// </summary>
    public Dictionary<string, MMWayFinding> CurrentWayFindingList
    {
        get
        {
            return _currentWayFindingList;
        }
        private set
        {
            _currentWayFindingList = value;
        }
    }


    public MMPlaylistSchedule CurrentPlaylistSchedule
    {
        get
        {
            return _currentPlaylistSchedule;
        }
        set
        {
            // The data manager is written only when a different schedule reference is assigned;
            // assigning the same object again does nothing.
            if (_currentPlaylistSchedule != value)
            {
                _currentPlaylistSchedule = value;



                MMScheduleDataManager.Instance.PlaylistScheduleData = _currentPlaylistSchedule;
            }
        }
    }

    /// <summary>
    /// 目前撥放列表
    /// </summary>
    public MMPlaylist CurrentPlaylist
    {
        get
        {
            return _currentPlaylist;
        }
        set
        {
            // A null playlist always passes this test through !value, so assigning null repeatedly
            // reruns ValidatePlaylist (idle panel, emptied selectors) each time, while reassigning
            // the same non-null playlist is skipped.
            if (_currentPlaylist != value || !value)
            {
                _currentPlaylist = value;

                ValidatePlaylist();

                PlaylistChanged.Invoke(_currentPlaylist);
            }
        }
    }

    /// <summary>
    /// 撥放媒體事件觸發
    /// </summary>
    /// <param name="playlistMedia"></param>
    void OnPlaylistMediaChanged(MMPlaylistMedia playlistMedia)
    {
        // The playlist entry's Id is the media key, so moving the playlist selector is what makes
        // MediaSelector raise its changing and changed events.
        MediaSelector.Key = playlistMedia.Id;
    }

    /// <summary>
    /// 撥放列表事件觸發
    /// </summary>
    /// <param name="media"></param>
    void OnMediaChanged(MMMedia media)
    {
        // ValidateMedia runs first so MediaChanged listeners see the data manager, mod and timer
        // already set for the new media.
        ValidateMedia();

        MediaChanged.Invoke(media);
    }


    /// <summary>
    /// 媒體切換前觸發，記錄上一個媒體的結束播放並關閉訊息監聽
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    void OnMediaChanging(MMMedia from, MMMedia to)
    {
        // Has no predecessor for the first media shown, so no end log is written then.
        if (from)
        {
            ServerLogManager.Instance.UpdateEventEndPlayLog(from.Id, MediaSelector.SessionId, DateTime.Now, !ApplicationIsQuit);
            // Closing here pairs with ConsumeRabbitmq in ValidateMedia: the old media's consumer
            // is shut before the next media opens its own queue.
            CloseConsumeRabbitmq();
            ServerLogManager.Instance.UpdateEventPlayLogPulsar(from.Id, MediaSelector.SessionId, DateTime.Now, DBModelBase.Categories.EventEndPlayLog);
        }
    }

    /// <summary>
    /// 取得目前的媒體id
    /// </summary>
    public string CurrentMediaId
    {
        get
        {
            return MediaSelector.Key;
        }
    }

    /// <summary>
    /// 取得目前的媒體資料
    /// </summary>
    public MMMedia CurrentMedia
    {
        get
        {
            return MediaSelector.Data;
        }
    }

    /// <summary>
    /// 使用id來取得目前媒體資料
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public MMMedia GetMedia(string id)
    {
        return MediaSelector.GetDataByKey(id);
    }

    /// <summary>
    /// 到特定的撥放清單裡的媒體
    /// </summary>
    /// <param name="media"></param>
    public void GotoMedia(MMMedia media)
    {
        PopupInfoManager.Instance.RemoveAllPopups();

        // Jumps to the media's entry in the playlist when it has one; a media outside the playlist
        // is shown by setting the key directly, leaving the playlist index where it was.
        if (!PlaylistMediaSelector.GotoIndex(playlistMedia => playlistMedia.Id == media.Id))
        {
            MediaSelector.Key = media.Id;
        }
    }

    /// <summary>
    /// 使用媒體ID撥放媒體
    /// </summary>
    /// <param name="id"></param>
    public void GotoMedia(string id)
    {
        // Looks up all device media, not only the current playlist, so any media in the device
        // file can be reached by Id.
        var data = DeviceData.Medias.FirstOrDefault(media => media.Id == id);
        if (data)
        {
            ServerLogManager.Instance.CreateClickLog(MMLog.ActionNames.GoTo, data.Name + ": " + data.Id);
            LorbeRel.ServerLogManager.Instance.CreatePulsarClickLog(DBModelBase.Categories.EventGoToLog, data.Name + ": " + data.Id);
            GotoMedia(data);
        }
        else
        {
            Debug.LogError(string.Format("No Media Id: {0}", id));
        }
    }

    //權限限制
    //新增此段以取得AppInterface
    void Awake()
    {
        _instance = this;

        var type = typeof(IDllTool);
        // Scans every loaded assembly for concrete types implementing IDllTool and calls their
        // public InitInstance with a null target, which works only for a static method without
        // parameters; this runs in Awake, before any Start.
        var pluginMonoBehaviours = AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes())
            .Where(p => type.IsAssignableFrom(p) && !p.IsInterface).ToList();
        foreach (var pluginMonoBehaviour in pluginMonoBehaviours)
        {
            var method = pluginMonoBehaviour.GetMethod("InitInstance");
            if (method != null)
            {
                method.Invoke(null, null);
            }
        }

    }


    /// <summary>
    /// 註冊事件處理器或將初始化應用程式設定
    /// </summary>
    void Start()
    {

        Screen.fullScreen = true;

        LoggerManager.Debug("[START]");

        //刪除快取
        UnityEngine.Caching.ClearCache();

        if (exitButton)
        {
            // The button starts hidden by being moved up by its own height; Update slides it back
            // to exitButtonInitialY when shown.
            exitButton.GetComponent<Button>().onClick.AddListener(() => { Application.Quit(); });
            exitButtonInitialY = exitButton.localPosition.y;
            exitButton.localPosition = new Vector3(0, exitButtonInitialY + exitButton.rect.height, 0);
        }

        // Each move of this selector calls OnPlaylistMediaChanged, which forwards the entry's Id
        // to MediaSelector.
        PlaylistMediaSelector = new ListDataSelector<MMPlaylistMedia>(null, OnPlaylistMediaChanged);

        // Keyed by media Id, so MediaSelector.Key and GotoMedia(string) both address media by Id.
        MediaSelector = new ListDataSelector<string, MMMedia>(null, media => media.Id)
        {
            NotAllowNullData = false,
            AllowSameDataChanging = false
        };
        MediaSelector.OnDataChanged.AddListener(OnMediaChanged);
        MediaSelector.OnDataChanging.AddListener(OnMediaChanging);

        // The browser, this object and the current EventSystem all survive scene loads.
        DontDestroyOnLoad(WebBrowser);
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(UnityEngine.EventSystems.EventSystem.current.gameObject);

        // Must run before InitializeDataLoading and the file choice below, both of which read
        // DeviceJsonFiles.
        InitializeJsonFiles();

        InitializeDorvaRoInterop();

        InitializeDataLoading();

        InitializeNavigation();

        InitializePushLocalDB2ServerTimer();

        wayfindingDB = new WayFindingDB();

        //找到預設顯示畫面，只找第一個
        IdlePanelController = GetComponentInChildren<MainIdlePanelController>();

        // Sent only after the interop services have been assigned above.
        DorvaRoInterop.Instance.MMPipeControl.SendCommand(MMPipeCommand.RequestDevice, "");

        if (DeviceJsonFiles.Count > 0)
        {
            string JsonPath = "";

            // Preselects the last loaded file in the dropdown; the file named Device.json still
            // takes precedence below.
            if (DeviceJsonFiles.Contains(PlayerPreference.PreviousJsonPath))
            {
                DataLoading.JsonDropdown.value = DeviceJsonFiles.IndexOf(PlayerPreference.PreviousJsonPath);
            }

            // File choice order: a file named exactly Device.json (any case) is loaded; otherwise
            // a single file is loaded; otherwise, with auto-load on, the previous file or the
            // first; otherwise the load panel opens. Example: Device_A.json and Device_B.json with
            // AutoLoad 0 open the panel.
            var matchJsonPathWithName =
                DeviceJsonFiles.Where(file => Path.GetFileName(file).Equals("Device.json", StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();

            if(!QuickMethods.IsNullOrEmpty(matchJsonPathWithName))
            {
                DataLoading.JsonDropdown.value = DeviceJsonFiles.ToList().IndexOf(matchJsonPathWithName);
                LoadDeviceJsonPath(matchJsonPathWithName);
            }
            else
            {
                if (DeviceJsonFiles.Count == 1)
                {
                    LoadDeviceJsonPath(DeviceJsonFiles[0]);
                }
                else if (PlayerPreference.AutoLoad == 1)
                {
                    if (DeviceJsonFiles.Contains(PlayerPreference.PreviousJsonPath))
                    {
                        LoadDeviceJsonPath(DeviceJsonFiles[DeviceJsonFiles.IndexOf(PlayerPreference.PreviousJsonPath)]);
                    }
                    else if (string.IsNullOrEmpty(JsonPath))
                    {
                        LoadDeviceJsonPath(DeviceJsonFiles.FirstOrDefault());
                    }
                }
                else
                {
                    DataLoading.ShowPanel = true;
                }

            }
        }
        else
        {
            Debug.LogError("no Event");
        }

        // Ten completed routes, or the app-change button, both send the playlist selector back
        // through ResetCurrentData.
        WayFindingManager.Instance.OnRouteCountChanged.AddListener(WayFindingRouteCountChanged);
        WayFindingManager.Instance.OnAppChangeClicked.AddListener(WayFindingChangeApp);
        StartCoroutine(SetMediaEndTime());

    }

    private IEnumerator SetMediaEndTime()
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime(10);
        }
    }

    private IEnumerator AutoReset()
    {
        while (true)
        {
            Resources.UnloadUnusedAssets();
            yield return new WaitForSecondsRealtime(30000);
        }
    }

    /// <summary>
    /// Clearing the key ends the current media through OnMediaChanging; the log timer is then
    /// stopped and released.
    /// </summary>
    void OnApplicationQuit()
    {
        LoggerManager.Debug("[EXIT]");

        ApplicationIsQuit = true;

        //清除Media ID
        MediaSelector.Key = null;

        //關閉Database Log
        timer.Stop();
        timer.Close();
    }


    /// <summary>
    /// 載入json檔案
    /// </summary>
    /// <param name="path"></param>
    void LoadDeviceJsonPath(string path)
    {
        // A path that doesn't exist is ignored, so the current data and panel state stay as they
        // were.
        if (File.Exists(path))
        {
            LoadDeviceJson(File.ReadAllText(path));
        }
    }

    /// <summary>
    /// 使用json字串來解析成datamodel
    /// </summary>
    /// <param name="jsonData"></param>
    void LoadDeviceJson(string jsonData)
    {
        try
        {
            // On a JsonException only the message is logged and the steps below run with whatever
            // DeviceData held before.
            DeviceData = Newtonsoft.Json.JsonConvert.DeserializeObject<MMDevice>(jsonData);

            //SpecialConfig.json的排程會蓋住Device.json的排程
            string SpecialConfigPath = Application.dataPath.Replace("Assets/", "") + "/Json/SpecialConfig.json";

            Debug.Log("path for special: " + SpecialConfigPath);

            // The special file's schedule, when present, replaces every schedule from the device
            // file with that single one, so GetCurrentSchedule can only pick it.
            if (File.Exists(SpecialConfigPath))
            {
                SpecialConfig specialConfig = JsonConvert.DeserializeObject<SpecialConfig>(File.ReadAllText(SpecialConfigPath));

                if (specialConfig != null && specialConfig.playlistSchedule != null)
                {
                    DeviceData.PlaylistSchedules.Clear();
                    DeviceData.PlaylistSchedules.Add(specialConfig.playlistSchedule);
                }
            }

            MMDeviceManager.Instance.Id = DeviceData.Id;
        }
        catch (JsonException err)
        {
            Debug.Log(err.Message);
        }

        // Closes the load panel whether or not parsing succeeded.
        DataLoading.ShowPanel = false;

        // Media are handed to MediaSelector and a playlist is picked only when the device has at
        // least one playlist; otherwise the earlier media and playlist remain.
        if (DeviceData.Playlists != null && DeviceData.Playlists.Count > 0)
        {

            MediaSelector.UpdateListData(DeviceData.Medias);
            UpdateCurrentPlaylist();
        }

        if (DeviceData.WayFinding != null && DeviceData.WayFinding.Count > 0)
        {
            CurrentWayFindingList.Clear();
            foreach (var item in DeviceData.WayFinding)
            {
                // A repeated MediaId keeps its last entry, as SwitchToWayFinding takes the last
                // match.
                CurrentWayFindingList[item.MediaId] = item;
            }
        }


    }

    /// <summary>
    /// 初始化所有檔案的資料
    /// </summary>
    void InitializeJsonFiles()
    {
        // Matches names starting with Device in the Json folder under the data path, for example
        // Device.json or DeviceLobby.json; Directory.GetFiles throws when that folder is missing.
        DeviceJsonFiles = Directory.GetFiles(Path.Combine(Application.dataPath, "Json"), "Device*.json").ToList();

        // Dropdown options are filled from the same list, so a dropdown index stays a valid index
        // into DeviceJsonFiles until the list is rescanned.
        if (DataLoading != null && DataLoading.JsonDropdown)
        {
            DataLoading.JsonDropdown.ClearOptions();
            DataLoading.JsonDropdown.AddOptions(DeviceJsonFiles.Select(s => Path.GetFileName(s)).ToList());
        }
    }


    /// <summary>
    /// 啟動DorvaRo介面
    /// DataManager: 資料管理器，用於處理應用程式所需的資料操作。
    /// ObjectFactory: 物件工廠，用於創建 Unity 中的對象實例。
    /// KinectManager: 追蹤 Kinect 設備。
    /// PulsarListener: 監聽 Pulsar 訊息或事件。
    /// VulplexManager: 管理與 Vulplex 網頁的交互（例如，切換材質）。
    /// FaceTrackingManager: 管理面部追蹤功能
    ///  Device: 綁定裝置操作，記錄裝置機碼
    /// MMPipeControl: 與外部應用程式通訊（進程間通訊IPC）
    /// SharingManager: 媒體分享管理
    /// PrintingManager: 印表機控制
    /// UserSizeManager: 追蹤用戶的身高範圍
    /// BackgroundRemovalManager: 背景移除
    /// CaptureFromCamera: RenderHeads.Media.AVProMovieCapture 套件，一個影像錄製介面
    /// CaptureBase: 影片錄製 AVPro (CaptureFromCamera) 的相關設定
    /// DlibFaceTrackingManager: 管理和追蹤面部，並計算眼睛的位置
    /// SoundManager: 播放聲音及音樂
    /// ModAssetManager: MOD模塊管理
    /// CustomModAssetManager: 客製化MOD模塊管理
    /// ParticleModAssetManager: 粒子模塊管理
    /// DSLRManager: （Digital SLR）相機
    /// WayFindingManager: 尋路管理
    /// CaptureManager: 錄製管理
    /// DistanceManager: 距離管理，並判定使用者是否離開
    /// AllGameObjectLoaded: 所有遊戲對象是否完成載入
    /// PopupInfoManager: 彈出資訊管理
    /// SmileDetector: 偵測微笑
    /// MobileCommandManager: 綁定MQTT手機指令
    /// NavigationManager: 遊戲畫面按鈕參照
    /// ComponentFactory: 擴充功能直接插到DorvaRo檔內部
    /// NetworkManager: 控制伺服器連線
    /// </summary>
    void InitializeDorvaRoInterop()
    {
        // The data manager and object factory go to MagicMirror.Main; the remaining services are
        // gathered in the DorvaRoInterop built below, all from existing singleton instances except
        // the new MMPipeControl and PrintingManager.
        MagicMirror.Main.DataManager = MMScheduleDataManager.Instance;
        MagicMirror.Main.ObjectFactory = GlobalObjectFactory.Instance;

        var DependencyInjector = new DorvaRoInterop()
        {
            KinectManager = KinectManager.Instance,
            PulsarListener = PulsarListener.Instance,
            VulplexManager = VulplexManager.Instance,
            FaceTrackingManager = FacetrackingManager.Instance,
            Device = MMDeviceManager.Instance,
            MMPipeControl = new MMPipeControl(),
            SharingManager = LorbeRel.SharingManager.Instance,
            PrintingManager = new PrintingManager(),
            UserSizeManager = UserSizeManager.Instance,
            BackgroundRemovalManager = BackgroundRemovalManager.Instance,
            CaptureFromCamera = CaptureFromCamera.Instance,
            CaptureBase = CaptureBase.Instance,
            DlibFaceTrackingManager = DlibFaceTrackingManager.Instance,
            SoundManager = SoundManager.Instance,
            ModAssetManager = ModAssetManager.Instance,
            CustomModAssetManager = CustomModAssetManager.Instance,
            ParticleModAssetManager = ParticleModAssetManager.Instance,
            DSLRManager = DSLRManager.Instance,
            WayFindingManager = WayFindingManager.Instance,
            CaptureManager = CaptureManager.Instance, // screen or camera capture
            DistanceManager = DistanceManager.Instance,
            AllGameObjectLoaded = AllGameObjectLoaded.Instance,
            PopupInfoManager = PopupInfoManager.Instance,
            SmileDetector = SmileDetectorManager.Instance,
            MobileCommandManager = LorbeRel.MobileCommandManager.Instance,
            NavigationManager = NavigationManager.Instance
        };

        var ComponentFactory = new MainComponentFactory();

        //Common Service: 提供一些跨應用場景的工具
        DependencyInjector.NetworkManager = CustomNetworkManager.Instance;
    }

    /// <summary>
    /// 以5分鐘的間隔調用本地資料庫日誌的推送
    /// </summary>
    void InitializePushLocalDB2ServerTimer()
    {
        // 1000 × 60 × 5 = 300000 ms, five minutes; the timer repeats until stopped in
        // OnApplicationQuit.
        timer = new System.Timers.Timer(1000 * 60 * 5);
        // With no SynchronizingObject set, System.Timers raises Elapsed on a thread-pool thread,
        // so PushLocalDB2Server runs off Unity's main thread.
        timer.Elapsed += PushLocalDB2Server;
        timer.Enabled = true;
    }

    /// <summary>
    /// 清除目前 JSON 資料及相關的撥放清單和媒體資料
    /// </summary>
    void ClearJsonData()
    {
        // Going through the setter runs ValidatePlaylist's null branch, which shows the idle panel
        // and empties both selectors.
        CurrentPlaylist = null;
        PlaylistMediaSelector.Clear();
        MediaSelector.RemoveCurrentData();
    }


    /// <summary>
    /// 每幀更新資料載入面板、導航面板、快捷鍵、MMPipe讀取、播放列表排程及離開按鈕
    /// </summary>
    void Update()
    {
        UpdateDataLoading();
        UpdateNavigation();

        // Input.anyKey is also true while a mouse button is held, so a held click restarts a short
        // media's timer on every frame.
        if (Input.anyKey)
        {
            ResetDelayChangeMedia();
        }


        if (QuitRequired)
        {
            QuitRequired = false;
            Application.Quit();
        }

        //用左右鍵快速切換媒體
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftAlt))
        {
            // The previous media is taken when the left arrow goes down, the next one only when
            // the right arrow is released, both while LeftShift and LeftAlt are held.
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                PlaylistMediaSelector--;
            }

            if (Input.GetKeyUp(KeyCode.RightArrow))
            {
                PlaylistMediaSelector++;
            }
        }

        //讀取MMPipe的資料
        MMPipeControl.Instance.Read();

        //Playlist更新時間符合，重新更新播放列表
        if (DateTime.Now.ToString("dd MMM yyyy HH:mm") == nextPlaylistUpdateDateTime.ToString("dd MMM yyyy HH:mm"))
        {
            // Compared to the minute, so this runs on every frame in that minute; with the same
            // non-null playlist chosen again the setter does nothing, and
            // nextPlaylistUpdateDateTime is recomputed each time.
            UpdateCurrentPlaylist();
        }


        if (exitButton)
        {
            CheckExitTrigger();
            // Moves a fraction deltaTime × 5 of the remaining distance per frame, easing toward
            // the resting y when shown or one button height above it when hidden.
            exitButton.localPosition =
                Vector3.Lerp(exitButton.localPosition,
                    new Vector3(exitButton.localPosition.x, showExit ? exitButtonInitialY : exitButtonInitialY + exitButton.rect.height, exitButton.localPosition.z),
                    Time.deltaTime * 5);
        }

    }

    void CheckExitTrigger()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // A press counts only in the top 3% of the screen within 200 px of the centre; on
            // 1920×1080 that is y above 1047.6 and x between 760 and 1160, measured from the
            // bottom-left.
            if (Input.mousePosition.y > (Screen.height) * 0.97f && Input.mousePosition.x > Screen.width * .5 - 200 && Input.mousePosition.x < Screen.width * .5 + 200 && !exitTrigger)
            {
                initialMousePosition = Input.mousePosition;
                exitTrigger = true;
            }

            // With the button shown, a press outside its area hides it and disarms the gesture;
            // buttonMaxY is the lower edge of the button's area.
            if (showExit)
            {
                Vector2 buttonSize = exitButton.GetComponent<RectTransform>().sizeDelta;
                float buttonHalfWidth = buttonSize.x * 0.5f;
                float buttonMinX = Screen.width * 0.5f - buttonHalfWidth;
                float buttonMaxX = Screen.width * 0.5f + buttonHalfWidth;
                float buttonMaxY = Screen.height - exitButton.rect.height;
                Vector2 mousePosition = Input.mousePosition;
                if (!(mousePosition.x > buttonMinX && mousePosition.x < buttonMaxX && mousePosition.y > buttonMaxY))
                {
                    showExit = !showExit;
                    exitTrigger = false;
                }
            }
        }

        if (Input.GetMouseButton(0))
        {
            // While the button is held, dragging more than 100 px below the armed press shows the
            // exit button.
            if (exitTrigger && Input.mousePosition.y < initialMousePosition.y - 100 && !showExit)
            {
                showExit = true;
            }

        }
    }

    void WayFindingRouteCountChanged(int value)
    {
        // Acts only at exactly 10, then resets the count, so each further ten routes trigger it
        // again.
        if (value == 10)
        {
            Debug.Log("ChangeApp: " + value + "Loops ");
            WayFindingManager.Instance.ResetRouteCount();
            PlaylistMediaSelector.ResetCurrentData();
        }
    }

    void WayFindingChangeApp()
    {
        Debug.Log("ChangeApp: Close button");
        WayFindingManager.Instance.ResetRouteCount();
        PlaylistMediaSelector.ResetCurrentData();
    }

    /// <summary>
    /// Called by the timer on its worker thread every five minutes.
    /// </summary>
    public void PushLocalDB2Server(System.Object source, ElapsedEventArgs e)
    {
        DatabaseManager.Instance.PushGeneralUsageLogToServer();
        wayfindingDB.PushLocalDB2Server();
    }




    #region DataLoading

    void InitializeDataLoading()
    {
        if (DataLoading.JsonDropdown)
        {
            DataLoading.JsonDropdown.ClearOptions();
            DataLoading.JsonDropdown.AddOptions(DeviceJsonFiles.Select(s => Path.GetFileName(s)).ToList());
        }

        if (DataLoading.LoadButton)
        {
            DataLoading.LoadButton.onClick.AddListener(OnLoadClick);
        }

        if (DataLoading.UnloadButton)
        {
            DataLoading.UnloadButton.onClick.AddListener(OnUnloadClick);
        }

        if (DataLoading.AutoToggle)
        {
            // The toggle writes AutoLoad as 1 or 0 immediately; Start reads it on the next launch
            // when choosing a device file.
            DataLoading.AutoToggle.onValueChanged.AddListener((isOn) => PlayerPreference.AutoLoad = isOn ? 1 : 0);
            DataLoading.AutoToggle.isOn = PlayerPreference.AutoLoad == 1;
        }

        if (DataLoading.MainCanvas)
        {
            DataLoading.MainTransform = DataLoading.MainCanvas.GetComponent<RectTransform>();
            DataLoading.MainTransform.anchoredPosition = new Vector2(0, 0);
            DataLoading.MainCanvas.alpha = 0;
            DataLoading.MainCanvas.blocksRaycasts = false;
        }
    }



    void UpdateDataLoading()
    {
        if (!DataLoading.MainCanvas)
            return;

        // F5 toggles the panel and rescans the Json folder each time it opens, so new device files
        // appear without a restart.
        if (Input.GetKeyDown(KeyCode.F5))
        {
            DataLoading.ShowPanel = !DataLoading.ShowPanel;
            if (DataLoading.ShowPanel)
            {
                InitializeJsonFiles();
            }
        }

        // Shown slides the panel up by its own height; hidden returns it to the origin, eased by
        // deltaTime × 5.
        DataLoading.MainTransform.anchoredPosition = Vector2.Lerp(
            DataLoading.MainTransform.anchoredPosition,
            DataLoading.ShowPanel ? new Vector2(0, DataLoading.MainTransform.rect.height) : Vector2.zero,
            Time.deltaTime * 5
            );

        DataLoading.MainCanvas.alpha =
            Mathf.Lerp(DataLoading.MainCanvas.alpha, DataLoading.ShowPanel ? 1 : 0, Time.deltaTime * 5);



        // Input is blocked while any alpha remains, including during the fade-out.
        DataLoading.MainCanvas.blocksRaycasts = DataLoading.MainCanvas.alpha == 0 ? false : true;
    }


    void OnLoadClick()
    {
        // Valid only while the dropdown options and DeviceJsonFiles come from the same scan.
        var filepath = DeviceJsonFiles[DataLoading.JsonDropdown.value];

        //記錄上一次所讀取的JSON檔名
        PlayerPreference.PreviousJsonPath = filepath;

        LoadDeviceJsonPath(filepath);
    }

    void OnUnloadClick()
    {
        // ClearMediaMod runs after the data is cleared, with the load button disabled for the
        // duration of that call.
        ClearJsonData();

        if (DataLoading.LoadButton)
            DataLoading.LoadButton.interactable = false;

        ModManager.Instance.ClearMediaMod();

        if (DataLoading.LoadButton)
            DataLoading.LoadButton.interactable = true;
    }


    #endregion


    #region Navigation

    void InitializeNavigation()
    {
        if (Navigation.PrevButton)
        {
            Navigation.PrevButton.onClick.AddListener(PrevBtnClicked);
        }

        if (Navigation.NextButton)
        {
            Navigation.NextButton.onClick.AddListener(NextBtnClicked);
        }

        if (Navigation.MainCanvas)
        {
            Navigation.MainCanvas.alpha = 0;
        }
    }

    /// <summary>
    /// 更新導航UI按鈕行為
    /// </summary>
    void UpdateNavigation()
    {
        if (!Navigation.MainCanvas)
            return;

        // The panel is shown only when no app is in use, the playlist has more than one IsFlip
        // media and the playlist allows ManualSwitch.
        bool appInUse = MMScheduleDataManager.Instance.AppInUse;


        Navigation.ShowPanel = !appInUse && CurrentPlaylist
                                         && CurrentPlaylist.MediaLists != null && CurrentPlaylist.MediaLists.Where(m => m.IsFlip).Count() > 1
                                         ? CurrentPlaylist.ManualSwitch
                                         : false;

        Navigation.MainCanvas.alpha = Mathf.Lerp(Navigation.MainCanvas.alpha, Navigation.ShowPanel ? 1 : 0, Time.deltaTime * 5);

        // Buttons become clickable only at alpha 0.9 or more, but raycasts are blocked from 0.2,
        // so during the fade the panel absorbs clicks without acting on them.
        Navigation.MainCanvas.interactable = Navigation.MainCanvas.alpha < 0.9f ? false : true;
        Navigation.MainCanvas.blocksRaycasts = Navigation.MainCanvas.alpha < 0.2f ? false : true;
    }

    void PrevBtnClicked()
    {
        PlaylistMediaSelector--;
    }

    void NextBtnClicked()
    {
        PlaylistMediaSelector++;
    }

    #endregion
    
    
    /// <summary>
    /// 驗證播放列表,更新播放媒體等
    /// </summary>
    void ValidatePlaylist()
    {
        //判斷目前播放列表是否為空，若為空，則顯示IdlePanel
        MMScheduleDataManager.Instance.PlaylistData = _currentPlaylist;
        if (_currentPlaylist == null)
        {
            if (IdlePanelController)
            {
                IdlePanelController.Initialize();
                IdlePanelController.IsDisplay = true;

                // Names the playlist of the earliest upcoming schedule as the idle message, or
                // shows No Schedule when there is none.
                MMPlaylistSchedule schedule = GetNextSchedule(DeviceData.PlaylistSchedules);
                IdlePanelController.DisplayMessage = schedule?
                    "Next Schedule : " + DeviceData.Playlists.Where(c => c.Id == schedule.PlaylistId.ToString()).FirstOrDefault().Name
                    : "No Schedule";
            }

            // With no playlist, the playlist's media are dropped and the current media is removed,
            // which logs its end, closes its consumer and stops its timer.
            PlaylistMediaSelector.UpdateListData(null);
            MediaSelector.RemoveCurrentData();

            return;
        }

        //遍歷播放清單中的媒體清單，並比較每個媒體項目是否有重複的Id。如果發現有重複的Id，將其刪除，並調整迴圈索引以保證不漏檢查其他項目。
        for (int i = 0; i < _currentPlaylist.MediaLists.Count; i++)
        {
            // When a later entry has the same Id, entry i is removed and i is checked again, so
            // the last copy is kept. Example: Ids A, B, A leave B, A.
            for (int j = i + 1; j < _currentPlaylist.MediaLists.Count; j++)
            {
                if (_currentPlaylist.MediaLists[i].Id == _currentPlaylist.MediaLists[j].Id)
                {
                    _currentPlaylist.MediaLists.RemoveAt(i);
                    i--;
                    break;
                }
            }
        }

        // The selector gets FlippingMedias rather than the deduplicated MediaLists.
        PlaylistMediaSelector.UpdateListData(_currentPlaylist.FlippingMedias);

        if (IdlePanelController)
        {
            IdlePanelController.IsDisplay = false;
        }

        // The current entry is dropped before the index is set below, so restoring the index is a
        // fresh change that reaches MediaSelector.
        PlaylistMediaSelector.RemoveCurrentData();
        string BackupMediaFileName = Application.dataPath + "/Temp/CurrentMedia.json";

        try
        {
            // Restores the position saved in Temp/CurrentMedia.json; a missing or unreadable file,
            // or any other exception, falls back to index 0.
            LastFileLog JsonData = JsonConvert.DeserializeObject<LastFileLog>(File.ReadAllText(BackupMediaFileName));
            PlaylistMediaSelector.Index = JsonData.MediaID; //注意有使用indexer的操作會觸發到PlaylistMediaSelector的OnDataChanged的觸發
        }
        catch
        {
            PlaylistMediaSelector.Index = 0;
        }
    }

    /// <summary>
    /// 連接RabbitMQ監聽訊息，用於接收x特定應用程式訊息
    /// </summary>
    /// <param name="appID"></param>
    public void ConsumeRabbitmq(string appID)
    {
        try
        {
            Debug.Log("ConsumeRabbitmqFor: " + appID);

            // Connects to a broker on localhost each time a media is shown.
            factory = new ConnectionFactory() { HostName = "localhost" };

            connection = factory.CreateConnection();

            channel = connection.CreateModel();

            var consumer = new EventingBasicConsumer(channel);

            //當接收到訊息時
            consumer.Received += (model, ea) =>
            {
                // EventingBasicConsumer raises Received on the RabbitMQ client's dispatch thread,
                // so MessageTrigger listeners are called off Unity's main thread.
                var body = ea.Body.ToArray();
                var message = Encoding.UTF8.GetString(body);
                Debug.Log("Listener" + message);
                PulsarListener.Instance.MessageTrigger.Invoke(message);
            };

            // The queue is named by the media Id; with autoAck true each message is acknowledged
            // on delivery, before the handler runs.
            channel.BasicConsume(queue: appID, autoAck: true, consumer: consumer);
        }
        catch (Exception ex)
        {
            // A missing broker or queue is only logged; the media still plays without messages.
            Debug.LogError(ex);
        }
    }

    public void CloseConsumeRabbitmq()
    {
        // The connection is closed only when a channel is held.
        if (channel != null)
        {
            Debug.Log("CloseConsumeRabbitmq");
            channel.Close();
            // Forgotten once closed: after a failed reconnect the next media change would close
            // them again, and a closed connection throws there.
            channel = null;

            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
        }
    }

    /// <summary>
    /// 1.驗證目前播放媒體
    /// 2.判斷媒體類型，並選擇適當的顯示方式 (模式：圖片/影片/網頁)
    /// 3.初始化Mod模塊
    ///  NewPath為true表示有用特定的模塊資料夾路徑，將模塊與媒體ID綁定，用於匹配Json檔案和模塊路徑
    /// 4.使用isMainMedia，讓ModManager決定載入模塊的方式
    /// </summary>
    void ValidateMedia()
    {
        // Other managers read the new media here; AppInUse is reset to false and the Kinect object
        // re-enabled before the type-specific setup.
        MMScheduleDataManager.Instance.MediaData = CurrentMedia;

        //如果為false，使Kinect管理器（KinectManager）中的GameObject隱藏，不再顯示。
        MMScheduleDataManager.Instance.AppInUse = false;

        //重新設置(有用到AnyAngle來重新啟動)
        if (KinectManager.Instance)
        {
            KinectManager.Instance.gameObject.SetActive(true);
        }

        IMMApplication mmApplication = DorvaRoInterop.Instance.Application;

        if (CurrentMedia != null)
        {
            // Order for a new media: Pulsar goto log, RabbitMQ consumer, start-play log, pipe
            // notice, then the browser is hidden until a Web media shows it again.
            ServerLogManager.Instance.UpdateEventPlayLogPulsar(CurrentMedia.Id, MediaSelector.SessionId, DateTime.Now, DBModelBase.Categories.EventGotoPlayLog);
            ConsumeRabbitmq(CurrentMedia.Id);
            ServerLogManager.Instance.UpdateEventStartPlayLog(CurrentMedia.Id, MediaSelector.SessionId, DateTime.Now); //媒體播放亮始
            DorvaRoInterop.Instance.MMPipeControl.SendCommand(MMCommand.ApplicationSwitched, CommandData.Default);
            WebBrowserController.Instance.browser.gameObject.SetActive(false); //關閉網頁

            //當前媒體是圖片
            if (CurrentMedia.Type == "Image")
            {
                mmApplication.MediaIsApp = false;
            }

            //當前媒體是影片
            else if (CurrentMedia.Type == "Video")
            {
                mmApplication.MediaIsApp = false;
            }

            //當前媒體是網頁
            else if (CurrentMedia.Type == "Web")  //Web會直接跳過Lua, mod
            {
                ModManager.Instance.UnloadAsync();
                mmApplication.MediaIsApp = false;
                // A web media's app data comes from Media_{Id}.json in the application's JSON
                // folder; for an Id of 42 that is Media_42.json, and an empty string is stored
                // when the file is absent.
                string jsonPath = Path.Combine(DorvaRoInterop.Instance.Application.JsonPath, string.Format("Media_{0}.json", MMScheduleDataManager.Instance.MediaData.Id));
                if (File.Exists(jsonPath))
                {
                    string AppDataBuffer = File.ReadAllText(jsonPath);
                    MMScheduleDataManager.Instance.AppDataString = AppDataBuffer;
                }
                else
                {
                    MMScheduleDataManager.Instance.AppDataString = "";
                }

                mmApplication.MediaIsApp = true;

                // Schedule, playlist, media and device Ids are handed to WayFindingManager before
                // the page loads.
                WayFindingManager.Instance.Schedule_ID = MMScheduleDataManager.Instance.PlaylistScheduleData.Id;
                WayFindingManager.Instance.Playlist_ID = MMScheduleDataManager.Instance.PlaylistData.Id;
                WayFindingManager.Instance.Media_ID = MMScheduleDataManager.Instance.MediaData.Id;
                WayFindingManager.Instance.Device_ID = MMDeviceManager.Instance.Id;

                // The browser is shown first: LoadUrl looks it up with GetComponentInChildren, which
                // skips an inactive object.
                WebBrowserController.Instance.browser.gameObject.SetActive(true); //打開網頁
                WebBrowserController.Instance.LoadUrl(CurrentMedia.FilePath);
            }

            else //此部份為MOD網頁，走這邊
            {
                try
                {
                    Debug.Log("DorvaRoMediaManager.Instance.MediaData.Id: " + MMScheduleDataManager.Instance.MediaData.Id);
                    mmApplication.MediaId = MMScheduleDataManager.Instance.MediaData.Id;
                    mmApplication.NewPath = DeviceData.NewPath;
                    // Both paths below load the file at JsonPath into AppDataString and the
                    // media's JsonData, storing an empty string when it is missing; they differ in
                    // how the mod is loaded.
                    mmApplication.IsCustomApp = string.Equals(MagicMirror.Main.DataManager.MediaData.Type, "CustomApp", StringComparison.OrdinalIgnoreCase);
                    mmApplication.MediaIsApp = true;

                    //常規模式 掛上MOD模塊
                    if (!mmApplication.NewPath && !mmApplication.IsCustomApp)
                    {
                        string AppDataPath = "";

                        //for new json path
                        AppDataPath = DorvaRoInterop.Instance.Application.JsonPath;

                        if (File.Exists(AppDataPath))
                        {
                            string AppDataBuffer = File.ReadAllText(AppDataPath);
                            MMScheduleDataManager.Instance.AppDataString = AppDataBuffer;
                            CurrentMedia.JsonData = AppDataBuffer;
                        }
                        else
                        {
                            MMScheduleDataManager.Instance.AppDataString = "";
                            CurrentMedia.JsonData = "";
                        }

                        ModManager.Instance.LoadMediaMod(CurrentMedia);
                    }

                    //要特別讀取的自訂路徑及JSON資料檔
                    else if (mmApplication.NewPath || mmApplication.IsCustomApp)
                    {
                        string AppDataPath = DorvaRoInterop.Instance.Application.JsonPath;

                        if (File.Exists(AppDataPath))
                        {
                            string AppDataBuffer = File.ReadAllText(AppDataPath);
                            MMScheduleDataManager.Instance.AppDataString = AppDataBuffer;
                            CurrentMedia.JsonData = AppDataBuffer;
                        }
                        else
                        {
                            MMScheduleDataManager.Instance.AppDataString = "";
                            CurrentMedia.JsonData = "";
                        }

                        //是否為MainMedia
                        var isMainMedia = false;
                        // isMainMedia comes from the playlist entry with the same Id and stays
                        // false for a media outside the playlist.
                        var playlistMedia = CurrentPlaylist.MediaLists.FirstOrDefault(pm => pm.Id == CurrentMedia.Id);

                        if (playlistMedia)
                        {
                            isMainMedia = playlistMedia.IsMainMedia;
                        }

                        ModManager.Instance.LoadMediaMod(CurrentMedia, isMainMedia, media =>
                        {
                            // Components are shown only when the finished load is still the
                            // current media, so a load that completes after a switch is not
                            // displayed.
                            if (media == MagicMirror.Main.DataManager.MediaData)
                            {
                                StartCoroutine(DisplayComponents());
                            }
                        });
                    }

                    //讀取mod可能有多個DB檔的路徑，但我只會使用一個DB檔，若沒有則使用其他副檔名
                    var DBFile = Directory.GetFiles(mmApplication.MediaAssetPath, "database.db", SearchOption.TopDirectoryOnly).FirstOrDefault();

                    // A database.db in the asset folder supplies both localization and layout;
                    // without it, the first Language.* file and LayoutInfo.db are used, the latter
                    // joined to MediaAssetPath by plain concatenation.
                    if (QuickMethods.IsNullOrEmpty(DBFile))
                    {
                        var languageFilePath = Directory.GetFiles(mmApplication.MediaAssetPath, "Language.*", SearchOption.TopDirectoryOnly)
                            .FirstOrDefault();
                        LocalizationManager.Instance.LoadLocalizedData(languageFilePath);
                        DorvaRoInterop.Instance.LayoutManager.LoadLayoutInfos(mmApplication.MediaAssetPath + "LayoutInfo.db");
                    }
                    else
                    {
                        LocalizationManager.Instance.LoadLocalizedData(DBFile);
                        DorvaRoInterop.Instance.LayoutManager.LoadLayoutInfos(DBFile);
                    }
                }

                catch (Exception e)
                {
                    // Any failure in the mod setup is only logged; the timer below still starts.
                    Debug.Log("Exception!!!");
                    Debug.Log(e.Message);
                    Debug.Log(e.StackTrace);
                }
            }

            //停止協程
            StopAllCoroutines();

            // The StopAllCoroutines just above has ended the previous media's timer and the
            // SetMediaEndTime loop from Start; for Photobooth media the UI asset path becomes
            // UIAssetMod/Photobooth/{MediaId} beside the Assets folder.
            if (MMScheduleDataManager.Instance.MediaData.SubType == "Photobooth")
            {
                UIAssetModManager.Instance.UIAssetModPath = new Uri(Path.Combine(Application.dataPath.Replace("Assets", ""), "UIAssetMod/" + MMScheduleDataManager.Instance.MediaData.SubType + "/" + mmApplication.MediaId));
            }

            //依媒體播放時長啟動切換協程
            delayChangeMedia = StartCoroutine(DelayChangeMedia(MMScheduleDataManager.Instance.MediaData.Duration));

        }

        else
        {
            // With no media, any mod is unloaded and every coroutine of this object stops, so
            // nothing advances the playlist.
            ModManager.Instance.UnloadAsync();
            // With no media (unloaded, or no schedule in force) the last web page is hidden too.
            WebBrowserController.Instance.browser.gameObject.SetActive(false);
            StopAllCoroutines();
        }
    }

    IEnumerator DisplayComponents()
    {
        // Waits, checking once per frame, until the app controller and its event data exist after
        // the mod loads.
        yield return new WaitUntil(() => LorbeRel.AppController.Main && LorbeRel.AppController.Main.EventData);

        foreach (var component in LorbeRel.AppController.Main.EventData.Components)
        {
            // Each component's name is used as both arguments to GetAsset; its states are set
            // before Initialize runs.
            var item = ModAssetManager.Instance.GetAsset(component.Name, component.Name);
            var comp = item.GetComponent<ComponentController>();

            if (comp)
            {
                comp.SetDisplayingStates(component.AppStates);
                comp.Initialize(component);
            }
        }
    }

    /// <summary>
    /// 根據媒體播放時長來決定是否重置播放延遲的協程
    /// </summary>
    public void ResetDelayChangeMedia()
    {
        // Only media of 30 seconds or less restart their timer on a key press. Longer media keep
        // their running timer; with no media there is none.
        if (!CurrentMedia || CurrentMedia.Duration > 30)
            return;

        // Only the media timer is stopped, so a coroutine of the media such as DisplayComponents
        // goes on, before the timer is restarted with the full duration.
        StopCoroutine(delayChangeMedia);
        // The duration comes from MMScheduleDataManager's media, which ValidateMedia set to
        // CurrentMedia.
        delayChangeMedia = StartCoroutine(DelayChangeMedia(MMScheduleDataManager.Instance.MediaData.Duration));
    }

    /// <summary>
    /// 以固定的秒數播放媒體，並且指定當帶入該秒數大於30秒時，下一個媒體播放的行為
    /// </summary>
    /// <param name="seconds"></param>
    /// <returns></returns>
    public IEnumerator DelayChangeMedia(float seconds)
    {
        // A duration of 0 or less never advances, so such media stay until changed some other way.
        MediaIsDisplaying = true;

        if (seconds > 0)
        {
            //媒體播放時長
            yield return new WaitForSeconds(seconds);

            // WaitForSeconds uses scaled time, so Time.timeScale stretches or shortens the display
            // time.
            MediaIsDisplaying = false;

            //當播放時長超過30秒
            if (seconds > 30f)
            {
                //當不是在主畫面撥放時，手動切換至下一個媒體(mod 網頁裡的)
                while (MMScheduleDataManager.Instance.AppInUse)
                {
                    // For media longer than 30 seconds, advancing waits while an app is in use,
                    // checking once a second. Example: a 60 s media with the app busy at 60 s
                    // moves on at the first check after it is freed.
                    yield return new WaitForSeconds(1);
                }

                PlaylistMediaSelector++;
            }
            else
            {
                // For media of 30 seconds or less, an app in use restarts the full timer. Example:
                // a 20 s media busy at 20 s gets another 20 s.
                if (MMScheduleDataManager.Instance.AppInUse)
                {
                    ResetDelayChangeMedia();
                }
                else
                {
                    PlaylistMediaSelector++;
                }

            }
        }


    }

    /// <summary>
    /// 抓取目前時間來決定目前要撥放的播放清單
    /// </summary>
    void UpdateCurrentPlaylist()
    {
        // The first schedule in list order that applies now wins.
        var playlistSchedule = GetCurrentSchedule(DeviceData.PlaylistSchedules);

        if (playlistSchedule != null)
        {
            MMScheduleDataManager.Instance.PlaylistScheduleData = playlistSchedule; //記錄當前PlaylistSchedule資料
            CurrentPlaylist = DeviceData.Playlists.Where(c => c.Id == playlistSchedule.PlaylistId.ToString()).FirstOrDefault();

            // The next check is set to the schedule's end time today, or tomorrow when that time
            // has passed. Example: at 14:20 with an end of 18:00, next is 18:00 today; at 19:00,
            // tomorrow at 18:00.
            if (playlistSchedule.EndTime.TimeOfDay < DateTime.Now.TimeOfDay)
            {
                nextPlaylistUpdateDateTime = DateTime.Now.AddDays(1).Date.Add(playlistSchedule.EndTime.TimeOfDay);
            }
            else
            {
                nextPlaylistUpdateDateTime = DateTime.Now.Date.Add(playlistSchedule.EndTime.TimeOfDay);
            }

        }
        else
        {
            CurrentPlaylist = null;
            // With no schedule in force the check repeats one minute later, so a starting schedule
            // is picked up within about a minute.
            nextPlaylistUpdateDateTime = DateTime.Now.AddMinutes(1);
        }


        Debug.Log(nextPlaylistUpdateDateTime);
    }

    private MMPlaylistSchedule GetCurrentSchedule(List<MMPlaylistSchedule> scheduleData)
    {
        // A Once schedule needs only its date range; other schedules must also match the current
        // day of week and time of day.
        return scheduleData.Where(c => c.InDateRange && (c.OccuranceType == "Once" || (c.InDayOfWeek && c.InTimeOfDay)))
            .FirstOrDefault();
    }

    private MMPlaylistSchedule GetNextSchedule(List<MMPlaylistSchedule> scheduleData)
    {
        // OrderBy computes GetNextStartTime for every schedule before the filter reads
        // LastestNextStartTime; schedules where that property holds the default DateTime are
        // skipped.
        return scheduleData.OrderBy(s => s.GetNextStartTime()).Where(s => s.LastestNextStartTime != default(DateTime)).FirstOrDefault();
    }
}
