/*
 * Draws two things for the game: an overhead view of the scene into the offscreen target
 * `renderFrustum`, and the menu screens. `RenderFrustum` copies one render-queue slot under
 * `m_UpdateMutex` and swaps in a fixed high camera aimed at the eye position. It then sets shared
 * effect parameters, draws sky, terrain, trees, grass and world objects, and finally puts the
 * saved view and projection back into the slot. `DrawMenu` picks its content by the current menu's
 * name: the background, then per-menu extras, the option list, and an in-game objectives panel
 * coloured by mission state. It ends by resetting render states. The static fields hold state
 * shared with the rest of the class: music cues, menu selection, tutorial flags and the mutexes
 * that guard the data queue.
 */
using System;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using fenvoTo.engine.render;
using fenvoTo.engine.level;
using fenvoTo.engine.input;
using SkinnedModel;


namespace fenvoTo
{
	public partial class Game1 : Microsoft.Xna.Framework.Game
	{
		static bool extractionTriggerd = false;
		/// <summary>
		/// Renders into `renderFrustum` from an overhead camera. The slot's view and projection are
		/// replaced before the draw calls that receive `rqIndex`, then restored at the end, so the
		/// player's camera in that slot is only changed for the length of this method.
		/// </summary>
		public void RenderFrustum()
		{
			GameTime gameTime = GetGameTime();


			// The slot is read and rewritten while holding `m_UpdateMutex`, so other code taking
			// the same mutex cannot change it in the middle of the copy.
			m_UpdateMutex.WaitOne();
			
			int rqIndex = m_DataQueueRender;
			// The player's view and projection are kept here so they can be written back into the
			// slot after drawing.
			float yaw = m_DataQueue[rqIndex].yaw;
			Vector3 eyePos = m_DataQueue[rqIndex].eyePos;
			Matrix view = m_DataQueue[rqIndex].view;
			Matrix projection = m_DataQueue[rqIndex].projection;


			// Camera at (32768, 90000, 32768) looking down at the eye position. The projection
			// uses a 45° field of view, aspect 1.0, near 1 and far 100000, so a camera 90000 units
			// up stays inside the far plane.
			m_DataQueue[rqIndex].view = Matrix.CreateLookAt( new Vector3( 32768, 90000, 32768 ), eyePos, Vector3.UnitY );
			m_DataQueue[rqIndex].projection = Matrix.CreatePerspectiveFieldOfView( (float)Math.PI / 4, 1.0f, 1, 100000 );

			Vector3 lookAt = m_DataQueue[rqIndex].lookAt;
			Matrix world = m_DataQueue[rqIndex].world;
			// These read back the values just written, so `frustumView` and `frustumProjection`
			// are the overhead camera, not the player's.
			Matrix frustumView = m_DataQueue[rqIndex].view;
			Matrix frustumProjection = m_DataQueue[rqIndex].projection;
			Matrix textureProj = m_DataQueue[rqIndex].textureProj;
			Matrix reflection = m_DataQueue[rqIndex].reflection;
			Matrix lightView = m_DataQueue[rqIndex].lightView;
			Matrix lightProj = m_DataQueue[rqIndex].lightProj;
			Matrix mapMatrix = m_DataQueue[rqIndex].mapMatrix;
			Matrix markerMatrix = m_DataQueue[rqIndex].markerMatrix;
			Plane nearPlane = m_DataQueue[rqIndex].nearPlane;
            float tmpGametime = m_DataQueue[rqIndex].gameTime;


			m_UpdateMutex.ReleaseMutex();
			effectParams.m_vecAmbientLight.SetValue( m_Ambient );
			effectParams.m_vecDiffuseLight.SetValue( m_Diffuse );
			effectParams.m_fIndicatorAlpha.SetValue( 1.0f );
			effectParams.m_fDamageBlend.SetValue( 1.0f );
			effectParams.m_fRand.SetValue( ( float )rand.NextDouble() );
			Vector4 renderEyePos = new Vector4( eyePos, 1.0f );
			effectParams.m_vecEyePos.SetValue( renderEyePos );

			// Packs the near plane as (normal, D) for the shader.
			Vector4 plane = Vector4.Zero;
			plane.X = nearPlane.Normal.X;
			plane.Y = nearPlane.Normal.Y;
			plane.Z = nearPlane.Normal.Z;
			plane.W = nearPlane.D;
			effectParams.m_vecNearPlane.SetValue( plane );

			// Snaps the eye to a 64-unit grid by truncating toward zero. For example, X = 1000
			// gives 1000/64 = 15.625, then 15, then 960; X = -100 gives -1, then -64.
			int qx = ( int )( renderEyePos.X / 64 );
			int qz = ( int )( renderEyePos.Z / 64 );

			Vector3 reflectionPoint = Vector3.Zero;
			reflectionPoint.X = qx * 64;
			reflectionPoint.Z = qz * 64;
			reflectionPoint.Y = 0;

			// The snapped point is doubled. With Z = 1000 it becomes 1920, and with a normal of
			// (0,0,1) the plane's W below is -1920.
			reflectionPoint *= 2.0f;

			Vector4 qplane = Vector4.Zero;
			// Builds a plane with the near-plane normal passing through the doubled snapped point,
			// so W = -dot(normal, point).
			qplane.W = -Vector3.Dot( nearPlane.Normal, reflectionPoint );
			qplane.X = nearPlane.Normal.X;
			qplane.Y = nearPlane.Normal.Y;
			qplane.Z = nearPlane.Normal.Z;

			effectParams.m_vecQuantizedEyePos.SetValue( qplane );

            effectParams.m_vecLightPos.SetValue(m_DataQueue[rqIndex].lightPos);
            effectParams.m_vecLightDir.SetValue(m_DataQueue[rqIndex].lightDir);
            effectParams.m_uvDisplacement.SetValue(m_DataQueue[rqIndex].ambientDisplacement);
			// Vertex textures for the vertex shaders. Slot 0 is later rebound to the terrain's
			// height map before each grass call.
			graphics.GraphicsDevice.VertexTextures[0] = heightMap;
			graphics.GraphicsDevice.VertexTextures[1] = windTex;

			graphics.GraphicsDevice.RenderState.FillMode = FillMode.Solid;

			Vector3 lookDir = lookAt - eyePos;
			lookDir.Normalize();



			// Switches to the offscreen colour target with its own depth buffer, then clears both
			// to gray and far depth.
			graphics.GraphicsDevice.SetRenderTarget( 0, renderFrustum );
			graphics.GraphicsDevice.DepthStencilBuffer = renderFrustumDepth;

			graphics.GraphicsDevice.Clear( ClearOptions.Target | ClearOptions.DepthBuffer, Color.Gray, 1.0f, 0 );

			graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

			// The world transform goes in `m_matWorld` separately; the combined matrix here is
			// only view times projection.
			worldViewProjection = frustumView * frustumProjection;
			effectParams.m_matWorld.SetValue( world );
			effectParams.m_matWorldViewProj.SetValue( worldViewProjection );

			SkyBox.Draw(gameTime,eyePos,skybox.RENDER_PASS_NORMAL);

			worldViewProjection = frustumView * frustumProjection;
			effectParams.m_matWorldViewProj.SetValue( worldViewProjection );
			effectParams.m_matLightViewProj.SetValue( lightView * lightProj );
			// Maps positions into the light's view-projection and then through `textureProj`.
			effectParams.m_matTexProj.SetValue( lightView * lightProj * textureProj );
			effectParams.m_ColorMap1.SetValue( m_TerrianMap );
			
			graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
			
			// Terrain and grass are drawn only once the terrain is initialised; before that only
			// the sky and objects appear.
			if(TerrianInitalized)
            {
                Terrian.Draw(gameTime, TC.RENDER_NORMAL);
            }

			// Re-enables full colour writes and depth testing and writing before the tree and
			// object draws.
			graphics.GraphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.All;
			graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
			graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            Matrix scale = Matrix.CreateScale(1.0f);

            Tree.Draw(m_GameTime, eyePos,1,rqIndex);
			if( TerrianInitalized )
			{
				// Rebinds vertex texture slot 0 from `heightMap` to the terrain's own height map
				// for the grass draw.
				GetDevice().VertexTextures[0] = Terrian.GetHeightMap();
				Grass.DrawGrid( gameTime, 1.0f, rqIndex );
			}

			Farmers.Draw(1,rqIndex);


			Huey.Draw(1,rqIndex);
			
			CanPlants.Draw(1,rqIndex);
			Racks.Draw(1,rqIndex);
			
			Shed.Draw(1,rqIndex);
			LandMines.Draw(1, rqIndex);
			MGNest.Draw(1, rqIndex);
			Cabins.Draw(1, rqIndex);
			
			FPS.Draw(1, rqIndex);
            
			if( TerrianInitalized )
			{
				GetDevice().VertexTextures[0] = Terrian.GetHeightMap();
				Grass.RenderAABB( );
			}
			// Restores the player camera saved before the overwrite, under the mutex like the
			// overwrite itself.
			m_UpdateMutex.WaitOne();
			m_DataQueue[rqIndex].view = view;
			m_DataQueue[rqIndex].projection = projection;
			m_UpdateMutex.ReleaseMutex();
		}

