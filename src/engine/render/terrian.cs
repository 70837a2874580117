/*
 * Builds and draws a heightmap-textured terrain made of four nested rings of flat triangle-strip
 * grids, and bakes a packed normal and material-weight texture from a height map. Initialize loads
 * the textures and calls SetTerrianMesh, which fills one vertex buffer and one bounding box per
 * grid through SetVerticeTriangleStrip. Update reads the camera for one data-queue slot under
 * Game1.m_UpdateMutex, snaps the grid origin, and flags each grid as visible or not for that slot.
 * Draw reads the render slot, picks an effect technique for the pass, and draws only the grids
 * flagged for that slot. GenerateNormalMap is independent of the mesh and writes its result into
 * Game1's terrain map.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Runtime.CompilerServices;

namespace fenvoTo.engine.render
{
    public class terrian
    {
        /// <summary>
        /// Set to true once GenerateNormalMap has uploaded its texture; nothing in this class reads
        /// it.
        /// </summary>
        private bool m_NormalMapReady;
        private float m_LODScale;
        private VertexDeclaration m_VertexDeclaration;
        private Texture2D m_TerrianDiffuse;
        private Texture2D m_TerrianNormals;
        private Texture2D m_HeightMap;
        private Texture2D m_NormalMap;
        private Texture2D m_TerrianMap;
        private Texture2D m_TerrianColor;
        private Texture2D m_TerrianMap0;
        private Texture2D m_TerrianMap1;
        private Texture2D[] m_DiffuseTextures = new Texture2D[2];
        private Texture2D[] m_DiffuseNormals = new Texture2D[2];
        private Texture2D a0y;
        private Texture2D a0w;
        private Texture2D a1x;
        private Texture2D a1y;
        private Texture2D a1z;
        private Texture2D a0yn;
        private Texture2D a0wn;
        private Texture2D a1xn;
        private Texture2D a1yn;
        private Texture2D a1zn;
        private Vector3[] m_Centers = new Vector3[(TC.NUM_GRID_X * TC.NUM_GRID_Y)];
        /// <summary>
        /// Holds one entry per data-queue slot. Update writes the entry at Game1.m_DataQueueUpdate,
        /// and Draw reads the entry at Game1.m_DataQueueRender, so the two can work on different
        /// slots.
        /// </summary>
        public TerrianRenderQueue[] m_RendeQueue = new TerrianRenderQueue[TC.DW_MAX_DATA_QUEUE];
        /// <summary>
        /// Holds four detail rings: index 0 is the fine block at the centre, and indices 1 to 3 are
        /// ever coarser and wider rings around it. The array is filled by SetTerrianMesh and stays
        /// empty until Initialize runs.
        /// </summary>
        private TerrianAreaLOD[] m_TerrianLOD = new TerrianAreaLOD[4];

        /// <summary>
        /// Returns the height texture loaded by Initialize; it is null until Initialize has run.
        /// </summary>
        public Texture2D GetHeightMap()
        {
            return this.m_HeightMap;
        }

        public Texture2D GetColorMap()
        {
            return this.m_TerrianColor;
        }

        /// <summary>
        /// Must run before Update or Draw, because those loop over m_TerrianLOD grids that only
        /// SetTerrianMesh creates. It also needs Game1's graphics device and Program's content
        /// manager to exist already.
        /// </summary>
        public void Initialize(Vector3 worldPos)
        {
            this.m_LODScale = 0.25f;
            this.m_VertexDeclaration = new VertexDeclaration(Game1.GetDevice(), VERT_TERRIAN.VertexElements);
            this.m_HeightMap = Program.GetGame().Content.Load<Texture2D>("terrian\\hbase");
            this.m_DiffuseTextures[0] = Program.GetGame().Content.Load<Texture2D>("terrian\\diffmap");
            this.m_DiffuseTextures[1] = Program.GetGame().Content.Load<Texture2D>("terrian\\cliff00");
            this.m_DiffuseNormals[0] = Program.GetGame().Content.Load<Texture2D>("terrian\\nm0");
            this.m_DiffuseNormals[1] = Program.GetGame().Content.Load<Texture2D>("terrian\\nm1");
            Vector3 pos = new Vector3(0f, 0f, 0f);
            // The pos argument is passed as the origin, but SetTerrianMesh places grids only by
            // its fixed per-ring offsets.
            this.SetTerrianMesh(pos, worldPos);
        }

        /// <summary>
        /// Culls the terrain grids for the update slot against three camera planes and stores the
        /// snapped grid offset for Draw. The argument is ignored.
        /// </summary>
        public void Update(float notUsed)
        {
            float lodScale = this.m_LODScale / 1f;
            // The slot index and its flag are read under the shared mutex. If terrainUpdate is
            // already true, this slot has been culled and the method returns without touching it,
            // so each slot is processed at most once while its flag stays set.
            Game1.m_UpdateMutex.WaitOne();
            int index = Game1.m_DataQueueUpdate;
            if (Game1.m_DataQueue[index].terrainUpdate)
            {
                Game1.m_UpdateMutex.ReleaseMutex();
                return;
            }
            this.m_RendeQueue[index].eyePos = Game1.m_DataQueue[index].eyePos;
            Microsoft.Xna.Framework.Vector3 lookDir = Game1.m_DataQueue[index].lookAt - this.m_RendeQueue[index].eyePos;
            float gameTime = Game1.m_DataQueue[index].gameTime;
            Plane nearPlane = Game1.m_DataQueue[index].nearPlane;
            Plane leftPlane = Game1.m_DataQueue[index].leftPlane;
            Plane rightPlane = Game1.m_DataQueue[index].rightPlane;
            Game1.m_UpdateMutex.ReleaseMutex();
            lookDir.Y = 0f;
            lookDir.Normalize();
            Microsoft.Xna.Framework.Vector3 eyePos = this.m_RendeQueue[index].eyePos;
            // Dividing by 512, truncating to int and multiplying by 0x200 (512) snaps the eye to a
            // 512-unit lattice. For example, X = 1300 gives 2 × 512 = 1024, and X = -700 gives -1
            // × 512 = -512, because the cast truncates toward zero.
            int gridX = (int) (eyePos.X / 512f);
            int gridZ = (int) (eyePos.Z / 512f);
            gridX *= 0x200;
            gridZ *= 0x200;
            this.m_RendeQueue[index].gridOffset = new Microsoft.Xna.Framework.Vector3(gridX, 0f, gridZ);
            float offsetX = this.m_RendeQueue[index].gridOffset.X;
            float offsetZ = this.m_RendeQueue[index].gridOffset.Z;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < this.m_TerrianLOD[i].m_NumGrid; j++)
                {
                    this.m_TerrianLOD[i].m_Grid[j].m_Render[index] = false;
                    // Each box is moved to the snapped offset before testing, so the test runs on
                    // the grid's position around the current eye cell rather than around the world
                    // origin.
                    this.m_TerrianLOD[i].m_Grid[j].m_AABB.SetOffset(this.m_RendeQueue[index].gridOffset);
                    bool hitNear = this.m_TerrianLOD[i].m_Grid[j].m_AABB.Intersect(nearPlane);
                    bool hitLeft = this.m_TerrianLOD[i].m_Grid[j].m_AABB.Intersect(leftPlane);
                    bool hitRight = this.m_TerrianLOD[i].m_Grid[j].m_AABB.Intersect(rightPlane);
                    // A grid is marked visible only when all three of the near, left and right
                    // plane tests return true. The result is stored per slot in m_Render, so it
                    // does not overwrite the flags Draw is reading for another slot.
                    if ((hitNear && hitLeft) && hitRight)
                    {
                        this.m_TerrianLOD[i].m_Grid[j].m_Render[index] = true;
                    }
                }
            }
            // The value stored for Draw is twice the snapped offset used for culling. For example,
            // a snapped 1024 becomes 2048, and Draw sends that as the effect's world position.
            this.m_RendeQueue[index].gridOffset = this.m_RendeQueue[index].gridOffset * 2f;
            eyePos.Y = 0f;
            Game1.m_UpdateMutex.WaitOne();
            // Set last and under the mutex, so the slot counts as done only after every visibility
            // flag and the offset have been written.
            Game1.m_DataQueue[index].terrainUpdate = true;
            Game1.m_UpdateMutex.ReleaseMutex();
        }

        /// <summary>
        /// Draws the visible grids of every ring for one render pass, using the slot at
        /// Game1.m_DataQueueRender. renderPass is compared against the TC.RENDER_* constants.
        /// </summary>
        public void Draw(GameTime gameTime, int renderPass)
        {
            // The slot index is read while holding the shared mutex. The per-grid m_Render flags
            // and m_RendeQueue for that slot are then read without it.
            Game1.m_UpdateMutex.WaitOne();
            int dataQueueRender = Game1.m_DataQueueRender;
            Microsoft.Xna.Framework.Matrix view = Game1.m_DataQueue[dataQueueRender].view;
            Microsoft.Xna.Framework.Matrix projection = Game1.m_DataQueue[dataQueueRender].projection;
            Microsoft.Xna.Framework.Matrix lightView = Game1.m_DataQueue[dataQueueRender].lightView;
            Microsoft.Xna.Framework.Matrix lightProj = Game1.m_DataQueue[dataQueueRender].lightProj;
            Microsoft.Xna.Framework.Matrix textureProj = Game1.m_DataQueue[dataQueueRender].textureProj;
            Game1.m_UpdateMutex.ReleaseMutex();
            Game1.EffectParametersStruct effectParams = Game1.GetEffectParams();
            Microsoft.Xna.Framework.Matrix scale = Microsoft.Xna.Framework.Matrix.CreateScale(1f, 1f, 1f);
            int numLODs = 4;
            // The depth pass sets only its technique and binds no textures. Every other pass binds
            // the terrain map and the two diffuse and two normal textures. A renderPass that
            // matches no constant keeps whatever technique was set last.
            if (renderPass == TC.RENDER_DEPTH)
            {
                Game1.GetEffect().CurrentTechnique = effectParams.m_T_TerrainDepth;
            }
            else
            {
                if (renderPass == TC.RENDER_NORMAL)
                {
                    Game1.GetEffect().CurrentTechnique = effectParams.m_T_TerrainTexture;
                }
                else if (renderPass == TC.RENDER_REFLECT)
                {
                    Game1.GetEffect().CurrentTechnique = effectParams.m_T_TerrainTextureReflect;
                }
                else if (renderPass == TC.RENDER_REFRACT)
                {
                    Game1.GetEffect().CurrentTechnique = effectParams.m_T_TerrainTextureRefract;
                }
                else if (renderPass == TC.RENDER_SHADOWMAP)
                {
                    numLODs = 4;
                    Game1.GetEffect().CurrentTechnique = effectParams.m_T_TerrainTextureShadow;
                    // The shadow pass flips culling to clockwise faces; the last line of Draw sets
                    // it back to counter-clockwise for every pass.
                    Game1.GetDevice().RenderState.CullMode = CullMode.CullClockwiseFace;
                }
                effectParams.m_ColorMap2.SetValue(Game1.GetTerrianMap1());
                effectParams.m_ColorMap4.SetValue(this.m_DiffuseTextures[1]);
                effectParams.m_ColorMap5.SetValue(this.m_DiffuseTextures[0]);
                effectParams.m_ColorMap10.SetValue(this.m_DiffuseNormals[0]);
                effectParams.m_ColorMap11.SetValue(this.m_DiffuseNormals[1]);
            }
            Game1.GetDevice().VertexDeclaration = this.m_VertexDeclaration;
            // The doubled grid offset that Update stored for this slot becomes the effect's world
            // position, with w = 1.
            Microsoft.Xna.Framework.Vector3 gridOffset = this.m_RendeQueue[dataQueueRender].gridOffset;
            Microsoft.Xna.Framework.Vector4 worldPos = new Microsoft.Xna.Framework.Vector4(gridOffset.X, gridOffset.Y, gridOffset.Z, 1f);
            effectParams.m_vecWorldPos.SetValue(worldPos);
            for (int i = 0; i < numLODs; i++)
            {
                if (i == 0)
                {
                    effectParams.m_fConstLOD.SetValue(0);
                }
                else if (i == 1)
                {
                    effectParams.m_fConstLOD.SetValue(0);
                }
                else if (i == 2)
                {
                    effectParams.m_fConstLOD.SetValue(0);
                }
                else if (i == 3)
                {
                    effectParams.m_fConstLOD.SetValue(0);
                }
                // In the normal pass, the outermost ring (i == 3) switches to a separate LOD
                // technique. It is switched here, before Begin, so the new technique applies to
                // that ring's passes.
                if ((renderPass == TC.RENDER_NORMAL) && (i == 3))
                {
                    Game1.GetEffect().CurrentTechnique = effectParams.m_T_TerrainTextureLOD;
                }
                // CommitChanges follows Begin so that the parameters set above, including the
                // texture bindings and the world position, reach the device before any pass draws.
                Game1.GetEffect().Begin();
                Game1.GetEffect().CommitChanges();
                for (int j = 0; j < this.m_TerrianLOD[i].m_NumGrid; j++)
                {
                    // Only grids that Update flagged for this same slot are drawn.
                    if (this.m_TerrianLOD[i].m_Grid[j].m_Render[dataQueueRender])
                    {
                        Game1.GetDevice().Vertices[0].SetSource(this.m_TerrianLOD[i].m_Grid[j].m_VertBuff, 0, VERT_TERRIAN.SizeInBytes);
                        // Each grid is drawn once per pass of the current technique. The vertex
                        // source is set once per grid, outside the pass loop.
                        using (System.Collections.Generic.IEnumerator<EffectPass> enumerator = Game1.GetEffect().CurrentTechnique.Passes.GetEnumerator())
                        {
                            EffectPass pass;
                            while (enumerator.MoveNext())
                            {
                                pass = enumerator.Current;
                                pass.Begin();
                                // The strip is drawn from vertex 0 with the primitive count stored
                                // per grid by SetTerrianMesh, not one derived from the buffer
                                // size.
                                Game1.GetDevice().DrawPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip, 0, this.m_TerrianLOD[i].m_Grid[j].m_NumPrimitives);
                                pass.End();
                            }
                        }
                    }
                }
                Game1.GetEffect().End();
            }
            Game1.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        public void DrawAABB()
        {
        }

        public void Release()
        {
        }

        /// <summary>
        /// Creates the four rings. Ring 0 has four grids at (±1024, ±1024). Rings 1 to 3 each have
        /// eight grids around the centre, at ±4096, ±13824 and ±45568. Each grid gets a strip
        /// vertex buffer, a bounding box, a unit direction toward its offset, and four footprint
        /// corners.
        /// </summary>
        private void SetTerrianMesh(Vector3 pos, Vector3 worldPos)
        {
            new Random(1);
            int numGridVerts = (TC.GRID_SIZE + 1) * (TC.GRID_SIZE + 1);
            for (int i = 0; i < 4; i++)
            {
                this.m_TerrianLOD[i] = new TerrianAreaLOD();
            }
            // With X and Z running from -16 to 17, a strip has 32 columns. Each column has 33
            // rows, each row adding 2 vertices, plus 2 join vertices: 32 × (66 + 2) = 2176 =
            // 0x880.
            int numPrimitives = 0x880;
            VERT_TERRIAN[] verts = new VERT_TERRIAN[numPrimitives];
            Vector3[] lod0Offsets = new Vector3[4];
            lod0Offsets[0] = new Vector3(-1024f, 0f, -1024f);
            lod0Offsets[1] = new Vector3(1024f, 0f, -1024f);
            lod0Offsets[2] = new Vector3(-1024f, 0f, 1024f);
            lod0Offsets[3] = new Vector3(1024f, 0f, 1024f);
            this.m_TerrianLOD[0].m_NumGrid = 4;
            this.m_TerrianLOD[0].m_Grid = new TerrianGrid[4];
            for (int j = 0; j < 4; j++)
            {
                TerrianVerticeStripData lod0Data;
                lod0Data.isSpecial = false;
                lod0Data.id = j;
                lod0Data.startX = -16;
                lod0Data.endX = 0x11;
                lod0Data.startZ = -16;
                lod0Data.endZ = 0x11;
                lod0Data.startU = 0f;
                lod0Data.startV = 0f;
                lod0Data.offset = lod0Offsets[j];
                lod0Data.texScale = 0.125f;
                lod0Data.vertScale = TC.GRID_SCALE;
                this.SetVerticeTriangleStrip(ref verts, lod0Data);
                this.m_TerrianLOD[0].m_Grid[j] = new TerrianGrid();
                this.m_TerrianLOD[0].m_Grid[j].m_Direction = lod0Offsets[j];
                this.m_TerrianLOD[0].m_Grid[j].m_Direction.Normalize();
                // 0x87e = 2174 is the vertex count minus 2, which is the triangle count of a
                // 2176-vertex strip.
                this.m_TerrianLOD[0].m_Grid[j].m_NumPrimitives = 0x87e;
                this.m_TerrianLOD[0].m_Grid[j].m_VertBuff = new VertexBuffer(Game1.GetDevice(), VERT_TERRIAN.SizeInBytes * verts.Length, BufferUsage.None);
                this.m_TerrianLOD[0].m_Grid[j].m_VertBuff.SetData<VERT_TERRIAN>(verts);
                // The box is fitted to the vertices with a 0.5 argument and its Y range reset. The
                // loop near the end of this method later overwrites the Y range for every grid.
                this.m_TerrianLOD[0].m_Grid[j].m_AABB.Set(verts, verts.Length, 0.5f);
                this.m_TerrianLOD[0].m_Grid[j].m_AABB.ResetMinMaxY(-1000f, 4000f);
            }
            Vector3[] lod1Offsets = new Vector3[8];
            // Ring 1 uses twice the vertex spacing and texture scale of ring 0. It surrounds ring
            // 0 on all eight sides.
            lod1Offsets[0] = new Vector3(-4096f, 0f, -4096f);
            lod1Offsets[1] = new Vector3(0f, 0f, -4096f);
            lod1Offsets[2] = new Vector3(4096f, 0f, -4096f);
            lod1Offsets[3] = new Vector3(-4096f, 0f, 0f);
            lod1Offsets[4] = new Vector3(4096f, 0f, 0f);
            lod1Offsets[5] = new Vector3(-4096f, 0f, 4096f);
            lod1Offsets[6] = new Vector3(0f, 0f, 4096f);
            lod1Offsets[7] = new Vector3(4096f, 0f, 4096f);
            this.m_TerrianLOD[1].m_NumGrid = 8;
            this.m_TerrianLOD[1].m_Grid = new TerrianGrid[8];
            for (int k = 0; k < 8; k++)
            {
                int bufferVerts;
                int vertCount;
                // Grids 1 and 6 (the -Z and +Z sides) get an extra Z row: 32 × 70 = 2240 vertices
                // written into a buffer of 0x8c4 = 2244. Grids 3 and 4 (the -X and +X sides) get
                // an extra column: 33 × 68 = 2244, which fills the buffer. The corner grids keep
                // the 2176 layout.
                if ((k == 1) || (k == 6))
                {
                    numPrimitives = 0x8bc;
                    bufferVerts = 0x8c4;
                    vertCount = 0x8c4;
                    verts = new VERT_TERRIAN[vertCount];
                }
                else if ((k == 3) || (k == 4))
                {
                    numPrimitives = 0x8c0;
                    bufferVerts = 0x8c4;
                    vertCount = 0x8c4;
                    verts = new VERT_TERRIAN[vertCount];
                }
                else
                {
                    numPrimitives = 0x87e;
                    bufferVerts = 0x880;
                    vertCount = 0x880;
                    verts = new VERT_TERRIAN[vertCount];
                }
                TerrianVerticeStripData lod1Data;
                // isSpecial makes SetVerticeTriangleStrip read id as the position in this ring.
                // For ids 1, 3, 4 and 6, it adds a lowered edge on the side facing the centre.
                lod1Data.isSpecial = true;
                lod1Data.id = k;
                lod1Data.startX = -16;
                lod1Data.endX = 0x11;
                lod1Data.startZ = -16;
                lod1Data.endZ = 0x11;
                lod1Data.startU = 0f;
                lod1Data.startV = 0f;
                lod1Data.offset = lod1Offsets[k];
                lod1Data.texScale = 0.25f;
                lod1Data.vertScale = TC.GRID_SCALE * 2;
                this.SetVerticeTriangleStrip(ref verts, lod1Data);
                this.m_TerrianLOD[1].m_Grid[k] = new TerrianGrid();
                this.m_TerrianLOD[1].m_Grid[k].m_Direction = lod1Offsets[k];
                this.m_TerrianLOD[1].m_Grid[k].m_Direction.Normalize();
                this.m_TerrianLOD[1].m_Grid[k].m_NumPrimitives = numPrimitives;
                this.m_TerrianLOD[1].m_Grid[k].m_VertBuff = new VertexBuffer(Game1.GetDevice(), VERT_TERRIAN.SizeInBytes * bufferVerts, BufferUsage.None);
                this.m_TerrianLOD[1].m_Grid[k].m_VertBuff.SetData<VERT_TERRIAN>(verts);
                this.m_TerrianLOD[1].m_Grid[k].m_AABB.Set(verts, verts.Length, 0.5f);
                this.m_TerrianLOD[1].m_Grid[k].m_AABB.ResetMinMaxY(-1000f, 4000f);
            }
            // 0x2100 = 8448 vertices: X and Z from -32 to 33 give 64 columns × (2 × 65 + 2). The
            // drawn count 0x20fe is 8448 − 2.
            verts = new VERT_TERRIAN[0x2100];
            Vector3[] lod2Offsets = new Vector3[8];
            lod2Offsets[0] = new Vector3(-13824f, 0f, -13824f);
            lod2Offsets[1] = new Vector3(0f, 0f, -13824f);
            lod2Offsets[2] = new Vector3(13824f, 0f, -13824f);
            lod2Offsets[3] = new Vector3(-13824f, 0f, 0f);
            lod2Offsets[4] = new Vector3(13824f, 0f, 0f);
            lod2Offsets[5] = new Vector3(-13824f, 0f, 13824f);
            lod2Offsets[6] = new Vector3(0f, 0f, 13824f);
            lod2Offsets[7] = new Vector3(13824f, 0f, 13824f);
            this.m_TerrianLOD[2].m_NumGrid = 8;
            this.m_TerrianLOD[2].m_Grid = new TerrianGrid[8];
            for (int m = 0; m < 8; m++)
            {
                TerrianVerticeStripData lod2Data;
                lod2Data.isSpecial = false;
                // Ids 200 to 207 are not special. SetVerticeTriangleStrip lowers every vertex to Y
                // = -4 for ids 200, 202, 204 and 206, that is, for even m, and leaves the odd ones
                // at 0.
                lod2Data.id = 200 + m;
                lod2Data.startX = -32;
                lod2Data.endX = 0x21;
                lod2Data.startZ = -32;
                lod2Data.endZ = 0x21;
                lod2Data.startU = 0f;
                lod2Data.startV = 0f;
                lod2Data.offset = lod2Offsets[m];
                lod2Data.texScale = 0.5f;
                lod2Data.vertScale = TC.GRID_SCALE * 4;
                this.SetVerticeTriangleStrip(ref verts, lod2Data);
                this.m_TerrianLOD[2].m_Grid[m] = new TerrianGrid();
                this.m_TerrianLOD[2].m_Grid[m].m_Direction = lod2Offsets[m];
                this.m_TerrianLOD[2].m_Grid[m].m_Direction.Normalize();
                this.m_TerrianLOD[2].m_Grid[m].m_NumPrimitives = 0x20fe;
                this.m_TerrianLOD[2].m_Grid[m].m_VertBuff = new VertexBuffer(Game1.GetDevice(), VERT_TERRIAN.SizeInBytes * verts.Length, BufferUsage.None);
                this.m_TerrianLOD[2].m_Grid[m].m_VertBuff.SetData<VERT_TERRIAN>(verts);
                this.m_TerrianLOD[2].m_Grid[m].m_AABB.Set(verts, verts.Length, 0.5f);
                this.m_TerrianLOD[2].m_Grid[m].m_AABB.ResetMinMaxY(-1000f, 4000f);
            }
            // 0x12c0 = 4800 vertices: -24 to 25 gives 48 columns × (2 × 49 + 2). The drawn count
            // 0x12be is 4800 − 2.
            verts = new VERT_TERRIAN[0x12c0];
            Vector3[] lod3Offsets = new Vector3[8];
            lod3Offsets[0] = new Vector3(-45568f, 0f, -45568f);
            lod3Offsets[1] = new Vector3(0f, 0f, -45568f);
            lod3Offsets[2] = new Vector3(45568f, 0f, -45568f);
            lod3Offsets[3] = new Vector3(-45568f, 0f, 0f);
            lod3Offsets[4] = new Vector3(45568f, 0f, 0f);
            lod3Offsets[5] = new Vector3(-45568f, 0f, 45568f);
            lod3Offsets[6] = new Vector3(0f, 0f, 45568f);
            lod3Offsets[7] = new Vector3(45568f, 0f, 45568f);
            this.m_TerrianLOD[3].m_NumGrid = 8;
            this.m_TerrianLOD[3].m_Grid = new TerrianGrid[8];
            for (int n = 0; n < 8; n++)
            {
                TerrianVerticeStripData lod3Data;
                lod3Data.isSpecial = false;
                // Every ring 3 grid uses id 0xff, which makes SetVerticeTriangleStrip put the
                // whole grid at Y = -4.
                lod3Data.id = 0xff;
                lod3Data.startX = -24;
                lod3Data.endX = 0x19;
                lod3Data.startZ = -24;
                lod3Data.endZ = 0x19;
                lod3Data.startU = 0f;
                lod3Data.startV = 0f;
                lod3Data.offset = lod3Offsets[n];
                lod3Data.texScale = 2f;
                lod3Data.vertScale = TC.GRID_SCALE * 0x10;
                this.SetVerticeTriangleStrip(ref verts, lod3Data);
                this.m_TerrianLOD[3].m_Grid[n] = new TerrianGrid();
                this.m_TerrianLOD[3].m_Grid[n].m_Direction = lod3Offsets[n];
                this.m_TerrianLOD[3].m_Grid[n].m_Direction.Normalize();
                this.m_TerrianLOD[3].m_Grid[n].m_NumPrimitives = 0x12be;
                this.m_TerrianLOD[3].m_Grid[n].m_VertBuff = new VertexBuffer(Game1.GetDevice(), VERT_TERRIAN.SizeInBytes * verts.Length, BufferUsage.None);
                this.m_TerrianLOD[3].m_Grid[n].m_VertBuff.SetData<VERT_TERRIAN>(verts);
                this.m_TerrianLOD[3].m_Grid[n].m_AABB.Set(verts, verts.Length, 0.5f);
                this.m_TerrianLOD[3].m_Grid[n].m_AABB.ResetMinMaxY(-1000f, 4000f);
            }
            for (int lod = 0; lod < 4; lod++)
            {
                for (int grid = 0; grid < this.m_TerrianLOD[lod].m_NumGrid; grid++)
                {
                    // Every box's Y extent is widened to ±32768 after the per-ring resets, so the
                    // plane tests in Update depend only on the X and Z footprint in practice.
                    this.m_TerrianLOD[lod].m_Grid[grid].m_AABB.m_Minima.Y = -32768f;
                    this.m_TerrianLOD[lod].m_Grid[grid].m_AABB.m_Maxima.Y = 32768f;
                }
            }
            for (int lod = 0; lod < 4; lod++)
            {
                for (int grid = 0; grid < this.m_TerrianLOD[lod].m_NumGrid; grid++)
                {
                    // Corners 0 and 1 are the box minimum and maximum. Corner 2 is the minimum
                    // with the maximum's X, and corner 3 is the maximum with the minimum's X, so
                    // the four corners span the box's X/Z footprint.
                    this.m_TerrianLOD[lod].m_Grid[grid].m_Corners[0] = this.m_TerrianLOD[lod].m_Grid[grid].m_AABB.m_Minima;
                    this.m_TerrianLOD[lod].m_Grid[grid].m_Corners[1] = this.m_TerrianLOD[lod].m_Grid[grid].m_AABB.m_Maxima;
                    this.m_TerrianLOD[lod].m_Grid[grid].m_Corners[2] = this.m_TerrianLOD[lod].m_Grid[grid].m_Corners[0];
                    this.m_TerrianLOD[lod].m_Grid[grid].m_Corners[3] = this.m_TerrianLOD[lod].m_Grid[grid].m_Corners[1];
                    this.m_TerrianLOD[lod].m_Grid[grid].m_Corners[2].X = this.m_TerrianLOD[lod].m_Grid[grid].m_Corners[1].X;
                    this.m_TerrianLOD[lod].m_Grid[grid].m_Corners[3].X = this.m_TerrianLOD[lod].m_Grid[grid].m_Corners[0].X;
                }
            }
        }

        /// <summary>
        /// Writes one strip of vertex positions into verts, column by column. For each X column
        /// from startX to endX − 2, it emits pairs at (i, z) and (i + 1, z) for every z row,
        /// followed by two join vertices. It writes only Position; verts must hold at least
        /// (columns) × (2 × rows + 2) entries.
        /// </summary>
        private void SetVerticeTriangleStrip(ref VERT_TERRIAN[] verts, TerrianVerticeStripData stripData)
        {
            int index = 0;
            float edgeY = 0f;
            int edgeMode = 0;
            float skirtY = -4f;
            // The special ids grow the strip by one row or column on one side, and that new edge
            // is lowered to skirtY (-4). Id 1 grows +Z, id 6 grows -Z, id 3 grows +X and id 4
            // grows -X. In each case this is the side of that ring-1 grid that faces the centre.
            if (stripData.isSpecial)
            {
                switch (stripData.id)
                {
                    case 1:
                        edgeMode = 1;
                        edgeY = skirtY;
                        stripData.endZ++;
                        break;

                    case 3:
                        edgeMode = 4;
                        edgeY = skirtY;
                        stripData.endX++;
                        break;

                    case 4:
                        edgeMode = 3;
                        edgeY = skirtY;
                        stripData.startX--;
                        stripData.startU -= stripData.texScale;
                        break;

                    case 6:
                        edgeMode = 2;
                        edgeY = skirtY;
                        stripData.startZ--;
                        stripData.startV -= stripData.texScale;
                        break;
                }
            }
            else if (stripData.id == 0xff)
            {
                // Non-special ids 0xff, 200, 0xca, 0xcc and 0xce select mode 5, which places every
                // vertex of the grid at Y = -4.
                edgeMode = 5;
            }
            else if (stripData.id == 200)
            {
                edgeMode = 5;
            }
            else if (stripData.id == 0xca)
            {
                edgeMode = 5;
            }
            else if (stripData.id == 0xcc)
            {
                edgeMode = 5;
            }
            else if (stripData.id == 0xce)
            {
                edgeMode = 5;
            }
            float startU = stripData.startU;
            // The last column index is endX − 2, because each column also emits vertices at i + 1.
            // For example, endX = 17 stops at i = 15, whose right side lies at X = 16.
            for (int i = stripData.startX; i < (stripData.endX - 1); i++)
            {
                Microsoft.Xna.Framework.Vector3 position;
                int stepZ = 1;
                position = new Microsoft.Xna.Framework.Vector3();
                int startZ = stripData.startZ;
                int numZ = stripData.endZ - stripData.startZ;
                float v = stripData.startV;
                float texScale = stripData.texScale;
                for (int j = 0; j < numZ; j++)
                {
                    // The first vertex's height is chosen in this order. Mode 2 lowers row 0, mode
                    // 1 lowers the last row, and mode 3 lowers the left vertex of the first
                    // column. Mode 4 keeps the left vertex at 0, mode 5 lowers everything, and all
                    // other vertices stay at 0.
                    if ((j == 0) && (edgeMode == 2))
                    {
                        position.Y = edgeY;
                    }
                    else if ((j == (numZ - 1)) && (edgeMode == 1))
                    {
                        position.Y = edgeY;
                    }
                    else if ((i == stripData.startX) && (edgeMode == 3))
                    {
                        position.Y = edgeY;
                    }
                    else if ((i == (stripData.endX - 2)) && (edgeMode == 4))
                    {
                        position.Y = 0f;
                    }
                    else if (edgeMode == 5)
                    {
                        position.Y = -4f;
                    }
                    else
                    {
                        position.Y = 0f;
                    }
                    // Grid coordinates are multiplied by vertScale and then shifted by the grid's
                    // offset, so the strip is centred on the offset.
                    position.X = i * stripData.vertScale;
                    position.Z = startZ * stripData.vertScale;
                    position += stripData.offset;
                    verts[index].Position = position;
                    index++;
                    // The paired right-hand vertex keeps the first vertex's Y except at the X
                    // skirts. In mode 3, the first column's right side is raised back to 0. In
                    // mode 4, the last column's right side drops to skirtY.
                    if ((i == stripData.startX) && (edgeMode == 3))
                    {
                        position.Y = 0f;
                    }
                    else if ((i == (stripData.endX - 2)) && (edgeMode == 4))
                    {
                        position.Y = skirtY;
                    }
                    position.X = ((i + 1) * stripData.vertScale) + stripData.offset.X;
                    verts[index].Position = position;
                    index += 1;
                    v += texScale;
                    startZ += stepZ;
                }
                startU += stripData.texScale;
                // The last vertex is repeated and then followed by the next column's first vertex,
                // at (i + 1, startZ). Both join triangles therefore have zero area, and one strip
                // can run through every column.
                verts[index].Position = position;
                index++;
                // The join vertex takes the Y that the next column's row 0 will have: skirtY in
                // mode 2, -4 in mode 5, and 0 otherwise.
                if (edgeMode == 2)
                {
                    position.Y = edgeY;
                }
                else if (edgeMode == 5)
                {
                    position.Y = -4f;
                }
                else
                {
                    position.Y = 0f;
                }
                position.X = ((i + 1) * stripData.vertScale) + stripData.offset.X;
                position.Z = (stripData.startZ * stripData.vertScale) + stripData.offset.Z;
                verts[index].Position = position;
                index++;
            }
        }

        /// <summary>
        /// Reads a float height map of sizeX × sizeY and computes a normal and material weights for
        /// each texel. It packs these into a texture twice as wide as normalSize, with the weights
        /// in the left half and the normals in the right half, and uploads it to Game1's terrain
        /// map.
        /// </summary>
        public void GenerateNormalMap(string heightMapName, int sizeX, int sizeY, float scale, int normalSize, int alphaSize)
        {
            Random rand;
            float[] buffer;
            uint[] alphaData;
            uint[] normalData;
            int i;
            float normalV;
            Texture2D heightTexture;
            float normalU;
            float normalStep;
            float alphaU;
            float alphaStep;
            float alphaV;
            int row;
            int prevX;
            int prevY;
            int leftIndex;
            int upIndex;
            int centerIndex;
            float leftHeight;
            float upHeight;
            float height;
            Vector3 left;
            Vector3 up;
            Vector3 center;
            Vector3 toLeft;
            Vector3 toUp;
            Vector3 normal;
            uint normalX;
            uint normalY;
            uint normalZ;
            int normalIndex;
            float slope;
            float noise;
            float flat;
            float gentle;
            float cliffX;
            float cliffZ;
            float underwater;
            float reserved;
            float shore;
            float deepWater;
            int alphaIndex0;
            int alphaIndex1;
            uint[] dataArray;
            int column;
            // A fixed seed makes the noise, and so the shore/flat choice between heights 16 and
            // 32, the same on every run.
            rand = new Random(1);
            buffer = new float[sizeX * sizeY];
            alphaData = new uint[(alphaSize * 2) * alphaSize];
            normalData = new uint[normalSize * normalSize];
            heightTexture = Program.GetGame().Content.Load<Texture2D>(heightMapName);
            // The texture is read as one float per texel into a buffer of sizeX × sizeY entries.
            heightTexture.GetData<float>(buffer);
            normalU = 0f;
            // Both steps shrink the source onto the smaller targets. For example, sizeX = 1024 and
            // normalSize = 512 give a step of 0.5, so source columns 0 and 1 both land in target
            // column 0, and the later write wins.
            normalStep = ((float) normalSize) / ((float) sizeX);
            alphaU = 0f;
            alphaStep = ((float) alphaSize) / ((float) sizeX);
            for (i = 0; i < sizeX; i++)
            {
                normalV = 0f;
                alphaV = 0f;
                row = 0;
                while (row < sizeY)
                {
                    // Neighbours are clamped at the first row and column. There the neighbour is
                    // the texel itself, so that slope term is zero.
                    prevX = ((i - 1) < 0) ? 0 : (i - 1);
                    prevY = ((row - 1) < 0) ? 0 : (row - 1);
                    leftIndex = prevX + (row * sizeX);
                    upIndex = i + (prevY * sizeX);
                    centerIndex = i + (row * sizeX);
                    // Heights are scaled and made relative to sea level, so negative values are
                    // below the sea.
                    leftHeight = (buffer[leftIndex] * physics.heightmap.HEIGHT_SCALE) - physics.heightmap.SEA_LEVEL;
                    upHeight = (buffer[upIndex] * physics.heightmap.HEIGHT_SCALE) - physics.heightmap.SEA_LEVEL;
                    height = (buffer[centerIndex] * physics.heightmap.HEIGHT_SCALE) - physics.heightmap.SEA_LEVEL;
                    left = new Vector3(-scale, leftHeight, 0f);
                    up = new Vector3(0f, upHeight, -scale);
                    center = new Vector3(0f, height, 0f);
                    toLeft = left - center;
                    toUp = up - center;
                    // With dl = leftHeight − height and du = upHeight − height, this cross product
                    // is (scale × dl, scale², scale × du). Y is positive whenever scale ≠ 0, so
                    // normals point up, and flat ground gives (0, 1, 0).
                    normal = Vector3.Cross(toUp, toLeft);
                    normal.Normalize();
                    // (n + 1) × 127 maps each component from [-1, 1] to [0, 254]. A flat normal
                    // (0, 1, 0) encodes as 127, 254, 127.
                    normalX = (uint) ((normal.X + 1f) * 127f);
                    normalY = (uint) ((normal.Y + 1f) * 127f);
                    normalZ = (uint) ((normal.Z + 1f) * 127f);
                    normalIndex = ((int) normalU) + (((int) normalV) * normalSize);
                    normalV += normalStep;
                    // The packed word holds 0xFF in the top byte, then X in bits 16–23, Y in bits
                    // 8–15 and Z in bits 0–7. The flat example gives 0xFF7FFE7F.
                    normalData[normalIndex] = 0xff000000;
                    normalData[normalIndex] |= (normalX << 0x10) & 0xff0000;
                    normalData[normalIndex] |= (normalY << 8) & 0xff00;
                    normalData[normalIndex] |= normalZ & 0xff;
                    slope = Vector3.Dot(normal, Vector3.UnitY);
                    // noise is at least 0.5, so the shore height limit 32 × noise lies in [16,
                    // 32).
                    noise = (float) rand.NextDouble();
                    if (noise < 0.5f)
                    {
                        noise = 0.5f;
                    }
                    flat = 0f;
                    gentle = 0f;
                    cliffX = 0f;
                    cliffZ = 0f;
                    underwater = 0f;
                    reserved = 0f;
                    shore = 0f;
                    deepWater = 0f;
                    // Both water weights use the same test, so a texel below -16 always has both
                    // or neither.
                    if (height < -16f)
                    {
                        deepWater = 1f;
                    }
                    if (height < -16f)
                    {
                        underwater = 1f;
                    }
                    // Exactly one of shore, flat, gentle, cliffX and cliffZ is set, tested in that
                    // order. Shore needs slope > 0.8 and height below 32 × noise. For example,
                    // height 10 is always shore, height 40 never is, and a flat texel at 40
                    // becomes flat. A steep texel goes to cliffX when its normal leans more along
                    // X than along Z.
                    if ((height < (32f * noise)) && (slope > 0.8f))
                    {
                        shore = 1f;
                    }
                    else if (slope > 0.95f)
                    {
                        flat = 1f;
                    }
                    else if (slope > 0.85f)
                    {
                        gentle = 1f;
                    }
                    else if (Math.Abs(normal.Z) < Math.Abs(normal.X))
                    {
                        cliffX = 1f;
                    }
                    else
                    {
                        cliffZ = 1f;
                    }
                    // Each weight becomes a byte that is either 0 or 227.
                    flat *= 227f;
                    gentle *= 227f;
                    cliffX *= 227f;
                    cliffZ *= 227f;
                    underwater *= 227f;
                    reserved *= 227f;
                    shore *= 227f;
                    deepWater *= 227f;
                    // alphaData has 2 × alphaSize rows of alphaSize entries. The first word goes
                    // to the top half at row V, and the second word goes to the bottom half at row
                    // V + alphaSize.
                    alphaIndex0 = ((int) alphaU) + (((int) alphaV) * alphaSize);
                    alphaIndex1 = ((int) alphaU) + ((((int) alphaV) + alphaSize) * alphaSize);
                    alphaV += alphaStep;
                    // Top-half word: cliffZ, flat, gentle and cliffX, from the high byte to the
                    // low byte. Bottom-half word: deepWater, underwater, reserved and shore.
                    alphaData[alphaIndex0] = (((uint) cliffZ) << 0x18) | (((uint) flat) << 0x10) | (((uint) gentle) << 8);
                    alphaData[alphaIndex0] |= (uint) cliffX;
                    alphaData[alphaIndex1] = (((uint) deepWater) << 0x18) | (((uint) underwater) << 0x10) | (((uint) reserved) << 8);
                    alphaData[alphaIndex1] |= (uint) shore;
                    row++;
                }
                normalU += normalStep;
                alphaU += alphaStep;
            }
            // The output is normalSize × 2 wide and normalSize tall. For example, normalSize = 256
            // gives 512 × 256 texels.
            dataArray = new uint[(normalSize * 2) * normalSize];
            column = 0;
            while (column < (normalSize * 2))
            {
                if (column < normalSize)
                {
                    for (int j = 0; j < normalSize; j++)
                    {
                        // The left half copies alphaData using a row stride of normalSize. It
                        // therefore reads the top-half weight words when alphaSize equals
                        // normalSize.
                        int destIndex = column + (j * (normalSize * 2));
                        int srcIndex = column + (j * normalSize);
                        dataArray[destIndex] = alphaData[srcIndex];
                    }
                }
                else
                {
                    for (int k = 0; k < normalSize; k++)
                    {
                        int destIndex = column + (k * (normalSize * 2));
                        // The right half takes the normal at column − normalSize. For example,
                        // with normalSize = 256, output column 300 takes normal column 44.
                        int srcIndex = (column - normalSize) + (k * normalSize);
                        dataArray[destIndex] = normalData[srcIndex];
                    }
                }
                column++;
            }
            // The whole array is written with one SetData call, so Game1's terrain map is expected
            // to hold exactly normalSize × 2 × normalSize 32-bit texels.
            Game1.GetTerrianMap().SetData<uint>(dataArray);
            this.m_NormalMapReady = true;
        }
    }
}
