/*
 * Checks body measurement and avatar scaling against a synthetic user drawn into a recorded sensor
 * frame. Inside decides whether a point in metres lies in a stick figure built on the joint
 * positions of KinectFrames.Body(): a head disk, a neck capsule, a torso slab whose half-width
 * changes with height, and a capsule per limb segment. DrawSilhouette runs every depth pixel
 * through the rig's sensor mapping into that figure, writes the depth and body-index maps, then
 * calls rig.Save(), so each expected width is a capsule radius or torso half-width doubled. The
 * tests then hand the rig's KinectManager to a DorvaRoInterop and read results from
 * BodyMeasurementManager, UserSizeManager and a skinned mesh as player frames run.
 */
using System.Collections.Generic;
using System.Linq;
using KinectLibs;
using LorbeRel;
using UnityEngine;
using Xunit;
using MT = LorbeRel.BodyMeasurementManager.MeasurementType;

namespace MagicMirror.Tests
{
    public class BodyTests
    {
        static Vector2 J(JointType joint) { return KinectFrames.Joint(joint); }

        /// <summary>
        /// Measures from p to the closest point of segment ab: t is p's projection onto ab, clamped
        /// to [0, 1] so points past either end measure to that end, which rounds the capsule's
        /// ends; with a = (0,0), b = (0,1), p = (0.03, 1.02), t = 1 and the distance is about
        /// 0.036.
        /// </summary>
        static bool InCapsule(Vector2 p, Vector2 a, Vector2 b, float radius)
        {
            Vector2 ab = b - a;
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
            return (p - (a + t * ab)).magnitude <= radius;
        }

        // Torso half-width (m) by height: 0.34 wide chest, narrowing to a 0.24 waist at y = 0, 0.36 at the hips.
        static float TorsoHalfWidth(float y)
        {
            // Four bands, top down: from 0.08 up a flat 0.17; from 0 to 0.08 rising from 0.12;
            // from -0.08 to 0 rising again downward, e.g. y = -0.04 gives 0.12 + 0.03 = 0.15;
            // below -0.08 a flat 0.18, so the bands meet without jumps and double to the expected
            // 0.34, 0.24 and 0.36.
            return y >= 0.08f ? 0.17f : y >= 0f ? 0.12f + 0.05f * y / 0.08f : y >= -0.08f ? 0.12f - 0.06f * y / 0.08f : 0.18f;
        }

        static bool Inside(Vector2 p)
        {
            // A disk of radius 0.10 round the head joint (HeadWidth 0.20), joined to the
            // spine-shoulder joint by a 0.06 capsule (NeckWidth 0.12).
            if ((p - J(JointType.Head)).magnitude <= 0.10f || InCapsule(p, J(JointType.Head), J(JointType.SpineShoulder), 0.06f)) return true;
            // The torso is tested in absolute coordinates, from y = -0.20 to 0.42 and centred on x
            // = 0, not from joint positions.
            if (p.y >= -0.20f && p.y <= 0.42f && Mathf.Abs(p.x) <= TorsoHalfWidth(p.y)) return true;
            // Doubled, these radii give the arm 0.10, forearm 0.08, thigh 0.16 and calf 0.10
            // widths expected below.
            var limbs = new[]
            {
                (JointType.ShoulderLeft, JointType.ElbowLeft, 0.05f), (JointType.ElbowLeft, JointType.WristLeft, 0.04f), (JointType.WristLeft, JointType.HandTipLeft, 0.03f),
                (JointType.ShoulderRight, JointType.ElbowRight, 0.05f), (JointType.ElbowRight, JointType.WristRight, 0.04f), (JointType.WristRight, JointType.HandTipRight, 0.03f),
                (JointType.HipLeft, JointType.KneeLeft, 0.08f), (JointType.KneeLeft, JointType.AnkleLeft, 0.05f), (JointType.AnkleLeft, JointType.FootLeft, 0.04f),
                (JointType.HipRight, JointType.KneeRight, 0.08f), (JointType.KneeRight, JointType.AnkleRight, 0.05f), (JointType.AnkleRight, JointType.FootRight, 0.04f)
            };
            foreach (var (a, b, r) in limbs)
                if (InCapsule(p, J(a), J(b), r)) return true;
            return false;
        }

