/*
 * Webcam source exposing its texture, size and play state, with Play, Stop and Destroy to control
 * it. GetPixels takes and returns a Color32 array. Rotation, vertical mirroring, euler angles and
 * scale describe how to orient the image, and GetChecksum returns an integer.
 */
using UnityEngine;

namespace LorbeRel
{
	public interface IWebcam
    {
        // Properties
        Texture Texture { get; }
        int Width { get; }
        int Height { get; }

        // Methods
        void SetSize();

        bool IsReady();
        bool IsPlaying();
        void Play();
        void Stop();
        void Destroy();

        Color32[] GetPixels(Color32[] data);
        float GetRotation();
        bool IsVerticalyMirrored();
        Vector3 GetEulerAngles();
        Vector3 GetScale();

        int GetChecksum();
    }
}
