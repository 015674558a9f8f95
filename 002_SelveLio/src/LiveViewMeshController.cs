/*
 * Shows the Kinect colour image on a grid plane, cropping and warping it by rewriting only the
 * mesh's UVs. Start builds the grid and finds the camera that renders this object's layer. Each
 * Update reads that camera's projection, refits the plane when it changes and reads the sensor
 * tilt. UpdateMeshDisplay then asks GetDisplayRect for a crop in colour-image pixels and maps
 * every vertex into it, with a keystone correction for the tilt. The crop is either centred and
 * shifted by liveViewOffset, or framed around the tracked face through FilterRect. Property
 * setters raise shared flags; a projection change makes the next UV pass snap instead of easing.
 * Listeners of OnMeshUpdate get the mesh and the crop as fractions of the image.
 */
using System;
using UnityEngine;
using KinectLibs;

[RequireComponent(typeof(MeshFilter))]
public class LiveViewMeshController : MonoBehaviour
{
    public bool FitCameraSize = true;

    public bool ManualTransform = false;
    [Range(-1,1)]
    public float liveViewOffset = 0;
    public float SensorAngle = 0;
    public bool FocusFace = false;
    public bool _TranformView = true;
    public bool TransformView
    {
        get
        {
            return _TranformView;
        }
        set {
            _TranformView = value;
        }
    }

    public bool IsTransformed = true;
    public float RotateRatio = 1;
    public float MaxAngle = 30;
    [Range(0.5f,10)]
    public float RectScaleRate = 3;
    [Range(0,30)]
    public float AngleSmoothFactor = 10;
    [Range(0, 30)]
    public float FaceRectStability = 1;

    private int FaceRecordCount = 0;
    /// <summary>
    /// Smoothed face box in colour-image pixels; an empty Rect means none has been found yet, and
    /// the box is kept when the face is lost.
    /// </summary>
    private Rect faceRect;
    private Rect[] RecordedFaceRects = new Rect[50];

    private long primaryUserID = 0;
    private bool isTrackingFace;
    /// <summary>
    /// A face lost for no longer than faceTrackingTolerance seconds still counts as tracked, which
    /// holds the face crop through short dropouts.
    /// </summary>
    private float lastFaceTrackedTime;
    public float faceTrackingTolerance = 0.5f;

    private float OutTimeCount;

    #region 顯示配置

    private Camera mainCamera;

    new private Renderer renderer;

    private MeshFilter meshFilter;

    private Mesh mainMesh;

    [Range(1, 50)]
    public float distanceFromCamera = 5;

    public UpdateMeshEvent OnMeshUpdate = new UpdateMeshEvent();

    [Range(1, 20)]
    public int GridSize = 10;

    /// <summary>
    /// Crop as fractions of the colour image; for example, a 607.5×1080 crop at x 656.25 in a
    /// 1920×1080 image is (0.342, 0, 0.316, 1).
    /// </summary>
    private Rect MeshDisplayRatioRect;

    private Vector3[] meshVertices;
    private Vector2[] meshUVs;
    private int[] meshTris;

    private Vector2[] uvRatio;

    private bool requiredMeshUpdate = false;
    private bool cameraProjectionChanged = false;
    private bool kinectAngleChanged = false;

    private bool AngleInit = false;
    private bool ScreenChanged = false;
    private bool Initialized = false;
    private Vector3 _currentScale;

    private Vector3 currentScale
    {
        get { return _currentScale; }

        set
        {
            if (_currentScale != value)
            {
                _currentScale = value;
                requiredMeshUpdate = true;
            }
        } }
    private Vector3 _currentPosition;

    private Vector3 currentPosition
    {
        get { return _currentPosition; }

        set
        {
            if (_currentPosition != value)
            {
                _currentPosition = value;
            }
        }
    }
    private Quaternion _currentRotation;

    private Quaternion currentRotation
    {
        get { return _currentRotation; }

        set
        {
            if (_currentRotation != value)
            {
                _currentRotation = value;
            }
        }
    }

    private float _liveViewOffsetX;
    private float liveViewOffsetX
    {
        get { return _liveViewOffsetX; }

        set
        {
            if (_liveViewOffsetX != value)
            {
                _liveViewOffsetX = value;
                requiredMeshUpdate = true;
            }
        }
    }

