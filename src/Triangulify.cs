/*
| This code uses the ear clipping algorithm to mesh any 
| Vector2 list into a triangle array. However, it 
| retains initial vertexes.
*/        
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace InfiniteDoodle {
    static class Triangulify {
        /// <summary>
        /// Returns true with three contour indices per triangle in result, or false for fewer than
        /// three points or when no ear is found; on false, result keeps any triangles already cut.
        /// </summary>
        public static bool Process(List<Vector2> contour, out List<short> result) {
            result = new List<short>();
            if (contour.Count < 3)
                return false;

            int[] V = new int[contour.Count];
            int i;
            for (i = 0; i < contour.Count; i++)
                V[i] = i;

            // V holds the remaining vertices in positive-area order: a positive signed area keeps
            // input order, otherwise indices are reversed, so three points give {2,1,0}.
            if (0.0f < Area(contour))
                for (i = 0; i < contour.Count; i++)
                    V[i] = i;
            else
                for (int j = 0; j < contour.Count; j++)
                    V[j] = (contour.Count - 1) - j;

            int nv = contour.Count;
            // repeat allows two passes round the remaining vertices without cutting an ear and
            // resets after each cut, so a contour with no ear returns false instead of looping
            // forever.
            int repeat = 2 * nv;
            int count = 0;
            int v = nv - 1;
            while (nv > 2) {
                if ((repeat--) <= 0)
                    return false;

                // u, v, w are consecutive positions in V, wrapping past the end; v moves on one
                // place per loop.
                int u = v;
                if (nv <= u) u = 0;
                v = u + 1;
                if (nv <= v) v = 0;
                int w = v + 1;
                if (nv <= w) w = 0;

                if (Snip(contour, u, v, w, nv, V)) {
                    int a, b, c;
                    a = V[u]; b = V[v]; c = V[w];
                    // Triangles are stored c, b, a, reversing the ear's winding.
                    result.Add((short)c);
                    result.Add((short)b);
                    result.Add((short)a);
                    count++;
                    // Shifting later entries down one place drops the ear tip V[v] from the ring.
                    int m, n = v;
                    for (m = v + 1; m < nv; m++) {
                        V[n] = V[m];
                        n++;
                    }
                    nv--;
                    repeat = 2 * nv;
                }
            }
            return true;
        }

        /// <summary>
        /// Shoelace sum over every edge, including the closing edge from the last point to the
        /// first; its sign gives the winding.
        /// </summary>
        private static float Area(List<Vector2> contour) {
            int count = contour.Count;
            float area = 0.0f;
            int p = count - 1;
            for (int q = 0; q < count; ) {
                area += contour[p].X * contour[q].Y - contour[q].X * contour[p].Y;
                p = q++;
            }
            return area * 0.5f;
        }

        /// <summary>
        /// Rejects the ear when u, v, w turn against the positive-area winding or any other
        /// remaining vertex lies in or on the triangle; collinear triples pass the turn test.
        /// </summary>
        private static bool Snip(List<Vector2> contour, int u, int v, int w, int n, int[] V) {
            int i;
            float Ax = contour[V[u]].X;
            float Ay = contour[V[u]].Y;

            float Bx = contour[V[v]].X;
            float By = contour[V[v]].Y;

            float Cx = contour[V[w]].X;
            float Cy = contour[V[w]].Y;

            if (0.0f > (((Bx - Ax) * (Cy - Ay)) - ((By - Ay) * (Cx - Ax))))
                return false;

            for (i = 0; i < n; i++) {
                if ((i == u) || (i == v) || (i == w))
                    continue;

                float Px = contour[V[i]].X;
                float Py = contour[V[i]].Y;
                if (InsideTriangle(Ax, Ay, Bx, By, Cx, Cy, Px, Py))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// P counts as inside when every edge cross product, taken round A, B, C, is non-negative,
        /// so points on an edge count as inside.
        /// </summary>
        private static bool InsideTriangle(float Ax, float Ay, float Bx, float By, float Cx, float Cy, float Px, float Py) {
            float ax = Cx - Bx; float ay = Cy - By;
            float bx = Ax - Cx; float by = Ay - Cy;
            float cx = Bx - Ax; float cy = By - Ay;
            float apx = Px - Ax; float apy = Py - Ay;
            float bpx = Px - Bx; float bpy = Py - By;
            float cpx = Px - Cx; float cpy = Py - Cy;

            float aCROSSbp = ax * bpy - ay * bpx;
            float cCROSSap = cx * apy - cy * apx;
            float bCROSScp = bx * cpy - by * cpx;

            return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
        }
    }
}
