/*
 * Provides the recorded-Kinect test harness and the tests built on it. KinectFrames builds frame
 * data: one body of 25 joints at a fixed distance and optional faces. KinectRig saves a frame to a
 * temp JSON file, points the frame-file environment variable at it and creates a KinectController
 * object with KinectManager plus any requested managers. A test edits rig.Frame and calls Save,
 * which writes a new file, switches the manager to it and runs a frame. KinectTests checks body
 * masking, live-view UVs and face zoom, joint displays, FaceController's HD-face mesh and the
 * velocity filter.
 */
using System;
using System.IO;
using System.Linq;
using KinectLibs;
using Microsoft.Kinect.Face;
using UnityEngine;
using Windows.Kinect;
using Xunit;

namespace MagicMirror.Tests
{
    /// <summary>Recorded Kinect frames for the tests: one user standing 2.5 m from the sensor, arms in an A-pose.</summary>
    internal static class KinectFrames
    {
        /// <summary>
        /// A fixed id lets every frame and every lookup refer to the same user.
        /// </summary>
        public const long UserId = 72057594037928001;
        /// <summary>
        /// Used as every joint's z. Face divides by it to size the face rectangle.
        /// </summary>
        public const float Distance = 2.5f;

        // Sensor-space joints (x, y) in JointType order; the spine leans a few millimetres, as a real body does.
        static readonly float[][] Standing =
        {
            new[] { 0f, -0.10f }, new[] { 0.001f, 0.15f }, new[] { 0.003f, 0.50f }, new[] { 0.005f, 0.62f },
            new[] { -0.18f, 0.40f }, new[] { -0.30f, 0.15f }, new[] { -0.40f, -0.08f }, new[] { -0.42f, -0.15f },
            new[] { 0.18f, 0.40f }, new[] { 0.30f, 0.15f }, new[] { 0.40f, -0.08f }, new[] { 0.42f, -0.15f },
            new[] { -0.10f, -0.12f }, new[] { -0.11f, -0.55f }, new[] { -0.12f, -0.93f }, new[] { -0.12f, -0.98f },
            new[] { 0.10f, -0.12f }, new[] { 0.11f, -0.55f }, new[] { 0.12f, -0.93f }, new[] { 0.12f, -0.98f },
            new[] { 0.002f, 0.42f }, new[] { -0.43f, -0.22f }, new[] { -0.38f, -0.14f }, new[] { 0.43f, -0.22f }, new[] { 0.38f, -0.14f }
        };

        /// <summary>
        /// The enum value indexes Standing directly, so only its 25 joint values are valid. dx
        /// shifts x alone, which moves the user sideways.
        /// </summary>
        public static Vector3 Joint(JointType joint, float dx = 0f)
        {
            var p = Standing[(int)joint];
            return new Vector3(p[0] + dx, p[1], Distance);
        }

        public static KinectBody Body(long id = UserId, int slot = 0, float dx = 0f)
        {
            // Joints 0..24 are written as x, y, z arrays in enum order. slot fills the body's
            // index field.
            return new KinectBody
            {
                id = id, index = slot,
                joints = Enumerable.Range(0, 25).Select(j => { var p = Joint((JointType)j, dx); return new[] { p.x, p.y, p.z }; }).ToArray()
            };
        }

        public static KinectFrame Frame(params KinectBody[] bodies)
        {
            // This 640 by 360 colour size is also what the tests use to turn colour-map positions
            // into pixels.
            return new KinectFrame { colorWidth = 640, colorHeight = 360, bodies = bodies.ToList() };
        }

