/*
 * Drives an EDSDK camera from Unity. It opens a session, streams live view into a texture, takes
 * photos and videos, saves the results to disk and reports their paths through events. The SDK is
 * set up on the first OpenSession, which registers the event handlers, and from then on camera
 * events steer the flow. A change of EVF output starts the live view coroutine. Each new directory
 * item starts a download coroutine, which copies the file on a worker thread, may convert video,
 * raises the load events, can reopen live view and then drives focus. Photo capture runs on its
 * own thread, and flags such as IsTakingPhoto, _downloadingImage, testShot and downloadVideo carry
 * state between these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using LorbeRel;
using LorbeRel.DSLR;
using Newtonsoft.Json;
using NReco.VideoConverter;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Profiling;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class DSLRManager : ManagerBehaviour<DSLRManager>, IDSLRManager
{
    /// <summary>
    /// Monitor lock shared by the shutter commands, the file download thread, the video conversion
    /// thread and each live view frame fetch, so these never talk to the camera at once. C# locks
    /// are reentrant, so PressShutterButton can take it again inside StartTakePhoto's retry loop on
    /// the same thread.
    /// </summary>
    private readonly object LVlock = new object();

    private bool _4Rsize;
    /// <summary>
    /// Bytes of the most recent live view frame. DownloadLiveView replaces them and Update decodes
    /// them into liveViewTexture.
    /// </summary>
    private byte[] byteMessage;

    /// <summary>
    /// Set while StartDownloadImage handles an item. ObjectEventHandler ignores new items until it
    /// is cleared, and TakePhoto clears it before each shot.
    /// </summary>
    private bool _downloadingImage;
    private Coroutine downloadImageCoroutine;

    private Coroutine liveViewCoroutine;
    private Coroutine focusCoroutine;
    /// <summary>
    /// Path of the last file created for a download. TakePhoto reports it unchanged when no session
    /// is open.
    /// </summary>
    private string filePath = "";

    private Texture2D liveViewTexture;
    private string logPath;
    private NReco.VideoConverter.FFMpegConverter converter;
    private List<DSLRCamera> OutCamList = new List<DSLRCamera>();
    private Thread DisposeThread;
    /// <summary>
    /// Fixed list handed out by GetExposureList, unlike the ISO, aperture and shutter lists, which
    /// are read from the camera.
    /// </summary>
    private List<int> ExposureCompensationList = new List<int>
    {
        224, 227, 228, 229, 232, 235, 236, 237, 240, 243, 244, 245, 248, 251, 252, 253,
        0, 3, 4, 5, 8, 11, 12, 13, 16, 19, 20, 21, 24, 27, 28, 29, 32,
    };
    /// <summary>
    /// Set by CloseLiveView(true). When the live view loop ends, it starts a photo or filming,
    /// chosen by CaptureManager's last capture mode.
    /// </summary>
    private bool takePhotoAfterLiveView;
    /// <summary>
    /// Set when a photo or recording had to close live view first. StartDownloadImage reopens live
    /// view and clears it.
    /// </summary>
    private bool turnOnLiveViewAfterTakePhoto;
    private bool testShot;
    /// <summary>
    /// While set, the next downloaded item is saved as a .MOV and converted.
    /// </summary>
    private bool downloadVideo;
    private float timer;
    /// <summary>
    /// Settings that StartTakePhoto's thread applies before shooting. They are reset to the saved
    /// CaptureSetting on session open and after a test shot.
    /// </summary>
    private LorbeRel.DSLR.CaptureSetting tempCaptureSetting;
    private WaitForSecondsRealtime _waitForSecondsRealtime;

    public event Action OnCameraAdded;
    public event Action OnCameraRemoved;
    public event Action<string> OnImageLoaded;
    public event Action<string> OnTestShotLoaded;

    public event EDSDK.EdsCameraAddedHandler SDKCameraAddedEvent;
    public event EDSDK.EdsStateEventHandler SDKStateEvent;
    public event EDSDK.EdsPropertyEventHandler SDKPropertyEvent;
    public event EDSDK.EdsObjectEventHandler SDKObjectEvent;

    /// <summary>
    /// A camera counts as detected once one is chosen and its SDK reference is nonzero. The setting
    /// getters return defaults otherwise.
    /// </summary>
    public bool IsCameraDetected => MainCamera != null && MainCamera.Ref != IntPtr.Zero;
    public bool IsLiveViewOn { get; private set; }

    public bool IsEDSDKInitialized { get; private set; }

    public bool IsTakingPhoto { get; private set; }

    private DSLRCamera MainCamera { get; set; }

    public bool CameraSessionOpen { get; private set; }

    public bool IsFilming { get; private set; }

    /// <summary>
    /// Handle capture failure
    /// </summary>
    private CustomError Error
    {
        // Reading always gives OK, whatever was assigned.
        get => CustomError.OK;
        // Assigning CaptureFail is how the capture paths report a failed shot: the busy flags are
        // dropped and OnImageLoaded gets an empty path. Other values do nothing.
        set
        {
            switch (value)
            {
                case CustomError.CaptureFail:
                    if (IsTakingPhoto)
                        IsTakingPhoto = false;
                    if (IsFilming)
                        IsFilming = false;
                    if (OnImageLoaded != null) OnImageLoaded(string.Empty);
                    break;
            }
        }
    }

    public DSLRSetting DSLRSetting { get; private set; }
    /// <summary>
    /// The file is read once in Initialize and rewritten by SaveCameraSetting.
    /// </summary>
    private string DSLRSettingJsonPath => $"{Application.dataPath}/Json/DSLRSetting.json";

    protected override void Awake()
    {
        // Only the singleton instance is assigned here. The SDK is set up later, on the first
        // OpenSession.
        _instance = this;
    }

    private void Start()
    {
        logPath = $"{Application.dataPath}/Logs/Log_DSLR.txt";

        // Log writes only if this file exists, so it is created empty here.
        if (!QuickMethods.FileExist(logPath))
            File.Create(logPath).Dispose();

        // One wait object is reused for every live view frame, so each frame fetch waits about one
        // fixed time step in real time.
        _waitForSecondsRealtime = new WaitForSecondsRealtime(Time.fixedDeltaTime);
    }

    private void Initialize()
    {
        Log("------------------------------------ EDSDK Initialized ------------------------------------");
        //Unity has a fault that resets itself when loaded scene, the previous memory reference needs to be released.
        EDSDK.EdsTerminateSDK();

        // True only when the SDK returns 0. OpenSession stops if it stays false.
        IsEDSDKInitialized = EDSDK.EdsInitializeSDK() == 0;

        if (QuickMethods.FileExist(DSLRSettingJsonPath))
        {
            // A file that fails to parse is ignored and leaves DSLRSetting null, so defaults are
            // built and written below. A missing file is first created empty and goes the same
            // way.
            try
            {
                DSLRSetting = JsonConvert.DeserializeObject<DSLRSetting>(File.ReadAllText(DSLRSettingJsonPath));
            }
            catch
            {
            }
        }
        else
            File.Create(DSLRSettingJsonPath).Dispose();

        if (DSLRSetting == null)
        {
            DSLRSetting = new DSLRSetting();
            DSLRSetting.CameraMode = CameraMode.PhotoMode;
            DSLRSetting.LiveViewSetting = CameraSettingController.Instance.GetLiveViewSetting(LiveViewSettingValue.Brightness_50);
            DSLRSetting.CaptureSetting = CameraSettingController.Instance.GetCaptureSettingByCameraMode(CameraMode.PhotoMode);
            SaveCameraSetting(DSLRSetting);
            Debug.Log("DSLR: No setting found, reset to default value");
        }

        // The handlers are kept in these events, and OpenSession passes the events to the SDK for
        // the chosen camera.
        SDKObjectEvent += ObjectEventHandler;
        SDKStateEvent += StateEventHandler;
        SDKCameraAddedEvent += CameraAddedEvent;
        SDKPropertyEvent += PropertyEventHandler;
    }

    private void Update()
    {
        // The whole frame is decoded again every Update, even when no new frame has arrived.
        // LoadImage resizes the 1x1 placeholder to the decoded image.
        if (IsLiveViewOn)
            if (byteMessage is { Length: > 0 })
            {
                liveViewTexture.LoadImage(byteMessage);
                liveViewTexture.Apply();
            }
    }

    private void FixedUpdate()
    {
        timer += Time.unscaledDeltaTime;
        // Unscaled time adds up here. After 900 seconds (15 minutes) of live view, live view is
        // closed and reopened in the same step (its settings applied again, the frame loop goes
        // on), and the timer resets.
        if (timer >= 900f)
            if (IsLiveViewOn)
            {
                Log("DSLR: Restart Live View");
                timer = 0;
                CloseLiveView();
                StartLiveView();
            }
    }

    private void OnApplicationQuit()
    {
        CloseSession(true); //Close all the DSLR ref and session, as Quit event will not call OnDestroy on Singleton Manager
    }

    /// <summary>
    /// Rebuilds the one shared OutCamList on each call, so a list returned earlier changes with the
    /// next call. Each entry wraps the SDK child handle at that index.
    /// </summary>
    public List<DSLRCamera> GetCameraList()
    {
        OutCamList.Clear();

        EDSDK.EdsGetCameraList(out var CamList);
        EDSDK.EdsGetChildCount(CamList, out var count);

        for (var i = 0; i < count; i++)
        {
            EDSDK.EdsGetChildAtIndex(CamList, i, out var Cam);
            OutCamList.Add(new DSLRCamera(Cam));
        }

        return OutCamList;
    }

    public DSLRCamera GetDefaultCamera()
    {
        if (GetCameraList().Count == 0)
        {
            Debug.LogError("DSLR: No camera detected");
            Log("DSLR: No camera detected");
            return null;
        }

        var result = GetCameraList()[0] ?? null;

        if (result != null) Debug.Log("DSLR: Camera detected");

        return result;
    }

    /// <summary>
    /// Sets up the SDK on first use and opens a session on the first camera found. Nothing happens
    /// if the SDK fails to start or no camera is present.
    /// </summary>
    public void OpenSession()
    {
        if (!IsEDSDKInitialized) Initialize();

        if(!IsEDSDKInitialized)
            return;
        
        var cam = GetDefaultCamera();

        if (cam != null)
            OpenSession(cam);
    }

    public void OpenSession(DSLRCamera NewCamera)
    {
        if (CameraSessionOpen) CloseSession(); //Close current session if session is Open before new session is open.

        if (NewCamera != null)
        {
            // MainCamera is replaced before the open is tried. After a failed open it holds the
            // new camera while CameraSessionOpen stays false.
            MainCamera = NewCamera;

            if (EDSDK.EdsOpenSession(MainCamera.Ref) != EDSDK.EdsError.EDS_ERR_OK)
            {
                Debug.LogError("DSLR: Open session failed");
                Log("DSLR: Open session failed");
                return;
            }

            // Handlers are attached only once the session is open. From here on, camera events
            // drive downloads and live view.
            EDSDK.EdsSetCameraStateEventHandler(MainCamera.Ref, EDSDK.StateEvent_All, SDKStateEvent,
                IntPtr.Zero);
            EDSDK.EdsSetObjectEventHandler(MainCamera.Ref, EDSDK.ObjectEvent_All, SDKObjectEvent, IntPtr.Zero);
            EDSDK.EdsSetCameraAddedHandler(SDKCameraAddedEvent, IntPtr.Zero);
            EDSDK.EdsSetPropertyEventHandler(MainCamera.Ref, EDSDK.PropertyEvent_All, SDKPropertyEvent, IntPtr.Zero);
            CameraSessionOpen = true;

            // For each new session, the autofocus mode property is set to 0 and the save target is
            // set to the PC. The capture settings and host capacity are applied after that.
            SetSetting(EDSDK.PropID_AFMode, 0);
            //Change parameters to save to pc instead, so that the photo can be saved without a memory card in the camera.
            SetSetting(EDSDK.PropID_SaveTo, 2);
            // Applies the saved CaptureSetting and makes it the pending tempCaptureSetting.
            ResetCameraAttributes("DSLR Manager - Open Session");
            SetCapacity();
        }
    }

    public void CloseSession()
    {
        CloseSession(false);
    }

    /// <summary>
    /// Does nothing when no session is open. Live view is flagged off first, so its loop ends at
    /// its next step. With dispose set, the SDK is also terminated. IsEDSDKInitialized is cleared
    /// only when that succeeds, so a later OpenSession initializes the SDK again.
    /// </summary>
    private void CloseSession(bool dispose)
    {
        if (CameraSessionOpen)
        {
            CloseLiveView();

            if (MainCamera != null)
            {
                Debug.Log("DSLR: Releasing camera");
                EDSDK.EdsCloseSession(MainCamera.Ref);
                EDSDK.EdsRelease(MainCamera.Ref);
                CameraSessionOpen = false;
                Debug.Log("DSLR: Camera sesson closed");
                if (dispose)
                {
                    if (EDSDK.EdsTerminateSDK() == EDSDK.EdsError.EDS_ERR_OK)
                    {
                        IsEDSDKInitialized = false;
                        Debug.Log("DSLR: EDSDK terminated successfully");
                    }
                    else
                    {
                        Debug.LogError("DSLR: EDSDK terminated failed");
                        Log("DSLR: EDSDK terminated failed");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only flags live view on and switches EVF output to the PC. The frame loop itself is started
    /// by PropertyEventHandler when the camera reports that property change. Live view settings
    /// from DSLRSetting replace the capture settings here.
    /// </summary>
    public void StartLiveView()
    {
        if (!IsLiveViewOn)
            if (CameraSessionOpen)
            {
                IsLiveViewOn = true;

                if (liveViewTexture == null) liveViewTexture = new Texture2D(1, 1);

                ResetLiveViewAttributes("DSLR Manager - Start Live View");
                //Start live view.
                SetSetting(EDSDK.PropID_Evf_OutputDevice, (uint) EDSDK.EvfOutputDevice.PC); 
            }
    }

    /// <summary>
    /// Get Texture of Live View
    /// </summary>
    /// <returns>Texture</returns>
    public Texture GetLiveView()
    {
        return liveViewTexture;
    }

    public void CloseLiveView()
    {
        // The live view loop ends by itself once IsLiveViewOn is cleared, and then releases its
        // streams and turns EVF output off. Image downloads and focus passes carry on.
        CloseLiveView(false);
    }

    private void CloseLiveView(bool takePhotoAfter)
    {
        IsLiveViewOn = false;
        // takePhotoAfter tells the ending live view loop whether to start a capture. A plain close
        // also cancels a pending one.
        takePhotoAfterLiveView = takePhotoAfter;
    }

    public void TakePhoto()
    {
        TakePhoto(DSLRSetting.CaptureSetting);
    }

    /// <summary>
    /// Without a session, listeners get the current filePath at once and nothing is shot. A call
    /// made while a shot is in progress is refused. With live view on, the shot is deferred: live
    /// view closes, its loop starts the capture when it ends, and live view reopens after the
    /// download.
    /// </summary>
    public void TakePhoto(LorbeRel.DSLR.CaptureSetting captureSetting)
    {
        if (!CameraSessionOpen)
        {
            if (OnImageLoaded != null) OnImageLoaded(filePath);
            if (testShot)
                if (OnTestShotLoaded != null)
                    OnTestShotLoaded(filePath);
            return;
        }
        if (IsTakingPhoto)
        {
            Debug.LogError("DSLR: Taking photo, try again later");
            Log("DSLR: Taking photo, try again later");
            return;
        }

        tempCaptureSetting = captureSetting;
        IsTakingPhoto = true;
        _downloadingImage = false;

        if (IsLiveViewOn)
        {
            CloseLiveView(true);
            turnOnLiveViewAfterTakePhoto = true;
        }
        else StartTakePhoto();
    }

    public void TakeTestShot()
    {
        TakeTestShot(DSLRSetting.CaptureSetting);
    }

    /// <summary>
    /// testShot routes the next downloaded JPEG to OnTestShotLoaded instead of OnImageLoaded. It is
    /// cleared once that download is handled.
    /// </summary>
    public void TakeTestShot(LorbeRel.DSLR.CaptureSetting captureSetting)
    {
        testShot = true;
        TakePhoto(captureSetting);
    }

    //Press the shutter of the camera, mode is Press/Half pres/Full press
    public uint PressShutterButton(EDSDK.EdsShutterButton state)
    {
        // Each shutter command goes through LVlock, so it waits for any frame fetch, file download
        // or conversion in progress.
        lock (LVlock)
        {
            return EDSDK.EdsSendCommand(MainCamera.Ref, EDSDK.CameraCommand_PressShutterButton, (int)state);
        }
    }

    private void StartTakePhoto(bool AF = true)
    {
        // Without an initialized SDK, the shot fails at once through Error, so listeners still get
        // their empty-path callback.
        if (!IsEDSDKInitialized)
        {
            Debug.LogError("DSLR: EDSDK not initialized");
            Log("DSLR: EDSDK not initialized");
            Error = CustomError.CaptureFail;
            return;
        }

        Log($"DSLR: Start Take Photo [{ConvertToMB(Profiler.GetTotalReservedMemoryLong()).ToString()}MB]");

        // The shot runs on a new thread so that its sleeps do not stall Unity. Each busy try costs
        // its 50 ms pause plus TakePicture's own pauses. A busy half press costs 250 ms, so ten
        // busy replies take about 2.5 seconds. A busy full press costs 350 ms, so ten take about
        // 3.5 seconds.
        new Thread(() =>
        {
            var busyCount = 0;
            uint err = 0;

            // tempCaptureSetting is written before the lock is taken. Only the shutter sequence
            // waits for LVlock.
            SetCameraAttributes(tempCaptureSetting);

            lock (LVlock)
            {
                while (busyCount < 10)
                {
                    err = TakePicture(AF);

                    if (err == EDSDK.EdsError.EDS_ERR_DEVICE_BUSY)
                    {
                        Debug.LogError("DSLR: Camera Busy");
                        busyCount++;
                        Thread.Sleep(50);
                    }
                    else break;
                }
            }

            // After 10 busy replies, one half-press and release cycle is sent before a single last
            // attempt. filePath is cleared whatever the result. A shot that still fails is reported as
            // a capture failure, since no download event will come for it.
            if (err == EDSDK.EdsError.EDS_ERR_DEVICE_BUSY)
            {
                PressShutterButton(EDSDK.EdsShutterButton.CameraCommand_ShutterButton_Halfway);
                Thread.Sleep(100);
                PressShutterButton(EDSDK.EdsShutterButton.CameraCommand_ShutterButton_OFF);
                Thread.Sleep(100);
                err = TakePicture(AF);
                Debug.Log(err == 0 ? "DSLR: Take photo success" : "DSLR: Take photo failed");
                Log(err == 0 ? "DSLR: Take photo success" : "DSLR: Take photo failed");
                filePath = string.Empty;
            }
            else if (err == EDSDK.EdsError.EDS_ERR_FOCUS_FAIL)
            {
                Debug.LogError("DSLR: Camera focus failed");
                Log("DSLR: Camera focus failed");
                // After a focus failure, the shutter is pressed fully without AF and err takes
                // that press's result. A shot taken this way counts as a success.
                err = PressShutterButton(EDSDK.EdsShutterButton.CameraCommand_ShutterButton_CompletelyNonAF);
                Thread.Sleep(100);
                PressShutterButton(EDSDK.EdsShutterButton.CameraCommand_ShutterButton_OFF);
            }

            if (err != EDSDK.EdsError.EDS_ERR_OK) Error = CustomError.CaptureFail;
        }).Start();
    }

    /// <summary>
    /// With AF, a half press comes first, and any error there releases the button and is returned
    /// without a full press. Otherwise a full non-AF press follows and its result is returned. The
    /// button is always released, and each command is followed by a 100 ms pause, so a good AF shot
    /// takes about 300 ms.
    /// </summary>
    public uint TakePicture(bool AF = true)
    {
        uint err = 0;
        if (AF)
        {
            err = PressShutterButton(EDSDK.EdsShutterButton.CameraCommand_ShutterButton_Halfway);
            Thread.Sleep(100);
            if (err != EDSDK.EdsError.EDS_ERR_OK)
            {
                PressShutterButton(EDSDK.EdsShutterButton.CameraCommand_ShutterButton_OFF);
                Thread.Sleep(100);
                return err;
            }
        }
        err = PressShutterButton(EDSDK.EdsShutterButton.CameraCommand_ShutterButton_CompletelyNonAF);
        Thread.Sleep(100);
        PressShutterButton(EDSDK.EdsShutterButton.CameraCommand_ShutterButton_OFF);
        Thread.Sleep(100);
        return err;
    }

    /// <summary>
    /// Same deferral as TakePhoto. With live view on, filming is started by the live view loop once
    /// it ends, if the last capture mode is video; otherwise filming starts now.
    /// </summary>
    public void RecordVideo()
    {
        if (IsLiveViewOn)
        {
            CloseLiveView(true);
            turnOnLiveViewAfterTakePhoto = true;
        }
        else StartFilming();
    }

    public void StopRecordVideo()
    {
        StopFilming();
    }

    private void StartFilming()
    {
        // This makes the next downloaded item be treated as video. It is cleared after a
        // successful download, or when the recording fails to start.
        downloadVideo = true;

        // EVF output goes to the PC here while IsLiveViewOn is false, so PropertyEventHandler
        // starts no frame loop. SaveTo is switched away from the session value 2 until
        // StopFilming. IsFilming is set before the record command and cleared again by Error if
        // that command fails.
        if (!IsFilming)
        {
            SetSetting(EDSDK.PropID_Evf_OutputDevice,(uint)EDSDK.EvfOutputDevice.PC);
            SetSetting(EDSDK.PropID_SaveTo, 1);
            IsFilming = true;
            if (EDSDK.EdsSetPropertyData(MainCamera.Ref, EDSDK.PropID_Record, 0, sizeof(uint), 4) ==
                EDSDK.EdsError.EDS_ERR_OK)
            {
                Debug.Log("DSLR: Start recording");
            }
            else
            {
                Debug.LogError("DSLR: Record failed");
                downloadVideo = false;
                Error = CustomError.CaptureFail;
            }
        }
    }
    
    /// <summary>
    /// Writes 0 to the record property, restores SaveTo to the session value 2, and clears
    /// IsFilming even if stopping fails. The clip then arrives as a new directory item and is
    /// downloaded as video while downloadVideo is still set.
    /// </summary>
    private void StopFilming()
    {
        if (IsFilming)
        {
            var err = EDSDK.EdsSetPropertyData(MainCamera.Ref, EDSDK.PropID_Record, 0, sizeof(uint), 0);
            SetSetting(EDSDK.PropID_SaveTo, 2);
            IsFilming = false;
            if (err == EDSDK.EdsError.EDS_ERR_OK) Debug.Log("DSLR: Stop filming Successfull");
        }
    }

    /// <summary>
    /// Any earlier download coroutine is stopped before the new one starts, so at most one
    /// coroutine runs.
    /// </summary>
    private void DownloadImage(IntPtr inRef, bool isVideo = false)
    {
        Log("DSLR: Download Image Event");
        if (downloadImageCoroutine != null)
        {
            StopCoroutine(downloadImageCoroutine);
            downloadImageCoroutine = null;
        }

        downloadImageCoroutine = StartCoroutine(StartDownloadImage(inRef, isVideo));
    }

    /// <summary>
    /// Runs on a worker thread under LVlock. It copies the item into the file stream in 1 MiB
    /// chunks, marks the download complete and releases both handles.
    /// </summary>
    private void DownloadData(IntPtr ObjectPointer, IntPtr stream)
    {
        var log = "DLSR: Download Image Thread Started";
        Log(log);
        Debug.Log(log);
        var dirInfo = new EDSDK.EdsDirectoryItemInfo();

        lock (LVlock)
        {
            EDSDK.EdsGetDirectoryItemInfo(ObjectPointer, out dirInfo);

            //Buffer size for downloading
            uint bufsize = 0x1000 * 0x100;

            //now let's download the thing.
            var bytesLeft = dirInfo.Size;
            do
            {
                // Once less than one chunk is left, the chunk shrinks to a multiple of 512, and a
                // remainder of at most 512 bytes goes in the final call. For 2,500,000 bytes, two
                // 1,048,576-byte chunks leave 402,848; the next chunk is 786 × 512 = 402,432,
                // leaving 416 bytes for the last call.
                if (bytesLeft < bufsize) bufsize = (uint) (bytesLeft / 512) * 512;

                bytesLeft -= bufsize;

                EDSDK.EdsDownload(ObjectPointer, bufsize, stream);
            } while (bytesLeft > 512);

            EDSDK.EdsDownload(ObjectPointer, (uint) bytesLeft, stream);
            EDSDK.EdsDownloadComplete(ObjectPointer);

            if (stream != IntPtr.Zero) EDSDK.EdsRelease(stream);

            if (ObjectPointer != IntPtr.Zero) EDSDK.EdsRelease(ObjectPointer);

            log = "DLSR: Download Image Thread Ended";
            Log(log);
            Debug.Log(log);
        }
    }

    
    /// <summary>
    /// Treats any nonzero SDK return as an error. Callers here pass no line number, so 0 is logged.
    /// </summary>
    private bool ErrorDetected(uint function, int lineNum = 0)
    {
        if (function == 0) return false;
        Debug.LogError($"EDSDK: Error found on line:{lineNum.ToString()}");
        return true;
    }

    /// <summary>
    /// Replaces the settings in memory and overwrites the JSON file at once.
    /// </summary>
    public void SaveCameraSetting(LorbeRel.DSLR.DSLRSetting setting)
    {
        DSLRSetting = setting;
        var str = JsonConvert.SerializeObject(DSLRSetting);
        File.WriteAllText(DSLRSettingJsonPath, str);
    }

    /// <summary>
    /// Returns the raw SDK value of the chosen property. It returns 0 when no camera is detected,
    /// the read fails or the setting has no case, so 0 also means failure. FileFormat reads the AE
    /// mode property.
    /// </summary>
    public int GetCameraSetting(CameraSetting setting)
    {
        if (IsCameraDetected)
        {
            uint inPropertyData = 0;
            switch (setting)
            {
                case CameraSetting.AVAuto:
                    if (EDSDK.EdsGetPropertyData(MainCamera.Ref, EDSDK.PropID_Av, 0, out inPropertyData) ==
                        EDSDK.EdsError.EDS_ERR_OK)
                        return (int) inPropertyData;
                    break;
                case CameraSetting.TVAuto:
                    if (EDSDK.EdsGetPropertyData(MainCamera.Ref, EDSDK.PropID_ShutterSpeed, 0, out inPropertyData) ==
                        EDSDK.EdsError.EDS_ERR_OK)
                        return (int) inPropertyData;
                    break;
                case CameraSetting.ISOAuto:
                    if (EDSDK.EdsGetPropertyData(MainCamera.Ref, EDSDK.PropID_ISOSpeed, 0, out inPropertyData) ==
                        EDSDK.EdsError.EDS_ERR_OK)
                        return (int) inPropertyData;
                    break;
                case CameraSetting.Exposure:
                    if (EDSDK.EdsGetPropertyData(MainCamera.Ref, EDSDK.PropID_ExposureCompensation, 0,
                            out inPropertyData) ==
                        EDSDK.EdsError.EDS_ERR_OK)
                        return (int) inPropertyData;
                    break;
                case CameraSetting.WhiteBalance:
                    if (EDSDK.EdsGetPropertyData(MainCamera.Ref, EDSDK.PropID_WhiteBalance, 0, out inPropertyData) ==
                        EDSDK.EdsError.EDS_ERR_OK)
                        return (int) inPropertyData;
                    break;
                case CameraSetting.FileFormat:
                    if (EDSDK.EdsGetPropertyData(MainCamera.Ref, EDSDK.PropID_AEModeSelect, 0, out inPropertyData) ==
                        EDSDK.EdsError.EDS_ERR_OK)
                        return (int) inPropertyData;
                    break;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the field itself, so a caller that changes the list changes it for every later call.
    /// </summary>
    public List<int> GetExposureList()
    {
        return ExposureCompensationList;
    }

    public List<int> GetISOList()
    {
        return GetSettingList(EDSDK.PropID_ISOSpeed);
    }

    public List<int> GetApertureList()
    {
        return GetSettingList(EDSDK.PropID_Av);
    }

    public List<int> GetShutterList()
    {
        return GetSettingList(EDSDK.PropID_ShutterSpeed);
    }

    /// <summary>
    /// Only the six listed property IDs are allowed; any other throws ArgumentException while a
    /// camera is detected. The SDK's description array is cut to its first NumElements entries.
    /// Without a camera, the method logs and returns null.
    /// </summary>
    public List<int> GetSettingList(uint PropID)
    {
        var desc = new EDSDK.EdsPropertyDesc();
        if (IsCameraDetected)
        {
            if (PropID == EDSDK.PropID_AEModeSelect ||
                PropID == EDSDK.PropID_ISOSpeed ||
                PropID == EDSDK.PropID_Av ||
                PropID == EDSDK.PropID_ShutterSpeed ||
                PropID == EDSDK.PropID_MeteringMode ||
                PropID == EDSDK.PropID_ExposureCompensation)
            {
                EDSDK.EdsGetPropertyDesc(MainCamera.Ref, PropID, out desc);
                return desc.PropDesc.Take(desc.NumElements).ToList();
            }

            throw new ArgumentException("Method cannot be used with this Property ID");
        }

        Debug.LogError("DSLR: Camera not detected");
        Log("DSLR: Camera not detected");
        return null;
    }

    /// <summary>
    /// Asks the SDK for the property's size first, then writes the value with that size. Throws
    /// when the camera reference is zero. Error codes from either SDK call go unchecked.
    /// </summary>
    public void SetSetting(uint PropID, uint Value)
    {
        int size;
        EDSDK.EdsDataType type;

        if (MainCamera.Ref != IntPtr.Zero)
        {
            EDSDK.EdsGetPropertySize(MainCamera.Ref, PropID, 0, out type, out size);
            EDSDK.EdsSetPropertyData(MainCamera.Ref, PropID, 0, size, Value);
        }
        else throw new ArgumentNullException("Camera or camera reference is null/zero");
    }

    /// <summary>
    /// Each CameraSetting maps to one SDK property. The int is cast to uint, so -1 becomes
    /// 4294967295.
    /// </summary>
    public void SetCameraSetting(CameraSetting setting, int value)
    {
        switch (setting)
        {
            case CameraSetting.AVAuto:
                SetSetting(EDSDK.PropID_Av, (uint) value);
                break;
            case CameraSetting.TVAuto:
                SetSetting(EDSDK.PropID_ShutterSpeed, (uint) value);
                break;
            case CameraSetting.ISOAuto:
                SetSetting(EDSDK.PropID_ISOSpeed, (uint) value);
                break;
            case CameraSetting.Exposure:
                SetSetting(EDSDK.PropID_ExposureCompensation, (uint) value);
                break;
            case CameraSetting.WhiteBalance:
                SetSetting(EDSDK.PropID_WhiteBalance, (uint) value);
                break;
            case CameraSetting.FileFormat:
                SetSetting(EDSDK.PropID_AEModeSelect, (uint) value);
                break;
        }
    }

    /// <summary>
    /// ISO, aperture and shutter speed are turned into SDK codes by CameraValues and written in
    /// that order. SetLiveViewAttributes does the same for live view.
    /// </summary>
    public void SetCameraAttributes(LorbeRel.DSLR.CaptureSetting captureSetting)
    {
        SetCameraSetting(CameraSetting.ISOAuto, (int)CameraValues.ISO(captureSetting.ISO));
        SetCameraSetting(CameraSetting.AVAuto, (int)CameraValues.AV(captureSetting.Aperture));
        SetCameraSetting(CameraSetting.TVAuto, (int)CameraValues.TV(captureSetting.ShutterSpeed));
        
        CameraSettingController.Instance.DebugLog("Camera photo - ISO: " + captureSetting.ISO);
        CameraSettingController.Instance.DebugLog("Camera photo - Aperture: " + captureSetting.Aperture);
        CameraSettingController.Instance.DebugLog("Camera photo - ShutterSpeed: " + captureSetting.ShutterSpeed);
        CameraSettingController.Instance.DebugLog("///////////////////////////////////////////////////////////");
    }

    private void ResetCameraAttributes(string message)
    {
        CameraSettingController.Instance.DebugLog("////////////////" + message + "////////////////");
        CameraSettingController.Instance.DebugLog("Reset capture setting");
        
        tempCaptureSetting = DSLRSetting.CaptureSetting;
        SetCameraAttributes(tempCaptureSetting);
    }

    public void SetLiveViewAttributes(LorbeRel.DSLR.LiveViewSetting liveSetting)
    {
        SetCameraSetting(CameraSetting.ISOAuto, (int)CameraValues.ISO(liveSetting.ISO));
        SetCameraSetting(CameraSetting.AVAuto, (int)CameraValues.AV(liveSetting.Aperture));
        SetCameraSetting(CameraSetting.TVAuto, (int)CameraValues.TV(liveSetting.ShutterSpeed));
        
        CameraSettingController.Instance.DebugLog("Camera live view - ISO: " + liveSetting.ISO);
        CameraSettingController.Instance.DebugLog("Camera live view - Aperture: " + liveSetting.Aperture);
        CameraSettingController.Instance.DebugLog("Camera live view - ShutterSpeed: " + liveSetting.ShutterSpeed);
        CameraSettingController.Instance.DebugLog("///////////////////////////////////////////////////////////");
    }

    private void ResetLiveViewAttributes(string message)
    {
        CameraSettingController.Instance.DebugLog("////////////////" + message + "////////////////");
        CameraSettingController.Instance.DebugLog("DSLR: Reset live view setting");
        SetLiveViewAttributes(DSLRSetting.LiveViewSetting);
    }

    private uint SetCapacity()
    {
        var capacity = new EDSDK.EdsCapacity
        {
            NumberOfFreeClusters = int.MaxValue, //We need 32bit for number of free clusters
            BytesPerSector = 0x1000, //Fix to 4k
            Reset = 1
        };
        return EDSDK.EdsSetCapacity(MainCamera.Ref, capacity);
    }

    /// <summary>
    /// Builds a new h × w texture, moving each pixel (i, j) to index (i + 1) × h − j − 1. For a 3 ×
    /// 2 texture, pixel (0, 0) lands at index 1 and pixel (2, 1) at index 4. With clockwise set,
    /// the source index is mirrored from the end, which turns the image a further 180 degrees.
    /// </summary>
    private Texture2D RotateTexture(Texture2D originalTexture, bool clockwise)
    {
        var original = originalTexture.GetPixels32();
        var rotated = new Color32[original.Length];
        var w = originalTexture.width;
        var h = originalTexture.height;

        int iRotated, iOriginal;

        for (var j = 0; j < h; ++j)
        for (var i = 0; i < w; ++i)
        {
            iRotated = (i + 1) * h - j - 1;
            iOriginal = clockwise ? original.Length - 1 - (j * w + i) : j * w + i;
            rotated[iRotated] = original[iOriginal];
        }

        var rotatedTexture = new Texture2D(h, w);
        rotatedTexture.SetPixels32(rotated);
        rotatedTexture.Apply();
        return rotatedTexture;
    }

    #region EDSDK Event Code

    /// <summary>
    /// Both event kinds start a download unless one is already in progress. downloadVideo decides
    /// whether the item is handled as video.
    /// </summary>
    private uint ObjectEventHandler(uint inEvent, IntPtr inRef, IntPtr inContext)
    {
        //If new object is created from camera. Probably new photo taken or video clip taken.
        //DirItemRequestTransfer | DirItemCreated
        switch (inEvent)
        {
            case EDSDK.ObjectEvent_DirItemCreated:
                if (!_downloadingImage)
                    //Download image from camera.
                    DownloadImage(inRef, downloadVideo);
                break;
            case EDSDK.ObjectEvent_DirItemRequestTransfer:
                if (!_downloadingImage)
                    //Download image from camera.
                    DownloadImage(inRef, downloadVideo);
                break;
        }
        return EDSDK.EdsError.EDS_ERR_OK;
    }

    private uint StateEventHandler(uint inEvent, uint inEventData, IntPtr inContext)
    {
        return EDSDK.EdsError.EDS_ERR_OK;
    }

    /// <summary>
    /// When EVF output changes while live view is flagged on, any running frame loop is stopped and
    /// a new one is started. Writes to this property while the flag is off start nothing. Examples
    /// are the reset at the end of the loop and the write in StartFilming.
    /// </summary>
    private uint PropertyEventHandler(uint inEvent, uint inPropertyID, uint inParam, IntPtr inContext)
    {
        if (inPropertyID == EDSDK.PropID_Evf_OutputDevice && IsLiveViewOn)
        {
            if (liveViewCoroutine != null)
            {
                StopCoroutine(liveViewCoroutine);
                liveViewCoroutine = null;
            }

            liveViewCoroutine = StartCoroutine(DownloadLiveView());
        }
        return EDSDK.EdsError.EDS_ERR_OK;
    }

    private uint CameraAddedEvent(IntPtr inContext)
    {
        return EDSDK.EdsError.EDS_ERR_OK;
    }

    /// <summary>
    /// Only video items and .jpg or .jpeg files are saved. Each goes to a new file in the temp
    /// media folder, named by the current tick count.
    /// </summary>
    private IEnumerator StartDownloadImage(IntPtr inRef, bool isVideo = false, bool turnOnLiveViewAfter = true)
    {
        var dirInfo = new EDSDK.EdsDirectoryItemInfo();
        _downloadingImage = true;

        if (ErrorDetected(EDSDK.EdsGetDirectoryItemInfo(inRef, out dirInfo)))
        {
            Debug.LogError("DSLR: Failed to get directory item info");
            yield break;
        }

        var saveFileType = Path.GetExtension(dirInfo.szFileName).ToLower();

        if (isVideo || saveFileType == ".jpg" || saveFileType == ".jpeg")
        {
            IntPtr stream;
            filePath = Path.Combine(DorvaRoInterop.Instance.Application.MMTempMediaDir,
                isVideo
                    ? $"Video{DateTime.Now.Ticks.ToString()}" + ".MOV"
                    : $"IMG{DateTime.Now.Ticks.ToString()}" + ".jpg");
            if (ErrorDetected(EDSDK.EdsCreateFileStream(filePath, EDSDK.EdsFileCreateDisposition.CreateAlways,
                    EDSDK.EdsAccess.ReadWrite, out stream)))
            {
                Debug.LogError("DSLR: Failed to create file stream");
                yield break;
            }

            var t = new Thread(() => DownloadData(inRef, stream));
            t.Start();
            // The coroutine checks once per frame until the worker thread ends, so Unity keeps
            // running during the copy.
            yield return new WaitUntil(() => !t.IsAlive);

            Debug.Log("DSLR: Download image completed");
            Log($"DSLR: Take Photo Ended [{ConvertToMB(Profiler.GetTotalReservedMemoryLong()).ToString()}MB]");
            if (isVideo)
            {
                // The converted copy is a separate _Exported.mp4 file beside the .MOV. It is
                // written on a thread under LVlock, so live view and shutter commands wait for it.
                // Afterwards OnImageLoaded gets filePath, and filePath is cleared.
                var finalPath = filePath.Replace(".MOV", "_Exported.mp4");
                if (converter == null)
                    converter = new FFMpegConverter();
                var t2 = new Thread(() =>
                {
                    lock (LVlock)
                    {
                        converter.ConvertMedia(filePath, finalPath, "mp4");
                    }
                });
                t2.Start();
                yield return new WaitUntil(() => t2.ThreadState == ThreadState.Stopped);

                if (OnImageLoaded != null) OnImageLoaded(filePath);
                filePath = String.Empty;
            }
            else
            {
                if (testShot)
                {
                    if (OnTestShotLoaded != null)
                    {
                        OnTestShotLoaded(filePath);
                    }
                    // A test shot's settings apply to that shot only, so the saved CaptureSetting
                    // becomes the pending setting again.
                    tempCaptureSetting = DSLRSetting.CaptureSetting;
                    testShot = false;
                }
                else
                {
                    if (OnImageLoaded != null) 
                        OnImageLoaded(filePath);
                }
            }
        }
        else
        {
            // Any other item (a RAW file beside the JPEG, say) is skipped, and later items are
            // still downloaded.
            _downloadingImage = false;
            yield break;
        }

        // After any saved item, the video flag is cleared and live view comes back if a capture
        // closed it. A focus pass then runs before IsTakingPhoto and _downloadingImage are
        // cleared, so the next shot waits for focus.
        if (downloadVideo) downloadVideo = false;

        if (turnOnLiveViewAfterTakePhoto)
        {
            StartLiveView();
            turnOnLiveViewAfterTakePhoto = false;
        }

        Resources.UnloadUnusedAssets();

        if (focusCoroutine != null)
        {
            StopCoroutine(focusCoroutine);
            focusCoroutine = null;
        }

        focusCoroutine = StartCoroutine(UpdateCameraFocus());
        yield return focusCoroutine;

        if (IsTakingPhoto) IsTakingPhoto = false;

        _downloadingImage = false;
    }

    /// <summary>
    /// Gives whole mebibytes, rounded down by integer division. For example, 5,767,168 bytes gives
    /// 5632 KiB and then 5 MB.
    /// </summary>
    private long ConvertToMB(long bytes)
    {
        return bytes / 1024 / 1024;
    }

    /// <summary>
    /// One memory stream and one EVF image handle serve all frames. Each pass fetches a frame under
    /// LVlock, copies the stream into a fresh byte array for Update, then waits about one fixed
    /// time step. A failed fetch leaves the previous frame in place. When IsLiveViewOn is cleared,
    /// the loop ends, the handles are released and EVF output is turned off.
    /// </summary>
    private IEnumerator DownloadLiveView()
    {
        IntPtr stream = IntPtr.Zero,
            EvfImg = IntPtr.Zero;

        EDSDK.EdsCreateMemoryStream(0, out stream);
        EDSDK.EdsCreateEvfImageRef(stream, out EvfImg);
        Debug.Log("DSLR: Live view turned on successfully");
        Log($"DSLR: Live View On [{ConvertToMB(Profiler.GetTotalReservedMemoryLong()).ToString()}MB]");

        while (IsLiveViewOn)
        {
            IntPtr pointer = IntPtr.Zero;
            ulong length = 0;

            lock (LVlock)
            {
                if (EDSDK.EdsDownloadEvfImage(MainCamera.Ref, EvfImg) == EDSDK.EdsError.EDS_ERR_OK)
                {
                    EDSDK.EdsGetPointer(stream, out pointer);
                    EDSDK.EdsGetLength(stream, out length);

                    byteMessage = new byte[length];
                    Marshal.Copy(pointer, byteMessage, 0, (int) length);
                }
            }

            yield return _waitForSecondsRealtime;
        }

        Log($"DSLR: Live View Off [{ConvertToMB(Profiler.GetTotalReservedMemoryLong()).ToString()}MB]");

        if (stream != IntPtr.Zero) EDSDK.EdsRelease(stream);
        if (EvfImg != IntPtr.Zero) EDSDK.EdsRelease(EvfImg);

        //Turn off EVF mode after Live Off 
        SetSetting(EDSDK.PropID_Evf_OutputDevice, 0);

        // A capture deferred by TakePhoto or RecordVideo starts here, after EVF output is off. The
        // capture kind comes from CaptureManager's last capture mode, not from which method
        // deferred it.
        if (takePhotoAfterLiveView)
        {
            if (CaptureManager.Instance.LastCaptureMode == CaptureMode.PhotoMode)
            {
                StartTakePhoto();
            }
            else if (CaptureManager.Instance.LastCaptureMode == CaptureMode.VideoMode)
            {
                StartFilming();
            }
        }
    }

    #endregion

    #region Focus

    /// <summary>
    /// Half-presses the shutter until the camera stops answering busy, allowing up to 20 busy
    /// replies, each 50 ms and one frame apart. Any other reply, focus failure included, releases
    /// the button and ends the wait. LVlock is held for the whole wait, across frames.
    /// </summary>
    public IEnumerator WaitForCameraToFocus()
    {
        var BusyCount = 0;
        uint err = 0;

        lock (LVlock)
        {
            while (BusyCount < 20)
            {
                err = PressShutterButton(EDSDK.EdsShutterButton.CameraCommand_ShutterButton_Halfway);

                if (err == EDSDK.EdsError.EDS_ERR_FOCUS_FAIL)
                {
                    PressShutterButton(EDSDK.EdsShutterButton.CameraCommand_ShutterButton_OFF);
                    break;
                }
                else if (err == EDSDK.EdsError.EDS_ERR_DEVICE_BUSY)
                {
                    BusyCount++;
                    Thread.Sleep(50);
                }
                else
                {
                    PressShutterButton(EDSDK.EdsShutterButton.CameraCommand_ShutterButton_OFF);
                    break;
                }

                yield return null;
            }
        }
    }

    /// <summary>
    /// Runs after each download: 20 lens drive commands at speed 0x8003, then 3 at speed 3, each
    /// finished before the next starts.
    /// </summary>
    private IEnumerator UpdateCameraFocus()
    {
        for (var i = 0; i < 20; i++)
            yield return SetFocus(0x8003);
        for (var i = 0; i < 3; i++)
            yield return SetFocus(3);
    }

    private IEnumerator SetFocus(uint Speed)
    {
        var err = EDSDK.EdsSendCommand(MainCamera.Ref, EDSDK.CameraCommand_DriveLensEvf, (int) Speed);
        // This retries once per frame while the camera rejects the command in live view; the lens
        // is not driven with live view off.
        while (err != 0 && IsLiveViewOn)
        {
            err = EDSDK.EdsSendCommand(MainCamera.Ref, EDSDK.CameraCommand_DriveLensEvf, (int) Speed);
            yield return null;
        }
    }

    #endregion

    #region Log

    /// <summary>
    /// Appends one line stamped with the local time. Does nothing when the log file is missing.
    /// </summary>
    private void Log(string msg)
    {
        if (File.Exists(logPath))
            using (var sw = new StreamWriter(logPath, true))
            {
                sw.WriteLine($"[{DateTime.Now.ToString()}] {msg}");
            }
    }

    #endregion
    
}
