// Stand-in for the Kinect v2 wrapper's FacetrackingManager (the project's modified copy, implementing
// LorbeRel.IFaceTrackingManager). It answers from the face data of the frame that KinectManager plays
// back: a user's face is tracked when the frame gives it, with its colour rectangle, head pose,
// animation and shape units, face properties, face points and HD-face model. The main user is the
// user at PlayerIndex.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using LorbeRel;
using Microsoft.Kinect.Face;
using UnityEngine;
using Windows.Kinect;

namespace KinectLibs
{
    public class FacetrackingManager : MonoBehaviour, IFaceTrackingManager
    {
        static FacetrackingManager instance;
        public static FacetrackingManager Instance { get { return instance; } }

        public int PlayerIndex { get; set; }
        public bool GetFaceModelData { get; set; } = true;
        public bool DisplayFaceRect { get; set; }
        public float FaceTrackingTolerance { get; set; } = 0.25f;
        public GameObject FaceModelMesh { get; set; }
        public bool PauseModelMeshUpdates { get; set; }
        public bool MoveModelMesh { get; set; }
        public Camera ForegroundCamera { get; set; }
        public float ModelMeshScale { get; set; } = 1f;
        public float VerticalMeshOffset { get; set; }

        readonly List<IHdFaceTool> hdFaceScripts = new List<IHdFaceTool>();
        readonly List<MonoBehaviour> faceControllers = new List<MonoBehaviour>();
        float facePosUpdateTime, faceMeshUpdateTime;
        Vector2[] faceModelUV;

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        void Update()
        {
            hdFaceScripts.RemoveAll(s => s == null || s.IsDisposed);
            if (IsTrackingFace())
            {
                facePosUpdateTime = Time.realtimeSinceStartup;
                if (GetFaceModelData && !PauseModelMeshUpdates) faceMeshUpdateTime = facePosUpdateTime;
            }
            foreach (var controller in faceControllers.Where(c => c).ToList())
                controller.GetType().GetMethod("UpdateFace", Type.EmptyTypes).Invoke(controller, null);
        }

        static KinectManager Kinect { get { return KinectManager.Instance; } }

        long MainUserId { get { return Kinect ? Kinect.GetUserIdByIndex(PlayerIndex) : 0; } }

        KinectFace Face(long userId)
        {
            if (!Kinect || !Kinect.IsInitialized()) return null;
            var body = Kinect.GetBody(userId);
            return body != null ? body.face : null;
        }

        public bool GetMainUserFaceProperty(int property)
        {
            return GetFaceProperty(MainUserId, property);
        }

        public bool GetFaceProperty(long userId, int property)
        {
            var face = Face(userId);
            DetectionResult result;
            return face != null && face.properties != null && face.properties.TryGetValue((FaceProperty)property, out result) && result == DetectionResult.Yes;
        }

        public Vector2 GetFacePoint(long userId, int faceType)
        {
            var face = Face(userId);
            if (face == null || face.points == null || faceType < 0 || faceType >= face.points.Length || face.points[faceType] == null) return Vector2.zero;
            return new Vector2(face.points[faceType][0], face.points[faceType][1]);
        }

        public Vector3 GetFacePointColorOverlay(long userId, int faceType, Camera camera, Rect imageRect, float depthOffset = 0f)
        {
            var point = GetFacePoint(userId, faceType);
            if (camera == null || point == Vector2.zero) return Vector3.zero;
            var frame = Kinect.CurrentFrame;
            float posX = imageRect.x + point.x * imageRect.width / frame.colorWidth;
            float posY = imageRect.y + imageRect.height - point.y * imageRect.height / frame.colorHeight;
            var head = Kinect.GetKinectToWorldMatrix().MultiplyPoint3x4(HeadPosition(userId));
            var cameraPlane = new Plane(camera.transform.forward, camera.transform.position);
            return camera.ScreenToWorldPoint(new Vector3(posX, posY, cameraPlane.GetDistanceToPoint(head) + depthOffset));
        }