        /// <summary>A face around the head: its colour rectangle (0.2 m square), head pose and animation units.</summary>
        public static KinectFace Face(KinectManager kinect, long userId, float[] animUnits = null, DetectionResult happy = DetectionResult.No)
        {
            // The colour-map position is a 0..1 fraction. x is scaled by the image width; y is
            // flipped, so pixel rows count down from the top.
            Vector2 head = kinect.GetJointColorMapPos(userId, (int)JointType.Head);
            // For a 640-wide image: 0.2 × 640 × (1064 / 1920) / 2.5 ≈ 28.4 pixels per side.
            float size = 0.2f * kinect.GetColorImageWidth() * (1064f / 1920f) / Distance;
            float x = head.x * kinect.GetColorImageWidth(), y = (1f - head.y) * kinect.GetColorImageHeight();
            return new KinectFace
            {
                rect = new[] { x - size / 2, y - size / 2, size, size },
                headRotation = new[] { 5f, -10f, 0f },
                animUnits = animUnits ?? new float[17],
                shapeUnits = new[] { 0.1f, -0.2f },
                properties = { { FaceProperty.Happy, happy }, { FaceProperty.WearingGlasses, DetectionResult.No } }
            };
        }
    }

    /// <summary>A Kinect controller object playing a test's frame file (MM_KINECT_FRAME); cleans up the engine and the file.</summary>
    internal sealed class KinectRig : IDisposable
    {
        public readonly KinectFrame Frame;
        public readonly KinectManager Kinect;
        public readonly GameObject Controller;
        /// <summary>
        /// The current frame file. It is null when the rig was given no frame.
        /// </summary>
        string path;

        /// <summary>With no frame there is no file: the sensor is absent.</summary>
        public KinectRig(KinectFrame frame, params Type[] managers)
        {
            PlayerLoop.Reset();
            Frame = frame;
            // Write reads Frame, so Frame must be assigned first.
            path = frame != null ? Write() : null;
            // Set before the controller object is created. A null path clears the variable.
            Environment.SetEnvironmentVariable(KinectManager.FrameFileVariable, path);
            // KinectManager always comes first, followed by the extra managers asked for.
            Controller = new GameObject("KinectController", new[] { typeof(KinectManager) }.Concat(managers).ToArray());
            Kinect = Controller.GetComponent<KinectManager>();
        }

        string Write()
        {
            string file = Path.Combine(Path.GetTempPath(), "mm-kinect-" + Guid.NewGuid().ToString("N") + ".json");
            Frame.Save(file);
            return file;
        }

        /// <summary>Records the changed frame; the sensor plays it from the next frame on.</summary>
        public void Save()
        {
            // Each save gets a fresh GUID-named file. The old file is deleted only after the
            // manager has been pointed at the new one.
            string old = path;
            path = Write();
            Kinect.frameFile = path;
            File.Delete(old);
            // One 1/30 s frame makes the manager read the new file before Save returns.
            PlayerLoop.Frame(1f / 30f);
        }

        public void Dispose()
        {
            // Resets the loop, replaces the shared interop object with a fresh empty one, clears
            // the variable and deletes the last frame file.
            PlayerLoop.Reset();
            new LorbeRel.DorvaRoInterop();
            Environment.SetEnvironmentVariable(KinectManager.FrameFileVariable, null);
            if (path != null) File.Delete(path);
        }
    }

    public class KinectTests
    {
        static Camera ForegroundCamera()
        {
            var camera = new GameObject("ForegroundCamera", typeof(Camera)).GetComponent<Camera>();
            camera.transform.position = new Vector3(0f, 1f, -2f);
            // Mask 1 is bit 0 only, so the camera renders layer 0 alone.
            camera.cullingMask = 1;
            return camera;
        }

        internal static void Near(Vector3 expected, Vector3 actual)
        {
            // Allows 1e-4 of distance, and the failure message shows both vectors.
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, expected + " != " + actual);
        }

