/*
 * Holds the terrain's shared size, LOD and render constants along with two data holders.
 * TerrianGrid describes one grid cell, and TerrianAreaLOD groups cells under one LOD level. The
 * constants are mutable statics, and several of them are derived from each other when TC is first
 * used.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace fenvoTo.engine.render
{
    public static class TC
    {
        public static int MAP_HEIGHT_SIZE    = 2048;
	    public static float MAP_HEIGHT       = 36.0f;
	    public static float MAP_DEPTH        = 256.0f;
	    public static float MAP_SCALE        = 6.0f;

	    public static int NUM_GRID_X         = 8;
	    public static int NUM_GRID_Y         = 8;
	    public static int GRID_SIZE          = 64;
	    public static int GRID_SCALE         = 64;
        /// <summary>
        /// The fields initialise in textual order, so GRID_SIZE and GRID_SCALE are already set
        /// here. 4096 * sqrt(1.5) comes to about 5016.6.
        /// </summary>
        public static float GRID_RADIUS = (float)Math.Sqrt(TC.GRID_SIZE * TC.GRID_SCALE * (TC.GRID_SIZE * TC.GRID_SCALE) * 1.5f);



        public static int DW_MAX_DATA_QUEUE              = 3;
        public static int DW_INDEX_BUFF_MAX_LOD          = 4;

        public static int DW_INDEX_LOD_0                 = 1;
        public static int DW_INDEX_LOD_1                 = 2;
        public static int DW_INDEX_LOD_2                 = 3;
        public static int DW_INDEX_LOD_3                 = 4;
        public static int DW_INDEX_LOD_4                 = 5;

        /// <summary>
        /// These come to 4096, 8192, 12288, 16384 and 20480, which are multiples of one grid's
        /// world width.
        /// </summary>
        public static int LOD_0 = (GRID_SIZE*GRID_SCALE) * DW_INDEX_LOD_0;
        public static int LOD_1 = (GRID_SIZE*GRID_SCALE) * DW_INDEX_LOD_1;
        public static int LOD_2 = (GRID_SIZE*GRID_SCALE) * DW_INDEX_LOD_2;
        public static int LOD_3 = (GRID_SIZE*GRID_SCALE) * DW_INDEX_LOD_3;
        public static int LOD_4 = (GRID_SIZE*GRID_SCALE) * DW_INDEX_LOD_4;
	
	    public static int NUM_INDEX_BUFF_PER_GRID      = 16;
 

        // SHADOW MAP.
        public static int TEXTURE_SIZE               = 512;

        // RENDER STATES.
        public static int RENDER_NORMAL              = 1;
        public static int RENDER_REFLECT             = 2;
        public static int RENDER_REFRACT             = 3;
        public static int RENDER_SHADOWMAP           = 4;
        public static int RENDER_DEPTH               = 5;
    }
    public class TerrianGrid
    {
        public int m_NumPrimitives;

        /// <summary>
        /// There is one flag per data-queue slot. The length is read at construction, so changing
        /// DW_MAX_DATA_QUEUE later does not resize grids that already exist.
        /// </summary>
        public bool[] m_Render = new bool[TC.DW_MAX_DATA_QUEUE];

        public Vector3 m_Direction = new Vector3();

        public fenvoTo.engine.physics.aabb m_AABB = new fenvoTo.engine.physics.aabb();

        public Vector3[] m_Corners = new Vector3[4];

        public VertexBuffer m_VertBuff;
    }
    public class TerrianAreaLOD : dwObject
    {
        public float m_Radius;
        public float m_Scale;
        public int m_Size;
        public int m_Lod;
        public uint m_Flag;

        public int m_NumGrid;
        /// <summary>
        /// This is not allocated here, and it holds m_NumGrid cells once filled.
        /// </summary>
        public TerrianGrid[] m_Grid;
    }
}
