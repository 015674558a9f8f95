using System;
using System.Collections.Generic;

using UnityEngine;
using KinectLibs;

namespace LorbeRel
{
	/// <summary>
	/// Contract for the body-tracking sensor manager. Users are addressed either by long id or by
	/// body index in [0, maxBodyCount - 1]. GetUserIdByIndex, GetUserIndexById and
	/// GetBodyIndexByUserId convert between the two, so pass whichever kind each member asks for.
	/// Gesture members take the user id as UserId. With bResetOnComplete set to true,
	/// IsGestureComplete resets the gesture on completion. GetGestureProgress stays in [0..1], and
	/// GetGestureScreenPos gives (0,0) when the gesture is absent. The whole-frame mapping methods
	/// take their arrays by ref, so the caller's array may be replaced rather than filled. Several
	/// GetJointPosColorOverlay overloads differ only in their camera parameter: the camera form
	/// returns a Vector3, the other a Vector2.
	/// </summary>
	public interface IKinectManager
	{
		/// <summary>
		/// Sensor placement values. The Kinect-to-world matrix can be recomputed with
		/// UpdateKinectToWorldMatrix or set directly with SetKinectToWorldMatrix.
		/// </summary>
		float SensorHeight {
			get;
			set;
		}
		float SensorAngle {
			get;
			set;
		}

		/// <summary>
		/// Checks if the Kinect manager is initialized and ready to use.
		/// </summary>
		/// <returns><c>true</c> if the Kinect manager is initialized; otherwise, <c>false</c>.</returns>
		bool IsInitialized();

		SensorData GetSensorData ();

		/// <summary>
		/// Gets the number of currently detected users.
		/// </summary>
		/// <returns>The bodies count.</returns>
		int GetBodyCount();

		/// <summary>
		/// Gets the number of joints tracked per user.
		/// </summary>
		/// <returns>The joints count.</returns>
		int GetJointCount();

		/// <summary>
		/// Color and depth images have their own sizes, so size buffers and coordinates from the
		/// matching pair of getters. GetDepthForIndex expects the linear index x + y * width. For
		/// example, in a depth image 512 wide, pixel (10, 2) is index 10 + 2 * 512 = 1034.
		/// GetDepthForPixel needs x in [0, width) and y in [0, height).
		/// </summary>
		int GetColorImageWidth();

		int GetColorImageHeight();

		int GetDepthImageWidth();

		int GetDepthImageHeight();

		/// <summary>
		/// Raw frame arrays: one byte per pixel for the body index map, and a ushort per pixel for
		/// depth and infrared. Depth values are in millimetres, as GetDepthForPixel states.
		/// </summary>
		byte[] GetRawBodyIndexMap();

		ushort[] GetRawDepthMap();

		ushort[] GetRawInfraredMap();

		/// <summary>
		/// Gets the user labels texture, used for user body visualization
		/// </summary>
		/// <returns>The user labels texture</returns>
		Texture2D GetUsersLblTex();

		Texture2D GetUsersClrTex ();

		/// <summary>
		/// Determines if there are any users detected.
		/// </summary>
		/// <returns><c>true</c> if users have been detected; otherwise, <c>false</c>.</returns>
		bool IsUserDetected();

		/// <summary>
		/// Determines whether the specified body index is detected as user.
		/// </summary>
		/// <returns><c>true</c> if the specified body index is detected as user; otherwise, <c>false</c>.</returns>
		/// <param name="i">The body index [0, maxBodyCount - 1].</param>
		bool IsUserDetected(int i);

		/// <summary>
		/// Determines whether the user id is tracked.
		/// </summary>
		/// <returns><c>true</c> if the user is tracked; otherwise, <c>false</c>.</returns>
		/// <param name="userId">User identifier.</param>
		bool IsUserTracked(long userId);

		/// <summary>
		/// Gets the currently detected users count.
		/// </summary>
		/// <returns>The users count.</returns>
		int GetUsersCount();

		/// <summary>
		/// Returns list of all tracked user ids.
		/// </summary>
		/// <returns>The all user IDs.</returns>
		List<long> GetAllUserIds();

