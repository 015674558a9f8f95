/*
 * Turns Kinect body tracking and color frames into per-user Dlib facial landmarks placed in world
 * space around each head. Callers register body ids, which expire unless refreshed. Each Update
 * stores a stabilized head screen position per id and hands the current user color texture to the
 * landmark detector. When the Kinect body frame timestamp changes, it also detects 68 landmarks
 * inside each tracked face rectangle, adds synthetic forehead points and maps them to screen
 * points at a chosen depth. UpdateFaceLandmarks then converts those to world offsets from the head
 * and stores them in RegisteredIds, which GetFaceLandmark returns.
 */
using System;
using System.Collections.Generic;
using LorbeRel;
using UnityEngine;
using KinectLibs;
using Object = UnityEngine.Object;

public class DlibFaceTrackingManager : MonoBehaviour, IDlibFaceTrackingManager
{
	/// <summary>
	/// Set in Awake; the Instance getter creates a persistent GameObject carrying this component
	/// when none exists yet.
	/// </summary>
	private static DlibFaceTrackingManager instance;

	/// <summary>
	/// Seconds a face may go unreported by the Kinect face tracker and still count as tracked; see
	/// UpdateFaceLandmarkAsync.
	/// </summary>
	public float _faceTrackingTolerance = 0.25f;

	public bool _logFPS;

	public bool _generateEyePos = true;

	/// <summary>
	/// Depth in world units from the camera at which landmark screen points are placed, unless
	/// LayerRelativeToHead is set or the value is 0.
	/// </summary>
	public float _zlayer = 0.5f;

	public bool LayerRelativeToHead;

	private Texture2D mainTexture;

	/// <summary>
	/// Forehead points added per side: one point above the inner eye corner plus ExtraForeheadPoint
	/// - 1 curve samples, so 4 gives 8 extra points.
	/// </summary>
	[Range(0, 5)] private int ExtraForeheadPoint = 4;

	public float _boundingScale = 2f;

	/// <summary>
	/// Factor by which the Kinect face rectangle is grown before landmark detection.
	/// </summary>
	public float _faceSizeScale = 1.4f;

	private Vector3 headPos;

	private DlibFaceLandmarkDetector.FaceLandmarkDetector faceLandmarkDetector;

	private bool isTrackingFace;

	private float lastFaceTrackedTime;

	private int landmarkPoint = 68;

	private string shape_predictor_68_face_landmarks_dat_filepath;

	private bool check;

	private int fCount;
	private float realtime;


	private bool IsLandmarksProcessing;
	private List<int> UpdatedIndexes = new List<int>();

	private KinectManager kinectManager;
	private FacetrackingManager faceManager;

	private Rect[] faceRects = new Rect[6];
	private bool[] userFaceTracked = new bool[6];

	/// <summary>
	/// Per user index 0–5, arrays of TotalMeshVertices vertices read by GetFaceJoint and GetEyePos.
	/// </summary>
	private Dictionary<int, Vector3[]> faceVertices = new Dictionary<int, Vector3[]>();
	private Dictionary<int, Vector3[]> faceLocalVertices = new Dictionary<int, Vector3[]>();


	/// <summary>
	/// Eye centers per user index, filled by GetEyePos and returned by GetFaceJoint for joints 68
	/// and 69.
	/// </summary>
	private Vector3[] LeftEyes = new Vector3[6];
	private Vector3[] RightEyes = new Vector3[6];

	private Vector3[] HeadRotation = new Vector3[6];

	private Camera foregroundCamera;

	/// <summary>
	/// Pixel rectangle of foregroundCamera, refreshed each Update; landmark points are mapped into
	/// it, and depths are measured from CameraPlane.
	/// </summary>
	private Rect BackgroundRect;

	private Plane CameraPlane;

	private float RealtimeSinceStartup;

	public float FaceTrackingTolerance
	{
		get => _faceTrackingTolerance;
		set => _faceTrackingTolerance = value;
	}

	public bool LogFPS
	{
		get => _logFPS;
		set => _logFPS = value;
	}

	public bool GenerateEyePos
	{
		get => _generateEyePos;
		set => _generateEyePos = value;
	}