		/// <summary>
		/// Shared effect parameter handles, set by `RenderFrustum` before any draw in it.
		/// </summary>
		static EffectParametersStruct effectParams = new EffectParametersStruct();

		static int m_CurrentMainRenderTarget = 0;
		static RenderTarget2D[] HDRTexture = new RenderTarget2D[4];
		static bool m_FreezeRender = false;

		static frustum m_Frustum = new frustum();
		public static Vector3 m_Visability;
		/// <summary>
		/// Sixteen hit-indicator entries: an alpha, a matrix and a vector for each.
		/// </summary>
		static float[] m_HitIndicatorAlphas = new float[16];
		static Matrix[] m_HitIndicators = new Matrix[16];
		static Vector3[] m_HitIndicatorsVectors = new Vector3[16];

		static Model testModel = new Model();
		public static KGBUnLock m_CurrentUnlocks;

		static engine.render.weapon m_MenuWeapon = new engine.render.weapon();

        static float testBlend= 32.0f;
        static float testBlendTimer = 32.0f;

		static AudioListener al = new AudioListener();
		static AudioEmitter ae = new AudioEmitter();
		/// <summary>
		/// Each music layer keeps a volume, a cue that stays null until assigned, and a playing
		/// flag.
		/// </summary>
		static float m_ReticleScale = 0.1f;
		static float m_MineMusicVolume = 0.0f;
		static Cue m_MineMusic = null;
		static bool m_MineIsPlaying = false;
		static float m_RoamMusicVolume = 0.0f;
		static Cue m_RoamMusic = null;
		static bool m_RoamIsPlaying = false;
		static float m_InSightMusicVolume = 0.0f;
		static Cue m_InSightMusic = null;
		static bool m_InSightIsPlaying = false;
		static float m_InCombatMusicVolume = 0.0f;
		static Cue m_InCombatMusic = null;
		static bool m_InCombatIsPlaying = false;
		static Cue m_Intro = null;
		static bool m_IntroIsPlaying = false;
		static Cue m_Exit = null;
		static bool m_ExitIsPlaying = false;


