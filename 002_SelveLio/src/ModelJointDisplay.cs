/*
 * Draws a debug skeleton over whichever AvatarController is in the scene: one marker per transform
 * under the animator's Hips bone and one line per parent-child link among them. Update finds the
 * avatar and rebuilds everything when the avatar is lost or CurrentSectionIndex changes. Each
 * frame it then copies bone poses onto the markers and bone positions onto the line ends. All
 * markers and lines live under one Container object, so IsTracking can hide them together, while
 * IsDisplay switches each one individually.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using KinectLibs;

public class ModelJointDisplay : MonoBehaviour
{
    public bool _isTracking = true;
    public bool IsTracking { get => _isTracking;
        set
        {
            _isTracking = value;
            // parent only exists after Start, so an earlier set just stores the value and Start
            // applies it.
            if (parent)
            {
                parent.SetActive(_isTracking);
            }
        }
    }

    [Range(0, 50)]
    public float JointSize = 5;
    [Range(0, 10)]
    public float lineWidth = 0.01f;

    public GameObject JointMesh;
    public Material lineMaterial;

    public HumanBone from;

    private GameObject parent;
    private bool _isDisplay;
    private bool JointObjectCreated = false;
    private int TotalJoints;
    private Dictionary<Transform, GameObject> JointObjects;

    private List<HumanBoneJointConnector> JointConnectors;
    private AvatarController avatarController;
    private long currentTrackedId;
    private int _currentSectionIndex = -1;
    public bool IsDisplay
    {
        get => _isDisplay; set
        {
            // Acts only on a change, because Update assigns this every frame.
            if (_isDisplay != value)
            {
                _isDisplay = value;
                UpdateJointObjectsVisibility();
            }
        }
    }

    public int CurrentSectionIndex { get => _currentSectionIndex;
        set
        {
            if(_currentSectionIndex != value)
            {
                _currentSectionIndex = value;
                // Clearing the controller makes the next Update search again, discard the old
                // markers and build fresh ones.
                avatarController = null;
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Holds every marker and line, as a child of this object and on its layer, so one camera
        // culling mask covers them all.
        parent = new GameObject("Container");
        parent.layer = gameObject.layer;
        parent.transform.SetParent(transform);

        if (parent)
        {
            parent.SetActive(_isTracking);
        }

        JointObjects = new Dictionary<Transform, GameObject>();
        JointConnectors = new List<HumanBoneJointConnector>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!IsTracking)
        {
            return;
        }

        // Unity's overloaded null check also catches a destroyed controller, which forces a full
        // rebuild.
        if(!avatarController || !avatarController.gameObject)
        {
            avatarController = FindObjectOfType<AvatarController>();
            RemoveAllJointAndLine();
            JointObjectCreated = false;
        }

        if (!avatarController)
        {
            return;
        }

        Animator animator = avatarController.GetComponent<Animator>();

        if (!JointObjectCreated)
        {
            CreateJointObjects(animator);
            // Stays false if the rig produced no markers, so creation is retried next frame and
            // display stays off meanwhile.
            JointObjectCreated = (JointObjects != null && JointObjects.Count > 0);
        }

        if (JointObjectCreated)
        {
            IsDisplay = true;
            UpdateJointPosition(animator);
            UpdateJointConnector(animator);
        }
        else
        {
            IsDisplay = false;
        }
    }

    private void RemoveAllJointAndLine()
    {
        // Each child is detached before Destroy because Destroy only takes effect at the end of
        // the frame; without detaching, childCount would never fall and the loop would not end.
        while (parent.transform.childCount != 0)
        {
            GameObject child = parent.transform.GetChild(0).gameObject;
            child.transform.SetParent(null);
            Destroy(child);
        }
        JointObjects.Clear();
        JointConnectors.Clear();
    }

    private void CreateJointObjects(Animator animator)
    {
        Transform hip = animator.GetBoneTransform(HumanBodyBones.Hips);

        // The result includes the hip itself, so the list holds the hip and all its descendants,
        // each once, which keeps the dictionary keys unique.
        List<Transform> children = hip.gameObject.GetComponentsInChildren<Transform>().ToList();
        foreach (var child in children)
        {
            GameObject jointObject;
            if (JointMesh != null)
            {
                jointObject = Instantiate(JointMesh);
            }
            else
            {
                jointObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }

            jointObject.transform.parent = parent.transform;
            jointObject.layer = gameObject.layer;
            jointObject.transform.localScale = new Vector3(JointSize, JointSize, JointSize);
            jointObject.name = child.ToString();
            JointObjects.Add(child, jointObject);
        }

        foreach(var child in children)
        {
            // A transform gets a line to its parent only when the parent is also in the set, so
            // the hip, whose parent lies outside, has a marker but no incoming line.
            if (children.Contains(child.parent))
            {
                AddJointConnector(child.parent, child);
            }
        }
    }

    private void AddJointConnector(Transform from, Transform to)
    {
        HumanBoneJointConnector boneConnector = new HumanBoneJointConnector();
        GameObject line = new GameObject();
        line.layer = gameObject.layer;
        line.transform.parent = parent.transform;
        LineRenderer lineRenderer = line.AddComponent<LineRenderer>();
        boneConnector.lineRenderer = lineRenderer;
        // The line tapers to 80% width at the child end, e.g. 0.01 at the start and 0.008 at the
        // end.
        lineRenderer.startWidth = 1f * lineWidth;
        lineRenderer.endWidth = 0.8f * lineWidth;
        lineRenderer.startColor = Color.green;
        lineRenderer.endColor = Color.white;
        lineRenderer.material = lineMaterial;

        boneConnector.from = from;
        boneConnector.to = to;
        JointConnectors.Add(boneConnector);
    }

    private void UpdateJointPosition(Animator animator)
    {
        if(!animator)
        {
            return;
        }

        foreach (var key in JointObjects.Keys)
        {
            JointObjects[key].transform.position = key.position;
            JointObjects[key].transform.rotation = key.rotation;
            // Scale is reapplied every frame, so JointSize edits in the inspector take effect
            // live.
            JointObjects[key].transform.localScale = new Vector3(JointSize, JointSize, JointSize);
        }
    }

    private void UpdateJointConnector(Animator animator)
    {
        if (!animator)
        {
            return;
        }

        foreach (var connector in JointConnectors)
        {
            LineRenderer lineRenderer = connector.lineRenderer;
            Vector3 from = connector.from.position;
            Vector3 to = connector.to.position;
            // Widths are likewise refreshed from lineWidth every frame.
            lineRenderer.startWidth = 1f * lineWidth;
            lineRenderer.endWidth = 0.8f * lineWidth;
            lineRenderer.SetPositions(new Vector3[] { from, to});
        }
    }

    private void UpdateJointObjectsVisibility()
    {
      
        foreach (var key in JointObjects.Keys)
        {
            // Markers and lines are switched one by one; the container's own active state stays
            // under IsTracking.
            JointObjects[key].SetActive(_isDisplay);
        }

        foreach (var item in JointConnectors)
        {
            item.lineRenderer.gameObject.SetActive(_isDisplay);
        }
        
    }
}

/// <summary>
/// Pairs a line with the two bone transforms whose world positions give its two ends.
/// </summary>
public struct HumanBoneJointConnector
{
    public LineRenderer lineRenderer;
    public Transform from;
    public Transform to;
}