	public float Zlayer
	{
		get => _zlayer;
		set => _zlayer = value;
	}


	public float BoundingScale
	{
		get => _boundingScale;
		set => _boundingScale = value;
	}


	public float FaceSizeScale
	{
		get => _faceSizeScale;
		set => _faceSizeScale = value;
	}

	/// <summary>
	/// 68 Dlib landmarks plus the forehead points on both sides; with the default 4 this is 76.
	/// </summary>
	public int TotalMeshVertices => 68 + ExtraForeheadPoint * 2;

	public static DlibFaceTrackingManager Instance
	{
		get
		{
			// Adding the component runs its Awake at once, which assigns instance before it is
			// returned.
			if (instance == null) DontDestroyOnLoad(new GameObject("DlibFaceTrackingManager", typeof(DlibFaceTrackingManager)));

			return instance;
		}
	}


	private void Awake()
	{
		instance = this;
	}

	// Use this for initialization
	private void Start()
	{
		// The detector model loads on a background thread; Update does nothing until
		// faceLandmarkDetector is assigned.
		shape_predictor_68_face_landmarks_dat_filepath =
			DlibFaceLandmarkDetector.Utils.getFilePath("shape_predictor_68_face_landmarks.dat");
		Loom.RunAsync(() =>
		{
			faceLandmarkDetector =
				new DlibFaceLandmarkDetector.FaceLandmarkDetector(shape_predictor_68_face_landmarks_dat_filepath);
		});

		// Six user slots, matching the fixed-size per-user arrays above.
		for (var i = 0; i < 6; i++)
		{
			faceVertices.Add(i, new Vector3[TotalMeshVertices]);
			faceLocalVertices.Add(i, new Vector3[TotalMeshVertices]);
		}
	}

	public void SetCamera(Camera camera)
	{
		foregroundCamera = camera;
	}

	private void Update()
	{
		kinectManager = KinectManager.Instance;
		faceManager = FacetrackingManager.Instance;
		if (RegisteredIds.Count == 0 || faceLandmarkDetector == null)
		{
			return;
		}

		if (foregroundCamera)
		{
			BackgroundRect = foregroundCamera.pixelRect;
			CameraPlane = new Plane(foregroundCamera.transform.forward, foregroundCamera.transform.position);
		}


		if (kinectManager && kinectManager.IsUserDetected())
		{
			foreach (var id in RegisteredIds.Keys)
			{
				var headPosColor = kinectManager.GetJointPosColorOverlay(id, (int) KinectInterop.JointType.Head,
					foregroundCamera, BackgroundRect);
				// Each body id keeps its own stabilizer so smoothing state does not mix between
				// users.
				if (!PositionStabilizers.ContainsKey(id))
					PositionStabilizers.Add(id, new ValueStabilizer(typeof(Vector3)));

				headPosColor = PositionStabilizers[id].stableVector3(headPosColor);

				if (HeadPositions.ContainsKey(id))
					HeadPositions[id] = headPosColor;
				else HeadPositions.Add(id, headPosColor);
			}

			var texture = kinectManager.GetUsersClrTex();
			// Four bytes per Color32 pixel; landmark detection later in this frame runs on this
			// image.
			faceLandmarkDetector.SetImage(texture.GetPixels32(), texture.width, texture.height, 4);
		}

		RealtimeSinceStartup = Time.realtimeSinceStartup;
		// Registrations expire here before landmarks are computed, so expired ids are skipped in
		// this frame.
		UpdateRegisteredIdsTime();

		// Landmarks are recomputed only when the Kinect delivers a new body frame, not on every
		// render frame.
		if (latestBodyFrameTimeStamp != kinectManager.GetBodyFrameTimestamp())
		{
			latestBodyFrameTimeStamp = kinectManager.GetBodyFrameTimestamp();
			preparedFaceLandmark.Clear();
			foreach (var id in RegisteredIds.Keys)
				preparedFaceLandmark.Add(id, UpdateFaceLandmarkAsync(id));

			UpdateFaceLandmarks();
		}
	}

