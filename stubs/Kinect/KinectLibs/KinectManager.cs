// Stand-in for the Kinect v2 wrapper's KinectManager (the project's modified copy, implementing
// LorbeRel.IKinectManager). There is no sensor: it plays back a recorded frame (KinectFrame, a JSON
// file named by the environment variable MM_KINECT_FRAME or the frameFile field) and answers from it
// the way the sensor would. Each Update is a new body frame (30 per second of frame time) carrying the
// same recording until the file changes, when it is read again. With no file the sensor is not
// initialized and there is no user. Depth and colour cameras are pinhole cameras sharing one centre,
// with the Kinect v2 focal lengths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LorbeRel;
using Microsoft.Kinect.Face;
using UnityEngine;
using Windows.Kinect;

namespace KinectLibs
{
    public class KinectManager : MonoBehaviour, IKinectManager
    {
        public const string FrameFileVariable = "MM_KINECT_FRAME";
        /// <summary>Frame time step: 30 frames per second in 100-ns ticks.</summary>
        const long FrameTicks = 333333;
        const int BodySlots = 6;
        const int JointCount = (int)KinectInterop.JointType.Count;
        /// <summary>A pose gesture completes after it is held this long (seconds of frame time).</summary>
        const float PoseCompleteDuration = 1f;
        /// <summary>Focal lengths (pixels, square pixels) per pixel of image width: 365.5 for the 512-wide depth image, 1064 for the 1920-wide colour image.</summary>
        const float DepthFocalPerWidth = 365.5f / 512f, ColorFocalPerWidth = 1064f / 1920f;

        static readonly JointType[] ParentJoint =
        {
            JointType.SpineBase, JointType.SpineBase, JointType.SpineShoulder, JointType.Neck,
            JointType.SpineShoulder, JointType.ShoulderLeft, JointType.ElbowLeft, JointType.WristLeft,
            JointType.SpineShoulder, JointType.ShoulderRight, JointType.ElbowRight, JointType.WristRight,
            JointType.SpineBase, JointType.HipLeft, JointType.KneeLeft, JointType.AnkleLeft,
            JointType.SpineBase, JointType.HipRight, JointType.KneeRight, JointType.AnkleRight,
            JointType.SpineMid, JointType.HandLeft, JointType.HandLeft, JointType.HandRight, JointType.HandRight
        };

        static readonly Color32[] SlotColors =
        {
            new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255),
            new Color32(255, 255, 0, 255), new Color32(255, 0, 255, 255), new Color32(0, 255, 255, 255)
        };

        static KinectManager instance;
        public static KinectManager Instance { get { return instance; } }

        /// <summary>The recorded frame to play back; taken from MM_KINECT_FRAME when empty.</summary>
        public string frameFile;
        public int maxTrackedUsers = BodySlots;
        public bool ignoreInferredJoints = false;

        class GestureData
        {
            public Gestures gesture;
            public bool inProgress, complete, cancelled;
            public long startTime;
            public float progress;
        }

        class User
        {
            public KinectBody body;
            public Vector3[] pos = new Vector3[JointCount];
            public Vector3[] lastPos = new Vector3[JointCount];
            public Vector3[] vel = new Vector3[JointCount];
            public TrackingState[] state = new TrackingState[JointCount];
            public Quaternion[] rot = new Quaternion[JointCount];
        }

        KinectFrame frame;
        string loadedFile;
        DateTime loadedWriteTime;
        long loadedLength;
        bool closed;
        bool playMode = true;
        SensorData sensorData;
        Texture2D usersClrTex;
        Texture2D usersLblTex;
        Matrix4x4 kinectToWorld = Matrix4x4.identity;
        float sensorHeight = 1f, sensorAngle;
        long bodyFrameTime;
        readonly List<User> users = new List<User>();
        readonly Dictionary<long, List<GestureData>> gestures = new Dictionary<long, List<GestureData>>();
        long primaryUserId;
        int displayedBodyIndex = -1;
        float minTimeBetweenGestures;
        long lastGestureCompleteTime;
        readonly List<AvatarController> avatarControllers = new List<AvatarController>();

        /// <summary>Raised count of frame content changes (a new recording was read).</summary>
        internal int FrameVersion { get; private set; }

        void Awake()
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            if (string.IsNullOrEmpty(frameFile))
                frameFile = Environment.GetEnvironmentVariable(FrameFileVariable);
            LoadFrameIfChanged();
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        void Update()
        {
            if (closed) return;
            LoadFrameIfChanged();
            if (!IsInitialized()) return;

            // A live Kinect v2 delivers body frames at 30 per second of wall time, whatever
            // Unity's frame rate. Here each Update advances the clock by exactly one frame. For
            // example, at 60 Updates a second the 1 s A-pose hold completes after 0.5 s of real
            // time.
            bodyFrameTime += FrameTicks;
            sensorData.lastBodyIndexFrameTime = bodyFrameTime;
            float dt = FrameTicks / 10000000f;
            foreach (var user in users)
                for (int j = 0; j < JointCount; j++)
                {
                    // A live sensor reports new joint positions every body frame as the person
                    // moves. Here positions change only when a new recording is read, so
                    // velocities are nonzero only on the first Update after such a reload, and
                    // zero on every other Update.
                    user.vel[j] = (user.pos[j] - user.lastPos[j]) / dt;
                    user.lastPos[j] = user.pos[j];
                }

            UpdateGestures();
            RefreshAvatarUserIds();
            foreach (var avatar in avatarControllers)
                if (avatar) avatar.UpdateAvatar(this);
        }

        #region Frame playback

