using System.Text;
using UnityEngine;

public class PerformanceLogger : MonoBehaviour 
{
	/// <summary>
	/// Shared on/off state for all three watcher overlays; Toggle flips it and applies it to each.
	/// </summary>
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
	/// <summary>
	/// Returns null until some instance's Awake has run; the last instance to wake wins.
	/// </summary>
	public static PerformanceLogger Instance(){
		return instance;	
	}

	void Awake()
	{		
		instance = this;
	}


	void Start () 
	{
        lastInterval = Time.realtimeSinceStartup;
        frames = 0;
        framesav = 0;
        tx = new StringBuilder();
        tx.Capacity = 200;
		// -1 is the NeverSleep value, keeping the device screen awake for the app's lifetime.
		Screen.sleepTimeout = -1;  // Set Screen.sleepTimeout to NeverSleep

        // Overlays start hidden to match IsFPSLog being false.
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

	long _bodyFrameTimestamp = 0;
	int KinectFPS = 0;
	float MaxKinectBodyFPS = 0;
	float MinKinectBodyFPS = 0;
	float TotalKinectBodyFPS = 0;
	float KinectBodyFPSCount = 0;
	float FrameTime = 0;
}
