/*
 * Supplies a fixed mesh layout for a face built from tracked landmark points: triangle index lists
 * over the points and one UV per point. The FaceJoint enum names landmark positions in the index
 * order the triangle tables use, for example jaw 0-16, brows 17-26, nose 27-35, eyes 36-47 and
 * lips and mouth 48-67. getFaceTriangles joins the static tables into one index array for the
 * requested region, and getFaceUVs returns the matching 76 UVs, so a vertex list for these indices
 * needs 76 points in that order.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class DlibFaceInterop
{
    public class FaceLandmark : List<Vector3>
    {
        /// <summary>
        /// Vector3 is a struct, so the copy holds its own values and later edits to either list do
        /// not affect the other.
        /// </summary>
        public FaceLandmark Clone()
        {
            FaceLandmark result = new FaceLandmark(); foreach (Vector3 v in this) { result.Add(v); }; return result;
        }
    }

    public class FaceTrackingCondition
    {
        public bool IsTracking; public float LastTrackingTime;
    }
    /// <summary>
    /// Member order gives each name the point index the triangle tables use, starting at 0 for
    /// LeftCheek1.
    /// </summary>
    public enum FaceJoint
    {
        LeftCheek1, LeftCheek2, LeftCheek3, LeftJaw1, LeftJaw2, LeftJaw3, LeftChin1, LeftChin2, BottomChin, RightChin2, RightChin1, RightJaw3, RightJaw2, RightJaw1, RightCheek3, RightCheek2, RightCheek1,
        LeftEyeBrowLeftConner, LeftEyeBrowLeftCenter, LeftEyeBrowCenter, LeftEyeBrowRightCenter, LeftEyeBrowRightConner, RightEyeBrowLeftConner, RightEyeBrowLeftCenter, RightEyeBrowCenter, RightEyeBrowRightCenter, RightEyeBrowRightConner,
        BridgeTop1, BridgeTop2, BridgeTop3, Nose, NoseLeftConner, NoseLeftCenter, NoseCenter, NoseRightCenter, NoseRightConner,
        LeftEyeLeftConner, LeftEyeTopLeft, LeftEyeTopRight, LeftEyeRightConner, LeftEyeBottomRight, LeftEyeBottomLeft,
        RightEyeLeftConner, RightEyeTopLeft, RightEyeTopRight, RightEyeRightConner, RightEyeBottomRight, RightEyeBottomLeft,
        LipLeftConner, LipTopLeft1, LipTopLeft2, LipTopCenter, LipTopRight2, LipTopRight1, LipRightConner, LipBottomRight1, LipBottomRight2, LipBottomCenter, LipBottomLeft2, LipBottomLeft1,
        MouthLeftConner, MouthTopLeft, MouthTopCenter, MouthTopRight, MouthRightConner, MouthBottomRight, MouthBottomCenter, MouthBottomLeft, LeftEye, RightEye
    }

    /// <summary>
    /// LowDensity has no case in getFaceTriangles and gets the same array as All.
    /// </summary>
    public enum FaceTrianglesType
    {
        All, AllWithHole, Lip, Face, MouthHole, EyeHole, LowDensity
    }

    /// <summary>
    /// Triangles, three indices each, covering skin from jaw to brows and nose; indices 68-75 add
    /// points outside the 0-67 range joined to brow points 17-26 and jaw ends 0 and 16. It holds 91
    /// triangles.
    /// </summary>
    static int[] tri_Face = {
            21,27,39,  21,39,38,  20,21,38,  20,38,37,  19,20,37,  18,19,37,  18,37,36,  17,18,36,  0,17,36,
            27,22,42,  22,43,42,  22,23,43,  23,44,43,  23,24,44,  24,25,44,  25,45,44,  25,26,45,  45,26,16,
            21,22,27,  39,27,28,
            39,28,29,  39,29,31,  40,39,31,  41,40,31,  41,31,48,  41,48,2,  36,41,2,  36,2,1,  0,36,1,
            27,42,28,  28,42,29,  29,42,35,  42,47,35,  47,46,35,  46,54,35,  46,14,54,  46,45,14,  45,15,14,  45,16,15,
            29,30,31,  29,35,30,  30,32,31,  30,33,32,  30,34,33,  30,35,34,  33,51,32,  32,51,50,  32,50,49,  31,32,49,  31,49,48,  33,34,51,  34,52,51,  34,53,52,  34,35,53,  35,54,53,
            58,57,8,  58,8,7,  59,58,7,  59,7,6,  48,59,6,  48,6,5,  48,5,4,  48,4,3,  48,3,2,  57,56,8,  56,9,8,  56,55,9,  55,10,9,  55,54,10,  54,11,10,  54,12,11,  54,13,12,  54,14,13,
            68,22,21,  22,68,72,  68,21,20,  69,68,20,  69,20,19,  69,19,18,  70,69,18,  70,18,17,  71,70,17,  71,17,0,
            72,23,22,  72,73,23,  73,24,23,  73,25,24,  73,74,25,  74,26,25,  74,75,26,  75,16,26
            };
    /// <summary>
    /// Twenty triangles for the lip ring between outer points 48-59 and inner points 60-67.
    /// </summary>
    static int[] tri_Lip = {
            51,62,61,  51,61,50,  50,61,49,  49,61,60,  49,60,48,
            51,63,62,  51,52,63,  52,53,63,  53,64,63,  53,54,64,
            66,57,58,  66,58,67,  67,58,59,  60,67,59,  60,59,48,
            66,56,57,  66,65,56,  65,55,56,  65,64,55,  64,54,55
            };
    /// <summary>
    /// Six triangles filling the inner mouth opening bounded by points 60-67.
    /// </summary>
    static int[] tri_MouthHole = {
            62,66,67,  61,62,67,  60,61,67,
            62,65,66,  62,63,65,  63,64,65
            };
    /// <summary>
    /// Eight triangles filling each eye outline, points 36-41 and 42-47.
    /// </summary>
    static int[] tri_EyeHole = {
            38,39,40,  37,38,40,  37,40,41,  37,41,36,
            42,43,47,  43,44,47,  47,44,46,  44,45,46
            };
    /// <summary>
    /// Every case returns a new array, so callers can change it without altering the static tables.
    /// </summary>
    public static int[] getFaceTriangles(FaceTrianglesType type = FaceTrianglesType.All)
    {
        switch (type) {
            case FaceTrianglesType.All:
                // Order is Face, Lip, MouthHole, EyeHole: 91+20+6+8 = 125 triangles, 375 indices.
                return tri_Face.Concat(tri_Lip.Concat(tri_MouthHole.Concat(tri_EyeHole))).ToArray();
            case FaceTrianglesType.AllWithHole:
                // Face and Lip only, 111 triangles and 333 indices, leaving the mouth and eye
                // openings empty.
                return tri_Face.Concat(tri_Lip).ToArray(); 
            case FaceTrianglesType.Lip:
                return tri_Lip.ToList().ToArray();
            case FaceTrianglesType.Face:
                return tri_Face.ToList().ToArray();
            case FaceTrianglesType.MouthHole:
                return tri_MouthHole.ToList().ToArray();
            case FaceTrianglesType.EyeHole:
                return tri_EyeHole.ToList().ToArray();
        }; return tri_Face.Concat(tri_Lip.Concat(tri_MouthHole.Concat(tri_EyeHole))).ToArray();
    }

    /// <summary>
    /// One UV per point index 0-75 in the same order as the triangle indices.
    /// </summary>
    static Vector2[] faceUVs = {
            new Vector2(0.11700f, 0.61500f),new Vector2(0.11700f, 0.52200f),new Vector2(0.13200f, 0.42400f),new Vector2(0.15500f, 0.32300f),new Vector2(0.19200f, 0.23300f),
            new Vector2(0.25400f, 0.15500f),new Vector2(0.32400f, 0.10800f),new Vector2(0.41200f, 0.07000f),new Vector2(0.50000f, 0.05000f),
            new Vector2(0.58800f, 0.07000f),new Vector2(0.67600f, 0.10800f),new Vector2(0.74600f, 0.15500f),new Vector2(0.80800f, 0.23300f),new Vector2(0.84500f, 0.32300f),
            new Vector2(0.86800f, 0.42400f),new Vector2(0.88300f, 0.52200f),new Vector2(0.88300f, 0.61500f),new Vector2(0.21100f, 0.69100f),new Vector2(0.25600f, 0.72700f),
            new Vector2(0.31900f, 0.73800f),new Vector2(0.38000f, 0.72500f),new Vector2(0.43900f, 0.70000f),new Vector2(0.56100f, 0.70000f),new Vector2(0.62000f, 0.72500f),
            new Vector2(0.68100f, 0.73800f),new Vector2(0.74400f, 0.72700f),new Vector2(0.78900f, 0.69100f),new Vector2(0.50000f, 0.63100f),new Vector2(0.50000f, 0.56700f),
            new Vector2(0.50000f, 0.50000f),new Vector2(0.50000f, 0.43300f),new Vector2(0.43300f, 0.39400f),new Vector2(0.46600f, 0.37900f),new Vector2(0.50000f, 0.36700f),
            new Vector2(0.53400f, 0.37900f),new Vector2(0.56700f, 0.39400f),new Vector2(0.28100f, 0.62200f),new Vector2(0.31700f, 0.64800f),new Vector2(0.36900f, 0.64400f),
            new Vector2(0.40700f, 0.61400f),new Vector2(0.36600f, 0.60400f),new Vector2(0.31900f, 0.60300f),new Vector2(0.59300f, 0.61400f),new Vector2(0.63100f, 0.64400f),
            new Vector2(0.68300f, 0.64800f),new Vector2(0.71900f, 0.62200f),new Vector2(0.68100f, 0.60300f),new Vector2(0.63400f, 0.60400f),new Vector2(0.35400f, 0.28100f),
            new Vector2(0.41400f, 0.30000f),new Vector2(0.46200f, 0.30800f),new Vector2(0.50000f, 0.30000f),new Vector2(0.53800f, 0.30800f),new Vector2(0.58600f, 0.30000f),
            new Vector2(0.64600f, 0.28100f),new Vector2(0.59600f, 0.22200f),new Vector2(0.54300f, 0.20000f),new Vector2(0.50000f, 0.19800f),new Vector2(0.45700f, 0.20000f),
            new Vector2(0.40400f, 0.22200f),new Vector2(0.39000f, 0.27100f),new Vector2(0.46400f, 0.27600f),new Vector2(0.50000f, 0.27000f),new Vector2(0.53600f, 0.27600f),
            new Vector2(0.61000f, 0.27100f),new Vector2(0.54100f, 0.24600f),new Vector2(0.50000f, 0.24200f),new Vector2(0.45900f, 0.24600f),new Vector2(0.39700f, 0.96000f),
            new Vector2(0.26800f, 0.92800f),new Vector2(0.19700f, 0.84400f),new Vector2(0.16100f, 0.74100f),new Vector2(0.60300f, 0.96000f),new Vector2(0.73200f, 0.92800f),
            new Vector2(0.80300f, 0.84400f),new Vector2(0.83900f, 0.74100f)
            };
    /// <summary>
    /// Returns the static array itself, so writing to it changes the UVs every later caller gets.
    /// </summary>
    public static Vector2[] getFaceUVs()
    {
        return faceUVs;
    }
}
