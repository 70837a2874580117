using System;

using Microsoft.Xna.Framework;

using fenvoTo.engine.input;
using fenvoTo.engine.physics;

namespace fenvoTo.engine.render
{
    /// <summary>
    /// Rocks scattered over the walkable land. They share one prop model and are kept in a grid of
    /// cells, each cell holding the rocks that lie in it. Everything is static, so the tests from
    /// the player, the enemies and the projectiles see the same rocks.
    /// </summary>
    public class rocks
    {
        /// <summary>
        /// 8 x 8 cells of 8192 units cover the 0..65536 square that the user map describes.
        /// </summary>
        private const int NUM_ROCK_GRIDXZ = 8;
        private const float ROCK_GRID_SIZE = 65536.0f / NUM_ROCK_GRIDXZ;
        private const int MAX_ROCKS_IN_GRID = 6;

        /// <summary>
        /// One render flag per data queue slot, the same count as prop.m_PropTransform.
        /// </summary>
        private const int NUM_SLOTS = 3;

        // Rocks closer than this (squared) are drawn and answer the ray test.
        private const float RENDER_DIS_SQR = 9000.0f * 9000.0f;
        // Rocks in the same cell stay at least this far apart (squared).
        private const float SPACING_SQR = 1500.0f * 1500.0f;
        // Rocks stay at least this far (squared) from the places in m_KeepClear.
        private const float KEEP_CLEAR_SQR = 1200.0f * 1200.0f;

        /// <summary>
        /// Places the player must reach, kept free of rocks: the camps (sheds.cs), the cabins
        /// (cabins.cs), the gun nests (mgnest.cs), the crop fields (canplants.cs), the pilot
        /// (farmers.cs) and the two spots tree.cs keeps clear. Copies of those positions, since
        /// their tables are private; Y is ignored.
        /// </summary>
        private static Vector3[] m_KeepClear =
        {
                                        new Vector3(59960, 0, 18950), new Vector3(13554, 0, 30617), new Vector3(29650, 0, 6460),
                                        new Vector3(31984, 0, 28724), new Vector3(43620, 0, 52990), new Vector3(61850, 0, 41520),
                                        new Vector3(48000, 0, 37000),                                           //CAMPS
                                        new Vector3(19230, 0, 6840), new Vector3(35018, 0, 35970), new Vector3(51586, 0, 49800),
                                        new Vector3(51977, 0, 52200), new Vector3(47690, 0, 47630),             //CABINS
                                        new Vector3(27850, 0, 11900), new Vector3(37842, 0, 45924),             //GUN NESTS
                                        new Vector3(45380, 0, 22175), new Vector3(39300, 0, 33150), new Vector3(29100, 0, 29525),
                                        new Vector3(60200, 0, 50080),                                           //CROP FIELDS
                                        new Vector3(17350, 0, 36985),                                           //PILOT
                                        new Vector3(13900, 0, 46000), new Vector3(14600, 0, 44500)              //TREE CLEARINGS
        };

        private static Random m_Rand;                                           //MY OWN LOCAL RANDOM GENERATOR

        private static prop m_RockProp = new prop();

        private static RockGRidStruct[] m_RockGrid = new RockGRidStruct[NUM_ROCK_GRIDXZ * NUM_ROCK_GRIDXZ];

