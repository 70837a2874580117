// Stands in for XNA 3.1: Microsoft.Xna.Framework.BoundingBox (src hands one to Plane.Intersects).
namespace Microsoft.Xna.Framework
{
    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;
    }
}
