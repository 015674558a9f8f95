// Stand-in for the DlibFaceLandmarkDetector Unity plug-in (its 68-point face landmark detector and
// Utils.getFilePath). A plain stand-in: it has no trained shape predictor, so DetectLandmark places
// the 68 points of an average face (jaw, brows, nose, eyes, lips, in the iBUG 300-W order) into the
// face rectangle it is given, in the pixel coordinates of the set image (rows from the top).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DlibFaceLandmarkDetector
{
    public static class Utils
    {
        /// <summary>Full path of a file in the StreamingAssets folder, or "" when it is not there.</summary>
        public static string getFilePath(string filepath)
        {
            string path = Path.Combine(Application.streamingAssetsPath, filepath);
            return File.Exists(path) ? path : "";
        }
    }

    public class FaceLandmarkDetector : IDisposable
    {
        int imageWidth, imageHeight;

        /// <summary>The model file is not read: the stand-in has no trained predictor.</summary>
        public FaceLandmarkDetector(string modelFilePath)
        {
        }

        public void SetImage(Color32[] colors, int width, int height, int bytesPerPixel)
        {
            if (colors == null || colors.Length < width * height) throw new ArgumentException("The image is smaller than its size.");
            imageWidth = width;
            imageHeight = height;
        }

        /// <summary>The 68 landmarks of the face in rect (clipped to the set image).</summary>
        public List<Vector2> DetectLandmark(Rect rect)
        {
            var points = new List<Vector2>();
            var box = Rect.MinMaxRect(Mathf.Max(0, rect.xMin), Mathf.Max(0, rect.yMin),
                                      Mathf.Min(imageWidth, rect.xMax), Mathf.Min(imageHeight, rect.yMax));
            if (box.width <= 0 || box.height <= 0) return points;
            foreach (var p in AverageFace())
                points.Add(new Vector2(box.x + p.x * box.width, box.y + p.y * box.height));
            return points;
        }

        /// <summary>The average face in a unit box (x to the right, y down).</summary>
        static IEnumerable<Vector2> AverageFace()
        {
            // Jaw 0-16: from the left temple round the chin to the right temple.
            for (int i = 0; i <= 16; i++)
            {
                float a = Mathf.PI * (1f - i / 16f);
                yield return new Vector2(0.5f + 0.5f * Mathf.Cos(a), 0.25f + 0.75f * Mathf.Sin(a));
            }
            // Brows 17-21 and 22-26.
            for (int i = 0; i < 5; i++) yield return new Vector2(0.12f + i * 0.08f, 0.12f - 0.07f * Mathf.Sin(Mathf.PI * (i + 0.5f) / 5f));
            for (int i = 0; i < 5; i++) yield return new Vector2(0.56f + i * 0.08f, 0.12f - 0.07f * Mathf.Sin(Mathf.PI * (i + 0.5f) / 5f));
            // Nose bridge 27-30 and nostrils 31-35.
            for (int i = 0; i < 4; i++) yield return new Vector2(0.5f, 0.25f + i * 0.12f);
            for (int i = 0; i < 5; i++) yield return new Vector2(0.38f + i * 0.06f, 0.66f + 0.02f * (1f - Mathf.Abs(i - 2) / 2f));
            // Eyes 36-41 and 42-47: outer corner first for the left eye, inner corner first for the right.
            foreach (var p in Ring(new Vector2(0.3f, 0.27f), 0.09f, 0.04f, 6)) yield return p;
            foreach (var p in Ring(new Vector2(0.7f, 0.27f), 0.09f, 0.04f, 6)) yield return p;
            // Outer lips 48-59 and inner lips 60-67, from the left corner over the top.
            foreach (var p in Ring(new Vector2(0.5f, 0.8f), 0.2f, 0.08f, 12)) yield return p;
            foreach (var p in Ring(new Vector2(0.5f, 0.8f), 0.15f, 0.03f, 8)) yield return p;
        }

        static IEnumerable<Vector2> Ring(Vector2 center, float rx, float ry, int count)
        {
            for (int i = 0; i < count; i++)
            {
                float a = Mathf.PI + 2f * Mathf.PI * i / count;
                yield return new Vector2(center.x + rx * Mathf.Cos(a), center.y + ry * Mathf.Sin(a));
            }
        }

        public void Dispose()
        {
        }
    }
}