        [Fact]
        public void ApplyBodyMask_CutsACircleAboveTheNeckScaledByTheNeckLength()
        {
            using (var rig = new KinectRig(KinectFrames.Frame(KinectFrames.Body()), typeof(BackgroundRemovalManager)))
            {
                var data = rig.Kinect.GetSensorData();
                // Expected values: the radius is half the neck to spine-shoulder pixel distance.
                // The centre sits dist/16 left of the neck and dist/3 above it, since pixel y
                // counts down from the top.
                BackgroundRemoval.ApplyBodyMask(data);

                Vector2 Px(JointType j)
                {
                    var p = rig.Kinect.GetJointColorMapPos(KinectFrames.UserId, (int)j);
                    // Converts to pixels in the 640 by 360 frame, with y counted from the top.
                    return new Vector2(p.x * 640, (1 - p.y) * 360);
                }
                Vector2 neck = Px(JointType.Neck), spine = Px(JointType.SpineShoulder);
                float dist = Vector2.Distance(neck, spine);
                Vector4 center = data.bodyMaskMaterial.GetVector("_MaskCenter");
                Assert.Equal(dist * 0.5f, data.bodyMaskMaterial.GetFloat("_MaskRadius"), 3);
                Assert.Equal(neck.x - dist / 16, center.x, 3);
                Assert.Equal(neck.y - dist / 3, center.y, 3);
                // A distance above 5 pixels keeps the checks above from passing on a collapsed
                // zero length.
                Assert.True(dist > 5f);
            }
        }

        [Fact]
        public void LiveViewMeshController_ShowsTheWholeImageOrZoomsOnTheFace()
        {
            using (var rig = new KinectRig(KinectFrames.Frame(KinectFrames.Body()), typeof(FacetrackingManager)))
            {
                var camera = ForegroundCamera();
                var view = new GameObject("LiveView", typeof(MeshFilter), typeof(MeshRenderer), typeof(LiveViewMeshController)).GetComponent<LiveViewMeshController>();
                // A plane not fitted to the camera keeps its own scale, here 16:9.
                var placed = new GameObject("PlacedView", typeof(MeshFilter), typeof(MeshRenderer), typeof(LiveViewMeshController)).GetComponent<LiveViewMeshController>();
                placed.FitCameraSize = false;
                placed.transform.localScale = new Vector3(3.2f, 1.8f, 1f);
                // Two frames run so both controllers have built their meshes.
                PlayerLoop.Frames(2, 1f / 30f);

                // A 16:9 image on a 16:9 plane, level sensor: the UVs are the plain grid over the whole image.
                var uv = view.GetMainMesh().uv;
                // 121 is an 11 by 11 vertex grid. Index 7 × 11 + 3 is row 7, column 3, with UV
                // (3/10, 7/10) = (0.3, 0.7).
                Assert.Equal(121, uv.Length);
                Near(new Vector2(0.3f, 0.7f), uv[7 * 11 + 3]);
                Near(new Vector2(0.3f, 0.7f), placed.GetMainMesh().uv[7 * 11 + 3]);
                Rect whole = view.GetMeshDisplayRatioRect();
                // The whole image is x = 0, y = 0, width 1; height is checked on its own line.
                Near(new Vector3(0, 0, 1), new Vector3(whole.x, whole.y, whole.width));
                Assert.Equal(1f, whole.height, 4);

                // Focused on the tracked face: the shown part is centred on the face (v counted from the bottom).
                rig.Frame.bodies[0].face = KinectFrames.Face(rig.Kinect, KinectFrames.UserId);
                rig.Save();
                view.FocusFace = true;
                // With stability 0, the shown rectangle must already sit on the face after the
                // single frame that follows.
                view.FaceRectStability = 0;
                PlayerLoop.Frame(1f / 30f);
                Rect shown = view.GetMeshDisplayRatioRect();
                float[] face = rig.Frame.bodies[0].face.rect;
                // The expected centre is the face rectangle's centre divided by 640, and for y
                // flipped and divided by 360.
                Assert.Equal((face[0] + face[2] / 2) / 640f, shown.center.x, 2);
                Assert.Equal(1f - (face[1] + face[3] / 2) / 360f, shown.center.y, 2);
                Assert.True(shown.width < 0.5f);
            }
        }

