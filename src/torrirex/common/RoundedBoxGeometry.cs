/*
 * Builds triangle data for solid boxes and rectangular frames, appending positions, normals, UVs
 * and indices to caller-owned lists, with indices offset by each list's vertex count on entry.
 * WriteSolidBox clamps the corner radius, chooses a 24-vertex sharp box or six projected rounded
 * grids, and then replaces the given Mesh's contents. AppendRectangularFrame samples outer and
 * inner rounded-rectangle paths with equal point counts and joins each pair of points with a rail.
 * It then sweeps a filleted cross-section along every rail and stitches neighbouring rails into
 * quads whose triangles take their winding from the vertex normals.
 */
using System.Collections.Generic;
using UnityEngine;

namespace torrirex.common
{
    /// <summary>
    /// Tessellates boxes and rectangular frames with quarter-rounded corners and tapered,
    /// axis-projected side geometry.
    ///
    /// <para><see cref="WriteSolidBox"/> emits solid boxes at runtime. Outward normals use
    /// direction-from-inner-box; UVs on the four side strips are axis-local (H/V),
    /// not tied to face-center normals.</para>
    /// </summary>
    public static class RoundedBoxGeometry
    {
        /// <summary>UV layout for solid boxes.</summary>
        public enum SolidUvMode
        {
            /// <summary>
            /// Only the +Z display face (center face) gets 0–1 planar UVs; top, bottom,
            /// and left/right faces are excluded for soft-body / fish display.
            /// </summary>
            SoftbodyDisplayFace = 0,

            /// <summary>
            /// Metric-space coordinates for exported mesh shells.
            /// </summary>
            Metric = 1,

            /// <summary>No UV channel is written.</summary>
            None = 2,
        }

        /// <summary>
        /// Clears the mesh and refills it, so earlier vertices, UVs and submeshes are lost.
        /// Example: width 1, height 0.4, depth 2 and cornerRadius 0.5 give half-extents 0.5, 0.2
        /// and 1, and r = 0.1999, because the radius is capped just under the smallest half-extent.
        /// </summary>
        public static void WriteSolidBox(
            Mesh mesh,
            float width,
            float height,
            float depth,
            float cornerRadius = 0f,
            int roundSegments = 3,
            SolidUvMode uvMode = SolidUvMode.SoftbodyDisplayFace,
            string meshName = "RoundedBox")
        {
            float hx = width * 0.5f, hy = height * 0.5f, hz = depth * 0.5f;
            // Keeping r under every half-extent leaves the rounded path's inner box with positive
            // size. A zero or negative cornerRadius sends the call to the sharp branch.
            float r = Mathf.Min(cornerRadius, Mathf.Min(hx, Mathf.Min(hy, hz)) - 0.0001f);
            var verts = new List<Vector3>(512);
            var norms = new List<Vector3>(512);
            var uvs = new List<Vector2>(512);
            var tris = new List<int>(1024);
            // roundSegments is raised to at least 1 so the axis sampler never divides by zero.
            if (r <= 1e-5f) AppendSharpSolidBox(verts, norms, uvs, tris, hx, hy, hz, uvMode);
            else AppendRoundedSolidBox(verts, norms, uvs, tris, hx, hy, hz, r,
                Mathf.Max(1, roundSegments), uvMode);
            mesh.Clear();
            mesh.name = meshName;
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            // In None mode the builders still fill the UV list, but it is never handed to the
            // mesh.
            if (uvMode != SolidUvMode.None) mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0, true);
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
            mesh.MarkModified();
        }