    private Matrix4x4 _projectionMatrix;
    private Matrix4x4 projectionMatrix
    {
        get { return _projectionMatrix; }

        set
        {
            // Any change, such as a zoom or a resize, makes the next UV pass snap and makes Update
            // refit the plane.
            if (_projectionMatrix != value)
            {
                _projectionMatrix = value;
                ScreenChanged = true;
                cameraProjectionChanged = true;
                kinectAngleChanged = true;
            }
        }
    }
    public float _kinectSensorAngle = 0;
    public float kinectSensorAngle
    {
        get
        {
            return _kinectSensorAngle;
        }
        private set
        {
            if (_kinectSensorAngle != value)
            {
                // Changes under 1.5 degrees are ignored unless ManualTransform is on: from 10, a
                // reading of 11 is dropped and a reading of 12 is taken.
                if (Mathf.Abs(kinectSensorAngle-value) >= 1.5f || ManualTransform)
                {
                    IsTransformed = _TranformView;
                    _kinectSensorAngle = value;
                    kinectAngleChanged = true;
                }

            }
        }
    }

    #endregion

    void Start()
    {
        renderer = GetComponent<Renderer>();
        renderer.enabled = false;

        meshFilter = GetComponent<MeshFilter>();
        mainMesh = meshFilter.mesh;

        // For GridSize 10 this gives 11×11 = 121 vertices, and 10×10 cells × 2 triangles × 3 = 600
        // indices.
        meshVertices = new Vector3[(GridSize + 1) * (GridSize + 1)];
        meshUVs = new Vector2[meshVertices.Length];
        meshTris = new int[GridSize * GridSize * 6];

        uvRatio = new Vector2[meshVertices.Length];
        int vertex = 0;
        int tris = 0;

        for (int i = 0; i <= GridSize; i++)
        {
            for (int j = 0; j <= GridSize; j++)
            {
                // Row i runs along y and column j along x, so the vertex directly above is
                // GridSize + 1 further on.
                vertex = i * (GridSize + 1) + j;

                // Local positions span −0.5..0.5, so the transform's scale sets the plane's size
                // directly; the UVs start out covering the whole image, 0..1.
                meshVertices[vertex] = new Vector3((float)j / GridSize - 0.5f/*x*/, (float)i / GridSize - 0.5f/*y*/, 0/*z*/);
                meshUVs[vertex] = new Vector3(((float)j / (float)GridSize), ((float)i / (float)GridSize), 0);
                if (i != GridSize && j != GridSize)
                {
                    tris = i * GridSize + j;
                    // Each cell is two triangles, (v, above, right) and (right, above,
                    // above-right), wound clockwise when seen from local −Z.
                    meshTris[tris * 6] = vertex;
                    meshTris[tris * 6 + 1] = vertex + GridSize + 1;
                    meshTris[tris * 6 + 2] = vertex + 1;
                    meshTris[tris * 6 + 3] = vertex + 1;
                    meshTris[tris * 6 + 4] = vertex + GridSize + 1;
                    meshTris[tris * 6 + 5] = vertex + GridSize + 1 + 1;
                }
            }
        }


        mainMesh.vertices = meshVertices;
        mainMesh.uv = meshUVs;
        mainMesh.triangles = meshTris;


        mainMesh.RecalculateBounds();
        mainMesh.RecalculateNormals();
        meshFilter.mesh = mainMesh;

        #region 檢查當前 layer 與該layer的主要顯示 Camera

        Camera[] cameras = FindObjectsOfType(typeof(Camera)) as Camera[];

        foreach (var item in cameras)
        {
            // Masks with bit 31 set, such as Everything (−1), fail the >= 0 test; the first
            // remaining camera that includes this layer wins, in the order FindObjectsOfType
            // returns them.
            if (item.cullingMask >= 0 && ((item.cullingMask & 1 << this.gameObject.layer) != 0))
            {
                mainCamera = item;
                break;
            }
        }

        #endregion

        // The plane's own scale stands until it is fitted to the camera (never, without FitCameraSize
        // or a camera showing this layer).
        currentScale = transform.localScale;

        IsTransformed = TransformView;
    }
    
    void Update()
    {
        // Debug keys: while T is held, Up and Down change RotateRatio by 0.05 and Return toggles
        // TransformView; the ratio never drops below 0.
        if (Input.GetKey(KeyCode.T))
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                RotateRatio += 0.05f;
                kinectAngleChanged = true;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                RotateRatio -= 0.05f;
                kinectAngleChanged = true;
            }
            if (Input.GetKeyDown(KeyCode.Return))
            {
                TransformView = !TransformView;
                kinectAngleChanged = true;
            }

