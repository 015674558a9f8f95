/*
 * Turns contours into indexed outlines. The filtered path runs all input contours through the
 * LibTessDotNet tessellator with the non-zero rule, which returns overlapping outlines as merged
 * boundary contours. It then traces each result back to its input contour, rebuilds parent links
 * through that mapping and orders the contours; the raw path copies contours one to one. Each
 * point carries a ZType with its contour and point index, and creation is followed by per-edge
 * normals and then per-vertex normals. Tessalte later triangulates the contours into indices that
 * address vertices laid end to end, using a lazily built base index map.
 */
using Assets.Script.Common;
using LibTessDotNet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Script.GlyphProccessing
{
    public class IndexedContourData : BaseContourData<IndexedDoubleVector2>
    {
        /// <summary>
        /// Callculate outline normals
        /// </summary>
        public List<ContourList<DoubleVector2>> EdgeNormals { get; private set; }
        /// <summary>
        /// Per-vertex normals, one list per contour in AllItems order; each is the normalized
        /// average of the two edge normals meeting at that vertex, and the same list is also stored
        /// on the contour's Normals.
        /// </summary>
        public List<ContourList<DoubleVector2>> Normals { get; private set; }

        /// <summary>
        /// Triangle list of absolute vertex indices, three per triangle, filled by Tessalte; it
        /// stays null until Tessalte first runs.
        /// </summary>
        public List<int> Tessalation { get; private set; }

        /// <summary>
        /// Rebuilds this object's contours from the tessellator's merged boundaries. Every vertex
        /// is tagged with its input contour index i in ZType.ContourIndex (point index 0), so each
        /// output contour can be traced back to a source even after vertices were merged or
        /// created.
        /// </summary>
        public void CreateFiltered(IntermidiateContourData data)
        {
            var tess = new Tess();
            for (int i = 0; i < data.AllItems.Count; i++)
            {
                var cont = data.AllItems[i];
                tess.AddContourEnumerable(cont.Select(x => new ContourVertex(new Vec3 { X = x.x, Y = x.y, Z = 0 }, new FilterInfo(cont.IsHole, i, new ZType(i, 0)))), ContourOrientation.Original);
            }
            // BoundaryContours output fills Elements with (start, count) pairs into Vertices, one
            // pair per resulting outline, which is why the next loop steps by two. No combine
            // callback is given, so vertices created at intersections carry no FilterInfo.
            tess.Tessellate(WindingRule.NonZero, ElementType.BoundaryContours, 3);
            // Shared map instance, cleared before use; one source contour can split into several
            // results, and each is appended under the same key.
            var conversionMap = CommonInstances.MultipleConversionMap;
            conversionMap.Clear();
            int solidCount = 0;

            for (int i = 0; i < tess.Elements.Count; i += 2)
            {
                var result = ConvertTessElement(tess, i);
                if (result != null)
                {
                    if (!result.IsHole)
                    {
                        solidCount++;
                    }
                    // The source is found from the first vertex that still has a contour index;
                    // that index is also cached on the result's first point.
                    int originalIndex = GetContourListOriginalIndex(result);
                    var sourceContour = data.AllItems[originalIndex];
                    conversionMap.AppendMapping(sourceContour, result);
                }
            }
            // Parent links still point at input contours; each is replaced by every result built
            // from that parent, so a parent that split yields several parents here. Null entries
            // are skipped.
            for (int i = 0; i < AllItems.Count; i++)
            {
                var list = AllItems[i];
                int originalIndex = GetContourListOriginalIndex(list);
                var source = data.AllItems[originalIndex];
                list.Parent.Clear();
                foreach (var item in source.Parent)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    foreach (var mappedParent in conversionMap.GetMapping(item))
                    {
                        list.Parent.Add(mappedParent);
                    }
                }
            }
            //reorder to create index rows for solids
            AllItems.Sort((x, y) =>
            {
                // Solids sort as 0 and holes as 1, so the solids come first and SolidCount marks
                // where the holes begin.
                return (x.IsHole ? 1 : 0) - (y.IsHole ? 1 : 0);
            });
            SolidCount = solidCount;
        }

        #region Serialization

        /// <summary>
        /// Tag attached to each vertex given to the tessellator and read back from its output.
        /// OriginalIndex holds the source contour index in the filtering passes but the absolute
        /// vertex index in Tessalte.
        /// </summary>
        class FilterInfo
        {
            public bool IsHole;
            public int OriginalIndex;
            public ZType ZType;

            public FilterInfo(bool isHole, int originalIndex)
            {
                IsHole = isHole;
                OriginalIndex = originalIndex;
                ZType = default(ZType);
            }

            public FilterInfo(bool isHole, int originalIndex, ZType ztype)
            {
                IsHole = isHole;
                OriginalIndex = originalIndex;
                ZType = ztype;
            }
        }

        /// <summary>
        /// Builds from contours that already carry ZType indices; those indices are kept, since
        /// WriteIndices is not called on this path.
        /// </summary>
        public IndexedContourData(List<ContourList<IndexedDoubleVector2>> indexedData, bool filter = true) : base(CommonInstances.IndexedVectorContourPool)
        {
            if (filter)
            {
                CreateFiltered(indexedData);
            }
            else
            {
                throw new NotImplementedException();
            }

            CalculateEdgeNormals();
            CalculateNormals();
        }

        /// <summary>
        /// AllItems is filled first; WriteIndices then stamps the final order, and edge normals
        /// must precede vertex normals, which read them by contour position.
        /// </summary>
        public IndexedContourData(IntermidiateContourData data, bool filter = true) : base(CommonInstances.IndexedVectorContourPool)
        {
            if (filter)
            {
                CreateFiltered(data);
            }
            else
            {
                CreateRaw(data);
            }
            WriteIndices();
            CalculateEdgeNormals();
            CalculateNormals();
        }

        /// <summary>
        /// One-to-one copy that keeps the input order, so the input's solids-first layout and
        /// SolidCount stay valid. Every parent must itself be in data.AllItems, or the dictionary
        /// lookup throws.
        /// </summary>
        private void CreateRaw(IntermidiateContourData data)
        {
            var conversionMap = CommonInstances.ConversionMap;
            conversionMap.Clear();

            for (int i = 0; i < data.AllItems.Count; i++)
            {
                var list = ConvertContourList(data.AllItems[i]);
                conversionMap.Add(data.AllItems[i], list);
            }
            for (int i = 0; i < data.AllItems.Count; i++)
            {
                AllItems[i].Parent.Clear();
                foreach (var item in data.AllItems[i].Parent)
                {
                    var list = conversionMap[item];
                    AllItems[i].Parent.Add(list);
                }
            }

            // Cleared again so the shared map keeps no references to these contours.
            conversionMap.Clear();
            SolidCount = data.SolidCount;
        }

        /// <summary>
        /// Reads one (start, count) pair of a BoundaryContours result. The contour is kept only if
        /// at least one vertex still carries FilterInfo; the hole flag comes from the last such
        /// vertex, and vertices without one get point index -1 and a default ZType. Kept contours
        /// are appended to AllItems; otherwise the list goes back to the pool and null is returned.
        /// </summary>
        private ContourList<IndexedDoubleVector2> ConvertTessElement(Tess tess, int elementIndex)
        {
            ContourList<IndexedDoubleVector2> result = CommonInstances.IndexedVectorContourPool.ListPool.Get();
            int start = tess.Elements[elementIndex];
            int count = tess.Elements[elementIndex + 1];
            bool? isHole = null;
            for (int j = 0; j < count; j++)
            {
                ContourVertex contourVertex = tess.Vertices[j + start];
                FilterInfo data = (FilterInfo)contourVertex.Data;
                int pointIndex = -1;
                ZType ztype = default(ZType);
                if (data != null)
                {
                    isHole = data.IsHole;
                    pointIndex = data.ZType.Index;
                    ztype = new ZType(data.ZType.ContourIndex, pointIndex);
                }
                result.Add(new IndexedDoubleVector2(new DoubleVector2(contourVertex.Position.X, contourVertex.Position.Y), ztype));
            }
            if (!isHole.HasValue || result.Count == 0)
            {
                CommonInstances.IndexedVectorContourPool.ListPool.Claim(result);
                return null;
            }
            result.IsHole = isHole.Value;
            AllItems.Add(result);
            return result;
        }

        /// <summary>
        /// Copies points with a default ZType, which WriteIndices replaces later in the
        /// constructor.
        /// </summary>
        private ContourList<IndexedDoubleVector2> ConvertContourList(ContourList<DoubleVector2> list)
        {
            ContourList<IndexedDoubleVector2> newList = mPoolManager.ListPool.Get();
            newList.IsHole = list.IsHole;
            for (int i = 0; i < list.Count; i++)
            {
                newList.Add(new IndexedDoubleVector2(list[i], new ZType()));
            }
            AllItems.Add(newList);
            return newList;
        }

        /// <summary>
        /// Stamps point j of contour i with ZType(i, j), so indices reflect the current AllItems
        /// order, such as after the solids-first sort; reordering AllItems afterwards makes them
        /// stale.
        /// </summary>
        public void WriteIndices()
        {
            for (int i = 0; i < AllItems.Count; i++)
            {
                var contour = AllItems[i];
                for (int j = 0; j < contour.Count; j++)
                {
                    contour[j] = new IndexedDoubleVector2(contour[j].Vector, new ZType(i, j));
                }
            }
        }

        #endregion

        /// <summary>
        /// Edge normal j belongs to the edge from point j to point j+1, wrapping so the last edge
        /// closes back to point 0. Lists from a previous run go back to the pool first.
        /// </summary>
        private void CalculateEdgeNormals()
        {
            if (EdgeNormals != null)
                CommonInstances.Vector2ContourPool.ClaimAllContour(EdgeNormals);
            EdgeNormals = CommonInstances.Vector2ContourPool.ContourPool.Get();
            for (int i = 0; i < AllItems.Count; i++)
            {
                var contour = AllItems[i];
                ContourList<DoubleVector2> list = CommonInstances.Vector2ContourPool.ListPool.Get();
                list.Parent.Clear();
                list.IsHole = contour.IsHole;
                for (int j = 0; j < contour.Count; j++)
                {
                    DoubleVector2 p1 = contour[j].Vector;
                    DoubleVector2 p2 = contour[(j + 1) % contour.Count].Vector;
                    list.Add(CommonMethods.getEdgeNormal(p1, p2));
                }
                EdgeNormals.Add(list);
            }
        }

        /// <summary>
        /// Vertex normal j averages edge normals j-1 and j: p2 starts as the last edge normal, so
        /// for 4 points vertex 0 combines edges 3 and 0. Needs EdgeNormals computed for the same
        /// AllItems order.
        /// </summary>
        private void CalculateNormals()
        {
            if (Normals != null)
                CommonInstances.Vector2ContourPool.ClaimAllContour(Normals);
            Normals = CommonInstances.Vector2ContourPool.ContourPool.Get();
            for (int i = 0; i < AllItems.Count; i++)
            {
                var contour = AllItems[i];
                var currentEdge = EdgeNormals[i];
                ContourList<DoubleVector2> list = CommonInstances.Vector2ContourPool.ListPool.Get();
                list.Parent.Clear();
                list.IsHole = contour.IsHole;
                DoubleVector2 p2 = currentEdge[currentEdge.Count - 1];
                for (int j = 0; j < contour.Count; j++)
                {
                    DoubleVector2 p1 = currentEdge[j];
                    list.Add(((p1 + p2) * 0.5).normalized);
                    p2 = p1;
                }
                Normals.Add(list);
                contour.Normals = list;
            }
        }

        /// <summary>
        /// Offset of each contour's first vertex when all contours are laid end to end; null until
        /// first needed.
        /// </summary>
        private Dictionary<ContourList<IndexedDoubleVector2>, int> BaseIndexMap;

        /// <summary>
        /// Running sum of contour lengths: contours of 4, 3 and 5 points get bases 0, 4 and 7. The
        /// same contour appearing twice makes Dictionary.Add throw.
        /// </summary>
        public void BuildBaseIndexMap()
        {
            BaseIndexMap = new Dictionary<ContourList<IndexedDoubleVector2>, int>();
            int idx = 0;
            for (int i = 0; i < AllItems.Count; i++)
            {
                BaseIndexMap.Add(AllItems[i], idx);
                idx += AllItems[i].Count;
            }
        }

        /// <summary>
        /// With the bases above, point 2 of the second contour maps to 4 + 2 = 6. The contour must
        /// have been in AllItems when the map was built.
        /// </summary>
        public int GetAbsoluteIndex(ContourList<IndexedDoubleVector2> contour, int index)
        {
            if (BaseIndexMap == null)
            {
                BuildBaseIndexMap();
            }
            return BaseIndexMap[contour] + index;
        }

        /// <summary>
        /// Normals are rebuilt, and the index map only if it was already in use, so it otherwise
        /// stays lazy.
        /// </summary>
        protected override void OnDatachanged()
        {
            base.OnDatachanged();
            CalculateEdgeNormals();
            CalculateNormals();
            if (BaseIndexMap != null)
            {
                BuildBaseIndexMap();
            }
        }

        /// <summary>
        /// Vertices created at intersections inherit the first contributing vertex's data, so they
        /// keep an index into the existing vertices.
        /// </summary>
        object CombineCallback(Vec3 position, object[] data, double[] weights)
        {
            return data[0];
        }

        /// <summary>
        /// Triangulates the current contours with the non-zero rule. Each vertex is tagged with its
        /// absolute index from GetAbsoluteIndex, so the output addresses vertices written contour
        /// after contour.
        /// </summary>
        public void Tessalte()
        {
            var tess = new Tess();
            var temp = CommonInstances.mTessList;
            for (int i = 0; i < AllItems.Count; i++)
            {
                var contour = AllItems[i];
                int baseIndex = GetAbsoluteIndex(contour, 0);
                temp.Clear();
                for (int j = 0; j < contour.Count; j++)
                {
                    var pt = contour[j];
                    temp.Add(new ContourVertex(new Vec3 { X = pt.Vector.x, Y = pt.Vector.y, Z = 0 }, new FilterInfo(contour.IsHole, baseIndex + j, new ZType(i, j))));
                }
                tess.AddContour(temp, ContourOrientation.Original);
            }
            // Polygons with size 3 makes Elements a list of index triples into Vertices, one
            // triple per triangle.
            tess.Tessellate(WindingRule.NonZero, ElementType.Polygons, 3, CombineCallback);
            if (Tessalation == null)
            {
                Tessalation = new List<int>();
            }
            Tessalation.Clear();
            for (int i = 0; i < tess.Elements.Count; i += 3)
            {
                int k1 = tess.Elements[i];
                int k2 = tess.Elements[i + 1];
                int k3 = tess.Elements[i + 2];
                var t1 = (FilterInfo)tess.Vertices[k1].Data;
                var t2 = (FilterInfo)tess.Vertices[k2].Data;
                var t3 = (FilterInfo)tess.Vertices[k3].Data;
                // A triangle is dropped if any corner lacks FilterInfo; corners are written in
                // reverse, flipping the winding the tessellator produced.
                if (t1 != null && t2 != null && t3 != null)
                {
                    Tessalation.Add(t3.OriginalIndex);
                    Tessalation.Add(t2.OriginalIndex);
                    Tessalation.Add(t1.OriginalIndex);
                }
            }
        }

        /// <summary>
        /// Each vertex keeps its input ZType, and input contour k must carry ContourIndex k,
        /// because that value is used to look up the source. Afterwards each input contour must map
        /// to exactly one output contour.
        /// </summary>
        public void CreateFiltered(List<ContourList<IndexedDoubleVector2>> indexedData)
        {
            var tess = new Tess();
            for (int i = 0; i < indexedData.Count; i++)
            {
                var cont = indexedData[i];
                tess.AddContourEnumerable(cont.Select(x => new ContourVertex(new Vec3 { X = x.Vector.x, Y = x.Vector.y, Z = 0 }, new FilterInfo(cont.IsHole, x.Index.ContourIndex, x.Index))), ContourOrientation.Original);
            }
            tess.Tessellate(WindingRule.NonZero, ElementType.BoundaryContours, 3);
            var conversionMap = CommonInstances.IndexedMultipleConversionMap;
            conversionMap.Clear();
            int solidCount = 0;

            for (int i = 0; i < tess.Elements.Count; i += 2)
            {
                var result = ConvertTessElement(tess, i);
                if (result != null)
                {
                    if (!result.IsHole)
                    {
                        solidCount++;
                    }
                    int originalIndex = GetContourListOriginalIndex(result);
                    var sourceContour = indexedData[originalIndex];
                    conversionMap.AppendMapping(sourceContour, result);
                }
            }
            for (int i = 0; i < AllItems.Count; i++)
            {
                var list = AllItems[i];
                int originalIndex = GetContourListOriginalIndex(list);
                var source = indexedData[originalIndex];
                list.Parent.Clear();
                foreach (var item in source.Parent)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    foreach (var mappedParent in conversionMap.GetMapping(item))
                    {
                        list.Parent.Add(mappedParent);
                    }
                }
            }
            // Sorting by source index makes output position k match input contour k again.
            AllItems.Sort((x, y) =>
            {
                return GetContourListOriginalIndex(x) - GetContourListOriginalIndex(y);
            });
            SolidCount = solidCount;
            if (AllItems.Count != indexedData.Count)
            {
                throw new Exception("Invalid contour count");
            }
            // Expects the sorted source indices 0, 1, 2 and so on: sources 0, 1, 1 fail as a
            // duplicate at the third, and 0, 2 fail as missing at the second.
            int lastIndex = -1;
            for (int i = 0; i < AllItems.Count; i++)
            {
                var list = AllItems[i];
                int originalIndex = GetContourListOriginalIndex(list);
                if (originalIndex == -1)
                {
                    throw new Exception("Unidentified contour");
                }
                if (originalIndex < lastIndex + 1)
                {
                    throw new Exception("Duplicate contour");
                }
                if (originalIndex > lastIndex + 1)
                {
                    throw new Exception("Missing contour");
                }
                lastIndex = originalIndex;
            }
        }

        /// <summary>
        /// Returns the contour index of the first point that has a non-negative one, or -1 if none
        /// does. The found value is written into the first point so later calls return at once.
        /// </summary>
        private int GetContourListOriginalIndex(ContourList<IndexedDoubleVector2> lst)
        {
            for (int i = 0; i < lst.Count; i++)
            {
                var pt = lst[i];
                int idx = pt.Index.ContourIndex;
                if (idx >= 0)
                {
                    lst.RawArray[0].Index.ContourIndex = idx;
                    return idx;
                }
            }
            return -1;
        }

        public override void Dispose()
        {
            base.Dispose();
            CommonInstances.Vector2ContourPool.ClaimAllContour(EdgeNormals);
        }

        public void AddGizmos()
        {
            for (int i = 0; i < AllItems.Count; i++)
            {
                var contour = AllItems[i];
                var last = contour[contour.Count - 1];
                foreach (var point in contour)
                {
                }
            }
        }
    }
}