		/// <summary>
		/// Gets the user ID by body index.
		/// </summary>
		/// <returns>The user ID by body index.</returns>
		/// <param name="i">The body index [0, maxBodyCount - 1].</param>
		long GetUserIdByIndex(int i);

		/// <summary>
		/// Gets the user index by id.
		/// </summary>
		/// <returns>The user index by id.</returns>
		/// <param name="userId">User identifier</param>
		int GetUserIndexById(long userId);


		/// <summary>
		/// Gets the body index of the specified user ID.
		/// </summary>
		/// <returns>The body index of the specified user ID.</returns>
		/// <param name="userId">The ID of the skeleton you want to identify the body index of.</param>
		int GetBodyIndexByUserId(long userId);

		/// <summary>
		/// Gets the list of detected and tracked body indices.
		/// </summary>
		/// <returns>The tracked body indices.</returns>
		List<int> GetTrackedBodyIndices();

		/// <summary>
		/// Determines whether the Tracked Users are limited to a subset.
		/// </summary>
		/// <returns><c>true</c> if the tracked users are limited; otherwise, <c>false</c>.</returns>
		bool IsTrackedUsersLimited();

		/// <summary>
		/// Gets the primary user ID.
		/// </summary>
		/// <returns>The primary user ID.</returns>
		long GetPrimaryUserID();

		/// <summary>
		/// Sets a new primary user ID.
		/// </summary>
		/// <param name="userId">New primary user ID.</param>
		/// <returns>True if successful.</returns>
		bool SetPrimaryUserID(long userId);

		/// <summary>
		/// Gets displayed body index.
		/// </summary>
		/// <returns>The displayed body index.</returns>
		int GetDisplayedBodyIndex ();

		/// <summary>
		/// Write-only property despite its method-like Set prefix. Assign a value to it; it cannot
		/// be read back.
		/// </summary>
		float SetMinTimeBetweenGestures { set; }

		/// <summary>
		/// Sets displayed body index
		/// </summary>
		/// <param name="iBodyIndex">Displayed body index.</param>
		/// <returns>True is successful.</returns>
		bool SetDisplayedBodyIndex(int iBodyIndex);

		/// <summary>
		/// Gets the last known timestamp of the body frame.
		/// </summary>
		/// <returns>The body frame timestamp.</returns>
		long GetBodyFrameTimestamp();

		/// <summary>
		/// Gets the Kinect to World transformation matrix.
		/// </summary>
		/// <returns>The kinect to world matrix.</returns>
		Matrix4x4 GetKinectToWorldMatrix();

		/// <summary>
		/// Updates the Kinect to World transformation matrix.
		/// </summary>
		void UpdateKinectToWorldMatrix();

		/// <summary>
		/// Sets the Kinect to World transformation matrix, as reported by the sensor.
		/// </summary>
		/// <param name="sensorPos">The Kinects world position.</param>
		/// <param name="sensorRot">The Kinect's world rotation.</param>
		void SetKinectToWorldMatrix(Vector3 sensorPos, Quaternion sensorRot, Vector3 sensorScale);

		/// <summary>
		/// Gets the user position 
		/// </summary>
		/// <returns>The user position.</returns>
		/// <param name="userId">User ID.</param>
		Vector3 GetUserPosition(long userId);

		/// <summary>
		/// Gets the user orientation
		/// </summary>
		/// <returns>The user orientation.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="flip">If set to <c>true</c> orientation should be flipped.</param>
		Quaternion GetUserOrientation(long userId, bool flip);

		/// <summary>
		/// Gets the joint tracking state.
		/// </summary>
		/// <returns>The joint tracking state.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		TrackingState GetJointTrackingState(long userId, int joint);

		/// <summary>
		/// Determines whether the joint is tracked.
		/// </summary>
		/// <returns><c>true</c> if the joint is tracked; otherwise, <c>false</c>.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		bool IsJointTracked(long userId, int joint);

		/// <summary>
		/// Gets the raw Kinect joint position, in meters.
		/// </summary>
		/// <returns>The raw Kinect joint position.</returns>
		Vector3 GetJointKinectPosition (long userId, int joint);

