// Stands in for XNA 3.1: Microsoft.Xna.Framework.PlaneIntersectionType.
namespace Microsoft.Xna.Framework
{
    public enum PlaneIntersectionType
    {
        Front = 0,
        Back = 1,
        Intersecting = 2,
    }
}
