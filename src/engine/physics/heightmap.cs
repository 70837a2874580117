/*
 * Holds a static terrain heightmap: Set loads the height texture as floats, converts the samples
 * to world heights and builds a grid of bounding boxes over 64 by 64 sample blocks. Intersect(pos,
 * normal) samples the height and slope under a point. Intersect(p0, dir, ...) marches a ray across
 * the cells until it hits a triangle, water or the edge. Both Intersect overloads return 0 until
 * Set has run, and both double their input position before dividing by m_Scale to find a cell.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvoTo.engine.math;

namespace fenvoTo.engine.physics
{
    public class heightmap
    {

        //SCALE & POSITIONS IN HEIGHTMAP SPACE
        public const float HEIGHT_MAP_SCALE = 131072.0f;
        /// <summary>
        /// A raw sample becomes sample times 4000 minus SEA_LEVEL; for example, 0.5 becomes 1800
        /// and 0 becomes -200.
        /// </summary>
        public const float HEIGHT_SCALE = 4000.0f;  //HEIGHT SCALE
        public const float SEA_LEVEL = 200f;        //SEA LEVEL OFFSET
        
        /// <summary>
        /// Checked by both Intersect overloads; set only at the end of Set, once the array and
        /// boxes are built.
        /// </summary>
        public static bool m_Setup = false;               //FALSE IF THIS HEIGHTMAP WAS NOT SETUP YET

        public static float m_SizeX;                //SIZE OF HEIGHTMAP IN ACTUAL UNITS
        public static float m_SizeZ;                //SIZE OF HEIGHTMAP IN ACTUAL UNITS
        public static float m_Scale;                //SCALE BETWEEN ACTUAL UNITS AND HEIGHTMAP
        public static float m_ScaleX;
        public static float m_ScaleZ;
        public static Vector3 m_Center;             //CENTER POINT IN ACTUAL UNITS
        /// <summary>
        /// Both bounds are the center plus or minus half of size times scale on X and Z, with Y
        /// left at 0.
        /// </summary>
        public static Vector3 m_Minima;             //MINIUM INDEX IN ACTUAL UNITS
        public static Vector3 m_Maxima;             //MAXIMUM SIZE IN ACTUAL UNITS

        /// <summary>
        /// Stored row by row, with index x + z * sizeX and length sizeX * sizeZ.
        /// </summary>
        public static float[] m_HeightMap;          //ACTUAL HEIGHTMAP POINTER
                
        /// <summary>
        /// Number of 64-sample blocks per axis, minus one; for example, a size of 1024 gives 15, so
        /// samples 960 to 1023 fall outside every box.
        /// </summary>
        private static int m_GridSizeX;
        private static int m_GridSizeZ;
        /// <summary>
        /// Jagged array indexed first by X block and then by Z block.
        /// </summary>
        private static aabb[][] m_GridAABB;


        public static void Initialize()
        {                        
        }

        public static void Update(GameTime gameTime)
        {
        }

        public static void Draw()
        {
        }


        /// <summary>
        /// Sets the sizes, loads and converts the heights and builds the block boxes; it must run
        /// before any Intersect call gives real heights.
        /// </summary>
        public static void Set(float sizeX, float sizeZ, float scale, Vector3 center)
        {
            m_SizeX = sizeX;                //SETUP SIZE VARIABLES
            m_SizeZ = sizeZ;
            m_Scale = scale;
            m_Center = center;

            m_ScaleX = sizeX / (center.X * 2.0f);
            m_ScaleZ = sizeZ / (center.Z * 2.0f);


            //SET UP MIN-MAX THINGAMABOBS
            m_Minima = new Vector3(center.X - (sizeX * scale * 0.5f),
                                   0.0f,
                                   center.Z - (sizeZ * scale * 0.5f));
            m_Maxima = new Vector3(center.X + (sizeX * scale * 0.5f),
                                   0.0f,
                                   center.Z + (sizeZ * scale * 0.5f));

            //NEW THE ACTUAL HIEGHTMAP
            m_HeightMap = new float[(int)(sizeX * sizeZ)];                            

            //LOAD THE HEIGHT MAP TEXTURE INTO THE HEIGHTMAP ARRAY
            //READ IN HEIGHT MAP DATA
            Texture2D hbase = Program.GetGame().Content.Load<Texture2D>("terrian\\hbase");
            // The texture's contents are read as raw floats straight into the array, one per
            // sample.
            hbase.GetData<float>(m_HeightMap);


            //PERFORM THE ACTUAL CONVERSION to whatever scale and sea level
            for (int iX = 0; iX < (int)m_SizeX; iX++)
            {
                for (int iZ = 0; iZ < (int)m_SizeZ; iZ++)
                {
                    // Indexed x + z * sizeX, as in the rest of the class.
                    int idx = iX + (iZ * (int)m_SizeX);
                    // Converts in place; calling Set again reloads the texture, so samples are
                    // never scaled twice.
                    m_HeightMap[idx] = (m_HeightMap[idx] * HEIGHT_SCALE) - SEA_LEVEL;
                }
            }


            m_GridSizeX = ((int)(m_SizeX / 64.0f)) - 1;
            m_GridSizeZ = ((int)(m_SizeZ / 64.0f)) - 1;

            m_GridAABB = new aabb[m_GridSizeX][];
            for (int x = 0; x < m_GridSizeX; x++)
            {
                m_GridAABB[x] = new aabb[m_GridSizeZ];                
            }

            for (int x = 0; x < m_GridSizeX; x++)
            {
                for (int z = 0; z < m_GridSizeZ; z++)
                {
                    Vector3[] minMax = new Vector3[2];

                    // Box X and Z extents run from the block index times 64 times m_Scale and are
                    // not shifted by m_Minima.
                    float tmod = 64 * m_Scale;
                    minMax[0].X = x *64 * m_Scale;
                    minMax[0].Z = z*64 * m_Scale;
                    
                    minMax[1].X = x * 64 * m_Scale + tmod;
                    minMax[1].Z = z * 64 * m_Scale + tmod;
                    
                    // The minimum starts very high and the maximum very low, so the first sample
                    // sets both.
                    minMax[0].Y = 1000000.0f;
                    minMax[1].Y = -1000000.0f;
                    for (int x2 = 0; x2 < 64; x2++)
                    {
                        for (int z2 = 0; z2 < 64; z2++)
                        {
                            int x1 = x * 64 + x2;
                            int z1 = z * 64 + z2;

                            int idx = x1 + (z1 * (int)m_SizeX);

                            if (minMax[0].Y > m_HeightMap[idx])
                            {
                                minMax[0].Y = m_HeightMap[idx];
                            }
                            if (minMax[1].Y < m_HeightMap[idx])
                            {
                                minMax[1].Y = m_HeightMap[idx];
                            }                            
                        }
                    }

                    // The min and max heights are doubled for the halving in Set and pushed out by
                    // a tenth of their size, so the box encloses its samples whatever their sign.
                    minMax[0].Y = (minMax[0].Y * 2.0f) - Math.Abs(minMax[0].Y * 0.10f);
                    // For example, a maximum of 500 becomes 1000 + 50 = 1050, and a minimum of
                    // -100 becomes -200 - 10 = -210.
                    minMax[1].Y = (minMax[1].Y * 2.0f) + Math.Abs(minMax[1].Y * 0.10f);


                    m_GridAABB[x][z] = new aabb();
                    m_GridAABB[x][z].Initialize();
                    m_GridAABB[x][z].Set(minMax,2,0.5f);                    
                }
            }

            m_Setup = true;
        }
        
        /// <summary>
        /// Returns the height under a point, interpolated toward one neighbour per axis, and writes
        /// the slope normal; the result is in raw heightmap height units.
        /// </summary>
        public static float Intersect(Vector3 pos, ref Vector3 normal)
        {
            if (!m_Setup)
            {
                return 0.0f;                        //RETURN 0.0 if height map not setup yet
            }

            pos *= 2.0f;
                        
            float trueX = pos.X;
            float trueY = pos.Z;
            
            // Cell coordinates after doubling; casting to int truncates toward zero, so a negative
            // coordinate lands in cell 0 after clamping.
            float relX = trueX / m_Scale;
            float relY = trueY / m_Scale;
            
            int inx = (int)relX;                            
            int iny = (int)relY;

            // Holds minus the fractional part for positive coordinates. It picks the neighbour
            // ahead (inx + 1) when the point is past the cell start, and the one behind when it
            // sits exactly on it.
            float relXx = inx - relX;
            float relYy = iny - relY;

            int nx = inx - 1;
            if (relXx < 0.0f)
            {
                nx = inx + 1;
            }
            int ny = iny - 1;
            if (relYy < 0.0f)
            {
                ny = iny + 1;
            }
            
            // All four indices are clamped to the grid; at an edge the neighbour can equal the
            // cell itself, which gives a flat slope on that axis.
            if (inx < 0)
            {
                inx = 0;
            }
            else if (inx >= m_SizeX)
            {
                inx = (int)m_SizeX - 1;            
            }

            if (iny < 0)
            {
                iny = 0;
            }
            else if (iny >= m_SizeZ)
            {
                iny = (int)m_SizeZ - 1;            
            }

            if (nx < 0)
            {
                nx = 0;
            }
            else if (nx >= m_SizeX)
            {
                nx = (int)m_SizeX - 1;
            }

            if (ny < 0)
            {
                ny = 0;
            }
            else if (ny >= m_SizeZ)
            {
                ny = (int)m_SizeZ - 1;
            }


            int idx = inx + (int)(iny * m_SizeX);
            int idxx = nx + (int)(iny * m_SizeX);
            int idxy = inx + (int)(ny * m_SizeX);

            //COMPUTE FOR NORMALS                        
            Vector3 p0 = new Vector3(0.0f, 0.0f, 0.0f);
            Vector3 p1 = new Vector3(m_Scale, 0.0f, 0.0f);
            Vector3 p2 = new Vector3(0.0f, 0.0f, m_Scale);
            
            p0.Y = m_HeightMap[idx];
            // A neighbour on the lower side is mirrored to the upper side, keeping the slope.
            p1.Y = (nx < inx) ? (2.0f * p0.Y) - m_HeightMap[idxx] : m_HeightMap[idxx];
            p2.Y = (ny < iny) ? (2.0f * p0.Y) - m_HeightMap[idxy] : m_HeightMap[idxy];

            Vector3 res1 = p1 - p0;
            Vector3 res2 = p2 - p0;
            normal = Vector3.Cross(res1, res2);
            // The cross product of (s, dy1, 0) and (0, dy2, s) points downward, so it is negated.
            // On flat ground the result is (0, s squared, 0), which normalizes to UnitY.
            normal *= -1.0f;
            normal.Normalize();

            float yVal = m_HeightMap[idx];
            
            float yr = ((yVal - m_HeightMap[idxx]) * relXx);
            float yb = ((yVal - m_HeightMap[idxy]) * relYy);
                                   
            // Each axis adds its own linear step toward its neighbour. For example, relX 10.25
            // gives inx 10 and relXx -0.25, so the height becomes h10 + 0.25 * (h11 - h10).
            yVal += yr + yb;
            
            return yVal;
        }

        /// <summary>
        /// Marches the doubled ray from 0.33 * m_Scale in steps of 0.75 * m_Scale up to 16000. It
        /// returns the hit parameter, or 1000000 on a miss, in which case normal and hitPoint are
        /// left untouched.
        /// </summary>
        public static float Intersect(Vector3 p0, Vector3 dir, ref Vector3 normal, ref Vector3 hitPoint)
        {
            if (!m_Setup)
            {
                return 0.0f;                        //RETURN 0.0 if height map not setup yet
            }

            Vector3 p0Scaled = p0 * 2.0f;

            float IRAY_NO_HIT = 1000000.0f;
            float incFactor = m_Scale * 0.33f;
            float lineParam = incFactor;
            
            Vector3 hitTest = p0;

            while (lineParam < 16000.0f)
            {
                hitTest = p0Scaled + (dir * lineParam);

                int inx = (int)(hitTest.X) / (int)m_Scale;
                int iny = (int)(hitTest.Z) / (int)m_Scale;

                // Cells within 2 of the grid edge end the march as a miss, which also keeps the +1
                // neighbour indices inside the array.
                if ((inx < 2) ||
                    (iny < 2) ||                    
                    (inx > (m_SizeX - 2.0f)) ||
                    (iny > (m_SizeZ - 2.0f)))
                {
                    return IRAY_NO_HIT;
                }
                                                
                float localX = (hitTest.X % m_Scale)/m_Scale;
                float localZ = (hitTest.Z % m_Scale)/m_Scale;
                int idx = inx + (iny * (int)m_SizeX);
                int idxx = (inx + 1) + (iny * (int)m_SizeX);
                int idxy = inx + ((iny + 1) * (int)m_SizeX);
                int idxxy = (inx + 1) + ((iny + 1) * (int)m_SizeX);
                                

                float l1 = MathHelper.Lerp(m_HeightMap[idx], m_HeightMap[idxx], localX);
                float l2 = MathHelper.Lerp(m_HeightMap[idxy], m_HeightMap[idxxy], localX);
                float lfin = MathHelper.Lerp(l1, l2, localZ);
                               
                // A point below -16 in world height is treated as a water hit; the point and the
                // parameter are halved back to world units before they are returned.
                if ((hitTest.Y * 0.5f) < -16.0f)
                {
                    hitPoint = hitTest;
                    hitPoint.X *= 0.5f;
                    hitPoint.Y *= 0.5f;
                    hitPoint.Z *= 0.5f;
                    normal = Vector3.UnitY;
                    return lineParam * 0.5f;
                }

                Vector3 a = Vector3.Zero;
                Vector3 b = Vector3.Zero;
                Vector3 c = Vector3.Zero;

                // The triangle corners are placed at cell index times half of m_Scale, with
                // heights taken straight from the array, and are tested against the original
                // unscaled p0 and dir.
                a.X = inx * (m_Scale * 0.5f);
                a.Y = m_HeightMap[idx];
                a.Z = iny * (m_Scale * 0.5f);

                b.X = (inx+1) * (m_Scale * 0.5f);
                b.Y = m_HeightMap[idxx];
                b.Z = iny * (m_Scale * 0.5f);

                c.X = inx * (m_Scale * 0.5f);
                c.Y = m_HeightMap[idxy];
                c.Z = (iny+1) * (m_Scale * 0.5f);

                float divTest = 0.0f;
                // A hit returns the triangle's own parameter and point, with UnitY as the normal
                // rather than the triangle's facing.
                if (math.math.IntersectRayTriangle(ref p0, ref dir, ref a, ref b, ref c, ref divTest))
                {
                    normal = Vector3.UnitY;
                    lineParam = divTest;                    
                    hitPoint = p0 + (dir * lineParam);
                    return lineParam;
                }

                a.X = (inx+1) * (m_Scale * 0.5f);
                a.Y = m_HeightMap[idxxy];
                a.Z = (iny+1) * (m_Scale * 0.5f);

                // The second triangle shares the diagonal edge from corner (inx+1, iny) to corner
                // (inx, iny+1) and covers the far corner.
                if (math.math.IntersectRayTriangle(ref p0, ref dir, ref c,ref b,ref a ,ref divTest))
                {
                    normal = Vector3.UnitY;
                    lineParam = divTest;
                    hitPoint = p0 + (dir * lineParam);
                    return lineParam;
                }

                // Only reached when both triangles miss; the next sample moves 0.75 of a cell
                // along the doubled ray.
                lineParam += m_Scale * 0.75f;
            }
                        
            return IRAY_NO_HIT;
        }        
    }
}
