/*
 * Checks face-driven features against a recorded Kinect frame. It covers
 * FaceExpressionRecognizer's smile, surprise, glasses and no-user cases, a smile detector's hold
 * time, and DlibFaceTrackingManager's landmarks and mesh. FaceRig builds a KinectRig with a
 * FacetrackingManager, attaches a face to its one body and saves the frame, then creates a
 * DorvaRoInterop holding the rig's managers. Each later change to the frame is followed by
 * rig.Save, which also runs one frame, so the code under test sees it.
 */
using System.Linq;
using System.Threading;
using KinectLibs;
using LorbeRel;
using LorbeRel.Face;
using Microsoft.Kinect.Face;
using UnityEngine;
using Windows.Kinect;
using Xunit;

namespace MagicMirror.Tests
{
    public class FaceTests
    {
        /// <summary>
        /// Builds the 17-entry animation-unit array, zero except for the units given. For example,
        /// Units((JawOpen, 0.5f)) sets only index (int)JawOpen to 0.5.
        /// </summary>
        static float[] Units(params (FaceShapeAnimations unit, float value)[] values)
        {
            var units = new float[17];
            foreach (var (unit, value) in values) units[(int)unit] = value;
            return units;
        }

        static KinectRig FaceRig(float[] units = null, DetectionResult happy = DetectionResult.No)
        {
            var rig = new KinectRig(KinectFrames.Frame(KinectFrames.Body()), typeof(FacetrackingManager));
            // The face is placed with the rig's own KinectManager, because the rectangle depends
            // on where that manager maps the head.
            rig.Frame.bodies[0].face = KinectFrames.Face(rig.Kinect, KinectFrames.UserId, units, happy);
            rig.Save();
            // The object is not stored here. It is created only with the rig's Kinect and face
            // managers, for the code under test to reach.
            new DorvaRoInterop { KinectManager = rig.Kinect, FaceTrackingManager = rig.Controller.GetComponent<FacetrackingManager>() };
            return rig;
        }

        [Fact]
        public void FaceExpressionRecognizer_RecognizesASmileThenASurprise()
        {
            using (var rig = FaceRig(Units((FaceShapeAnimations.LipCornerPullerLeft, 0.6f), (FaceShapeAnimations.LipCornerPullerRight, 0.6f))))
            using (var recognizer = new FaceExpressionRecognizer())
            {
                var result = recognizer.GetResult();
                Assert.Equal(FacialExpression.Smile, result.Expression);
                Assert.True(result.IsDetected);

                // Jaw open with negative brow-lowerer values replaces the smile; the recognizer
                // must turn this into Surprise.
                rig.Frame.bodies[0].face.animUnits = Units((FaceShapeAnimations.JawOpen, 0.5f),
                    (FaceShapeAnimations.RighteyebrowLowerer, -0.6f), (FaceShapeAnimations.LefteyebrowLowerer, -0.6f));
                rig.Save();
                // The smoothing window holds five frames.
                for (int i = 0; i < 5; i++)
                {
                    PlayerLoop.Frame(1f / 30f);
                    result = recognizer.GetResult();
                }
                Assert.Equal(FacialExpression.Surprise, result.Expression);
                // Once Surprise wins, the Smile entry in the full result list must no longer be
                // marked detected.
                Assert.False(recognizer.GetResults().Single(r => r.Expression == FacialExpression.Smile).IsDetected);
            }
        }

        [Fact]
        public void FaceExpressionRecognizer_NeedsAUserAndCountsGlassesOnlyFacingTheCamera()
        {
            using (var rig = FaceRig())
            using (var recognizer = new FaceExpressionRecognizer())
            {
                rig.Frame.bodies[0].face.properties[FaceProperty.WearingGlasses] = DetectionResult.Yes;
                rig.Save();
                // Save has already run one frame, so the first Yes is reported at once.
                Assert.True(recognizer.IsWearingGlasses);
                // Turned 40 degrees away, the glasses no longer count; the vote flips after two frames.
                rig.Frame.bodies[0].face.headRotation = new[] { 0f, 40f, 0f };
                rig.Save();
                Assert.True(recognizer.IsWearingGlasses);
                PlayerLoop.Frame(1f / 30f);
                Assert.False(recognizer.IsWearingGlasses);

                rig.Frame.bodies.Clear();
                rig.Save();
                // With no bodies, GetResult returns the shared NoResult object. Every result falls
                // back to Neutral at 1 and all other expressions at 0.
                Assert.Same(FaceExpressionResult.NoResult, recognizer.GetResult());
                Assert.All(recognizer.GetResults(), r => Assert.Equal(r.Expression == FacialExpression.Neutral ? 1f : 0f, r.ExpressionValue));
            }
        }

        [Fact]
        public void SmileDetector_AnswersTrueOnceTheSmileIsHeldLongEnough()
        {
            using (var rig = FaceRig(happy: DetectionResult.Yes))
            {
                // The type is found by name in DlibFaceTrackingManager's assembly, and its static
                // Instance property is read through reflection. It is then used only through
                // ISmileDetector.
                var detector = (ISmileDetector)typeof(DlibFaceTrackingManager).Assembly.GetType("SmileDetectorManager").GetProperty("Instance").GetValue(null);
                PlayerLoop.Frame(1f / 30f);

                Assert.False(detector.DetectSmileDuration(0.05f));
                // The 80 ms sleep is longer than the 0.05 s asked for, so the same held smile now
                // counts.
                Thread.Sleep(80);
                Assert.True(detector.DetectSmileDuration(0.05f));
            }
        }

        [Fact]
        public void DlibFaceTrackingManager_TracksARegisteredUsersLandmarksAndBuildsTheMesh()
        {
            using (var rig = FaceRig())
            {
                var camera = new GameObject("ForegroundCamera", typeof(Camera)).GetComponent<Camera>();
                camera.transform.position = new Vector3(0f, 1f, -2f);
                var dlib = DlibFaceTrackingManager.Instance;
                dlib.SetCamera(camera);
                dlib.RegisteredFaceLandmarkId(KinectFrames.UserId, 10f);

                // The model file loads on a background thread (Loom): frames run until then, in real time.
                Assert.True(KioskStore.Until(() => dlib.GetFaceLandmark(KinectFrames.UserId).Count > 0, 1f / 30f));
                var points = dlib.GetFaceLandmark(KinectFrames.UserId);
                // The checks that follow only compare landmark positions by index: 0 left of 16, 8
                // below 27, 68 and 72 above 19 and 24.
                Assert.Equal(76, points.Count);
                Assert.True(points[0].x < points[16].x);
                Assert.True(points[8].y < points[27].y);
                Assert.True(points[68].y > points[19].y && points[72].y > points[24].y);

                Mesh mesh = dlib.GenerateDlibFaceMesh();
                Assert.Equal(76, mesh.vertexCount);
                Assert.Equal(76, mesh.uv.Length);
                // Indices come in triples, and each must address one of the 76 vertices.
                Assert.True(mesh.triangles.Length > 0 && mesh.triangles.Length % 3 == 0 && mesh.triangles.Max() < 76);
            }
        }
    }
}
