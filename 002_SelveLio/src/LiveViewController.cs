/*
 * Shows the Kinect color image or the background-removal foreground on a RawImage whose canvas is
 * kept in front of its world camera. Type picks the texture and enables the remover only for
 * Foreground; Disable, or EnabledLiveView off, hides the image. Instance is set in Awake, so with
 * several components the last to wake wins.
 */
using UnityEngine;
using UnityEngine.UI;
using KinectLibs;

public class LiveViewController : MonoBehaviour
{
    public float liveViewDistance = 5.0f;
    public bool EnabledLiveView = true;
    public static LiveViewController Instance;
    public Canvas liveViewCanvas;
    public RawImage liveViewImage;
    public enum LiveViewType
    {
        Disable,
        Normal,
        Foreground,
    }
    public LiveViewType Type;

    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        liveViewImage.enabled = Type != LiveViewType.Disable && EnabledLiveView;

        KinectManager km = KinectManager.Instance;
        if (km)
        {
            liveViewImage.texture = km.GetUsersClrTex();
        }

    }

    // Update is called once per frame
    void Update()
    {
        UpdateLiveViewTransform();
        liveViewImage.enabled = Type != LiveViewType.Disable && EnabledLiveView;
        KinectManager kinectManager = KinectManager.Instance;
        BackgroundRemovalManager manager = BackgroundRemovalManager.Instance;
        if (kinectManager && kinectManager.IsInitialized())
        {
            if (manager)
            {
                // Set every frame, so the remover follows Type changes at run time.
                manager.EnabledRemover = Type == LiveViewType.Foreground;
            }

            if (!liveViewImage) return;
            switch (Type)
            {
                case LiveViewType.Normal:
                    liveViewImage.texture = kinectManager.GetUsersClrTex();
                    break;
                case LiveViewType.Foreground:
                    if (manager)
                    {
                        liveViewImage.texture = manager.GetForegroundTex();
                    }
                    break;
            }

        }
    }

    void UpdateLiveViewTransform()
    {
        if (!liveViewCanvas || !liveViewCanvas.worldCamera) return;

        var cameraTransform = liveViewCanvas.worldCamera.transform;
        liveViewCanvas.transform.rotation = cameraTransform.rotation;
        // Places the canvas liveViewDistance along the camera's forward, facing the same way:
        // distance 5 from a camera at the origin facing +z gives (0, 0, 5).
        liveViewCanvas.transform.position = cameraTransform.position +
            cameraTransform.rotation * new Vector3(0, 0, liveViewDistance);
    }
}
