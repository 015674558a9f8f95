using LorbeRel.DSLR;
using UnityEngine;

/// <summary>
/// Brightness steps of the DSLR live view.
/// </summary>
public enum LiveViewSettingValue
{
    Brightness_0,
    Brightness_25,
    Brightness_50,
    Brightness_75,
    Brightness_100
}

/// <summary>
/// The DSLR's preset exposures: the live view setting of each brightness step and the capture
/// setting of each camera mode. A plain object, so DSLRManager's worker threads may use it.
/// </summary>
public class CameraSettingController
{
    static readonly CameraSettingController _instance = new CameraSettingController();
    public static CameraSettingController Instance { get { return _instance; } }

    public void DebugLog(string message)
    {
        Debug.Log("[CameraSetting] " + message);
    }

    /// <summary>
    /// Live view keeps aperture and shutter; the brightness step raises the ISO one stop at a time.
    /// </summary>
    public LiveViewSetting GetLiveViewSetting(LiveViewSettingValue value)
    {
        string[] iso = { "100", "200", "400", "800", "1600" };
        return new LiveViewSetting { ISO = iso[(int)value], Aperture = "5.6", ShutterSpeed = "1/60" };
    }

    public CaptureSetting GetCaptureSettingByCameraMode(CameraMode mode)
    {
        switch (mode)
        {
            case CameraMode.Indoor:
                return new CaptureSetting { ISO = "800", Aperture = "4.0", ShutterSpeed = "1/60" };
            case CameraMode.Sunny:
                return new CaptureSetting { ISO = "100", Aperture = "8.0", ShutterSpeed = "1/250" };
            case CameraMode.Night:
                return new CaptureSetting { ISO = "1600", Aperture = "2.8", ShutterSpeed = "1/30" };
            default:
                return new CaptureSetting { ISO = "400", Aperture = "5.6", ShutterSpeed = "1/125" };
        }
    }
}