        [Fact]
        public void LiveViewMeshController_FocusFace_KeepsTheHeadAsTheFaceWhileItIsLost()
        {
            using (var rig = new KinectRig(KinectFrames.Frame(KinectFrames.Body()), typeof(FacetrackingManager)))
            {
                ForegroundCamera();
                var view = new GameObject("LiveView", typeof(MeshFilter), typeof(MeshRenderer), typeof(LiveViewMeshController)).GetComponent<LiveViewMeshController>();
                view.FocusFace = true;
                // No face past the tracking tolerance (0.5 s): the whole image, with the head kept as the face to come.
                PlayerLoop.Frames(20, 1f / 30f);
                Assert.Equal(0.5f, view.GetMeshDisplayRatioRect().center.y, 3);

                // The face is back: the zoom eases toward it from the head, so it starts on the head.
                rig.Frame.bodies[0].face = KinectFrames.Face(rig.Kinect, KinectFrames.UserId);
                rig.Save();
                // The head's colour-map position is compared directly with the shown rectangle's
                // centre, with no flip.
                Vector2 head = rig.Kinect.GetJointColorMapPos(KinectFrames.UserId, (int)JointType.Head);
                Rect shown = view.GetMeshDisplayRatioRect();
                Assert.Equal(head.x, shown.center.x, 2);
                Assert.Equal(head.y, shown.center.y, 2);
                Assert.True(shown.width < 0.5f);
            }
        }

        [Fact]
        public void JointDisplays_MarkTheUsersJointsAndTheAvatarsBones()
        {
            // An empty frame: the sensor is present but no user is in view.
            using (var rig = new KinectRig(KinectFrames.Frame()))
            {
                var camera = ForegroundCamera();
                var skeleton = new GameObject("Skeleton", typeof(SkeletonJointDisplay));
                var avatar = new GameObject("Avatar", typeof(Animator), typeof(AvatarController));
                var hips = new GameObject("Hips").transform;
                hips.SetParent(avatar.transform);
                var spine = new GameObject("Spine").transform;
                spine.SetParent(hips);
                spine.localPosition = new Vector3(0, 0.3f, 0);
                var model = new GameObject("Model", typeof(ModelJointDisplay));
                PlayerLoop.Frames(2, 1f / 30f);

                // No user yet: the skeleton's joints and bones are made hidden; the user comes: they show.
                var container = skeleton.transform.GetChild(0);
                var markers = Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i)).ToList();
                // 49 markers: one for each of the 25 joints, plus the 24 bones that carry a
                // LineRenderer, as asserted below.
                Assert.Equal(49, markers.Count);
                Assert.All(markers, m => Assert.False(m.gameObject.activeSelf));
                rig.Frame.bodies.Add(KinectFrames.Body());
                rig.Save();
                Assert.All(markers, m => Assert.True(m.gameObject.activeSelf));
                // Marker names take the form "index - JointType".
                var head = markers.Single(m => m.name == "3 - Head");
                // The head marker must sit where GetJointPosColorOverlay places joint 3 on the
                // camera's pixel rectangle.
                Near(rig.Kinect.GetJointPosColorOverlay(KinectFrames.UserId, 3, camera, camera.pixelRect), head.position);
                Assert.True(head.position.y > markers.Single(m => m.name == "0 - SpineBase").position.y);
                var bones = markers.Select(m => m.GetComponent<LineRenderer>()).Where(l => l != null).ToList();
                Assert.Equal(24, bones.Count);
                Assert.Contains(bones, l => Vector3.Distance(l.GetPosition(1), head.position) < 1e-4f);

                var modelContainer = model.transform.GetChild(0);
                var modelMarkers = Enumerable.Range(0, modelContainer.childCount).Select(i => modelContainer.GetChild(i)).ToList();
                // The avatar has only Hips and Spine. Its Spine marker must follow the user's
                // SpineMid, and only one model marker draws a bone line.
                var spineMarker = modelMarkers.Single(m => m.name.StartsWith("Spine"));
                Near(rig.Kinect.GetJointPosition(KinectFrames.UserId, (int)JointType.SpineMid), spineMarker.position);
                Assert.Single(modelMarkers, m => m.GetComponent<LineRenderer>() != null);

