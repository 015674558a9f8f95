using System;
using UnityEngine;

namespace LorbeRel
{
	/// <summary>
	/// Contract for the dlib face tracker. GetFaceJoint addresses a user by index, while the other
	/// per-user members take a long id, so the two must not be mixed.
	/// </summary>
	public interface IDlibFaceTrackingManager
	{
		/// <summary>
		/// The tolerance of face tracking
		/// the higher the value, more reliable the face tracking is (but it also eats more CPU)
		/// </summary>
		float FaceTrackingTolerance
		{
			get;
			set;
		}

		/// <summary>
		/// Get or set whether to log the framerate
		/// </summary>
		bool LogFPS
		{
			get;
			set;
		}

		/// <summary>
		/// Get or set whether to generate the eye positions.
		/// </summary>
		bool GenerateEyePos
		{
			get;
			set;
		}

		/// <summary>
		/// Get or set the z layer on which the face mesh is generated
		/// </summary>
		float Zlayer
		{
			get;
			set;
		}
		
		/// <summary>
		/// Get or set to what degree the detected face bounding would be scaled to.
		/// </summary>
		float BoundingScale
		{
			get;
			set;
		}

		/// <summary>
		/// Get or set the face size scale
		/// </summary>
		float FaceSizeScale
		{
			get;
			set;
		}

		/// <summary>
		/// Face mesh vertices
		/// </summary>
		int TotalMeshVertices { get; }    

		/// <summary>
		/// Set the camera
		/// </summary>
		/// <param name="camera">Camera.</param>
		void SetCamera (Camera camera);

		/// <summary>
		/// Generate face mesh for dlib face tracking
		/// </summary>
		/// <returns>Mesh for dlib</returns>
		/// <param name="type">Generate Type</param>
		Mesh GenerateDlibFaceMesh (DlibFaceInterop.FaceTrianglesType type = DlibFaceInterop.FaceTrianglesType.All);

		/// <summary>
		/// Gets the face joint
		/// </summary>
		/// <returns>The face joint.</returns>
		/// <param name="userIndex">User index.</param>
		/// <param name="joint">Joint.</param>
		Vector3 GetFaceJoint (int userIndex, DlibFaceInterop.FaceJoint joint);

		/// <summary>
		/// Checks wherether user id is tracking
		/// </summary>
		/// <returns><c>true</c>, if tracking, <c>false</c> otherwise.</returns>
		/// <param name="userId">User identifier.</param>
		bool FaceLandmarkIsTracking (long userId);

		/// <summary>
		/// Takes a user id, unlike GetFaceJoint, which takes a user index.
		/// </summary>
		Vector3 GetHeadPosition (long userId);

		/// <summary>
		/// Use with FaceLandmarkIsTracking, which reports whether the same id is currently tracked.
		/// </summary>
		DlibFaceInterop.FaceLandmark GetFaceLandmark (long userId);

		/// <summary>
		/// Used to update the tracking id
		/// </summary>
		/// <param name="id">Identifier.</param>
		void UpdateFaceLandmarkId (long id);

		/// <summary>
		/// Used to register the face landmark id with the local time
		/// </summary>
		void RegisteredFaceLandmarkId (long id, float time);

		/// <summary>
		/// Used to unregister the tracked userID
		/// </summary>
		void UnregisteredFaceLandmarkId (long id);
	}
}
