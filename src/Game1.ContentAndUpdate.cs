using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using fenvoTo.engine;
using fenvoTo.engine.render;
using fenvoTo.engine.physics;

using fenvoTo;

namespace fenvoTo
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        void InitializeTransform()
        {
            this.m_World = Matrix.Identity;
            this.m_View = Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, 5.0f), Vector3.Zero, Vector3.Up);
            this.m_Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, (float)graphics.GraphicsDevice.Viewport.Width / (float)graphics.GraphicsDevice.Viewport.Height, 1.0f, 100000.0f);
            // Cached product in row-vector order (world, then view, then projection). It is
            // computed only here, so any later change to these three matrices must recompute it.
            worldViewProjection = m_World * m_View * m_Projection;

            // Maps clip space x,y in [-1,1] to texture space [0,1] with y flipped (M22 = -0.5),
            // and z from [-1,1] to [0,1]. The translation is slightly above 0.5, so every
            // projected coordinate is shifted by 0.0003125; a point at clip x = 0 lands at u =
            // 0.5003125 rather than 0.5.
            float half = 0.5003125f;
            this.m_TextureProj.M11 = 0.5f;
            this.m_TextureProj.M12 = 0.0f;
            this.m_TextureProj.M13 = 0.0f;
            this.m_TextureProj.M14 = 0.0f;

            this.m_TextureProj.M21 = 0.0f;
            this.m_TextureProj.M22 = -0.5f;
            this.m_TextureProj.M23 = 0.0f;
            this.m_TextureProj.M24 = 0.0f;

            this.m_TextureProj.M31 = 0.0f;
            this.m_TextureProj.M32 = 0.0f;
            this.m_TextureProj.M33 = 0.5f;
            this.m_TextureProj.M34 = 0.0f;

            this.m_TextureProj.M41 = half;
            this.m_TextureProj.M42 = half;
            this.m_TextureProj.M43 = half;
            this.m_TextureProj.M44 = 1.0f;

            // Mirror matrix about the y = 0 plane: negating y turns (x, y, z) into (x, -y, z), so
            // the reflection pass renders the scene upside down below that plane.
            this.m_Reflection.M11 = 1.0f;
            this.m_Reflection.M12 = 0.0f;
            this.m_Reflection.M13 = 0.0f;
            this.m_Reflection.M14 = 0.0f;

            this.m_Reflection.M21 = 0.0f;
            this.m_Reflection.M22 = -1.0f;
            this.m_Reflection.M23 = 0.0f;
            this.m_Reflection.M24 = 0.0f;

            this.m_Reflection.M31 = 0.0f;
            this.m_Reflection.M32 = 0.0f;
            this.m_Reflection.M33 = 1.0f;
            this.m_Reflection.M34 = 0.0f;

            this.m_Reflection.M41 = 0.0f;
            this.m_Reflection.M42 = 0.0f;
            this.m_Reflection.M43 = 0.0f;
            this.m_Reflection.M44 = 1.0f;

            // Picture-in-picture viewport, 510 by 480, anchored 100 pixels in from the
            // bottom-right corner. On a 1280 by 720 backbuffer X = 1280 - 510 - 100 = 670 and Y =
            // 720 - 480 - 100 = 140. A backbuffer narrower than 610 or shorter than 580 gives a
            // negative origin.
            PIPViewport = base.GraphicsDevice.Viewport;
            PIPViewport.Height = 480;
            PIPViewport.Width = 510;
            PIPViewport.X = (base.GraphicsDevice.Viewport.Width - PIPViewport.Width) - 100;
            PIPViewport.Y = (base.GraphicsDevice.Viewport.Height - PIPViewport.Height) - 100;
        }

        /// <summary>
        /// Must run after InitializeTransform and after the device exists, because the vertex
        /// buffers are created on GetDevice().
        /// </summary>
        void InitializeEffect()
        {
            effect = Content.Load<Effect>("shader\\shaders");
            effectParams.InitEffectParams(effect);

            this.postVertexDeclaration = new VertexDeclaration(graphics.GraphicsDevice, VERT_POS_NORM_COLOR_TEX1.VertexElements);

            // Full-screen quad in clip space, in triangle-strip order (tl, tr, bl, br), with
            // texture v running downward so that v = 0 is the top of the screen.
            Vector3 tl = new Vector3(-1.0f, 1.0f, 0.0f);
            Vector3 tr = new Vector3(1.0f, 1.0f, 0.0f);
            Vector3 bl = new Vector3(-1.0f, -1.0f, 0.0f);
            Vector3 br = new Vector3(1.0f, -1.0f, 0.0f);
            Vector3 normal = new Vector3(0.0f, 1.0f, 0.0f);

            Color c = new Color(255, 255, 255, 255);
            this.postVertices = new VERT_POS_NORM_COLOR_TEX1[4];
            this.postVertices[0] = new VERT_POS_NORM_COLOR_TEX1(tl, normal, c, 0.0f, 0.0f);
            this.postVertices[1] = new VERT_POS_NORM_COLOR_TEX1(tr, normal, c, 1.0f, 0.0f);
            this.postVertices[2] = new VERT_POS_NORM_COLOR_TEX1(bl, normal, c, 0.0f, 1.0f);
            this.postVertices[3] = new VERT_POS_NORM_COLOR_TEX1(br, normal, c, 1.0f, 1.0f);

            this.postVertBuff = new VertexBuffer(GetDevice(), postVertices.Length * VERT_POS_NORM_COLOR_TEX1.SizeInBytes, BufferUsage.None);
            this.postVertBuff.SetData<VERT_POS_NORM_COLOR_TEX1>(postVertices);

            // The same vertex array is reused for a smaller quad in the upper middle of the
            // screen, x in [-0.25, 0.25] and y in [0.40, 0.50]. This is safe only because SetData
            // has already copied the full-screen positions into postVertBuff; reordering these two
            // steps would put the small quad in both buffers.
            tl = new Vector3(-0.25f, 0.50f, 0.0f);
            tr = new Vector3(0.25f, 0.50f, 0.0f);
            bl = new Vector3(-0.25f, 0.40f, 0.0f);
            br = new Vector3(0.25f, 0.40f, 0.0f);

            this.postVertices[0].Position = tl;
            this.postVertices[1].Position = tr;
            this.postVertices[2].Position = bl;
            this.postVertices[3].Position = br;

            this.postVertBuffHit = new VertexBuffer(GetDevice(), postVertices.Length * VERT_POS_NORM_COLOR_TEX1.SizeInBytes, BufferUsage.None);
            this.postVertBuffHit.SetData<VERT_POS_NORM_COLOR_TEX1>(postVertices);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            Font1 = Content.Load<SpriteFont>("SpriteFont1");
            // Text origin is one third of the way across and about 64% of the way down; on 1280 by
            // 720 that is (426, 460.4). The integer division truncates x before it is converted to
            // float.
            FontPos = new Vector2((float)(graphics.GraphicsDevice.Viewport.Width / 3), (float)graphics.GraphicsDevice.Viewport.Height / 1.564f);

            InitializeTransform();
            InitializeEffect();
            InitializeCube();

            // Blend state is set up here but alpha blending stays off; later draws that set
            // AlphaBlendEnable pick up SourceAlpha / InverseSourceAlpha with Add. Alpha testing,
            // when enabled, keeps only pixels with alpha above 128.
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
            graphics.GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
            graphics.GraphicsDevice.RenderState.ReferenceAlpha = 128;
            graphics.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = true;
            graphics.GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
            graphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            graphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            // Linear min, mag and mip filtering on the first three samplers.
            graphics.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[0].MipFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[1].MagFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[1].MipFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[1].MinFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[2].MagFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[2].MipFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[2].MinFilter = TextureFilter.Linear;

            graphics.ApplyChanges();

            depthTex = Content.Load<Texture2D>("textures\\depth");
            windTex = Content.Load<Texture2D>("environment\\wind");
            heightMap = Content.Load<Texture2D>("terrian\\hbase");

            // Overwrites the depthTex loaded a few lines earlier, so only "skybox\\depth01"
            // remains in use.
            depthTex = Content.Load<Texture2D>("skybox\\depth01");

            m_FragCount556 = Content.Load<Texture2D>("textures\\fragcount556");
            m_FragCountRPG = Content.Load<Texture2D>("textures\\fragcountrpg");
            m_ReticleTex = Content.Load<Texture2D>("textures\\reticle");
            m_ReticleTexRPG = Content.Load<Texture2D>("textures\\reticleRPG");
            m_ReticleTexHit = Content.Load<Texture2D>("textures\\reticleHit");
            m_HitIndicatorTex = Content.Load<Texture2D>("textures\\hit");
            m_GrenadeHitTex = Content.Load<Texture2D>("textures\\grenadeHit");
            m_MenuBackTex = Content.Load<Texture2D>("textures\\menubr");
            m_MapTex = Content.Load<Texture2D>("terrian\\terrianMap2");
            m_MapMarkerTex = Content.Load<Texture2D>("textures\\mapmarker");
            m_MapMarkerTex0 = Content.Load<Texture2D>("textures\\canMarker");
            m_AmmoPosTex = Content.Load<Texture2D>("textures\\ammomsg");
            m_ExpPosTex = Content.Load<Texture2D>("textures\\expmsg");
            m_MapsPosTex = Content.Load<Texture2D>("textures\\mapsmsg");
            m_PilotPosTex = Content.Load<Texture2D>("textures\\pilotmsg");
            m_Loading00 = Content.Load<Texture2D>("textures\\load00");
            m_StartScreen = Content.Load<Texture2D>("textures\\startscreen");
            m_OptionsScreen = Content.Load<Texture2D>("textures\\controller");

            // Two shadow targets share one depth buffer, which must match SHADOW_TEX_SIZE. One is
            // a single-channel float target and the other a two-channel half-float target.
            shadowTex = new RenderTarget2D(graphics.GraphicsDevice, SHADOW_TEX_SIZE, SHADOW_TEX_SIZE, 1, SurfaceFormat.Single, RenderTargetUsage.PreserveContents);
            shadowTex1 = new RenderTarget2D(graphics.GraphicsDevice, SHADOW_TEX_SIZE, SHADOW_TEX_SIZE, 1, SurfaceFormat.HalfVector2, RenderTargetUsage.PreserveContents);
            shadowDepth = new DepthStencilBuffer(graphics.GraphicsDevice, SHADOW_TEX_SIZE, SHADOW_TEX_SIZE, DepthFormat.Depth24Stencil8);

            // Reflection and refraction run at 256 by 256 and need their own 256 depth buffers,
            // because a depth buffer smaller than the bound target cannot be used.
            reflectTex = new RenderTarget2D(graphics.GraphicsDevice, REFLECT_TEX_SIZE, REFLECT_TEX_SIZE, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            depthReflectTex = new RenderTarget2D(graphics.GraphicsDevice, REFLECT_TEX_SIZE, REFLECT_TEX_SIZE, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            reflectDepth = new DepthStencilBuffer(graphics.GraphicsDevice, REFLECT_TEX_SIZE, REFLECT_TEX_SIZE, DepthFormat.Depth24Stencil8);

            refractTex = new RenderTarget2D(graphics.GraphicsDevice, 256, 256, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            refractDepth = new DepthStencilBuffer(graphics.GraphicsDevice, 256, 256, DepthFormat.Depth24Stencil8);
            // These 1024 by 576 targets share combineDepth, which must keep the same size.
            terrainTargetX = new RenderTarget2D(graphics.GraphicsDevice, TERRAIN_TEX_WIDTH, TERRAIN_TEX_HEIGHT, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            terrainTargetY = new RenderTarget2D(graphics.GraphicsDevice, TERRAIN_TEX_WIDTH, TERRAIN_TEX_HEIGHT, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            mainRenderTarget = new RenderTarget2D(graphics.GraphicsDevice, RENDER_TEX_WIDTH, RENDER_TEX_HEIGHT, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);

            renderFrustum = new RenderTarget2D(graphics.GraphicsDevice, 512, 512, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            renderFrustumDepth = new DepthStencilBuffer(graphics.GraphicsDevice, 512, 512, DepthFormat.Depth24Stencil8);
            combineDepth = new DepthStencilBuffer(graphics.GraphicsDevice, 1024, 576, DepthFormat.Depth24Stencil8);

            // The four HDR targets share HDRDepth at 512 by 256.
            HDRTexture[0] = new RenderTarget2D(graphics.GraphicsDevice, 512, 256, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            HDRTexture[1] = new RenderTarget2D(graphics.GraphicsDevice, 512, 256, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            HDRTexture[2] = new RenderTarget2D(graphics.GraphicsDevice, 512, 256, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            HDRTexture[3] = new RenderTarget2D(graphics.GraphicsDevice, 512, 256, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            HDRDepth = new DepthStencilBuffer(graphics.GraphicsDevice, 512, 256, DepthFormat.Depth24Stencil8);


            // The paths are relative to the working directory and are not loaded through the
            // content manager. The streaming wave bank is opened with offset 0 and packet size 64.
            m_AmbientEngine = new AudioEngine("Content\\audio\\all.xgs");
            m_AmbientSoundBank = new SoundBank(m_AmbientEngine, "Content\\audio\\SoundBank.xsb");
            m_AmbientWaveBank = new WaveBank(m_AmbientEngine, "Content\\audio\\WaveBank.xwb");
            m_MusicWaveBank = new WaveBank(m_AmbientEngine, "Content\\audio\\WaveBankStreaming.xwb", 0, 64);

            m_WoodsCue = m_AmbientSoundBank.GetCue("woods00");
            m_WaterCue = m_AmbientSoundBank.GetCue("water00");
            m_WoodsCategory = m_AmbientEngine.GetCategory("Woods");
            m_WaterCategory = m_AmbientEngine.GetCategory("Water");

            // Menu graph: next[i] is the menu opened by option i and prev[i] is the menu returned
            // to. Each array length must equal numberOptions. Indices point into m_Menus, so 0 to
            // 8 must exist. An entry equal to its own menu index (for example the options and
            // controls menus) keeps the player on that menu while the value is adjusted.
            m_Menus[0].name = "start";
            m_Menus[0].numberOptions = 4;
            m_Menus[0].next = new int[4] { 1, 3, 0, 0 };
            m_Menus[0].prev = new int[4] { 0, 0, 0, 0 };
            m_Menus[0].options = new string[4] { "Single Player", "Options", "Buy Game", "Exit" };

            m_Menus[1].name = "singleplayer";
            m_Menus[1].numberOptions = 3;
            m_Menus[1].next = new int[3] { 1, 2, 4 };
            m_Menus[1].prev = new int[3] { 0, 0, 0 };
            m_Menus[1].options = new string[3] { "Deploy", "Weapons", "Controls" };

            m_Menus[2].name = "weapons";
            m_Menus[2].numberOptions = 4;
            m_Menus[2].next = new int[4] { 1, 1, 1, 1 };
            m_Menus[2].prev = new int[4] { 1, 1, 1, 1 };
            m_Menus[2].options = new string[4] { "Assault With Scope", "Assault", "Support", "RPG" };

            m_Menus[3].name = "options";
            m_Menus[3].numberOptions = 2;
            m_Menus[3].next = new int[2] { 3, 3 };
            m_Menus[3].prev = new int[2] { 0, 0 };
            m_Menus[3].options = new string[2] { "Music Volume", "Brightness" };

            m_Menus[4].name = "controls";
            m_Menus[4].numberOptions = 4;
            m_Menus[4].next = new int[4] { 4, 4, 4, 4 };
            m_Menus[4].prev = new int[4] { 1, 1, 1, 1 };
            m_Menus[4].options = new string[4] { "Invert Y", "Aim Assist", "Sensitivity", "Always Run" };

            m_Menus[5].name = "ingame";
            m_Menus[5].numberOptions = 5;
            m_Menus[5].next = new int[5] { 5, 6, 7, 5, 8 };
            m_Menus[5].prev = new int[5] { 5, 5, 5, 5, 5 };
            m_Menus[5].options = new string[5] { "Resume", "Controls", "Options", "Buy Game", "Quit" };

            m_Menus[6].name = "controls";
            m_Menus[6].numberOptions = 4;
            m_Menus[6].next = new int[4] { 6, 6, 6, 6 };
            m_Menus[6].prev = new int[4] { 5, 5, 5, 5 };
            m_Menus[6].options = new string[4] { "Invert Y", "Aim Assist", "Sensitivity", "Always Run" };

            m_Menus[7].name = "options";
            m_Menus[7].numberOptions = 2;
            m_Menus[7].next = new int[2] { 7, 7 };
            m_Menus[7].prev = new int[2] { 5, 5 };
            m_Menus[7].options = new string[2] { "Music Volume", "Brightness" };

            m_Menus[8].name = "quit";
            m_Menus[8].numberOptions = 2;
            // "Yes" goes back to the start menu (0) and "No" returns to the in-game menu (5).
            m_Menus[8].next = new int[2] { 0, 5 };
            m_Menus[8].prev = new int[2] { 5, 5 };
            m_Menus[8].options = new string[2] { "Yes", "No" };

            m_MenuWeapon.Initialize(engine.render.weapon.TYPE_M4);
            m_MenuWeapon.IsFPS = true;

            m_Pos.X = 0.0f;
            m_Pos.Y = 0.0f;
            m_Pos.Z = 0.0f;

            m_DepthTexOffset = Vector2.Zero;
            // The light direction is the normalised light position, i.e. the direction from the
            // origin toward the light.
            m_LightPos = new Vector4(11200.0f, 15000.0f, 0.0f, 1.0f);
            m_LightDir = m_LightPos;
            m_LightDir.Normalize();

            // Brightness is offset by 0.0625, so a zero brightness still leaves some ambient
            // light.
            m_Ambient = new Vector4(0.5f, 0.5f, 0.55f, 1.0f) * (m_Brightness + 0.0625f);
            m_TerrianMap = Program.GetGame().Content.Load<Texture2D>("terrian\\terrianMap");
            m_TerrianMap1 = Program.GetGame().Content.Load<Texture2D>("terrian\\terrianMap1");

            // The origin is half the map extent on x and z, which centres the height map. The 32.0
            // factor here is separate from TC.GRID_SCALE, so the two must agree for the centre to
            // be correct.
            engine.physics.heightmap.Set(TC.MAP_HEIGHT_SIZE, TC.MAP_HEIGHT_SIZE, TC.GRID_SCALE, new Vector3((TC.MAP_HEIGHT_SIZE * 32.0f) / 2.0f, 0.0f, (TC.MAP_HEIGHT_SIZE * 32.0f) / 2.0f));

            Input.Initialize();
            Farmers.Initialize();
            FPS.Initialize();
            SkyBox.Initialize();
            Water.Initialize();
            Grass.SetGrid(16, 16, 128.0f, 64, 64);

            Particles.Initialize();
            Huey.Initialize();
            CanPlants.Initialize();
            Racks.Initialize();
            Shed.Initialize();
            LandMines.Initialize();
            MGNest.Initialize();
            Cabins.Initialize();
            grenade.Initialize();
            rpg.Initialize();

            // Sets the three button prompts to empty rather than null so they can be drawn before
            // any message is set.
            for (int i = 0; i < MAX_DATA_QUEUE; i++)
            {
                m_ButtonMessage[i] = "";
            }

            Tree.Initialize();
            // Each tree type must be added, textured and LOD-built in this order before
            // MakeGridLodsOfTree, which builds the grid from all added types.
            Tree.Add("wftree1", new Vector3(1.0f, 0.0f, 0.0f), new Vector3(8.0f, 8.0f, 8.0f), new Vector3(0.0f, -5.0f, 0.0f), new Vector3(4.0f, 2.4f, 4.0f), new Vector3(0.0f, -85.0f, 0.0f), new Vector3(1400.0f, 1440.0f, -64.0f), false);
            Tree.AddTexture("wftree1", "btree01");
            Tree.MakeLodsOfTree("wftree1");
            Tree.Add("treeburn00", new Vector3(1.0f, 0.0f, 0.0f), new Vector3(8.0f, 8.0f, 8.0f), new Vector3(0.0f, -5.0f, 0.0f), new Vector3(4.0f, 2.4f, 4.0f), new Vector3(0.0f, -85.0f, 0.0f), new Vector3(1400.0f, 1440.0f, -64.0f), true);
            Tree.AddTexture("treeburn00", "treeburn00");
            Tree.MakeLodsOfTree("treeburn00");
            Tree.MakeGridLodsOfTree();

            // The terrain is built on a worker thread. The flag is cleared before the thread
            // starts, and Update checks it to set init once the thread reports completion.
            TerrianInitalized = false;
            Thread newThread = new Thread(new ThreadStart(TerrianInitThread));
            newThread.Start();
            Thread.Sleep(1);
            graphics.GraphicsDevice.SetRenderTarget(0, terrainTargetX);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        void InitializeCube()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Saved on every frame so that code outside Update can read the latest GameTime.
            m_GameTimeSave = gameTime;
            if (m_GameExit)
            {
                this.Exit();
            }

            if (TerrianInitalized && !init)
            {
                init = true;
            }
            // The whole elapsed time in milliseconds, so a frame longer than one second is not
            // wrapped.
            m_GameTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            Input.Update(m_GameTime);

            // m_GuideActive latches on when the guide opens. It is cleared further down only once
            // the guide has closed, so pause and resume each run once per guide opening.
            if (Guide.IsVisible)
            {
                m_GuideActive = true;
            }

            if (m_GuideActive)
            {
                if (!m_GuideActiveAudioPaused)
                {
                    m_GuideActiveAudioPaused = true;

                    AudioCategory huey = m_AmbientEngine.GetCategory("huey");
                    huey.Pause();
                    AudioCategory combat = m_AmbientEngine.GetCategory("Combat");
                    combat.Pause();
                    AudioCategory roam = m_AmbientEngine.GetCategory("Roam");
                    roam.Pause();
                    AudioCategory inSight = m_AmbientEngine.GetCategory("InSight");
                    inSight.Pause();
                    AudioCategory rpg = m_AmbientEngine.GetCategory("RPG");
                    rpg.Pause();

                    if (m_IntroIsPlaying)
                    {
                        m_Intro.Pause();
                    }

                    if (m_ExitIsPlaying)
                    {
                        m_Exit.Pause();
                    }
                }

                if (!Guide.IsVisible)
                {
                    m_GuideActive = false;
                }

                // Clearing m_UpdateStarted makes the block below start fresh update and tree
                // threads once the guide closes.
                if (!m_GuideActive)
                {
                    m_UpdateStarted = false;
                    m_GuideActiveAudioPaused = false;

                    AudioCategory huey = m_AmbientEngine.GetCategory("huey");
                    huey.Resume();
                    AudioCategory combat = m_AmbientEngine.GetCategory("Combat");
                    combat.Resume();
                    AudioCategory roam = m_AmbientEngine.GetCategory("Roam");
                    roam.Resume();
                    AudioCategory inSight = m_AmbientEngine.GetCategory("InSight");
                    inSight.Resume();
                    AudioCategory rpg = m_AmbientEngine.GetCategory("RPG");
                    rpg.Resume();

                    if (m_IntroIsPlaying)
                    {
                        m_Intro.Resume();
                    }

                    if (m_ExitIsPlaying)
                    {
                        m_Exit.Resume();
                    }
                }
            }

            // Starts two new worker threads whenever the flag is clear: on the first frame and
            // after every guide close. Threads started earlier are not stopped or joined here.
            if (!m_UpdateStarted)
            {
                m_UpdateStarted = true;
                Thread newThread = new Thread(new ThreadStart(UpdateThread));
                newThread.Start();
                Thread.Sleep(1);
                Thread newThread1 = new Thread(new ThreadStart(TerrianTreeThread));
                newThread1.Start();
                Thread.Sleep(1);
            }
            // The XACT engine must be updated every frame, including while the guide is open, for
            // cue pause and resume to take effect.
            m_AmbientEngine.Update();
            base.Update(gameTime);
        }
    }
}