	public Mesh GenerateDlibFaceMesh(
		DlibFaceInterop.FaceTrianglesType type = DlibFaceInterop.FaceTrianglesType.LowDensity)
	{
		var mesh = new Mesh();
		// Vertices are assigned before triangles so the triangle indices refer to existing
		// vertices when set; positions stay zero until the caller fills them.
		mesh.vertices = new Vector3[TotalMeshVertices];
		mesh.triangles = DlibFaceInterop.getFaceTriangles(type);
		mesh.uv = DlibFaceInterop.getFaceUVs();
		mesh.RecalculateNormals();

		mesh.RecalculateBounds();
		return mesh;
	}


	public Vector3 GetFaceJoint(int userIndex, DlibFaceInterop.FaceJoint joint)
	{
		var index = (int) joint;
		// userIndex selects one of the six slots; indices 0–67 are raw landmarks, 68 and 69 the
		// eye centers, and anything else or an untracked user yields Vector3.zero.
		if (userFaceTracked != null && userFaceTracked[userIndex] && faceVertices.ContainsKey(userIndex))
		{
			if (index < 68) return faceVertices[userIndex][(int) joint];

			if (index == 68) return LeftEyes[userIndex];

			if (index == 69) return RightEyes[userIndex];
		}

		return Vector3.zero;
	}

	#region FaceLandmarkIds

	private Dictionary<long, FaceTrackingCondition> UserFaceTrackingCons =
		new Dictionary<long, FaceTrackingCondition>();

	private Dictionary<long, Vector3> HeadPositions = new Dictionary<long, Vector3>();

	private Dictionary<long, ValueStabilizer> PositionStabilizers = new Dictionary<long, ValueStabilizer>();

	/// <summary>
	/// Per body id, the latest landmarks as world offsets from the head position; an entry exists
	/// only while the id is registered.
	/// </summary>
	private Dictionary<long, DlibFaceInterop.FaceLandmark> RegisteredIds =
		new Dictionary<long, DlibFaceInterop.FaceLandmark>();

	/// <summary>
	/// Seconds left before a registration expires, counted down each frame.
	/// </summary>
	private Dictionary<long, float> RegisteredIdsTimeCount = new Dictionary<long, float>();

	/// <summary>
	/// Landmarks computed for the current body frame, still in screen pixels with z as camera
	/// depth.
	/// </summary>
	private Dictionary<long, DlibFaceInterop.FaceLandmark> preparedFaceLandmark =
		new Dictionary<long, DlibFaceInterop.FaceLandmark>();

	public bool FaceLandmarkIsTracking(long userId)
	{
		return RegisteredIds.ContainsKey(userId);
	}

	public Vector3 GetHeadPosition(long userId)
	{
		if (HeadPositions.ContainsKey(userId)) return HeadPositions[userId];

		return Vector3.zero;
	}

	public DlibFaceInterop.FaceLandmark GetFaceLandmark(long userId)
	{
		if (RegisteredIds.ContainsKey(userId)) return RegisteredIds[userId];

		return null;
	}

	//就算知道身體ID，Face Landmark ID不一定跟身體ID對上
	//所以只知道FaceLandmarkID
	//的方法，來更新facelandmark registered list的時間
	public void UpdateFaceLandmarkId(long id)
	{
		RegisteredFaceLandmarkId(id, 1f);
	}

	/// <summary>
	/// Adds the id if new and resets its countdown to time seconds; repeated calls only refresh the
	/// countdown.
	/// </summary>
	public void RegisteredFaceLandmarkId(long id, float time)
	{
		if (!RegisteredIds.ContainsKey(id))
			RegisteredIds.Add(id, new DlibFaceInterop.FaceLandmark());
		if (RegisteredIdsTimeCount.ContainsKey(id))
			RegisteredIdsTimeCount[id] = time;
		else RegisteredIdsTimeCount.Add(id, time);
	}