                // The user steps 0.3 m aside: the avatar's bones, and their markers, go with the user.
                rig.Frame.bodies[0] = KinectFrames.Body(dx: 0.3f);
                rig.Save();
                Near(rig.Kinect.GetJointPosition(KinectFrames.UserId, (int)JointType.SpineMid), spineMarker.position);

                // BonesTool's map gives each of the avatar's bones to one Kinect joint only.
                var map = LorbeRel.Tools.BonesTool.JointMap2HumanBodyBones;
                // No HumanBodyBones value may appear twice among the map's values.
                Assert.Equal(map.Count, map.Values.Distinct().Count());
            }
        }

        [Fact]
        public void FaceController_UpdateFace_FollowsThePlayersFace()
        {
            using (var rig = new KinectRig(KinectFrames.Frame(KinectFrames.Body()), typeof(FacetrackingManager)))
            {
                var units = new float[17];
                units[(int)FaceShapeAnimations.JawOpen] = 0.4f;
                rig.Frame.bodies[0].face = KinectFrames.Face(rig.Kinect, KinectFrames.UserId, units);
                // The HD-face model: 1347 points on the face, 0.1 m before the head, and its triangles; the depth image sees them.
                Vector3 head = KinectFrames.Joint(JointType.Head);
                // 1347 points on a grid 37 wide, 4 mm apart and shifted 0.07 m back. For example,
                // i = 38 is column 1, row 1: head.x − 0.066, head.y − 0.066. All points lie 0.1 m
                // nearer the sensor than the head.
                rig.Frame.bodies[0].face.vertices = Enumerable.Range(0, 1347).Select(i => new[] { head.x + i % 37 * 0.004f - 0.07f, head.y + i / 37 * 0.004f - 0.07f, head.z - 0.1f }).ToArray();
                // 1344 indices, or 448 triangles, taken in plain order 0..1343.
                rig.Frame.bodies[0].face.triangles = Enumerable.Range(0, 1344).ToArray();
                // Every 512 × 424 depth pixel reads 2400 mm, matching the face plane at 2.5 − 0.1
                // = 2.4 m.
                ushort[] depth = rig.Frame.depthMap = Enumerable.Repeat((ushort)2400, 512 * 424).ToArray();
                rig.Save();
                var camera = ForegroundCamera();
                var mesh = new GameObject("FaceMesh", typeof(MeshFilter), typeof(MeshRenderer));
                mesh.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
                mesh.SetActive(false);
                var face = new GameObject("Face", typeof(FaceController)).GetComponent<FaceController>();
                face.playerId = KinectFrames.UserId;
                face.faceModelMesh = mesh;
                face.foregroundCamera = camera;
                face.faceTrackingTolerance = 0f;

                face.UpdateFace();

                Assert.True(face.IsGotAU());
                Assert.Equal(0.4f, face.GetAnimUnit(FaceShapeAnimations.JawOpen));
                Assert.True(face.IsGotSU());
                Near(KinectFrames.Joint(JointType.Head), face.GetHeadPosition(true));
                Vector3 rotation = face.GetHeadRotation(true).eulerAngles;
                Assert.Equal(5f, rotation.x, 3);
                // The −10 yaw given by KinectFrames.Face reads back as 350 in eulerAngles.
                Assert.Equal(350f, rotation.y, 3);
                Mesh m = mesh.GetComponent<MeshFilter>().mesh;
                // All 1344 triangle indices reach the mesh unchanged.
                Assert.Equal(1344, m.triangles.Length);
                Assert.True(mesh.activeSelf);
                // Each point is shown, and textured, where the colour image shows it.
                var faces = rig.Controller.GetComponent<FacetrackingManager>();
                void OnTheImage(int i)
                {
                    // Vertex i must carry the face model's UV. Its world position must be where
                    // that UV, placed on the screen, lies 2.4 m from the camera.
                    Vector2 uv = faces.GetFaceModelUV()[i];
                    Near(uv, m.uv[i]);
                    Near(camera.ScreenToWorldPoint(new Vector3(uv.x * camera.pixelWidth, (1 - uv.y) * camera.pixelHeight, 2.4f)), mesh.transform.position + m.vertices[i]);
                }
                OnTheImage(0);

                // The user steps 0.3 m aside: the mesh follows the face.
                foreach (var v in rig.Frame.bodies[0].face.vertices) v[0] += 0.3f;
                rig.Save();
                // Cleared before the update, so the check below reads UVs computed for the moved
                // face.
                faces.ResetFaceModelUV();
                face.UpdateFace();
                OnTheImage(1346);

                // A point the depth image misses keeps its place while the face holds still; when it is the
                // front point, the fit is dropped and the mesh hides until the point is seen again.
                int Pixel(int i) { Vector2 d = rig.Kinect.MapSpacePointToDepthCoords(faces.GetFaceModelVertex(i)); return (int)d.x + (int)d.y * 512; }
                Vector3 kept = m.vertices[1346];
                // A depth of 0 at that vertex's pixel means the depth image no longer sees it.
                depth[Pixel(1346)] = 0;
                rig.Save();
                face.UpdateFace();
                Near(kept, m.vertices[1346]);
                var renderer = mesh.GetComponent<MeshRenderer>();
                Assert.True(renderer.enabled);
                depth[Pixel(27)] = 0;
                rig.Save();
                face.UpdateFace();
                Assert.False(renderer.enabled);
                // Restoring 2400 at point 27's pixel brings the point back, and with it the
                // renderer.
                depth[Pixel(27)] = 2400;
                rig.Save();
                face.UpdateFace();
                Assert.True(renderer.enabled);

                // The face is lost for half a second: the mesh hides.
                rig.Frame.bodies[0].face = null;
                rig.Save();
                // A single half-second frame reaches the loss limit in one step.
                PlayerLoop.Frame(0.5f);
                face.UpdateFace();
                Assert.False(mesh.activeSelf);
            }
        }

        [Fact]
        public void JointVelocitiesFilter_SmoothsTheTrackedBodysVelocities()
        {
            using (var rig = new KinectRig(KinectFrames.Frame(KinectFrames.Body())))
            {
                var filter = new JointVelocitiesFilter();
                var filtered = new System.Collections.Generic.List<float>();
                // The user moves right faster and faster: 0.9, then 1.2, then 1.5 m/s.
                foreach (float dx in new[] { 0.03f, 0.07f, 0.12f })
                {
                    rig.Frame.bodies[0] = KinectFrames.Body(dx: dx);
                    rig.Save();
                    // The frame is built by hand: body 0 is marked tracked and gets the manager's
                    // tracking states and velocities for all 25 joints.
                    var frame = new BodyFrameData(rig.Kinect.GetBodyCount(), rig.Kinect.GetJointCount());
                    frame.bodyData[0].bIsTracked = 1;
                    for (int j = 0; j < 25; j++)
                    {
                        frame.bodyData[0].joint[j].trackingState = rig.Kinect.GetJointTrackingState(KinectFrames.UserId, j);
                        frame.bodyData[0].joint[j].posVel = rig.Kinect.GetJointVelocity(KinectFrames.UserId, j);
                    }
                    // Body 1 is left untracked. Its set velocity must pass through the filter
                    // unchanged, as asserted after each update.
                    frame.bodyData[1].joint[0].posVel = Vector3.one;
                    filter.UpdateFilter(ref frame);
                    // Records joint 0's filtered x velocity. The raw steps are 0.03, 0.04 and 0.05
                    // m per 1/30 s frame, i.e. 0.9, 1.2 and 1.5 m/s.
                    filtered.Add(frame.bodyData[0].joint[0].posVel.x);
                    Assert.Equal(Vector3.one, frame.bodyData[1].joint[0].posVel);
                }
                // Holt smoothing (0.5 each) held within 0.04 m/s of the raw value once it trends.
                Assert.Equal(0.9f, filtered[0], 3);
                Assert.Equal(1.16f, filtered[1], 3);
                Assert.Equal(1.46f, filtered[2], 3);
            }
        }
    }
}
