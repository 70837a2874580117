// Stands in for XNA 3.1: Microsoft.Xna.Framework.BoundingFrustum (src only declares a field of this type).
namespace Microsoft.Xna.Framework
{
    public class BoundingFrustum
    {
    }
}
