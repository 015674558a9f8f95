using System;
using System.Collections.Generic;

using UnityEngine;
using KinectLibs;


namespace LorbeRel
{
	/// <summary>
	/// Contract for the sensor face tracker. Face properties, face points and model indices are
	/// plain ints, so the caller must supply valid values. GetFaceProperty names KinectFaceProperty
	/// as the source of property values.
	/// </summary>
	public interface IFaceTrackingManager
	{
		/// <summary>
		/// Gets or sets the user's player index.
		/// </summary>
		/// <value>The index of the player.</value>
		int PlayerIndex { get; set; }

		/// <summary>
		/// Gets or sets whether to get the main user's face model or not.
		/// </summary>
		/// <value><c>true</c> if get face model data; otherwise, <c>false</c>.</value>
		bool GetFaceModelData { get; set; }

		/// <summary>
		/// Gets or sets whether to display face-tracking rects or not.
		/// </summary>
		/// <value><c>true</c> if display face rect; otherwise, <c>false</c>.</value>
		bool DisplayFaceRect { get; set; }

		/// <summary>
		/// Gets or sets the tolerance of face-tracking.
		/// The higher the value, the more reliable the face tracking is (but it eats CPU).
		/// </summary>
		/// <value>The face tracking tolerance.</value>
		float FaceTrackingTolerance { get; set; }

		/// <summary>
		/// The transform of the face model
		/// </summary>
		GameObject FaceModelMesh { get; set; }

		/// <summary>
		/// Whether the face model mesh updates should be paused or not
		/// </summary>
		bool PauseModelMeshUpdates { get; set; }

		/// <summary>
		/// Whether to move the face model, or just scale
		/// </summary>
		bool MoveModelMesh { get; set; }

		Camera ForegroundCamera { get; set; }

		float ModelMeshScale { get; set; }

		float VerticalMeshOffset { get; set; }

		/// <summary>
		/// Same query as GetFaceProperty, but for the main user rather than a given user id.
		/// </summary>
		bool GetMainUserFaceProperty(int property);

		/// <summary>
		/// Gets the face property
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="property">Face property (see KinectFaceProperty)</param>
		/// <returns><c>true</c> if the face property is detected; otherwise, <c>false</c>.</returns>
		bool GetFaceProperty(long userId, int property);

		/// <summary>
		/// Gets the position of the face point with the given index
		/// </summary>
		/// <returns>The face point.</returns>
		/// <param name="userId">User identifier.</param>
		/// <param name="faceType">Index of the face point</param>
		Vector2 GetFacePoint(long userId, int faceType);

		/// <summary>
		/// Unlike GetFacePoint, this maps the point into the given camera and image rect.
		/// depthOffset defaults to 0, so leaving it out adds no offset.
		/// </summary>
		Vector3 GetFacePointColorOverlay(long userId, int faceType, Camera camera, Rect imageRect, float depthOffset = 0f);

		/// <summary>
		/// Determines whether the face tracking is initialized.
		/// </summary>
		/// <returns><c>true</c> if this instance is face tracking initialized; otherwise, <c>false</c>.</returns>
		bool IsFaceTrackingInitialized();


		/// <summary>
		/// Determines whether there is a face tracked by the sensor.
		/// </summary>
		/// <returns><c>true</c> if there is a face tracked; otherwise, <c>false</c>.</returns>
		bool IsTrackingFace();


		/// <summary>
		/// Gets the currently tracked face ID by the sensor.
		/// </summary>
		/// <returns>The face tracking identifier.</returns>
		long GetFaceTrackingID();

		/// <summary>
		/// Per-user overload. The parameterless IsTrackingFace takes no id.
		/// </summary>
		bool IsTrackingFace(long userId);

		/// <summary>
		/// Gets the last time (in seconds) when face position was updated
		/// </summary>
		/// <returns>The face position update time.</returns>
		float GetFacePosUpdateTime();

		/// <summary>
		/// Gets the last time (in seconds) when face mesh was updated
		/// </summary>
		/// <returns>The face mesh update time.</returns>
		float GetFaceMeshUpdateTime();

		/// <summary>
		/// Gets the head position.
		/// </summary>
		/// <returns>The head position.</returns>
		/// <param name="bMirroredMovement">If set to <c>true</c> b mirrored movement.</param>
		Vector3 GetHeadPosition(bool bMirroredMovement);
		/// <summary>
		/// Per-user overload of the single-argument form above, which takes no id.
		/// </summary>
		Vector3 GetHeadPosition(long userId, bool bMirroredMovement);

		/// <summary>
		/// Gets the head rotation.
		/// </summary>
		/// <returns>The head rotation.</returns>
		/// <param name="bMirroredMovement">If set to <c>true</c> b mirrored movement.</param>
		Quaternion GetHeadRotation(bool bMirroredMovement);
		/// <summary>
		/// Per-user overload of the single-argument form above, which takes no id.
		/// </summary>
		Quaternion GetHeadRotation(long userId, bool bMirroredMovement);