		/// <summary>
		/// One-shot flags for the "ahead" location cues, each paired with a radius and a position
		/// below.
		/// </summary>
		static bool m_MGNestAheadPlayed = false;
		static bool m_MineFieldAheadPlayed = false;
		static bool m_AmmoDumpAheadPlayed = false;

		/// <summary>
		/// These radii are stored squared so they can be compared with squared distances. For
		/// example, 3000 × 3000 = 9,000,000.
		/// </summary>
		static float m_MGNestAheadRad = 3000.0f * 3000.0f;
		static float m_MineFieldAheadRad = 1000.0f * 1000.0f;
		static float m_AmmoDumpAheadRad = 4000.0f * 4000.0f;

		static Vector3 m_MGNestAheadPos = new Vector3(15300 , 1200, 9600);
		static Vector3 m_MineFieldAheadPos = new Vector3(29790, 850, 14650);
		static Vector3 m_AmmoDumpAheadPos = new Vector3(43320, 1000f, 47800);

		public static engine.input.fps FPS = new engine.input.fps();
		static float targetMapX = 1.0f;
		static float targetMapY = 1.0f;
		static float targetScaleMapX = 1.0f;
		static float targetScaleMapY = 1.0f;
		static float targetMarkerX = 0.15f;

		static bool init = false;