        /// <summary>
        /// True whenever KinectManager is initialized, because this stub has no face-tracking
        /// start-up of its own. The wrapper differs: it returns a flag that it sets only once face
        /// tracking was started on the sensor, so there it stays false when that start fails.
        /// </summary>
        public bool IsFaceTrackingInitialized()
        {
            return Kinect && Kinect.IsInitialized();
        }

        public bool IsTrackingFace()
        {
            return IsTrackingFace(MainUserId);
        }

        public long GetFaceTrackingID()
        {
            return IsTrackingFace() ? MainUserId : 0;
        }

        public bool IsTrackingFace(long userId)
        {
            return Face(userId) != null;
        }

        public float GetFacePosUpdateTime() { return facePosUpdateTime; }

        public float GetFaceMeshUpdateTime() { return faceMeshUpdateTime; }

        /// <summary>Head position in sensor space: the face's own, else the Head joint.</summary>
        Vector3 HeadPosition(long userId)
        {
            var face = Face(userId);
            if (face == null) return Vector3.zero;
            if (face.headPosition != null && face.headPosition.Length >= 3)
                return new Vector3(face.headPosition[0], face.headPosition[1], face.headPosition[2]);
            return Kinect.GetJointKinectPosition(userId, (int)JointType.Head);
        }

        public Vector3 GetHeadPosition(bool bMirroredMovement)
        {
            return GetHeadPosition(MainUserId, bMirroredMovement);
        }

        public Vector3 GetHeadPosition(long userId, bool bMirroredMovement)
        {
            var pos = HeadPosition(userId);
            if (!bMirroredMovement) pos.z = -pos.z;
            return pos;
        }

        public Quaternion GetHeadRotation(bool bMirroredMovement)
        {
            return GetHeadRotation(MainUserId, bMirroredMovement);
        }

        public Quaternion GetHeadRotation(long userId, bool bMirroredMovement)
        {
            var face = Face(userId);
            if (face == null || face.headRotation == null || face.headRotation.Length < 3) return Quaternion.identity;
            Vector3 rot = Quaternion.Euler(face.headRotation[0], face.headRotation[1], face.headRotation[2]).eulerAngles;
            if (bMirroredMovement)
            {
                rot.x = -rot.x;
                rot.z = -rot.z;
            }
            else
            {
                rot.x = -rot.x;
                rot.y = -rot.y;
            }
            return Quaternion.Euler(rot);
        }

        public Rect GetFaceColorRect(long userId)
        {
            var face = Face(userId);
            if (face == null || face.rect == null || face.rect.Length < 4) return new Rect();
            return new Rect(face.rect[0], face.rect[1], face.rect[2], face.rect[3]);
        }

        public bool IsGotAU()
        {
            var face = Face(MainUserId);
            return face != null && face.animUnits != null;
        }

        public float GetAnimUnit(FaceShapeAnimations faceAnimKey)
        {
            var face = Face(MainUserId);
            int i = (int)faceAnimKey;
            return face != null && face.animUnits != null && i >= 0 && i < face.animUnits.Length ? face.animUnits[i] : 0f;
        }

        public void AddHDFaceScript(IHdFaceTool hdFaceScript)
        {
            if (hdFaceScript != null && !hdFaceScripts.Contains(hdFaceScript)) hdFaceScripts.Add(hdFaceScript);
        }

        public void RemoveHDFaceScript(IHdFaceTool hdFaceScript)
        {
            hdFaceScripts.Remove(hdFaceScript);
        }

        public Dictionary<FaceShapeAnimations, float> GetMainUserAnimUnits()
        {
            var units = new Dictionary<FaceShapeAnimations, float>();
            GetUserAnimUnits(MainUserId, ref units);
            return units;
        }

