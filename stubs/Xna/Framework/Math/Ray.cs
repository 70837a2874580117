// Stands in for XNA 3.1: Microsoft.Xna.Framework.Ray.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        public float? Intersects(BoundingSphere sphere)
        {
            return sphere.Intersects(this);
        }

        public float? Intersects(BoundingBox box)
        {
            return box.Intersects(this);
        }

        /// <summary>Distance along the ray to the plane, or null when parallel to it or the plane is behind.</summary>
        public float? Intersects(Plane plane)
        {
            float along = Vector3.Dot(plane.Normal, Direction);
            if (Math.Abs(along) < 1E-05f)
                return null;
            float t = -(Vector3.Dot(plane.Normal, Position) + plane.D) / along;
            if (t < 0.0f)
                return null;
            return t;
        }
    }
}
