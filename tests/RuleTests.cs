using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using aabb = fenvoTo.engine.physics.aabb;
using heightmap = fenvoTo.engine.physics.heightmap;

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

        [Fact]
        public void MipMapsOfAWideTextureAreReadFromInsideTheBaseImage()
        {
            Texture2D wide = new Texture2D(null, 8, 4, 0, TextureUsage.None, SurfaceFormat.Color);
            engine.render.texture.MakeMipMap(wide, new uint[8 * 4]);
        }

        [Fact]
        public void HeightMapSetConvertsEverySampleOfANarrowMapAndBoxesItsShore()
        {
            Texture2D hbase = Play.Game.Content.Load<Texture2D>("terrian\\hbase");
            float[] raw = new float[2048 * 2048];
            hbase.GetData(raw);
            // A map 1024 wide and 4096 deep, flat at 200 but for the sea (a zero sample is -200) over
            // half of its first 64x64 block.
            float[] samples = (float[])raw.Clone();
            for (int z = 0; z < 64; z++)
                for (int x = 0; x < 32; x++)
                    samples[x + z * 1024] = 0.0f;
            WithHeightMap(() =>
            {
                try
                {
                    hbase.SetData(samples);
                    heightmap.Set(1024, 4096, 64, new Vector3(1024 * 16, 0, 4096 * 16));
                }
                finally
                {
                    hbase.SetData(raw);
                }
                int wrong = Enumerable.Range(0, samples.Length).FirstOrDefault(i => heightmap.m_HeightMap[i] != samples[i] * 4000.0f - 200.0f, -1);
                Assert.Equal(-1, wrong);
                aabb shore = Play.Get<aabb[][]>(typeof(heightmap), "m_GridAABB")[0][0];
                Assert.InRange(-200.0f, shore.m_Minima.Y, shore.m_Maxima.Y);
                Assert.InRange(200.0f, shore.m_Minima.Y, shore.m_Maxima.Y);
            });
        }

        [Fact]
        public void AWaterHitLiesOnTheRayInWorldUnits()
        {
            // Flat land at 200 with sea (-200) under world X and Z from 0 to 2048.
            float[] map = Enumerable.Repeat(200.0f, 2048 * 2048).ToArray();
            for (int z = 0; z < 64; z++)
                for (int x = 0; x < 64; x++)
                    map[x + z * 2048] = -200.0f;
            WithHeightMap(() =>
            {
                heightmap.m_SizeZ = 2048;
                heightmap.m_SizeX = 2048;
                heightmap.m_Scale = 64;
                heightmap.m_HeightMap = map;
                heightmap.m_Setup = true;
                Vector3 p0 = new Vector3(1000, 100, 1000);
                Vector3 dir = new Vector3(1, -1, 0);
                dir.Normalize();
                Vector3 normal = Vector3.Zero;
                Vector3 hit = Vector3.Zero;
                float t = heightmap.Intersect(p0, dir, ref normal, ref hit);
                Assert.True(hit.Y < -16.0f);
                Assert.True((p0 + dir * t - hit).Length() < 0.01f);
            });
        }

        /// <summary>
        /// Runs a test on the height map, then puts back every static of it as it was (last to
        /// first, so m_SizeZ goes back before m_SizeX and a running game never reads past its map).
        /// </summary>
        private static void WithHeightMap(Action test)
        {
            FieldInfo[] fields = typeof(heightmap).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => !f.IsLiteral).ToArray();
            object[] saved = fields.Select(f => f.GetValue(null)).ToArray();
            try
            {
                test();
            }
            finally
            {
                for (int i = fields.Length - 1; i >= 0; i--)
                    fields[i].SetValue(null, saved[i]);
            }
        }
    }
}
