using UnityEngine;
using UnityEngine.Events;

namespace LorbeRel
{
    /// <summary>
    /// One animation made by AnimationTool: Executor gets the progress ratio (0..1) each frame for
    /// Time seconds, after Delay seconds. Run starts it on MagicMirror's coroutine host.
    /// </summary>
    public class AnimClip
    {
        public float Time;
        public float Delay;
        public UnityAction<float> Executor;

        public Coroutine Run()
        {
            return MagicMirror.RunCoroutine(AnimationTool.RunAnimation(Time, Delay, Executor));
        }

        public Coroutine Run(float startRatio)
        {
            return MagicMirror.RunCoroutine(AnimationTool.RunAnimation(Time, Delay, startRatio, Executor));
        }

        public static implicit operator bool(AnimClip clip)
        {
            return !ReferenceEquals(clip, null);
        }
    }
}