		static float blinkPressStart = 0.0f;

		static float zoomBlur = 0.0f;
		static Vector2 backBufferTexOff = new Vector2( 0.0f, 0.0f );


		/// <summary>
		/// Shown in the options menu as an integer percentage: 0.5 displays as 50.
		/// </summary>
		static public float m_Brightness = 0.5f;

		/// <summary>
		/// Also shown as a percentage: 0.6 displays as 60.
		/// </summary>
		public static float m_MusicVolumeMax = 0.6f;
		public static float m_FadeScalar = 1.0f;

		public static bool m_GameExit = false;

		public static bool m_InMenuLoad = true;
		public static bool m_MenuDeploying = false;
		public static bool m_MenuOpening = false;
		public static float m_MenuYawSave = 0.0f;
		public static Vector3 m_MenuPosSave = Vector3.Zero;
		public static Vector3 m_MenuEyeSave = Vector3.Zero;
		public static Vector3 m_MenuAtSave = Vector3.Zero;
		/// <summary>
		/// `m_MenuDepth` indexes `m_Menus` (9 entries), and `m_Menu0Selected` is the highlighted
		/// option index within that menu.
		/// </summary>
		static int m_MenuCurWeaponType = engine.render.weapon.TYPE_M4;
		static int m_MySelectedWepon = engine.render.weapon.TYPE_M4;
		static int m_MenuDepth = 0;
		static int m_Menu0Selected = 0;
		static MenuOptions[] m_Menus = new MenuOptions[9];

		static public bool m_GuideActive = false;
		static public bool m_GuideActiveAudioPaused = false;

		static float m_MenuMusicVolume = 1.0f;
		static Cue m_MenuMusic = null;
		static bool isPlaying = false;

		/// <summary>
		/// Guards `m_DataQueue` reads and writes in `RenderFrustum` and the menu weapon draw in
		/// `DrawMenu`.
		/// </summary>
		public static Mutex m_UpdateMutex = new Mutex();
		public static Mutex m_RenderMutex = new Mutex();
		public static Mutex m_RenderRequestMutex = new Mutex();
		public static bool m_RenderPresentedRequest = false;
		public static bool m_RenderPresented = false;
		/// <summary>
		/// One button message per data-queue slot.
		/// </summary>
		public static string[] m_ButtonMessage = new string[MAX_DATA_QUEUE];
		public static string m_AchevmentMessage = "";
		public static float m_AchevmentMessTimer = 0.0f;
		public static int m_HitTutorial = TUTORIAL_READY;
		public static int m_GrenadeTutorial = TUTORIAL_READY;
		public static int m_KillTutorial = TUTORIAL_READY;
		public static int m_RPGTutorial = TUTORIAL_READY;
		public static int m_PilotTutorial = TUTORIAL_READY;
		public static int m_GetRPGTutorial = TUTORIAL_READY;
		public static int m_AimAssistTutorial = TUTORIAL_READY;

		/// <summary>
		/// Per-row scale and colour for the controls menu. They are refilled on every `DrawMenu`
		/// call, so `m_Menu0Selected` must be below 8 or the highlight write throws.
		/// </summary>
		static float[] tmpScale = new float[8];
		static Color[] tmpColor = new Color[8];

