// The recorded sensor frame that the Kinect stand-in plays back: a plain JSON file named by the
// environment variable MM_KINECT_FRAME (or KinectManager.frameFile). Images are base64: "depth" is the
// depth map (little-endian ushort per pixel, millimetres), "bodyIndex" a byte per depth pixel (the
// body slot 0-5, 255 = no body), "color" the colour image (RGBA, 4 bytes per pixel); all rows from the
// top. Bodies carry their 25 joints in sensor space (metres: x to the image's right, y up, z away from
// the sensor) and, when the face is tracked, its face data.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Kinect.Face;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Windows.Kinect;

namespace KinectLibs
{
    public class KinectFrame
    {
        public int depthWidth = 512;
        public int depthHeight = 424;
        public int colorWidth = 1920;
        public int colorHeight = 1080;
        /// <summary>Height of the sensor above the floor (metres) and its tilt (degrees, up positive).</summary>
        public float sensorHeight = 1f;
        public float sensorAngle = 0f;

        [JsonIgnore] public ushort[] depthMap;
        [JsonIgnore] public byte[] bodyIndexMap;
        [JsonIgnore] public byte[] colorImage;

        [JsonProperty("depth")]
        string DepthBase64
        {
            get
            {
                if (depthMap == null) return null;
                var bytes = new byte[depthMap.Length * 2];
                Buffer.BlockCopy(depthMap, 0, bytes, 0, bytes.Length);
                return Convert.ToBase64String(bytes);
            }
            set
            {
                if (value == null) { depthMap = null; return; }
                var bytes = Convert.FromBase64String(value);
                depthMap = new ushort[bytes.Length / 2];
                Buffer.BlockCopy(bytes, 0, depthMap, 0, depthMap.Length * 2);
            }
        }

        [JsonProperty("bodyIndex")]
        byte[] BodyIndexBytes { get { return bodyIndexMap; } set { bodyIndexMap = value; } }

        [JsonProperty("color")]
        byte[] ColorBytes { get { return colorImage; } set { colorImage = value; } }

        public List<KinectBody> bodies = new List<KinectBody>();

        public static KinectFrame Load(string path)
        {
            return JsonConvert.DeserializeObject<KinectFrame>(File.ReadAllText(path));
        }

        public void Save(string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(this));
        }
    }

    public class KinectBody
    {
        /// <summary>Body slot (0-5) and tracking id.</summary>
        public int index;
        public long id;
        /// <summary>25 joints, each [x, y, z] in sensor space.</summary>
        public float[][] joints;
        /// <summary>Tracking state per joint; all Tracked when absent.</summary>
        public TrackingState[] jointStates;
        /// <summary>Joint orientations [x, y, z, w]; when absent each joint turns up toward it from its parent.</summary>
        public float[][] orientations;
        [JsonConverter(typeof(StringEnumConverter))] public HandState handLeft = HandState.Unknown;
        [JsonConverter(typeof(StringEnumConverter))] public HandState handRight = HandState.Unknown;
        public bool handLeftConfidenceHigh = true;
        public bool handRightConfidenceHigh = true;
        /// <summary>Null while the face is not tracked.</summary>
        public KinectFace face;
    }

    public class KinectFace
    {
        /// <summary>Face rectangle in colour pixels [x, y, width, height], rows from the top.</summary>
        public float[] rect;
        /// <summary>Head rotation as Euler angles (degrees) and head position in sensor space; the Head joint when absent.</summary>
        public float[] headRotation;
        public float[] headPosition;
        /// <summary>Animation units in FaceShapeAnimations order, and shape units.</summary>
        public float[] animUnits;
        public float[] shapeUnits;
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public Dictionary<FaceProperty, DetectionResult> properties = new Dictionary<FaceProperty, DetectionResult>();
        /// <summary>Face points in colour pixels: eye left, eye right, nose, mouth corner left, mouth corner right.</summary>
        public float[][] points;
        /// <summary>HD-face model vertices in sensor space and the model's triangles.</summary>
        public float[][] vertices;
        public int[] triangles;
    }
}
