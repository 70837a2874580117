using Microsoft.Xna.Framework;
using Xunit;

namespace fenvoTo.Tests
{
    /// <summary>
    /// The rules the jobs rest on, through the game's own code, without running the game.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void RayTriangleHitsMissesAndIgnoresWhatIsBehind()
        {
            Vector3 v0 = new Vector3(-10, 0, -10);
            Vector3 v1 = new Vector3(10, 0, -10);
            Vector3 v2 = new Vector3(0, 0, 10);
            Vector3 orig = new Vector3(0, 50, 0);
            Vector3 down = -Vector3.UnitY;
            Vector3 up = Vector3.UnitY;
            Vector3 beside = new Vector3(100, 50, 0);
            float t = 0;

            Assert.True(engine.math.math.IntersectRayTriangle(ref orig, ref down, ref v0, ref v1, ref v2, ref t));
            Assert.Equal(50.0f, t, 3);
            Assert.False(engine.math.math.IntersectRayTriangle(ref beside, ref down, ref v0, ref v1, ref v2, ref t));
            Assert.False(engine.math.math.IntersectRayTriangle(ref orig, ref up, ref v0, ref v1, ref v2, ref t));
        }
    }
}