		/// <summary>
		/// Gets the filtered joint position in world coordinates, in meters.
		/// </summary>
		/// <returns>The joint position in world coordinates.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		Vector3 GetJointPosition(long userId, int joint);

		/// <summary>
		/// Gets the filtered joint position in world coordinates, with flipped X-coordinate, in meters.
		/// </summary>
		/// <returns>The joint position in world coordinates.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		Vector3 GetJointPositionFlipX(long userId, int joint);

		/// <summary>
		/// Gets the filtered joint velocity as it is estimated by the Kinect SDK, in meters/sec.
		/// </summary>
		/// <returns>The joint velocity.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		Vector3 GetJointVelocity(long userId, int joint);

		/// <summary>
		/// Gets direction of a joint to its parent joint.
		/// </summary>
		/// <returns>The joint direction.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		/// <param name="flipX">If set to <c>true</c> flips the direction on X coordinate.</param>
		/// <param name="flipZ">If set to <c>true</c> flips the direction on Z coordinate.</param>
		Vector3 GetJointDirection(long userId, int joint, bool flipX, bool flipZ);

		/// <summary>
		/// Gets direction of a joint to another (not parent) joint.
		/// </summary>
		/// <returns>The direction between joints.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="firstJoint">First joint.</param>
		/// <param name="secondJoint">Second joint.</param>
		/// <param name="flipX">If set to <c>true</c> flips the direction on X coordinate.</param>
		/// <param name="flipZ">If set to <c>true</c> flips the direction on Z coordinate.</param>
		Vector3 GetDirectionBetweenJoints(long userId, int firstJoint, int secondJoint, bool flipX, bool flipZ);

		/// <summary>
		/// Gets the joint orientation
		/// </summary>
		/// <returns>The joint orientation.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		/// <param name="flip">If set to <c>true</c> orientation should be flipped.</param>
		Quaternion GetJointOrientation(long userId, int joint, bool flip);

		/// <summary>
		/// Gets the angle at the given joint, i.e. between joint and both its adjacent joints.
		/// </summary>
		/// <returns>The angle at the given joint between 0 and 180 degrees.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		float GetAngleAtJoint(long userId, int joint);
			
		/// <summary>
		/// Gets the joint position in depth overlayed image.
		/// </summary>
		/// <returns>The joint position in depth overlay.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		/// <param name="camera">Camera used to overlay the depth image.</param>
		/// <param name="imageRect">Displayed depth image rectangle.</param>
		Vector3 GetJointPosDepthOverlay(long userId, int joint, Camera camera, Rect imageRect);

		/// <summary>
		/// Gets the joint position in color overlayed image.
		/// </summary>
		/// <returns>The joint position in color overlay.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		/// <param name="camera">Camera used to overlay the color image.</param>
		/// <param name="imageRect">Displayed color image rectangle.</param>
		Vector3 GetJointPosColorOverlay(long userId, int joint, Camera camera, Rect imageRect);

		/// <summary>
		/// Gets the joint position in color image
		/// </summary>
		/// <returns>The joint position in color image.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		/// <param name="imageRect">Color image rectangle.</param>
		Vector2 GetJointPosColorOverlay(long userId, int joint, Rect imageRect);

		/// <summary>
		/// Gets the joint position in depth image
		/// </summary>
		/// <returns>The joint position in depth image.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		Vector2 GetJointDepthMapPos(long userId, int joint);

		/// <summary>
		/// Gets the joint position in color image
		/// </summary>
		/// <returns>The joint position in color image.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="joint">Joint index.</param>
		Vector2 GetJointColorMapPos(long userId, int joint);

		/// <summary>
		/// Determines whether the user is turned around, i.e. facing away from the sensor.
		/// </summary>
		/// <returns><c>true</c> if the user is turned around; otherwise, <c>false</c>.</returns>
		/// <param name="userId">User ID.</param>
		bool IsUserTurnedAround(long userId);

		/// <summary>
		/// Determines whether the user's hand is raised
		/// </summary>
		/// <returns><c>true</c> if the user's hand is raised; otherwise, <c>false</c>.</returns>
		/// <param name="userId">User ID.</param>
		bool IsHandRaised(long userId);

