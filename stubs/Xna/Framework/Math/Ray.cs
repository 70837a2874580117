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

    }
}