        /// <summary>Appends a rectangular frame with optional rounded corners and filleted rails; UVs are metric.</summary>
        public static void AppendRectangularFrame(
            List<Vector3> verts, List<Vector3> norms, List<Vector2> uvs, List<int> tris,
            float width, float height, float depth,
            float sideThickness, float topThickness, float bottomThickness,
            float cornerRadius,
            int cornerSegments,
            int edgeSegments,
            bool invertWinding)
        {
            float hx = width * 0.5f;
            float hy = height * 0.5f;
            float hz = depth * 0.5f;

            // Each thickness stays between 0.0001 and 99% of its half-extent, so every band is
            // nonzero and narrower than half the frame.
            float t = Mathf.Clamp(sideThickness, 0.0001f, hx * 0.99f);
            float tv = Mathf.Clamp(topThickness, 0.0001f, hy * 0.99f);
            float bv = Mathf.Clamp(bottomThickness, 0.0001f, hy * 0.99f);
            // If the top and bottom bands would leave under 2% of the height open, both shrink by
            // the same factor. Example: height 1 with both bands at 0.6 clamps each to 0.495.
            // Their sum of 0.99 exceeds 0.98, so each is scaled to 0.49, leaving a 0.02 opening.
            if (tv + bv > height * 0.98f)
            {
                float s = height * 0.98f / (tv + bv);
                tv *= s;
                bv *= s;
            }

            // The opening is centred on X but shifts on Y when the bands differ. Example: hy 1,
            // top 0.3 and bottom 0.1 give a bottom edge of -0.9, a top edge of 0.7, a centre of
            // -0.1 and a half-height of 0.8.
            float innerHX = hx - t;
            float innerBottomY = -hy + bv;
            float innerTopY = hy - tv;
            float innerCenterY = (innerBottomY + innerTopY) * 0.5f;
            float innerHalfH = (innerTopY - innerBottomY) * 0.5f;
            if (innerHX < 0.0001f || innerHalfH < 0.0001f) return;

            float minThickness = Mathf.Min(t, Mathf.Min(tv, bv));
            float R = Mathf.Min(Mathf.Max(0f, cornerRadius),
                Mathf.Min(hx, hy) - 0.0001f);
            // The thinnest band limits both fillets. outerER rounds the rail edges across the
            // depth and stays under hz and under half that band. innerER reduces the outer radius
            // by the band so the opening's corners follow the outer ones.
            float outerER = Mathf.Min(R, hz - 0.0001f, minThickness * 0.49f);
            float innerER = Mathf.Min(Mathf.Max(0f, R - minThickness),
                Mathf.Min(innerHX, innerHalfH) - 0.0001f);

            // With no edge fillet, cSeg is 0 and neither path gets corner samples. Each corner is
            // then cut straight from one side's last sample to the next side's first, which is
            // exactly the sharp corner when R is 0.
            int cSeg = outerER > 1e-6f ? Mathf.Max(1, cornerSegments) : 0;
            int edgeSeg = Mathf.Max(1, edgeSegments);

            var outerCenters = new List<Vector2>(64);
            var outerNormalDirs = new List<Vector2>(64);
            var innerCenters = new List<Vector2>(64);
            var innerNormalDirs = new List<Vector2>(64);
            SampleRoundedRectPath(
                0f, 0f, hx, hy, R,
                cSeg, edgeSeg, outerCenters, outerNormalDirs);
            SampleRoundedRectPath(
                0f, innerCenterY, innerHX, innerHalfH, innerER,
                cSeg, edgeSeg, innerCenters, innerNormalDirs);
            int n = outerCenters.Count;
            // Rails pair outer and inner points by index, so both paths need the same count, 4 ×
            // edgeSeg + 4 × cSeg, which their shared segment counts give.
            if (n < 3 || innerCenters.Count != n) return;

            int thickCornerSeg = outerER > 1e-6f ? Mathf.Max(1, cornerSegments) : 0;
            var railStationsZ = new List<Vector2>(64);
            var railOutwardDirs = new List<Vector2>(64);
            // This first build only fixes stationCount. The profile's length depends only on the
            // segment counts, and it is rebuilt below for each rail with that rail's own width.
            BuildFilletRailProfile(
                minThickness, hz,
                outerER,
                thickCornerSeg, edgeSeg,
                railStationsZ, railOutwardDirs);
            int stationCount = railStationsZ.Count;
            if (stationCount < 3) return;

            Vector3[] railPositions = new Vector3[n * stationCount];
            Vector3[] normals = new Vector3[n * stationCount];
            // Each rail runs from an inner path point to its matching outer point. The profile's
            // first coordinate is the distance along the rail from the inner end, and its second
            // is Z.
            for (int ri = 0; ri < n; ri++)
            {
                var outer = outerCenters[ri];
                var inner = innerCenters[ri];
                Vector2 span = outer - inner;
                float railWidth = Mathf.Max(0.0001f, span.magnitude);
                BuildFilletRailProfile(
                    railWidth, hz, outerER,
                    thickCornerSeg, edgeSeg, railStationsZ, railOutwardDirs);

                // The outward direction comes from the outer path normal and falls back to the
                // rail direction if that normal is near zero.
                Vector2 outwardStationDir = outerNormalDirs[ri].sqrMagnitude > 1e-8f
                    ? outerNormalDirs[ri].normalized
                    : span / railWidth;
                Vector3 sectionOutward = new Vector3(outwardStationDir.x, outwardStationDir.y, 0f);
                for (int si = 0; si < stationCount; si++)
                {
                    float stationDist = Mathf.Clamp(railStationsZ[si].x, 0f, railWidth);
                    float stationZ = railStationsZ[si].y;
                    Vector2 railPoint = Vector2.Lerp(inner, outer, stationDist / railWidth);
                    int vi = ri * stationCount + si;
                    railPositions[vi] = new Vector3(railPoint.x, railPoint.y, stationZ);

                    Vector2 nLocal = railOutwardDirs[si];
                    // The profile normal's first component points along the section's outward
                    // direction and its second along +Z. This makes the profile's flat runs the
                    // frame's outer rim, inner rim, front and back.
                    Vector3 normalOut = (sectionOutward * nLocal.x + Vector3.forward * nLocal.y).normalized;
                    if (normalOut.sqrMagnitude < 1e-8f) normalOut = sectionOutward;
                    normals[vi] = normalOut;
                }
            }

            // Quads join neighbouring rails and neighbouring stations, and both indices wrap so
            // the ring and the cross-section close. Each quad appends four unshared vertices.
            // Example: edgeSeg 1 and cornerSegments 2 with a fillet give 12 path points and 12
            // stations, so 144 quads and 576 vertices.
            for (int i = 0; i < n; i++)
            {
                int iN = (i + 1) % n;
                for (int si = 0; si < stationCount; si++)
                {
                    int siN = (si + 1) % stationCount;
                    int rA = i * stationCount + si;
                    int rB = iN * stationCount + si;
                    int rC = iN * stationCount + siN;
                    int rD = i * stationCount + siN;
                    // Triangle order follows the per-vertex normals, so the traversal direction
                    // does not matter. invertWinding negates those normals, which turns every
                    // triangle the other way.
                    AppendMetricQuadIndependentTris(
                        verts, norms, uvs, tris,
                        railPositions[rA], railPositions[rB], railPositions[rC], railPositions[rD],
                        normals[rA], normals[rB], normals[rC], normals[rD],
                        invertWinding);
                }
            }
        }

