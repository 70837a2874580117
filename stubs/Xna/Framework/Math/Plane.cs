// Stands in for XNA 3.1: Microsoft.Xna.Framework.Plane.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>Points p on the plane satisfy Dot(Normal, p) + D = 0; Front is where that sum is positive.</summary>
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }

        /// <summary>Scales Normal to unit length, and D with it.</summary>
        public void Normalize()
        {
            float lengthSq = Normal.LengthSquared();
            if (Math.Abs(lengthSq - 1.0f) < 1.1920929E-07f)
                return;
            float inv = 1.0f / (float)Math.Sqrt(lengthSq);
            Normal *= inv;
            D *= inv;
        }

        /// <summary>Front or Back when the whole sphere is on that side; touching counts as Intersecting.</summary>
        public PlaneIntersectionType Intersects(BoundingSphere sphere)
        {
            float distance = Vector3.Dot(Normal, sphere.Center) + D;
            if (distance > sphere.Radius)
                return PlaneIntersectionType.Front;
            if (distance < -sphere.Radius)
                return PlaneIntersectionType.Back;
            return PlaneIntersectionType.Intersecting;
        }

        /// <summary>Front or Back when all eight corners are strictly on that side.</summary>
        public PlaneIntersectionType Intersects(BoundingBox box)
        {
            // The corner furthest along the normal and the one furthest against it.
            Vector3 most;
            Vector3 least;
            most.X = Normal.X >= 0.0f ? box.Max.X : box.Min.X;
            least.X = Normal.X >= 0.0f ? box.Min.X : box.Max.X;
            most.Y = Normal.Y >= 0.0f ? box.Max.Y : box.Min.Y;
            least.Y = Normal.Y >= 0.0f ? box.Min.Y : box.Max.Y;
            most.Z = Normal.Z >= 0.0f ? box.Max.Z : box.Min.Z;
            least.Z = Normal.Z >= 0.0f ? box.Min.Z : box.Max.Z;
            if (Vector3.Dot(Normal, least) + D > 0.0f)
                return PlaneIntersectionType.Front;
            if (Vector3.Dot(Normal, most) + D < 0.0f)
                return PlaneIntersectionType.Back;
            return PlaneIntersectionType.Intersecting;
        }
    }
}