	/// <summary>
	/// Removes every per-id record so a later registration of the same id starts fresh, including a
	/// new stabilizer.
	/// </summary>
	public void UnregisteredFaceLandmarkId(long id)
	{
		if (RegisteredIds.ContainsKey(id))
			RegisteredIds.Remove(id);
		if (RegisteredIdsTimeCount.ContainsKey(id))
			RegisteredIdsTimeCount.Remove(id);
		if (UserFaceTrackingCons.ContainsKey(id))
			UserFaceTrackingCons.Remove(id);
		if (HeadPositions.ContainsKey(id))
			HeadPositions.Remove(id);
		if (PositionStabilizers.ContainsKey(id))
			PositionStabilizers.Remove(id);
	}

	private void UpdateRegisteredIdsTime()
	{
		var timeout = new List<long>();
		// Keys are copied so the counters can be written while looping; removal waits until after
		// the loop. Example: registered with 1 s at 60 fps, the id expires after about 60 frames
		// without a refresh.
		foreach (var id in new List<long>(RegisteredIdsTimeCount.Keys))
		{
			RegisteredIdsTimeCount[id] -= Time.deltaTime;

			//The time for a lost-tracking face to be decayed
			if (RegisteredIdsTimeCount[id] <= 0)
				timeout.Add(id);
		}

		timeout.ForEach(id => { UnregisteredFaceLandmarkId(id); });
		timeout.Clear();
		timeout = null;
	}

	private void UpdateFaceLandmarks()
	{
		foreach (var id in preparedFaceLandmark.Keys)
			if (RegisteredIds.ContainsKey(id))
			{
				// Each point is converted with the camera at its z depth and then made relative to
				// the head position stored earlier in the same Update.
				RegisteredIds[id].Clear();
				foreach (var vec3 in preparedFaceLandmark[id])
					RegisteredIds[id].Add(foregroundCamera.ScreenToWorldPoint(vec3) - HeadPositions[id]);
			}

		preparedFaceLandmark.Clear();
	}

	/// <summary>
	/// Background loop that rebuilds preparedFaceLandmark whenever the body frame timestamp
	/// changes, for as long as any id is registered; IsLandmarksProcessing marks it as running.
	/// </summary>
	private void ProcessFaceLandmarks()
	{
		IsLandmarksProcessing = true;

		var manager = KinectManager.Instance;
		long previousTimestamp = 0;
		Loom.RunAsync(() =>
		{
			while (RegisteredIds.Count != 0)
			{
				if (!manager) break;


				if (previousTimestamp != manager.GetBodyFrameTimestamp())
				{
					previousTimestamp = manager.GetBodyFrameTimestamp();
					preparedFaceLandmark.Clear();
					foreach (var id in RegisteredIds.Keys)
						preparedFaceLandmark.Add(id, UpdateFaceLandmarkAsync(id));
				}
			}

			IsLandmarksProcessing = false;
		});
	}

	private long latestBodyFrameTimeStamp;