        /// <summary>
        /// Traces a closed rounded-rectangle cross-section in (distance along rail, Z). It starts
        /// at the front fillet beside the inner side, crosses the +Z face, rounds onto the outer
        /// side, runs down it, crosses the −Z face and climbs the inner side. sz receives positions
        /// and nSz unit normals, one pair per station.
        /// </summary>
        static void BuildFilletRailProfile(
            float thickness,
            float hz,
            float edgeRadius,
            int cornerSegments,
            int edgeSegments,
            List<Vector2> sz,
            List<Vector2> nSz)
        {
            sz.Clear();
            nSz.Clear();

            float t = Mathf.Max(0.0001f, thickness);
            // The fillet stays under hz and under half the thickness. Subtracting 1e-5 can make it
            // negative, and the next line resets that to 0.
            float er = Mathf.Min(Mathf.Max(0f, edgeRadius), Mathf.Min(hz, t * 0.49f) - 1e-5f);
            if (er < 0f) er = 0f;
            int edge = Mathf.Max(1, edgeSegments);
            int corners = Mathf.Max(0, cornerSegments);

            // Each piece omits its end point, which is the next piece's start, so the loop has 4 ×
            // edge + 4 × corners stations.
            AppendProfileCorner(er, hz - er, er, 180f, 90f, corners, sz, nSz);
            AppendProfileEdge(er, hz, t - er, hz, 0f, 1f, edge, sz, nSz);
            AppendProfileCorner(t - er, hz - er, er, 90f, 0f, corners, sz, nSz);
            AppendProfileEdge(t, hz - er, t, -(hz - er), 1f, 0f, edge, sz, nSz);
            AppendProfileCorner(t - er, -(hz - er), er, 0f, -90f, corners, sz, nSz);
            AppendProfileEdge(t - er, -hz, er, -hz, 0f, -1f, edge, sz, nSz);
            AppendProfileCorner(er, -(hz - er), er, -90f, -180f, corners, sz, nSz);
            AppendProfileEdge(0f, -(hz - er), 0f, hz - er, -1f, 0f, edge, sz, nSz);
        }

