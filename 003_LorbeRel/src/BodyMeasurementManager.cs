/*
 * Takes one tracked user's skeleton and body-index silhouette from a sensor manager and turns them
 * into 25 body measurements, which other methods then sort into ratios, proportion categories and
 * shape categories. GetBodyMeasurements copies the body-index render texture into a shared CPU
 * texture. GetAllMeasurements combines depth-map joints, space joints and silhouette widths from
 * the Measurement helpers. For each measurement it also records the depth-map points used, plus
 * their colour-space projections, in two parallel lists. Results are cached per user ID, and
 * Update clears that cache whenever the sensor reports a new body-index frame time. The classifier
 * methods read a measurement list by MeasurementType index, so they rely on GetAllMeasurements
 * adding values in exactly the enum's order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using KinectLibs;

namespace LorbeRel
{
    public class BodyMeasurementManager : MonoBehaviour
    {
        public static class Constants
        {
            /// <summary>
            /// Must equal the number of MeasurementType values (25) and the number of Add calls in
            /// GetAllMeasurements. CheckAllNonZeroMeasurements, MeasureBodyRatios,
            /// MeasureBodyProportion and MeasureBodyShape all reject a list of any other length.
            /// </summary>
            public const int TotalBodyMeasurements = 25;
            public const int TotalCumulativeMeasurements = 20;
            public const float StepSize = 0.5f;
            /// <summary>
            /// Two quantities count as equal when their quotient lies within 1 plus or minus this
            /// value, so from 0.95 to 1.05 inclusive. A quotient of 0.94 falls below the band and
            /// 1.06 falls above it.
            /// </summary>
            public const float RatioTolerance = 0.05f;
            /// <summary>
            /// MeasureBodyShape treats the waist as narrow only when waist/shoulder and waist/hip
            /// are both at most this value. For example, a waist of 0.30 with shoulders of 0.40
            /// gives exactly 0.75 and still qualifies.
            /// </summary>
            public const float MinimumWaistRatio = 0.75f;
        }

        //depth map coordinates of the points used by every measurement
        List<List<Vector2>> DepthSpaceMeasurementPoints = new List<List<Vector2>>();
        /// <summary>
        /// Entry i holds the same points as DepthSpaceMeasurementPoints entry i, each mapped to
        /// colour-image coordinates using the raw depth under it. Entries are added in
        /// MeasurementType order, so index i also names the measurement they illustrate. Both lists
        /// are rebuilt only when GetAllMeasurements passes its validity check; otherwise they keep
        /// the points from the previous successful call.
        /// </summary>
        public List<List<Vector2>> ColorSpaceMeasurementPoints = new List<List<Vector2>>();

        //returns joint position in space in meters
        List<Vector3> GetSkeletonJointsSpaceMap(IKinectManager kinectManager, long userID)
        {
            // Returns null when there is no initialized manager or the ID is 0; when no joint is
            // tracked it returns an empty list instead. Untracked joints are skipped, not padded,
            // so list positions match JointType values only when every joint is tracked. That is
            // why GetAllMeasurements checks the count.
            List<Vector3> skeletonJoints = null;

            if (kinectManager != null && kinectManager.IsInitialized() && userID != 0)
            {
                skeletonJoints = new List<Vector3>();
                for (int j = 0; j < (int)KinectInterop.JointType.Count; j++)
                {
                    if (kinectManager.IsJointTracked(userID, j))
                    {
                        Vector3 jointPos = kinectManager.GetJointPosition(userID, j);
                        skeletonJoints.Add(jointPos);
                    }
                }
            }
            return skeletonJoints;
        }

        //returns joint position in depth map clamped at the edge of the depth map
        List<Vector2> GetSkeletonJointsDepthMap(IKinectManager kinectManager, long userID)
        {
            List<Vector2> skeletonJoints = null;

            if (kinectManager != null && kinectManager.IsInitialized() && userID != 0)
            {
                skeletonJoints = new List<Vector2>();
                for (int j = 0; j < (int)KinectInterop.JointType.Count; j++)
                {
                    if (kinectManager.IsJointTracked(userID, j))
                    {
                        var originalPos = kinectManager.GetJointDepthMapPos(userID, j);
                        // The joint position is scaled by the depth image size, y is flipped with
                        // 1 - y, and both axes are clamped to the last valid pixel. For a
                        // 512-pixel-wide image, x = 0.5 gives 256, and x = 1.0 gives 512, which is
                        // clamped to 511. This keeps later row * width + column lookups within the
                        // image.
                        originalPos = new Vector2(Mathf.Clamp(originalPos.x * kinectManager.GetDepthImageWidth(), 0,
                                (float)(kinectManager.GetDepthImageWidth() - 1)),
                                Mathf.Clamp((1 - originalPos.y) * kinectManager.GetDepthImageHeight(), 0,
                               (float)(kinectManager.GetDepthImageHeight() - 1)));
                        skeletonJoints.Add(originalPos);
                    }
                }
            }

            return skeletonJoints;
        }

        //Find total number of skeleton joints that have been tracked
        int GetTotalTrackedSkeletonJoints(IKinectManager kinectManager, long userID, params int[] jointTypes)
        {
            int counter = 0;

            // Counts each entry of jointTypes, so a joint listed twice counts twice. The count is
            // 0 with no manager, an uninitialized manager or an empty joint list. Unlike the two
            // joint-list builders, this method does not check the user ID.
            if (kinectManager != null && kinectManager.IsInitialized())
            {
                for (int j = 0; j < jointTypes.Count(); j++)
                {
                    if (kinectManager.IsJointTracked(userID, jointTypes[j]))
                        counter++;
                }
            }

            return counter;
        }

        private static BodyMeasurementManager _instance;

        //prefab prep.
        public static BodyMeasurementManager Instance
        {
            get
            {
                // _instance is assigned only in Awake. When it is null or its Unity object has
                // been destroyed, the getter builds a new GameObject carrying this component.
                // Unity runs Awake on that component during construction, which sets _instance
                // before the getter returns it.
                if (!_instance)
                {
                    new GameObject("BodyMeasurementManager", typeof(BodyMeasurementManager));
                }

                return _instance;
            }
        }

        /// <summary>
        /// Scratch texture shared by both public readers. It is created once, at the size of the
        /// body-index render texture, the first time either reader runs, and reused afterwards.
        /// </summary>
        Texture2D tempTexture = null;

        private BodyMeasurement GetBodyMeasurementsByIndex(int userIndex)
        {
            BodyMeasurement bodyMeasurement = new BodyMeasurement();

            // Resolves a tracked-user index to an ID and delegates to GetBodyMeasurements, so it
            // shares that method's cache. An absent manager, no detected user or an ID of 0
            // returns an empty BodyMeasurement that is not cached.
            IKinectManager kinectManager = DorvaRoInterop.Instance.KinectManager;

            if (kinectManager == null || !kinectManager.IsUserDetected())
            {
                return bodyMeasurement;
            }

            long userID = kinectManager.GetUserIdByIndex(userIndex);

            if (userID == 0)
            {
                return bodyMeasurement;
            }

            return GetBodyMeasurements(userID);
        }



        /// <summary>
        /// Returns the body measurements of the user, cached until the next body index frame
        /// </summary>
        public BodyMeasurement GetBodyMeasurements(long userID)
        {
            // A cached result is returned without touching the sensor. Entries live until Update
            // sees a new body-index frame time, so repeated calls within one frame reuse the same
            // measurement.
            if (cachedBodyMeasurement.ContainsKey(userID))
            {
                return cachedBodyMeasurement[userID];
            }

            BodyMeasurement bodyMeasurement = new BodyMeasurement();

            IKinectManager kinectManager = DorvaRoInterop.Instance.KinectManager;

            // These early returns hand back an empty measurement and leave the cache untouched, so
            // a later call in the same frame tries again.
            if (kinectManager == null || !kinectManager.IsInitialized() || !kinectManager.IsUserDetected())
            {
                return bodyMeasurement;
            }

            SensorData sensorData = kinectManager.GetSensorData();
            if (sensorData == null)
            {
                return bodyMeasurement;
            }
            if (tempTexture == null)
            {
                tempTexture = new Texture2D(sensorData.bodyIndexTexture.width, sensorData.bodyIndexTexture.height);
            }
            // ReadPixels copies from whichever render texture is active, so the body-index texture
            // must be made active first. Apply then commits the copied pixels so that the
            // measurement helpers read them from tempTexture.
            RenderTexture.active = sensorData.bodyIndexTexture;
            tempTexture.ReadPixels(new Rect(0, 0, sensorData.bodyIndexTexture.width, sensorData.bodyIndexTexture.height), 0, 0);
            tempTexture.Apply();
            bodyMeasurement = GetAllMeasurements(kinectManager, tempTexture, userID);

            // Restores the default render target, then unloads unreferenced assets and forces a
            // garbage collection on every call that was not served from the cache.
            RenderTexture.active = null;
            Resources.UnloadUnusedAssets();
            GC.Collect();




            // The result is stored even when GetAllMeasurements returned an empty measurement
            // because the joints or the texture failed its checks. An empty result is therefore
            // also reused until the next body-index frame.
            if (!cachedBodyMeasurement.ContainsKey(userID))
            {
                cachedBodyMeasurement.Add(userID, bodyMeasurement);
            }



            return bodyMeasurement;
        }

        /// <summary>
        /// Per-user results keyed by user ID, filled by GetBodyMeasurements and emptied in Update
        /// when the body-index frame changes.
        /// </summary>
        private Dictionary<long, BodyMeasurement> cachedBodyMeasurement = new Dictionary<long, BodyMeasurement>();

        public List<Vector2> GetShoulderEdgePoints(long userID)
        {
            List<Vector2> points = new List<Vector2>();
            // Does the same texture read-back as GetBodyMeasurements but without caching: each
            // call copies the body-index texture again. It returns two colour-space points, or an
            // empty list when the manager, user or sensor data is missing.
            IKinectManager kinectManager = DorvaRoInterop.Instance.KinectManager;
            SensorData sensorData = kinectManager != null ? kinectManager.GetSensorData() : null;

            if (kinectManager == null || !kinectManager.IsInitialized() || !kinectManager.IsUserDetected() || sensorData == null)
            {
                return points;
            }
            if (tempTexture == null)
            {
                tempTexture = new Texture2D(sensorData.bodyIndexTexture.width, sensorData.bodyIndexTexture.height);
            }
            RenderTexture.active = sensorData.bodyIndexTexture;
            tempTexture.ReadPixels(new Rect(0, 0, sensorData.bodyIndexTexture.width, sensorData.bodyIndexTexture.height), 0, 0);
            tempTexture.Apply();
            // The private overload does the edge search. Afterwards the render target is reset and
            // memory is released, as in GetBodyMeasurements.
            points = GetShoulderEdgePoints(kinectManager, tempTexture, userID);

            RenderTexture.active = null;
            Resources.UnloadUnusedAssets();
            GC.Collect();

            return points;
        }


        /// <summary>
        /// Expects a full joint list indexed by JointType. Returns the longer leg and reports
        /// through isLeftLeg which side it came from; a tie picks the left leg. If the list is not
        /// valid, it returns 0 and leaves isLeftLeg as the caller set it.
        /// </summary>
        float GetLegLength(List<Vector3> spaceJoints, ref bool isLeftLeg)
        {
            float legLength = 0;
            // Each leg length is the sum of its three segments.
            if (Measurement.IsValid(spaceJoints))
            {
                float leftThighLength = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.HipLeft], spaceJoints[(int)KinectInterop.JointType.KneeLeft]);
                float leftCalfLength = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.KneeLeft], spaceJoints[(int)KinectInterop.JointType.AnkleLeft]);
                float leftFootLength = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.AnkleLeft], spaceJoints[(int)KinectInterop.JointType.FootLeft]);
                float leftLegLength = leftThighLength + leftCalfLength + leftFootLength;

                float rightThighLength = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.HipRight], spaceJoints[(int)KinectInterop.JointType.KneeRight]);
                float rightCalfLength = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.KneeRight], spaceJoints[(int)KinectInterop.JointType.AnkleRight]);
                float rightFootLength = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.AnkleRight], spaceJoints[(int)KinectInterop.JointType.FootRight]);
                float rightLegLength = rightThighLength + rightCalfLength + rightFootLength;
                // For example, left 0.42 + 0.40 + 0.08 = 0.90 and right 0.41 + 0.40 + 0.08 = 0.89
                // give a leg length of 0.90 with isLeftLeg true.
                legLength = leftLegLength >= rightLegLength ? leftLegLength : rightLegLength;
                isLeftLeg = leftLegLength >= rightLegLength;
            }
            return legLength;
        }

        /// <summary>
        /// Builds the 25 measurements in MeasurementType order and, alongside them, one list of
        /// depth-map points per measurement. Both joint lists must be complete, because every joint
        /// is read by its JointType index. If any check fails, the returned measurement is empty
        /// and the two point lists keep their previous contents.
        /// </summary>
        BodyMeasurement GetAllMeasurements(IKinectManager kinectManager, Texture2D bodyTexture, long userID)
        {
            BodyMeasurement measurement = new BodyMeasurement();

            List<Vector2> jointMap = GetSkeletonJointsDepthMap(kinectManager, userID);
            List<Vector3> spaceJoints = GetSkeletonJointsSpaceMap(kinectManager, userID);

            if (Measurement.IsValid(bodyTexture) && Measurement.IsValid(jointMap) && Measurement.IsValid(spaceJoints) && jointMap.Count == (int)KinectInterop.JointType.Count && spaceJoints.Count == (int)KinectInterop.JointType.Count)
            {
                // The raw depth map is read once here and used only at the end, to look up the
                // depth under each recorded point for colour-space mapping.
                ushort[] rawDepth = kinectManager.GetRawDepthMap();

                // The points list is cleared so that entry i lines up with measurement i. Every
                // helper call reuses leftEdgePoint and rightEdgePoint as outputs, so each pair
                // must be copied into the list straight after the call that set it.
                DepthSpaceMeasurementPoints.Clear();
                Vector2 leftEdgePoint = Vector2.zero;
                Vector2 rightEdgePoint = Vector2.zero;
                //head width
                measurement.Add(Measurement.GetStartPointOrthogonalForegroundWidth(bodyTexture, jointMap[(int)KinectInterop.JointType.Head], jointMap[(int)KinectInterop.JointType.Neck], spaceJoints[(int)KinectInterop.JointType.Head], spaceJoints[(int)KinectInterop.JointType.Neck],
                                                ref leftEdgePoint, ref rightEdgePoint));
                // Entry 0 of the points list, matching HeadWidth.
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                //neck width
                Vector3 neckCenterPoint = Vector3.zero;
                float neckWidth = 0;
                // This helper returns its width and a centre point through ref arguments rather
                // than a return value. For the neck, only the width is used.
                Measurement.GetOrthogonalForegroundWidthAndCenterBetweenPoints(true, ref neckCenterPoint, ref neckWidth, bodyTexture, jointMap[(int)KinectInterop.JointType.Head], jointMap[(int)KinectInterop.JointType.SpineShoulder],
                                                                              spaceJoints[(int)KinectInterop.JointType.Head], spaceJoints[(int)KinectInterop.JointType.SpineShoulder],
                                                                              ref leftEdgePoint, ref rightEdgePoint);
                measurement.Add(neckWidth);
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                //left arm width
                Vector2 leftArmCenterDepth = Measurement.GetCenterBetweenPoints(jointMap[(int)KinectInterop.JointType.ShoulderLeft], jointMap[(int)KinectInterop.JointType.ElbowLeft]);
                // The upper-arm width is measured at the midpoint between shoulder and elbow, in
                // both depth-map and space coordinates. It is kept in a local because the shoulder
                // width below reuses it.
                Vector3 leftArmCenterSpace = Measurement.GetCenterBetweenPoints(spaceJoints[(int)KinectInterop.JointType.ShoulderLeft], spaceJoints[(int)KinectInterop.JointType.ElbowLeft]);

                var leftArmWidth = Measurement.GetCenterOrthogonalForegroundWidth(bodyTexture, leftArmCenterDepth, jointMap[(int)KinectInterop.JointType.ElbowLeft], leftArmCenterSpace, spaceJoints[(int)KinectInterop.JointType.ElbowLeft], ref leftEdgePoint, ref rightEdgePoint);
                measurement.Add(leftArmWidth);
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });
                //left forearm width
                measurement.Add(Measurement.GetCenterOrthogonalForegroundWidth(bodyTexture, jointMap[(int)KinectInterop.JointType.ElbowLeft], jointMap[(int)KinectInterop.JointType.WristLeft], spaceJoints[(int)KinectInterop.JointType.ElbowLeft], spaceJoints[(int)KinectInterop.JointType.WristLeft], ref leftEdgePoint, ref rightEdgePoint));
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                //right arm width
                Vector2 rightArmCenterDepth = Measurement.GetCenterBetweenPoints(jointMap[(int)KinectInterop.JointType.ShoulderRight], jointMap[(int)KinectInterop.JointType.ElbowRight]);
                Vector3 rightArmCenterSpace = Measurement.GetCenterBetweenPoints(spaceJoints[(int)KinectInterop.JointType.ShoulderRight], spaceJoints[(int)KinectInterop.JointType.ElbowRight]);

                var rightArmWidth = Measurement.GetCenterOrthogonalForegroundWidth(bodyTexture, rightArmCenterDepth, jointMap[(int)KinectInterop.JointType.ElbowRight], rightArmCenterSpace,
                                                                   spaceJoints[(int)KinectInterop.JointType.ElbowRight], ref leftEdgePoint, ref rightEdgePoint);
                measurement.Add(rightArmWidth);
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });
                //right forearm width
                measurement.Add(Measurement.GetCenterOrthogonalForegroundWidth(bodyTexture, jointMap[(int)KinectInterop.JointType.ElbowRight], jointMap[(int)KinectInterop.JointType.WristRight], spaceJoints[(int)KinectInterop.JointType.ElbowRight], spaceJoints[(int)KinectInterop.JointType.WristRight], ref leftEdgePoint, ref rightEdgePoint));
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                //shoulder width
                float shoulderDistance = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.ShoulderRight], spaceJoints[(int)KinectInterop.JointType.ShoulderLeft]);
                // Shoulder width is the joint-to-joint shoulder distance plus the mean of the two
                // upper-arm widths, for example 0.36 + (0.10 + 0.12) / 2 = 0.47. The silhouette
                // call that follows only supplies the edge points recorded for this measurement;
                // its width result is not added.
                measurement.Add(shoulderDistance + (leftArmWidth + rightArmWidth) / 2f);
                Measurement.GetExtendedForegroundWidthFromBothPoints(bodyTexture, jointMap[(int)KinectInterop.JointType.ShoulderLeft],
                                     jointMap[(int)KinectInterop.JointType.ShoulderRight], spaceJoints[(int)KinectInterop.JointType.ShoulderLeft],
                                     spaceJoints[(int)KinectInterop.JointType.ShoulderRight], ref leftEdgePoint, ref rightEdgePoint);
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                //mid torso width
                measurement.Add(Measurement.GetStartPointOrthogonalForegroundWidth(bodyTexture, jointMap[(int)KinectInterop.JointType.SpineMid], jointMap[(int)KinectInterop.JointType.SpineBase], spaceJoints[(int)KinectInterop.JointType.SpineMid],
                            spaceJoints[(int)KinectInterop.JointType.SpineBase], ref leftEdgePoint, ref rightEdgePoint));
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                //stomach width
                Vector3 stomachCenterPoint = Vector3.zero;
                float stomachWidth = 0;
                // Same helper as for the neck, but with false as the first argument and the
                // spine-mid to spine-base segment. Only the width is kept.
                Measurement.GetOrthogonalForegroundWidthAndCenterBetweenPoints(false, ref stomachCenterPoint, ref stomachWidth, bodyTexture, jointMap[(int)KinectInterop.JointType.SpineMid], jointMap[(int)KinectInterop.JointType.SpineBase],
                                                                              spaceJoints[(int)KinectInterop.JointType.SpineMid], spaceJoints[(int)KinectInterop.JointType.SpineBase],
                                                                              ref leftEdgePoint, ref rightEdgePoint);
                measurement.Add(stomachWidth);
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                //waist width
                Vector3 waistPoint = Vector3.zero;
                float waistPointWidth = 0;
                // The waist search spans spine-shoulder to spine-base. waistPoint, the space point
                // it reports, later splits the torso into upper and lower lengths, so this call
                // must run before those lengths are computed.
                Measurement.GetOrthogonalForegroundWidthAndCenterBetweenPoints(true, ref waistPoint, ref waistPointWidth, bodyTexture, jointMap[(int)KinectInterop.JointType.SpineShoulder], jointMap[(int)KinectInterop.JointType.SpineBase], spaceJoints[(int)KinectInterop.JointType.SpineShoulder],
                                                        spaceJoints[(int)KinectInterop.JointType.SpineBase], ref leftEdgePoint, ref rightEdgePoint);
                measurement.Add(waistPointWidth);
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                //hip width
                measurement.Add(Measurement.GetExtendedForegroundWidthFromBothPoints(bodyTexture, jointMap[(int)KinectInterop.JointType.HipRight],
                                                                                     jointMap[(int)KinectInterop.JointType.HipLeft], spaceJoints[(int)KinectInterop.JointType.HipRight],
                                                spaceJoints[(int)KinectInterop.JointType.HipLeft], ref leftEdgePoint, ref rightEdgePoint));
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                //rise width
                measurement.Add(Measurement.GetExtraForegroundWidthFromEndPoint(bodyTexture, jointMap[(int)KinectInterop.JointType.SpineMid], jointMap[(int)KinectInterop.JointType.SpineBase], spaceJoints[(int)KinectInterop.JointType.SpineMid],
                    spaceJoints[(int)KinectInterop.JointType.SpineBase], ref leftEdgePoint, ref rightEdgePoint));
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                // From here the leg measurements alternate width then length for left thigh, left
                // calf, right thigh and right calf, filling MeasurementType indices 12 to 19. Each
                // length is the straight space distance between the two joints, and those two
                // joints are recorded as its points.
                measurement.Add(Measurement.GetCenterOrthogonalForegroundWidth(bodyTexture, jointMap[(int)KinectInterop.JointType.HipLeft], jointMap[(int)KinectInterop.JointType.KneeLeft], spaceJoints[(int)KinectInterop.JointType.HipLeft],
                           spaceJoints[(int)KinectInterop.JointType.KneeLeft], ref leftEdgePoint, ref rightEdgePoint));
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });
                measurement.Add(Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.HipLeft], spaceJoints[(int)KinectInterop.JointType.KneeLeft]));
                leftEdgePoint = jointMap[(int)KinectInterop.JointType.HipLeft];
                rightEdgePoint = jointMap[(int)KinectInterop.JointType.KneeLeft];
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });
                measurement.Add(Measurement.GetCenterOrthogonalForegroundWidth(bodyTexture, jointMap[(int)KinectInterop.JointType.KneeLeft],
                                    jointMap[(int)KinectInterop.JointType.AnkleLeft], spaceJoints[(int)KinectInterop.JointType.KneeLeft],
                                    spaceJoints[(int)KinectInterop.JointType.AnkleLeft], ref leftEdgePoint, ref rightEdgePoint));
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                measurement.Add(Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.KneeLeft], spaceJoints[(int)KinectInterop.JointType.AnkleLeft]));
                leftEdgePoint = jointMap[(int)KinectInterop.JointType.KneeLeft];
                rightEdgePoint = jointMap[(int)KinectInterop.JointType.AnkleLeft];
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });
                measurement.Add(Measurement.GetCenterOrthogonalForegroundWidth(bodyTexture, jointMap[(int)KinectInterop.JointType.HipRight],
                                    jointMap[(int)KinectInterop.JointType.KneeRight], spaceJoints[(int)KinectInterop.JointType.HipRight], spaceJoints[(int)KinectInterop.JointType.KneeRight],
                                    ref leftEdgePoint, ref rightEdgePoint));
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                measurement.Add(Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.HipRight], spaceJoints[(int)KinectInterop.JointType.KneeRight]));
                leftEdgePoint = jointMap[(int)KinectInterop.JointType.HipRight];
                rightEdgePoint = jointMap[(int)KinectInterop.JointType.KneeRight];
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });
                measurement.Add(Measurement.GetCenterOrthogonalForegroundWidth(bodyTexture, jointMap[(int)KinectInterop.JointType.KneeRight],
                                    jointMap[(int)KinectInterop.JointType.AnkleRight], spaceJoints[(int)KinectInterop.JointType.KneeRight],
                                    spaceJoints[(int)KinectInterop.JointType.AnkleRight], ref leftEdgePoint, ref rightEdgePoint));
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });
                measurement.Add(Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.KneeRight], spaceJoints[(int)KinectInterop.JointType.AnkleRight]));
                leftEdgePoint = jointMap[(int)KinectInterop.JointType.KneeRight];
                rightEdgePoint = jointMap[(int)KinectInterop.JointType.AnkleRight];
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { leftEdgePoint, rightEdgePoint });

                Vector2 headEdgePoint = Vector2.zero;
                // The value of this neck-to-head call is stored as headWidth and used only as the
                // first term of body height. Its head-side edge goes to headEdgePoint, while the
                // other edge overwrites leftEdgePoint, which is not read again.
                var headWidth = Measurement.GetExtraForegroundWidthFromEndPoint(bodyTexture, jointMap[(int)KinectInterop.JointType.Neck], jointMap[(int)KinectInterop.JointType.Head], spaceJoints[(int)KinectInterop.JointType.Neck],
                   spaceJoints[(int)KinectInterop.JointType.Head], ref leftEdgePoint, ref headEdgePoint);
                var headNeckHeight = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.Head], spaceJoints[(int)KinectInterop.JointType.Neck]);
                var neckToSpineShoulderHeight = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.Neck], spaceJoints[(int)KinectInterop.JointType.SpineShoulder]);
                // Both waist distances are measured to waistPoint rather than to a joint. They
                // supply the upper torso length and the lower torso length below.
                var spineShoulderToWaistHeight = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.SpineShoulder], waistPoint);
                var spineShoulderToSpineMidHeight = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.SpineShoulder], spaceJoints[(int)KinectInterop.JointType.SpineMid]);
                var spineMidToSpineBaseHeight = Vector3.Distance(spaceJoints[(int)KinectInterop.JointType.SpineMid], spaceJoints[(int)KinectInterop.JointType.SpineBase]);
                var waistToSpineBaseHeight = Vector3.Distance(waistPoint, spaceJoints[(int)KinectInterop.JointType.SpineBase]);

                // The drawn waist marker is the depth-map midpoint of spine-shoulder and
                // spine-base, not a projection of waistPoint. For example, (250, 120) and (250,
                // 220) give (250, 170).
                Vector2 waistCenterDepth = (jointMap[(int)KinectInterop.JointType.SpineShoulder] + jointMap[(int)KinectInterop.JointType.SpineBase]) / 2f;

                measurement.Add(neckToSpineShoulderHeight + spineShoulderToWaistHeight);//upper torso length
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { jointMap[(int)KinectInterop.JointType.Neck], jointMap[(int)KinectInterop.JointType.SpineShoulder], waistCenterDepth });
                measurement.Add(waistToSpineBaseHeight);//lower torso length
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { waistCenterDepth, jointMap[(int)KinectInterop.JointType.SpineBase] });
                // Body length follows the spine joints neck, spine-shoulder, spine-mid and
                // spine-base. MeasureBodyRatios and MeasureBodyProportion divide by it.
                measurement.Add(neckToSpineShoulderHeight + spineShoulderToSpineMidHeight + spineMidToSpineBaseHeight);//body length
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { jointMap[(int)KinectInterop.JointType.Neck], jointMap[(int)KinectInterop.JointType.SpineShoulder],
                jointMap[(int)KinectInterop.JointType.SpineMid], jointMap[(int)KinectInterop.JointType.SpineBase]});
                // isLeftLeg starts true. If GetLegLength cannot measure, the left leg's joints are
                // still recorded while the length is 0.
                bool isLeftLeg = true;
                var legLength = GetLegLength(spaceJoints, ref isLeftLeg);
                measurement.Add(legLength);
                List<Vector2> legMeasurementPoints = new List<Vector2>();
                if (isLeftLeg)
                {
                    legMeasurementPoints.Add(jointMap[(int)KinectInterop.JointType.HipLeft]);
                    legMeasurementPoints.Add(jointMap[(int)KinectInterop.JointType.KneeLeft]);
                    legMeasurementPoints.Add(jointMap[(int)KinectInterop.JointType.AnkleLeft]);
                    legMeasurementPoints.Add(jointMap[(int)KinectInterop.JointType.FootLeft]);
                }
                else
                {
                    legMeasurementPoints.Add(jointMap[(int)KinectInterop.JointType.HipRight]);
                    legMeasurementPoints.Add(jointMap[(int)KinectInterop.JointType.KneeRight]);
                    legMeasurementPoints.Add(jointMap[(int)KinectInterop.JointType.AnkleRight]);
                    legMeasurementPoints.Add(jointMap[(int)KinectInterop.JointType.FootRight]);
                }
                DepthSpaceMeasurementPoints.Add(legMeasurementPoints);
                // Body height sums the head term, head-to-neck, the three spine segments and the
                // chosen leg, for example 0.10 + 0.20 + 0.08 + 0.25 + 0.25 + 0.90 = 1.78.
                measurement.Add(headWidth + headNeckHeight + neckToSpineShoulderHeight + spineShoulderToSpineMidHeight + spineMidToSpineBaseHeight + legLength);//body height
                // The first point is the head edge shifted one pixel in depth-map y, followed by
                // the five spine and head joints. The next line appends the chosen leg's four
                // joints to this same list, giving ten points.
                DepthSpaceMeasurementPoints.Add(new List<Vector2> { new Vector2(headEdgePoint.x, headEdgePoint.y + 1f), jointMap[(int)KinectInterop.JointType.Head], jointMap[(int)KinectInterop.JointType.Neck], jointMap[(int)KinectInterop.JointType.SpineShoulder],
                jointMap[(int)KinectInterop.JointType.SpineMid], jointMap[(int)KinectInterop.JointType.SpineBase] });
                DepthSpaceMeasurementPoints.LastOrDefault().AddRange(legMeasurementPoints);

                ColorSpaceMeasurementPoints.Clear();
                // Each recorded depth point is truncated to integer pixel coordinates to read its
                // raw depth at row * width + column, then mapped to colour coordinates.
                // ColorSpaceMeasurementPoints therefore mirrors the depth list entry for entry and
                // point for point.
                for (int i = 0; i < DepthSpaceMeasurementPoints.Count; i++)
                {
                    ColorSpaceMeasurementPoints.Add(new List<Vector2>());
                    for (int j = 0; j < DepthSpaceMeasurementPoints[i].Count; j++)
                    {
                        var depthValue = rawDepth[(int)(DepthSpaceMeasurementPoints[i][j].y) * kinectManager.GetDepthImageWidth() + (int)DepthSpaceMeasurementPoints[i][j].x];
                        var projectedColorPoint = kinectManager.MapDepthPointToColorCoords(DepthSpaceMeasurementPoints[i][j], depthValue);
                        ColorSpaceMeasurementPoints[i].Add(projectedColorPoint);
                    }
                }

            }
            return measurement;
        }
        /// <summary>
        /// Maps a space point to depth coordinates and flips y within the image height. For
        /// example, y = 10 in a 424-row image becomes 424 - 10 - 1 = 413.
        /// </summary>
        Vector2 GetDepthCoord(IKinectManager kinectManager, Vector3 spacePoint)
        {
            var result = kinectManager.MapSpacePointToDepthCoords(spacePoint);
            result.y = kinectManager.GetDepthImageHeight() - result.y - 1;
            return result;
        }
        List<Vector2> GetShoulderEdgePoints(IKinectManager kinectManager, Texture2D bodyTexture, long userID)
        {
            List<Vector2> edgeColorPoints = new List<Vector2>();
            // Uses only the depth-map joints, so every joint must be tracked, but no space joints
            // are needed.
            List<Vector2> jointMap = GetSkeletonJointsDepthMap(kinectManager, userID);

            if (Measurement.IsValid(bodyTexture) && Measurement.IsValid(jointMap) && jointMap.Count == (int)KinectInterop.JointType.Count)
            {
                ushort[] rawDepth = kinectManager.GetRawDepthMap();
                // Each shoulder edge is searched for along a line through the shoulder joint parallel
                // to the spine.
                float grad = Measurement.GetGradient(jointMap[(int)KinectInterop.JointType.SpineMid], jointMap[(int)KinectInterop.JointType.SpineShoulder]);
                float yIntercept = Measurement.GetYIntercept(jointMap[(int)KinectInterop.JointType.ShoulderLeft], grad);
                var leftEdge = Measurement.FindTopForegroundEdgePoint(bodyTexture, jointMap[(int)KinectInterop.JointType.ShoulderLeft], grad, yIntercept);
                // The depth is read under the edge pixel the search returned, using truncated
                // integer coordinates, and that depth drives the colour-space projection.
                var leftEdgeDepth = rawDepth[(int)(leftEdge.y) * kinectManager.GetDepthImageWidth() + (int)leftEdge.x];
                var newLeftEdgePos = kinectManager.MapDepthPointToColorCoords(leftEdge, leftEdgeDepth);
                // The list holds colour-space coordinates: left shoulder edge first, then right. It
                // is empty when the joints or the texture are not valid.
                edgeColorPoints.Add(newLeftEdgePos);

                // The right shoulder reuses the same spine gradient with only a new intercept, so
                // both search lines are parallel.
                yIntercept = Measurement.GetYIntercept(jointMap[(int)KinectInterop.JointType.ShoulderRight], grad);
                var rightEdge = Measurement.FindTopForegroundEdgePoint(bodyTexture, jointMap[(int)KinectInterop.JointType.ShoulderRight], grad, yIntercept);

                var rightEdgeDepth = rawDepth[(int)(rightEdge.y) * kinectManager.GetDepthImageWidth() + (int)rightEdge.x];
                var newRightEdgePos = kinectManager.MapDepthPointToColorCoords(rightEdge, rightEdgeDepth);

                edgeColorPoints.Add(newRightEdgePos);
            }
            return edgeColorPoints;
        }

        /// <summary>
        /// Returns true only for a list of exactly TotalBodyMeasurements values with none exactly
        /// 0. Null, short or long lists return false, while tiny nonzero values pass.
        /// </summary>
        public bool CheckAllNonZeroMeasurements(List<float> bodyMeasurements)
        {
            if (bodyMeasurements == null || bodyMeasurements.Count != Constants.TotalBodyMeasurements)
            {
                return false;
            }
            return !bodyMeasurements.Any(delegate (float b)
            {
                return b == 0;
            });
        }

        public List<float> MeasureBodyRatios(List<float> bodyMeasurements)
        {
            // Returns the three ratios in RatioType order, each divided by BodyLength, or null for
            // a null or wrong-length list. With a BodyLength of 0, float division yields infinity
            // or NaN instead of throwing.
            List<float> ratios = null;
            if (bodyMeasurements != null && bodyMeasurements.Count == Constants.TotalBodyMeasurements)
            {
                ratios = new List<float>();
                // For example, a shoulder width of 0.47 over a body length of 0.58 gives about
                // 0.81.
                ratios.Add(bodyMeasurements[(int)MeasurementType.ShoulderWidth] / bodyMeasurements[(int)MeasurementType.BodyLength]);
                ratios.Add(bodyMeasurements[(int)MeasurementType.MidTorsoWidth] / bodyMeasurements[(int)MeasurementType.BodyLength]);
                ratios.Add(bodyMeasurements[(int)MeasurementType.HipWidth] / bodyMeasurements[(int)MeasurementType.BodyLength]);
            }
            return ratios;
        }

        /// <summary>
        /// Names the positions in the list returned by MeasureBodyRatios, so the two must stay in
        /// the same order.
        /// </summary>
        public enum RatioType
        {
            ShoulderWidthToBodyLength,
            MidTorsoWidthToBodyLength,
            HipWidthToBodyLength,
        }

        /// <summary>
        /// Values index BodyProportionLabel, which lists the same ten cases in the same order.
        /// MeasureBodyProportion returns them as int.
        /// </summary>
        public enum BodyProportion
        {
            BalancedWaistBalancedLegs,
            LowWaistBalancedLegs,
            HighWaistBalancedLegs,
            BalancedWaistShortLegs,
            LowWaistShortLegs,
            HighWaistShortLegs,
            BalancedWaistLongLegs,
            LowWaistLongLegs,
            HighWaistLongLegs,
            Invalid
        }

        public static readonly string[] BodyProportionLabel = new string[]{"Balanced waist, balanced legs", "Low waisted, balanced legs",
                                                                 "High waisted, balanced legs", "Balanced waist, short legs",
                                                                 "Low waisted, short legs", "High waisted, short legs",
                                                                 "Balanced waist, long legs", "Low waisted, long legs",
                                                                 "High waisted, long legs", "Invalid"};
        public int MeasureBodyProportion(List<float> bodyMeasurements)
        {
            int bodyProportion = (int)BodyProportion.Invalid;

            if (bodyMeasurements != null && bodyMeasurements.Count == Constants.TotalBodyMeasurements)
            {
                float upperTorsoLength = bodyMeasurements[(int)MeasurementType.UpperTorsoLength];
                float lowerTorsoLength = bodyMeasurements[(int)MeasurementType.LowerTorsoLength];
                float bodyLength = bodyMeasurements[(int)MeasurementType.BodyLength];
                float legLength = bodyMeasurements[(int)MeasurementType.LegsLength];
                // The leg test compares body length to leg length, and the waist test compares
                // upper torso to lower torso, each against the band 0.95 to 1.05. The comparisons
                // are strict, so a ratio of exactly 0.95 or 1.05 counts as balanced. Example: body
                // 0.60 and legs 0.80 give 0.75, so long legs; upper 0.30 and lower 0.25 give 1.2,
                // so low waist; the result is LowWaistLongLegs. A NaN ratio fails both comparisons
                // and lands in a balanced branch.
                float lowerBoundRisetoLegRatio = 1f - Constants.RatioTolerance;
                float upperBoundRisetoLegRatio = 1 + Constants.RatioTolerance;
                if (bodyLength / legLength < lowerBoundRisetoLegRatio)
                {//long legs
                    if (upperTorsoLength / lowerTorsoLength < lowerBoundRisetoLegRatio)//high waist
                    {
                        bodyProportion = (int)BodyProportion.HighWaistLongLegs;
                    }
                    else if (upperTorsoLength / lowerTorsoLength > upperBoundRisetoLegRatio)//low waist
                    {
                        bodyProportion = (int)BodyProportion.LowWaistLongLegs;
                    }
                    else
                    {
                        bodyProportion = (int)BodyProportion.BalancedWaistLongLegs;
                    }
                }
                else if (bodyLength / legLength > upperBoundRisetoLegRatio)//short legs
                {
                    if (upperTorsoLength / lowerTorsoLength < lowerBoundRisetoLegRatio)//high waist
                    {
                        bodyProportion = (int)BodyProportion.HighWaistShortLegs;
                    }
                    else if (upperTorsoLength / lowerTorsoLength > upperBoundRisetoLegRatio)//low waist
                    {
                        bodyProportion = (int)BodyProportion.LowWaistShortLegs;
                    }
                    else
                    {
                        bodyProportion = (int)BodyProportion.BalancedWaistShortLegs;
                    }
                }
                else
                {
                    if (upperTorsoLength / lowerTorsoLength < lowerBoundRisetoLegRatio)//high waist
                    {
                        bodyProportion = (int)BodyProportion.HighWaistBalancedLegs;
                    }
                    else if (upperTorsoLength / lowerTorsoLength > upperBoundRisetoLegRatio)//low waist
                    {
                        bodyProportion = (int)BodyProportion.LowWaistBalancedLegs;
                    }
                    else
                    {
                        bodyProportion = (int)BodyProportion.BalancedWaistBalancedLegs;
                    }
                }
            }
            return bodyProportion;
        }

        /// <summary>
        /// Indexed by BodyShape values; the eleven labels follow the enum order, with Invalid last.
        /// </summary>
        public static readonly string[] BodyShapeLabel = new string[]{"Bottom hourglass","Top hourglass","Neat hourglass","Diamond",
                                                             "Spoon","Pear","Inverted triangle","Lean column",
                                                             "Oval","Rectangle","Invalid"};
        public int MeasureBodyShape(List<float> bodyMeasurements)
        {
            //http://www.aimovement.in/blog/five-body-shapes-explained/
            int bodyShape = (int)BodyShape.Invalid;
            // Returns a BodyShape value as int, or Invalid for a null or wrong-length list. The
            // widths are compared only as ratios, so only their relative sizes matter.
            if (bodyMeasurements != null && bodyMeasurements.Count == Constants.TotalBodyMeasurements)
            {
                float shoulderMeasurement = bodyMeasurements[(int)MeasurementType.ShoulderWidth];
                float stomachWidth = bodyMeasurements[(int)MeasurementType.StomachWidth];
                float waistMeasurement = bodyMeasurements[(int)MeasurementType.WaistWidth];
                float hipMeasurement = bodyMeasurements[(int)MeasurementType.HipWidth];
                float lowerBoundTolerance = 1f - Constants.RatioTolerance;
                float upperBoundTolerance = 1f + Constants.RatioTolerance;

                float compareToValue = Constants.MinimumWaistRatio;//min waist ratio

                // The hourglass cases need both waist ratios at or below MinimumWaistRatio.
                // Example: shoulders 0.45, hips 0.40 and waist 0.30 give 0.67 and 0.75, so both
                // qualify; shoulder/hip is then 1.125, above 1.05, so the result is TopHourglass.
                if (waistMeasurement / shoulderMeasurement <= compareToValue && waistMeasurement / hipMeasurement <= compareToValue)
                {//narrow waist: hourglass shapes

                    if (shoulderMeasurement / hipMeasurement < lowerBoundTolerance)
                    {
                        bodyShape = (int)BodyShape.BottomHourglass;
                    }
                    else if (shoulderMeasurement / hipMeasurement > upperBoundTolerance)
                    {
                        bodyShape = (int)BodyShape.TopHourglass;
                    }
                    else
                    {
                        bodyShape = (int)BodyShape.NeatHourglass;
                    }
                }

                else
                {
                    // Without a narrow waist, shoulder/hip picks the branch. Below 0.95, stomach
                    // against hips is tested before shoulders against stomach, so Diamond wins
                    // over Spoon when both hold. Example: shoulders 0.36, hips 0.40, waist 0.34
                    // and stomach 0.30. Waist/shoulder is 0.94, so the waist is not narrow, and
                    // shoulder/hip is 0.9. Stomach/hip 0.75 is not above 0.95, but
                    // shoulder/stomach 1.2 is above 1.05, so the result is Spoon.
                    if (shoulderMeasurement / hipMeasurement < lowerBoundTolerance)
                    {//more hips than shoulder
                        if (stomachWidth / hipMeasurement > lowerBoundTolerance)
                        {
                            bodyShape = (int)BodyShape.Diamond;
                        }
                        else if (shoulderMeasurement / stomachWidth > upperBoundTolerance)
                        {
                            bodyShape = (int)BodyShape.Spoon;
                        }
                        else
                        {
                            bodyShape = (int)BodyShape.Pear;
                        }
                    }
                    else if (shoulderMeasurement / hipMeasurement > upperBoundTolerance)
                    {//more shoulder than hips
                        bodyShape = (int)BodyShape.InvertedTriangle;
                    }
                    else
                    {//same proportions shoulder and hip
                        // When shoulders and hips are equal within the band, stomach/hip below
                        // 0.95 gives LeanColumn, above 1.05 gives Oval, and within the band gives
                        // Rectangle.
                        if (stomachWidth / hipMeasurement < lowerBoundTolerance)
                        {
                            bodyShape = (int)BodyShape.LeanColumn;
                        }
                        else if (stomachWidth / hipMeasurement > upperBoundTolerance)
                        {
                            bodyShape = (int)BodyShape.Oval;
                        }
                        else
                        {
                            bodyShape = (int)BodyShape.Rectangle;
                        }
                    }
                }
            }

            return bodyShape;

        }

        /// <summary>
        /// Int values returned by MeasureBodyShape and used to index BodyShapeLabel; reordering one
        /// requires reordering the other.
        /// </summary>
        public enum BodyShape
        {
            BottomHourglass,
            TopHourglass,
            NeatHourglass,
            Diamond,
            Spoon,
            Pear,
            InvertedTriangle,
            LeanColumn,
            Oval,
            Rectangle,
            Invalid
        }

        /// <summary>
        /// Indices into the list GetAllMeasurements builds. Its Add calls and the entries of
        /// DepthSpaceMeasurementPoints follow this order, 25 values ending with BodyHeight, and the
        /// classifiers read values by these indices.
        /// </summary>
        public enum MeasurementType
        {
            HeadWidth,
            NeckWidth,
            LeftArmWidth,
            LeftForearmWidth,
            RightArmWidth,
            RightForearmWidth,
            ShoulderWidth,
            MidTorsoWidth,
            StomachWidth,
            WaistWidth,
            HipWidth,
            RiseWidth,
            LeftThighWidth,
            LeftThighLength,
            LeftCalfWidth,
            LeftCalfLength,
            RightThighWidth,
            RightThighLength,
            RightCalfWidth,
            WightCalfLength,
            UpperTorsoLength,
            LowerTorsoLength,
            BodyLength,
            LegsLength,
            BodyHeight

        }
        /// <summary>
        /// The body-index frame time seen by the previous Update; a change triggers clearing of the
        /// cache.
        /// </summary>
        long lastBodyIndexFrameTime = 0;
        /// <summary>
        /// Publishes this component as the singleton; a later Awake on another instance replaces
        /// it.
        /// </summary>
        private void Awake()
        {
            _instance = this;
        }

        void Start()
        {
        }

        void Update()
        {
            // A missing manager or missing sensor data reads as time 0, so losing the sensor after
            // frames were seen also counts as a change and empties the cache.
            long currentBodyIndexFrameTime = DorvaRoInterop.Instance.KinectManager?.GetSensorData()?.lastBodyIndexFrameTime ?? 0;
            if (lastBodyIndexFrameTime != currentBodyIndexFrameTime)
            {
                lastBodyIndexFrameTime = currentBodyIndexFrameTime;
                cachedBodyMeasurement.Clear();
            }
        }

        /// <summary>
        /// Generates a histogram from the sample data points provided.
        /// </summary>
        /// <param name="values">A list of data points to generate the histogram from</param>
        /// <returns>X value of the mode</returns>
        public float GenerateHistogramAndGetMode(List<float> values, float stepSize)
        {
            List<int> freqValues = null;
            float mode = 0;
            // Returns 0 for null or empty input or a non-positive step. Values are scaled by 100
            // before binning, and the returned mode stays in that scale.
            if (values != null && values.Count > 0 && stepSize > 0)
            {
                // min is the smallest value times 100, rounded down; for example, 0.5 gives 50.
                int min = Mathf.FloorToInt(values.Min() * 100);
                // max is the highest bin index: the scaled range divided by stepSize, rounded up,
                // and the list gets max + 1 bins. When the scaled range is empty, for example when
                // every value is 0.5, max is 0 and the mode stays 0.
                int max = Mathf.CeilToInt((Mathf.CeilToInt(values.Max() * 100) - min) / stepSize);
                if (max > 0)
                {

                    freqValues = new List<int>(new int[max + 1]);
                    for (int i = 0; i < values.Count; i++)
                    {
                        // Each value goes to bin ceil((v * 100 - min) / stepSize). With step 0.5
                        // and values 0.5, 0.75 and 0.75: min = 50 and max = ceil(25 / 0.5) = 50,
                        // giving 51 bins. 0.5 lands in bin 0, and both 0.75 values land in bin 50.
                        int index = Mathf.CeilToInt((values[i] * 100 - min) / stepSize);
                        freqValues[index]++;
                    }
                    // IndexOf returns the first bin holding the highest count, so ties go to the
                    // lowest bin. In the example, bin 50 wins and the mode is 50 + 50 * 0.5 = 75,
                    // that is 0.75 times 100.
                    int binNumber = freqValues.IndexOf(freqValues.Max());
                    mode = min + binNumber * stepSize;
                }
            }
            return mode;
        }
    }
}