            RotateRatio = Mathf.Max(0, RotateRatio);
        }

        if (FitCameraSize && mainCamera != null)
        {
            // Read each frame; the setters raise their flags only when the value really changes.
            projectionMatrix = mainCamera.projectionMatrix;
            liveViewOffsetX = liveViewOffset;
        }

        if (TransformView)
        {
            kinectSensorAngle = ManualTransform? SensorAngle : GetSensorAngle();
        }
        else
        {
            kinectSensorAngle = 0;
        }

        if (cameraProjectionChanged)
        {
            // The refit sets the plane's scale, which GetDisplayRect uses for the crop's aspect,
            // so it has to run before the UV pass below.
            UpdateMeshTransformFollowCamera();
            cameraProjectionChanged = false;
            kinectAngleChanged = true;
        }

        // Until a nonzero angle has been seen, UVs are set straight to their targets rather than
        // eased.
        UpdateMeshDisplay(!AngleInit);

        AngleInit = AngleInit|| kinectSensorAngle != 0;

        kinectAngleChanged = false;

        // The plane stays hidden until a nonzero angle has been seen or TransformView is on.
        if (AngleInit || TransformView)
        {
            if (!renderer.enabled)
            {
                renderer.enabled = true;
            }
        }
    }

    void OnGUI()
    {
        // Debug overlay shown while T is held: the current angle and RotateRatio as a percentage.
        if (Input.GetKey(KeyCode.T))
            GUI.Box(new Rect(5, 5, 150, 40), "Sensor Angle:" + _kinectSensorAngle.ToString("F2") + "\n" + (TransformView ? "Enabled: " + (RotateRatio*100).ToString("F1") + " %" : "Disabled"));
    }

    #region UpdateOptions

    public void SetLiveViewOffsetX(float offset)
    {
        offset = Mathf.Clamp(offset, -1, 1);
        // The clamped offset goes into both the serialized field that GetDisplayRect reads and the
        // tracked property. The UVs are then recomputed at once, eased unless the screen has just
        // changed.
        liveViewOffset = liveViewOffsetX = offset;
        requiredMeshUpdate = false;
        UpdateMeshDisplay();
    }

    #endregion


    public Mesh GetMainMesh()
    {
        return mainMesh;
    }

    public Rect GetMeshDisplayRatioRect()
    {
        return MeshDisplayRatioRect;
    }

    /// <summary>
    /// The result is in colour-image pixels; it is empty when there is no KinectManager.
    /// </summary>
    private Rect GetDisplayRect()
    {
        Rect result = new Rect();

        KinectManager KinectManager = KinectManager.Instance;
        FacetrackingManager Kinect2Face = FacetrackingManager.Instance;

        if (!KinectManager)
        {
            return result;
        }

        float width = KinectManager.GetColorImageWidth();
        float height = KinectManager.GetColorImageHeight();

        Rect face = new Rect();

        if (FocusFace && KinectManager && Kinect2Face && KinectManager.IsInitialized())
        {
            // Only the user at index 0 is followed; an id of 0 means nobody is tracked.
            primaryUserID = KinectManager.GetUserIdByIndex(0);
            if (primaryUserID != 0)
            {
                isTrackingFace = Kinect2Face.IsTrackingFace(primaryUserID);
                if (isTrackingFace)
                {
                    lastFaceTrackedTime = Time.realtimeSinceStartup;
                }
                else if (Time.realtimeSinceStartup - lastFaceTrackedTime <= faceTrackingTolerance)
                {
                    isTrackingFace = true;
                }

                if (isTrackingFace)
                {
                    face = Kinect2Face.GetFaceColorRect(primaryUserID);
                }
                else
                {
                    // Without face tracking, a square box is built around the head instead: side
                    // 0.9 × the head-to-shoulder-centre distance in colour pixels, centred on the
                    // head.
                    Vector3 headPos = KinectManager.GetJointKinectPosition(primaryUserID, (int)KinectInterop.JointType.Head);
                    Vector3 neckPos = KinectManager.GetJointKinectPosition(primaryUserID, (int)KinectInterop.JointType.SpineShoulder);

                    // Sensor-space joints go through the depth image to colour pixels, the face rect's space.
                    Vector2 headColorPos = KinectManager.MapDepthPointToColorCoords(KinectManager.MapSpacePointToDepthCoords(headPos), (ushort)(headPos.z * 1000));
                    Vector2 neckColorPos = KinectManager.MapDepthPointToColorCoords(KinectManager.MapSpacePointToDepthCoords(neckPos), (ushort)(neckPos.z * 1000));

                    float size = Vector2.Distance(headColorPos, neckColorPos) * .9f;

                    face = new Rect();
                    face.x = headColorPos.x - size / 2;
                    face.y = headColorPos.y - size / 2;
                    face.width = face.height = size;
                    
                } 

                if (!face.Equals(new Rect()))
                {
                    // The first box, or any box when stability is 0, is taken as it is. Otherwise
                    // the box eases toward the new one by deltaTime × FaceRectStability, about
                    // 1.7% per frame at 60 fps with a stability of 1.
                    if (faceRect == new Rect() || FaceRectStability == 0)
                    {
                        faceRect = face;
                    }
                    else
                    {
                        faceRect.position = Vector2.Lerp(faceRect.position, face.position, Time.deltaTime * FaceRectStability);
                        faceRect.size = Vector2.Lerp(faceRect.size, face.size, Time.deltaTime * FaceRectStability);
                    }
                }
            }
            else
            {
                isTrackingFace = false;
            }
        }
        else
        {
            isTrackingFace = false;
        }

        float imageRatio = width / height;

        // Largest crop with the plane's aspect. For a 1920×1080 image (ratio 1.778) and a plane
        // with x/y 0.5625, fillWidth = 1920 × 0.316 = 607.5 and fillHeight = 1080, since the min
        // clamps to 1.
        float fillWidth = width * Mathf.Min(1, currentScale.x / currentScale.y / imageRatio);
        float fillHeight = height * Mathf.Min(1, currentScale.y / currentScale.x/ (1/imageRatio));

        float hollowWidth = width - fillWidth;
        float hollowHeight = height - fillHeight;

        if (isTrackingFace && faceRect!=new Rect())
        {
            result = FilterRect(faceRect, width , height, currentScale.x / currentScale.y);

        }
        else
        {
            result = new Rect(hollowWidth / 2, hollowHeight / 2, fillWidth, fillHeight);
            // liveViewOffset (−1..1) slides the crop across the spare width; in the example above,
            // an offset of 1 moves x from 656.25 to 1312.5, flush with the right edge.
            result.x = Mathf.Clamp(result.x + liveViewOffset * ((width - fillWidth) / 2), 0
                                , width - fillWidth);
        }

        return result;
    }

    private void UpdateMeshTransformFollowCamera()
    {
        Vector2 screen = new Vector2(Screen.width, Screen.height);
        float mainPlaneD = 1;
        // 1/m11 is tan(fov/2) for a perspective camera and the orthographic size for an
        // orthographic one, i.e. half the view height at distance 1.
        Vector2 mainPlaneScreenSize = new Vector2(1 / projectionMatrix.m00, 1 / projectionMatrix.m11);

        if (!mainCamera.orthographic)
            mainPlaneD = distanceFromCamera;

        // The height fills the view at the plane's distance and the width is fixed at 16:9 of it;
        // a 60° perspective camera at distance 5 gives 5.77 high by 10.26 wide.
        transform.localScale = new Vector3(mainPlaneScreenSize.y * 2 * mainPlaneD / 9 * 16, mainPlaneScreenSize.y * 2 * mainPlaneD, 1);
        transform.position = mainCamera.transform.position;
        transform.position += mainCamera.transform.rotation * Vector3.forward * distanceFromCamera;
        transform.LookAt(mainCamera.transform.position);
        // LookAt points local +Z at the camera; the half turn leaves +Z pointing away, so the
        // camera sees the plane's front faces.
        transform.Rotate(new Vector3(0, 180));

        currentScale = transform.localScale;
        currentPosition = transform.position;
        currentRotation = transform.localRotation;
    }

    private void UpdateMeshDisplay(bool directUpdate = false)
    {
        KinectManager KinectManager = KinectManager.Instance;

        if (!KinectManager)
        {
            return;
        }

        float width = KinectManager.GetColorImageWidth();
        float height = KinectManager.GetColorImageHeight();


        Rect report = GetDisplayRect();

        // The effective tilt is the sensor angle times RotateRatio, clamped to ±MaxAngle.
        float tiltAngle = Mathf.Clamp(kinectSensorAngle * RotateRatio, -Mathf.Abs(MaxAngle), Mathf.Abs(MaxAngle));

        int vertex = 0;


        float mainPlaneRatio = Mathf.Abs(Mathf.Sin(tiltAngle / 180 * Mathf.PI));
        float mainPlaneRatioCos = Mathf.Cos(tiltAngle / 180 * Mathf.PI);
        // A positive tilt narrows the top rows (flip 0) and a negative tilt the bottom rows (flip
        // 1); yr is 0 on the full-width edge and 1 on the narrowed edge.
        int flip = tiltAngle >= 0 ? 0 : 1;
        for (int i = 0; i <= GridSize; i++)
        {
            for (int j = 0; j <= GridSize; j++)
            {
                vertex = i * (GridSize + 1) + j;


                float x = (float)j / (float)GridSize;
                float y = (float)i / (float)GridSize;

                // Row spacing is bent toward the tilt: at −30° (tan 0.577) the middle row's y of
                // 0.5 becomes 0.356, and at +30° it becomes 1 − 0.5^1.134 = 0.544.
                if (flip == 1)
                {
                    y *= (1 - (1 - y) * (mainPlaneRatio / mainPlaneRatioCos));
                }
                else
                {
                    y = ((y == 1) ? 1 : 1 - Mathf.Pow(1 - y, 1 + (1 - mainPlaneRatioCos)));
                }

                float yr = Mathf.Abs(y - flip);

                float maxOffset = report.width * (mainPlaneRatio) / 2 * yr;
                float offsetAmount = maxOffset, offsetAmountY = 0;
                offsetAmountY = 0;
                float _vertexOffsetControlY = 1 - mainPlaneRatio * (1 - mainPlaneRatio);
                // Each row is narrowed by sin(tilt) × yr and centred by offsetAmount, so at 30°
                // the narrowed edge samples the middle half of the crop. The crop height is scaled
                // by 1 − s(1 − s), which is 0.75 at 30°.
                float _vertexOffsetControlX = 1 - mainPlaneRatio * yr;
                float u = (report.x + offsetAmount + x * (report.width * _vertexOffsetControlX)) / width;
                float v = (report.y + offsetAmountY + y * (report.height * _vertexOffsetControlY)) / height;

                Vector2 newPos = new Vector2(u, v);

                // Each UV eases by AngleSmoothFactor × deltaTime, a sixth of the way per frame at
                // a factor of 10 and 60 fps. A factor of 0, a changed screen or directUpdate sets
                // the UV outright.
                if (ScreenChanged == false && AngleSmoothFactor > 0 && !directUpdate)
                {
                    meshUVs[vertex] = Vector2.Lerp(meshUVs[vertex], newPos, AngleSmoothFactor * Time.deltaTime);
                }
                else
                {
                    meshUVs[vertex] = newPos;
                }
            }
        }

        ScreenChanged = false;

        mainMesh.uv = meshUVs; mainMesh.RecalculateNormals();
        MeshDisplayRatioRect = new Rect(report.x / width, report.y / height, report.width / width, report.height / height);

        OnMeshUpdate.Invoke(mainMesh, MeshDisplayRatioRect);
    }

    /// <summary>
    /// Grows the face box into a crop with the display aspect around it. For a 100×120 face at
    /// (900, 300), RectScaleRate 3 and aspect 0.5625 in a 1920×1080 image, size 360 gives a 360×640
    /// crop at (770, 40).
    /// </summary>
    private Rect FilterRect(Rect faceRect, float width, float height, float displayRatioX = 1)
    {
        Rect newRect = new Rect(faceRect);
        float mid = height / 2;

        float scaleRateStandard = 1;

        float size = Mathf.Max(newRect.width, newRect.height) * RectScaleRate;
        float sizeX = size * Mathf.Max(1,displayRatioX);
        float sizeY = size * Mathf.Max(1, 1 / displayRatioX); 

        // Oversized crops are shrunk uniformly, first to fit the width and then the height, so the
        // aspect is kept.
        if (sizeX > width)
        {
            scaleRateStandard = width / sizeX;
            sizeX = sizeX * scaleRateStandard;
            sizeY = sizeY * scaleRateStandard;
        }
        if (sizeY > height)
        {
            scaleRateStandard = height / sizeY;
            sizeX = sizeX * scaleRateStandard;
            sizeY = sizeY * scaleRateStandard;
        }

        newRect.x -= (sizeX - newRect.width) / 2;
        newRect.y -= (sizeY - newRect.height) / 2;
        newRect.width = sizeX;
        newRect.height = sizeY;

        // Mirrors y about the image's middle as y' = height − (y + h); the example's y of 40
        // becomes 400.
        newRect.y = mid + (mid - (newRect.y + newRect.height));


        // Clamped last so the crop stays inside the image.
        newRect.x = Mathf.Min(width - newRect.width, Mathf.Max(0, newRect.x));
        newRect.y = Mathf.Min(height - newRect.height, Mathf.Max(0, newRect.y));

        return newRect;
    }

    float GetSensorAngle()
    {
        if (!KinectManager.Instance)
        {
            return 0;
        }


        float angle = KinectManager.Instance.GetSensorData().sensorRotDetected.eulerAngles.x;
        // Euler x comes in as 0..360; for example, 350 wraps to −10 and is returned negated as 10.
        angle = angle > 180 ? angle - 360 : angle;

        angle = -angle;

        return angle;
    }
}