        public bool GetUserAnimUnits(long userId, ref Dictionary<FaceShapeAnimations, float> dictAnimUnits)
        {
            var face = Face(userId);
            if (face == null || face.animUnits == null) return false;
            if (dictAnimUnits == null) dictAnimUnits = new Dictionary<FaceShapeAnimations, float>();
            for (int i = 0; i < face.animUnits.Length; i++)
                dictAnimUnits[(FaceShapeAnimations)i] = face.animUnits[i];
            return true;
        }

        public bool GetUserShapeUnits(long userId, ref Dictionary<FaceShapeDeformations, float> dictShapeUnits)
        {
            var face = Face(userId);
            if (face == null || face.shapeUnits == null) return false;
            if (dictShapeUnits == null) dictShapeUnits = new Dictionary<FaceShapeDeformations, float>();
            for (int i = 0; i < face.shapeUnits.Length; i++)
                dictShapeUnits[(FaceShapeDeformations)i] = face.shapeUnits[i];
            return true;
        }

        public bool IsGotSU()
        {
            var face = Face(MainUserId);
            return face != null && face.shapeUnits != null;
        }

        public int GetFaceModelVertexCount()
        {
            return GetUserFaceVertexCount(MainUserId);
        }

        public Vector3 GetFaceModelVertex(int index)
        {
            var vertices = GetFaceModelVertices();
            return vertices != null && index >= 0 && index < vertices.Length ? vertices[index] : Vector3.zero;
        }

        public Vector3[] GetFaceModelVertices()
        {
            Vector3[] vertices = null;
            return GetUserFaceVertices(MainUserId, ref vertices) ? vertices : null;
        }

        public int GetUserFaceVertexCount(long userId)
        {
            var face = Face(userId);
            return face != null && face.vertices != null ? face.vertices.Length : 0;
        }

        /// <summary>The HD-face model vertices in sensor space; the array is replaced when its size differs.</summary>
        public bool GetUserFaceVertices(long userId, ref Vector3[] avVertices)
        {
            var face = Face(userId);
            if (face == null || face.vertices == null) return false;
            if (avVertices == null || avVertices.Length != face.vertices.Length) avVertices = new Vector3[face.vertices.Length];
            for (int i = 0; i < face.vertices.Length; i++)
                avVertices[i] = new Vector3(face.vertices[i][0], face.vertices[i][1], face.vertices[i][2]);
            return true;
        }

        public int GetFaceModelTriangleCount()
        {
            var data = Kinect ? Kinect.GetSensorData() : null;
            return data != null ? data.sensorInterface.GetFaceModelTrianglesCount() : 0;
        }

        public int[] GetFaceModelTriangleIndices(bool bMirroredModel)
        {
            int count = GetFaceModelTriangleCount();
            if (count == 0) return null;
            var triangles = new int[count];
            return Kinect.GetSensorData().sensorInterface.GetFaceModelTriangles(bMirroredModel, ref triangles) ? triangles : null;
        }

        /// <summary>Where each model vertex falls on the colour image, normalised to 0..1.</summary>
        public Vector2[] GetFaceModelUV()
        {
            if (faceModelUV == null)
            {
                var vertices = GetFaceModelVertices();
                if (vertices == null) return null;
                var frame = Kinect.CurrentFrame;
                faceModelUV = vertices.Select(v =>
                {
                    var c = Kinect.SpaceToColor(v);
                    return new Vector2(c.x / frame.colorWidth, c.y / frame.colorHeight);
                }).ToArray();
            }
            return faceModelUV;
        }

        public void ResetFaceModelUV()
        {
            faceModelUV = null;
        }

        /// <summary>Gathers the scene's face controllers (components with a public UpdateFace()); each Update refreshes them.</summary>
        public void RefreshFaceControllers()
        {
            faceControllers.Clear();
            foreach (var mono in FindObjectsOfType<MonoBehaviour>())
                if (mono.GetType().GetMethod("UpdateFace", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null) != null)
                    faceControllers.Add(mono);
        }

        #region Recorded data lines