        void LoadFrameIfChanged()
        {
            string path = frameFile;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                if (frame != null) UnloadFrame();
                return;
            }
            var info = new FileInfo(path);
            if (frame != null && path == loadedFile && info.LastWriteTimeUtc == loadedWriteTime && info.Length == loadedLength)
                return;
            KinectFrame newFrame;
            try
            {
                newFrame = KinectFrame.Load(path);
            }
            catch (Exception e)
            {
                Debug.LogError("Kinect frame " + path + " could not be read: " + e.Message);
                return;
            }
            if (newFrame == null) return;
            loadedFile = path;
            loadedWriteTime = info.LastWriteTimeUtc;
            loadedLength = info.Length;
            ApplyFrame(newFrame);
        }

        void UnloadFrame()
        {
            frame = null;
            loadedFile = null;
            users.Clear();
            primaryUserId = 0;
            FrameVersion++;
        }

        void ApplyFrame(KinectFrame f)
        {
            frame = f;
            int depthSize = f.depthWidth * f.depthHeight;
            if (f.depthMap == null || f.depthMap.Length != depthSize) f.depthMap = new ushort[depthSize];
            if (f.bodyIndexMap == null || f.bodyIndexMap.Length != depthSize)
                f.bodyIndexMap = Enumerable.Repeat((byte)255, depthSize).ToArray();
            if (f.colorImage == null || f.colorImage.Length != f.colorWidth * f.colorHeight * 4)
                f.colorImage = new byte[f.colorWidth * f.colorHeight * 4];

            sensorHeight = f.sensorHeight;
            sensorAngle = f.sensorAngle;
            UpdateKinectToWorldMatrix();

            var previous = users.ToDictionary(u => u.body.id);
            users.Clear();
            foreach (var body in f.bodies.Where(b => b != null && b.joints != null).Take(maxTrackedUsers))
            {
                var user = new User { body = body };
                for (int j = 0; j < JointCount; j++)
                {
                    var p = j < body.joints.Length && body.joints[j] != null && body.joints[j].Length >= 3 ? body.joints[j] : null;
                    user.pos[j] = p != null ? new Vector3(p[0], p[1], p[2]) : Vector3.zero;
                    user.state[j] = p == null ? TrackingState.NotTracked
                        : (body.jointStates != null && j < body.jointStates.Length ? body.jointStates[j] : TrackingState.Tracked);
                }
                for (int j = 0; j < JointCount; j++)
                {
                    var o = body.orientations != null && j < body.orientations.Length ? body.orientations[j] : null;
                    if (o != null && o.Length >= 4)
                        user.rot[j] = new Quaternion(o[0], o[1], o[2], o[3]);
                    else if (ParentJoint[j] != (JointType)j && user.pos[j] != user.pos[(int)ParentJoint[j]])
                        user.rot[j] = Quaternion.FromToRotation(Vector3.up, user.pos[j] - user.pos[(int)ParentJoint[j]]);
                    else
                        user.rot[j] = Quaternion.identity;
                }
                User old;
                if (previous.TryGetValue(body.id, out old))
                    Array.Copy(old.lastPos, user.lastPos, JointCount);
                else
                    Array.Copy(user.pos, user.lastPos, JointCount);
                users.Add(user);
            }
            if (GetUser(primaryUserId) == null)
                primaryUserId = users.Count > 0 ? users[0].body.id : 0;

            if (sensorData == null)
                sensorData = new SensorData { bodyCount = BodySlots, sensorInterface = new Kinect2Interface() };
            // The tilt is taken from the recording's sensorAngle rather than measured by the
            // device.
            sensorData.sensorRotDetected = Quaternion.Euler(-sensorAngle, 0f, 0f);
            BuildTextures();
            BuildFaceFrames();
            FrameVersion++;
        }

        void BuildTextures()
        {
            int cw = frame.colorWidth, ch = frame.colorHeight, dw = frame.depthWidth, dh = frame.depthHeight;
            // The colour image is shown as a picture: image row 0 is the texture's top row.
            if (usersClrTex == null || usersClrTex.width != cw || usersClrTex.height != ch)
                usersClrTex = new Texture2D(cw, ch, TextureFormat.RGBA32, false);
            var color = new Color32[cw * ch];
            byte[] img = frame.colorImage;
            for (int r = 0; r < ch; r++)
                for (int c = 0; c < cw; c++)
                {
                    int s = (r * cw + c) * 4;
                    color[(ch - 1 - r) * cw + c] = new Color32(img[s], img[s + 1], img[s + 2], img[s + 3]);
                }
            usersClrTex.SetPixels32(color);
            usersClrTex.Apply();

            // The body-index image keeps the raw row order (raw row r is texture row r), as the
            // sensor's buffer is uploaded.
            var index = new Texture2D(dw, dh, TextureFormat.RGBA32, false);
            index.SetPixels32(BodyIndexColors(-1));
            index.Apply();
            if (sensorData.bodyIndexTexture == null || sensorData.bodyIndexTexture.width != dw || sensorData.bodyIndexTexture.height != dh)
                sensorData.bodyIndexTexture = new RenderTexture(dw, dh, 0);
            Graphics.Blit(index, sensorData.bodyIndexTexture);
            Destroy(index);

            if (sensorData.alphaBodyTexture == null || sensorData.alphaBodyTexture.width != cw || sensorData.alphaBodyTexture.height != ch)
                sensorData.alphaBodyTexture = new RenderTexture(cw, ch, 0);
            if (sensorData.bodyMaskMaterial == null)
                sensorData.bodyMaskMaterial = new Material(Shader.Find("Kinect/BodyMaskShader"));

            UpdateUsersLabelTexture();
        }

        Color32[] BodyIndexColors(int onlySlot)
        {
            byte[] map = frame.bodyIndexMap;
            var px = new Color32[map.Length];
            for (int i = 0; i < map.Length; i++)
            {
                int slot = map[i];
                if (slot < BodySlots && (onlySlot < 0 || slot == onlySlot))
                    px[i] = SlotColors[slot];
            }
            return px;
        }

        void UpdateUsersLabelTexture()
        {
            if (frame == null) return;
            if (usersLblTex == null || usersLblTex.width != frame.depthWidth || usersLblTex.height != frame.depthHeight)
                usersLblTex = new Texture2D(frame.depthWidth, frame.depthHeight, TextureFormat.RGBA32, false);
            usersLblTex.SetPixels32(BodyIndexColors(displayedBodyIndex));
            usersLblTex.Apply();
        }

        void BuildFaceFrames()
        {
            var k2 = sensorData.sensorInterface;
            k2.faceFrameSources = new FaceFrameSource[BodySlots];
            k2.faceFrameResults = new FaceFrameResult[BodySlots];
            for (int i = 0; i < BodySlots; i++)
                k2.faceFrameSources[i] = new FaceFrameSource();
            k2.faceModelTriangles = null;
            foreach (var user in users)
            {
                int slot = user.body.index;
                if (slot < 0 || slot >= BodySlots) continue;
                k2.faceFrameSources[slot].TrackingId = (ulong)user.body.id;
                var face = user.body.face;
                if (face == null) continue;
                var props = Enum.GetValues(typeof(FaceProperty)).Cast<FaceProperty>().ToDictionary(p => p,
                    p => face.properties != null && face.properties.ContainsKey(p) ? face.properties[p] : DetectionResult.Unknown);
                k2.faceFrameResults[slot] = new FaceFrameResult { TrackingId = (ulong)user.body.id, FaceProperties = props };
                if (k2.faceModelTriangles == null && face.triangles != null)
                    k2.faceModelTriangles = face.triangles;
            }
        }

        User GetUser(long userId)
        {
            if (userId == 0) return null;
            return users.Find(u => u.body.id == userId);
        }

        internal KinectBody GetBody(long userId)
        {
            var user = GetUser(userId);
            return user != null ? user.body : null;
        }

        internal KinectFrame CurrentFrame { get { return frame; } }

        #endregion

        #region Cameras

        float DepthFocal { get { return frame.depthWidth * DepthFocalPerWidth; } }
        float ColorFocal { get { return frame.colorWidth * ColorFocalPerWidth; } }

        Vector2 SpaceToDepth(Vector3 p)
        {
            // A bare pinhole projection without lens distortion. The sensor's coordinate mapper
            // instead uses depth camera intrinsics that include radial distortion terms.
            if (frame == null || p.z <= 0f) return Vector2.zero;
            return new Vector2(frame.depthWidth * 0.5f + DepthFocal * p.x / p.z,
                               frame.depthHeight * 0.5f - DepthFocal * p.y / p.z);
        }

        internal Vector2 SpaceToColor(Vector3 p)
        {
            if (frame == null || p.z <= 0f) return Vector2.zero;
            return new Vector2(frame.colorWidth * 0.5f + ColorFocal * p.x / p.z,
                               frame.colorHeight * 0.5f - ColorFocal * p.y / p.z);
        }

        Vector3 DepthToSpace(Vector2 d, ushort depth)
        {
            if (frame == null || depth == 0) return Vector3.zero;
            float z = depth / 1000f;
            return new Vector3((d.x - frame.depthWidth * 0.5f) * z / DepthFocal,
                               (frame.depthHeight * 0.5f - d.y) * z / DepthFocal, z);
        }

        /// <summary>Depth pixel of a colour pixel; the cameras share their centre, so no depth is needed.</summary>
        internal Vector2 ColorToDepth(Vector2 c)
        {
            if (frame == null) return Vector2.zero;
            // On the Kinect v2 the colour and depth cameras sit side by side. There, where a
            // colour pixel falls in the depth image depends on its depth. Here both cameras share
            // one centre, so the pixel is only rescaled by the ratio of the focal lengths.
            float nx = (c.x - frame.colorWidth * 0.5f) / ColorFocal;
            float ny = (frame.colorHeight * 0.5f - c.y) / ColorFocal;
            return new Vector2(frame.depthWidth * 0.5f + DepthFocal * nx,
                               frame.depthHeight * 0.5f - DepthFocal * ny);
        }

        Vector3 ScreenOverlay(Vector2 imagePos, int imageWidth, int imageHeight, Vector3 worldPos, Camera camera, Rect imageRect)
        {
            float posX = imageRect.x + imagePos.x * imageRect.width / imageWidth;
            float posY = imageRect.y + imageRect.height - imagePos.y * imageRect.height / imageHeight;
            var cameraPlane = new Plane(camera.transform.forward, camera.transform.position);
            float distance = cameraPlane.GetDistanceToPoint(worldPos);
            return camera.ScreenToWorldPoint(new Vector3(posX, posY, distance));
        }

        #endregion

        #region IKinectManager: sensor

        public float SensorHeight
        {
            get { return sensorHeight; }
            set { sensorHeight = value; UpdateKinectToWorldMatrix(); }
        }

        public float SensorAngle
        {
            get { return sensorAngle; }
            set { sensorAngle = value; UpdateKinectToWorldMatrix(); }
        }

        public bool IsInitialized()
        {
            return frame != null && !closed && playMode;
        }

        public SensorData GetSensorData()
        {
            return sensorData;
        }

        /// <summary>Number of body slots of the sensor.</summary>
        public int GetBodyCount()
        {
            return IsInitialized() ? sensorData.bodyCount : 0;
        }

        public int GetJointCount()
        {
            return IsInitialized() ? JointCount : 0;
        }

        public int GetColorImageWidth() { return frame != null ? frame.colorWidth : 0; }
        public int GetColorImageHeight() { return frame != null ? frame.colorHeight : 0; }
        public int GetDepthImageWidth() { return frame != null ? frame.depthWidth : 0; }
        public int GetDepthImageHeight() { return frame != null ? frame.depthHeight : 0; }

        public byte[] GetRawBodyIndexMap() { return frame != null ? frame.bodyIndexMap : null; }
        public ushort[] GetRawDepthMap() { return frame != null ? frame.depthMap : null; }
        /// <summary>The recorded frame holds no infrared image.</summary>
        public ushort[] GetRawInfraredMap() { return null; }

        public Texture2D GetUsersLblTex() { return usersLblTex; }
        public Texture2D GetUsersClrTex() { return usersClrTex; }

        public long GetBodyFrameTimestamp() { return bodyFrameTime; }

        public Matrix4x4 GetKinectToWorldMatrix() { return kinectToWorld; }

        public void UpdateKinectToWorldMatrix()
        {
            kinectToWorld.SetTRS(new Vector3(0f, sensorHeight, 0f), Quaternion.Euler(-sensorAngle, 0f, 0f), Vector3.one);
        }

        public void SetKinectToWorldMatrix(Vector3 sensorPos, Quaternion sensorRot, Vector3 sensorScale)
        {
            kinectToWorld.SetTRS(sensorPos, sensorRot, sensorScale);
            sensorHeight = sensorPos.y;
            float x = sensorRot.eulerAngles.x;
            sensorAngle = -(x > 180f ? x - 360f : x);
        }

        /// <summary>
        /// Opening here only clears the closed flag and rereads the recording, since no device is
        /// started. If frameFile is missing, the manager stays uninitialized.
        /// </summary>
        public void openKinect()
        {
            closed = false;
            LoadFrameIfChanged();
        }

        public void closeKinect()
        {
            closed = true;
            users.Clear();
            primaryUserId = 0;
        }

        #endregion

        #region IKinectManager: users

        public bool IsUserDetected()
        {
            return IsInitialized() && users.Count > 0;
        }

        public bool IsUserDetected(int i)
        {
            return IsInitialized() && i >= 0 && i < users.Count;
        }

        public bool IsUserTracked(long userId)
        {
            return IsInitialized() && GetUser(userId) != null;
        }

        public int GetUsersCount() { return IsInitialized() ? users.Count : 0; }

        public List<long> GetAllUserIds()
        {
            return IsInitialized() ? users.Select(u => u.body.id).ToList() : new List<long>();
        }

        /// <summary>Users are indexed in the order the sensor detected them (their order in the frame).</summary>
        public long GetUserIdByIndex(int i)
        {
            return IsUserDetected(i) ? users[i].body.id : 0;
        }

        public int GetUserIndexById(long userId)
        {
            return IsInitialized() ? users.FindIndex(u => u.body.id == userId && userId != 0) : -1;
        }

        public int GetBodyIndexByUserId(long userId)
        {
            var user = IsInitialized() ? GetUser(userId) : null;
            return user != null ? user.body.index : -1;
        }

        public List<int> GetTrackedBodyIndices()
        {
            return IsInitialized() ? users.Select(u => u.body.index).ToList() : new List<int>();
        }

        public bool IsTrackedUsersLimited()
        {
            return maxTrackedUsers < BodySlots;
        }

        public long GetPrimaryUserID()
        {
            return IsInitialized() && GetUser(primaryUserId) != null ? primaryUserId : 0;
        }

        public bool SetPrimaryUserID(long userId)
        {
            if (!IsUserTracked(userId)) return false;
            primaryUserId = userId;
            return true;
        }

        public int GetDisplayedBodyIndex() { return displayedBodyIndex; }

        public bool SetDisplayedBodyIndex(int iBodyIndex)
        {
            if (iBodyIndex < -1 || iBodyIndex >= BodySlots) return false;
            displayedBodyIndex = iBodyIndex;
            UpdateUsersLabelTexture();
            return true;
        }

        public float SetMinTimeBetweenGestures { set { minTimeBetweenGestures = value; } }

        /// <summary>Orders the users by distance from the sensor, nearest first.</summary>
        public void RearrangeUserIndices()
        {
            var sorted = users.OrderBy(u => u.pos[(int)JointType.SpineBase].z).ToList();
            users.Clear();
            users.AddRange(sorted);
        }

        public Vector3 GetUserPosition(long userId)
        {
            return GetJointPosition(userId, (int)JointType.SpineBase);
        }

        public Quaternion GetUserOrientation(long userId, bool flip)
        {
            return GetJointOrientation(userId, (int)JointType.SpineBase, flip);
        }

        public bool IsUserTurnedAround(long userId)
        {
            var user = GetUser(userId);
            return user != null && user.pos[(int)JointType.ShoulderLeft].x > user.pos[(int)JointType.ShoulderRight].x;
        }

        #endregion

        #region IKinectManager: joints

        public TrackingState GetJointTrackingState(long userId, int joint)
        {
            var user = GetUser(userId);
            return user != null && joint >= 0 && joint < JointCount ? user.state[joint] : TrackingState.NotTracked;
        }

        public bool IsJointTracked(long userId, int joint)
        {
            var state = GetJointTrackingState(userId, joint);
            return ignoreInferredJoints ? state == TrackingState.Tracked : state != TrackingState.NotTracked;
        }

        public Vector3 GetJointKinectPosition(long userId, int joint)
        {
            var user = GetUser(userId);
            return user != null && joint >= 0 && joint < JointCount ? user.pos[joint] : Vector3.zero;
        }

        public Vector3 GetJointPosition(long userId, int joint)
        {
            return IsJointTracked(userId, joint) ? kinectToWorld.MultiplyPoint3x4(GetJointKinectPosition(userId, joint)) : Vector3.zero;
        }

        public Vector3 GetJointPositionFlipX(long userId, int joint)
        {
            var pos = GetJointPosition(userId, joint);
            pos.x = -pos.x;
            return pos;
        }

        public Vector3 GetJointVelocity(long userId, int joint)
        {
            var user = GetUser(userId);
            return user != null && joint >= 0 && joint < JointCount ? user.vel[joint] : Vector3.zero;
        }

        public Vector3 GetJointDirection(long userId, int joint, bool flipX, bool flipZ)
        {
            if (joint < 0 || joint >= JointCount) return Vector3.zero;
            return GetDirectionBetweenJoints(userId, (int)ParentJoint[joint], joint, flipX, flipZ);
        }

        public Vector3 GetDirectionBetweenJoints(long userId, int firstJoint, int secondJoint, bool flipX, bool flipZ)
        {
            if (!IsJointTracked(userId, firstJoint) || !IsJointTracked(userId, secondJoint)) return Vector3.zero;
            var dir = GetJointPosition(userId, secondJoint) - GetJointPosition(userId, firstJoint);
            if (flipX) dir.x = -dir.x;
            if (flipZ) dir.z = -dir.z;
            return dir;
        }

        /// <summary>The joint's world rotation; without flip it is mirrored.</summary>
        public Quaternion GetJointOrientation(long userId, int joint, bool flip)
        {
            var user = GetUser(userId);
            if (user == null || joint < 0 || joint >= JointCount) return Quaternion.identity;
            var rot = Quaternion.Euler(-sensorAngle, 0f, 0f) * user.rot[joint];
            return flip ? rot : new Quaternion(rot.x, -rot.y, -rot.z, rot.w);
        }

        public float GetAngleAtJoint(long userId, int joint)
        {
            if (joint < 0 || joint >= JointCount || ParentJoint[joint] == (JointType)joint) return 0f;
            int child = Array.FindIndex(ParentJoint, p => p == (JointType)joint);
            if (child < 0 || !IsJointTracked(userId, joint) || !IsJointTracked(userId, child) || !IsJointTracked(userId, (int)ParentJoint[joint]))
                return 0f;
            var pos = GetJointPosition(userId, joint);
            return Vector3.Angle(GetJointPosition(userId, (int)ParentJoint[joint]) - pos, GetJointPosition(userId, child) - pos);
        }

        public JointType GetParentJoint(JointType joint)
        {
            return ParentJoint[(int)joint];
        }

        public Vector3 GetJointPosDepthOverlay(long userId, int joint, Camera camera, Rect imageRect)
        {
            if (camera == null || !IsJointTracked(userId, joint)) return Vector3.zero;
            var depthPos = SpaceToDepth(GetJointKinectPosition(userId, joint));
            return ScreenOverlay(depthPos, frame.depthWidth, frame.depthHeight, GetJointPosition(userId, joint), camera, imageRect);
        }

        public Vector3 GetJointPosColorOverlay(long userId, int joint, Camera camera, Rect imageRect)
        {
            if (camera == null || !IsJointTracked(userId, joint)) return Vector3.zero;
            var colorPos = SpaceToColor(GetJointKinectPosition(userId, joint));
            return ScreenOverlay(colorPos, frame.colorWidth, frame.colorHeight, GetJointPosition(userId, joint), camera, imageRect);
        }

        public Vector2 GetJointPosColorOverlay(long userId, int joint, Rect imageRect)
        {
            if (!IsJointTracked(userId, joint)) return Vector2.zero;
            var colorPos = SpaceToColor(GetJointKinectPosition(userId, joint));
            return new Vector2(imageRect.x + colorPos.x * imageRect.width / frame.colorWidth,
                               imageRect.y + imageRect.height - colorPos.y * imageRect.height / frame.colorHeight);
        }

        /// <summary>Joint position on the depth image, normalised to 0..1 with y pointing up.</summary>
        public Vector2 GetJointDepthMapPos(long userId, int joint)
        {
            if (!IsJointTracked(userId, joint)) return Vector2.zero;
            var d = SpaceToDepth(GetJointKinectPosition(userId, joint));
            return new Vector2(d.x / frame.depthWidth, 1f - d.y / frame.depthHeight);
        }

        /// <summary>Joint position on the colour image, normalised to 0..1 with y pointing up.</summary>
        public Vector2 GetJointColorMapPos(long userId, int joint)
        {
            if (!IsJointTracked(userId, joint)) return Vector2.zero;
            var c = SpaceToColor(GetJointKinectPosition(userId, joint));
            return new Vector2(c.x / frame.colorWidth, 1f - c.y / frame.colorHeight);
        }

        #endregion

        #region IKinectManager: hands

        public bool IsHandRaised(long userId)
        {
            return (IsJointTracked(userId, (int)JointType.HandLeft) && IsJointTracked(userId, (int)JointType.ShoulderLeft) &&
                    GetJointKinectPosition(userId, (int)JointType.HandLeft).y > GetJointKinectPosition(userId, (int)JointType.ShoulderLeft).y) ||
                   (IsJointTracked(userId, (int)JointType.HandRight) && IsJointTracked(userId, (int)JointType.ShoulderRight) &&
                    GetJointKinectPosition(userId, (int)JointType.HandRight).y > GetJointKinectPosition(userId, (int)JointType.ShoulderRight).y);
        }

        public bool IsLeftHandConfidenceHigh(long userId)
        {
            var user = GetUser(userId);
            return user != null && user.body.handLeftConfidenceHigh;
        }

        public bool IsRightHandConfidenceHigh(long userId)
        {
            var user = GetUser(userId);
            return user != null && user.body.handRightConfidenceHigh;
        }

        public HandState GetLeftHandState(long userId)
        {
            var user = GetUser(userId);
            return user != null ? user.body.handLeft : HandState.NotTracked;
        }

        public HandState GetRightHandState(long userId)
        {
            var user = GetUser(userId);
            return user != null ? user.body.handRight : HandState.NotTracked;
        }

        /// <summary>The box the hand moves in: from the shoulder 0.5 m outward and 0.3 m inward, 0.4 m down and up, 0.6 m to the front.</summary>
        bool GetHandInteractionBox(long userId, int shoulder, float outward, ref Vector3 leftBotBack, ref Vector3 rightTopFront)
        {
            if (!IsJointTracked(userId, shoulder)) return false;
            var sh = GetJointPosition(userId, shoulder);
            leftBotBack = new Vector3(sh.x + (outward < 0 ? -0.5f : -0.3f), sh.y - 0.4f, sh.z);
            rightTopFront = new Vector3(sh.x + (outward < 0 ? 0.3f : 0.5f), sh.y + 0.4f, sh.z - 0.6f);
            return true;
        }

        public bool GetLeftHandInteractionBox(long userId, ref Vector3 leftBotBack, ref Vector3 rightTopFront, bool bValidBox)
        {
            return GetHandInteractionBox(userId, (int)JointType.ShoulderLeft, -1f, ref leftBotBack, ref rightTopFront);
        }

        public bool GetRightHandInteractionBox(long userId, ref Vector3 leftBotBack, ref Vector3 rightTopFront, bool bValidBox)
        {
            return GetHandInteractionBox(userId, (int)JointType.ShoulderRight, 1f, ref leftBotBack, ref rightTopFront);
        }

        #endregion

        #region IKinectManager: depth and coordinate mapping

        public ushort GetDepthForPixel(int x, int y)
        {
            if (frame == null || x < 0 || y < 0 || x >= frame.depthWidth || y >= frame.depthHeight) return 0;
            return frame.depthMap[x + y * frame.depthWidth];
        }

        public ushort GetDepthForIndex(int index)
        {
            if (frame == null || index < 0 || index >= frame.depthMap.Length) return 0;
            return frame.depthMap[index];
        }

        public Vector3 MapDepthPointToSpaceCoords(Vector2 posPoint, ushort depthValue, bool bWorldCoords)
        {
            var pos = DepthToSpace(posPoint, depthValue);
            return bWorldCoords && pos != Vector3.zero ? kinectToWorld.MultiplyPoint3x4(pos) : pos;
        }

        public bool MapDepthFrameToSpaceCoords(ref Vector3[] avSpaceCoords)
        {
            if (!IsInitialized()) return false;
            int w = frame.depthWidth, n = frame.depthMap.Length;
            if (avSpaceCoords == null || avSpaceCoords.Length != n) avSpaceCoords = new Vector3[n];
            for (int i = 0; i < n; i++)
                avSpaceCoords[i] = DepthToSpace(new Vector2(i % w, i / w), frame.depthMap[i]);
            return true;
        }

        public Vector2 MapSpacePointToDepthCoords(Vector3 posPoint)
        {
            return SpaceToDepth(posPoint);
        }

        public Vector2 MapDepthPointToColorCoords(Vector2 posPoint, ushort depthValue)
        {
            var pos = DepthToSpace(posPoint, depthValue);
            return pos != Vector3.zero ? SpaceToColor(pos) : Vector2.zero;
        }

        public bool MapDepthFrameToColorCoords(ref Vector2[] avColorCoords)
        {
            if (!IsInitialized()) return false;
            int w = frame.depthWidth, n = frame.depthMap.Length;
            if (avColorCoords == null || avColorCoords.Length != n) avColorCoords = new Vector2[n];
            for (int i = 0; i < n; i++)
                avColorCoords[i] = MapDepthPointToColorCoords(new Vector2(i % w, i / w), frame.depthMap[i]);
            return true;
        }

        public bool MapColorFrameToDepthCoords(ref Vector2[] avDepthCoords)
        {
            if (!IsInitialized()) return false;
            int w = frame.colorWidth, n = frame.colorWidth * frame.colorHeight;
            if (avDepthCoords == null || avDepthCoords.Length != n) avDepthCoords = new Vector2[n];
            for (int i = 0; i < n; i++)
                avDepthCoords[i] = ColorToDepth(new Vector2(i % w, i / w));
            return true;
        }

        public Vector2 MapColorPointToDepthCoords(Vector2 colorPos, bool bReadDepthCoordsIfNeeded)
        {
            // bReadDepthCoordsIfNeeded is not read. ColorToDepth needs no depth frame here,
            // whereas a sensor-backed colour-to-depth mapping depends on depth data.
            return ColorToDepth(colorPos);
        }

        #endregion

        #region IKinectManager: gestures

        List<GestureData> UserGestures(long userId, bool create)
        {
            List<GestureData> list;
            if (!gestures.TryGetValue(userId, out list) && create)
                gestures[userId] = list = new List<GestureData>();
            return list;
        }

        GestureData FindGesture(long userId, Gestures gesture)
        {
            var list = UserGestures(userId, false);
            return list != null ? list.Find(g => g.gesture == gesture) : null;
        }

        public void DetectGesture(long UserId, Gestures gesture)
        {
            if (UserId == 0 || FindGesture(UserId, gesture) != null) return;
            UserGestures(UserId, true).Add(new GestureData { gesture = gesture });
        }

        public bool ResetGesture(long UserId, Gestures gesture)
        {
            var data = FindGesture(UserId, gesture);
            if (data == null) return false;
            data.inProgress = data.complete = data.cancelled = false;
            data.startTime = 0;
            data.progress = 0f;
            return true;
        }

        public void ResetPlayerGestures(long UserId)
        {
            var list = UserGestures(UserId, false);
            if (list != null)
                foreach (var data in list) ResetGesture(UserId, data.gesture);
        }

        public bool DeleteGesture(long UserId, Gestures gesture)
        {
            var list = UserGestures(UserId, false);
            return list != null && list.RemoveAll(g => g.gesture == gesture) > 0;
        }

        public void ClearGestures(long UserId)
        {
            gestures.Remove(UserId);
        }

        public int GetGesturesCount(long UserId)
        {
            var list = UserGestures(UserId, false);
            return list != null ? list.Count : 0;
        }

        public Gestures GetGestureAtIndex(long UserId, int i)
        {
            var list = UserGestures(UserId, false);
            if (list == null || i < 0 || i >= list.Count) throw new ArgumentOutOfRangeException("i");
            return list[i].gesture;
        }

        public bool IsTrackingGesture(long UserId, Gestures gesture)
        {
            return FindGesture(UserId, gesture) != null;
        }

        public bool IsGestureComplete(long UserId, Gestures gesture, bool bResetOnComplete)
        {
            var data = FindGesture(UserId, gesture);
            if (data == null || !data.complete) return false;
            if (bResetOnComplete) ResetGesture(UserId, gesture);
            return true;
        }

        public bool IsGestureCancelled(long UserId, Gestures gesture)
        {
            var data = FindGesture(UserId, gesture);
            return data != null && data.cancelled;
        }

        public float GetGestureProgress(long UserId, Gestures gesture)
        {
            var data = FindGesture(UserId, gesture);
            return data != null ? data.progress : 0f;
        }

        /// <summary>The A-pose has no screen position.</summary>
        public Vector3 GetGestureScreenPos(long UserId, Gestures gesture)
        {
            return Vector3.zero;
        }

        void UpdateGestures()
        {
            foreach (var user in users)
            {
                var list = UserGestures(user.body.id, false);
                if (list == null) continue;
                foreach (var data in list)
                {
                    if (data.complete) continue;
                    if (IsInPose(user, data.gesture))
                    {
                        if (!data.inProgress)
                        {
                            data.inProgress = true;
                            data.cancelled = false;
                            data.startTime = bodyFrameTime;
                        }
                        float held = (bodyFrameTime - data.startTime) / 10000000f;
                        data.progress = Mathf.Clamp01(held / PoseCompleteDuration);
                        if (held >= PoseCompleteDuration && (bodyFrameTime - lastGestureCompleteTime) / 10000000f >= minTimeBetweenGestures)
                        {
                            data.complete = true;
                            lastGestureCompleteTime = bodyFrameTime;
                        }
                    }
                    else if (data.inProgress)
                    {
                        data.inProgress = false;
                        data.cancelled = true;
                        data.progress = 0f;
                    }
                }
            }
        }

        /// <summary>
        /// A-pose: both arms nearly straight, hanging 15 to 60 degrees out from the body's downward
        /// axis, each hand on its own side of its shoulder.
        /// </summary>
        static bool IsInPose(User user, Gestures gesture)
        {
            int[] needed = { (int)JointType.SpineBase, (int)JointType.SpineShoulder, (int)JointType.ShoulderLeft, (int)JointType.ElbowLeft,
                             (int)JointType.WristLeft, (int)JointType.ShoulderRight, (int)JointType.ElbowRight, (int)JointType.WristRight };
            if (gesture != Gestures.Apose || needed.Any(j => user.state[j] == TrackingState.NotTracked)) return false;
            var p = user.pos;
            var down = p[(int)JointType.SpineBase] - p[(int)JointType.SpineShoulder];
            return ArmInAPose(p[(int)JointType.ShoulderLeft], p[(int)JointType.ElbowLeft], p[(int)JointType.WristLeft], down, -1f) &&
                   ArmInAPose(p[(int)JointType.ShoulderRight], p[(int)JointType.ElbowRight], p[(int)JointType.WristRight], down, 1f);
        }

        static bool ArmInAPose(Vector3 shoulder, Vector3 elbow, Vector3 wrist, Vector3 down, float side)
        {
            float angle = Vector3.Angle(wrist - shoulder, down);
            float bend = Vector3.Angle(elbow - shoulder, wrist - elbow);
            return angle >= 15f && angle <= 60f && bend <= 30f && (wrist.x - shoulder.x) * side > 0f;
        }

        #endregion

        #region IKinectManager: recorded data lines

        static string F(float v) { return v.ToString("R", CultureInfo.InvariantCulture); }
        static float P(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        public string GetWorldMatrixData(char delimiter)
        {
            var sb = new StringBuilder("kwm");
            for (int i = 0; i < 16; i++) sb.Append(delimiter).Append(F(kinectToWorld[i]));
            return sb.ToString();
        }

        public bool SetWorldMatrixData(string sLine)
        {
            var parts = sLine == null ? null : sLine.Split(',', ';', '|', '\t');
            if (parts == null || parts.Length != 17 || parts[0] != "kwm") return false;
            var m = new Matrix4x4();
            for (int i = 0; i < 16; i++) m[i] = P(parts[i + 1]);
            kinectToWorld = m;
            return true;
        }

        /// <summary>"kh", frame time, user count, then per user: id, left hand state, left confidence, right hand state, right confidence.</summary>
        public string GetBodyHandData(ref long liRelTime, char delimiter)
        {
            liRelTime = bodyFrameTime;
            var sb = new StringBuilder("kh").Append(delimiter).Append(bodyFrameTime).Append(delimiter).Append(users.Count);
            foreach (var u in users)
                sb.Append(delimiter).Append(u.body.id).Append(delimiter).Append((int)u.body.handLeft).Append(delimiter).Append(u.body.handLeftConfidenceHigh ? 1 : 0)
                  .Append(delimiter).Append((int)u.body.handRight).Append(delimiter).Append(u.body.handRightConfidenceHigh ? 1 : 0);
            return sb.ToString();
        }

        public bool SetBodyHandData(string sLine)
        {
            try
            {
                var parts = sLine.Split(',', ';', '|', '\t');
                if (parts[0] != "kh") return false;
                int count = int.Parse(parts[2]);
                for (int i = 0, k = 3; i < count; i++, k += 5)
                {
                    var user = GetUser(long.Parse(parts[k]));
                    if (user == null) continue;
                    user.body.handLeft = (HandState)int.Parse(parts[k + 1]);
                    user.body.handLeftConfidenceHigh = parts[k + 2] == "1";
                    user.body.handRight = (HandState)int.Parse(parts[k + 3]);
                    user.body.handRightConfidenceHigh = parts[k + 4] == "1";
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>"kb", frame time, user count, then per user: id, body slot and per joint its tracking state and x, y, z.</summary>
        public string GetBodyFrameData(ref long liRelTime, ref float fUnityTime, char delimiter)
        {
            liRelTime = bodyFrameTime;
            fUnityTime = Time.time;
            var sb = new StringBuilder("kb").Append(delimiter).Append(bodyFrameTime).Append(delimiter).Append(users.Count);
            foreach (var u in users)
            {
                sb.Append(delimiter).Append(u.body.id).Append(delimiter).Append(u.body.index);
                for (int j = 0; j < JointCount; j++)
                    sb.Append(delimiter).Append((int)u.state[j]).Append(delimiter).Append(F(u.pos[j].x))
                      .Append(delimiter).Append(F(u.pos[j].y)).Append(delimiter).Append(F(u.pos[j].z));
            }
            return sb.ToString();
        }

        public bool SetBodyFrameData(string sLine)
        {
            if (frame == null) return false;
            try
            {
                var parts = sLine.Split(',', ';', '|', '\t');
                if (parts[0] != "kb") return false;
                int count = int.Parse(parts[2]);
                var bodies = new List<KinectBody>();
                for (int i = 0, k = 3; i < count; i++)
                {
                    long id = long.Parse(parts[k++]);
                    var old = GetBody(id);
                    var body = new KinectBody
                    {
                        id = id, index = int.Parse(parts[k++]), face = old != null ? old.face : null,
                        joints = new float[JointCount][], jointStates = new TrackingState[JointCount]
                    };
                    if (old != null)
                    {
                        body.handLeft = old.handLeft; body.handRight = old.handRight;
                        body.handLeftConfidenceHigh = old.handLeftConfidenceHigh; body.handRightConfidenceHigh = old.handRightConfidenceHigh;
                    }
                    for (int j = 0; j < JointCount; j++, k += 4)
                    {
                        body.jointStates[j] = (TrackingState)int.Parse(parts[k]);
                        body.joints[j] = new[] { P(parts[k + 1]), P(parts[k + 2]), P(parts[k + 3]) };
                    }
                    bodies.Add(body);
                }
                frame.bodies = bodies;
                // Setting a recorded body line rebuilds the users, textures and face frames
                // through ApplyFrame, so bodies with the same id keep their last positions. The
                // next Update then computes velocity from the old to the new positions. The
                // recording file is not rewritten, so a later change to that file replaces these
                // bodies again.
                ApplyFrame(frame);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsPlayModeEnabled() { return playMode; }

        /// <summary>Out of play mode the stand-in has no live sensor to read, so it answers as an absent sensor.</summary>
        public void EnablePlayMode(bool bEnabled) { playMode = bEnabled; }

        #endregion

        #region IKinectManager: avatars and listeners

        public void RefreshAvatarUserIds()
        {
            foreach (var avatar in avatarControllers)
                if (avatar) avatar.playerId = GetUserIdByIndex(avatar.playerIndex);
        }

        /// <summary>No gesture listener type is called by the code, so there are none to gather.</summary>
        public void RefreshGestureListeners() { }

        public void AddAvatarControllers(AvatarController avatarController)
        {
            if (avatarController && !avatarControllers.Contains(avatarController))
                avatarControllers.Add(avatarController);
        }

        public void RemoveAvatarControllers(AvatarController avatarController)
        {
            avatarControllers.Remove(avatarController);
        }

        public void ClearAvatarControllers()
        {
            avatarControllers.Clear();
        }

        public void RefreshAvatarControllers()
        {
            avatarControllers.RemoveAll(a => !a);
            RefreshAvatarUserIds();
        }

        #endregion
    }
}