        /// <summary>
        /// Adds evenly spaced points from the start toward the end, leaving out the end, all with
        /// the same normal. Example: segments 2 adds u = 0 and u = 0.5.
        /// </summary>
        static void AppendProfileEdge(
            float s0, float z0, float s1, float z1,
            float ns, float nz, int segments,
            List<Vector2> sz, List<Vector2> nSz)
        {
            for (int i = 0; i < segments; i++)
            {
                float u = (float)i / segments;
                sz.Add(new Vector2(Mathf.Lerp(s0, s1, u), Mathf.Lerp(z0, z1, u)));
                nSz.Add(new Vector2(ns, nz));
            }
        }

        /// <summary>
        /// Adds arc points around (cs, cz) from deg0 toward deg1, leaving out the end, with the
        /// radial direction as the normal. A zero radius stacks every point on the centre while the
        /// normals still sweep. The zero-area triangles this makes are rejected by
        /// TryAddOrientedTri.
        /// </summary>
        static void AppendProfileCorner(
            float cs, float cz, float radius,
            float deg0, float deg1, int segments,
            List<Vector2> sz, List<Vector2> nSz)
        {
            if (segments <= 0) return;
            for (int i = 0; i < segments; i++)
            {
                float u = (float)i / segments;
                float a = Mathf.Lerp(deg0, deg1, u) * Mathf.Deg2Rad;
                var dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                sz.Add(radius > 1e-6f
                    ? new Vector2(cs, cz) + dir * radius
                    : new Vector2(cs, cz));
                nSz.Add(dir);
            }
        }

        /// <summary>
        /// Samples an axis from −half to half. Beyond ±inner the samples are offset by
        /// radius·tan of evenly stepped angles up to 45°.
        /// </summary>
        public static float[] BuildAxisSamples(float half, float inner, float radius, int seg)
        {
            var samples = new float[2 * seg + 2];
            for (int i = 0; i <= seg; i++)
            {
                float linear = 1f - (float)i / seg;         // -half → -inner in raw space
                // Seen from the inner box, a raw offset of radius·tan(θ) past inner lies at angle
                // θ from the face normal. Projection therefore spaces the arc vertices evenly up
                // to 45°, and the neighbouring face covers the other 45°.
                float theta = linear * (Mathf.PI * 0.25f);
                samples[i] = -inner - radius * Mathf.Tan(theta);
            }
            samples[seg + 1] = inner;
            for (int i = 1; i <= seg; i++)
            {
                float linear = (float)i / seg;              // inner → +half in raw space
                float theta = linear * (Mathf.PI * 0.25f);
                samples[seg + 1 + i] = inner + radius * Mathf.Tan(theta);
            }
            // The ends are set exactly to ±half so they match the neighbouring face despite
            // rounding in tan.
            samples[0] = -half;
            samples[samples.Length - 1] = half;
            return samples;
        }

