/*
 * Tells whether the Kinect's primary user has kept smiling for a given time, using the face
 * tracker's Happy property. Start fetches the sensor data once KinectManager exists. Each
 * DetectSmileDuration call then finds the face source tracking the primary user, appends its Happy
 * result to a short sliding window, and keeps a stopwatch running while the window holds any Yes.
 * A change of primary user, or a window with no Yes, resets the stopwatch.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Windows.Kinect;
using Microsoft.Kinect.Face;
using System.Diagnostics;

using KinectLibs;

class SmileDetectorManager : MonoBehaviour, LorbeRel.ISmileDetector {

    private static SmileDetectorManager _instance;
    /// <summary>
    /// Creates a GameObject with this component when none exists; Awake runs during AddComponent
    /// and sets _instance before it is returned.
    /// </summary>
    public static SmileDetectorManager Instance
    {
        get
        {
            if (!_instance)
            {
                var obj = new GameObject();
                obj.AddComponent<SmileDetectorManager>();
                DontDestroyOnLoad(obj);
            }
            return _instance;
        }
    }

    private long previousTrackingID = 0;
    private long userId = 0;
    private Kinect2Interface k2int;
    /// <summary>
    /// Window length in samples: one Yes among the last 15 results keeps the stopwatch running, so
    /// brief gaps in detection don't restart the timing.
    /// </summary>
    private int smileListSize = 15;

    private KinectManager kinectManager;
    private SensorData sensorData;
    private DetectionResult newStatus;
    private List<DetectionResult> smileList;

    private Stopwatch watch;

    private void Awake()
    {
        _instance = this;
        UnityEngine.Debug.Log("SmileDetector Started");
    }
    void Start()
    {
        // Without a KinectManager the detector stays uninitialised, and DetectSmileDuration
        // returns false.
        kinectManager = KinectManager.Instance;
        if (kinectManager != null)
        {
            InitiateSmileDetector();
        }
    }

    void OnDestroy()
    {
        if (watch != null && watch.IsRunning)
        {
            watch.Stop();
        }
    }

    void Update()
    {
    }

    void InitiateSmileDetector()
    {
        sensorData = kinectManager.GetSensorData();
        watch = new Stopwatch();
        k2int = (Kinect2Interface)sensorData.sensorInterface;
        smileList = new List<DetectionResult>();
    }

    /// <summary>
    /// Needs repeated calls. With second = 2 it returns true on the first call after more than 2000
    /// ms of smiling as judged by the window, and false on every other call.
    /// </summary>
    public bool DetectSmileDuration(float second)
    {
        if (kinectManager == null || sensorData == null || sensorData.sensorInterface == null)
        {
            return false;
        }

        // A different primary user starts the timing over.
        if (kinectManager.GetPrimaryUserID() != previousTrackingID)
        {
            watch.Reset();
        }
        if (kinectManager.GetPrimaryUserID() != 0)
        {
            userId = kinectManager.GetPrimaryUserID();

            // Scans the body slots for the face source whose TrackingId is the primary user; slots
            // without a source or a result are skipped.
            for (int i = 0; i < sensorData.bodyCount; i++)
            {
                if (k2int.faceFrameSources != null && k2int.faceFrameSources[i] != null)
                {
                    if ((long)k2int.faceFrameSources[i].TrackingId == userId)
                    {
                        if (k2int.faceFrameResults != null && k2int.faceFrameResults[i] != null)
                        {
                            newStatus = k2int.faceFrameResults[i].FaceProperties[FaceProperty.Happy];

                            // Drops the oldest sample so the window never holds more than
                            // smileListSize entries.
                            if (smileList.Count() >= smileListSize)
                            {
                                smileList.RemoveAt(0);
                            }
                            smileList.Add(newStatus);

                            if (smileList.Contains(DetectionResult.Yes))
                            {
                                if (!watch.IsRunning)
                                {
                                    watch.Start();
                                }
                                if (watch.ElapsedMilliseconds > (second * 1000))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                watch.Reset();
                            }

                        }
                    }
                }
            }
            previousTrackingID = kinectManager.GetPrimaryUserID();
        }
        return false;
    }

    public float DetectSmileLevel()
    {
        return 0f;
    }
} 