        /// <summary>Records the user's silhouette: depth 2.5 m and body index 0 inside it, a wall at 4 m behind.</summary>
        static void DrawSilhouette(KinectRig rig)
        {
            var frame = rig.Frame;
            int w = frame.depthWidth, h = frame.depthHeight;
            frame.depthMap = new ushort[w * h];
            frame.bodyIndexMap = new byte[w * h];
            for (int v = 0; v < h; v++)
                for (int u = 0; u < w; u++)
                {
                    // Each pixel centre is mapped to space at 2500 mm, the same depth written for
                    // the figure, so the silhouette lies in one plane.
                    bool inside = Inside(rig.Kinect.MapDepthPointToSpaceCoords(new Vector2(u + 0.5f, v + 0.5f), 2500, false));
                    frame.depthMap[v * w + u] = (ushort)(inside ? 2500 : 4000);
                    // Outside pixels get 255 rather than 0 so only the figure counts as body 0.
                    frame.bodyIndexMap[v * w + u] = (byte)(inside ? 0 : 255);
                }
            rig.Save();
        }

        [Fact]
        public void GetBodyMeasurements_MeasuresTheSilhouetteAndClassifiesTheBody()
        {
            using (var rig = new KinectRig(KinectFrames.Frame(KinectFrames.Body())))
            {
                DrawSilhouette(rig);
                // The object is not kept; the test depends on what creating it with this
                // KinectManager sets up.
                new DorvaRoInterop { KinectManager = rig.Kinect };

                BodyMeasurement m = BodyMeasurementManager.Instance.GetBodyMeasurements(KinectFrames.UserId);

                var expected = new Dictionary<MT, float>
                {
                    { MT.HeadWidth, 0.20f }, { MT.NeckWidth, 0.12f }, { MT.LeftArmWidth, 0.10f }, { MT.LeftForearmWidth, 0.08f },
                    { MT.RightArmWidth, 0.10f }, { MT.RightForearmWidth, 0.08f }, { MT.ShoulderWidth, 0.46f }, { MT.MidTorsoWidth, 0.34f },
                    { MT.StomachWidth, 0.36f }, { MT.WaistWidth, 0.24f }, { MT.HipWidth, 0.36f }, { MT.RiseWidth, 0.10f },
                    { MT.LeftThighWidth, 0.16f }, { MT.LeftThighLength, 0.43f }, { MT.LeftCalfWidth, 0.10f }, { MT.LeftCalfLength, 0.38f },
                    { MT.RightThighWidth, 0.16f }, { MT.RightThighLength, 0.43f }, { MT.RightCalfWidth, 0.10f }, { MT.WightCalfLength, 0.38f },
                    { MT.UpperTorsoLength, 0.50f }, { MT.LowerTorsoLength, 0.10f }, { MT.BodyLength, 0.60f }, { MT.LegsLength, 0.86f },
                    { MT.BodyHeight, 1.68f }
                };
                // Twenty-five values, one for each entry of expected.
                Assert.Equal(25, m.Count);
                // Built once so any failing assert shows every measured value beside its
                // expectation; each may differ by at most 0.02 m.
                string all = string.Join("\n", expected.Select(e => e.Key + ": " + m[(int)e.Key] + " exp " + e.Value));
                foreach (var e in expected)
                    Assert.True(Mathf.Abs(m[(int)e.Key] - e.Value) <= 0.02f, all);
                Assert.True(BodyMeasurementManager.Instance.CheckAllNonZeroMeasurements(m));
                Assert.Equal(BodyMeasurementManager.BodyShape.TopHourglass, m.BodyShape);
                Assert.Equal(BodyMeasurementManager.BodyProportion.LowWaistLongLegs, m.BodyProportion);
                // Exact equality: the ratio must be this very quotient, about 0.34 / 0.60.
                Assert.Equal(m[(int)MT.MidTorsoWidth] / m[(int)MT.BodyLength], m.BodyRatios[1]);
            }
        }