        /// <summary>
        /// Emits four vertices per face so each face keeps its own flat normal and UVs. Each face
        /// is indexed 0-1-2 and 0-2-3 relative to its first vertex.
        /// </summary>
        static void AppendSharpSolidBox(
            List<Vector3> verts,
            List<Vector3> norms,
            List<Vector2> uvs,
            List<int> tris,
            float hx,
            float hy,
            float hz,
            SolidUvMode uvMode)
        {
            int baseIndex = verts.Count;
            Vector3[] p =
            {
                new Vector3(-hx, -hy, hz), new Vector3(hx, -hy, hz), new Vector3(hx, hy, hz), new Vector3(-hx, hy, hz),
                new Vector3(hx, -hy, -hz), new Vector3(-hx, -hy, -hz), new Vector3(-hx, hy, -hz), new Vector3(hx, hy, -hz),
                new Vector3(-hx, hy, hz), new Vector3(hx, hy, hz), new Vector3(hx, hy, -hz), new Vector3(-hx, hy, -hz),
                new Vector3(-hx, -hy, -hz), new Vector3(hx, -hy, -hz), new Vector3(hx, -hy, hz), new Vector3(-hx, -hy, hz),
                new Vector3(hx, -hy, hz), new Vector3(hx, -hy, -hz), new Vector3(hx, hy, -hz), new Vector3(hx, hy, hz),
                new Vector3(-hx, -hy, -hz), new Vector3(-hx, -hy, hz), new Vector3(-hx, hy, hz), new Vector3(-hx, hy, -hz)
            };
            Vector3[] n =
            {
                Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward,
                Vector3.back, Vector3.back, Vector3.back, Vector3.back,
                Vector3.up, Vector3.up, Vector3.up, Vector3.up,
                Vector3.down, Vector3.down, Vector3.down, Vector3.down,
                Vector3.right, Vector3.right, Vector3.right, Vector3.right,
                Vector3.left, Vector3.left, Vector3.left, Vector3.left
            };
            verts.AddRange(p);
            norms.AddRange(n);

            // fixedAxis comes from the face normal, and only +Z vertices are display candidates.
            for (int vi = 0; vi < 24; vi++)
            {
                Vector3 ln = n[vi];
                uvs.Add(SolidUv(p[vi], ln, hx, hy, hz, FaceAxis(ln), uvMode,
                    ln == Vector3.forward));
            }

            int[] indices =
            {
                0, 1, 2, 0, 2, 3,
                4, 5, 6, 4, 6, 7,
                8, 9, 10, 8, 10, 11,
                12, 13, 14, 12, 14, 15,
                16, 17, 18, 16, 18, 19,
                20, 21, 22, 20, 22, 23
            };
            for (int k = 0; k < indices.Length; k++) tris.Add(baseIndex + indices[k]);
        }

        /// <summary>
        /// Builds each of the six faces as its own grid of (2·seg + 2)² points pushed onto the
        /// rounded surface, so seg 3 gives 64 vertices per face and 384 in all. Neighbouring grids
        /// produce coincident positions and normals along their shared edges, but those vertices
        /// are not shared.
        /// </summary>
        static void AppendRoundedSolidBox(
            List<Vector3> verts,
            List<Vector3> norms,
            List<Vector2> uvs,
            List<int> tris,
            float hx,
            float hy,
            float hz,
            float r,
            int seg,
            SolidUvMode uvMode)
        {
            var half = new Vector3(hx, hy, hz);
            // Direction-from-inner-box is the exact outward surface normal for the
            // constructed rounded offset surface.
            var inner = half - Vector3.one * r;

            void AddProjectedFace(int fixedAxis, float fixedSign,
                int uAxis, int vAxis, float[] uSamples, float[] vSamples, bool displayFace)
            {
                int start = verts.Count;
                for (int vi = 0; vi < vSamples.Length; vi++)
                for (int ui = 0; ui < uSamples.Length; ui++)
                {
                    var raw = Vector3.zero;
                    // The raw point lies on the unrounded box face. Clamping it to the inner box
                    // gives that box's nearest point.
                    raw[fixedAxis] = fixedSign * half[fixedAxis];
                    raw[uAxis] = uSamples[ui];
                    raw[vAxis] = vSamples[vi];
                    var cp = new Vector3(
                        Mathf.Clamp(raw.x, -inner.x, inner.x),
                        Mathf.Clamp(raw.y, -inner.y, inner.y),
                        Mathf.Clamp(raw.z, -inner.z, inner.z));
                    // Flat-region points lie exactly r from the clamp point along the face axis,
                    // so p equals raw there. Edge and corner points move onto the sphere of radius
                    // r around the clamp point.
                    var n = (raw - cp).normalized;
                    var p = cp + n * r;
                    verts.Add(p);
                    norms.Add(n);
                    uvs.Add(SolidUv(p, n, hx, hy, hz, fixedAxis, uvMode, displayFace));
                }
                int stride = uSamples.Length;
                for (int vi = 0; vi < vSamples.Length - 1; vi++)
                for (int ui = 0; ui < uSamples.Length - 1; ui++)
                {
                    int a = start + vi * stride + ui;
                    int b = a + 1;
                    int c = a + stride;
                    int d = c + 1;
                    // Faces with mirrored u/v axes, such as back and left, would come out
                    // inside-out with one fixed order. Each cell therefore compares its first
                    // triangle's geometric normal with the normal at a and swaps the winding when
                    // they disagree.
                    if (Vector3.Dot(Vector3.Cross(verts[b] - verts[a], verts[d] - verts[a]), norms[a]) < 0f)
                    {
                        tris.Add(a); tris.Add(d); tris.Add(b);
                        tris.Add(a); tris.Add(c); tris.Add(d);
                    }
                    else
                    {
                        tris.Add(a); tris.Add(b); tris.Add(d);
                        tris.Add(a); tris.Add(d); tris.Add(c);
                    }
                }
            }

            var xSamples = BuildAxisSamples(hx, inner.x, r, seg);
            var ySamples = BuildAxisSamples(hy, inner.y, r, seg);
            var zSamples = BuildAxisSamples(hz, inner.z, r, seg);
            // Only the front grid is flagged as the display face.
            AddProjectedFace(2, 1f, 0, 1, xSamples, ySamples, true);   // front
            AddProjectedFace(2, -1f, 0, 1, xSamples, ySamples, false); // back
            AddProjectedFace(1, 1f, 0, 2, xSamples, zSamples, false);  // top
            AddProjectedFace(1, -1f, 0, 2, xSamples, zSamples, false); // bottom
            AddProjectedFace(0, 1f, 2, 1, zSamples, ySamples, false);  // right
            AddProjectedFace(0, -1f, 2, 1, zSamples, ySamples, false); // left
        }

