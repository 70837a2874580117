/*
 * Places, culls and draws trees over a 32 by 32 grid of terrain cells. Add loads a tree model,
 * bakes one random turn and scale into its bone transforms, copies its tree and leaves meshes for
 * ray tests and scatters instances into the cells. AddTexture, MakeLodsOfTree and
 * MakeGridLodsOfTree then give each type its textures, a slot in a shared 2048 by 512 billboard
 * atlas and per-cell billboard strips, in that order, because the later steps read the slot
 * number. Each frame Update copies camera data from a Game1 data-queue slot under its mutex and
 * fills that slot's queues of near trees and mid-distance cells. Draw renders a slot's queues as
 * meshes, single billboards and cell strips, and Intersect casts rays against the trees in the
 * update slot's queue. Initialize must run first, and almost all state is static, so every
 * instance of the class shares the same trees.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvoTo.engine.math;
using fenvoTo.engine.input;
namespace fenvoTo.engine.render
{
    /// <summary>
    /// Tree types, instances, grid cells and render queues live in static fields, so every instance
    /// of this class works on the same trees; the few instance fields are scratch values for Update
    /// and Draw.
    /// </summary>
    public class tree
    {
        public const int MAX_TREE_TYPES = 32;
        /// <summary>
        /// The terrain is split into 32 by 32 cells, 1024 in all, stored row by row with index x +
        /// z * 32.
        /// </summary>
        public const int NUM_TREE_GRIDXZ = 32;
        // max number of trees to draw per frame
        public const int MAX_TREES_RENDER = 128;
        // max grids per frame
        public const int MAX_GRIDS_RENDER = 64;

        /// <summary>
        /// Pass codes compared in Draw: the normal and reflect passes draw meshes and both
        /// billboard kinds, and the shadow pass draws meshes only, over a shorter range.
        /// </summary>
        public const int RENDER_PASS_NORMAL = 1;
        public const int RENDER_PASS_SHADOW = 2;
        public const int RENDER_PASS_REFLECT = 3;
        public const int MAX_TREE_INSTANCES = 128;

        /// <summary>
        /// The atlas holds four 512 by 512 slots side by side; the render target each image is
        /// drawn into is square, LOD_TEXTURE_HEIGHT on a side.
        /// </summary>
        public const int LOD_TEXTURE_WIDTH  = 2048;
        public const int LOD_TEXTURE_HEIGHT = 512;
        public const int LOD_TEXURE_MAX = 4;

        /// <summary>
        /// Width of one atlas slot in texture coordinates, 512 / 2048 = 0.25, so slot n spans U
        /// from n * 0.25 to (n + 1) * 0.25.
        /// </summary>
        public const float LOD_TEXTURE_SCALE = 0.25f;
        public const float VIEW_DOT_ANGLE = 0.8f;

        static private Texture2D m_PropPhysicsTexture;

        public class MyVertexBuffer
        {
            public int vertStride;
            public int numVertices;
            public int numIndices;
            public int primitiveCount;
            public IndexBuffer indexBuff;
            public VertexBuffer vertBuff;
        };

        /// <summary>
        /// One loaded tree model and everything built from it: bone transforms with the type's
        /// random turn, scale and offset, up to eight textures, its atlas slot and billboard quad,
        /// and the mesh copies used for ray tests.
        /// </summary>
        public class TreeTypeStruct
        {
            public string name;
            public Model model = new Model();

            public int numMesh;
            public MyVertexBuffer[] triangleStrip;

            public Vector3 rotation = new Vector3();
            public Vector3 scaling = new Vector3();
            public Vector3 offset = new Vector3();

            public Vector3 lodScale = new Vector3();
            public Vector3 lodOffset = new Vector3();
            public Vector3 billBoardScale = new Vector3();

            /// <summary>
            /// Starts as a zero-radius sphere at the origin; Add merges every mesh sphere into it,
            /// so the origin always stays inside.
            /// </summary>
            public BoundingSphere boundSphere = new BoundingSphere(new Vector3(0, 0, 0), 0.0f);

            /// <summary>
            /// Filled in order by AddTexture; Draw binds entry 0 for every mesh, and the LOD
            /// renders step through the entries one per effect.
            /// </summary>
            public Texture2D[] textures = new Texture2D[8];
            public int numTextures;

            /// <summary>
            /// Atlas slot index set by MakeLodsOfTree, kept as a float and multiplied by
            /// LOD_TEXTURE_SCALE to get U.
            /// </summary>
            public float lodTextureOffset;
            public Texture2D lodTexture;

            /// <summary>
            /// Four-vertex strip built by MakeLodsOfTree and drawn by Draw for each far queued tree
            /// of this type.
            /// </summary>
            public VertexBuffer lodVertBuff;

            public int[] numInstances = new int[Game1.MAX_DATA_QUEUE];
            public VertexBuffer[] positionVertBuff = new VertexBuffer[Game1.MAX_DATA_QUEUE];
            public Vector3[][] positionConstBuff = new Vector3[Game1.MAX_DATA_QUEUE][];

            /// <summary>
            /// Absolute bone transforms already multiplied by the type's random rotation, scale and
            /// offset; Draw and the physics copy both index them by ParentBone.Index.
            /// </summary>
            public Matrix[] treeTransforms;

            /// <summary>
            /// Holds PhysicsElement values for the meshes named tree and leaves; Intersect walks
            /// this list.
            /// </summary>
            public ArrayList physics;
        };

        /// <summary>
        /// One placed tree. For trees in near cells Update resets render and renderLOD each pass
        /// and stores distance.
        /// </summary>
        public class TreeInstanceStruct
        {
            public bool render;
            public bool renderLOD;

            public Vector3 position = new Vector3();
            public Vector3 rotation = new Vector3();
            public Vector2 textureOffset = new Vector2();
            /// <summary>
            /// Squared distance to the eye, so every limit it is compared with is squared too, such
            /// as 5000 * 5000.
            /// </summary>
            public float distance;
            public TreeTypeStruct tree;
            
            public EffectTechnique technique;
        };

        /// <summary>
        /// One entry of the per-frame tree queue; Initialize preallocates the entries and Update
        /// only overwrites their fields.
        /// </summary>
        public class TreeRenderQueueStruct
        {
            public float distance;
            public TreeInstanceStruct treeInstance;
        };

        /// <summary>
        /// One terrain cell: its trees and, after MakeGridLodsOfTree, a single strip of billboards
        /// covering all of them.
        /// </summary>
        public class TreeGridStruct
        {
            public bool render;
            public ArrayList treeList;
            public ArrayList textureList;
            public ArrayList vertBufferList;
            public EffectTechnique m_Technique;

            /// <summary>
            /// Triangle count for gridLODVertBuff; zero means the cell has no strip and Draw skips
            /// it.
            /// </summary>
            public int gridLODPrimCount;
            public VertexBuffer gridLODVertBuff;
        };

        /// <summary>
        /// Ray-test copy of one mesh: indices as shorts and vertices moved into bone space, with a
        /// bounding sphere for a quick reject.
        /// </summary>
        public struct PhysicsElement
        {
            public int numPrim;
            public int numVert;
            public string name;
            public short[] indexBuff;
            public VertexFormat[] vertxBuff;
            /// <summary>
            /// The radius is twice the mesh sphere's, and the center is in bone space like the
            /// vertices.
            /// </summary>
            public BoundingSphere bSphere;
        };

        static private Game1.EffectParametersStruct m_EffectParams = new Game1.EffectParametersStruct();
        static private VertexDeclaration m_TreeLODVertexDeclaration;
        static private VertexDeclaration m_Tree01VertexDeclaration;
        static private VertexDeclaration m_TreeGridLODVertexDeclaration;
        /// <summary>
        /// TreeTypeStruct values in the order Add was called; AddTexture and MakeLodsOfTree find
        /// types here by name.
        /// </summary>
        static private ArrayList m_TreeType = new ArrayList();

        /// <summary>
        /// World extent in units; split into 32 cells, each cell is 131072 / 32 = 4096 units wide.
        /// </summary>
        static private int m_TerrianSizeX;
        static private int m_TerrianSizeZ;
        static private int m_GridSizeX;   // terrian segments
        static private int m_GridSizeZ;
        /// <summary>
        /// Padding for the cell plane tests in Update: 0.6 of a cell diagonal, about 3475.6 units.
        /// </summary>
        static private float m_GridRadius;
        /// <summary>
        /// All 1024 cells, indexed x + z * NUM_TREE_GRIDXZ.
        /// </summary>
        static private TreeGridStruct[] m_TreeGrid;

        /// <summary>
        /// Shared generator seeded in Initialize; Add draws counts and positions from it and the
        /// atlas copies draw alpha from it, so placement depends on the order of calls.
        /// </summary>
        static Random m_Rand;

        static private int[] m_NumInstances = new int[Game1.MAX_DATA_QUEUE];
        static private Vector3[][] m_InstanceScratchBuff = new Vector3[Game1.MAX_DATA_QUEUE][];
        static private VertexBuffer[] m_PositionVertBuff = new VertexBuffer[Game1.MAX_DATA_QUEUE];

        /// <summary>
        /// Per data-queue slot counts and queues: Update fills slot m_DataQueueUpdate and Draw
        /// reads the slot it is given, so each slot keeps its own lists.
        /// </summary>
        static private int[] m_NumTreeInRenderQueue = new int[Game1.MAX_DATA_QUEUE];
        static private TreeRenderQueueStruct[][] m_RenderQueue = new TreeRenderQueueStruct[Game1.MAX_DATA_QUEUE][];
        static private int[] m_NumGridInRenderQueue = new int[Game1.MAX_DATA_QUEUE];
        static private TreeGridStruct[][] m_GridRenderQueue = new TreeGridStruct[Game1.MAX_DATA_QUEUE][];

        TreeRenderQueueStruct l_tmpSwap = new TreeRenderQueueStruct();
        TreeRenderQueueStruct l_bumpSwap = new TreeRenderQueueStruct();

        /// <summary>
        /// Instance scratch: Draw keeps its view-projection and billboard matrix here.
        /// </summary>
        Matrix l_viewProjection = new Matrix();
        Matrix l_matBillBoard = new Matrix();

        /// <summary>
        /// Reused by Update for the corner of each cell it tests.
        /// </summary>
        Vector3 l_gridPos = new Vector3();

        /// <summary>
        /// Atlas of all billboard images; m_NumLODTexturs is the next free slot.
        /// </summary>
        static private Texture2D m_LODTexture;
        static private int m_NumLODTexturs;
        static private RenderTarget2D m_LODRenderTexture;
        static private DepthStencilBuffer m_LODRenderDepth;
        /// <summary>
        /// CPU copy of one 512 by 512 render, sized height by height to match the square render
        /// target.
        /// </summary>
        static private uint[] m_LODSource = new uint[LOD_TEXTURE_HEIGHT * LOD_TEXTURE_HEIGHT];
        /// <summary>
        /// CPU copy of the whole atlas, read, patched in one slot and written back by
        /// UpdateTreeLODTexture.
        /// </summary>
        static private uint[] m_LODSurface = new uint[LOD_TEXTURE_WIDTH * LOD_TEXTURE_HEIGHT];

        /// <summary>
        /// View and projection of the last type rendered by UpdateTreeLODTexture.
        /// </summary>
        static private Matrix m_LODView = new Matrix();
        static private Matrix m_LODProjection = new Matrix();
        static private Matrix m_LODViewProjection = new Matrix();

        /// <summary>
        /// Creates the atlas, the square render target and its depth buffer, the vertex
        /// declarations, the 1024 empty cells and every per-slot queue. It must run before Add,
        /// which reads m_GridSizeX, the grid and m_Rand, and before Update and Draw.
        /// </summary>
        public void Initialize()
        {
            m_NumLODTexturs = 0;
            m_LODTexture = new Texture2D(Game1.GetDevice(), LOD_TEXTURE_WIDTH, LOD_TEXTURE_HEIGHT, 1, TextureUsage.None, SurfaceFormat.Color);
            // PreserveContents keeps the target's pixels after it is unset, so the copy into the
            // atlas can still read them.
            m_LODRenderTexture = new RenderTarget2D(Game1.GetDevice(), LOD_TEXTURE_HEIGHT, LOD_TEXTURE_HEIGHT, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            m_LODRenderDepth = new DepthStencilBuffer(Game1.GetDevice(), LOD_TEXTURE_HEIGHT, LOD_TEXTURE_HEIGHT, DepthFormat.Depth24Stencil8);

            m_EffectParams = Game1.GetEffectParams();

            m_TreeLODVertexDeclaration = new VertexDeclaration(Game1.GetDevice(), VERT_TREE_LOD.VertexElements);
            m_Tree01VertexDeclaration = new VertexDeclaration(Game1.GetDevice(), VERT_TREE01.VertexElements);
            m_TreeGridLODVertexDeclaration = new VertexDeclaration(Game1.GetDevice(), VERT_TREE_GRIDLOD.VertexElements);

            m_TerrianSizeX = 131072;
            m_TerrianSizeZ = 131072;
            // 131072 / 32 = 4096 units per cell in both X and Z.
            m_GridSizeX = m_TerrianSizeX / NUM_TREE_GRIDXZ;
            m_GridSizeZ = m_TerrianSizeZ / NUM_TREE_GRIDXZ;

            Vector2 v = new Vector2(m_GridSizeX, m_GridSizeZ);
            // sqrt(4096² + 4096²) is about 5792.6; times 0.6 that is about 3475.6.
            m_GridRadius = v.Length() * 0.6f;

            // create the terrian array
            m_TreeGrid = new TreeGridStruct[NUM_TREE_GRIDXZ * NUM_TREE_GRIDXZ];
            for (int i = 0; i < (NUM_TREE_GRIDXZ * NUM_TREE_GRIDXZ); i++)
            {
                m_TreeGrid[i] = new TreeGridStruct();
                m_TreeGrid[i].treeList = new ArrayList();
                m_TreeGrid[i].textureList = new ArrayList();
                m_TreeGrid[i].vertBufferList = new ArrayList();
            }

            // Update only reassigns treeInstance, so these placeholder instances are replaced the
            // first time an entry is used.
            for (int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
            {
                m_NumTreeInRenderQueue[i] = 0;
                m_RenderQueue[i] = new TreeRenderQueueStruct[MAX_TREES_RENDER];
                for (int j = 0; j < MAX_TREES_RENDER; j++)
                {
                    m_RenderQueue[i][j] = new TreeRenderQueueStruct();
                    m_RenderQueue[i][j].treeInstance = new TreeInstanceStruct();
                }
            }
            for (int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
            {

                // Update stores references to m_TreeGrid cells over these placeholder cells.
                m_NumGridInRenderQueue[i] = 0;
                m_GridRenderQueue[i] = new TreeGridStruct[MAX_GRIDS_RENDER];
                for (int j = 0; j < MAX_GRIDS_RENDER; j++)
                {
                    m_GridRenderQueue[i][j] = new TreeGridStruct();
                }
            }

            for (int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
            {
                m_PositionVertBuff[i] = new VertexBuffer(Game1.GetDevice(), VERT_TREE01.Stream1SizeInBytes * MAX_TREE_INSTANCES, BufferUsage.WriteOnly);
            }

            for (int i=0; i<Game1.MAX_DATA_QUEUE; i++)
            {
                m_InstanceScratchBuff[i] = new Vector3[MAX_TREE_INSTANCES];
                for (int j = 0; j < MAX_TREE_INSTANCES; j++)
                {
                    (m_InstanceScratchBuff[i])[j] = Vector3.Zero;
                }
            }

            // A fixed seed, so the same sequence of Add calls places the same trees on every run.
            m_Rand = new Random(7);
        }

        /// <summary>
        /// Builds the culled queues for data-queue slot m_DataQueueUpdate. Camera and plane data
        /// are copied while m_UpdateMutex is held, the mutex is released for the culling, and
        /// treeUpdate is set under the mutex at the end. A slot whose treeUpdate is already true
        /// returns at once, leaving its queues as they were.
        /// </summary>
        public void Update(float gameTime)
        {
            Game1.m_UpdateMutex.WaitOne();
            int qi = Game1.m_DataQueueUpdate;

            // Every path out of the locked region has to release the mutex, including this early
            // return.
            if (Game1.m_DataQueue[qi].treeUpdate == true)
            {
                Game1.m_UpdateMutex.ReleaseMutex();
                return;
            }
            // Everything the pass needs is copied while the mutex is held; the work below uses
            // only these copies and the queues.
            Matrix l_world = Game1.m_DataQueue[qi].world;
            Matrix l_view = Game1.m_DataQueue[qi].view;
            Matrix l_projection = Game1.m_DataQueue[qi].projection;

            Matrix l_lightView = Game1.m_DataQueue[qi].lightView;
            Matrix l_lightProj = Game1.m_DataQueue[qi].lightProj;
            Matrix l_textureProj = Game1.m_DataQueue[qi].textureProj;

            Vector3 l_eyePos = Game1.m_DataQueue[qi].eyePos;
            Vector3 l_viewDirection = Game1.m_DataQueue[qi].lookAt - l_eyePos;
            Vector4 l_lightDir = Game1.m_DataQueue[qi].lightDir;
            Plane l_nearPlane = Game1.m_DataQueue[qi].nearPlane;
            Plane l_leftPlane = Game1.m_DataQueue[qi].leftPlane;
            Plane l_rightPlane = Game1.m_DataQueue[qi].rightPlane;
            
            Game1.m_UpdateMutex.ReleaseMutex();

            // Flattened to the XZ plane and normalized, so the in-front test below ignores pitch.
            l_viewDirection.Y = 0;
            l_viewDirection.Normalize();

            Vector3 l_frontVec = new Vector3(l_lightDir.X, l_lightDir.Y, l_lightDir.Z);
            float l_maxDot;
            float l_dot = 1.0f;
            l_maxDot = 1.0f;
            Vector3 l_unitPlane = Vector3.UnitX;

            l_dot = Vector3.Dot(l_nearPlane.Normal, l_frontVec);
            if (l_dot < l_maxDot)
            {
                l_maxDot = l_dot;
                l_unitPlane = -l_nearPlane.Normal;
            }
            l_dot = Vector3.Dot(l_leftPlane.Normal, l_frontVec);
            if (l_dot < l_maxDot)
            {
                l_maxDot = l_dot;
                l_unitPlane = -l_leftPlane.Normal;
            }
            l_dot = Vector3.Dot(l_rightPlane.Normal, l_frontVec);
            if (l_dot < l_maxDot)
            {
                l_maxDot = l_dot;
                l_unitPlane = -l_rightPlane.Normal;
            }

            Vector3 l_sideDir = Vector3.Cross(l_viewDirection, Vector3.UnitY);
            
            // Only the counts are reset; old entries past the new count stay in the arrays and are
            // ignored.
            m_NumTreeInRenderQueue[qi] = 0;
            m_NumGridInRenderQueue[qi] = 0;

            for (int x = 0; x < NUM_TREE_GRIDXZ; x++)
            {
                for (int z = 0; z < NUM_TREE_GRIDXZ; z++)
                {
                    // The cell's low corner, not its center, at eye height, so the squared
                    // distance below is horizontal.
                    l_gridPos.X = x * m_GridSizeX;
                    l_gridPos.Y = l_eyePos.Y;
                    l_gridPos.Z = z * m_GridSizeZ;

                    int l_pos = x + z * NUM_TREE_GRIDXZ;
                    m_TreeGrid[l_pos].render = false;

                    float l_dist = (l_eyePos - l_gridPos).LengthSquared();
                    // Cells whose corner is more than three cells away, 12288 units (150994944
                    // squared), get no per-tree work: they are queued whole if within five cells,
                    // 20480 units, ahead of the eye and not beyond any plane by more than
                    // m_GridRadius.
                    if (l_dist > (m_GridSizeX * 3) * (m_GridSizeZ * 3))
                    {
                        if (l_dist < (m_GridSizeX * 5) * (m_GridSizeZ * 5))
                        {
                            Vector3 l_eyeToGrid = l_gridPos - l_eyePos;
                            float l_sideDot = Vector3.Dot(l_viewDirection, l_eyeToGrid);
                            // A positive dot with the flattened view direction means the cell
                            // corner lies ahead of the eye.
                            if (l_sideDot > 0)
                            {
                                float val1 = Vector3.Dot(l_leftPlane.Normal, l_gridPos) + l_leftPlane.D;
                                float val2 = Vector3.Dot(l_rightPlane.Normal, l_gridPos) + l_rightPlane.D;
                                float val3 = Vector3.Dot(l_nearPlane.Normal, l_gridPos) + l_nearPlane.D;
                                // Each value is a signed plane distance; requiring more than
                                // -m_GridRadius lets a corner lie up to about 3475.6 units on the
                                // negative side and still pass.
                                if (val1 > -m_GridRadius && val2 > -m_GridRadius && val3 > -m_GridRadius)
                                {
                                    // Cells are added only while fewer than MAX_GRIDS_RENDER - 1
                                    // are queued, so at most 63 fit and later cells are dropped.
                                    if (m_NumGridInRenderQueue[qi] < (MAX_GRIDS_RENDER - 1))
                                    {
                                        m_GridRenderQueue[qi][m_NumGridInRenderQueue[qi]] = m_TreeGrid[l_pos];
                                        m_NumGridInRenderQueue[qi]++;
                                    }
                                }
                            }
                        }
                        // Far cells never reach the per-tree loop, whether they were queued or
                        // not.
                        continue;
                    }
                    // Near cells: every tree gets its squared distance stored and is queued when
                    // its position lies within the type's bound radius of the positive side of the
                    // near, left and right planes.
                    foreach (TreeInstanceStruct t in m_TreeGrid[l_pos].treeList)
                    {
                        t.render = false;
                        t.renderLOD = false;

                        Vector3 tPos = t.position;
                        float l_distance = (l_eyePos - tPos).LengthSquared();
                        t.distance = l_distance;
                        Vector3 l_treeToEye = tPos - l_eyePos;
                        l_treeToEye.Y = 0;
                        l_treeToEye.Normalize();
                        float lsideDot = Vector3.Dot(l_viewDirection, l_treeToEye);
                        float t_boundRadius = t.tree.boundSphere.Radius;

                        float val1 = Vector3.Dot(l_nearPlane.Normal, tPos) + l_nearPlane.D;
                        float val2 = Vector3.Dot(l_leftPlane.Normal, tPos) + l_leftPlane.D;
                        float val3 = Vector3.Dot(l_rightPlane.Normal, tPos) + l_rightPlane.D;

                        // renderLOD is the only flag this test sets; render was cleared just
                        // above.
                        if ((val1 > -t_boundRadius) && (val2 > -t_boundRadius) && (val3 > -t_boundRadius))
                            t.renderLOD = true;

                        if ((t.render == true) || (t.renderLOD == true))
                        {
                            // At most 127 trees are queued; trees met after that in cell order, x
                            // outer and z inner, are dropped.
                            if (m_NumTreeInRenderQueue[qi] < (MAX_TREES_RENDER-1))
                            {
                                m_RenderQueue[qi][m_NumTreeInRenderQueue[qi]].distance = l_distance;
                                m_RenderQueue[qi][m_NumTreeInRenderQueue[qi]].treeInstance = t;
                                m_NumTreeInRenderQueue[qi]++;
                            }
                        }
                    }
                }
            }

            // Marks the slot's queues as ready; taking the mutex keeps this write in step with the
            // check at the top.
            Game1.m_UpdateMutex.WaitOne();
            Game1.m_DataQueue[qi].treeUpdate = true;
            Game1.m_UpdateMutex.ReleaseMutex();

        }
        /// <summary>
        /// Draws the queues Update built for slot rqIndex in one pass type: full meshes first,
        /// then, for the normal and reflect passes, single-tree billboards and cell strips. Camera,
        /// light and reflection data come from the slot. It ends with counter-clockwise culling and
        /// source-alpha over inverse-source-alpha blending set.
        /// </summary>
        public void Draw(float gameTime, Vector3 eyePos, int renderPass, int rqIndex)
        {
            Matrix l_world = Game1.m_DataQueue[rqIndex].world;
            Matrix l_view = Game1.m_DataQueue[rqIndex].view;
            Matrix l_projection = Game1.m_DataQueue[rqIndex].projection;

            Matrix l_lightView = Game1.m_DataQueue[rqIndex].lightView;
            Matrix l_lightProj = Game1.m_DataQueue[rqIndex].lightProj;
            Matrix l_lightView0 = Game1.m_DataQueue[rqIndex].lightView0;
            Matrix l_lightView1 = Game1.m_DataQueue[rqIndex].lightView1;
            Matrix l_lightProj0 = Game1.m_DataQueue[rqIndex].lightProj0;
            Matrix l_lightProj1 = Game1.m_DataQueue[rqIndex].lightProj1;
            Matrix l_textureProj = Game1.m_DataQueue[rqIndex].textureProj;
            Matrix l_reflection = Game1.m_DataQueue[rqIndex].reflection;

            Vector3 l_eyePos = Game1.m_DataQueue[rqIndex].eyePos;
            Vector3 l_viewDir = Game1.m_DataQueue[rqIndex].lookAt - Game1.m_DataQueue[rqIndex].eyePos;
            Vector4 l_lightDir = Game1.m_DataQueue[rqIndex].lightDir;
            Vector4 l_lightPos = Game1.m_DataQueue[rqIndex].lightPos;
            Vector4 l_ambientLight = Game1.m_DataQueue[rqIndex].ambientLight;
            Vector4 l_diffuseLight = Game1.m_DataQueue[rqIndex].diffuseLight;
            Vector4 l_ambientDisplacement = Game1.m_DataQueue[rqIndex].ambientDisplacement;

            l_viewDir.Y = 0;
            l_viewDir.Normalize();


            // Culling is off for all tree drawing and set again at the end.
            Game1.GetDevice().RenderState.CullMode = CullMode.None;

            // The reflect pass puts the slot's reflection matrix ahead of view and projection.
            if (renderPass == fenvoTo.engine.render.tree.RENDER_PASS_REFLECT)
                l_viewProjection = l_reflection * l_view * l_projection;
            else
                l_viewProjection = l_view * l_projection;

            Matrix l_lightVP = l_lightView * l_lightProj;

            m_EffectParams.m_matViewProj.SetValue(l_viewProjection);
            m_EffectParams.m_matLightViewProj.SetValue(l_lightVP);
            // Light view, light projection and textureProj combined in that order.
            m_EffectParams.m_matTexProj.SetValue(l_lightView * l_lightProj * l_textureProj);

            l_matBillBoard = Matrix.CreateConstrainedBillboard(Vector3.Zero,
                                                           l_viewDir,
                                                           Vector3.UnitY,
                                                           new Nullable<Vector3>(Vector3.Zero),
                                                           new Nullable<Vector3>(Vector3.Zero));
            Vector3 Bside = Vector3.Cross(Vector3.UnitY, l_viewDir);
            l_matBillBoard = Matrix.Identity;
            l_matBillBoard.Right = Bside;
            l_matBillBoard.Forward = l_viewDir;
            l_matBillBoard.Up = Vector3.UnitY;
            

            // The billboard matrix used below is this yaw-only rotation: the camera yaw from
            // Game1.FPS less a quarter turn (π / 2), so billboards turn about Y only.
            float yaw = Game1.FPS.GetYaw() - 1.5707963267948966f;
            l_matBillBoard = Matrix.CreateFromYawPitchRoll(yaw, 0, 0);

            // Techniques are chosen by pass; any other renderPass value keeps whatever technique
            // the effect already had.
            if (renderPass == fenvoTo.engine.render.tree.RENDER_PASS_NORMAL)
            {
                Game1.GetEffect().CurrentTechnique = m_EffectParams.m_T_Tree01Fade;
            }
            else if (renderPass == fenvoTo.engine.render.tree.RENDER_PASS_REFLECT)
            {
                Game1.GetEffect().CurrentTechnique = m_EffectParams.m_T_Tree01FadeReflection;
            }
            else if (renderPass == fenvoTo.engine.render.tree.RENDER_PASS_SHADOW)
            {
                Game1.GetEffect().CurrentTechnique = m_EffectParams.m_T_TreeShadow;
            }

            for(int i = 0; i < m_NumTreeInRenderQueue[rqIndex]; i++)
            {
                // The queue is in cell order from Update, not sorted by distance, so draw order
                // follows the grid.
                TreeInstanceStruct t = m_RenderQueue[rqIndex][i].treeInstance;
                Vector3 pos = t.position;
                Model mod = t.tree.model;

                Matrix rotate = Matrix.CreateRotationY(t.rotation.Y);

                // Limits are squared: the shadow pass drops trees past 6200 units, and every pass
                // drops trees at 7000 units or more.
                if ((renderPass == fenvoTo.engine.render.tree.RENDER_PASS_SHADOW) && (m_RenderQueue[rqIndex][i].distance > (6200 * 6200)))
                    continue;
                if (m_RenderQueue[rqIndex][i].distance >= (7000 * 7000))
                    continue;
                // The origin parameter gets the tree position raised by 48; the world matrix below
                // uses the unraised position.
                pos.Y += 48;
                m_EffectParams.m_vecOrigin.SetValue(pos);
                foreach (ModelMesh mesh in mod.Meshes)
                {
                    // Meshes named tree and leaves are the ones Add copies for ray tests; they are
                    // not drawn.
                    if (mesh.Name == "tree")
                        continue;
                    if (mesh.Name == "leaves")
                        continue;

                    Game1.GetDevice().Indices = mesh.IndexBuffer;
                    // Every drawn mesh of the tree uses the type's first texture.
                    m_EffectParams.m_ColorMap1.SetValue(t.tree.textures[0]);

                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        Game1.GetDevice().VertexDeclaration = part.VertexDeclaration;
                        Game1.GetDevice().Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                        Game1.GetEffect().Begin();

                        foreach (EffectPass pass in Game1.GetEffect().CurrentTechnique.Passes)
                        {
                            pass.Begin();

                            Matrix l_worldMatrix;
                            // treeTransforms already carries the type's rotation, scale and
                            // offset; the instance adds its own Y turn, then its position, then
                            // the slot's world matrix.
                            l_worldMatrix = t.tree.treeTransforms[mesh.ParentBone.Index] * rotate;
                            l_worldMatrix.Translation += t.position;
                            if (renderPass == fenvoTo.engine.render.tree.RENDER_PASS_SHADOW)
                            {
                                l_worldMatrix.Translation += new Vector3(0.0f, 0.0f, 0.0f);
                            }
                            l_worldMatrix *= l_world;
                            m_EffectParams.m_matWorld.SetValue(l_worldMatrix);
                            // The same matrix without translation goes to the rotation parameter.
                            l_worldMatrix.Translation = Vector3.Zero;
                            m_EffectParams.m_matRotation.SetValue(l_worldMatrix);

                            // Parameters change inside an active pass, so they have to be
                            // committed before the draw.
                            Game1.GetEffect().CommitChanges();

                            Game1.GetDevice().DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                                                part.BaseVertex,
                                                0,
                                                part.NumVertices,
                                                part.StartIndex,
                                                part.PrimitiveCount);

                            pass.End();
                        }

                        Game1.GetEffect().End();
                    }
                }
            }

            // draw lod billboard imposters
            if ((renderPass == fenvoTo.engine.render.tree.RENDER_PASS_NORMAL) || (renderPass == fenvoTo.engine.render.tree.RENDER_PASS_REFLECT))
            {
                // Billboards for single trees past 5000 units, drawn in the normal and reflect
                // passes from each type's four-vertex strip and the shared atlas.
                Game1.GetDevice().VertexDeclaration = m_TreeLODVertexDeclaration;
                Game1.GetEffectParams().m_ColorMap1.SetValue(m_LODTexture);
                if (renderPass == fenvoTo.engine.render.tree.RENDER_PASS_NORMAL)
                {
                    Game1.GetEffect().CurrentTechnique = m_EffectParams.m_T_TreeLODFade;
                }
                else if (renderPass == fenvoTo.engine.render.tree.RENDER_PASS_REFLECT)
                {
                    Game1.GetEffect().CurrentTechnique = m_EffectParams.m_T_TreeLODFadeReflect;
                }
                for (int i = 0; i < m_NumTreeInRenderQueue[rqIndex]; i++)
                {
                    TreeInstanceStruct t = m_RenderQueue[rqIndex][i].treeInstance;

                    // Between 5000 and 7000 units a tree gets both its mesh and its billboard;
                    // past 7000 it gets only the billboard, as long as it is still queued.
                    if (t.distance <= (5000 * 5000))
                        continue;
                    Vector3 l_angle = t.tree.rotation;
                    Vector3 l_scale = t.tree.scaling;
                    Vector3 pos = t.position;
                    Model mod = t.tree.model;

                    Matrix rotate = Matrix.CreateFromYawPitchRoll(l_angle.X, l_angle.Y, l_angle.Z);
                    Matrix translate = Matrix.CreateTranslation(pos);
                    
                    // The type's quad already has its atlas U range from MakeLodsOfTree, so this
                    // buffer must exist for every type that can be queued.
                    Game1.GetDevice().Vertices[0].SetSource(t.tree.lodVertBuff, 0, VERT_TREE_LOD.SizeInBytes);
                    // Billboard turn first, then translation to the tree position.
                    Game1.GetEffectParams().m_matWorld.SetValue(l_matBillBoard * translate);
                    Game1.GetEffectParams().m_matRotation.SetValue(l_matBillBoard);
                    Game1.GetEffectParams().m_vecTextureOffset.SetValue(t.textureOffset);

                    Game1.GetEffect().Begin();
                    Game1.GetEffect().CommitChanges();
                    foreach (EffectPass pass in Game1.GetEffect().CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        // Two triangles from the four vertices in coords order.
                        Game1.GetDevice().DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                        pass.End();
                    }
                    Game1.GetEffect().End();

                }

            }

            // draw grid lod render queue
            if ((renderPass == fenvoTo.engine.render.tree.RENDER_PASS_NORMAL) || (renderPass == fenvoTo.engine.render.tree.RENDER_PASS_REFLECT))
            {
                // Cell strips: one effect Begin for all queued cells, each drawn with the
                // billboard matrix as world, while each vertex carries its tree's position in
                // Origin.
                Game1.GetDevice().VertexDeclaration = m_TreeGridLODVertexDeclaration;
                Game1.GetEffectParams().m_ColorMap1.SetValue(m_LODTexture);
                if (renderPass == fenvoTo.engine.render.tree.RENDER_PASS_NORMAL)
                {
                    Game1.GetEffect().CurrentTechnique = m_EffectParams.m_T_TreeGridLOD;
                }
                else if (renderPass == fenvoTo.engine.render.tree.RENDER_PASS_REFLECT)
                {
                    Game1.GetEffect().CurrentTechnique = m_EffectParams.m_T_TreeGridLODReflect;
                }
                Game1.GetEffect().Begin();
                Game1.GetEffectParams().m_matWorld.SetValue(l_matBillBoard);

                for (int i = 0; i < m_NumGridInRenderQueue[rqIndex]; i++)
                {
                    int prims = m_GridRenderQueue[rqIndex][i].gridLODPrimCount;
                    // Cells with fewer than two trees have a count of zero and are skipped.
                    if (prims > 0)
                    {
                        Game1.GetDevice().Vertices[0].SetSource(m_GridRenderQueue[rqIndex][i].gridLODVertBuff, 0, VERT_TREE_GRIDLOD.SizeInBytes);
                        Game1.GetEffect().CommitChanges();
                        foreach (EffectPass pass in Game1.GetEffect().CurrentTechnique.Passes)
                        {
                            pass.Begin();
                            Game1.GetDevice().DrawPrimitives(PrimitiveType.TriangleStrip, 0, prims);
                            pass.End();
                        }
                    }
                }
                Game1.GetEffect().End();

            }

            // Counter-clockwise culling and standard alpha blending are set here, whatever they
            // were before Draw.
            Game1.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            Game1.GetDevice().RenderState.SourceBlend = Blend.SourceAlpha;
            Game1.GetDevice().RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// Casts a ray against the physics copies of the trees queued for slot m_DataQueueUpdate,
        /// so only trees Update last queued there can be hit. It keeps the nearest triangle hit
        /// below 12000 and only then writes lineParam, norm and material and returns true; with no
        /// such hit every ref output keeps its value and the result is false.
        /// </summary>
        public bool Intersect(ref Vector3 pos, ref Vector3 dir, ref Vector3 norm, ref float lineParam, ref int material)
        {
            int qi = Game1.m_DataQueueUpdate;
            float lineNum = 12000.0f;
            Ray ray = new Ray(pos, dir);
            for (int j = 0; j < m_NumTreeInRenderQueue[qi]; j++)
            {
                TreeInstanceStruct t = m_RenderQueue[qi][j].treeInstance;
                Vector3 pos1 = t.position;
                Model mod = t.tree.model;

                // The same 7000-unit squared limit as the mesh pass in Draw.
                if (m_RenderQueue[qi][j].distance >= (7000 * 7000))
                    continue;
                pos1.Y += 48;
                Matrix transform = Matrix.CreateRotationY(t.rotation.Y);

                transform.Translation += pos1;

                // PhysicsElement is a struct, so each element is a copy and moving mysphere leaves
                // the stored sphere in place.
                foreach (PhysicsElement element in t.tree.physics)
                {
                    BoundingSphere mysphere = element.bSphere;
                    // The sphere test only filters: a hit on the sphere sends the element's
                    // triangles to the exact test.
                    mysphere.Center = Vector3.Transform(mysphere.Center, transform);
                    float? result = mysphere.Intersects(ray);

                    if (result != null)
                    {                    
                        int ic = 0;
                        // The index data is read as a triangle list, three shorts per primitive.
                        // The vertices are already in bone space, so only the tree's own turn and
                        // the raised position are applied, as in Draw.
                        for (int i = 0; i < element.numPrim; i++)
                        {
                            int i0 = element.indexBuff[ic++];
                            int i1 = element.indexBuff[ic++];
                            int i2 = element.indexBuff[ic++];
                            
                            Vector3 v0 = Vector3.Transform((element.vertxBuff)[i0].pos, transform);
                            Vector3 v1 = Vector3.Transform((element.vertxBuff)[i1].pos, transform);
                            Vector3 v2 = Vector3.Transform((element.vertxBuff)[i2].pos, transform);

                            float hitDist = 0;
                            if (math.math.IntersectRayTriangle(ref pos, ref dir, ref v0, ref v1, ref v2, ref hitDist))
                            {
                                // Keeps the nearest hit; lineNum starts at 12000, so hits at or
                                // beyond that are ignored.
                                if (hitDist < lineNum)
                                {
                                    // Material follows the element name, MATERIAL_TREE or
                                    // MATERIAL_LEAVES.
                                    if (element.name == "tree")
                                        material = MATERIAL_TREE;
                                    else if (element.name == "leaves")
                                        material = MATERIAL_LEAVES;
                                    lineNum = hitDist;
                                    Vector3 edge1 = v1 - v0;
                                    Vector3 edge2 = v2 - v0;

                                    // The normal is the unnormalized cross product of two edges,
                                    // so its length grows with triangle size and its side depends
                                    // on the winding.
                                    norm = Vector3.Cross(edge1, edge2);
                                }
                            }
                        }
                    }
                }
            }

            // Any kept hit lowered lineNum below 12000, so this is true exactly when some triangle
            // was hit.
            if (lineNum < 12000.0f)
            {
                lineParam = lineNum;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the positions of every tree in the cell holding pos into treelist and sets
        /// numtree to their count. The cell comes from integer division: pos (5000, y, 9000) gives
        /// x = 5000 / 4096 = 1, z = 9000 / 4096 = 2, index 1 + 2 * 32 = 65. The caller's array must
        /// be large enough for every tree of that cell.
        /// </summary>
        public void GetTreeGrid(Vector3 pos, ref Vector3[] treelist, ref int numtree)
        {
            numtree = 0;
            // pos.X is cast to int before dividing and both steps truncate toward zero, so -100
            // gives column 0 and -5000 gives -1.
            int x = (int)pos.X / m_GridSizeX;
            int z = (int)pos.Z / m_GridSizeZ;
            int qx = x + z * NUM_TREE_GRIDXZ;

            // Only a negative index is rejected here, so callers must keep pos inside the grid.
            if (qx >= 0)
            {
                foreach (TreeInstanceStruct t in m_TreeGrid[qx].treeList)
                {
                    (treelist)[numtree] = t.position;
                    numtree++;
                }
            }

        }

        /// <summary>
        /// Loads a tree model, bakes one random turn and scale into its bone transforms, copies the
        /// tree and leaves meshes for ray tests and scatters instances over the grid. Each cell
        /// gets 6 to 15 placement attempts; an attempt is dropped if it lies outside 0 to 65536,
        /// within 900 units of a tree already in the cell, within 1000 units of either of two fixed
        /// points, on the wrong kind of user-map texel for treeBurn, on a slope, or outside heights
        /// 48 to 2000.
        /// </summary>
        public void Add(string name, Vector3 rotation, Vector3 scaling, Vector3 offset, Vector3 lodScale, Vector3 lodOffset, Vector3 billBoardScale, bool treeBurn)
        {
            TreeTypeStruct t = new TreeTypeStruct();
            string modelName = "models\\Environment\\Trees\\" + name;
            t.name = name;
            t.model = Program.GetGame().Content.Load<Model>(modelName);

            t.rotation = rotation;
            t.scaling = scaling;
            t.offset = offset;
            t.lodScale = lodScale;
            t.lodOffset = lodOffset;
            t.billBoardScale = billBoardScale;

            t.numTextures = 0;
            // One instance vertex buffer and position array per data-queue slot for this type.
            for (int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
            {
                t.positionVertBuff[i] = new VertexBuffer(Game1.GetDevice(), VERT_TREE01.Stream1SizeInBytes * MAX_TREE_INSTANCES, BufferUsage.WriteOnly);
                t.positionConstBuff[i] = new Vector3[MAX_TREE_INSTANCES];
            }

            // randomize a bit
            Vector3 newRotation;
            newRotation.X = 0;
            newRotation.Y = 0;
            // A random roll in [0, 2π), scaled below by rotation.Z, so a type with rotation.Z = 0
            // gets no roll.
            newRotation.Z = (float)(m_Rand.NextDouble() * (Math.PI * 2));

            Vector3 newScaling = Vector3.Zero;
            float sca = 1.0f;
            newScaling.X = sca;
            newScaling.Y = sca;
            newScaling.Z = sca;

            newRotation.X += t.rotation.X;
            newRotation.Y += t.rotation.Y;
            newRotation.Z *= t.rotation.Z;
            // Scale is 1 plus the given scaling: scaling (0.5, 0.5, 0.5) gives 1.5 on each axis.
            newScaling += t.scaling;

            Matrix newRotate = Matrix.CreateFromYawPitchRoll(newRotation.X, newRotation.Y, newRotation.Z);
            // A further random turn about Y in [0, π), fixed for the whole type, then the scale;
            // setting Translation afterwards puts the type's offset on top.
            newRotate *= Matrix.CreateRotationY((float)(m_Rand.NextDouble() * Math.PI));
            newRotate *= Matrix.CreateScale(newScaling.X, newScaling.Y, newScaling.Z);
            newRotate.Translation = t.offset;

            t.treeTransforms = new Matrix[t.model.Bones.Count];
            t.model.CopyAbsoluteBoneTransformsTo(t.treeTransforms);
            for (int i = 0; i < t.model.Bones.Count; i++)
            {
                // Post-multiplying applies the type transform after each bone's own, so all meshes
                // move together.
                t.treeTransforms[i] = t.treeTransforms[i] * newRotate;
            }
            // Draw and Intersect reach the type through each instance's tree field, not through
            // this list.
            m_TreeType.Add(t);

            m_PropPhysicsTexture = Program.GetGame().Content.Load<Texture2D>("textures\\checker");

            t.physics = new ArrayList();
            foreach (ModelMesh mesh in t.model.Meshes)
            {
                // Only the first mesh part of these meshes is copied, and its indices are read as
                // 16-bit values from the start of the index buffer.
                if ((mesh.Name == "tree") || (mesh.Name == "leaves"))
                {
                    PhysicsElement c = new PhysicsElement();
                    c.numPrim = mesh.MeshParts[0].PrimitiveCount;
                    c.numVert = mesh.MeshParts[0].NumVertices;
                    c.name = mesh.Name;
                    c.indexBuff = new short[c.numPrim * 3];
                    c.vertxBuff = new VertexFormat[c.numVert];

                    c.bSphere = mesh.BoundingSphere;
                    // sca is 1, so only the doubling below changes the radius.
                    c.bSphere.Radius *= sca;

                    mesh.IndexBuffer.GetData<short>(c.indexBuff);
                    mesh.VertexBuffer.GetData<VertexFormat>(c.vertxBuff);

                    Matrix l_bone = t.treeTransforms[mesh.ParentBone.Index];
                    c.bSphere.Radius = c.bSphere.Radius * 2.0f;
                    c.bSphere.Center = Vector3.Transform(c.bSphere.Center, l_bone);
                    // Vertices are moved into bone space once here, so Intersect only applies the
                    // tree's own turn and position.
                    for (int i = 0; i < c.numVert; i++)
                    {
                        (c.vertxBuff)[i].pos = Vector3.Transform((c.vertxBuff)[i].pos, l_bone);
                    }
                    t.physics.Add(c);
                }               
                // Every part of every mesh is pointed at the shared effect, so mesh.Draw in the
                // LOD renders uses it.
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = Game1.GetEffect();
                }
            }

            foreach (ModelMesh mesh in t.model.Meshes)
            {
                // Merged from all meshes in model space, then scaled by the scaling argument: the
                // center component by component, the radius by scaling.Y only.
                t.boundSphere = BoundingSphere.CreateMerged(t.boundSphere, mesh.BoundingSphere);
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = Game1.GetEffect();
                }

            }

            t.boundSphere.Center *= scaling;
            t.boundSphere.Radius *= scaling.Y;
            
            // A separate generator with the fixed seed 7, used only for each instance's Y turn;
            // every Add call restarts it, so the n-th tree placed in each call gets the same turn.
            Random l_rand = new Random(7);
            for (int x = 0; x < NUM_TREE_GRIDXZ; x++)
            {
                for (int z = 0; z < NUM_TREE_GRIDXZ; z++)
                {
                    int lx = x + z * NUM_TREE_GRIDXZ;

                    int max = 16;
                    int min = 6;
                    // Random.Next excludes the upper bound, so each cell gets 6 to 15 attempts.
                    int num = m_Rand.Next(min, max);
                    for (int cc = 0; cc < num; cc++)
                    {
                        Vector3 position;
                        // Positions keep 180 units from each cell edge: X in [180, 3916) plus the
                        // start of the cell.
                        position.X = m_Rand.Next(180, m_GridSizeX - 180);
                        position.Y = 0;
                        position.Z = m_Rand.Next(180, m_GridSizeZ - 180);
                        position.X += x * m_GridSizeX;
                        position.Z += z * m_GridSizeZ;

                        bool skip = true;

                        // skip stays true for a kept position and is set false to reject it. Since
                        // 16 * 4096 = 65536, cells with x or z of 16 or more always fall outside
                        // and get no trees.
                        if ((position.X < 0) || (position.Z < 0) || (position.X > 65536) || (position.Z > 65536))
                            skip = false;
                        else
                        {
                            // Spacing is checked only against trees already in this cell, of any
                            // type, in the XZ plane; Y is copied over so it cancels.
                            foreach (TreeInstanceStruct tr in m_TreeGrid[lx].treeList)
                            {
                                position.Y = tr.position.Y;
                                float dist = (position - tr.position).LengthSquared();
                                if (dist < (900 * 900))
                                {
                                    skip = false;
                                    break;
                                }
                            }
                            float cx = position.X / 128.0f;
                            float cz = position.Z / 128.0f;

                            // The user map has 512 texels a row, one per 128 units: X 10000, Z
                            // 20000 gives 78 + 156 * 512 = 79950.
                            int mi = (int)cz * 512;
                            int ii = (int)(cx);
                            int total = mi + ii;

                            // With treeBurn a tree needs a nonzero byte under mask 0x0000FF00 at
                            // its texel; without it that byte must be zero.
                            if (treeBurn)
                            {
                                if ((fps.m_UserMap[total] & 0x0000FF00) < (1 << 8))
                                    skip = false;
                            }
                            else if ((fps.m_UserMap[total] & 0x0000FF00) > 0)
                                skip = false;

                            Vector3 tooFar, tooLeft, tooFarB, tooRight;
                            tooFar.X = 13900;
                            tooFar.Y = 500;
                            tooFar.Z = 46000;

                            tooLeft.X = 14600;
                            tooLeft.Y = 500;
                            tooLeft.Z = 44500;

                            tooFarB = position - tooFar;
                            tooRight = position - tooLeft;

                            // Positions within 1000 units of either fixed point, Y included, are
                            // rejected.
                            if (tooFarB.LengthSquared() < (1000 * 1000))
                                skip = false;
                            if (tooRight.LengthSquared() < (1000 * 1000))
                                skip = false;
                        }
                        if (skip == false)
                            continue;

                        Vector3 normal = Vector3.Zero;
                        // Height and surface normal come from the heightmap at the position.
                        float height = physics.heightmap.Intersect(position, ref normal);

                        // A normal Y below 0.9, a slope steeper than about 25.8 degrees, rejects
                        // the tree.
                        if (Vector3.Dot(normal, Vector3.UnitY) < 0.90f)
                            continue;
                        if (height < 48.0f)
                            continue;
                        if (height > 2000.0f)
                            continue;

                        TreeInstanceStruct tree = new TreeInstanceStruct();
                        tree.tree = t;
                        tree.position = position;
                        // The tree is sunk 8 units below the ground height.
                        tree.position.Y = height - 8.0f;
                        tree.rotation.X = 0.0f;
                        tree.rotation.Y = (float)(l_rand.NextDouble() * Math.PI);
                        tree.rotation.Z = 0.0f;

                            
                        m_TreeGrid[lx].treeList.Add(tree);
                    }
                }
            }

        }

        /// <summary>
        /// Appends a texture to the first type with a matching name, up to eight; a ninth texture
        /// or an unknown name does nothing. The loaded content is copied texel by texel into a new
        /// texture created with level count 0, a full mip chain, so the mip levels can be filled
        /// from the same source array.
        /// </summary>
        public void AddTexture(string name, string textureName)
        {
            foreach (TreeTypeStruct t in m_TreeType)
            {
                if (t.name == name)
                {                   
                    if (t.numTextures < 8)
                    {
                        Texture2D texture = Program.GetGame().Content.Load<Texture2D>("textures\\" + textureName);
                        t.textures[t.numTextures] = new Texture2D(Game1.GetDevice(), texture.Width, texture.Height, 0, TextureUsage.None, SurfaceFormat.Color);
                        uint[] source = new uint[texture.Width * texture.Height];
                        texture.GetData<uint>(source);
                        t.textures[t.numTextures].SetData<uint>(source);
                        // lets make some mips
                        render.texture.MakeMipMap(t.textures[t.numTextures], source);
                        t.numTextures++;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Renders the drawn meshes of the named type from the side into the square render target,
        /// copies the image into the next atlas slot with alpha set, and builds the type's
        /// billboard quad. AddTexture must first have supplied one texture per effect of the drawn
        /// meshes, in mesh order. The atlas is four slots wide, so at most four calls fit, and
        /// every call takes a new slot, even for a type done before.
        /// </summary>
        public void MakeLodsOfTree(string name)
        {
            foreach (TreeTypeStruct t in m_TreeType)
            {
                if (t.name == name)
                {
                    GraphicsDevice l_device = Game1.GetDevice();
                    // need to render to texture
                    BoundingSphere sph = new BoundingSphere();
                    // The loop keeps the last mesh's sphere, so the camera frames the last mesh,
                    // not the merged bound.
                    foreach (ModelMesh mesh in t.model.Meshes)
                    {
                        sph = mesh.BoundingSphere;
                    }

                    Vector3 a = sph.Center;
                    Vector3 b = sph.Center;
                    b.X = 0;
                    a.X = 0;
                    // The camera sits at X 0, at the sphere's height, 1.1 radii out along Z,
                    // looking back toward the sphere center with X set to 0.
                    a.Z = (sph.Radius) * 1.1f;
                    Matrix l_View = Matrix.CreateLookAt(a, b, Vector3.Up);
                    // Orthographic and square, radius * lodScale.Y on each side.
                    Matrix l_Projection = Matrix.CreateOrthographic(sph.Radius * t.lodScale.Y, sph.Radius * t.lodScale.Y, 1.0f, 80000.0f);
                    
                    RenderTarget2D l_renderTexture = m_LODRenderTexture;
                    DepthStencilBuffer currentDepth = m_LODRenderDepth;
                    // The main depth buffer is saved here and put back after the render.
                    DepthStencilBuffer mainDepth = l_device.DepthStencilBuffer;

                    l_device.RenderState.CullMode = CullMode.None;

                    Matrix l_viewProjection = new Matrix();
                    l_viewProjection = l_View * l_Projection;
                    Game1.GetDevice().RenderState.CullMode = CullMode.None;

                    Vector3 l_rotation = t.rotation;
                    Vector3 l_scale = t.scaling;
                    Vector3 l_eyePos = new Vector3(0.0f, 0.0f, 0.0f);
                    Vector4 l_ambientLight = new Vector4(0.5f, 0.5f, 0.6f, 1.0f);
                    Vector4 l_diffuseLight = new Vector4(0.9f, 0.9f, 0.9f, 1.0f);
                    Vector4 l_ambientDisplacement = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
                    Vector4 l_lightDir = new Vector4(20000, 40000, 0.0f, 1.0f);
                    l_lightDir.Normalize();
                    m_EffectParams.m_vecLightDir.SetValue(l_lightDir);
                    m_EffectParams.m_vecAmbientLight.SetValue(l_ambientLight);
                    m_EffectParams.m_vecDiffuseLight.SetValue(l_diffuseLight);
                    m_EffectParams.m_uvDisplacement.SetValue(l_ambientDisplacement);

                    Matrix[] tranform = new Matrix[t.model.Bones.Count];
                    t.model.CopyAbsoluteBoneTransformsTo(tranform);

                    uint[] returnAlpha = new uint[LOD_TEXTURE_WIDTH * LOD_TEXTURE_HEIGHT];
                    float radians = 0.0f;
                    Matrix l_rotation11 = Matrix.CreateFromYawPitchRoll(radians, 0.0f, 0.0f);
                    radians += (float)(Math.PI / 4);
                    Matrix l_translation = Matrix.CreateTranslation(t.lodOffset);
                    l_device.SetRenderTarget(0, l_renderTexture);
                    l_device.DepthStencilBuffer = currentDepth;
                    // Cleared to transparent black, so any pixel the tree leaves uncovered has RGB
                    // zero and stays fully transparent in the atlas.
                    l_device.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, new Color(0, 0, 0, 0), 1.0f, 0);

                    int count = 0;
                    foreach (ModelMesh mesh in t.model.Meshes)
                    {
                        if (mesh.Name == "tree")
                            continue;
                        if (mesh.Name == "leaves")
                            continue;

                            // The shared effect is set up once per effect entry, and each entry
                            // takes the next texture.
                            foreach (Effect effect in mesh.Effects)
                            {
                                if (effect != null)
                                {
                                    Game1.GetEffect().CurrentTechnique = m_EffectParams.m_T_Tree01NoLight;
                                    m_EffectParams.m_matViewProj.SetValue(l_viewProjection);
                                    // yaw 0 makes l_rotation11 the identity, so only the bone
                                    // transform and the lodOffset translation apply.
                                    Matrix l_worldMatrix = tranform[mesh.ParentBone.Index] * l_rotation11 * l_translation;
                                    m_EffectParams.m_matWorld.SetValue(l_worldMatrix);
                                    l_worldMatrix.Translation = Vector3.Zero;
                                    m_EffectParams.m_matRotation.SetValue(l_worldMatrix);
                                    // The light direction is the fixed light vector run through
                                    // the mesh's rotation, so the lighting turns with the tree.
                                    l_lightDir = Vector4.Transform(new Vector4(20000, 40000, 0.0f, 1.0f), l_worldMatrix);
                                    l_lightDir.Normalize();
                                    m_EffectParams.m_vecLightDir.SetValue(l_lightDir);


                                    m_EffectParams.m_vecOrigin.SetValue(l_eyePos);
                                    m_EffectParams.m_ColorMap1.SetValue(t.textures[count++]);
                                    Game1.GetEffect().CommitChanges();
                                }
                            }

                            // mesh.Draw uses the parts' effect, the shared one set in Add.
                            mesh.Draw();
                    }
                    
                    l_device.SetRenderTarget(0, null);

                    l_device.DepthStencilBuffer = mainDepth;

                    // 512 * 512 texels, the size of the render target.
                    uint[] suf = new uint[262144];
                    l_renderTexture.GetTexture().GetData<uint>(suf);
                    // The atlas is read first so its other slots are written back unchanged.
                    m_LODTexture.GetData<uint>(returnAlpha);
                    for (int x = 0; x < LOD_TEXTURE_HEIGHT; x++)
                    {
                        for (int y = 0; y < LOD_TEXTURE_HEIGHT; y++)
                        {
                            int pos = x + y * LOD_TEXTURE_HEIGHT;
                            // Slot n starts at column n * 512 of the 2048-wide atlas: slot 1, x
                            // 10, y 3 gives 10 + 512 + 3 * 2048 = 6666.
                            int sp = x + m_NumLODTexturs * LOD_TEXTURE_HEIGHT + y * LOD_TEXTURE_WIDTH;

                            uint alpha = suf[pos];
                            // The rendered alpha is dropped; texels with any color get a random
                            // alpha from 128 to 254, and the rest stay 0.
                            returnAlpha[sp] = (alpha & 0x00FFFFFF);

                            if (returnAlpha[sp] > 0)
                            {
                                uint color = (uint)m_Rand.Next(128, 255);
                                returnAlpha[sp] |= (color << 24);
                            }
                        }
                    }
                    // UpdateTreeLODTexture and MakeGridLodsOfTree later read the slot number
                    // stored here.
                    t.lodTextureOffset = m_NumLODTexturs;
                    m_LODTexture.SetData<uint>(returnAlpha);
                    m_NumLODTexturs++;

                    VERT_TREE_LOD[] vb = new VERT_TREE_LOD[4];
                    
                    for (int i = 0; i < 4; i++)
                    {
                        // Quad corners scaled by billBoardScale X and Y and lifted by its Z.
                        Vector3 cc = coords[i];
                        cc.X *= t.billBoardScale.X;
                        cc.Y *= t.billBoardScale.Y;
                        cc.Y += t.billBoardScale.Z;
                        vb[i].Position = cc;
                        vb[i].Offset = new Vector3(0.0f, 0.0f, 0.0f);
                        vb[i].Normal = new Vector3(0.0f, 0.0f, 1.0f);
                        vb[i].TexCoordU = uvs[i].X;
                        vb[i].TexCoordV = uvs[i].Y;
                    }
                    // U runs from (slot + 1) * 0.25 on the left corners to slot * 0.25 on the
                    // right, so slot 2 spans 0.75 down to 0.5 across the quad; V comes from uvs, 1
                    // at the bottom and 0 at the top.
                    vb[0].TexCoordU = (t.lodTextureOffset + 1) * LOD_TEXTURE_SCALE;
                    vb[1].TexCoordU = (t.lodTextureOffset) * LOD_TEXTURE_SCALE;
                    vb[2].TexCoordU = (t.lodTextureOffset + 1) * LOD_TEXTURE_SCALE;
                    vb[3].TexCoordU = (t.lodTextureOffset) * LOD_TEXTURE_SCALE;

                    t.lodVertBuff = new VertexBuffer(Game1.GetDevice(), VERT_TREE_LOD.SizeInBytes * vb.Length, BufferUsage.None);
                    t.lodVertBuff.SetData<VERT_TREE_LOD>(vb);
                    // Only the first matching type is processed.
                    break;
                }
            }
            
        }

        /// <summary>
        /// Builds one triangle strip per cell holding every tree's billboard, joined by repeated
        /// vertices so a single draw covers the cell. It must run after MakeLodsOfTree for every
        /// placed type, since it reads lodTextureOffset, and after all Add calls, since trees added
        /// later are not included.
        /// </summary>
        public void MakeGridLodsOfTree()
        {
            for (int z = 0; z < NUM_TREE_GRIDXZ; z++)
            {
                for (int x = 0; x < NUM_TREE_GRIDXZ; x++)
                {
                    int lx = x + z * NUM_TREE_GRIDXZ;
                    m_TreeGrid[lx].gridLODPrimCount = 0;
                    // Six vertices per tree: the four corners, the first corner doubled for every
                    // tree after the first, and the last corner doubled.
                    int num_bytes = m_TreeGrid[lx].treeList.Count * VERT_TREE_GRIDLOD.SizeInBytes * 6;
                    // Cells with zero or one tree get no buffer and keep a count of 0.
                    if (num_bytes > VERT_TREE_GRIDLOD.SizeInBytes * 6)
                    {
                        // 6n vertices minus 4 gives the triangle count drawn: for 2 trees, 12 - 4
                        // = 8 triangles, which read 10 vertices.
                        m_TreeGrid[lx].gridLODPrimCount = (num_bytes / VERT_TREE_GRIDLOD.SizeInBytes) - 4;
                        m_TreeGrid[lx].gridLODVertBuff = new VertexBuffer(Game1.GetDevice(), num_bytes, BufferUsage.None);
                        int lvi = 0;
                        int size = m_TreeGrid[lx].treeList.Count;
                        // The array has 6n entries; the first tree writes 5 and each later tree 6,
                        // so 6n - 1 are filled and the draw reads the first 6n - 2.
                        VERT_TREE_GRIDLOD[] vbb = new VERT_TREE_GRIDLOD[m_TreeGrid[lx].gridLODPrimCount + 4];
                        for (int num_trees = 0; num_trees < size; num_trees++)
                        {
                            TreeInstanceStruct instance = (TreeInstanceStruct)m_TreeGrid[lx].treeList[num_trees];
                            Vector3 vbillscale = instance.tree.billBoardScale;

                            Vector3 vcoord;
                            // Repeating the first corner makes zero-area triangles that bridge
                            // from the previous tree's last corner to this tree.
                            if (num_trees > 0)
                            {
                                vcoord = coords[0];
                                vcoord.X *= vbillscale.X;
                                vcoord.Y *= vbillscale.Y;
                                vcoord.Y += vbillscale.Z;
                                vbb[lvi].Position = vcoord;
                                vbb[lvi].Origin = instance.position;
                                // U and V match the single-tree quad: left corners at (slot + 1) *
                                // 0.25, right corners at slot * 0.25, V 1 at the bottom.
                                vbb[lvi].TexU = (instance.tree.lodTextureOffset + 1) * LOD_TEXTURE_SCALE;
                                vbb[lvi++].TexV = 1;
                            }



                            vcoord = coords[0];
                            vcoord.X *= vbillscale.X;
                            vcoord.Y *= vbillscale.Y;
                            vcoord.Y += vbillscale.Z;
                            vbb[lvi].Position = vcoord;
                            vbb[lvi].Origin = instance.position;
                            vbb[lvi].TexU = (instance.tree.lodTextureOffset + 1) * LOD_TEXTURE_SCALE;
                            vbb[lvi++].TexV = 1;
                            
                            vcoord = coords[1];
                            vcoord.X *= vbillscale.X;
                            vcoord.Y *= vbillscale.Y;
                            vcoord.Y += vbillscale.Z;
                            vbb[lvi].Position = vcoord;
                            vbb[lvi].Origin = instance.position;
                            vbb[lvi].TexU = (instance.tree.lodTextureOffset) * LOD_TEXTURE_SCALE;
                            vbb[lvi++].TexV = 1;

                            vcoord = coords[2];
                            vcoord.X *= vbillscale.X;
                            vcoord.Y *= vbillscale.Y;
                            vcoord.Y += vbillscale.Z;
                            vbb[lvi].Position = vcoord;
                            vbb[lvi].Origin = instance.position;
                            vbb[lvi].TexU = (instance.tree.lodTextureOffset + 1) * LOD_TEXTURE_SCALE;
                            vbb[lvi++].TexV = 0;

                            vcoord = coords[3];
                            vcoord.X *= vbillscale.X;
                            vcoord.Y *= vbillscale.Y;
                            vcoord.Y += vbillscale.Z;
                            vbb[lvi].Position = vcoord;
                            vbb[lvi].Origin = instance.position;
                            vbb[lvi].TexU = (instance.tree.lodTextureOffset) * LOD_TEXTURE_SCALE;
                            vbb[lvi++].TexV = 0;

                            // The last corner is written twice to close this tree's part of the
                            // strip.
                            vcoord = coords[3];
                            vcoord.X *= vbillscale.X;
                            vcoord.Y *= vbillscale.Y;
                            vcoord.Y += vbillscale.Z;
                            vbb[lvi].Position = vcoord;
                            vbb[lvi].Origin = instance.position;
                            vbb[lvi].TexU = (instance.tree.lodTextureOffset) * LOD_TEXTURE_SCALE;
                            vbb[lvi++].TexV = 0;
                        }
                        m_TreeGrid[lx].gridLODVertBuff.SetData<VERT_TREE_GRIDLOD>(vbb);
                    }

                }
            }
        }

        /// <summary>
        /// Unit quad corners in the order bottom-left, bottom-right, top-left, top-right; as a
        /// triangle strip they make triangles 0-1-2 and 1-2-3, with width -0.5 to 0.5 around the
        /// base and height 0 to 1.
        /// </summary>
        static private Vector3[] coords = new Vector3[]
        {
            new Vector3(-0.5f, 0, 0),
            new Vector3( 0.5f, 0, 0),
            new Vector3(-0.5f, 1, 0),
            new Vector3( 0.5f, 1, 0)
        };
        /// <summary>
        /// MakeLodsOfTree keeps only V from these; U is replaced with the type's atlas range.
        /// </summary>
        static private Vector2[] uvs = new Vector2[]
        {   
            new Vector2(0.125f , 1), // bottom left
            new Vector2(0,  1), // bottom right
            new Vector2(0.125f , 0), // top left
            new Vector2(0, 0)  // top right
        };
        /// <summary>
        /// Codes written to Intersect's material argument for hits on the leaves and tree meshes.
        /// </summary>
        public static int MATERIAL_LEAVES = 1;
        public static int MATERIAL_TREE = 2;

        /// <summary>
        /// Re-renders every type at the given yaw into its existing atlas slot, so MakeLodsOfTree
        /// must already have given each type a slot. For each type it reads and writes the whole
        /// 2048 by 512 atlas through the shared arrays, and the random alpha values are drawn again
        /// every time.
        /// </summary>
        public void UpdateTreeLODTexture(float yaw)
        {
            foreach (TreeTypeStruct t in m_TreeType)
            {
                // need to render to texture
                BoundingSphere sph = new BoundingSphere();
                // Frames the last mesh's sphere, as MakeLodsOfTree does.
                foreach (ModelMesh mesh in t.model.Meshes)
                {
                    sph = mesh.BoundingSphere;
                }

                Vector3 a = sph.Center;
                Vector3 b = sph.Center;
                b.X = 0;
                a.X = 0;
                a.Z = (sph.Radius) * 1.1f;
                m_LODView = Matrix.CreateLookAt(a, b, Vector3.Up);
                // Width is two radii while height is radius * lodScale.Y, so here the view is
                // square only when lodScale.Y is 2.
                m_LODProjection = Matrix.CreateOrthographic(sph.Radius * 2.0f, sph.Radius * t.lodScale.Y, 1.0f, 80000.0f);
                m_LODViewProjection = m_LODView  * m_LODProjection;
                Game1.GetDevice().RenderState.CullMode = CullMode.None;

                Game1.GetDevice().RenderState.CullMode = CullMode.None;

                Vector3 l_rotation = t.rotation;
                Vector3 l_scale = t.scaling;
                Vector3 l_eyePos = new Vector3(0.0f, 0.0f, 0.0f);
                Vector4 l_ambientLight = new Vector4(0.5f, 0.5f, 0.6f, 1.0f);
                Vector4 l_diffuseLight = new Vector4(0.9f, 0.9f, 0.9f, 1.0f);
                Vector4 l_ambientDisplacement = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
                Vector4 l_lightDir = new Vector4(20000, 40000, 0.0f, 1.0f);
                l_lightDir.Normalize();
                m_EffectParams.m_vecLightDir.SetValue(l_lightDir);
                m_EffectParams.m_vecAmbientLight.SetValue(l_ambientLight);
                m_EffectParams.m_vecDiffuseLight.SetValue(l_diffuseLight);
                m_EffectParams.m_uvDisplacement.SetValue(l_ambientDisplacement);

                Matrix[] tranform = new Matrix[t.model.Bones.Count];
                t.model.CopyAbsoluteBoneTransformsTo(tranform);

                float radians = yaw;
                // Turning the tree by yaw about Y gives its image from that angle.
                Matrix l_rotation11 = Matrix.CreateFromYawPitchRoll(radians, 0.0f, 0.0f);
                
                Matrix l_translation = Matrix.CreateTranslation(t.lodOffset);
                DepthStencilBuffer mainDepth = Game1.GetDevice().DepthStencilBuffer;
            
                Game1.GetDevice().SetRenderTarget(0, m_LODRenderTexture);
                Game1.GetDevice().DepthStencilBuffer = m_LODRenderDepth;
                Game1.GetDevice().Clear(ClearOptions.DepthBuffer | ClearOptions.Target, new Color(0, 0, 0, 0), 1.0f, 0);

                int count = 0;
                // No mesh is skipped here, so tree and leaves meshes are drawn too and their
                // effects also take textures in turn; the type needs a texture for each effect of
                // every mesh.
                foreach (ModelMesh mesh in t.model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        if (effect != null)
                        {
                            Game1.GetEffect().CurrentTechnique = m_EffectParams.m_T_Tree01NoLight;
                            m_EffectParams.m_matViewProj.SetValue(m_LODViewProjection);
                            Matrix l_worldMatrix = tranform[mesh.ParentBone.Index] *  l_rotation11 * l_translation;
                            m_EffectParams.m_matWorld.SetValue(l_worldMatrix);
                            l_worldMatrix.Translation = Vector3.Zero;
                            m_EffectParams.m_matRotation.SetValue(l_worldMatrix);
                            l_lightDir = Vector4.Transform(new Vector4(20000, 40000, 0.0f, 1.0f), l_worldMatrix);
                            l_lightDir.Normalize();
                            m_EffectParams.m_vecLightDir.SetValue(l_lightDir);


                            m_EffectParams.m_vecOrigin.SetValue(l_eyePos);
                            m_EffectParams.m_ColorMap1.SetValue(t.textures[count++]);
                            Game1.GetEffect().CommitChanges();
                        }
                    }
                    mesh.Draw();
                }

                Game1.GetDevice().SetRenderTarget(0, null);
                Game1.GetDevice().DepthStencilBuffer = mainDepth;


                // The render goes into m_LODSource and the current atlas into m_LODSurface, so the
                // other slots are written back unchanged.
                m_LODRenderTexture.GetTexture().GetData<uint>(m_LODSource);
                m_LODTexture.GetData<uint>(m_LODSurface);
                for (int x = 0; x < LOD_TEXTURE_HEIGHT; x++)
                {
                    for (int y = 0; y < LOD_TEXTURE_HEIGHT; y++)
                    {
                        int pos = x + y * LOD_TEXTURE_HEIGHT;
                        // The same slot layout as MakeLodsOfTree, using the stored slot number.
                        int sp = x + (int)t.lodTextureOffset * LOD_TEXTURE_HEIGHT + (y * LOD_TEXTURE_WIDTH);

                        uint alpha = m_LODSource[pos];
                        m_LODSurface[sp] = (alpha & 0x00FFFFFF);
                        if (m_LODSurface[sp] > 0)
                        {
                            uint color = (uint)m_Rand.Next(128, 255);
                            m_LODSurface[sp] |= (color << 24);
                        }
                    }
                }
                m_LODTexture.SetData<uint>(m_LODSurface);
        
            }
        }
    }
}
