// Stands in for XNA 3.1: Microsoft.Xna.Framework.BoundingBox.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>Axis-aligned box from Min to Max.</summary>
    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        public bool Intersects(BoundingBox box)
        {
            return Max.X >= box.Min.X && Min.X <= box.Max.X
                && Max.Y >= box.Min.Y && Min.Y <= box.Max.Y
                && Max.Z >= box.Min.Z && Min.Z <= box.Max.Z;
        }

        /// <summary>True when the point of the box nearest the centre is within the radius.</summary>
        public bool Intersects(BoundingSphere sphere)
        {
            Vector3 nearest;
            nearest.X = Math.Min(Math.Max(sphere.Center.X, Min.X), Max.X);
            nearest.Y = Math.Min(Math.Max(sphere.Center.Y, Min.Y), Max.Y);
            nearest.Z = Math.Min(Math.Max(sphere.Center.Z, Min.Z), Max.Z);
            return (nearest - sphere.Center).LengthSquared() <= sphere.Radius * sphere.Radius;
        }

        public PlaneIntersectionType Intersects(Plane plane)
        {
            return plane.Intersects(this);
        }

        /// <summary>Distance along the ray to the box (0 when the ray starts inside), or null.</summary>
        public float? Intersects(Ray ray)
        {
            float near = 0.0f;
            float far = float.MaxValue;
            if (!Slab(ray.Position.X, ray.Direction.X, Min.X, Max.X, ref near, ref far))
                return null;
            if (!Slab(ray.Position.Y, ray.Direction.Y, Min.Y, Max.Y, ref near, ref far))
                return null;
            if (!Slab(ray.Position.Z, ray.Direction.Z, Min.Z, Max.Z, ref near, ref far))
                return null;
            return near;
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (Math.Abs(direction) < 1E-06f)
                return origin >= min && origin <= max;
            float t1 = (min - origin) / direction;
            float t2 = (max - origin) / direction;
            if (t1 > t2)
            {
                float swap = t1;
                t1 = t2;
                t2 = swap;
            }
            near = Math.Max(near, t1);
            far = Math.Min(far, t2);
            return near <= far;
        }
    }
}