        static Vector2 SolidUv(Vector3 position, Vector3 normal, float hx, float hy, float hz,
            int fixedAxis, SolidUvMode uvMode, bool isDisplayCandidate)
        {
            // Vertices outside the display region get (−1, −1), outside the 0–1 range of the
            // display face.
            if (uvMode == SolidUvMode.SoftbodyDisplayFace)
            {
                // Orthographic +Z (center/front) face, XY from mesh coords (no face-center normal).
                if (isDisplayCandidate && fixedAxis == 2 && normal.z > 0.5f)
                {
                    // u is mirrored on X, so x = hx gives 0 and x = −hx gives 1. v goes from 0 at
                    // −hy to 1 at hy.
                    float u = 1f - ((position.x / hx) * 0.5f + 0.5f);
                    float v = (position.y / hy) * 0.5f + 0.5f;
                    return new Vector2(u, v);
                }

                return new Vector2(-1f, -1f);
            }

            // Metric and None modes project onto the two axes other than the dominant normal axis,
            // offset by the half-extents so values start at 0. Example: hx 0.5 and x 0.2 give u
            // 0.7. Ties favour Z, then Y.
            float ax = Mathf.Abs(normal.x), ay = Mathf.Abs(normal.y), az = Mathf.Abs(normal.z);
            if (az >= ax && az >= ay) return new Vector2(position.x + hx, position.y + hy);
            if (ay >= ax) return new Vector2(position.x + hx, position.z + hz);
            return new Vector2(position.z + hz, position.y + hy);
        }

        /// <summary>
        /// Uses the same dominant-axis rule as the metric UVs, returning 2 for Z, 1 for Y and 0 for
        /// X, with ties favouring Z and then Y.
        /// </summary>
        static int FaceAxis(Vector3 normal)
        {
            float ax = Mathf.Abs(normal.x), ay = Mathf.Abs(normal.y), az = Mathf.Abs(normal.z);
            if (az >= ax && az >= ay) return 2;
            if (ay >= ax) return 1;
            return 0;
        }