        [Fact]
        public void BodyMeasurementManager_MeasuresOncePerBodyIndexFrame_AndRunsQuietlyWithoutASensor()
        {
            var problems = new List<string>();
            // Warnings, errors, assertions and exceptions count as problems; plain Log messages do
            // not.
            Application.LogCallback log = (message, stack, type) => { if (type != LogType.Log) problems.Add(message); };
            using (var rig = new KinectRig(null))
            {
                // Subscribed after the rig exists, so only messages from the setup and frames
                // below are collected.
                Application.logMessageReceived += log;
                new DorvaRoInterop { KinectManager = rig.Kinect };
                var manager = BodyMeasurementManager.Instance;
                PlayerLoop.Frames(2, 1f / 30f);
                Assert.Empty(manager.GetBodyMeasurements(KinectFrames.UserId));
                Assert.Empty(problems);
            }
            using (var rig = new KinectRig(KinectFrames.Frame(KinectFrames.Body())))
            {
                DrawSilhouette(rig);
                new DorvaRoInterop { KinectManager = rig.Kinect };
                var manager = BodyMeasurementManager.Instance;
                var first = manager.GetBodyMeasurements(KinectFrames.UserId);
                // Two calls in one frame return the same object.
                Assert.Same(first, manager.GetBodyMeasurements(KinectFrames.UserId));
                PlayerLoop.Frame(1f / 30f);
                // After one frame a new measurement object is returned.
                Assert.NotSame(first, manager.GetBodyMeasurements(KinectFrames.UserId));
            }
        }

        [Fact]
        public void AvatarBodyScaler_TurnsAHeldAPoseIntoBlendShapeWeights()
        {
            using (var rig = new KinectRig(KinectFrames.Frame(KinectFrames.Body())))
            {
                DrawSilhouette(rig);
                // Creating the GameObject with a type adds the component at once; this same
                // instance goes to the interop below.
                var sizes = new GameObject("UserSizeManager", typeof(UserSizeManager)).GetComponent<UserSizeManager>();
                new DorvaRoInterop { KinectManager = rig.Kinect, UserSizeManager = sizes };
                var avatar = new GameObject("Avatar", typeof(AvatarController));
                var skin = new GameObject("Body", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
                skin.transform.SetParent(avatar.transform);
                // Three zero vertices and zero deltas: only the weights matter, with S_Thin at
                // index 0 and L_Fat at index 1 in the order added.
                var mesh = new Mesh { vertices = new Vector3[3] };
                mesh.AddBlendShapeFrame("S_Thin", 100f, new Vector3[3], null, null);
                mesh.AddBlendShapeFrame("L_Fat", 100f, new Vector3[3], null, null);
                skin.sharedMesh = mesh;
                avatar.AddComponent<AvatarBodyScaler>();

                // The A-pose counts once held for a second (30 sensor frames).
                PlayerLoop.Frames(20, 1f / 30f);
                // Twenty frames are about 0.67 s, short of the second, so no weight or ratio is
                // there yet.
                Assert.Equal(0f, skin.GetBlendShapeWeight(0));
                Assert.Empty(sizes.CurrentBodyRatio);
                // Frames 21 to 40 carry the hold past a second: 40 × 1/30 ≈ 1.33 s.
                PlayerLoop.Frames(20, 1f / 30f);

                // Mid-torso 0.34 m over a 0.60 m trunk (0.57) is thinner than Normal (30/50): about 44 % thin.
                Assert.Equal(3, sizes.CurrentBodyRatio.Count);
                Assert.Equal(KinectFrames.UserId, sizes.CurrentBodyScaleUserId);
                // 25 to 65 brackets the expected 44 % without fixing the exact weight.
                Assert.InRange(skin.GetBlendShapeWeight(0), 25f, 65f);
                // The fat shape stays at zero for a body measured as thin.
                Assert.Equal(0f, skin.GetBlendShapeWeight(1));

                // Disabled, the avatar takes its base shape and the measurement is kept; enabled
                // again, the shape comes back.
                var scaler = avatar.GetComponent<AvatarBodyScaler>();
                scaler.ToggleEnable();
                // Checked two frames after disabling and one frame after enabling again.
                PlayerLoop.Frames(2, 1f / 30f);
                Assert.Equal(0f, skin.GetBlendShapeWeight(0));
                Assert.Equal(3, sizes.CurrentBodyRatio.Count);
                scaler.ToggleEnable();
                PlayerLoop.Frame(1f / 30f);
                Assert.InRange(skin.GetBlendShapeWeight(0), 25f, 65f);
            }
        }
    }
}