	/// <summary>
	/// Returns an empty landmark for id 0, for faces not counted as tracked, for an empty face
	/// rectangle, or when no camera is set.
	/// </summary>
	private DlibFaceInterop.FaceLandmark UpdateFaceLandmarkAsync(long id)
	{
		if (id == 0) return new DlibFaceInterop.FaceLandmark();

		isTrackingFace = faceManager.IsTrackingFace(id);


		if (!UserFaceTrackingCons.ContainsKey(id))
		{
			//If Dictionary doesn't contain this ID
			//create new Condition
			UserFaceTrackingCons.Add(id, new FaceTrackingCondition
			{
				IsTracking = isTrackingFace,
				LastTrackingTime = RealtimeSinceStartup
			});
		}
		else
		{
			//If Dictionary does contain this ID
			if (isTrackingFace)
			{
				//update condition when it is tracking
				UserFaceTrackingCons[id].IsTracking = isTrackingFace;
				UserFaceTrackingCons[id].LastTrackingTime = RealtimeSinceStartup;
			}
			else
			{
				//when it is not tracking but within the tolerance value
				//set the isTrakcing to true to make UI still working; past it the face is lost
				if (RealtimeSinceStartup - UserFaceTrackingCons[id].LastTrackingTime <= FaceTrackingTolerance)
				{
					UserFaceTrackingCons[id].IsTracking = true;
				}
				else
				{
					UserFaceTrackingCons[id].IsTracking = false;
				}
			}
		}

		// Example with tolerance 0.25: last seen at 10.0 s, a frame at 10.2 s still counts as
		// tracking, one at 10.3 s does not.
		isTrackingFace = UserFaceTrackingCons[id].IsTracking;

		if (isTrackingFace)
		{
			var faceRect = faceManager.GetFaceColorRect(id);

			if (!faceRect.Equals(default(Rect)) && foregroundCamera)
			{
				var scaledRect = ScaleRect(faceRect, FaceSizeScale);

				var validPoints = new bool[TotalMeshVertices];
				var facePoints = new List<Vector2>();
				// Detection runs on the image passed to SetImage in this Update, limited to the
				// scaled rectangle, and yields 68 points in color-image pixels.
				facePoints = faceLandmarkDetector.DetectLandmark(scaledRect);
				var kinectToWorldMatrix = Matrix4x4.identity;
				if (kinectManager)
				{
					kinectToWorldMatrix = kinectManager.GetKinectToWorldMatrix();
				}

				var returnVec3Lists = new DlibFaceInterop.FaceLandmark();
				var dlibfaceLandmark = new DlibFaceInterop.FaceLandmark();
				// Each inner eye corner (39, 42) is shifted by the vector from point 51 to point
				// 27 to place a point above the eyebrows.
				var forehead_LeftEyeBrowRight = facePoints[39] - (facePoints[51] - facePoints[27]);
				var forehead_RightEyeBrowLeft = facePoints[42] - (facePoints[51] - facePoints[27]);

				// Control point mirrored outward: the left forehead point reflected away from the
				// right one; p3_LeftFaceSideBezierPoint likewise extends jaw point 0 away from
				// point 1.
				var p0_LeftForeHeadRightBezierPoint =
					forehead_LeftEyeBrowRight - (forehead_RightEyeBrowLeft - forehead_LeftEyeBrowRight);

				var p3_LeftFaceSideBezierPoint = facePoints[0] - (facePoints[1] - facePoints[0]);

				facePoints.Add(forehead_LeftEyeBrowRight);
				// With ExtraForeheadPoint 4, samples t = 0.25, 0.5, 0.75 of the curve toward jaw
				// point 0, so with the point added above these fill indices 68–71.
				for (float i = 1; i < ExtraForeheadPoint; i++)
					facePoints.Add(CalculateBezierPoint(1f / ExtraForeheadPoint * i,
						forehead_LeftEyeBrowRight,
						p0_LeftForeHeadRightBezierPoint,
						p3_LeftFaceSideBezierPoint,
						facePoints[0]
					));


				var p0_RightForeheadLeftBezierPoint =
					forehead_RightEyeBrowLeft - (forehead_LeftEyeBrowRight - forehead_RightEyeBrowLeft);

				var p3_RightFaceSideBezierPoint = facePoints[16] - (facePoints[15] - facePoints[16]);

				// The right side mirrors the left, ending at jaw point 16, and fills indices
				// 72–75.
				facePoints.Add(forehead_RightEyeBrowLeft);
				for (float j = 1; j < ExtraForeheadPoint; j++)
					facePoints.Add(CalculateBezierPoint(1f / ExtraForeheadPoint * j,
						forehead_RightEyeBrowLeft,
						p0_RightForeheadLeftBezierPoint,
						p3_RightFaceSideBezierPoint,
						facePoints[16]
					));

				var zLayer = Zlayer;

				// Depth choice: head distance plus a world z offset, head distance alone when
				// Zlayer is 0, otherwise Zlayer as a fixed distance.
				if (LayerRelativeToHead)
					//Face Layer Distance = Head Position + Z Layer offset
					zLayer = CameraPlane.GetDistanceToPoint(HeadPositions[id] + new Vector3(0, 0, Zlayer));
				else if (Zlayer == 0)
					//Face layer distance = Head Position
					zLayer = CameraPlane.GetDistanceToPoint(HeadPositions[id]);


				for (var i = 0; i < facePoints.Count; i++)
				{
					var point = facePoints[i];

					// Zero or infinite points are dropped rather than stored, so later entries
					// shift down and the list can hold fewer than TotalMeshVertices points.
					if (point != Vector2.zero)
					{
						validPoints[i] = point != Vector2.zero && !float.IsInfinity(point.x) &&
						                 !float.IsInfinity(point.y);

						if (validPoints[i])
						{
							// Color-image pixels to screen pixels. Example: 1920-wide image into a
							// 960-wide rect maps x 400 to 200; y is flipped, so with height 1080
							// into 540, y 100 becomes rect.y + 540 - 50.
							var ScaledPointX = point.x * BackgroundRect.width / kinectManager.GetColorImageWidth();
							var ScaledPointY = point.y * BackgroundRect.height / kinectManager.GetColorImageHeight();


							var point3D = new Vector3(
								BackgroundRect.x + ScaledPointX,
								BackgroundRect.y + BackgroundRect.height - ScaledPointY,
								zLayer
							);


							dlibfaceLandmark.Add(point3D);
						}
					}
				}

				return dlibfaceLandmark;
			}
		}

		return new DlibFaceInterop.FaceLandmark();
	}