		/// <summary>
		/// Determines whether the left hand confidence is high
		/// </summary>
		/// <returns><c>true</c> if the left hand confidence is high; otherwise, <c>false</c>.</returns>
		/// <param name="userId">User ID.</param>
		bool IsLeftHandConfidenceHigh(long userId);

		/// <summary>
		/// Determines whether the right hand confidence is high
		/// </summary>
		/// <returns><c>true</c> if the right hand confidence is high; otherwise, <c>false</c>.</returns>
		/// <param name="userId">User ID.</param>
		bool IsRightHandConfidenceHigh(long userId);

		/// <summary>
		/// Gets the left hand state.
		/// </summary>
		/// <returns>The left hand state.</returns>
		/// <param name="userId">User ID.</param>
		HandState GetLeftHandState(long userId);

		/// <summary>
		/// Gets the right hand state.
		/// </summary>
		/// <returns>The right hand state.</returns>
		/// <param name="userId">User ID.</param>
		HandState GetRightHandState(long userId);

		/// <summary>
		/// Gets the left hand interaction box.
		/// </summary>
		/// <returns><c>true</c>, if left hand interaction box was gotten, <c>false</c> otherwise.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="leftBotBack">Left bottom back corner of the box.</param>
		/// <param name="rightTopFront">Right top front corner of the box.</param>
		/// <param name="bValidBox">If true, then the method provides a valid interaction box.</param>
		bool GetLeftHandInteractionBox(long userId, ref Vector3 leftBotBack, ref Vector3 rightTopFront, bool bValidBox);

		/// <summary>
		/// Gets the right hand interaction box
		/// </summary>
		/// <returns><c>true</c>, if right hand interaction box was gotten, <c>false</c> otherwise.</returns>
		/// <param name="userId">User ID.</param>
		/// <param name="leftBotBack">Left bottom back corner of the box.</param>
		/// <param name="rightTopFront">Right top front corner of the box.</param>
		/// <param name="bValidBox">If true, then the method provides a valid interaction box.</param>
		bool GetRightHandInteractionBox(long userId, ref Vector3 leftBotBack, ref Vector3 rightTopFront, bool bValidBox);

		/// <summary>
		/// Gets the depth distance (in mm) for the given point in the depth image (x, y) coordinates.
		/// </summary>
		/// <returns>The depth distance (in mm) for the given point.</returns>
		/// <param name="x">The X coordinate, &gt;= 0 and &lt; width.</param>
		/// <param name="y">The Y coordinate, &gt;= 0 and &lt; height.</param>
		ushort GetDepthForPixel(int x, int y);

		/// <summary>
		/// Gets the depth distance (in mm) for the sensor index.
		/// </summary>
		/// <returns>The depth distance (in mm) for the given point.</returns>
		/// <param name="index">The coordinates' linear index, = x + y * width.</param>
		ushort GetDepthForIndex(int index);

		/// <summary>
		/// Transforms the given point from depth-image + depth distance to 3d-coordinates.
		/// </summary>
		/// <returns>The 3d-coordinates of the given depth point.</returns>
		/// <param name="posPoint">The X and Y coordinates in the depth image.</param>
		/// <param name="depthValue">Depth value (in mm) for the given point in the depth image.</param>
		/// <param name="bWorldCoords">If set to <c>true</c>, the returned point is in world coordinates, otherwise sensor coordinates.</param>
		Vector3 MapDepthPointToSpaceCoords(Vector2 posPoint, ushort depthValue, bool bWorldCoords);

		/// <summary>
		/// Transforms the entire depth frame to 3d-coordinates.
		/// </summary>
		/// <returns><c>true</c>, if depth frame was converted, <c>false</c> otherwise.</returns>
		/// <param name="avSpaceCoords">Array of 3d-coordinates.</param>
		bool MapDepthFrameToSpaceCoords(ref Vector3[] avSpaceCoords);

		/// <summary>
		/// Transforms the given 3d-point to 2d-coordinates in depth image.
		/// </summary>
		/// <returns>The 2d-coordinates in depth image.</returns>
		/// <param name="posPoint">The 3d-point.</param>
		Vector2 MapSpacePointToDepthCoords(Vector3 posPoint);

