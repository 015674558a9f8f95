/*
 * Groups a capture's ISO, aperture and shutter speed as text, alongside a list of camera modes.
 */
using UnityEngine;

namespace LorbeRel.DSLR
{
    public struct CaptureSetting
    {
        public string ISO;
        public string Aperture;
        public string ShutterSpeed;
    }

    public enum CameraMode
    {
        PhotoMode,
        Indoor,
        Sunny,
        Night,
        Custom
    }
}
