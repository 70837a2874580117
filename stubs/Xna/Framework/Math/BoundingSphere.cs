// Stands in for XNA 3.1: Microsoft.Xna.Framework.BoundingSphere.
using System;

namespace Microsoft.Xna.Framework
{
    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        /// <summary>The smallest sphere holding both.</summary>
        public static BoundingSphere CreateMerged(BoundingSphere original, BoundingSphere additional)
        {
            Vector3 offset = additional.Center - original.Center;
            float distance = offset.Length();
            if (distance + additional.Radius <= original.Radius)
                return original;
            if (distance + original.Radius <= additional.Radius)
                return additional;
            float radius = (distance + original.Radius + additional.Radius) * 0.5f;
            Vector3 center = original.Center + offset * ((radius - original.Radius) / distance);
            return new BoundingSphere(center, radius);
        }

        /// <summary>
        /// Distance along the ray (in units of its direction's length) to the first point inside
        /// the sphere: 0 when the ray starts inside, null when the ray misses.
        /// </summary>
        public float? Intersects(Ray ray)
        {
            Vector3 offset = ray.Position - Center;
            float c = offset.LengthSquared() - Radius * Radius;
            if (c <= 0.0f)
                return 0.0f;
            float a = ray.Direction.LengthSquared();
            float b = Vector3.Dot(offset, ray.Direction);
            if (b >= 0.0f || a == 0.0f)
                return null;
            float discriminant = b * b - a * c;
            if (discriminant < 0.0f)
                return null;
            return (-b - (float)Math.Sqrt(discriminant)) / a;
        }

        public bool Intersects(BoundingSphere sphere)
        {
            float sum = Radius + sphere.Radius;
            return (sphere.Center - Center).LengthSquared() <= sum * sum;
        }

        public void Intersects(ref BoundingSphere sphere, out bool result)
        {
            result = Intersects(sphere);
        }

        public PlaneIntersectionType Intersects(Plane plane)
        {
            return plane.Intersects(this);
        }
    }
}