        /// <summary>
        /// Loads the rock prop and drops the rocks onto the terrain. Must run after heightmap.Set
        /// and FPS.Initialize, which fills the user map read here.
        /// </summary>
        public void Initialize()
        {
            //FIXED SEED, SO THE ROCKS LIE IN THE SAME PLACES EVERY RUN
            m_Rand = new Random(23);

            m_RockProp.Initialize("models\\Props\\rock00", "textures\\rock00", "textures\\rock00");

            Vector3 normal = Vector3.Zero;

            for (int x = 0; x < NUM_ROCK_GRIDXZ; x++)
            {
                for (int z = 0; z < NUM_ROCK_GRIDXZ; z++)
                {
                    int lx = x + z * NUM_ROCK_GRIDXZ;

                    m_RockGrid[lx].numRocks = 0;
                    m_RockGrid[lx].rocks = new RockStruct[MAX_ROCKS_IN_GRID];

                    // Next's upper bound is exclusive, so each cell tries 2 to MAX_ROCKS_IN_GRID
                    // spots; the ones that are not walkable or too steep are dropped.
                    int num = m_Rand.Next(2, MAX_ROCKS_IN_GRID + 1);
                    for (int cc = 0; cc < num; cc++)
                    {
                        Vector3 position;
                        // A 256-unit margin keeps rocks inside their cell and off the map edge.
                        position.X = x * ROCK_GRID_SIZE + m_Rand.Next(256, (int)ROCK_GRID_SIZE - 256);
                        position.Y = 0.0f;
                        position.Z = z * ROCK_GRID_SIZE + m_Rand.Next(256, (int)ROCK_GRID_SIZE - 256);
                        float yaw = (float)(m_Rand.NextDouble() * Math.PI * 2.0);

                        // The user map is read at 128 units per texel with a row stride of 512,
                        // as fps.cs does; a zero alpha byte means the player can not walk there.
                        int index = ((int)(position.Z / 128.0f)) * 512 + (int)(position.X / 128.0f);
                        if ((fps.m_UserMap[index] & 0xff000000) < 1)
                            continue;
                        // A nonzero green byte marks a minefield; rocks stay out of those.
                        if ((fps.m_UserMap[index] & 0x0000ff00) > 0)
                            continue;

                        bool skip = false;
                        foreach (Vector3 clear in m_KeepClear)
                        {
                            Vector3 dif = position - clear;
                            dif.Y = 0.0f;
                            if (dif.LengthSquared() < KEEP_CLEAR_SQR)
                            {
                                skip = true;
                                break;
                            }
                        }
                        // The extraction point, where the helicopter lands at the end.
                        Vector3 exit = position - helicopter.m_Route2[0];
                        exit.Y = 0.0f;
                        if (exit.LengthSquared() < KEEP_CLEAR_SQR)
                            skip = true;

                        for (int i = 0; i < m_RockGrid[lx].numRocks; i++)
                        {
                            Vector3 dif = position - m_RockGrid[lx].rocks[i].pos;
                            dif.Y = 0.0f;
                            if (dif.LengthSquared() < SPACING_SQR)
                            {
                                skip = true;
                                break;
                            }
                        }
                        if (skip)
                            continue;

                        // Ground more than about 25.8 degrees from level is too steep, as for the
                        // trees.
                        position.Y = heightmap.Intersect(position, ref normal);
                        if (Vector3.Dot(normal, Vector3.UnitY) < 0.90f)
                            continue;

                        int n = m_RockGrid[lx].numRocks;
                        m_RockGrid[lx].rocks[n].pos = position;
                        // Sunk a little so the base does not float on uneven ground.
                        m_RockGrid[lx].rocks[n].pos.Y -= 8.0f;
                        m_RockGrid[lx].rocks[n].yaw = yaw;
                        m_RockGrid[lx].rocks[n].model = m_RockProp;
                        m_RockGrid[lx].rocks[n].render = new bool[NUM_SLOTS];
                        m_RockGrid[lx].rocks[n].searched = false;
                        m_RockGrid[lx].numRocks++;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the render flags of the given queue slot by distance from the eye. Cells whose
        /// nearest point is out of range clear all their rocks without testing each one.
        /// </summary>
        public void Update(float gameTime, int rqIndex)
        {
            Vector3 eyepos = fps.GetEyePos();

            for (int lx = 0; lx < NUM_ROCK_GRIDXZ * NUM_ROCK_GRIDXZ; lx++)
            {
                float cellX = (lx % NUM_ROCK_GRIDXZ) * ROCK_GRID_SIZE;
                float cellZ = (lx / NUM_ROCK_GRIDXZ) * ROCK_GRID_SIZE;

                // Distance on the ground from the eye to the nearest point of the cell.
                float dx = Math.Max(0.0f, Math.Max(cellX - eyepos.X, eyepos.X - (cellX + ROCK_GRID_SIZE)));
                float dz = Math.Max(0.0f, Math.Max(cellZ - eyepos.Z, eyepos.Z - (cellZ + ROCK_GRID_SIZE)));
                bool cellNear = (dx * dx + dz * dz) < RENDER_DIS_SQR;

                for (int i = 0; i < m_RockGrid[lx].numRocks; i++)
                {
                    m_RockGrid[lx].rocks[i].render[rqIndex] = false;

                    if (cellNear)
                    {
                        Vector3 dif = eyepos - m_RockGrid[lx].rocks[i].pos;

                        if (dif.LengthSquared() < RENDER_DIS_SQR)      //NOTE LENGTH IS SQUARED
                        {
                            m_RockGrid[lx].rocks[i].render[rqIndex] = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the rocks flagged for this slot; prop.Draw picks the technique for passes 1, 2
        /// and 3.
        /// </summary>
        public void Draw(int renderPass, int rqIndex)
        {
            for (int lx = 0; lx < NUM_ROCK_GRIDXZ * NUM_ROCK_GRIDXZ; lx++)
            {
                for (int i = 0; i < m_RockGrid[lx].numRocks; i++)
                {
                    if (m_RockGrid[lx].rocks[i].render[rqIndex])
                    {
                        Matrix rockTmp = Matrix.CreateRotationY(m_RockGrid[lx].rocks[i].yaw);

                        rockTmp.Translation = m_RockGrid[lx].rocks[i].pos;

                        m_RockProp.m_PropTransform[rqIndex] = rockTmp;
                        m_RockProp.Draw(renderPass, rqIndex);
                    }
                }
            }
        }

        /// <summary>
        /// The player's push-back test. Returns the smallest squared distance from pos to a rock's
        /// collision sphere centre, writes pos minus that centre to vecTo and copies the rock into
        /// rock. When no rock is near it returns 12000 squared and leaves vecTo and rock untouched
        /// (rock.model stays null).
        /// </summary>
        public static float Intersect(ref Vector3 pos, ref Vector3 vecTo, ref RockStruct rock)
        {
            float phyRadius = 0.0f;

            return Nearest(ref pos, ref vecTo, ref rock, ref phyRadius);
        }

        /// <summary>
        /// The enemies' avoidance test, the same shape as prop.DistanceSqr: the smallest squared
        /// distance to a rock's collision sphere centre, with pos minus that centre in vecTo and
        /// the sphere's radius in r. 12000 squared means nothing is near.
        /// </summary>
        public static float Intersect(ref Vector3 pos, ref Vector3 vecTo, ref float r)
        {
            RockStruct rock = new RockStruct();

            return Nearest(ref pos, ref vecTo, ref rock, ref r);
        }

        /// <summary>
        /// Searches only the 3 x 3 cells around pos, so every rock within a cell's width is found
        /// wherever the player or the enemy is, rendered or not. As in prop.DistanceSqr, the
        /// sphere centre takes the rock's translation only.
        /// </summary>
        private static float Nearest(ref Vector3 pos, ref Vector3 vecTo, ref RockStruct rock, ref float phyRadius)
        {
            float sqrDist = 12000.0f * 12000.0f;

            int cx = (int)Math.Floor(pos.X / ROCK_GRID_SIZE);
            int cz = (int)Math.Floor(pos.Z / ROCK_GRID_SIZE);

            for (int x = cx - 1; x <= cx + 1; x++)
            {
                for (int z = cz - 1; z <= cz + 1; z++)
                {
                    if ((x < 0) || (z < 0) || (x >= NUM_ROCK_GRIDXZ) || (z >= NUM_ROCK_GRIDXZ))
                        continue;

                    int lx = x + z * NUM_ROCK_GRIDXZ;

                    for (int i = 0; i < m_RockGrid[lx].numRocks; i++)
                    {
                        foreach (PhysicsElement physElem in m_RockGrid[lx].rocks[i].model.PropPhysics)
                        {
                            Vector3 position = pos - (physElem.bSphere.Center + m_RockGrid[lx].rocks[i].pos);

                            float tmp = position.LengthSquared();
                            if (tmp < sqrDist)
                            {
                                sqrDist = tmp;
                                vecTo = position;
                                phyRadius = physElem.bSphere.Radius;
                                rock = m_RockGrid[lx].rocks[i];
                            }
                        }
                    }
                }
            }

            return sqrDist;
        }

        /// <summary>
        /// Ray test against the rocks rendered in the update slot. Unlike the camps it keeps the
        /// nearest hit: lineParam and normal are written from it, and prop.IntersectRay sets
        /// prop.m_MaterialHitType. On a miss nothing is written.
        /// </summary>
        public static bool Intersect(ref Vector3 pos, ref Vector3 dir, ref Vector3 normal, ref float lineParam)
        {
            Game1.m_UpdateMutex.WaitOne();
            int renderIndex = Game1.m_DataQueueUpdate;
            Game1.m_UpdateMutex.ReleaseMutex();

            bool hit = false;
            float hitDist = 0.0f;
            Vector3 hitNormal = Vector3.Zero;

            for (int lx = 0; lx < NUM_ROCK_GRIDXZ * NUM_ROCK_GRIDXZ; lx++)
            {
                for (int i = 0; i < m_RockGrid[lx].numRocks; i++)
                {
                    if (m_RockGrid[lx].rocks[i].render[renderIndex])
                    {
                        Matrix rockTmp = Matrix.CreateRotationY(m_RockGrid[lx].rocks[i].yaw);

                        rockTmp.Translation = m_RockGrid[lx].rocks[i].pos;

                        float tmpDist = 0.0f;
                        Vector3 tmpNormal = Vector3.Zero;
                        if (m_RockProp.IntersectRay(ref pos, ref dir, ref tmpNormal, ref tmpDist, ref rockTmp))
                        {
                            if (!hit || (tmpDist < hitDist))
                            {
                                hit = true;
                                hitDist = tmpDist;
                                hitNormal = tmpNormal;
                            }
                        }
                    }
                }
            }

            if (hit)
            {
                lineParam = hitDist;
                normal = hitNormal;
            }

            return hit;
        }
    }
}
