using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Assets.Script.GlyphProccessing;
using Typography.OpenFont;
using UnityEngine;

// Usage: Text3DObj [font.ttf] [character] [out.obj] [depth]
// Reads one character's outline with Typography, runs GlyphPipeline.RunPipeline and writes the
// extruded mesh (front cap, back cap and side walls, with UVs) as a Wavefront OBJ file. Glyph
// units are ems: the outline is scaled by 1/UnitsPerEm.
class Program
{
    static int Main(string[] args)
    {
        string fontPath = args.Length > 0 ? args[0] : "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
        string character = args.Length > 1 ? args[1] : "O";
        string objPath = args.Length > 2 ? args[2] : character + ".obj";
        float depth = args.Length > 3 ? float.Parse(args[3], CultureInfo.InvariantCulture) : 0.2f;

        Typeface typeface;
        using (var stream = File.OpenRead(fontPath))
        {
            typeface = new OpenFontReader().Read(stream);
        }
        var glyph = typeface.GetGlyph(typeface.GetGlyphIndex(char.ConvertToUtf32(character, 0)));

        var pipeline = new GlyphPipeline();
        pipeline.VerticesPerUnit = 40;
        var composition = pipeline.RunPipeline(glyph.GlyphPoints, glyph.EndPoints, 1f / typeface.UnitsPerEm);
        var connection = composition.InnerContourConnection;
        int layer = composition.BaseGlyphContour.TotalVertexCount();

        var positions = new List<Vector3>();
        var uvs = new List<Vector2>();
        var front = new List<int>();
        var back = new List<int>();
        var walls = new List<int>();
        var backShift = new Vector3(0, 0, depth);
        // Four layers of the outline: front cap, back cap, then the walls' front and back edges
        // (their own vertices, with U running around the outline and V across the depth).
        connection.WriteOffsetVertices(positions, uvs, 0, Vector3.zero, Quaternion.identity, Vector3.one, false, 0);
        connection.WriteOffsetVertices(positions, uvs, 0, backShift, Quaternion.identity, Vector3.one, false, 0);
        connection.WriteOffsetVertices(positions, uvs, 0, Vector3.zero, Quaternion.identity, Vector3.one, true, 0);
        connection.WriteOffsetVertices(positions, uvs, 0, backShift, Quaternion.identity, Vector3.one, true, 1);
        connection.WriteOffsetFill(front, 0, 0, false);
        connection.WriteOffsetFill(back, 0, layer, true);
        connection.WriteTransition(walls, 0, 0, 2 * layer);

        var obj = new StringBuilder();
        obj.AppendLine("# '" + character + "' from " + Path.GetFileName(fontPath) + ", extruded by " + depth.ToString(CultureInfo.InvariantCulture));
        foreach (var p in positions)
            obj.AppendLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", p.x, p.y, p.z));
        foreach (var uv in uvs)
            obj.AppendLine(string.Format(CultureInfo.InvariantCulture, "vt {0} {1}", uv.x, uv.y));
        WriteFaces(obj, "front", front);
        WriteFaces(obj, "back", back);
        WriteFaces(obj, "walls", walls);
        File.WriteAllText(objPath, obj.ToString());

        var contours = composition.BaseGlyphContour;
        Console.WriteLine("{0}: {1} solid and {2} hole contours, {3} vertices, {4} front, {5} back and {6} wall triangles",
            objPath, contours.SolidCount, contours.HoleCount, positions.Count, front.Count / 3, back.Count / 3, walls.Count / 3);
        return 0;
    }

    /// <summary>
    /// The triangles keep their order: in both Unity and OBJ a face's front is the side that
    /// (b - a) x (c - a) points to, which here is out of the letter.
    /// </summary>
    static void WriteFaces(StringBuilder obj, string group, List<int> indices)
    {
        obj.AppendLine("g " + group);
        for (int i = 0; i < indices.Count; i += 3)
        {
            int a = indices[i] + 1, b = indices[i + 1] + 1, c = indices[i + 2] + 1;
            obj.AppendLine(string.Format("f {0}/{0} {1}/{1} {2}/{2}", a, b, c));
        }
    }
}
