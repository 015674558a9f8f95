/*
 * Carries ISO, aperture and shutter speed as plain strings for live view.
 */
using UnityEngine;

namespace LorbeRel.DSLR
{
    public struct LiveViewSetting
    {
        public string ISO;

        public string Aperture;

        public string ShutterSpeed;
    }
}
