// Stand-in for the Kinect v2 wrapper's SensorData and Kinect2Interface: the sensor's state as the code
// reads it (body-index and body-alpha textures, the body-mask material, detected sensor tilt, the
// face sources and results per body slot, and the HD-face model triangles). KinectManager fills them
// from the played-back frame.
using Microsoft.Kinect.Face;
using UnityEngine;

namespace KinectLibs
{
    public class SensorData
    {
        /// <summary>Number of body slots of the sensor.</summary>
        public int bodyCount;
        /// <summary>Body-index image at depth size: raw row r is texture row r; each body slot has its own colour, no body is clear.</summary>
        public RenderTexture bodyIndexTexture;
        /// <summary>Body alpha mask at colour size (white where a body is), written by BackgroundRemovalManager.</summary>
        public RenderTexture alphaBodyTexture;
        /// <summary>Material used to cut circles (_MaskCenter, _MaskRadius) into the body alpha mask.</summary>
        public Material bodyMaskMaterial;
        /// <summary>Sensor tilt as detected (rotation about x by minus the sensor angle).</summary>
        public Quaternion sensorRotDetected = Quaternion.identity;
        public Kinect2Interface sensorInterface;
        /// <summary>Time (100-ns ticks) of the last body-index frame.</summary>
        public long lastBodyIndexFrameTime;
    }

    public class Kinect2Interface
    {
        /// <summary>One face source and one face result per body slot; a result is null while that slot has no tracked face.</summary>
        public FaceFrameSource[] faceFrameSources;
        public FaceFrameResult[] faceFrameResults;

        internal int[] faceModelTriangles;

        public int GetFaceModelTrianglesCount()
        {
            return faceModelTriangles != null ? faceModelTriangles.Length : 0;
        }

        /// <summary>Copies the HD-face model triangles; the mirrored model has the opposite winding.</summary>
        public bool GetFaceModelTriangles(bool bMirroredModel, ref int[] avTriangles)
        {
            if (faceModelTriangles == null || avTriangles == null || avTriangles.Length < faceModelTriangles.Length)
                return false;
            for (int i = 0; i + 2 < faceModelTriangles.Length; i += 3)
            {
                avTriangles[i] = faceModelTriangles[i];
                avTriangles[i + 1] = bMirroredModel ? faceModelTriangles[i + 2] : faceModelTriangles[i + 1];
                avTriangles[i + 2] = bMirroredModel ? faceModelTriangles[i + 1] : faceModelTriangles[i + 2];
            }
            return true;
        }
    }
}