        /// <summary>
        /// Walks the rectangle anticlockwise with Y up, starting at the left end of the bottom
        /// straight and taking each side followed by the arc after it. Each piece omits its end
        /// point, giving 4 × edge + 4 × corners points, each with an outward unit normal.
        /// </summary>
        public static void SampleRoundedRectPath(
            float cx, float cy, float hx, float hy, float radius,
            int cornerSegments, int edgeSegments,
            List<Vector2> points, List<Vector2> outwardNormals)
        {
            points.Clear();
            outwardNormals.Clear();

            // The radius stays just under the smaller half-extent so the straight runs keep a
            // positive length.
            float r = Mathf.Min(Mathf.Max(0f, radius), Mathf.Min(hx, hy) - 1e-5f);
            int edge = Mathf.Max(1, edgeSegments);
            int corners = Mathf.Max(0, cornerSegments);
            float innerExtentX = hx - r;
            float innerExtentY = hy - r;

            AppendEdge(cx - innerExtentX, cy - hy, cx + innerExtentX, cy - hy, 0f, -1f, edge, points, outwardNormals);
            AppendCorner(cx + innerExtentX, cy - innerExtentY, r, -90f, 0f, corners, points, outwardNormals);
            AppendEdge(cx + hx, cy - innerExtentY, cx + hx, cy + innerExtentY, 1f, 0f, edge, points, outwardNormals);
            AppendCorner(cx + innerExtentX, cy + innerExtentY, r, 0f, 90f, corners, points, outwardNormals);
            AppendEdge(cx + innerExtentX, cy + hy, cx - innerExtentX, cy + hy, 0f, 1f, edge, points, outwardNormals);
            AppendCorner(cx - innerExtentX, cy + innerExtentY, r, 90f, 180f, corners, points, outwardNormals);
            AppendEdge(cx - hx, cy + innerExtentY, cx - hx, cy - innerExtentY, -1f, 0f, edge, points, outwardNormals);
            AppendCorner(cx - innerExtentX, cy - innerExtentY, r, 180f, 270f, corners, points, outwardNormals);
        }

        static void AppendEdge(
            float x0, float y0, float x1, float y1, float nx, float ny, int segments,
            List<Vector2> points, List<Vector2> outwardNormals)
        {
            for (int i = 0; i < segments; i++)
            {
                float t = (float)i / segments;
                points.Add(new Vector2(Mathf.Lerp(x0, x1, t), Mathf.Lerp(y0, y1, t)));
                outwardNormals.Add(new Vector2(nx, ny));
            }
        }

        /// <summary>
        /// A near-zero radius places every arc sample on the centre while the normals still sweep.
        /// </summary>
        static void AppendCorner(
            float cx, float cy, float radius, float deg0, float deg1, int segments,
            List<Vector2> points, List<Vector2> outwardNormals)
        {
            if (segments <= 0) return;
            for (int i = 0; i < segments; i++)
            {
                float t = (float)i / segments;
                float a = Mathf.Lerp(deg0, deg1, t) * Mathf.Deg2Rad;
                var dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                points.Add(radius > 1e-6f ? new Vector2(cx, cy) + dir * radius : new Vector2(cx, cy));
                outwardNormals.Add(dir);
            }
        }

        /// <summary>Append a quad (4 verts, 2 tris) with a single flat normal, in metric coordinates.
        /// UVs are in the same metric units so they're directly usable as lightmap UVs.</summary>
        static void AppendMetricQuad(
            List<Vector3> verts, List<Vector3> norms, List<Vector2> uvs, List<int> tris,
            Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal, bool invertWinding)
        {
            AppendMetricQuad(verts, norms, uvs, tris, a, b, c, d, normal, normal, normal, normal, invertWinding);
        }