		/// <summary>
		/// Gets the color rect.
		/// </summary>
		/// <returns>The color rect.</returns>
		Rect GetFaceColorRect(long userId);


		/// <summary>
		/// Determines whether kinect animation units are initialized.
		/// </summary>
		/// <returns><c>true</c> if this instance is got animation units; otherwise, <c>false</c>.</returns>
		bool IsGotAU();

		/// <summary>
		/// Gets the animation unit
		/// </summary>
		/// <returns>The animation unit.</returns>
		/// <param name="faceAnimKey">Animation unit name.</param>
		float GetAnimUnit(FaceShapeAnimations faceAnimKey);

		/// <summary>
		/// Adds reference to HD face tracking script
		/// </summary>
		/// <param name="hdFaceScript">Hd face script.</param>
		void AddHDFaceScript(IHdFaceTool hdFaceScript);

		/// <summary>
		/// Removes the reference to HD face tracking script
		/// </summary>
		/// <param name="hdFaceScript">Hd face script.</param>
		void RemoveHDFaceScript(IHdFaceTool hdFaceScript);

		/// <summary>
		/// Returns a dictionary for the main user. GetUserAnimUnits instead fills a dictionary the
		/// caller supplies and reports success as a bool.
		/// </summary>
		Dictionary<FaceShapeAnimations, float> GetMainUserAnimUnits();

		/// <summary>
		/// The dictionary is passed by ref, so the call may replace the caller's instance as well
		/// as fill it. Check the result before reading it.
		/// </summary>
		bool GetUserAnimUnits (long userId, ref Dictionary<FaceShapeAnimations, float> dictAnimUnits);

		/// <summary>
		/// Determines whether lists of shape units' numerical values are available.
		/// </summary>
		/// <returns><c>true</c> if this instance is has shape units; otherwise, <c>false</c>.</returns>
		bool IsGotSU();

		/// <summary>
		/// Gets the face model vertices count.
		/// </summary>
		/// <returns>The face model vertex count.</returns>
		int GetFaceModelVertexCount();

		/// <summary>
		/// Gets the face model vertex.
		/// </summary>
		/// <returns>The face model vertex.</returns>
		/// <param name="index">Index.</param>
		Vector3 GetFaceModelVertex(int index);

		/// <summary>
		/// Gets the face model vertices.
		/// </summary>
		/// <returns>The face model vertices.</returns>
		Vector3[] GetFaceModelVertices();

		/// <summary>
		/// Gets the user's face vertex count.
		/// </summary>
		/// <returns>The user's face vertex count.</returns>
		/// <param name="userId">User identifier.</param>
		int GetUserFaceVertexCount(long userId);

		/// <summary>
		/// Gets the user's face vertices.
		/// </summary>
		/// <returns><c>true</c>, if got user's face vertices, <c>false</c> otherwise.</returns>
		/// <param name="userId">User identifier.</param>
		/// <param name="avVertices">List to take the vertices in.</param>
		bool GetUserFaceVertices(long userId, ref Vector3[] avVertices);


		/// <summary>
		/// Gets the face model triangle count.
		/// </summary>
		/// <returns>The face model triangle count.</returns>
		int GetFaceModelTriangleCount();

		/// <summary>
		/// Gets the face model triangle indices.
		/// </summary>
		/// <returns>The face model triangle indices.</returns>
		/// <param name="bMirroredModel">If set to <c>true</c> then triangle indices are from the mirrored model.</param>
		int[] GetFaceModelTriangleIndices(bool bMirroredModel);


		/// <summary>
		/// Gets the face model UVs.
		/// </summary>
		/// <returns>The face model U vs.</returns>
		Vector2[] GetFaceModelUV();


		/// <summary>
		/// Resets the face model texture UVs to their defaults.
		/// </summary>
		void ResetFaceModelUV();


		/// <summary>
		/// Refreshes the face controller (avatars falce anim and expression controllers).
		/// </summary>
		void RefreshFaceControllers();

		/// <summary>
		/// The CSV members come in getter and setter pairs for params, vertices, UVs and triangles.
		/// Each setter takes one line and returns a bool. Feed each setter the string from its
		/// matching getter, not from another pair.
		/// </summary>
		string GetFaceParamsAsCsv();

		bool SetFaceParamsFromCsv(string sCsvLine);

		string GetFaceVerticesAsCsv();

		bool SetFaceVerticesFromCsv(string sCsvLine);

		string GetFaceUvsAsCsv();

		bool SetFaceUvsFromCsv(string sCsvLine);

		string GetFaceTrianglesAsCsv();

		bool SetFaceTrianglesFromCsv(string sCsvLine);

	}
}
