/*
 * Helpers that build AnimClip objects from a duration, a delay and a progress delegate, and start
 * them when the clip tests true. The two internal coroutines drive such a delegate once per frame
 * with a progress ratio clamped to 0..1, stopping once the ratio reaches 1. How a clip runs itself
 * is up to AnimClip.
 */
using System.Collections; 
using System.Collections.Generic;

using UnityEngine; 
using UnityEngine.Events;
using UnityEngine.UI; 
using UnityEngine.EventSystems; 
using UnityEngine.SceneManagement;


namespace LorbeRel
{
    public class AnimationTool
    {
        /// <summary>
        /// 執行自動時間跟比例的動畫動作
        /// </summary>
        /// <param name="time">總時間(s)</param>
        /// <param name="executor">動畫執行委派函式</param>
        /// <returns>動畫處理器</returns>
        public static AnimClip Run(float time, UnityAction<float> executor)
        {
            // A zero delay still goes through the delayed overload, which waits on
            // WaitForSeconds(0).
            return Run(time, 0f, executor);
        }

        /// <summary>
        /// 建立動畫執行動作
        /// </summary>
        /// <param name="time">總時間(s)</param>
        /// <param name="delay">延遲執行時間(s)</param>
        /// <param name="executor">動畫執行委派函式</param>
        /// <returns>動畫處理器</returns>
        public static AnimClip Create(float time, float delay, UnityAction<float> executor)
        {
            return new AnimClip() { Time = time, Delay = delay, Executor = executor };
        }

        /// <summary>
        /// 執行自動時間跟比例的動畫動作
        /// </summary>
        /// <param name="time">總時間(s)</param>
        /// <param name="delay">延遲執行時間(s)</param>
        /// <param name="executor">動畫執行委派函式</param>
        /// <returns>動畫處理器</returns>
        public static AnimClip Run(float time, float delay, UnityAction<float> executor)
        {
            AnimClip a = Create(time, delay, executor);
            // The clip is started only when it tests true, and it is returned either way so the
            // caller can keep a handle to it.
            if (a) a.Run();

            return a;
        }

        /// <summary>
        /// 執行自動時間跟比例的動畫動作
        /// </summary>
        /// <param name="time">總時間(s)</param>
        /// <param name="delay">延遲執行時間(s)</param>
        /// <param name="StartRatio">起始比例</param>
        /// <param name="executor">動畫執行委派函式</param>
        /// <returns>動畫處理器</returns>
        public static AnimClip Run(float time, float delay, float StartRatio, UnityAction<float> executor)
        {
            AnimClip a = Create(time, delay, executor);
            if (a) a.Run(StartRatio);

            return a;
        }

        internal static IEnumerator RunAnimation(float time, float delay, UnityAction<float> executor)
        {
            if (executor == null) yield break;
            // A negative delay skips the wait entirely, while zero still yields once.
            if (delay >= 0f) yield return new WaitForSeconds(delay);
            
            // A zero or negative duration jumps straight to the end with a single executor(1)
            // call, which also avoids dividing by zero below.
            if (time <= 0f)
            {
                executor(1f);
                yield break;
            }            
            float ratio = 0f;
            // The ratio is stepped before each call, so the first call already includes one frame
            // of progress. With time 2 and frames of 0.5s, the delegate receives 0.25, 0.5, 0.75
            // and 1.
            yield return new WaitUntil(() => {
                ratio += Time.deltaTime / time;
                // Clamping means the last call is exactly 1, even when the ratio overshoots on the
                // final frame.
                executor(Mathf.Clamp(ratio, 0f, 1f));
                return ratio >= 1f;
            });
        }

        internal static IEnumerator RunAnimation(float time, float delay, float StartRatio, UnityAction<float> executor)
        {
            if (executor == null) yield break;
            if (delay >= 0f) yield return new WaitForSeconds(delay);

            if (time <= 0f)
            {
                executor(1f);
                yield break;
            }
            // Progress starts from StartRatio, so only the rest of the span is played. A start of
            // 0.5 with time 2 finishes after about 1s, and a start at 1 or above ends after one
            // call with 1.
            float ratio = StartRatio;
            yield return new WaitUntil(() => {
                ratio += Time.deltaTime / time;
                executor(Mathf.Clamp(ratio, 0f, 1f));
                return ratio >= 1f;
            });
        }
    }
}
