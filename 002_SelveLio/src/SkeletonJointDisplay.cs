/*
 * Draws the skeleton of the user at index 0 of the KinectManager. Each joint gets one object, and
 * a line runs from each joint to its parent joint, all under a child object named "Container".
 * Start creates the container. Update builds the joint objects and lines on the first frame the
 * manager instance exists. After that it either positions and orients them and redraws the lines
 * each frame, or hides them when no user is detected. IsTracking switches the whole container and
 * skips all Update work, while IsDisplay shows or hides the joints and lines; both are matched
 * through the integer joint index.
 */
using LorbeRel;
using KinectLibs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkeletonJointDisplay : MonoBehaviour
{
    public GameObject JointMesh;
    public Material lineMaterial;
    [Range(0, 50)]
    public float JointSize = 5f;
    [Range(0, 10)]
    public float lineWidth = 5f;
    public bool _isTracking = true;

    private Camera _foregroundCamera;

    private GameObject parent;

    private bool JointObjectCreated = false;
    private int TotalJoints = 0;
    private GameObject[] JointObject;
    private List<JointConnector> JointConnectors;
    private bool _isDisplay;

    private long currentTrackedId = 0;

    /// <summary>
    /// Cached; looked up again when the cache is null or destroyed, taking the first camera in
    /// Camera.allCameras whose name contains "Zoom" or "Foreground", or null if none does.
    /// </summary>
    public Camera foregroundCamera
    {
        get
        {
            if (_foregroundCamera == null || _foregroundCamera.gameObject == null)
            {
                _foregroundCamera = Camera.allCameras.FirstOrDefault(c =>
                    c.name.Contains("Zoom") || c.name.Contains("Foreground"));
            }
            return _foregroundCamera;
        }
    }

    public bool IsTracking
    {
        get
        {
            return _isTracking;
        }
        // Before Start has made the container only the flag changes; Start then applies it to the
        // container.
        set
        {
            _isTracking = value;
            if (parent)
            {
                parent.SetActive(_isTracking);
            }
        }
    }

    public bool IsDisplay
    {
        get
        {
            return _isDisplay;
        }
        // The visibility pass runs only on a change, so Update can assign this every frame without
        // touching every joint each time.
        set
        {
            if (_isDisplay != value)
            {
                _isDisplay = value;
                UpdateJointObjectsVisibility();
            }
        }
    }

    void Start()
    {
        JointConnectors = new List<JointConnector>();
        // Joints and lines are parented here, so activating or deactivating this one object covers
        // all of them for IsTracking.
        parent = new GameObject("Container");
        parent.layer = gameObject.layer;
        parent.transform.SetParent(transform);
        if (parent)
        {
            parent.SetActive(_isTracking);
        }
    }

    void Update()
    {
        if(!IsTracking)
        {
            return;
        }

        var kinectManager = KinectManager.Instance;
        if (kinectManager == null)
        {
            return;
        }

        currentTrackedId = kinectManager.GetUserIdByIndex(0);

        // Joint objects are built once, on the first frame the manager exists; the joint count is
        // read only then. They start shown or hidden as IsDisplay stands.
        if (!JointObjectCreated)
        {
            JointObjectCreated = true;
            CreateJointObjects(kinectManager);
            UpdateJointObjectsVisibility();
        }
        if (kinectManager.IsUserDetected())
        {
            IsDisplay = true;
            UpdateJointPosition(kinectManager);
            UpdateJointConnector(kinectManager);
        }
        else{
            IsDisplay = false;
        }
    }


    /// <summary>
    /// Makes one object per joint, from JointMesh or from a cube when it is unset, named by the
    /// index, " - " and that index cast to JointType. It then adds one line for each joint whose
    /// parent joint differs from itself, so a joint reported as its own parent gets none. For
    /// example, if joint 1 reports joint 0 as parent, a line runs from object 0 to object 1.
    /// </summary>
    void CreateJointObjects(KinectManager kinectManager)
    {
        TotalJoints = kinectManager.GetJointCount();
        JointObject = new GameObject[TotalJoints];

        for (int i = 0; i < TotalJoints; i++)
        {
            if (JointMesh != null)
            {
                JointObject[i] = Instantiate(JointMesh);
            }
            else
            {
                JointObject[i] = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
            JointObject[i].name = i.ToString() + " - " + (JointType)i;
            JointObject[i].transform.parent = parent.transform;
            JointObject[i].layer = gameObject.layer;
            JointObject[i].transform.localScale = new Vector3(JointSize, JointSize, JointSize);
        }
        
        for(int i = 0; i < TotalJoints; i++)
        {
            JointType parentId = kinectManager.GetParentJoint((JointType)i);
            if (parentId != (JointType)i)
            {
                AddJointConnector((int)parentId, i);
            }
        }
    }

    void AddJointConnector(int from, int to)
    {
        JointConnector jointConnector = new JointConnector();

        GameObject connectorObj = new GameObject();
        connectorObj.layer = gameObject.layer;
        connectorObj.transform.parent = parent.transform;
        LineRenderer lineRenderer = connectorObj.AddComponent<LineRenderer>();
        // Width tapers from lineWidth at the parent end to 0.8 of it at the child end; with
        // lineWidth 5 that is 5 down to 4.
        lineRenderer.startWidth = 1f * lineWidth;
        lineRenderer.endWidth = 0.8f * lineWidth;
        lineRenderer.startColor = Color.blue;
        lineRenderer.endColor = Color.white;
        lineRenderer.material = lineMaterial;

        jointConnector.lineRenderer = lineRenderer;
        jointConnector.from = from;
        jointConnector.to = to;
        JointConnectors.Add(jointConnector);
    }

    /// <summary>
    /// Places each joint at the manager's color-overlay position for the foreground camera's pixel
    /// rect. It keeps the last position when the result is exactly zero, and applies the joint
    /// orientation with its X and Y Euler angles negated.
    /// </summary>
    void UpdateJointPosition(KinectManager kinectManager)
    {
        for (int i = 0; i < TotalJoints; i++)
        {
            Vector3 currentPos = Vector3.zero;
            currentPos = kinectManager.GetJointPosColorOverlay(currentTrackedId, i, foregroundCamera, foregroundCamera.pixelRect);
            if (!currentPos.Equals(Vector3.zero))
            {
                JointObject[i].transform.position = currentPos;
            }
            var orientation = kinectManager.GetJointOrientation(currentTrackedId, i, true).eulerAngles;
            orientation.y = -orientation.y;
            orientation.x = -orientation.x;
            JointObject[i].transform.rotation = Quaternion.Euler(orientation);
            // Scale is reapplied every frame so JointSize changes made while running show at once.
            JointObject[i].transform.localScale = new Vector3(JointSize, JointSize, JointSize);
        }
    }

    /// <summary>
    /// Reads the joint objects' positions, so it must run after UpdateJointPosition in the same
    /// frame to match the current pose; widths are reapplied so lineWidth changes take effect live.
    /// </summary>
    void UpdateJointConnector(KinectManager kinectManager)
    {
        foreach (var jointConnector in JointConnectors)
        {
            var lineRenderer = jointConnector.lineRenderer;
            var fromPos = JointObject[jointConnector.from].transform.position;
            var toPos = JointObject[jointConnector.to].transform.position;

            lineRenderer.startWidth = 1f * lineWidth;
            lineRenderer.endWidth = 0.8f * lineWidth;
            lineRenderer.SetPositions(new Vector3[] { fromPos, toPos });
        }
    }

    /// <summary>
    /// Walks the arrays built by CreateJointObjects, applying the current _isDisplay to every joint
    /// and line object.
    /// </summary>
    void UpdateJointObjectsVisibility()
    {
        foreach(var joint in JointObject)
        {
            joint.SetActive(_isDisplay);
        }
        foreach (var jointConnector in JointConnectors)
        {
            jointConnector.lineRenderer.gameObject.SetActive(_isDisplay);
        }
    }
}