		/// <summary>
		/// Draws the current menu, chosen by `m_MenuDepth`. Menu-specific content is drawn first,
		/// then the option list, then the objectives panel when the menu is "ingame". Render states
		/// are reset at the end.
		/// </summary>
		public void DrawMenu( int rqIndex )
		{

			float scale = 0.5f;
			Color color = Color.Gray;

			Vector2 ScreenPos1 = FontPos;

			Vector2 origin = new Vector2(0.0f, 0.0f);

			Matrix skew;

			// Full-screen menu background, scaled to 0.59 × 0.75.
			skew = Matrix.CreateScale( 0.59f, 0.75f, 0 );
			Draw2D( m_MenuBackTex, ref skew, true, false );

			int i;
			for( i = 0; i < 8; i++ )
			{
				tmpScale[i] = 0.75f;
				tmpColor[i] = Color.Gray;
			}

			// Highlights the selected row: larger scale and white.
			tmpScale[m_Menu0Selected] = 0.85f;
			tmpColor[m_Menu0Selected] = Color.White;

			// Menus are told apart by their name string, so these names must match the entries in
			// `m_Menus` exactly.
			if( m_Menus[m_MenuDepth].name == "weapons" )
			{

				graphics.GraphicsDevice.RenderState.DepthBufferEnable = false;
				graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
				graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
				graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

				// Default position, used when the weapon type matches none of the four below.
				Vector3 pos = new Vector3( 60130, 410, 52595 );

                if (m_MenuWeapon.Type == weapon.TYPE_M4)
                {
                    pos = new Vector3(60130, 410, 52580);
                }
                else if (m_MenuWeapon.Type == weapon.TYPE_M60)
                {
                    pos = new Vector3(60115, 415, 52580);
                }
                else if (m_MenuWeapon.Type == weapon.TYPE_RPG)
                {
                    pos = new Vector3(60060, 420, 52610);
                }
                else if (m_MenuWeapon.Type == weapon.TYPE_SIG556)
                {
                    pos = new Vector3(60130, 410, 52580);
                }
				Matrix[] m_Transforms = new Matrix[3];
				m_Transforms[0] = Matrix.Identity;
				m_Transforms[1] = Matrix.Identity;
				m_Transforms[2] = Matrix.Identity;

				// Rotates each of the three transforms by about 207° around Y. Translation is set
				// afterwards, which overwrites the translation row with `pos`.
				m_Transforms[0] *= Matrix.CreateRotationY(3.6128316f);
				m_Transforms[1] *= Matrix.CreateRotationY(3.6128316f);
				m_Transforms[2] *= Matrix.CreateRotationY(3.6128316f);

				m_Transforms[0].Translation = pos;
				m_Transforms[1].Translation = pos;
				m_Transforms[2].Translation = pos;

                // The menu weapon's transforms are set and it is drawn while holding
                // `m_UpdateMutex`.
                m_UpdateMutex.WaitOne();

                m_MenuWeapon.SetWeaponTransform(m_Transforms);
				m_MenuWeapon.Draw(4, rqIndex);

                m_UpdateMutex.ReleaseMutex();

			}
			else if( m_Menus[m_MenuDepth].name == "controls" )
			{
				graphics.GraphicsDevice.RenderState.DepthBufferEnable = false;
				graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
				graphics.GraphicsDevice.RenderState.AlphaTestEnable = true;
				graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

				skew = Matrix.CreateScale( 0.6f, 0.8f, 0 );
				skew.Translation = new Vector3( 0, 0, 0 );
				Draw2D( m_OptionsScreen, ref skew, true, false );

				ScreenPos1 = FontPos;
				// The value column starts 16 pixels past the width of the "Invert Y" label.
				ScreenPos1.X += Font1.MeasureString("Invert Y").X+16;
			
				spriteBatch.Begin();

				// A negative `m_InvertY` is displayed as not inverted.
				if( engine.input.input.m_InvertY < 0.0f )
					spriteBatch.DrawString( Font1, "Not Inverted", ScreenPos1, tmpColor[0], 0.0f, Vector2.Zero, tmpScale[0], SpriteEffects.None, 0.5f );
				else
					spriteBatch.DrawString( Font1, "Inverted", ScreenPos1, tmpColor[0], 0.0f, Vector2.Zero, tmpScale[0], SpriteEffects.None, 0.5f );
			
				ScreenPos1 = FontPos;
				ScreenPos1.Y+=28;
				ScreenPos1.X += Font1.MeasureString("Aim Assist").X + 16;
				if( engine.input.input.m_AimAssist== true )
					spriteBatch.DrawString( Font1, "Yes", ScreenPos1, tmpColor[1], 0.0f, Vector2.Zero, tmpScale[1], SpriteEffects.None, 0.5f );
				else
					spriteBatch.DrawString( Font1, "No", ScreenPos1, tmpColor[1], 0.0f, Vector2.Zero, tmpScale[1], SpriteEffects.None, 0.5f );

				ScreenPos1.Y+=28;
				string msg = "Low";
				// Exact float comparison: 1.0 shows High, 0.85 shows Medium, and any other value
				// shows Low.
				if (engine.input.input.m_StickSensitivity == 1.0f)
					msg = "High";
				else if (engine.input.input.m_StickSensitivity == 0.85f)
					msg = "Medium";

				spriteBatch.DrawString( Font1, msg, ScreenPos1, tmpColor[2], 0.0f, Vector2.Zero, tmpScale[2], SpriteEffects.None, 0.5f );

				ScreenPos1.Y+=28;
				if( engine.input.input.m_AlwaysRun == true )
					spriteBatch.DrawString( Font1, "Yes", ScreenPos1, tmpColor[3], 0.0f, Vector2.Zero, tmpScale[3], SpriteEffects.None, 0.5f );
				else
					spriteBatch.DrawString( Font1, "No", ScreenPos1, tmpColor[3], 0.0f, Vector2.Zero, tmpScale[3], SpriteEffects.None, 0.5f );

				spriteBatch.End();
			}
			else if( m_Menus[m_MenuDepth].name == "quit" )
			{
				ScreenPos1 = FontPos;
				// The quit prompt sits 36 pixels above the first option.
				ScreenPos1.Y -= 36;
				spriteBatch.Begin();
				spriteBatch.DrawString( Font1, "Quit? All Progress Will Be Lost", ScreenPos1, Color.White, 0.0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0.5f );
				spriteBatch.End();
			}

			Viewport vp = graphics.GraphicsDevice.Viewport;
			// The title sits at width/2.25 and height/2.5; the subtitle is shifted 58 pixels left
			// and two lines down.
			ScreenPos1 = new Vector2( vp.Width / 2.25f, graphics.GraphicsDevice.Viewport.Height / 2.5f );
			if( m_Menus[m_MenuDepth].name == "start" )
			{
				spriteBatch.Begin();
				spriteBatch.DrawString( Font1, "KGB", ScreenPos1, Color.Yellow, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.5f );
				ScreenPos1.X -= 58;
				spriteBatch.DrawString( Font1, "\n\n   Episode One", ScreenPos1, Color.Yellow, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f );
				spriteBatch.End();
			}
			spriteBatch.Begin();

			// `row` counts only the options actually drawn, so skipped options leave no gap. Rows
			// are 28 pixels apart.
			int row = 0;
			Vector2 OrginY = Vector2.Zero;
			for( int i2 = 0; i2 < m_Menus[m_MenuDepth].numberOptions; i2++ )
			{
				// Once `helicopter.m_End` is set, the "ingame" menu shows only option index 4;
				// other menus are unaffected.
				if( !helicopter.m_End || !( m_Menus[m_MenuDepth].name == "ingame" ) || i2 == 4 )
				{
					// The "Buy Game" entry appears only in trial mode.
					if( Guide.IsTrialMode || !( m_Menus[m_MenuDepth].options[i2] == "Buy Game" ) )
					{
						scale = 0.75f;
						color = Color.Gray;
						ScreenPos1 = FontPos;
						ScreenPos1.Y += row * 28;
						row++;

						if( i2 == m_Menu0Selected )
						{
							scale = 0.85f;
							color = Color.White;
						}

						// In the weapons menu, option 0 is always available. Any other option
						// whose unlock flag is false shows red when selected and dark gray
						// otherwise.
						if( m_Menus[m_MenuDepth].name == "weapons" && i2 > 0 && !m_CurrentUnlocks.Unlocked[i2] )
						{
							if( i2 == m_Menu0Selected )
							{
								color = Color.Red;
							}
							else
							{
								color = Color.DarkGray;
							}
						}


						string add = "";
						if( m_Menus[m_MenuDepth].name == "options" )
						{
							// Appends the value as a percentage after four spaces, so a volume of
							// 0.6 gives "Music Volume    60".
							if( m_Menus[m_MenuDepth].options[i2] == "Music Volume" )
								add = "    " + ( ( int )( m_MusicVolumeMax * 100 ) ).ToString();

							else if( m_Menus[m_MenuDepth].options[i2] == "Brightness" )
								add = "    " + ( ( int )( m_Brightness * 100 ) ).ToString();

						}

						spriteBatch.DrawString( Font1, m_Menus[m_MenuDepth].options[i2] + add, ScreenPos1, color, 0.0f, OrginY, scale, SpriteEffects.None, 0.5f );
					}
				}
			}
			// The objectives panel has a fixed origin of (480, 96). Its list appears only after
			// `helicopter.m_DrawCrash` or `sheds.m_Done` is set, and each entry is red until its
			// condition holds, then green.
			if( m_Menus[m_MenuDepth].name == "ingame" )
			{
				Color otherColor;
				ScreenPos1.Y = ( 96 );
				ScreenPos1.X = 480;

				spriteBatch.DrawString( Font1, "Objectives", ScreenPos1, Color.White, 0.0f, OrginY, 1.0f, SpriteEffects.None, 0.5f );
				ScreenPos1.Y += 48;

				if( helicopter.m_DrawCrash || sheds.m_Done )
				{
					otherColor = Color.Red;
					if( badguy.m_PilotSaved == true )
					{
						otherColor = Color.Green;
					}

					spriteBatch.DrawString( Font1, "Save The Pilot", ScreenPos1, otherColor, 0.0f, OrginY, 0.75f, SpriteEffects.None, 0.5f );
					ScreenPos1.Y += 28;

					otherColor = Color.Red;
					if( CanPlants.IsBurning )
					{
						otherColor = Color.Green;
					}
					spriteBatch.DrawString( Font1, "Burn All Crops", ScreenPos1, otherColor, 0.0f, OrginY, 0.75f, SpriteEffects.None, 0.5f );
					ScreenPos1.Y += 28;

					otherColor = Color.Red;
					if( mgnest.m_AllDestroyed == true )
					{
						otherColor = Color.Green;
					}
					spriteBatch.DrawString( Font1, "Destroy MG Nest", ScreenPos1, otherColor, 0.0f, OrginY, 0.75f, SpriteEffects.None, 0.5f );
					ScreenPos1.Y += 28;

					otherColor = Color.Red;
					if( cabins.m_AllBlown == true )
					{
						otherColor = Color.Green;
					}

					spriteBatch.DrawString( Font1, "Blow Up Ammo dump", ScreenPos1, otherColor, 0.0f, OrginY, 0.75f, SpriteEffects.None, 0.5f );
					ScreenPos1.Y += 28;

					otherColor = Color.Red;
					if( sheds.m_Done == true )
					{
						otherColor = Color.Green;
					}

					spriteBatch.DrawString( Font1, "Find Border Maps", ScreenPos1, otherColor, 0.0f, OrginY, 0.75f, SpriteEffects.None, 0.5f );
					ScreenPos1.Y += 28;

					otherColor = Color.Red;
					// The rendezvous objective counts as done when the helicopter's current route
					// is `m_Route3`.
					if( helicopter.m_CurrentRoute == helicopter.m_Route3 )
					{
						otherColor = Color.Green;
					}

					spriteBatch.DrawString( Font1, "Get To Rendezvous Point", ScreenPos1, otherColor, 0.0f, OrginY, 0.75f, SpriteEffects.None, 0.5f );
					ScreenPos1.Y += 28;
				}
			}

			spriteBatch.End();


			// Restores depth testing and writing, turns blending and alpha test off, and sets
			// counter-clockwise culling for whatever draws next.
			graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
			graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
			graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
			graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
			graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
		}

	}
}
