/*
 * Tracks one player's face through FacetrackingManager and fits a face mesh to it on screen.
 * UpdateFace is the per-frame entry: it reads tracking state for playerId, which must be set
 * beforehand, and keeps the face counted as tracked through a short grace period. It caches head
 * pose, face rect and animation and shape units for the getters. On the first frame with model
 * vertices it builds the mesh through SetFullMeshTriangles. From then on UpdateFaceModelMesh
 * refits vertices and UVs each frame, relying on rotation and vertex state kept from the previous
 * fit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using KinectLibs;

public class FaceController : MonoBehaviour
{
    /// <summary>
    /// Thrown when the front face point cannot be mapped to the screen; the mesh update catches it,
    /// drops the rest of that frame's fit and hides the mesh.
    /// </summary>
    public class FaceMisalignedException : Exception
    {
        public FaceMisalignedException() { }
    }
    [Tooltip("Index of the player, tracked by this component. 0 means the 1st player, 1 - the 2nd one, 2 - the 3rd one, etc.")]
    public int playerIndex = 0;

    [Tooltip("Time tolerance (in seconds), when the face is allowed not to be tracked without losing it.")]
    public float faceTrackingTolerance = 0.25f;

    /// <summary>
    /// Selects texturing in UpdateFaceModelMesh. None clears the material texture and skips the
    /// fit. ColorMap maps UVs over the whole color image and FaceRectangle maps them inside the
    /// face rect. Texture fits vertices but leaves the UVs as they were.
    /// </summary>
    public enum TextureType { None, ColorMap, FaceRectangle, Texture }

    [Tooltip("Whether the HD-face model mesh should be mirrored or not.")]
    public bool mirroredFace = true;

    [Tooltip("Whether the HD-face model mesh should be textured or not.")]
    public TextureType texturedModelMesh = TextureType.ColorMap;

    [Tooltip("Game object that will be used to display the HD-face model mesh in the scene.")]
    public GameObject faceModelMesh;

    [Tooltip("Camera that will be used to overlay face mesh over the background.")]
    public Camera foregroundCamera;

    [Tooltip("Whether the avatar's position should match the color image (in Pos-rel-to-camera mode only).")]
    public bool posRelOverlayColor = true;

    [Tooltip("Vertical offset of the mesh above the head (in meters).")]
    [Range(-0.50f, 0.50f)]
    public float verticalMeshOffset = 0f;

    [Tooltip("Scale factor for the face mesh.")]
    [Range(0.1f, 2.0f)]
    public float modelMeshScale = 1f;
    [Range(0.5f, 2.0f)]
    public float faceScaleX = 1f;
    [Range(0.5f, 2.0f)]
    public float faceScaleY = 1f;

    public float zOffset = 0;

    public GameObject rotateObject = null;

    /// <summary>
    /// Filled by the manager through ref on tracked frames; the getters return 0 for keys it did
    /// not supply.
    /// </summary>
    private Dictionary<FaceShapeAnimations, float> dictAU = new Dictionary<FaceShapeAnimations, float>();
    private Dictionary<FaceShapeDeformations, float> dictSU = new Dictionary<FaceShapeDeformations, float>();

    private bool isTrackingFace = false;
    /// <summary>
    /// Real time of the last frame the manager reported the face, measured against
    /// faceTrackingTolerance.
    /// </summary>
    private float lastFaceTrackedTime = 0.0f;

    /// <summary>
    /// Rotation from the front and top vertices at the previous fit; the next fit compares against
    /// it to get the per-frame rotation change.
    /// </summary>
    private Quaternion previousRotation;

    private Vector3 headPos = Vector3.zero;
    private Quaternion headRot = Quaternion.identity;

    private bool bGotAU = false;
    private bool bGotSU = false;

    private Quaternion faceRot = Quaternion.identity;
    private Quaternion preFaceRot = Quaternion.identity;

    private bool bFaceModelMeshInited = false;
    private Vector3[] initializedVertices = null;

    private Vector3[] avModelVertices = null;
    private Vector3[] avModelCameraVertices = null;
    private Vector2[] avModelUV = null;
    /// <summary>
    /// Per-vertex flag from the last overlay fit, true when the vertex mapped to a valid color
    /// point; reallocated on every fit.
    /// </summary>
    private bool[] VerticesColorTracked;

    /// <summary>
    /// Model vertex indices used as the front point and as the up reference for the face rotation.
    /// </summary>
    private int rotationFrontFaceIndex = 27;
    private int rotationTopFaceIndex = 28;

    private bool bGotModelVertices = false;
    private bool bGotModelVerticesFromDC = false;

    private int[] avModelTriangles = null;
    private bool bGotModelTriangles = false;
    private bool bGotModelTrianglesFromDC = false;

    private bool bGotHeadPos = false;
    private bool bGotHeadRot = false;

    private Rect faceRect = new Rect();

    [NonSerialized]
    public long playerId;

    public Vector3 move ;

    /// <summary>
    /// Returns the cached head position, with z negated when not mirrored.
    /// </summary>
    public Vector3 GetHeadPosition(bool bMirroredMovement)
    {
        Vector3 vPos = headPos;

        if (!bMirroredMovement)
        {
            vPos.z = -vPos.z;
        }

        return vPos;
    }
    /// <summary>
    /// Negates two of the cached Euler angles: mirrored flips x and z, otherwise x and y. Angles
    /// (10, 20, 30) give (-10, 20, -30) mirrored and (-10, -20, 30) not mirrored.
    /// </summary>
    public Quaternion GetHeadRotation(bool bMirroredMovement)
    {
        Vector3 vRot = headRot.eulerAngles;

        if (bMirroredMovement)
        {
            vRot.x = -vRot.x;
            vRot.z = -vRot.z;
        }
        else
        {
            vRot.x = -vRot.x;
            vRot.y = -vRot.y;
        }

        return Quaternion.Euler(vRot);
    }

    public bool IsGotAU()
    {
        return bGotAU;
    }

    /// <summary>
    /// A unit the manager never supplied returns 0, the same as a real 0, so IsGotAU tells whether
    /// the values are current.
    /// </summary>
    public float GetAnimUnit(FaceShapeAnimations faceAnimKey)
    {
        if (dictAU.ContainsKey(faceAnimKey))
        {
            return dictAU[faceAnimKey];
        }

        return 0f;
    }

    public bool IsGotSU()
    {
        return bGotSU;
    }

    public float GetShapeUnit(FaceShapeDeformations faceShapeKey)
    {
        if (dictSU.ContainsKey(faceShapeKey))
        {
            return dictSU[faceShapeKey];
        }

        return 0f;
    }
    public int GetFaceModelVertexCount()
    {
        if (avModelVertices != null)
        {
            return avModelVertices.Length;
        }

        return 0;
    }

    /// <summary>
    /// Returns Vector3.zero for a missing array or an index outside it. After a fit the array holds
    /// the mesh's local positions, not sensor coordinates.
    /// </summary>
    public Vector3 GetFaceModelVertex(int index)
    {
        if (avModelVertices != null && index >= 0 && index < avModelVertices.Length)
        {
            return avModelVertices[index];
        }

        return Vector3.zero;
    }

    public Vector3 GetFacePointPos(int index)
    {
        if (avModelCameraVertices != null && index >= 0 && index < avModelCameraVertices.Length)
        {
            return avModelCameraVertices[index];
        }

        return Vector3.zero;
    }

    public Vector3 GetFacePointPosColorOverlay(int index, Camera camera)
    {
        KinectManager kinectManager = KinectManager.Instance;
        if (camera != null && avModelCameraVertices != null && kinectManager != null)
        {
            Rect rect = camera.pixelRect;
            if (index >= 0 && index < avModelCameraVertices.Length)
            {
                Vector3 facePoint = GetFacePointPos(index);
                //join point position maps to the actual image W/H.
                var depthPoint = kinectManager.MapSpacePointToDepthCoords(facePoint);
                if (depthPoint != Vector2.zero)
                {
                    ushort depth = kinectManager.GetDepthForPixel((int)depthPoint.x, (int)depthPoint.y);
                    Vector2 colorSpacePoint = kinectManager.MapDepthPointToColorCoords(depthPoint, depth);
                    if (!float.IsInfinity(colorSpacePoint.x) && !float.IsInfinity(colorSpacePoint.y))
                    {
                        float xScaled = colorSpacePoint.x * rect.width / kinectManager.GetColorImageWidth();
                        float yScaled = colorSpacePoint.y * rect.height / kinectManager.GetColorImageHeight();

                        float posX = rect.x + xScaled;
                        float posY = rect.y + rect.height - yScaled;

                        Plane cameraPlane = new Plane(camera.transform.forward, camera.transform.position);
                        float distanceToPoint = cameraPlane.GetDistanceToPoint(facePoint);
                        return camera.ScreenToWorldPoint(new Vector3(posX, posY, distanceToPoint));
                    }
                }
            }
        }

        return Vector3.zero;
    }

    public Vector3[] GetFaceModelVertices()
    {
        return avModelVertices;
    }

    public int GetFaceModelTriangleCount()
    {
        if (avModelTriangles != null)
        {
            return avModelTriangles.Length;
        }

        return 0;
    }

    public int[] GetFaceModelTriangleIndices(bool bMirroredModel)
    {
        if (avModelTriangles != null)
        {
            return avModelTriangles;
        }

        return null;
    }

    // Use this for initialization
    void Start()
    {
        FacetrackingManager manager = FacetrackingManager.Instance;
    }

    /// <summary>
    /// Sizes the buffer from the sensor interface's count and lets it fill the indices; the mesh
    /// only gets them if the fill succeeds. faceModelMesh must be set and carry a MeshFilter, as it
    /// is read before any check.
    /// </summary>
    public void SetFullMeshTriangles()
    {
        Mesh mesh = faceModelMesh.GetComponent<MeshFilter>().mesh;

        if (mesh && KinectManager.Instance)
        {
            avModelTriangles = new int[KinectManager.Instance.GetSensorData().sensorInterface.GetFaceModelTrianglesCount()];
            if (KinectManager.Instance.GetSensorData().sensorInterface.GetFaceModelTriangles(true, ref avModelTriangles))
            {
                mesh.triangles = avModelTriangles;
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
            }
        }
    }

    public void UpdateFace()
    {
        FacetrackingManager manager = FacetrackingManager.Instance;

        if (manager == null)
        {
            return;
        }

        // get the face position and rotation
        isTrackingFace = manager.IsTrackingFace(playerId);

        // Grace period example: with tolerance 0.25 and the last report at 9.9 s, a miss at 10.0 s
        // still counts as tracked; at 10.2 s it does not, and the mesh is deactivated below.
        if (isTrackingFace)
        {
            lastFaceTrackedTime = Time.realtimeSinceStartup;
        }
        else if ((Time.realtimeSinceStartup - lastFaceTrackedTime) <= faceTrackingTolerance)
        {
            isTrackingFace = true;
        }

        if (isTrackingFace)
        {
            faceRect = manager.GetFaceColorRect(playerId);
            headPos = manager.GetHeadPosition(playerId, mirroredFace);
            headRot = manager.GetHeadRotation(playerId, mirroredFace);
            bGotAU = manager.GetUserAnimUnits(playerId, ref dictAU);
            bGotSU = manager.GetUserShapeUnits(playerId, ref dictSU);

            // The mesh is initialized on the first frame that gives the face model: its vertex
            // and UV buffers, the mesh's vertices and then its triangles.
            if (faceModelMesh != null && !bFaceModelMeshInited && manager.GetUserFaceVertices(playerId, ref avModelVertices))
            {
                avModelUV = new Vector2[avModelVertices.Length];
                // Vertices go onto the mesh before SetFullMeshTriangles because Unity rejects
                // triangle indices beyond the current vertex count.
                faceModelMesh.GetComponent<MeshFilter>().mesh.vertices = avModelVertices;
                SetFullMeshTriangles();
                bFaceModelMeshInited = true;
            }

            if (bFaceModelMeshInited)
            {
                // The fields are passed by ref, so inside the method avModelVertices is this same
                // field, which getFrontFacePosition also reads.
                UpdateFaceModelMesh(playerId, faceModelMesh, headPos, headRot, faceRect, ref avModelVertices, ref avModelUV, ref bGotModelVertices);
            }
        }

        if (faceModelMesh != null && bFaceModelMeshInited)
        {
            // Hides the mesh once both tracking and the grace period have lapsed; while tracked it
            // stays active.
            faceModelMesh.SetActive(isTrackingFace);
        }
    }

    /// <summary>
    /// Reads the current face vertices for userId and rewrites them as mesh-local positions around
    /// a head anchor, then fills UVs and writes both to the mesh. If the vertices cannot be read,
    /// the mesh is deactivated. With TextureType.None the vertices reach the mesh exactly as read.
    /// </summary>
    public void UpdateFaceModelMesh(long userId, GameObject faceModelMesh, Vector3 headPos, Quaternion headRot, Rect faceRect, ref Vector3[] avModelVertices, ref Vector2[] avModelUV, ref bool bGotModelVertices)
    {
        Quaternion kinectRotation = Quaternion.identity;

        KinectManager kinectManager = KinectManager.Instance;

        if (!kinectManager)
        {
            return;
        }

        FacetrackingManager manager = FacetrackingManager.Instance;
        if (!manager)
        {
            return;
        }

        int avFacePointsLength = manager.GetUserFaceVertexCount(userId);

        if (avModelVertices == null)
        {
            avModelVertices = new Vector3[avFacePointsLength];
        }

        // Fresh array each call, sized from the manager's vertex count.
        VerticesColorTracked = new bool[avFacePointsLength];

        bGotModelVertices = manager.GetUserFaceVertices(userId, ref avModelVertices);

        if (bGotModelVertices && faceModelMesh != null)
        {
            Mesh mesh = faceModelMesh.GetComponent<MeshFilter>().mesh;

            if (texturedModelMesh != TextureType.None)
            {
                float clrWidth = kinectManager.GetColorImageWidth();
                float clrHeight = kinectManager.GetColorImageHeight();
                bool bFaceRect = faceRect.width > 0 && faceRect.height > 0;

                // Color-map texturing binds the users' color texture only while the material has
                // none.
                if (texturedModelMesh == TextureType.ColorMap && faceModelMesh.GetComponent<MeshRenderer>().material.mainTexture == null)
                {
                    faceModelMesh.GetComponent<MeshRenderer>().material.mainTexture = kinectManager.GetUsersClrTex();
                }

                try
                {
                    // The anchor defaults to the tracked head position and is replaced by the neck
                    // joint projected into the foreground camera's view whenever that projection
                    // is non-zero.
                    Vector3 avHeadPos = headPos;

                    var foregroundCameraRect = new Rect();
                    if (foregroundCamera)
                    {
                        foregroundCameraRect = foregroundCamera.pixelRect;

                        if (kinectManager)
                        {
                            Vector3 headMapPos = kinectManager.GetJointPosColorOverlay(playerId, (int)KinectInterop.JointType.Neck, foregroundCamera, foregroundCameraRect);
                            if (headMapPos != Vector3.zero)
                            {
                                avHeadPos = headMapPos;
                            }
                        }
                    }
                    faceModelMesh.transform.position = avHeadPos;
                    // Last frame's fitted vertices, the fallback source for points that cannot be
                    // mapped this frame; copied before the mesh is written again below.
                    var oldPoints = faceModelMesh.GetComponent<MeshFilter>().mesh.vertices.Clone() as Vector3[];
                    // The sensor-space vertices are kept for the UVs, as the vertices are moved below.
                    var sensorPoints = avModelVertices.Clone() as Vector3[];

                    var facePoint = avModelVertices[rotationFrontFaceIndex];
                    var topPoint = avModelVertices[rotationTopFaceIndex];

                    // Forward is the front vertex's sensor-space position vector, with the top
                    // vertex as the up hint; rot times the inverse of previousRotation is the turn
                    // since the last fit.
                    var rot = Quaternion.LookRotation(facePoint, topPoint);



                    var previousFrontPoint = oldPoints[rotationFrontFaceIndex];

                    var rotationChange = rot * Quaternion.Inverse(previousRotation);
                    previousRotation = rot;



                    // Must run while avModelVertices still holds sensor coordinates, because when
                    // called from UpdateFace it reads the same array through the field. It throws
                    // FaceMisalignedException when there is no foreground camera or the front
                    // point has no color mapping, so without foregroundCamera no fit completes.
                    var posRel = getFrontFacePosition(rotationFrontFaceIndex, avHeadPos);

                    // Turns back on a renderer that an earlier failed fit may have switched off.
                    faceModelMesh.GetComponent<MeshRenderer>().enabled = true;
                    // How far the front point moved since last frame in head-relative space;
                    // fallback vertices are shifted by it.
                    var diff = posRel - oldPoints[rotationFrontFaceIndex];



                    preFaceRot = faceRot;

                    var faceAngles = faceRot.eulerAngles;
                    var headFrontPos = avModelVertices[28] - avModelVertices[4];
                    var pitchRollAngles = Quaternion.LookRotation(new Vector3(-headFrontPos.x, -headFrontPos.z, headFrontPos.y)).eulerAngles;
                    faceAngles.x = pitchRollAngles.x;
                    faceAngles.z = pitchRollAngles.y;


                    var faceDir = avModelVertices[731] - avModelVertices[241];
                    var yawAngles = Quaternion.LookRotation(new Vector3(-faceDir.z, 0, faceDir.x)).eulerAngles;
                    faceAngles.y = yawAngles.y;

                    if (faceAngles.x >= 180)
                    {
                        faceAngles.x -= 360;
                    }

                    if (faceAngles.y >= 180)
                    {
                        faceAngles.y -= 360;
                    }
                    if (faceAngles.z >= 180)
                    {
                        faceAngles.z -= 360;
                    }

                    faceRot = Quaternion.Euler(faceAngles);


                    if (posRelOverlayColor && foregroundCamera)
                    {
                        Matrix4x4 invMat = kinectManager ? kinectManager.GetKinectToWorldMatrix() : Matrix4x4.identity;
                        Vector3 avHeadPosM = invMat.MultiplyPoint3x4(headPos);



                        for (int i = 0; i < avModelVertices.Length; i++)
                        {
                            // Each vertex goes from sensor point to depth pixel to color pixel to
                            // screen. Example: color point (960, 540) in a 1920x1080 image with a
                            // 1280x720 camera rect at the origin gives xScaled 640, yScaled 360
                            // and posY 720 - 360 = 360, y being taken from the rect's top.
                            var depthPoint2 = kinectManager.MapSpacePointToDepthCoords(avModelVertices[i]);
                            ushort depth = kinectManager.GetDepthForPixel((int)depthPoint2.x, (int)depthPoint2.y);
                            Vector2 colorSpacePoint2 = kinectManager.MapDepthPointToColorCoords(depthPoint2, depth);

                            if (depthPoint2 != Vector2.zero)
                            {
                                VerticesColorTracked[i] = (colorSpacePoint2 != Vector2.zero && !float.IsInfinity(colorSpacePoint2.x) && !float.IsInfinity(colorSpacePoint2.y));

                                if (VerticesColorTracked[i])
                                {
                                    float xScaled = colorSpacePoint2.x * foregroundCameraRect.width / kinectManager.GetColorImageWidth();
                                    float yScaled = colorSpacePoint2.y * foregroundCameraRect.height / kinectManager.GetColorImageHeight();

                                    float posX = foregroundCameraRect.x + xScaled;
                                    float posY = foregroundCameraRect.y + foregroundCameraRect.height - yScaled;

                                    Plane cameraPlane = new Plane(foregroundCamera.transform.forward, foregroundCamera.transform.position);
                                    // The vertex's sensor z is the depth given to
                                    // ScreenToWorldPoint, and the result is stored relative to
                                    // avHeadPos, where the mesh transform was placed.
                                    Vector3 vertexPos = foregroundCamera.ScreenToWorldPoint(new Vector3(posX, posY, avModelVertices[i].z));

                                    avModelVertices[i] = vertexPos - avHeadPos;
                                }
                                else
                                {
                                    // An unmapped vertex takes last frame's fitted position, is
                                    // turned about last frame's front point by the rotation change
                                    // and is shifted by diff, so it moves with the mapped front
                                    // point.
                                    avModelVertices[i] = oldPoints[i];
                                    var rotatedPoint = RotatePointAroundPivot(avModelVertices[i], previousFrontPoint, rotationChange.eulerAngles);
                                    avModelVertices[i] = rotatedPoint + diff;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without color overlay, vertices are taken to world space through the
                        // Kinect-to-world matrix and made relative to the head there. A non-zero
                        // verticalMeshOffset moves that anchor by its negative along the
                        // headRot-rotated y axis, raising the vertices by the offset.
                        Matrix4x4 invMat = kinectManager ? kinectManager.GetKinectToWorldMatrix() : Matrix4x4.identity;
                        Vector3 avHeadPosM = invMat.MultiplyPoint3x4(headPos);

                        if (verticalMeshOffset != 0f)
                        {
                            // "above-the-head" vertical offset
                            Vector3 voffset = headRot * (new Vector3(0, -verticalMeshOffset, 0));
                            avHeadPosM += voffset;

                        }

                        for (int i = 0; i < avModelVertices.Length; i++)
                        {
                            avModelVertices[i] = invMat.MultiplyPoint3x4(avModelVertices[i]) - avHeadPosM;
                        }
                    }

                    // UVs come from sensorPoints, the unmoved copy, since avModelVertices now
                    // holds mesh-local positions.
                    if (texturedModelMesh == TextureType.ColorMap ||
                        (texturedModelMesh == TextureType.FaceRectangle && bFaceRect))
                    {
                        for (int i = 0; i < avModelVertices.Length; i++)
                        {
                            //join point position maps to the actual image W/H.
                            var depthPoint = kinectManager.MapSpacePointToDepthCoords(sensorPoints[i]);
                            bool bUVChanged = false;
                            if (depthPoint != Vector2.zero)
                            {
                                ushort depth = kinectManager.GetDepthForPixel((int)depthPoint.x, (int)depthPoint.y);
                                Vector2 colorSpacePoint = kinectManager.MapDepthPointToColorCoords(depthPoint, depth);
                                if (colorSpacePoint != Vector2.zero && !float.IsInfinity(colorSpacePoint.x) && !float.IsInfinity(colorSpacePoint.y))
                                {
                                    if (texturedModelMesh == TextureType.ColorMap)
                                    {
                                        // Color pixels over image size: (960, 270) in 1920x1080
                                        // gives (0.5, 0.25).
                                        avModelUV[i] = new Vector2(colorSpacePoint.x / clrWidth, colorSpacePoint.y / clrHeight);
                                        bUVChanged = true;
                                    }
                                    else if (texturedModelMesh == TextureType.FaceRectangle && bFaceRect)
                                    {
                                        // Relative to the face rect with v negated: rect x 800, y
                                        // 200, size 200x200 and point (900, 300) give (0.5, -0.5).
                                        avModelUV[i] = new Vector2((colorSpacePoint.x - faceRect.x) / faceRect.width, -(colorSpacePoint.y - faceRect.y) / faceRect.height);
                                        bUVChanged = true;
                                    }
                                }
                            }

                            if (!bUVChanged)
                            {
                                // A vertex with no color mapping gets UV (0, 0) instead of keeping
                                // last frame's value.
                                avModelUV[i] = Vector2.zero;
                            }
                        }
                    }
                }
                catch (FaceMisalignedException ignored)
                {
                    // No fit this frame: the mesh is hidden until a front point maps again.
                    faceModelMesh.GetComponent<MeshRenderer>().enabled = false;
                }
            }
            else if (faceModelMesh.GetComponent<MeshRenderer>().material.mainTexture != null)
            {
                faceModelMesh.GetComponent<MeshRenderer>().material.mainTexture = null;
            }

            // Also written after a caught FaceMisalignedException, when the vertices are still as
            // read from the manager and the renderer is off.
            mesh.vertices = avModelVertices;

            if (texturedModelMesh != TextureType.None)
            {
                // Texture mode keeps the mesh's existing UVs; other textured modes overwrite them,
                // and a FaceRectangle frame with an empty rect writes back the previous UV array
                // unchanged.
                if (texturedModelMesh != TextureType.Texture && avModelUV != null)
                {
                    mesh.uv = avModelUV;
                }
            }

            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            if (!faceModelMesh.activeSelf)
            {
                faceModelMesh.SetActive(true);
            }

            float meshScale = faceModelMesh.transform.localScale.x;
        }
        else
        {
            if (faceModelMesh && faceModelMesh.activeSelf)
            {
                faceModelMesh.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Maps the model vertex at index through depth and color into the foreground camera's rect,
    /// back to world at the vertex's sensor z, and returns it relative to headPosition. Throws
    /// FaceMisalignedException when foregroundCamera is unset, the depth point is zero, or the
    /// color point is zero or infinite.
    /// </summary>
    public Vector3 getFrontFacePosition(int index, Vector3 headPosition)
    {

        KinectManager kinectManager = KinectManager.Instance;

        var depthPoint = kinectManager.MapSpacePointToDepthCoords(avModelVertices[index]);
        var rect = new Rect();
        if (foregroundCamera)
        {
            rect = foregroundCamera.pixelRect;
        }
        else
        {
            throw new FaceMisalignedException();
        }
        if (depthPoint != Vector2.zero)
        {
            ushort depth = kinectManager.GetDepthForPixel((int)depthPoint.x, (int)depthPoint.y);
            Vector2 colorSpacePoint = kinectManager.MapDepthPointToColorCoords(depthPoint, depth);
            if (colorSpacePoint != Vector2.zero && !float.IsInfinity(colorSpacePoint.x) && !float.IsInfinity(colorSpacePoint.y))
            {
                float xScaled = colorSpacePoint.x * rect.width / kinectManager.GetColorImageWidth();
                float yScaled = colorSpacePoint.y * rect.height / kinectManager.GetColorImageHeight();
                float posX = rect.x + xScaled;
                float posY = rect.y + rect.height - yScaled;
                return foregroundCamera.ScreenToWorldPoint(new Vector3(posX, posY, avModelVertices[index].z)) - headPosition;
            }
        }
        throw new FaceMisalignedException();
    }

    /// <summary>
    /// Point (1, 0, 0) with pivot at the origin and angles (0, 90, 0) comes out as (0, 0, -1).
    /// </summary>
    public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
    {
        Vector3 dir = point - pivot; // get point direction relative to pivot
        dir = Quaternion.Euler(angles) * dir; // rotate it
        point = dir + pivot; // calculate rotated point
        return point; // return it
    }
}