	/// <summary>
	/// Cubic Bezier at t in [0,1]: gives p0 at t 0 and p3 at t 1, with p1 and p2 pulling the curve
	/// between them.
	/// </summary>
	private Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		var u = 1 - t;
		var tt = t * t;
		var uu = u * u;
		var uuu = uu * u;
		var ttt = tt * t;

		var p = uuu * p0;
		p += 3 * uu * t * p1;
		p += 3 * u * tt * p2;
		p += ttt * p3;

		return p;
	}

	#endregion

	/// <summary>
	/// Averages the six contour points of each eye, 36–41 and 42–47, taken from the user's
	/// faceVertices slot.
	/// </summary>
	private void GetEyePos(int userIndex, Vector3[] vertices)
	{
		LeftEyes[userIndex] = GetCenterPoint(faceVertices[userIndex][36],
			faceVertices[userIndex][41],
			faceVertices[userIndex][40],
			faceVertices[userIndex][39],
			faceVertices[userIndex][38],
			faceVertices[userIndex][37]);
		RightEyes[userIndex] = GetCenterPoint(faceVertices[userIndex][42],
			faceVertices[userIndex][47],
			faceVertices[userIndex][46],
			faceVertices[userIndex][45],
			faceVertices[userIndex][44],
			faceVertices[userIndex][43]);
	}

	/// <summary>
	/// Arithmetic mean of the given points.
	/// </summary>
	private Vector3 GetCenterPoint(params Vector3[] points)
	{
		var center = Vector3.zero;
		foreach (var p in points) center += p;

		return center / points.Length;
	}

	/// <summary>
	/// Grows the size, squares it to the larger side, then centers it on the original and clamps it
	/// inside 1920x1080. Example: (800,400,100,120) at 1.4 gives 140x168, then 168x168 at x 766, y
	/// 376.
	/// </summary>
	private Rect ScaleRect(Rect rect, float scaleRate, bool sameWH = true)
	{
		var limitRect = new Rect();
		limitRect.min = new Vector2(0f, 0f);
		limitRect.max = new Vector2(1920f, 1080f);
		limitRect.size = rect.size * scaleRate;
		if (sameWH) limitRect.width = limitRect.height = (int) Mathf.Max(limitRect.width, limitRect.height);

		limitRect.x = Mathf.Min(1920f - limitRect.width, Mathf.Max(0,
			(int) (rect.x - (limitRect.width - rect.size.x) / 2)
		));
		limitRect.y = Mathf.Min(1080f - limitRect.height, Mathf.Max(0,
			(int) (rect.y - (limitRect.height - rect.size.y) / 2)
		));

		return limitRect;
	}

	/// <summary>
	/// Counts frames and logs the count once more than a second has passed since the last log, then
	/// restarts the count.
	/// </summary>
	private void CountFPS()
	{
		fCount++;
		if (Time.realtimeSinceStartup - realtime > 1f)
		{
			Debug.Log("Fps: " + fCount);
			realtime = Time.realtimeSinceStartup;
			fCount = 0;
		}
	}
}
