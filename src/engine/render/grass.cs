using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvoTo.engine.physics;

namespace fenvoTo.engine.render
{
    /// <summary>
    /// A square grid of grass cells that follows the eye. Every cell draws the same blade patch
    /// from one shared vertex buffer, placed by vecWorldPos; the blade roots take their height
    /// from the terrain height map in the vertex shader.
    /// </summary>
    public class grass
    {
        private int m_NumGridX;
        private int m_NumGridZ;
        private float m_GridSize;
        private int m_NumBlades;
        private VertexDeclaration m_VertexDeclaration;
        private VertexBuffer m_VertBuff;
        // One box is reused for every cell's plane test on the update thread; the debug box is
        // only touched by RenderAABB on the render thread.
        private aabb m_CellBox = new aabb();
        private aabb m_DebugBox = new aabb();
        // World-space origins of the cells that passed culling, per data-queue slot, so the
        // renderer reads one slot while the update thread fills another.
        private Vector3[][] m_VisibleCells = new Vector3[Game1.MAX_DATA_QUEUE][];
        private int[] m_NumVisible = new int[Game1.MAX_DATA_QUEUE];

        /// <summary>
        /// Builds numGridX by numGridZ cells of gridSize units, each holding bladesX by bladesZ
        /// blades on a jittered sub-grid. The blades are stored in random order, so drawing only
        /// the first part of the buffer still covers the whole cell evenly.
        /// </summary>
        public void SetGrid(int numGridX, int numGridZ, float gridSize, int bladesX, int bladesZ)
        {
            this.m_NumGridX = numGridX;
            this.m_NumGridZ = numGridZ;
            this.m_GridSize = gridSize;
            for (int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
            {
                this.m_VisibleCells[i] = new Vector3[numGridX * numGridZ];
                this.m_NumVisible[i] = 0;
            }
            // The cell box spans the terrain's whole height range, as terrian does, because the
            // blade heights are only known in the shader.
            Vector3[] corners = new Vector3[] { Vector3.Zero, new Vector3(gridSize, 0f, gridSize) };
            this.m_CellBox.Set(corners, 2, 1f);
            this.m_CellBox.ResetMinMaxY(-1000f, 4000f);
            this.m_DebugBox.Set(corners, 2, 1f);
            this.m_DebugBox.ResetMinMaxY(-1000f, 4000f);

            Random rand = new Random(1);
            int numBlades = bladesX * bladesZ;
            int[] order = new int[numBlades];
            for (int i = 0; i < numBlades; i++)
            {
                order[i] = i;
            }
            for (int i = numBlades - 1; i > 0; i--)
            {
                int j = rand.Next(i + 1);
                int swap = order[i];
                order[i] = order[j];
                order[j] = swap;
            }
            // Each blade is one quad of two triangles, six vertices in a triangle list.
            VERT_GRASS[] verts = new VERT_GRASS[numBlades * 6];
            float stepX = gridSize / bladesX;
            float stepZ = gridSize / bladesZ;
            int index = 0;
            for (int k = 0; k < numBlades; k++)
            {
                int bx = order[k] % bladesX;
                int bz = order[k] / bladesX;
                Vector3 root = new Vector3((bx + (float) rand.NextDouble()) * stepX, 0f, (bz + (float) rand.NextDouble()) * stepZ);
                float scale = 0.6f + ((float) rand.NextDouble() * 0.8f);
                Matrix turn = Matrix.CreateRotationY((float) (rand.NextDouble() * Math.PI));
                Vector3 side = Vector3.Transform(new Vector3(3f * scale, 0f, 0f), turn);
                Vector3 up = new Vector3(0f, 24f * scale, 0f);
                // Normal.W is 0 at the root and 1 at the tip, so the shader sways only the tip.
                VERT_GRASS bottomLeft = new VERT_GRASS(-side, new Vector4(0f, 1f, 0f, 0f), root, 0f, 1f);
                VERT_GRASS bottomRight = new VERT_GRASS(side, new Vector4(0f, 1f, 0f, 0f), root, 1f, 1f);
                VERT_GRASS topLeft = new VERT_GRASS(up - side, new Vector4(0f, 1f, 0f, 1f), root, 0f, 0f);
                VERT_GRASS topRight = new VERT_GRASS(up + side, new Vector4(0f, 1f, 0f, 1f), root, 1f, 0f);
                verts[index++] = bottomLeft;
                verts[index++] = topLeft;
                verts[index++] = bottomRight;
                verts[index++] = bottomRight;
                verts[index++] = topLeft;
                verts[index++] = topRight;
            }
            this.m_NumBlades = numBlades;
            this.m_VertexDeclaration = new VertexDeclaration(Game1.GetDevice(), VERT_GRASS.VertexElements);
            this.m_VertBuff = new VertexBuffer(Game1.GetDevice(), VERT_GRASS.SizeInBytes * verts.Length, BufferUsage.None);
            this.m_VertBuff.SetData<VERT_GRASS>(verts);
        }

        /// <summary>
        /// Culls the cells for the data-queue slot being filled and flags it with grassUpdate. It
        /// runs at most once per slot until the update thread clears the flag.
        /// </summary>
        public void UpdateGrid(float gameTime)
        {
            Game1.m_UpdateMutex.WaitOne();
            int qi = Game1.m_DataQueueUpdate;
            if (Game1.m_DataQueue[qi].grassUpdate)
            {
                Game1.m_UpdateMutex.ReleaseMutex();
                return;
            }
            Vector3 eyePos = Game1.m_DataQueue[qi].eyePos;
            Plane nearPlane = Game1.m_DataQueue[qi].nearPlane;
            Plane leftPlane = Game1.m_DataQueue[qi].leftPlane;
            Plane rightPlane = Game1.m_DataQueue[qi].rightPlane;
            Game1.m_UpdateMutex.ReleaseMutex();

            // Snaps the eye to the cell size so the grid moves in whole cells, then puts the eye's
            // cell in the middle. For example, X = 1300 with 128-unit cells and 16 cells gives
            // 10 * 128 - 8 * 128 = 256.
            Vector3 origin = Vector3.Zero;
            if (this.m_GridSize > 0f)
            {
                origin.X = (((int) (eyePos.X / this.m_GridSize)) - (this.m_NumGridX / 2)) * this.m_GridSize;
                origin.Z = (((int) (eyePos.Z / this.m_GridSize)) - (this.m_NumGridZ / 2)) * this.m_GridSize;
            }
            this.m_NumVisible[qi] = 0;
            for (int x = 0; x < this.m_NumGridX; x++)
            {
                for (int z = 0; z < this.m_NumGridZ; z++)
                {
                    Vector3 cell = new Vector3(origin.X + (x * this.m_GridSize), 0f, origin.Z + (z * this.m_GridSize));
                    this.m_CellBox.SetOffset(cell);
                    // Like terrian, a cell is kept when its box passes the near, left and right
                    // planes; the grid's own size bounds the range.
                    if (this.m_CellBox.Intersect(nearPlane) && this.m_CellBox.Intersect(leftPlane) && this.m_CellBox.Intersect(rightPlane))
                    {
                        this.m_VisibleCells[qi][this.m_NumVisible[qi]] = cell;
                        this.m_NumVisible[qi]++;
                    }
                }
            }

            Game1.m_UpdateMutex.WaitOne();
            Game1.m_DataQueue[qi].grassUpdate = true;
            Game1.m_UpdateMutex.ReleaseMutex();
        }

        /// <summary>
        /// Draws the cells culled for slot rqIndex. density is the share of each cell's blades
        /// drawn, 1 for all. The caller binds the height map and wind to the vertex textures.
        /// </summary>
        public void DrawGrid(GameTime gameTime, float density, int rqIndex)
        {
            // Two triangles per blade, taken from the front of the shuffled buffer.
            int numPrimitives = ((int) (this.m_NumBlades * density)) * 2;
            if ((numPrimitives <= 0) || (this.m_NumVisible[rqIndex] == 0))
            {
                return;
            }
            Matrix view = Game1.m_DataQueue[rqIndex].view;
            Matrix projection = Game1.m_DataQueue[rqIndex].projection;
            Game1.EffectParametersStruct effectParams = Game1.GetEffectParams();
            effectParams.m_matViewProj.SetValue(view * projection);
            Game1.GetEffect().CurrentTechnique = effectParams.m_T_TerrainGrassGrid;
            // Blades are single quads, so both faces are drawn.
            Game1.GetDevice().RenderState.CullMode = CullMode.None;
            Game1.GetDevice().VertexDeclaration = this.m_VertexDeclaration;
            Game1.GetDevice().Vertices[0].SetSource(this.m_VertBuff, 0, VERT_GRASS.SizeInBytes);
            Game1.GetEffect().Begin();
            for (int i = 0; i < this.m_NumVisible[rqIndex]; i++)
            {
                Vector3 cell = this.m_VisibleCells[rqIndex][i];
                effectParams.m_vecWorldPos.SetValue(new Vector4(cell.X, 0f, cell.Z, 1f));
                Game1.GetEffect().CommitChanges();
                foreach (EffectPass pass in Game1.GetEffect().CurrentTechnique.Passes)
                {
                    pass.Begin();
                    Game1.GetDevice().DrawPrimitives(PrimitiveType.TriangleList, 0, numPrimitives);
                    pass.End();
                }
            }
            Game1.GetEffect().End();
            Game1.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        /// <summary>
        /// Debug view: draws the box of every cell visible in the render slot with the debug model,
        /// which is loaded on first use.
        /// </summary>
        public void RenderAABB()
        {
            Game1.m_UpdateMutex.WaitOne();
            int rqIndex = Game1.m_DataQueueRender;
            Game1.m_UpdateMutex.ReleaseMutex();
            if (!this.m_DebugBox.m_Init)
            {
                this.m_DebugBox.Initialize();
            }
            for (int i = 0; i < this.m_NumVisible[rqIndex]; i++)
            {
                this.m_DebugBox.SetOffset(this.m_VisibleCells[rqIndex][i]);
                this.m_DebugBox.Draw();
            }
        }
    }
}
