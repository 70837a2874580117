// Small math helpers used across the engine. Everything is static and keeps no state apart from the
// shared random generator, so the update, render and terrain threads may all call in at once.
using System;
using Microsoft.Xna.Framework;

namespace fenvoTo.engine.math
{
    public static class math
    {
        // Below this the ray runs parallel to the triangle's plane.
        private const float RAY_PARALLEL_EPSILON = 1.0e-7f;

        /// <summary>
        /// Linear blend from a (t = 0) to b (t = 1).
        /// </summary>
        public static float fltLerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Linear blend from a (t = 0) to b (t = 1).
        /// </summary>
        public static Vector3 Vec3Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Unsigned angle between a and b in radians, 0 to pi. Neither needs to be normalized; a
        /// zero-length vector gives 0. Callers add the sign themselves.
        /// </summary>
        public static double AngleBetweenVectors(Vector3 a, Vector3 b)
        {
            double lengths = (double)a.Length() * (double)b.Length();
            if (lengths <= 0.0)
            {
                return 0.0;
            }
            double cos = Vector3.Dot(a, b) / lengths;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        /// <summary>
        /// Ray against triangle, both faces. On a hit in front of orig (t >= 0) it sets t so that the
        /// hit point is orig + dir * t and returns true; on a miss t is left as it was. With dir
        /// normalized, as all callers pass it, t is the distance along the ray.
        /// </summary>
        public static bool IntersectRayTriangle(ref Vector3 orig, ref Vector3 dir, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref float t)
        {
            Vector3 edge1 = v1 - v0;
            Vector3 edge2 = v2 - v0;
            Vector3 pvec = Vector3.Cross(dir, edge2);
            float det = Vector3.Dot(edge1, pvec);
            if (det > -RAY_PARALLEL_EPSILON && det < RAY_PARALLEL_EPSILON)
            {
                return false;
            }
            float invDet = 1.0f / det;

            // Barycentric coordinates of the hit: u toward v1, v toward v2.
            Vector3 tvec = orig - v0;
            float u = Vector3.Dot(tvec, pvec) * invDet;
            if (u < 0.0f || u > 1.0f)
            {
                return false;
            }
            Vector3 qvec = Vector3.Cross(tvec, edge1);
            float v = Vector3.Dot(dir, qvec) * invDet;
            if (v < 0.0f || u + v > 1.0f)
            {
                return false;
            }

            float dist = Vector3.Dot(edge2, qvec) * invDet;
            if (dist < 0.0f)
            {
                return false;
            }
            t = dist;
            return true;
        }

        /// <summary>
        /// Fills v with a random unit direction, evenly spread over the sphere.
        /// </summary>
        public static void RandomVector(ref Vector3 v)
        {
            double y = Random.Shared.NextDouble() * 2.0 - 1.0;
            double angle = Random.Shared.NextDouble() * 2.0 * Math.PI;
            double r = Math.Sqrt(1.0 - y * y);
            v.X = (float)(r * Math.Cos(angle));
            v.Y = (float)y;
            v.Z = (float)(r * Math.Sin(angle));
        }
    }
}
