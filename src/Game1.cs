/*
 * Holds the game's shared rendering, audio, storage and threading state, mostly in static fields,
 * and hands it to other engine code through static getters. Initialize sets the frame timing, the
 * three data-queue slots, the statistics counters and four unlock flags before base.Initialize
 * runs the components. The worker methods run on their own threads: one builds the terrain once,
 * one updates terrain and trees while flags allow, one only counts loop passes. Unlock progress is
 * kept as four "true"/"false" lines in a storage container named "KGB", read as soon as the player
 * picks a storage device through the Guide.
 */
#region Using Statements
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using fenvoTo.engine.input;
using fenvoTo.engine.render;
using fenvoTo.engine.level;

#endregion

namespace fenvoTo
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Build-time switches and texture sizes in pixels; the render and terrain targets share
        /// the 1024x576 size, a 16:9 ratio.
        /// </summary>
        public const Boolean ENABLE_VERTICAL_RETRACE = true;
        public const int RENDER_TEX_WIDTH = 1024;
        public const int RENDER_TEX_HEIGHT = 576;
        public const int TERRAIN_TEX_WIDTH = 1024;
        public const int TERRAIN_TEX_HEIGHT = 576;
        public const int SHADOW_TEX_VIEWPORT = 1024;
        public const int SHADOW_TEX_SIZE = 1600;
        public const int REFLECT_TEX_SIZE = 256;
        public const int BLOOM_TEX_SIZE = 256;
        /// <summary>
        /// Number of DataQueue slots; the three codes after it are the values held in each slot's
        /// status field, and Initialize starts every slot at DATA_QUEUE_EMPTY.
        /// </summary>
        public const int MAX_DATA_QUEUE = 3;
        public const int DATA_QUEUE_EMPTY = 0;
        public const int DATA_QUEUE_FULL = 1;
        public const int DATA_QUEUE_UPDATING = 2;
        public const Int32 TUTORIAL_READY = 0;
        public const Int32 TUTORIAL_DRAW = 1;
        public const Int32 TUTORIAL_DONE = 2;
        /// <summary>
        /// Not a constant: Initialize copies it into IsFixedTimeStep, and with false XNA calls
        /// Update and Draw once per loop pass instead of at a fixed interval.
        /// </summary>
        public Boolean IS_FIXED_TIME_STEP = false;
        public const Boolean DRAW_MODE = false;
        public const Boolean DRAW_TREE = true;
        public const Boolean DRAW_GRASS = true;
        public const Boolean DRAW_WATER = true;
        public const Boolean DRAW_TERRIAN_REFLECTION = true;
        
        public const Boolean DRAW_STATS = false;
		public const Boolean DRAW_SHADOW = true;

        public const Boolean DEBUG_FRUSTUM = false;

        /// <summary>
        /// Static so the static getters below can return them without a Game1 instance.
        /// </summary>
        private static Effect effect = null;
        private static GraphicsDeviceManager graphics = null;
        private static RenderTarget2D diffusTargetTex = null;
        private static RenderTarget2D normalTargetTex = null;
        private static RenderTarget2D tangntTargetTex = null;
        private static RenderTarget2D terrainTarget0 = null;
        private static RenderTarget2D terrainTarget1 = null;
        private static RenderTarget2D mainRenderTarget = null;
        private static RenderTarget2D terrainTargetX = null;
        private static RenderTarget2D terrainTargetY = null;
        private static RenderTarget2D terrainTargetZ = null;
        private static RenderTarget2D terrainTargetD = null;
        private static RenderTarget2D depthTargetTex = null;
        private static RenderTarget2D shadowTargetTex = null;
        private static RenderTarget2D renderFrustum = null;
        private static DepthStencilBuffer renderFrustumDepth = null;
        private static RenderTarget2D shadowTex = null;
        private static RenderTarget2D shadowTex1 = null;
        private static DepthStencilBuffer shadowDepth = null;
        private static RenderTarget2D reflectTex = null;
        private static RenderTarget2D depthReflectTex = null;
        private static DepthStencilBuffer reflectDepth = null;
        private static RenderTarget2D refractTex = null;
        private static DepthStencilBuffer refractDepth = null;
        private static DepthStencilBuffer combineDepth = null;
        private static DepthStencilBuffer HDRDepth = null;
        /// <summary>
        /// Holds the depth-stencil buffer the device has right after base.Initialize, captured
        /// before any render target is bound.
        /// </summary>
        private static DepthStencilBuffer m_OldDepthBuffer = null;
        private static Texture2D m_Loading00 = null;
        private static Texture2D m_StartScreen = null;
        private static Texture2D m_OptionsScreen = null;

        private static Texture2D m_AmmoPosTex = null;
        private static Texture2D m_ExpPosTex = null;
        private static Texture2D m_MapsPosTex = null;
        private static Texture2D m_PilotPosTex = null;
        private static Texture2D m_MenuBackTex = null;
        private static Texture2D m_MapTex = null;
        private static Texture2D m_MapMarkerTex = null;
        private static Texture2D m_MapMarkerTex0 = null;
        private static Texture2D windTex = null;
        private static Texture2D heightMap = null;
        private static Texture2D depthTex = null;
        private static Texture2D normlMap = null;
        private static Texture2D m_TerrianMap = null;
        private static Texture2D m_TerrianMap1 = null;
        private static Texture2D m_FragCount556 = null;
        private static Texture2D m_FragCountRPG = null;
        private static Texture2D m_ReticleTex = null;
        private static Texture2D m_ReticleTexRPG = null;
        private static Texture2D m_ReticleTexHit = null;
        private static Texture2D m_HitIndicatorTex = null;
        private static Texture2D m_GrenadeHitTex = null;
        private Matrix worldViewProjection;
        private Matrix viewProjection;
        private static Viewport PIPViewport;
        private static SpriteFont Font1;
        private static Vector2 FontPos;
        private static SpriteBatch spriteBatch;
        /// <summary>
        /// Engine objects are created along with the game instance and are public, so other code
        /// reaches them through the game object.
        /// </summary>
        public fenvoTo.engine.input.input Input = new fenvoTo.engine.input.input();
        public fenvoTo.engine.render.skybox SkyBox = new fenvoTo.engine.render.skybox();
        public fenvoTo.engine.render.water Water = new fenvoTo.engine.render.water();
        public fenvoTo.engine.render.grass Grass = new fenvoTo.engine.render.grass();
        public fenvoTo.engine.render.tree Tree = new fenvoTo.engine.render.tree();
        public fenvoTo.engine.render.particles Particles = new fenvoTo.engine.render.particles();
        public fenvoTo.engine.level.farmers Farmers = new fenvoTo.engine.level.farmers();
        public fenvoTo.engine.render.helicopter Huey = new fenvoTo.engine.render.helicopter();
        public fenvoTo.engine.render.canplants CanPlants = new fenvoTo.engine.render.canplants();
        public fenvoTo.engine.render.rocks Racks = new fenvoTo.engine.render.rocks();
        public fenvoTo.engine.level.sheds Shed = new fenvoTo.engine.level.sheds();
        public fenvoTo.engine.level.landmines LandMines = new fenvoTo.engine.level.landmines();
        public fenvoTo.engine.level.mgnest MGNest = new fenvoTo.engine.level.mgnest();
        public fenvoTo.engine.level.cabins Cabins = new fenvoTo.engine.level.cabins();

        public Boolean m_InMenu = true;

        /// <summary>
        /// Read-only view of m_InMenu, which starts true.
        /// </summary>
        public Boolean InMenu
        {
            get { return m_InMenu; }
        }

        public Matrix GetView()
        {
            return m_View;
        }

        public Matrix GetProj()
        {
            return m_Projection;
        }

        /// <summary>
        /// graphics is assigned in the constructor, so this needs a Game1 to exist first.
        /// </summary>
        public static GraphicsDevice GetDevice()
        {
            return graphics.GraphicsDevice;
        }

        public static Effect GetEffect()
        {
            return effect;
        }

        public static Game1.EffectParametersStruct GetEffectParams()
        {
            return effectParams;
        }

        public static RenderTarget2D GetReflectTexure()
        {
            return reflectTex;
        }

        public static RenderTarget2D GetRefractTexure()
        {
            return refractTex;
        }

        public static Texture2D GetWindTexure()
        {
            return windTex;
        }

        public static Texture2D GetTerrianMap()
        {
            return m_TerrianMap;
        }

        public static Texture2D GetTerrianMap1()
        {
            return m_TerrianMap1;
        }

        public static Texture2D GetNormalMap()
        {
            return normlMap;
        }

        /// <summary>
        /// Returns shadowTex's current contents through GetTexture, so shadowTex must already have
        /// been created.
        /// </summary>
        public static Texture2D GetShadowMap()
        {
            return shadowTex.GetTexture();
        }

        /// <summary>
        /// Goes through Program.GetGame() to the terrain's own height map, not the heightMap field.
        /// </summary>
        public static Texture2D GetHeightMap()
        {
            return Program.GetGame().Terrian.GetHeightMap();
        }

        public static frustum GetFrustum()
        {
            return m_Frustum;
        }

        /// <summary>
        /// Starts as an empty GameTime set in Initialize.
        /// </summary>
        public static GameTime GetGameTime()
        {
            return m_GameTimeSave;
        }
        
        private Matrix m_World = Matrix.Identity;
        private Matrix m_View = Matrix.Identity;
        private Matrix m_Projection = Matrix.Identity;
        private Matrix m_TextureProj = Matrix.Identity;
        private Matrix m_Reflection = Matrix.Identity;
        private float m_FOV;
        public static Boolean m_UpdateStarted;
        /// <summary>
        /// Time value passed to Terrian.Update and Tree.Update on every pass of the terrain thread.
        /// </summary>
        public static float m_GameTime;
        public static GameTime m_GameTimeSave;
        /// <summary>
        /// Volatile so the terrain thread reads the current value on each pass instead of a cached
        /// one; that thread only updates while it is true.
        /// </summary>
        public static volatile Boolean m_MutexIsSet;
        /// <summary>
        /// Update-side and render-side indices into m_DataQueue; Initialize sets both to 0.
        /// </summary>
        public static int m_DataQueueUpdate;
        public static int m_DataQueueRender;
        public static DataQueue[] m_DataQueue = null;
        public fenvoTo.engine.render.terrian Terrian = new fenvoTo.engine.render.terrian();
        /// <summary>
        /// Set only after Terrian.Initialize returns, so TerrianTreeThread never updates terrain
        /// that is still being built.
        /// </summary>
        public volatile Boolean TerrianInitalized;
        private Vector4 m_Ambient = new Vector4(0f, 0f, 0f, 1);
        private Vector3 m_Pos;
        public static float m_AspectRatio = 0;
        private Vector2 m_DepthTexOffset;
        private Vector4 m_LightPos;
        private Vector4 m_LightDir;
        private Vector4 m_Diffuse = new Vector4(2f, 2f, 2f, 1);
        /// <summary>
        /// Fixed seed 1, so the random sequence is the same on every run.
        /// </summary>
        private System.Random rand = new System.Random(1);
        private Vector4 m_AmbientDisplacement = new Vector4(0f, 0f, 0f, 0f);
        VertexDeclaration postVertexDeclaration;
        VERT_POS_NORM_COLOR_TEX1[] postVertices;
        VertexBuffer postVertBuff = null;
        VertexBuffer postVertBuffHit = null;
        public static AudioEngine m_AmbientEngine;
        public static SoundBank m_AmbientSoundBank;
        public static WaveBank m_AmbientWaveBank;
        public static WaveBank m_MusicWaveBank;
        private AudioCategory m_WoodsCategory;
        private AudioCategory m_WaterCategory;
        private Cue m_WoodsCue;
        private Cue m_WaterCue;
        /// <summary>
        /// Statistics counters; the *Count fields are incremented per pass, for example
        /// m_terrianUpdateCount by the terrain thread and m_utility1UpdateCount by Utility1Thread.
        /// </summary>
        private float m_fpsRender = 0;
        private float m_fpsUpdate = 0;
        private float m_terrainUpdate = 0;
        private float m_fpsRenderCount = 0;
        private float m_fpsUpdateCount = 0;
        private float m_terrianUpdateCount = 0;
        private float m_utility0Update = 0;
        private float m_utility0UpdateCount = 0;
        private float m_utility1Update = 0;
        private float m_utility1UpdateCount = 0;
        private float m_numRenderMiss = 0;
        private float m_numRenderMissCount = 0;
        private float m_secoundsCount = 0;
        /// <summary>
        /// Null until the storage-device selector returns a device; SaveUnlock and ReadUnlock
        /// return early while it is null.
        /// </summary>
        public static StorageDevice m_StorageDevice = null;
        public static IAsyncResult m_iarDevice = null;

        public Game1()
            : base()
        {
            // The device manager must be created in the constructor for XNA to create the device;
            // GamerServicesComponent is what makes the Guide calls below usable.
            graphics = new GraphicsDeviceManager(this);

            Content.RootDirectory = "Content";

            Components.Add(new GamerServicesComponent(this));
            Components.Add(new GfxComponent(this, graphics));
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Applies the flag to the game returned by Program.GetGame().
            Program.GetGame().IsFixedTimeStep = IS_FIXED_TIME_STEP;

            // 45 degrees is about 0.785 radians.
            m_FOV = MathHelper.ToRadians(45.0f);

            m_GameTime = 0;
            m_GameTimeSave = new GameTime();

            m_UpdateStarted = false;

            m_DataQueueUpdate = 0;
            m_DataQueueRender = 0;

            // Three slots, each created fresh and marked empty.
            m_DataQueue = new DataQueue[MAX_DATA_QUEUE];

            for (int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
            {
                m_DataQueue[i] = new DataQueue();
                m_DataQueue[i].status = Game1.DATA_QUEUE_EMPTY;
            }

            m_fpsRender = 0.0f;
            m_fpsUpdate = 0.0f;
            m_terrainUpdate = 0.0f;
            m_fpsRenderCount = 0.0f;
            m_fpsUpdateCount = 0.0f;
            m_terrianUpdateCount = 0.0f;
            m_utility0Update = 0.0f;
            m_utility0UpdateCount = 0.0f;
            m_utility1Update = 0.0f;
            m_utility1UpdateCount = 0.0f;
            m_numRenderMiss = 0.0f;
            m_numRenderMissCount = 0.0f;
            m_secoundsCount = 0.0f;

            m_MutexIsSet = false;

            // Four flags, matching the four lines SaveUnlock writes and ReadUnlock reads.
            m_CurrentUnlocks.Unlocked = new Boolean[4];
            m_CurrentUnlocks.Unlocked[0] = false;
            m_CurrentUnlocks.Unlocked[1] = false;
            m_CurrentUnlocks.Unlocked[2] = false;
            m_CurrentUnlocks.Unlocked[3] = false;

            // Initializes the added components and loads content, so the device and targets exist
            // for the lines after it.
            base.Initialize();

            m_OldDepthBuffer = graphics.GraphicsDevice.DepthStencilBuffer;

            // Binding and then clearing target 0 leaves the device drawing to the back buffer when
            // Initialize returns.
            graphics.GraphicsDevice.SetRenderTarget(0, mainRenderTarget);
            graphics.GraphicsDevice.SetRenderTarget(0, null);
        }

        /// <summary>
        /// Counts loop passes until m_GameExit is set; Sleep(0) gives up the rest of the time slice
        /// to other ready threads on each pass.
        /// </summary>
        public void Utility1Thread()
        {
            while (m_GameExit == false)
            {
                m_utility1UpdateCount++;

                Thread.Sleep(0);
            }
        }

        public void TerrianInitThread()
        {
            // Pins the calling thread to hardware thread 4.
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });

            // Builds terrain around the origin; the flag on the next line is what releases
            // TerrianTreeThread.
            Terrian.Initialize(new Vector3(0, 0, 0));
            this.TerrianInitalized = true;
            
            Thread.Sleep(1);
        }

        /// <summary>
        /// Runs until exit or until the Guide is active, and then returns. While TerrianInitalized
        /// or m_MutexIsSet is false, the loop spins without sleeping.
        /// </summary>
        public void TerrianTreeThread()
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });

            while (m_GameExit == false && m_GuideActive == false)
            {
                if (this.TerrianInitalized)
                {
                    if (m_MutexIsSet)
                    {
                        this.m_terrianUpdateCount++;

                        // Terrain is updated before trees on each pass, both with the same
                        // m_GameTime value.
                        Terrian.Update(m_GameTime);

                        Tree.Update(m_GameTime);

                        Thread.Sleep(0);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the Guide's device selector without blocking; the message string goes in as the
        /// async state object, and StorageDeviceSlect runs when the player chooses.
        /// </summary>
        public static void SetStorageDevice(PlayerIndex pIndex)
        {
            String message = "GetDevice for Player " + pIndex.ToString();

            m_iarDevice = Guide.BeginShowStorageDeviceSelector(StorageDeviceSlect, message);
        }

        private static void StorageDeviceSlect(IAsyncResult result)
        {
            // Stores the chosen device and then loads the saved unlocks straight into
            // m_CurrentUnlocks.
            m_StorageDevice = Guide.EndShowStorageDeviceSelector(result);

            ReadUnlock(ref m_CurrentUnlocks);
        }

        /// <summary>
        /// Writes one line per flag into KGBUnLocks.txt, replacing the file; Unlocked needs at
        /// least four entries. Flags {true, false, false, true} give the lines true, false, false,
        /// true.
        /// </summary>
        public static void SaveUnlock(ref KGBUnLock kgbUnlock)
        {
            if (m_StorageDevice == null)
                return;

            // The same container name and file name as ReadUnlock, so both reach the same file.
            StorageContainer Container = m_StorageDevice.OpenContainer("KGB");
            StreamWriter Out = null;
            try
            {
                Out = new StreamWriter(Container.Path + "\\KGBUnLocks.txt");

                int i;

                for (i = 0; i < 4; i++)
                {
                    if (kgbUnlock.Unlocked[i])
                    {
                        Out.WriteLine("true");
                    }
                    else
                    {
                        Out.WriteLine("false");
                    }
                }
            }
            finally
            {
                // The writer is closed before the container is disposed, so the data is flushed
                // while the container is still open, also when writing throws.
                if (Out != null)
                {
                    Out.Close();
                }
                Container.Dispose();
            }
        }

        /// <summary>
        /// Fills four flags from KGBUnLocks.txt; if the file cannot be opened, all four are set to
        /// false and the container is closed.
        /// </summary>
        public static void ReadUnlock(ref KGBUnLock kgbUnlock)
        {
            if (m_StorageDevice == null)
                return;

            StorageContainer Container = m_StorageDevice.OpenContainer("KGB");

            StreamReader fin;
            
            try
            {
                fin = new StreamReader(Container.Path + "\\KGBUnLocks.txt");
            }
            catch (Exception)
            {
                for (int i = 0; i < 4; i++)
                {
                    kgbUnlock.Unlocked[i] = false;
                }

                Container.Dispose();

                return;
            }

            for (int i = 0; i < 4; i++)
            {
                // At end of file ReadLine returns null, which does not equal "true", so a short
                // file leaves the remaining flags false.
                String value = fin.ReadLine();

                // Only the exact text "true" counts; "True" or " true" read as false.
                if (value == "true")
                {
                    kgbUnlock.Unlocked[i] = true;
                }
                else
                {
                    kgbUnlock.Unlocked[i] = false;
                }
            }

            // The reader is closed before the container is disposed.
            fin.Close();
            Container.Dispose();
        }
    }
}