        /// <summary>
        /// UV width and height are the lengths of ab and ad, so the metric UVs assume a rectangle.
        /// With invertWinding the vertices go in as a, d, c, b with negated normals, and each
        /// corner keeps its usual UV, with a at (0,0) and c at (w,h).
        /// </summary>
        static void AppendMetricQuad(
            List<Vector3> verts, List<Vector3> norms, List<Vector2> uvs, List<int> tris,
            Vector3 a, Vector3 b, Vector3 c, Vector3 d,
            Vector3 na, Vector3 nb, Vector3 nc, Vector3 nd,
            bool invertWinding)
        {
            float w = Vector3.Distance(a, b);
            float h = Vector3.Distance(a, d);
            int baseIndex = verts.Count;
            if (invertWinding)
            {
                // Negate per-vertex normals to keep shading consistent with flipped winding.
                verts.Add(a); verts.Add(d); verts.Add(c); verts.Add(b);
                norms.Add(-na); norms.Add(-nd); norms.Add(-nc); norms.Add(-nb);
                uvs.Add(new Vector2(0f, 0f)); uvs.Add(new Vector2(0f, h));
                uvs.Add(new Vector2(w, h));    uvs.Add(new Vector2(w, 0f));
            }
            else
            {
                verts.Add(a); verts.Add(b); verts.Add(c); verts.Add(d);
                norms.Add(na); norms.Add(nb); norms.Add(nc); norms.Add(nd);
                uvs.Add(new Vector2(0f, 0f)); uvs.Add(new Vector2(w, 0f));
                uvs.Add(new Vector2(w, h));   uvs.Add(new Vector2(0f, h));
            }
            tris.Add(baseIndex);     tris.Add(baseIndex + 1); tris.Add(baseIndex + 2);
            tris.Add(baseIndex);     tris.Add(baseIndex + 2); tris.Add(baseIndex + 3);
        }

        /// <summary>
        /// Like <see cref="AppendMetricQuad"/> but each triangle picks its own winding
        /// to agree with the averaged normal of its three vertices.
        /// </summary>
        static void AppendMetricQuadIndependentTris(
            List<Vector3> verts, List<Vector3> norms, List<Vector2> uvs, List<int> tris,
            Vector3 a, Vector3 b, Vector3 c, Vector3 d,
            Vector3 na, Vector3 nb, Vector3 nc, Vector3 nd,
            bool invertWinding)
        {
            // Negating the normals is enough to flip the result, because the triangle order below
            // is chosen from them.
            if (invertWinding)
            {
                na = -na; nb = -nb; nc = -nc; nd = -nd;
            }

            float w = Vector3.Distance(a, b);
            float h = Vector3.Distance(a, d);
            int baseIndex = verts.Count;
            verts.Add(a); verts.Add(b); verts.Add(c); verts.Add(d);
            norms.Add(na); norms.Add(nb); norms.Add(nc); norms.Add(nd);
            uvs.Add(new Vector2(0f, 0f)); uvs.Add(new Vector2(w, 0f));
            uvs.Add(new Vector2(w, h));   uvs.Add(new Vector2(0f, h));

            // The quad is first split along a–c, and if either triangle has area, the other
            // diagonal is not tried. Example: when a and b coincide, as at a zero-radius fillet,
            // only a–c–d is kept.
            bool tri012 = TryAddOrientedTri(tris, baseIndex, 0, 1, 2, a, b, c, na, nb, nc);
            bool tri023 = TryAddOrientedTri(tris, baseIndex, 0, 2, 3, a, c, d, na, nc, nd);
            if (tri012 || tri023) return;

            // Both triangles on this diagonal are degenerate — try the other diagonal.
            TryAddOrientedTri(tris, baseIndex, 0, 1, 3, a, b, d, na, nb, nd);
            TryAddOrientedTri(tris, baseIndex, 1, 2, 3, b, c, d, nb, nc, nd);
        }

        /// <summary>
        /// Rejects triangles whose cross product has a squared length under 1e-16. It then keeps or
        /// reverses the given order so the geometric normal points along the summed vertex normals,
        /// or keeps the order when those normals cancel.
        /// </summary>
        static bool TryAddOrientedTri(
            List<int> tris, int baseIndex,
            int i0, int i1, int i2,
            Vector3 p0, Vector3 p1, Vector3 p2,
            Vector3 n0, Vector3 n1, Vector3 n2)
        {
            var cross = Vector3.Cross(p1 - p0, p2 - p0);
            if (cross.sqrMagnitude < 1e-16f) return false;
            var avgNormal = n0 + n1 + n2;
            if (avgNormal.sqrMagnitude < 1e-8f) avgNormal = cross;
            if (Vector3.Dot(cross, avgNormal) < 0f)
            {
                tris.Add(baseIndex + i0);
                tris.Add(baseIndex + i2);
                tris.Add(baseIndex + i1);
            }
            else
            {
                tris.Add(baseIndex + i0);
                tris.Add(baseIndex + i1);
                tris.Add(baseIndex + i2);
            }
            return true;
        }
    }
}