		/// <summary>
		/// Maps the given point in depth image + depth value coordinates to 2d color image coordinates.
		/// </summary>
		/// <returns>The color image coordinates for the given point.</returns>
		/// <param name="posPoint">The X and Y coordinates in the depth image.</param>
		/// <param name="depthValue">Depth value (in mm) for the given point in the depth image.</param>
		Vector2 MapDepthPointToColorCoords(Vector2 posPoint, ushort depthValue);

		/// <summary>
		/// Maps the entire depth frame to color image coordinates.
		/// </summary>
		/// <returns><c>true</c>, if depth frame was mapped to color image coordinates, <c>false</c> otherwise.</returns>
		/// <param name="avColorCoords">Color coordinates for each depth pixel.</param>
		bool MapDepthFrameToColorCoords(ref Vector2[] avColorCoords);

		/// <summary>
		/// Maps the entire color frame to depth image coordinates.
		/// </summary>
		/// <returns><c>true</c>, if color frame was mapped to depth image coordinates, <c>false</c> otherwise.</returns>
		/// <param name="avDepthCoords">Depth coordinates for each color pixel.</param>
		bool MapColorFrameToDepthCoords(ref Vector2[] avDepthCoords);

		/// <summary>
		/// Maps the given depth point from color image to the depth image coordinates.
		/// </summary>
		/// <returns>The depth coordinates for the given point in color image.</returns>
		/// <param name="colorPos">The X and Y coordinates in the color image.</param>
		/// <param name="bReadDepthCoordsIfNeeded">If set to <c>true</c> the map is queried, if needed.</param>
		Vector2 MapColorPointToDepthCoords(Vector2 colorPos, bool bReadDepthCoordsIfNeeded);

		/// <summary>
		/// Detect a specific gesture for the given user id
		/// </summary>
		/// <param name="UserId">User identifier.</param>
		/// <param name="gesture">Gesture.</param>
		void DetectGesture(long UserId, KinectLibs.Gestures gesture);

		/// <summary>
		/// Ensures that the specified gesture could be re-detected.
		/// </summary>
		/// <returns><c>true</c>, if the specified gesture could be re-detected, <c>false</c> otherwise.</returns>
		/// <param name="UserId">User id.</param>
		/// <param name="gesture">Gesture to reset.</param>
		bool ResetGesture(long UserId, KinectLibs.Gestures gesture);

		/// <summary>
		/// Ensures that any gesture could be re-detected.
		/// </summary>
		/// <param name="UserId">User id.</param>
		void ResetPlayerGestures(long UserId);

		/// <summary>
		/// Deletes the given gesture from the specified list of gestures for tracking.
		/// </summary>
		/// <returns><c>true</c> if the gesture is deleted, <c>false</c> otherwise.</returns>
		/// <param name="UserId">User id.</param>
		/// <param name="gesture">Gesture to be deleted.</param>
		bool DeleteGesture(long UserId, Gestures gesture);

		/// <summary>
		/// Clears all gestures in the list of gestures for tracking.
		/// </summary>
		/// <param name="UserId">User id.</param>
		void ClearGestures(long UserId);

		/// <summary>
		/// Gets the current count of the gestures in the list for tracking.
		/// </summary>
		/// <returns>The gestures count.</returns>
		/// <param name="UserId">User id.</param>
		int GetGesturesCount(long UserId);

		/// <summary>
		/// Gets the gesture at the given index in the gestures list.
		/// </summary>
		/// <returns>The gesture at the given index.</returns>
		/// <param name="UserId">User id.</param>
		/// <param name="i">Index.</param>
		Gestures GetGestureAtIndex(long UserId, int i);

		/// <summary>
		/// Determines whether the specified gesture is tracked.
		/// </summary>
		/// <returns><c>true</c> if the specified gesture is tracked; otherwise, <c>false</c>.</returns>
		/// <param name="UserId">User id.</param>
		/// <param name="gesture">Gesture.</param>
		bool IsTrackingGesture(long UserId, Gestures gesture);

