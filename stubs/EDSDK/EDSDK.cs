// Stands in for the Canon EDSDK wrapper class EDSDK, in the project's modified naming (EdsError.*,
// EvfOutputDevice.PC, PropID_ShutterSpeed, ..._CompletelyNonAF). There is no camera on USB: one camera is
// connected while the environment variable MM_EDSDK_CAMERA (or EDSDK.CameraFolder) names a folder, and that
// folder's files are what the camera sees: liveview*.jpg are the live-view frames (in name order, one per
// EdsDownloadEvfImage, round and round), shot*.jpg the photos (each full shutter press takes the next) and
// movie*.mov / movie*.mp4 the clip that a recording leaves on the card. Property values, sessions, streams
// and downloads behave as the SDK's do; refs are handles into the stand-in's table.
// Events are posted as the SDK posts them to the message loop of the thread that initialized it: they are
// raised on Unity's main thread in the next frame (property changed, dir item created or request transfer).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

public class EDSDK
{
    public const string CameraFolderVariable = "MM_EDSDK_CAMERA";

    /// <summary>The camera's folder; taken from MM_EDSDK_CAMERA when null.</summary>
    public static string CameraFolder;

    #region Delegates, structs, enums and constants

    public delegate uint EdsCameraAddedHandler(IntPtr inContext);
    public delegate uint EdsStateEventHandler(uint inEvent, uint inParameter, IntPtr inContext);
    public delegate uint EdsPropertyEventHandler(uint inEvent, uint inPropertyID, uint inParam, IntPtr inContext);
    public delegate uint EdsObjectEventHandler(uint inEvent, IntPtr inRef, IntPtr inContext);

