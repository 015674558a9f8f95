using System.Collections.Generic;
using UnityEngine;
using System;
using LorbeRel.DSLR;

namespace LorbeRel
{
    /// <summary>
    /// The interface for the DSLR camera manager, which is responsible for the comunication with the Canon EDSDK, 
    /// and the Canon's DSLR controll, e.g. photo shots, video record etc. 
    /// </summary>
    public interface IDSLRManager  {

        /// <summary>
        /// Event that is sent when camera is added/detected to the device.
        /// </summary>
        event Action OnCameraAdded;

        /// <summary>
        /// Event that is sent when camera removed from device.
        /// </summary>
        event Action OnCameraRemoved;

        /// <summary>
        /// Event that is sent when a camera image is loaded.
        /// </summary>
        event Action<string> OnImageLoaded;

        /// <summary>
        /// Gets a value indicating whether a camera is (still) detected or not. Does not get updated automatically!
        /// </summary>
        bool IsCameraDetected { get; }

        /// <summary>
        /// Gets a value indicating whether the live view (frame-grab) is on (true) or off (false).
        /// </summary>
        bool IsLiveViewOn { get; }

        /// <summary>
        /// Gets a value indicating whether the Canon EDSDK is properly initialized or not.
        /// </summary>
        bool IsEDSDKInitialized { get; }

        /// <summary>
        /// Gets a value indicating whether a photo taking process is running.
        /// </summary>
        bool IsTakingPhoto { get; }

        /// <summary>
        /// Gets a value indicating whether there is a camera session opened.
        /// </summary>
        bool CameraSessionOpen { get; }

        /// <summary>
        /// true, while the selected camera is filming
        /// </summary>
        bool IsFilming { get; }

        /// <summary>
        /// Instance of current <see cref="DSLRSetting"/>.
        /// </summary>
        DSLRSetting DSLRSetting { get; }

        /// <summary>
        /// Opens new camera session. There must be at least one opened before starting the live view. 
        /// </summary>
        void OpenSession();

        /// <summary>
        /// Closes all camera sessions. Typically called in the camera manager's OnApplicationQuit().
        /// </summary>
        void CloseSession();

        /// <summary>
        /// Starts the live mode (frame-grabbing) of the camera, which makes the video updating possible, necessary for <see cref="GetLiveView()"/>.
        /// </summary>
        void StartLiveView();

        /// <summary>
        /// Gets the current video frame of the camera, as Texture. May return null in some cases.
        /// </summary>
        /// <returns>The live view current video frame, as <c>Texture2D</c>.</returns>
        Texture GetLiveView();

        /// <summary>
        /// Closes the current live view mode (stops the frame-grabbing).
        /// </summary>
        void CloseLiveView();

        /// <summary>
        /// Takes a photo using the given settings.
        /// </summary>
        void TakePhoto();

        /// <summary>
        /// Takes a photo using the given setting.
        /// </summary>
        /// <param name="captureSetting">Setting for a Canon Camera.</param>
        void TakePhoto(CaptureSetting captureSetting);

        /// <summary>
        /// Starts video recording on selected camera
        /// </summary>
        void RecordVideo();

        /// <summary>
        /// Stop video recording and copy video from camera to device
        /// </summary>
        void StopRecordVideo();

        /// <summary>
        /// Gets the list of possible exposure values for current/selected camera.
        /// </summary>
        /// <returns>The list of valid exposure values.</returns>
        List<int> GetExposureList();

        /// <summary>
        /// Gets the list of possible ISO values for current/selected camera.
        /// </summary>
        /// <returns>The list of valid ISO values.</returns>
        List<int> GetISOList();

        /// <summary>
        /// Gets the list of possible aperture values for current/selected camera.
        /// </summary>
        /// <returns>The list of valid aperture values.</returns>
        List<int> GetApertureList();

        /// <summary>
        /// Gets the list of possible shutter values for current/selected camera.
        /// </summary>
        /// <returns>The list of valid shutter values.</returns>
        List<int> GetShutterList();
        
        /// <summary>
        /// Gets the list of possible values for the specified camera setting, if applicable. Type of the setting is uint.
        /// They can be: Available shot count (int), body battery level (int), L lens available shot count (int), num of manually exposed shots (int), release shutter with no card (int), drive mode (int), ISO speed (int), metering mode (int), AE mode (int), Color Temperature (int), Image quality (int), color space (int), white balance (int)...
        /// </summary>
        /// <returns>The setting list.</returns>
        /// <param name="PropID">The camera property id, e.g. <c>0x8119</c>.</param>
        List<int> GetSettingList(uint PropID);

        /// <summary>
        /// Changes the value of the specified camera setting.
        /// </summary>
        /// <param name="setting">Setting name</param> 
        /// <param name="value">Value of the new setting.</param>
        void SetCameraSetting(CameraSetting setting, int value);

        /// <summary>
        /// Gets the value of the specified camera setting.
        /// </summary>
        /// <returns>The setting value.</returns>
        /// <param name="setting">Setting name</param>
        int GetCameraSetting(CameraSetting setting);

        /// <summary>
        /// Takes a whole DSLRSetting, unlike SetCameraSetting, which changes one setting at a time.
        /// </summary>
        void SaveCameraSetting(DSLRSetting setting);

    }


    /// <summary>
    /// These are small indices (0 to 5), not EDSDK property ids like the 0x8119 that GetSettingList
    /// expects. Casting AVAuto (the aperture) to uint gives 0, which is not a property id.
    /// </summary>
    public enum CameraSetting : uint
    {
        /// <summary>
        /// Values are set explicitly, so reordering members does not change the number stored or
        /// sent for each setting.
        /// </summary>
        AVAuto = 0,
        Exposure = 1,
        TVAuto = 2,
        WhiteBalance = 3,
        FileFormat = 4,
        ISOAuto = 5
    }
}