		/// <summary>
		/// Determines whether the specified gesture is complete.
		/// </summary>
		/// <returns><c>true</c> if the specified gesture is complete; otherwise, <c>false</c>.</returns>
		/// <param name="UserId">User id.</param>
		/// <param name="gesture">Gesture.</param>
		/// <param name="bResetOnComplete">If set to <c>true</c>, the gesture will be automatically reset on complete.</param>
		bool IsGestureComplete (long UserId, Gestures gesture, bool bResetOnComplete);

		/// <summary>
		/// Determines whether the specified gesture is cancelled by the user or by UpdateGestures().
		/// </summary>
		/// <returns><c>true</c> if the specified gesture is cancelled by the user or by UpdateGestures(); otherwise, <c>false</c>.</returns>
		/// <param name="UserId">User id.</param>
		/// <param name="gesture">Gesture.</param>
		bool IsGestureCancelled(long UserId, KinectLibs.Gestures gesture);

		/// <summary>
		/// Gets the progress of the specified gesture
		/// </summary>
		/// <returns>The gesture progress [0..1].</returns>
		/// <param name="UserId">User id.</param>
		/// <param name="gesture">Gesture.</param>
		float GetGestureProgress(long UserId, Gestures gesture);

		/// <summary>
		/// Gets the screen position for the given gesture, or (0,0) if there is no such gesture.
		/// </summary>
		/// <param name="UserId">User id.</param>
		/// <param name="gesture">Gesture.</param>
		Vector3 GetGestureScreenPos(long UserId, Gestures gesture);
			
		/// <summary>
		/// These getters write world matrix, hand and body frame data as delimiter-separated
		/// strings. liRelTime and fUnityTime are passed by ref, so the call can update the caller's
		/// timestamps. In play-mode, data comes from file instead of a live sensor.
		/// </summary>
		string GetWorldMatrixData(char delimiter);

		string GetBodyHandData(ref long liRelTime, char delimiter);

		string GetBodyFrameData(ref long liRelTime, ref float fUnityTime, char delimiter);

		/// <summary>
		/// Determines whether the KinectManager is in play-mode.
		/// </summary>
		/// <returns><c>true</c> if play-mode is enabled; otherwise, <c>false</c>.</returns>
		bool IsPlayModeEnabled();

		/// <summary>
		/// Enables or disables the play-mode. In play-mode no real kinect sensor is used, sensor data is loaded from file.
		/// </summary>
		/// <param name="bEnabled">If true, enables the play-mode.</param>
		void EnablePlayMode(bool bEnabled);

		/// <summary>
		/// Each setter reads one line in the format of its matching getter and returns whether it
		/// was accepted.
		/// </summary>
		bool SetWorldMatrixData(string sLine);

		bool SetBodyHandData(string sLine);

		bool SetBodyFrameData(string sLine);

		/// <summary>
		/// Rearranges the user indices.
		/// </summary>
		void RearrangeUserIndices();

		/// <summary>
		/// Refreshes the avatar's userId assignments, based on the respective AvatarController's update-order.
		/// </summary>
		void RefreshAvatarUserIds();

		/// <summary>
		/// Refreshes the gesture listeners list.
		/// </summary>
		void RefreshGestureListeners();

		/// <summary>
		/// Adds an AvatarController to the list of controllers
		/// </summary>
		/// <param name="avatarController">Avatar controller.</param>
		void AddAvatarControllers(AvatarController avatarController);

		/// <summary>
		/// Removes an AvatarController from the list of controllers.
		/// </summary>
		/// <param name="avatarController">Avatar controller.</param>
		void RemoveAvatarControllers(AvatarController avatarController);

		/// <summary>
		/// Clears the list of avatar controllers.
		/// </summary>
		void ClearAvatarControllers();

		/// <summary>
		/// Calls refresh on each of attached AvatarControllers
		/// </summary>
		void RefreshAvatarControllers();

		/// <summary>
		/// Lower-case pair that opens and closes the sensor. IsInitialized reports whether the
		/// manager is ready to use.
		/// </summary>
		void openKinect();

		void closeKinect();
	}
}