    [StructLayout(LayoutKind.Sequential)]
    public struct EdsCapacity
    {
        public int NumberOfFreeClusters;
        public int BytesPerSector;
        public int Reset;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct EdsDirectoryItemInfo
    {
        public ulong Size;
        public int isFolder;
        public string szFileName;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct EdsPropertyDesc
    {
        public int Form;
        public int Access;
        public int NumElements;
        public int[] PropDesc;
    }

    public enum EdsDataType : uint
    {
        Unknown = 0, Bool = 1, String = 2, Int8 = 3, Int16 = 4, UInt8 = 6, UInt16 = 7, Int32 = 8, UInt32 = 9,
    }

    public enum EdsFileCreateDisposition : uint { CreateNew = 0, CreateAlways, OpenExisting, OpenAlways, TruncateExsisting }
    public enum EdsAccess : uint { Read = 0, Write, ReadWrite, Error = 0xFFFFFFFF }

    public enum EdsShutterButton : uint
    {
        CameraCommand_ShutterButton_OFF = 0x00000000,
        CameraCommand_ShutterButton_Halfway = 0x00000001,
        CameraCommand_ShutterButton_Completely = 0x00000003,
        CameraCommand_ShutterButton_Halfway_NonAF = 0x00010001,
        CameraCommand_ShutterButton_CompletelyNonAF = 0x00010003,
    }

    public enum EvfOutputDevice : uint { TFT = 1, PC = 2 }

    public static class EdsError
    {
        public const uint EDS_ERR_OK = 0x00000000;
        public const uint EDS_ERR_INTERNAL_ERROR = 0x00000002;
        public const uint EDS_ERR_NOT_SUPPORTED = 0x00000007;
        public const uint EDS_ERR_FILE_IO_ERROR = 0x00000020;
        public const uint EDS_ERR_FILE_OPEN_ERROR = 0x00000023;
        public const uint EDS_ERR_PROPERTIES_UNAVAILABLE = 0x00000050;
        public const uint EDS_ERR_INVALID_PARAMETER = 0x00000060;
        public const uint EDS_ERR_INVALID_HANDLE = 0x00000061;
        public const uint EDS_ERR_DEVICE_NOT_FOUND = 0x00000080;
        public const uint EDS_ERR_DEVICE_BUSY = 0x00000081;
        public const uint EDS_ERR_SESSION_NOT_OPEN = 0x00002003;
        public const uint EDS_ERR_FOCUS_FAIL = 0x00008D01;
        public const uint EDS_ERR_OBJECT_NOTREADY = 0x0000A102;
    }

    public const uint PropID_SaveTo = 0x0000000b;
    public const uint PropID_WhiteBalance = 0x00000106;
    public const uint PropID_ISOSpeed = 0x00000402;
    public const uint PropID_MeteringMode = 0x00000403;
    public const uint PropID_AFMode = 0x00000404;
    public const uint PropID_Av = 0x00000405;
    public const uint PropID_ShutterSpeed = 0x00000406;
    public const uint PropID_ExposureCompensation = 0x00000407;
    public const uint PropID_AEModeSelect = 0x00000436;
    public const uint PropID_Evf_OutputDevice = 0x00000500;
    public const uint PropID_Record = 0x00000510;

    public const uint PropertyEvent_All = 0x00000100;
    public const uint PropertyEvent_PropertyChanged = 0x00000101;
    public const uint ObjectEvent_All = 0x00000200;
    public const uint ObjectEvent_DirItemCreated = 0x00000204;
    public const uint ObjectEvent_DirItemRequestTransfer = 0x00000208;
    public const uint StateEvent_All = 0x00000300;

    public const uint CameraCommand_TakePicture = 0x00000000;
    public const uint CameraCommand_PressShutterButton = 0x00000004;
    public const uint CameraCommand_DriveLensEvf = 0x00000103;

    #endregion

    #region The camera

    // The values the camera offers for each listed property (Canon's codes).
    static readonly Dictionary<uint, int[]> s_Offered = new Dictionary<uint, int[]>
    {
        { PropID_ISOSpeed, new[] { 0x00, 0x48, 0x4b, 0x4d, 0x50, 0x53, 0x55, 0x58, 0x5b, 0x5d, 0x60, 0x63, 0x65, 0x68, 0x70 } },
        { PropID_Av, new[] { 0x20, 0x23, 0x25, 0x28, 0x2b, 0x2d, 0x30, 0x33, 0x35, 0x38, 0x3b, 0x3d, 0x40, 0x43, 0x45, 0x48, 0x4b, 0x4d, 0x50 } },
        { PropID_ShutterSpeed, new[] { 0x0c, 0x10, 0x18, 0x20, 0x28, 0x30, 0x38, 0x40, 0x48, 0x50, 0x58, 0x60, 0x68, 0x6b, 0x6d, 0x70, 0x73, 0x75, 0x78, 0x7b, 0x7d, 0x80, 0x88, 0x90, 0x98, 0xa0 } },
        { PropID_ExposureCompensation, new[] { 0xf0, 0xf3, 0xf5, 0xf8, 0xfb, 0xfd, 0x00, 0x03, 0x05, 0x08, 0x0b, 0x0d, 0x10 } },
        { PropID_AEModeSelect, new[] { 0, 1, 2, 3, 4, 5 } },
        { PropID_MeteringMode, new[] { 1, 3, 4, 5 } },
    };

    class Camera
    {
        public readonly Dictionary<uint, uint> Properties = new Dictionary<uint, uint>
        {
            { PropID_SaveTo, 1 }, { PropID_WhiteBalance, 0 }, { PropID_ISOSpeed, 0 }, { PropID_MeteringMode, 3 },
            { PropID_AFMode, 0 }, { PropID_Av, 0x30 }, { PropID_ShutterSpeed, 0x68 }, { PropID_ExposureCompensation, 0 },
            { PropID_AEModeSelect, 3 }, { PropID_Evf_OutputDevice, 0 }, { PropID_Record, 0 },
        };
        public bool SessionOpen;
        public EdsObjectEventHandler ObjectHandler;
        public EdsPropertyEventHandler PropertyHandler;
        public EdsStateEventHandler StateHandler;
        public IntPtr ObjectContext, PropertyContext, StateContext;
        public EdsCapacity Capacity;
        public int ShotIndex, FrameIndex, MovieIndex, FileNumber;
    }

    class CameraList { public readonly List<Camera> Cameras = new List<Camera>(); }

    class DirItem
    {
        public string Name;
        public byte[] Data;
        public long Position;
    }

    class MemoryStreamData
    {
        public byte[] Data = new byte[0];
        public IntPtr Buffer = IntPtr.Zero;

        public void Set(byte[] data)
        {
            Data = data;
            if (Buffer != IntPtr.Zero) Marshal.FreeHGlobal(Buffer);
            Buffer = Marshal.AllocHGlobal(Math.Max(1, data.Length));
            Marshal.Copy(data, 0, Buffer, data.Length);
        }

        public void Free()
        {
            if (Buffer != IntPtr.Zero) Marshal.FreeHGlobal(Buffer);
            Buffer = IntPtr.Zero;
        }
    }

    class EvfImage { public MemoryStreamData Stream; }

    static readonly object s_Lock = new object();
    static readonly Dictionary<long, object> s_Refs = new Dictionary<long, object>();
    static long s_NextRef = 1;
    static bool s_Initialized;
    static Camera s_Camera;
    static EdsCameraAddedHandler s_CameraAdded;
    static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();

    static string Folder
    {
        get
        {
            string folder = CameraFolder ?? Environment.GetEnvironmentVariable(CameraFolderVariable);
            return !string.IsNullOrEmpty(folder) && Directory.Exists(folder) ? folder : null;
        }
    }

    static string[] Files(string prefix, params string[] extensions)
    {
        string folder = Folder;
        if (folder == null) return new string[0];
        return Directory.GetFiles(folder)
            .Where(f => Path.GetFileName(f).StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                        && extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
            .OrderBy(f => f, StringComparer.Ordinal).ToArray();
    }

    static IntPtr AddRef(object o)
    {
        lock (s_Lock)
        {
            long id = s_NextRef++;
            s_Refs[id] = o;
            return new IntPtr(id);
        }
    }

    static T Get<T>(IntPtr inRef) where T : class
    {
        lock (s_Lock)
        {
            object o;
            return s_Refs.TryGetValue(inRef.ToInt64(), out o) ? o as T : null;
        }
    }

    /// <summary>The camera of a ref with an open session, or null (err says why).</summary>
    static Camera SessionCamera(IntPtr camRef, out uint err)
    {
        var cam = Get<Camera>(camRef);
        err = cam == null ? EdsError.EDS_ERR_INVALID_HANDLE
            : !cam.SessionOpen ? EdsError.EDS_ERR_SESSION_NOT_OPEN
            : Folder == null ? EdsError.EDS_ERR_DEVICE_NOT_FOUND : EdsError.EDS_ERR_OK;
        return err == EdsError.EDS_ERR_OK ? cam : null;
    }

    #endregion

    #region Message loop

    /// <summary>The SDK's message loop on the main thread: raises the posted events in Update.</summary>
    class EdsMessageLoop : MonoBehaviour
    {
        void Update() { Dispatch(); }
    }

    static EdsMessageLoop s_Loop;

    static void EnsureLoop()
    {
        if (s_Loop || System.Threading.Thread.CurrentThread.ManagedThreadId != PlayerLoopThread) return;
        var go = new GameObject("EDSDK message loop");
        go.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(go);
        s_Loop = go.AddComponent<EdsMessageLoop>();
    }

    static int PlayerLoopThread = System.Threading.Thread.CurrentThread.ManagedThreadId;

    static void Dispatch()
    {
        Action a;
        while (s_Posted.TryDequeue(out a)) a();
    }

    static void PostProperty(Camera cam, uint propId, uint param)
    {
        var handler = cam.PropertyHandler;
        var context = cam.PropertyContext;
        if (handler != null) s_Posted.Enqueue(() => handler(PropertyEvent_PropertyChanged, propId, param, context));
    }

    static void PostObject(Camera cam, uint inEvent, IntPtr item)
    {
        var handler = cam.ObjectHandler;
        var context = cam.ObjectContext;
        if (handler != null) s_Posted.Enqueue(() => handler(inEvent, item, context));
    }

    /// <summary>A new file on the camera: sent to the host when SaveTo includes it, else kept on the card.</summary>
    static void NewItem(Camera cam, string name, string source, bool toHost)
    {
        var item = new DirItem { Name = name, Data = File.ReadAllBytes(source) };
        PostObject(cam, toHost ? ObjectEvent_DirItemRequestTransfer : ObjectEvent_DirItemCreated, AddRef(item));
    }

    #endregion

    #region SDK

    public static uint EdsInitializeSDK()
    {
        PlayerLoopThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
        lock (s_Lock) s_Initialized = true;
        EnsureLoop();
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsTerminateSDK()
    {
        lock (s_Lock)
        {
            foreach (var o in s_Refs.Values)
                if (o is Stream) ((Stream)o).Dispose();
                else if (o is MemoryStreamData) ((MemoryStreamData)o).Free();
            s_Refs.Clear();
            s_Camera = null;
            s_CameraAdded = null;
            s_Initialized = false;
        }
        Action ignored;
        while (s_Posted.TryDequeue(out ignored)) { }
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsGetCameraList(out IntPtr outCameraListRef)
    {
        outCameraListRef = IntPtr.Zero;
        if (!s_Initialized) return EdsError.EDS_ERR_INTERNAL_ERROR;
        var list = new CameraList();
        lock (s_Lock)
        {
            if (Folder != null) list.Cameras.Add(s_Camera ?? (s_Camera = new Camera()));
            else s_Camera = null;
        }
        outCameraListRef = AddRef(list);
        return EdsError.EDS_ERR_OK;
    }

    /// <summary>
    /// Only a camera list ref is accepted here. A camera ref gives EDS_ERR_INVALID_HANDLE, where
    /// the SDK counts the camera's volumes.
    /// </summary>
    public static uint EdsGetChildCount(IntPtr inRef, out int outCount)
    {
        var list = Get<CameraList>(inRef);
        outCount = list != null ? list.Cameras.Count : 0;
        return list != null ? EdsError.EDS_ERR_OK : EdsError.EDS_ERR_INVALID_HANDLE;
    }

    public static uint EdsGetChildAtIndex(IntPtr inRef, int inIndex, out IntPtr outRef)
    {
        outRef = IntPtr.Zero;
        var list = Get<CameraList>(inRef);
        if (list == null) return EdsError.EDS_ERR_INVALID_HANDLE;
        if (inIndex < 0 || inIndex >= list.Cameras.Count) return EdsError.EDS_ERR_INVALID_PARAMETER;
        outRef = AddRef(list.Cameras[inIndex]);
        return EdsError.EDS_ERR_OK;
    }

    /// <summary>
    /// Each ref is dropped at once instead of having a count decreased. Success gives 0, like a
    /// final SDK release, but an unknown ref gives EDS_ERR_INVALID_HANDLE, where the SDK's
    /// count-returning call gives 0xFFFFFFFF.
    /// </summary>
    public static uint EdsRelease(IntPtr inRef)
    {
        object o;
        lock (s_Lock)
        {
            if (!s_Refs.TryGetValue(inRef.ToInt64(), out o)) return EdsError.EDS_ERR_INVALID_HANDLE;
            s_Refs.Remove(inRef.ToInt64());
        }
        if (o is Stream) ((Stream)o).Dispose();
        else if (o is MemoryStreamData) ((MemoryStreamData)o).Free();
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsOpenSession(IntPtr inCameraRef)
    {
        var cam = Get<Camera>(inCameraRef);
        if (cam == null) return EdsError.EDS_ERR_INVALID_HANDLE;
        if (Folder == null) return EdsError.EDS_ERR_DEVICE_NOT_FOUND;
        EnsureLoop();
        cam.SessionOpen = true;
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsCloseSession(IntPtr inCameraRef)
    {
        var cam = Get<Camera>(inCameraRef);
        if (cam == null) return EdsError.EDS_ERR_INVALID_HANDLE;
        if (!cam.SessionOpen) return EdsError.EDS_ERR_SESSION_NOT_OPEN;
        cam.SessionOpen = false;
        cam.ObjectHandler = null;
        cam.PropertyHandler = null;
        cam.StateHandler = null;
        return EdsError.EDS_ERR_OK;
    }

    /// <summary>
    /// The handler is only stored and inContext is dropped. Nothing here calls it, so no
    /// camera-added event ever reaches the caller, while the SDK raises it when a camera is
    /// connected.
    /// </summary>
    public static uint EdsSetCameraAddedHandler(EdsCameraAddedHandler inCameraAddedHandler, IntPtr inContext)
    {
        s_CameraAdded = inCameraAddedHandler;
        return EdsError.EDS_ERR_OK;
    }

    /// <summary>
    /// The handler is stored but never called, so no state event, such as shutdown, is ever raised
    /// here, unlike in the SDK. inEvent is also ignored.
    /// </summary>
    public static uint EdsSetCameraStateEventHandler(IntPtr inCameraRef, uint inEvent, EdsStateEventHandler inStateEventHandler, IntPtr inContext)
    {
        var cam = Get<Camera>(inCameraRef);
        if (cam == null) return EdsError.EDS_ERR_INVALID_HANDLE;
        cam.StateHandler = inStateEventHandler;
        cam.StateContext = inContext;
        return EdsError.EDS_ERR_OK;
    }

    /// <summary>
    /// inEvent is ignored, so a handler set for one event ID also gets every other object event.
    /// The SDK delivers only the events it was registered for.
    /// </summary>
    public static uint EdsSetObjectEventHandler(IntPtr inCameraRef, uint inEvent, EdsObjectEventHandler inObjectEventHandler, IntPtr inContext)
    {
        var cam = Get<Camera>(inCameraRef);
        if (cam == null) return EdsError.EDS_ERR_INVALID_HANDLE;
        cam.ObjectHandler = inObjectEventHandler;
        cam.ObjectContext = inContext;
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsSetPropertyEventHandler(IntPtr inCameraRef, uint inEvent, EdsPropertyEventHandler inPropertyEventHandler, IntPtr inContext)
    {
        var cam = Get<Camera>(inCameraRef);
        if (cam == null) return EdsError.EDS_ERR_INVALID_HANDLE;
        cam.PropertyHandler = inPropertyEventHandler;
        cam.PropertyContext = inContext;
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsGetPropertySize(IntPtr inRef, uint inPropertyID, int inParam, out EdsDataType outDataType, out int outSize)
    {
        outDataType = EdsDataType.Unknown;
        outSize = 0;
        uint err;
        var cam = SessionCamera(inRef, out err);
        if (cam == null) return err;
        lock (s_Lock)
            if (!cam.Properties.ContainsKey(inPropertyID)) return EdsError.EDS_ERR_PROPERTIES_UNAVAILABLE;
        outDataType = EdsDataType.UInt32;
        outSize = sizeof(uint);
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out uint outPropertyData)
    {
        outPropertyData = 0;
        uint err;
        var cam = SessionCamera(inRef, out err);
        if (cam == null) return err;
        lock (s_Lock)
            return cam.Properties.TryGetValue(inPropertyID, out outPropertyData) ? EdsError.EDS_ERR_OK : EdsError.EDS_ERR_PROPERTIES_UNAVAILABLE;
    }

    public static uint EdsGetPropertyDesc(IntPtr inRef, uint inPropertyID, out EdsPropertyDesc outPropertyDesc)
    {
        outPropertyDesc = new EdsPropertyDesc { PropDesc = new int[128] };
        uint err;
        var cam = SessionCamera(inRef, out err);
        if (cam == null) return err;
        int[] offered;
        if (!s_Offered.TryGetValue(inPropertyID, out offered)) return EdsError.EDS_ERR_PROPERTIES_UNAVAILABLE;
        outPropertyDesc.Access = 1;
        outPropertyDesc.NumElements = offered.Length;
        Array.Copy(offered, outPropertyDesc.PropDesc, offered.Length);
        return EdsError.EDS_ERR_OK;
    }

    /// <summary>
    /// inParam and inPropertySize are ignored, and the value goes through Convert.ToUInt32, so only
    /// numeric data can be set. The SDK copies inPropertySize bytes from the data.
    /// </summary>
    public static uint EdsSetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, int inPropertySize, object inPropertyData)
    {
        uint err;
        var cam = SessionCamera(inRef, out err);
        if (cam == null) return err;
        uint value = Convert.ToUInt32(inPropertyData);
        int[] offered;
        if (s_Offered.TryGetValue(inPropertyID, out offered) && !offered.Contains((int)value))
            return EdsError.EDS_ERR_INVALID_PARAMETER;
        uint old;
        lock (s_Lock)
        {
            if (!cam.Properties.TryGetValue(inPropertyID, out old)) return EdsError.EDS_ERR_PROPERTIES_UNAVAILABLE;
            if (inPropertyID == PropID_Record && value == 4 && old != 4)
            {
                if (Files("movie", ".mov", ".mp4").Length == 0) return EdsError.EDS_ERR_NOT_SUPPORTED;
                if ((cam.Properties[PropID_Evf_OutputDevice] & (uint)EvfOutputDevice.PC) == 0) return EdsError.EDS_ERR_OBJECT_NOTREADY;
            }
            cam.Properties[inPropertyID] = value;
        }
        if (inPropertyID == PropID_Record && old == 4 && value == 0)
        {
            // The recording ends: the clip is written to the card.
            var movies = Files("movie", ".mov", ".mp4");
            string source = movies[cam.MovieIndex++ % movies.Length];
            NewItem(cam, string.Format("MVI_{0:0000}{1}", ++cam.FileNumber, Path.GetExtension(source).ToUpperInvariant()), source, false);
        }
        if (old != value) PostProperty(cam, inPropertyID, 0);
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsSetCapacity(IntPtr inCameraRef, EdsCapacity inCapacity)
    {
        uint err;
        var cam = SessionCamera(inCameraRef, out err);
        if (cam == null) return err;
        cam.Capacity = inCapacity;
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsSendCommand(IntPtr inCameraRef, uint inCommand, int inParam)
    {
        uint err;
        var cam = SessionCamera(inCameraRef, out err);
        if (cam == null) return err;
        uint evf, saveTo, recording;
        lock (s_Lock)
        {
            evf = cam.Properties[PropID_Evf_OutputDevice];
            saveTo = cam.Properties[PropID_SaveTo];
            recording = cam.Properties[PropID_Record];
        }
        switch (inCommand)
        {
            // Nothing moves and inParam is ignored, while the SDK drives the focus by the step it
            // names.
            case CameraCommand_DriveLensEvf:
                // The lens is driven only in live view.
                return (evf & (uint)EvfOutputDevice.PC) != 0 ? EdsError.EDS_ERR_OK : EdsError.EDS_ERR_NOT_SUPPORTED;
            case CameraCommand_PressShutterButton:
                if (recording == 4) return EdsError.EDS_ERR_DEVICE_BUSY;
                var button = (EdsShutterButton)(uint)inParam;
                // Release and half presses succeed at once with no focusing, so EDS_ERR_FOCUS_FAIL
                // is never returned. A real half press runs autofocus and can fail.
                if (button == EdsShutterButton.CameraCommand_ShutterButton_OFF || button == EdsShutterButton.CameraCommand_ShutterButton_Halfway
                    || button == EdsShutterButton.CameraCommand_ShutterButton_Halfway_NonAF)
                    return EdsError.EDS_ERR_OK;
                return TakePicture(cam, saveTo);
            case CameraCommand_TakePicture:
                if (recording == 4) return EdsError.EDS_ERR_DEVICE_BUSY;
                return TakePicture(cam, saveTo);
        }
        return EdsError.EDS_ERR_NOT_SUPPORTED;
    }

    static uint TakePicture(Camera cam, uint saveTo)
    {
        var shots = Files("shot", ".jpg", ".jpeg");
        if (shots.Length == 0) return EdsError.EDS_ERR_INTERNAL_ERROR;
        // Saving to the host needs the capacity the host reported.
        bool toHost = (saveTo & 2) != 0;
        if (toHost && (long)cam.Capacity.NumberOfFreeClusters * cam.Capacity.BytesPerSector == 0) return EdsError.EDS_ERR_DEVICE_BUSY;
        string source = shots[cam.ShotIndex++ % shots.Length];
        NewItem(cam, string.Format("IMG_{0:0000}.JPG", ++cam.FileNumber), source, toHost);
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsGetDirectoryItemInfo(IntPtr inDirItemRef, out EdsDirectoryItemInfo outDirItemInfo)
    {
        outDirItemInfo = new EdsDirectoryItemInfo();
        var item = Get<DirItem>(inDirItemRef);
        if (item == null) return EdsError.EDS_ERR_INVALID_HANDLE;
        outDirItemInfo.Size = (ulong)item.Data.LongLength;
        outDirItemInfo.szFileName = item.Name;
        return EdsError.EDS_ERR_OK;
    }

    /// <summary>
    /// Only file streams from EdsCreateFileStream can receive data. A memory stream ref gives
    /// EDS_ERR_INVALID_HANDLE, though the SDK downloads into memory streams too.
    /// </summary>
    public static uint EdsDownload(IntPtr inDirItemRef, uint inReadSize, IntPtr outStream)
    {
        var item = Get<DirItem>(inDirItemRef);
        var stream = Get<Stream>(outStream);
        if (item == null || stream == null) return EdsError.EDS_ERR_INVALID_HANDLE;
        if (item.Position + inReadSize > item.Data.LongLength) return EdsError.EDS_ERR_INVALID_PARAMETER;
        try
        {
            stream.Write(item.Data, (int)item.Position, (int)inReadSize);
        }
        catch (IOException)
        {
            return EdsError.EDS_ERR_FILE_IO_ERROR;
        }
        item.Position += inReadSize;
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsDownloadComplete(IntPtr inDirItemRef)
    {
        return Get<DirItem>(inDirItemRef) != null ? EdsError.EDS_ERR_OK : EdsError.EDS_ERR_INVALID_HANDLE;
    }

    public static uint EdsCreateFileStream(string inFileName, EdsFileCreateDisposition inCreateDisposition, EdsAccess inDesiredAccess, out IntPtr outStream)
    {
        outStream = IntPtr.Zero;
        FileMode mode;
        switch (inCreateDisposition)
        {
            case EdsFileCreateDisposition.CreateNew: mode = FileMode.CreateNew; break;
            case EdsFileCreateDisposition.CreateAlways: mode = FileMode.Create; break;
            case EdsFileCreateDisposition.OpenExisting: mode = FileMode.Open; break;
            case EdsFileCreateDisposition.OpenAlways: mode = FileMode.OpenOrCreate; break;
            default: mode = FileMode.Truncate; break;
        }
        FileAccess access = inDesiredAccess == EdsAccess.Read ? FileAccess.Read : inDesiredAccess == EdsAccess.Write ? FileAccess.Write : FileAccess.ReadWrite;
        try
        {
            outStream = AddRef(new FileStream(inFileName, mode, access));
            return EdsError.EDS_ERR_OK;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
        {
            return EdsError.EDS_ERR_FILE_OPEN_ERROR;
        }
    }

    /// <summary>
    /// inBufferSize is ignored: the stream starts empty, and EdsGetPointer yields IntPtr.Zero until
    /// EdsDownloadEvfImage fills it. The SDK allocates a buffer of the requested size.
    /// </summary>
    public static uint EdsCreateMemoryStream(ulong inBufferSize, out IntPtr outStream)
    {
        outStream = AddRef(new MemoryStreamData());
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsCreateEvfImageRef(IntPtr inStreamRef, out IntPtr outEvfImageRef)
    {
        outEvfImageRef = IntPtr.Zero;
        var stream = Get<MemoryStreamData>(inStreamRef);
        if (stream == null) return EdsError.EDS_ERR_INVALID_HANDLE;
        outEvfImageRef = AddRef(new EvfImage { Stream = stream });
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsDownloadEvfImage(IntPtr inCameraRef, IntPtr inEvfImageRef)
    {
        uint err;
        var cam = SessionCamera(inCameraRef, out err);
        if (cam == null) return err;
        var evf = Get<EvfImage>(inEvfImageRef);
        if (evf == null) return EdsError.EDS_ERR_INVALID_HANDLE;
        lock (s_Lock)
            if ((cam.Properties[PropID_Evf_OutputDevice] & (uint)EvfOutputDevice.PC) == 0) return EdsError.EDS_ERR_OBJECT_NOTREADY;
        var frames = Files("liveview", ".jpg", ".jpeg");
        if (frames.Length == 0) return EdsError.EDS_ERR_OBJECT_NOTREADY;
        evf.Stream.Set(File.ReadAllBytes(frames[cam.FrameIndex++ % frames.Length]));
        return EdsError.EDS_ERR_OK;
    }

    public static uint EdsGetPointer(IntPtr inStream, out IntPtr outPointer)
    {
        var stream = Get<MemoryStreamData>(inStream);
        outPointer = stream != null ? stream.Buffer : IntPtr.Zero;
        return stream != null ? EdsError.EDS_ERR_OK : EdsError.EDS_ERR_INVALID_HANDLE;
    }

    public static uint EdsGetLength(IntPtr inStreamRef, out ulong outLength)
    {
        var stream = Get<MemoryStreamData>(inStreamRef);
        outLength = stream != null ? (ulong)stream.Data.LongLength : 0;
        return stream != null ? EdsError.EDS_ERR_OK : EdsError.EDS_ERR_INVALID_HANDLE;
    }

    #endregion
}
