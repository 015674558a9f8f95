/*
 * Measures frame rate, Kinect body-frame rate and allocated memory, and shows them on up to three
 * optional text objects. A static instance set in Awake lets other code call Toggle, which shows
 * or hides the watchers together. Update counts frames every frame. Once per updateInterval it
 * turns the counts into rates and folds them into running statistics, and it writes the texts only
 * while logging is on.
 */
using System.Text;
using KinectLibs;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;

public class PerformanceLogger : MonoBehaviour 
{
	bool IsFPSLog = false;
	
	///text color for performance information
	public Color tx_Color = Color.white;

	
	///text font size to display.
	public int FontSize = 20;
	
	public StringBuilder tx; //pseudo console window

	public GameObject fpsWatcher;
	public GameObject memoryWatcher;
	public GameObject KinectFpsWatcher;

	private float updateInterval = 1.0f;
    private float lastInterval; // Last interval end time
    private float frames;
    private float framesavtick;
    private float framesav;


    private static PerformanceLogger instance;
	public static PerformanceLogger Instance(){
		return instance;	
	}

	void Awake()
	{		
		// The last instance to wake takes the static slot.
		instance = this;
	}


	void Start () 
	{
        lastInterval = Time.realtimeSinceStartup;
        frames = 0;
        framesav = 0;
        tx = new StringBuilder();
        tx.Capacity = 200;
		// Keeps the display from dimming or sleeping while the app runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;  // Set Screen.sleepTimeout to NeverSleep

        // Watchers start hidden, whatever their state in the scene, and the first Toggle call
        // shows them.
        if (KinectFpsWatcher) KinectFpsWatcher.SetActive(false);
        if (fpsWatcher) fpsWatcher.SetActive(false);
        if (memoryWatcher) memoryWatcher.SetActive(false);
    }

	public void Toggle()
    {
		IsFPSLog = !IsFPSLog;
		if (KinectFpsWatcher) KinectFpsWatcher.SetActive(IsFPSLog);
		if (fpsWatcher) fpsWatcher.SetActive(IsFPSLog);
		if (memoryWatcher) memoryWatcher.SetActive(IsFPSLog);
	}

	/// <summary>
	/// Counts frames and new Kinect body frames; each updateInterval it works out both rates and, while the
	/// watchers are on, writes them and the memory in use into the watchers' texts.
	/// </summary>
	void Update()
	{
        ++frames;
        var kinect = KinectManager.Instance;
        // A body frame counts only when the Kinect timestamp differs from the last one seen, so
        // repeated reads of one frame are not counted twice.
        if (kinect && kinect.IsInitialized() && kinect.GetBodyFrameTimestamp() != _bodyFrameTimestamp)
        {
            _bodyFrameTimestamp = kinect.GetBodyFrameTimestamp();
            KinectFPS++;
        }

        float timeNow = Time.realtimeSinceStartup;
        if (timeNow < lastInterval + updateInterval)
            return;

        // E.g. 58 frames over 1.02 s give about 56.9 fps and a frame time of about 17.6 ms; the
        // Max guard keeps the division finite at zero fps.
        float fps = frames / (timeNow - lastInterval);
        FrameTime = 1000f / Mathf.Max(fps, 0.00001f);
        // The average is over per-interval rates, not single frames, and runs from start-up.
        framesav += fps;
        framesavtick++;
        float bodyFPS = KinectFPS / (timeNow - lastInterval);
        // Intervals with no body frames are skipped, so min and max reflect only periods when the
        // sensor delivered data.
        if (KinectFPS > 0)
        {
            MaxKinectBodyFPS = KinectBodyFPSCount == 0 ? bodyFPS : Mathf.Max(MaxKinectBodyFPS, bodyFPS);
            MinKinectBodyFPS = KinectBodyFPSCount == 0 ? bodyFPS : Mathf.Min(MinKinectBodyFPS, bodyFPS);
            TotalKinectBodyFPS += bodyFPS;
            KinectBodyFPSCount++;
        }
        frames = 0;
        KinectFPS = 0;
        lastInterval = timeNow;

        // Statistics keep accumulating while hidden, so the averages cover the whole run.
        if (!IsFPSLog)
            return;
        SetText(fpsWatcher, "FPS: " + fps.ToString("F1") + " (" + FrameTime.ToString("F1") + " ms), average " + (framesav / framesavtick).ToString("F1"));
        // Bytes are divided by 1024 and shown with thousands separators.
        SetText(memoryWatcher, "Memory: " + (Profiler.GetTotalAllocatedMemoryLong() / 1024).ToString("N0") + " KB");
        SetText(KinectFpsWatcher, "Kinect FPS: " + bodyFPS.ToString("F1") + (KinectBodyFPSCount == 0 ? "" : " (min " + MinKinectBodyFPS.ToString("F1")
            + ", max " + MaxKinectBodyFPS.ToString("F1") + ", average " + (TotalKinectBodyFPS / KinectBodyFPSCount).ToString("F1") + ")"));
	}

	void SetText(GameObject watcher, string text)
	{
        // A missing watcher, or one without a Text component, is skipped silently.
        var label = watcher ? watcher.GetComponent<Text>() : null;
        if (label) label.text = text;
	}

	long _bodyFrameTimestamp = 0;
	int KinectFPS = 0;
	float MaxKinectBodyFPS = 0;
	float MinKinectBodyFPS = 0;
	float TotalKinectBodyFPS = 0;
	float KinectBodyFPSCount = 0;
	float FrameTime = 0;
}