        static string F(float v) { return v.ToString("R", CultureInfo.InvariantCulture); }
        static float P(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        static string Line(string tag, IEnumerable<string> values)
        {
            var list = values.ToList();
            return tag + "," + list.Count + (list.Count > 0 ? "," + string.Join(",", list) : "");
        }

        static string[] Values(string line, string tag)
        {
            var parts = line == null ? null : line.Split(',');
            if (parts == null || parts.Length < 2 || parts[0] != tag || parts.Length != int.Parse(parts[1]) + 2) return null;
            return parts.Skip(2).ToArray();
        }

        /// <summary>The main user's face, created when the user has none yet.</summary>
        KinectFace MainFaceForWriting()
        {
            var body = Kinect ? Kinect.GetBody(MainUserId) : null;
            if (body == null) return null;
            return body.face ?? (body.face = new KinectFace());
        }

        /// <summary>"fp", count, then head position (3), head rotation (3) and the animation units.</summary>
        public string GetFaceParamsAsCsv()
        {
            var face = Face(MainUserId);
            if (face == null) return "";
            var head = HeadPosition(MainUserId);
            var rot = face.headRotation ?? new float[3];
            var values = new[] { head.x, head.y, head.z, rot[0], rot[1], rot[2] }.Concat(face.animUnits ?? new float[0]);
            return Line("fp", values.Select(F));
        }

        public bool SetFaceParamsFromCsv(string sCsvLine)
        {
            try
            {
                var values = Values(sCsvLine, "fp");
                var face = MainFaceForWriting();
                if (values == null || values.Length < 6 || face == null) return false;
                var v = values.Select(P).ToArray();
                face.headPosition = v.Take(3).ToArray();
                face.headRotation = v.Skip(3).Take(3).ToArray();
                face.animUnits = v.Skip(6).ToArray();
                return true;
            }
            catch (FormatException) { return false; }
        }

        public string GetFaceVerticesAsCsv()
        {
            var vertices = GetFaceModelVertices();
            return vertices == null ? "" : Line("fv", vertices.SelectMany(p => new[] { p.x, p.y, p.z }).Select(F));
        }

        public bool SetFaceVerticesFromCsv(string sCsvLine)
        {
            try
            {
                var values = Values(sCsvLine, "fv");
                var face = MainFaceForWriting();
                if (values == null || values.Length % 3 != 0 || face == null) return false;
                var v = values.Select(P).ToArray();
                face.vertices = Enumerable.Range(0, v.Length / 3).Select(i => new[] { v[i * 3], v[i * 3 + 1], v[i * 3 + 2] }).ToArray();
                faceModelUV = null;
                return true;
            }
            catch (FormatException) { return false; }
        }

        public string GetFaceUvsAsCsv()
        {
            var uvs = GetFaceModelUV();
            return uvs == null ? "" : Line("fu", uvs.SelectMany(p => new[] { p.x, p.y }).Select(F));
        }

        public bool SetFaceUvsFromCsv(string sCsvLine)
        {
            try
            {
                var values = Values(sCsvLine, "fu");
                if (values == null || values.Length % 2 != 0) return false;
                var v = values.Select(P).ToArray();
                faceModelUV = Enumerable.Range(0, v.Length / 2).Select(i => new Vector2(v[i * 2], v[i * 2 + 1])).ToArray();
                return true;
            }
            catch (FormatException) { return false; }
        }

        public string GetFaceTrianglesAsCsv()
        {
            var triangles = GetFaceModelTriangleIndices(false);
            return triangles == null ? "" : Line("ft", triangles.Select(t => t.ToString(CultureInfo.InvariantCulture)));
        }

        public bool SetFaceTrianglesFromCsv(string sCsvLine)
        {
            try
            {
                var values = Values(sCsvLine, "ft");
                var data = Kinect ? Kinect.GetSensorData() : null;
                if (values == null || values.Length % 3 != 0 || data == null) return false;
                data.sensorInterface.faceModelTriangles = values.Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return true;
            }
            catch (FormatException) { return false; }
        }

        #endregion
    }
}
