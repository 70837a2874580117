/*
 * Finishes each frame by copying the offscreen scene to the screen and drawing HUD text,
 * world-space marker billboards, end credits and tutorial prompts over it, and it also handles the
 * main menu's input for each frame. PresentBackBuffer and DrawLastFrame unbind the render target,
 * restore the saved depth buffer and draw the shared two-triangle quad from postVertBuff through
 * one effect. Draw2D sends any texture through that same quad, using a given world matrix and the
 * current m_FadeScalar. ProccessMenu moves through a table of menus with m_MenuDepth and
 * m_Menu0Selected, and it turns scroll, select, back and roll input into navigation, settings
 * changes and game resets. DrawLastFrame and ProccessMenu do nothing until TerrianInitalized is
 * set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace fenvoTo
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {

        // This function reverts the back buffer to screen
        void PresentBackBuffer(int currentBuffer)
        {
		    // Passing null for slot 0 sends drawing back to the screen. The saved depth buffer is
		    // then restored, because the offscreen pass may have used its own.
		    graphics.GraphicsDevice.SetRenderTarget(0, null);
		    graphics.GraphicsDevice.DepthStencilBuffer = m_OldDepthBuffer;

		    // Culling is turned off so the quad draws whatever its winding. The states are set
		    // back at the end of this method.
		    graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;

		    effectParams.m_vecTextureOffset.SetValue(backBufferTexOff);
		    // The scene rendered into mainRenderTarget becomes the source texture for the
		    // full-screen quad.
		    effectParams.m_ColorMap0.SetValue(mainRenderTarget.GetTexture());
		    effect.CurrentTechnique = effectParams.m_T_PresentToBackBuffer;

		    graphics.GraphicsDevice.VertexDeclaration = postVertexDeclaration;
		    graphics.GraphicsDevice.Vertices[0].SetSource( postVertBuff, 0, VERT_POS_NORM_COLOR_TEX1.SizeInBytes );

		    // An identity world matrix makes the quad cover the whole screen, unlike the scaled
		    // billboards that Draw2D draws later.
		    Matrix matTmpWorld = Matrix.Identity;

		    effectParams.m_matWorld.SetValue(matTmpWorld);
            // The fade scalar goes to the shader, so this present pass also takes part in fades.
            effectParams.m_fFadeScalar.SetValue(m_FadeScalar);

		    effect.Begin();
		    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
		    {
			    pass.Begin();
                // Two triangles in a strip (four vertices) make one rectangle.
                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                pass.End();
		    }
		    effect.End();
            

            // Render the header
            if (!m_InMenu)
            {
                // The achievement message takes priority, and the button hint only shows when no
                // achievement timer is running.
                if (m_AchevmentMessTimer > 0)
                {
                    // Each frame takes off its whole elapsed ms * 0.0005, so a 16 ms frame
                    // removes 0.008 and a timer of 2.0 lasts about 250 such frames.
                    m_AchevmentMessTimer -= ((float)GetGameTime().ElapsedRealTime.TotalMilliseconds  * 0.0005f);
                    {
                        // The text is centred horizontally by starting half its measured width
                        // left of the screen centre. Its vertical position is height/1.1, so a
                        // 720-pixel viewport puts it at about y=654.5.
                        Viewport vp = graphics.GraphicsDevice.Viewport;
                        Vector2 mess = new Vector2(vp.Width / 2, (graphics.GraphicsDevice.Viewport.Height / 1.1f));
                        float offset = Font1.MeasureString(m_AchevmentMessage).X / 2.0f;
                        mess.X -= offset;
                        Color col = Color.Yellow;
                        float fit = m_AchevmentMessTimer / 1.0f;
                        // Alpha only fades once the timer drops below 1. For example, a timer of
                        // 0.5 gives 0.5*255 = 127.5, which truncates to 127, and any value of 1 or
                        // more stays fully opaque.
                        col.A = (byte)((fit < 1.0f) ? (fit * 255) : 255);

                        spriteBatch.Begin();
                        spriteBatch.DrawString(Font1, m_AchevmentMessage, mess, col, 0.0f, Vector2.Zero,
                                        1.0f, SpriteEffects.None, 0.5f);
                        spriteBatch.End();
                    }
                }
                else if (m_ButtonMessage[m_DataQueueRender].Length > 0)
                {
                    Viewport vp = graphics.GraphicsDevice.Viewport;
                    // This sits higher than the achievement message (height/1.3 against
                    // height/1.1), so the two positions differ.
                    Vector2 mess = new Vector2(vp.Width / 2, (graphics.GraphicsDevice.Viewport.Height / 1.3f));
                    float offset = Font1.MeasureString(m_ButtonMessage[m_DataQueueRender]).X / 2.0f;
                    mess.X -= offset;
                        
                    spriteBatch.Begin();
                    // The black pass is drawn first and the white copy 3 pixels up and left on top
                    // of it, so the black shows as a drop shadow.
                    spriteBatch.DrawString(Font1, m_ButtonMessage[m_DataQueueRender], mess, Color.Black, 0.0f, Vector2.Zero,
                                        1.0f, SpriteEffects.None, 0.5f);
                    mess.X -= 3.0f;
                    mess.Y -= 3.0f;
                    spriteBatch.DrawString(Font1, m_ButtonMessage[m_DataQueueRender], mess, Color.White, 0.0f, Vector2.Zero,
                                        1.0f, SpriteEffects.None, 0.5f);
                    spriteBatch.End();
                }


                // The HUD and markers draw only while the helicopter's m_End flag is clear. After
                // that the credits run, and then the menu reopens.
                if (!engine.render.helicopter.m_End)
                {

                    //Ammo
                    {

                        Color col = Color.Yellow;
                        col.A = 220;

                        // The HUD uses fixed pixel positions rather than viewport fractions. The
                        // ammo text ends up at (840, 488) and the grenade count 128 pixels left of
                        // it.
                        Vector2 mess = new Vector2(840, 452);
                        spriteBatch.Begin();

                        Color fcol = col;
                        int ammo = 0, inmag = 0;
                        // Only these three weapon types read the shared m_556Ammo pool. Any other
                        // type leaves ammo and inmag at 0.
                        if( engine.input.fps.GetCurWeaponType() == engine.render.weapon.TYPE_M4 ||
                            engine.input.fps.GetCurWeaponType() == engine.render.weapon.TYPE_SIG556 ||
                            engine.input.fps.GetCurWeaponType() == engine.render.weapon.TYPE_M60 
                          )
                        {

                            ammo  = engine.input.fps.m_556Ammo;
                            inmag = engine.input.fps.GetCurWeaponAmmoInMag();
                        }

                        // When fewer than 11 rounds are left in the magazine, the color will turn red.
                        if (inmag < 11)
                        {
                            fcol = Color.Red;
                        }

                        mess.Y += 36.0f;
                        // The RPG shows its single m_rpgAmmo count in the base color instead of a
                        // magazine/reserve pair.
                        if( engine.input.fps.GetCurWeaponType() != engine.render.weapon.TYPE_RPG )
                        {
                            spriteBatch.DrawString(Font1, inmag.ToString() + "/" + ammo.ToString(), mess, fcol, 0.0f, Vector2.Zero,
                                            0.7f, SpriteEffects.None, 0.5f);
                        }
                        else
                        {
                            spriteBatch.DrawString(Font1, engine.input.fps.m_rpgAmmo.ToString(), mess, col, 0.0f, Vector2.Zero,
                                            0.7f, SpriteEffects.None, 0.5f);
                        }

                        mess.X -= 128.0f;
                        // The grenade count always uses the base yellow, whatever the magazine
                        // state.
                        spriteBatch.DrawString(Font1, engine.input.fps.m_fragNages.ToString(), mess, col, 0.0f, Vector2.Zero,
                                        0.7f, SpriteEffects.None, 0.5f);
                        spriteBatch.End();

                    }

                    // Render "Boxes"
                    {
                        Vector3 pos;

                        pos = engine.level.cabins.m_AmmoPos;
                        // A zero X is treated as "no marker", and only Z values below 1 are drawn.
                        // Z also sets the size, so 0.5 gives a 0.0625 scale.
                        if (pos.X != 0 && (pos.Z < 1.0f))
                        {

                            Matrix billMat = Matrix.CreateScale(0.125f * pos.Z, 0.125f * pos.Z, 0);
                            billMat.Translation = pos;
                            // Alpha blending is on and no back-buffer reset happens, so the marker
                            // draws over the scene presented above.
                            Draw2D(m_AmmoPosTex, ref billMat, true, false);
                        }

                        pos = engine.level.cabins.m_ExplosivesPos;
                        if (pos.X != 0 && (pos.Z < 1.0f))
                        {

                            Matrix billMat = Matrix.CreateScale(0.125f * pos.Z, 0.125f * pos.Z, 0);
                            billMat.Translation = pos;
                            Draw2D(m_ExpPosTex, ref billMat, true, false);
                        }     

                        pos = engine.level.sheds.m_MapsPos;
                        if (pos.X != 0 && (pos.Z < 1.0f))
                        {

                            Matrix billMat = Matrix.CreateScale(0.125f * pos.Z, 0.125f * pos.Z, 0);
                            billMat.Translation = pos;
                            Draw2D(m_MapsPosTex, ref billMat, true, false);
                        }

                        // The pilot marker is taller than it is wide, and unlike the other markers
                        // it also fades according to its Z.
                        pos = engine.level.farmers.m_PilotMsgPos;
                        if (pos.X != 0 && (pos.Z < 1.0f))
                        {
                            // Draw2D reads m_FadeScalar, so the global value is saved here and
                            // restored after the draw so that later draws are not affected.
                            float savedFadeScalar = m_FadeScalar;

                            

                            Matrix billMat = Matrix.CreateScale(0.09f * pos.Z, 0.30f * pos.Z, 0);
                            billMat.Translation = pos;

                            // Below Z 0.846978 the fade is Z*2, so Z=0.3 gives 0.6. Above it the
                            // fade falls linearly and reaches 0 at Z 0.908776. Z=0.88 gives about
                            // 0.466, and at the threshold itself it gives about 1.0.
                            m_FadeScalar = (pos.Z < 0.846978f) ? pos.Z * 2.0f : (0.908776f - pos.Z) * 16.181753f;
                            m_FadeScalar = (m_FadeScalar > 1.0f) ? 1.0f : m_FadeScalar; 
                            m_FadeScalar = (m_FadeScalar < 0.0f) ? 0.0f : m_FadeScalar; 

                            Draw2D(m_PilotPosTex, ref billMat, true, false);

                            m_FadeScalar = savedFadeScalar;
                        }

                    }
                }

                else if (!engine.render.helicopter.m_Done)
                {
                    
                    Color col;


                
                    // Credits
                    {
                        Viewport vp = graphics.GraphicsDevice.Viewport;
                        // The credits anchor is a fraction of the viewport. Later lines are placed
                        // by fixed pixel offsets from it, so the labels and names sit in two
                        // columns 456 pixels apart.
                        Vector2 mess = new Vector2((vp.Width / 4.75f), (graphics.GraphicsDevice.Viewport.Height / 2.75f));
                        col = Color.White;
                        spriteBatch.Begin();
                        spriteBatch.DrawString(Font1, "To Be Continued... On The Border", mess, col, 0.0f, Vector2.Zero,
                                        1.25f, SpriteEffects.None, 0.5f);


                        String names = "Programming/Modeling/Animation\nMusic\nVoices";
                        mess.Y += 128.0f;
                        spriteBatch.DrawString(Font1, names, mess, col, 0.0f, Vector2.Zero,
                                        0.5f, SpriteEffects.None, 0.5f);

                        names = "Alex Morgan\nSam Rivers\nJordan Lee\nCasey Brooks";
                        mess.X += 456.0f;
                        spriteBatch.DrawString(Font1, names, mess, col, 0.0f, Vector2.Zero,
                                        0.5f, SpriteEffects.None, 0.5f);

                        // The closing line moves 300 pixels back left from the names column and 80
                        // pixels down.
                        mess.X -= 300.0f;
                        mess.Y += 80.0f;
                        spriteBatch.DrawString(Font1, "To The Memory Of A.B. 1963 - 2009", mess, col, 0.0f, Vector2.Zero,
                                        0.5f, SpriteEffects.None, 0.5f);


                        spriteBatch.End();

                    }
                }
                else
                {
                    // Proccess the main menu for this frame.
                    m_MenuOpening = true;
                }
                


                
            }
            
            // m_FreezeRender shows a tutorial prompt centred at (512, 288). The first tutorial in
            // this chain whose state is TUTORIAL_DRAW wins, and if none is in that state an empty
            // string is drawn.
            if( m_FreezeRender )
            {
                String msg = "";
                Vector2 msgPos = new Vector2(512,288);
                
                if (m_GrenadeTutorial == TUTORIAL_DRAW)
                {
                    msg = "         THIS IS A GRENADE\n This Icon Points In The Direction\nOf The Grenade, You Have About\n     3 Secounds To Get Back\n      PRESS A TO CONTINUE";
                }
                else if (m_HitTutorial == TUTORIAL_DRAW)
                {
                    msg = "THIS IS DAMAGE TO YOUR HEALTH\n  This Icon Points In The Direction\n       The Damage Came From\n        PRESS A TO CONTINUE";
                }
                else if (m_KillTutorial == TUTORIAL_DRAW)
                {
                    msg = "      THIS IS YOUR FIRST KILL\nYou Can Pick Up A Dead Enemies\n      Weapon And Ammunition\n       PRESS A TO CONTINUE";
                }
                else if (m_RPGTutorial == TUTORIAL_DRAW)
                {
                    msg = "      THIS IS AN RPG... RUN!\nRPG's Have A Large Blast Radius\n    Run To The Side To Avoid\n      PRESS A TO CONTINUE";
                }
                else if (m_PilotTutorial == TUTORIAL_DRAW)
                {
                    msg = "  RESCUE THE PILOT!\n\nPRESS A TO CONTINUE";
                }
                else if (m_GetRPGTutorial == TUTORIAL_DRAW)
                {
                    msg = "This RPG Can Be Used To Destroy MG Nest\n MG Nest Are Sandbag Structures On Hills\n              PRESS A TO CONTINUE";
                }
                else if (m_AimAssistTutorial == TUTORIAL_DRAW)
                {
                    msg = "                    Aim Assist Is Enabled\n                     When You Zoom In\n        You Will Target The Closest Enemy\nYou Can Disable Aim Assist In The Controls Menu\n                 PRESS A TO CONTINUE";
                }
                
                spriteBatch.Begin();
                // The offset is half the measured width and height, so msgPos - offset centres the
                // text block on msgPos.
                Vector2 offset  = Font1.MeasureString(msg) * 0.5f;
                spriteBatch.DrawString(Font1, msg, msgPos - offset, Color.Black, 0.0f, Vector2.Zero,
                                        1.0f, SpriteEffects.None, 0.5f);
                // Growing the offset moves the white copy 3 pixels up and left, so the black pass
                // shows as a shadow.
                offset.X += 3.0f;
                offset.Y += 3.0f;
                spriteBatch.DrawString(Font1, msg, msgPos - offset, Color.White, 0.0f, Vector2.Zero,
                                        1.0f, SpriteEffects.None, 0.5f);
                spriteBatch.End();
                
                
            }

            // Restore the default render states
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true; 
            // These are the states the rest of rendering relies on: depth test and write on,
            // blending and alpha test off, and counter-clockwise faces culled.
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
            graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }
		
        // Draw a texture 2D in an untransformed world, usualyy for the back buffer present
        public  void Draw2D(Texture2D tex)
        {
            // The identity world makes a full-screen quad, and resetBackBuffer first clears the
            // screen, so the texture replaces everything.
            Matrix m_MT = Matrix.Identity;
            Draw2D(tex, ref m_MT, false, true);
        }

        // Using a trans position, and using the back buffer to texture render the texture to screen
        public  void Draw2D(Texture2D tex, ref Matrix matTmpWorld, bool useAlphaBlend, bool resetBackBuffer )
        {

            // When set, drawing goes back to the screen and both colour and depth are cleared to
            // Aquamarine and 1.0. Without it the quad draws over whatever is already there.
            if (resetBackBuffer)
            {
                graphics.GraphicsDevice.SetRenderTarget(0, null);
                graphics.GraphicsDevice.DepthStencilBuffer = m_OldDepthBuffer;
                graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Aquamarine,
                                            1.0f, 0);
            }

            graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;



            effectParams.m_ColorMap0.SetValue(tex);
            // CopyTexAlpha is used for blended overlays such as the markers, and
            // PresentToBackBuffer for opaque full-screen copies.
            if (useAlphaBlend)
            {
                effect.CurrentTechnique = effectParams.m_T_CopyTexAlpha;
            }
            else
            {
                effect.CurrentTechnique = effectParams.m_T_PresentToBackBuffer;
            }
            // The world matrix scales and places the shared quad. The markers pass scale by Z with
            // the marker position as translation.
            effectParams.m_matWorld.SetValue(matTmpWorld);
            effectParams.m_fFadeScalar.SetValue(m_FadeScalar);

            graphics.GraphicsDevice.VertexDeclaration = postVertexDeclaration;
            graphics.GraphicsDevice.Vertices[0].SetSource(postVertBuff, 0, VERT_POS_NORM_COLOR_TEX1.SizeInBytes);

            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                pass.End();
            }
            effect.End();

        }


        void DrawLastFrame( GameTime gametime )
        {
            // Nothing is drawn until the terrain is set up, so the screen keeps its previous
            // contents in the meantime.
            if( !TerrianInitalized )
                return;

		    graphics.GraphicsDevice.SetRenderTarget(0, null);
		    graphics.GraphicsDevice.DepthStencilBuffer = m_OldDepthBuffer;
		    // The screen is cleared to CornflowerBlue before the combine pass draws over it.
		    graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.CornflowerBlue,
                                        1.0f, 0);




            graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;


            // A new random value in [0, 1) goes to the shader each call, so fRand changes every
            // frame.
            effect.Parameters["fRand"].SetValue((float)rand.NextDouble());
            // The post-combine technique draws through the same full-screen quad that
            // PresentBackBuffer uses.
            effect.CurrentTechnique = effectParams.m_T_PostCombine;




		    graphics.GraphicsDevice.VertexDeclaration = postVertexDeclaration;
		    graphics.GraphicsDevice.Vertices[0].SetSource( postVertBuff, 0, VERT_POS_NORM_COLOR_TEX1.SizeInBytes );


            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                pass.End();
            }
            effect.End();

        }


        //This is the main menu render an process code
        public void ProccessMenu( int rqIndex )
        {
            // Menu input is ignored until the terrain is set up.
            if( !TerrianInitalized )
                return;

            // Once Deploy or Resume has set m_MenuDeploying, this method returns at once, so no
            // further menu input is read while the flag stays set.
            if (m_MenuDeploying)
                return;

	        {
                bool    pressed = false;

                // The menu cue starts only once, when the wave bank is ready. isPlaying stops it
                // from restarting on later frames.
                if (m_MusicWaveBank.IsPrepared && !isPlaying)
                {
                    // Start the loop playing
                    isPlaying = true;
                    m_MenuMusicVolume = m_MusicVolumeMax;
                    m_MenuMusic = m_AmbientSoundBank.GetCue("menu");
                    AudioCategory cat = m_AmbientEngine.GetCategory("Music");
                    // Volume is set on the "Music" category, not on the cue, so it also applies to
                    // other music in that category.
                    cat.SetVolume(m_MenuMusicVolume);

                    m_MenuMusic.Play();

                }

	            // Exit input is checked before any navigation and ends processing for this frame.
	            if( engine.input.input.m_MenuExit )
	            {
                    m_GameExit = true;
		            return;
	            }

			    // A positive scroll moves the cursor up, and nothing happens at index 0.
			    if( engine.input.input.m_MenuScroll > 0 )
			    {
				    if( m_Menu0Selected > 0 )
				    {
                        pressed = true;
					    m_Menu0Selected--;
                        m_AmbientSoundBank.GetCue("scroll").Play();

                        // Outside trial mode "Buy Game" is skipped by one more step. If it is at
                        // index 0 the cursor bounces back down, so landing on index 0 moves to 1.
                        if (!Guide.IsTrialMode)
                        {
                            if (m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Buy Game")
                            {
                                if (m_Menu0Selected > 0)
                                {
                                    m_Menu0Selected--;
                                }
                                else
                                {
                                    m_Menu0Selected++;
                                }
                            }

                        }
                        
				    }
			    }

			    if( engine.input.input.m_MenuScroll < 0 )
			    {
                    // A negative scroll moves the cursor down, and it stops at the last option.
                    if( m_Menu0Selected < (m_Menus[m_MenuDepth].numberOptions - 1) )
				    {
                        pressed = true;
					    m_Menu0Selected++;
                        m_AmbientSoundBank.GetCue("scroll").Play();

                        if (!Guide.IsTrialMode)
                        {
                            if (m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Buy Game")
                            {
                                // The same skip going down: at the last index the cursor steps
                                // back up one instead.
                                if (m_Menu0Selected < (m_Menus[m_MenuDepth].numberOptions - 1) )
                                {
                                    m_Menu0Selected++;
                                }
                                else
                                {
                                    m_Menu0Selected--;
                                }
                            }

                        }
				    }
			    }

			    // Selection is handled by option label first. The menu-name branches below only
			    // run when the label matches none of the earlier cases.
			    if( engine.input.input.m_MenuSelect )
			    {
                    pressed = true;
				    if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Single Player" )
				    {
					    extractionTriggerd  = false;
                        m_GameExit          = false;
                        m_IntroIsPlaying    = false;
                        m_ExitIsPlaying     = false;

					    // New cue instances are fetched for each run, so the intro and maps-found
					    // sounds can play again.
					    m_Intro = m_AmbientSoundBank.GetCue("intro");
					    m_Exit = m_AmbientSoundBank.GetCue("mapsfound");

					    FPS.Reset();
					    Farmers.Reset();
					    CanPlants.Reset();
					    Shed.Reset();
					    LandMines.Reset();
					    MGNest.Reset();
					    Cabins.Reset();
					    Huey.Reset();

					    engine.render.rpg.m_RPGHeliExplode = 4;

					    // Slot 0 of the unlocks is always unlocked on a new run, which matches the
					    // weapons menu always allowing index 0.
					    m_CurrentUnlocks.Unlocked[0] = true;

					    // InitType is called only when the equipped weapon's type differs from the
					    // stored choice, so a weapon that already matches is left as it is.
					    if( m_MySelectedWepon != engine.input.fps.GetWeapon().Type )
					    {
						    engine.input.fps.GetWeapon().InitType( m_MySelectedWepon );
					    }

					    // Every tutorial is set back to ready, so each prompt can show again in
					    // the new run.
					    m_HitTutorial = TUTORIAL_READY;
					    m_GrenadeTutorial = TUTORIAL_READY;
					    m_KillTutorial = TUTORIAL_READY;
					    m_RPGTutorial = TUTORIAL_READY;
					    m_PilotTutorial = TUTORIAL_READY;
					    m_GetRPGTutorial = TUTORIAL_READY;
                        m_AimAssistTutorial = TUTORIAL_READY;

                        m_MGNestAheadPlayed = false;
                        m_MineFieldAheadPlayed = false;
                        m_AmmoDumpAheadPlayed = false;
				    }
				    else if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Deploy" ||
                             m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Resume")
				    {
                        
					    // This flag alone starts deployment. The early return at the top of this
					    // method then blocks menu input.
					    m_MenuDeploying = true;

				    }
                    else if(m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Buy Game")
                    {
                        // The marketplace opens only in trial mode and for the controlling player.
                        if (Guide.IsTrialMode)
                            Guide.ShowMarketplace(engine.input.input.controllingPlayer);
                    }
				    else if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Exit" )
				    {
                        m_GameExit = true;
				    }
				    else if( m_Menus[m_MenuDepth].name == "weapons" )
                    {
					    // Index 0 always applies the weapon. Other indices apply it only if that
					    // slot is unlocked, and m_MySelectedWepon is kept only when it is applied.
					    if( m_Menu0Selected > 0 )
					    {
						    if( m_CurrentUnlocks.Unlocked[m_Menu0Selected] )
						    {
							    engine.input.fps.GetWeapon().InitType( m_MenuCurWeaponType );
							    m_MySelectedWepon = m_MenuCurWeaponType;
						    }
					    }
					    else
					    {
						    engine.input.fps.GetWeapon().InitType( m_MenuCurWeaponType );
						    m_MySelectedWepon = m_MenuCurWeaponType;
					    }
				    }
				    else if( m_Menus[m_MenuDepth].name == "controls" )
				    {
					    if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Invert Y" )
					    {
						    // Multiplying by -1 flips the sign each time, so it toggles between
						    // inverted and normal.
						    engine.input.input.m_InvertY *= -1;
					    }

					    if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Aim Assist" )
					    {
                            engine.input.input.m_AimAssist = !engine.input.input.m_AimAssist;
					    }

                        if (m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Always Run")
                        {
                            engine.input.input.m_AlwaysRun = !engine.input.input.m_AlwaysRun;
                        }

					    // Each press steps the sensitivity through a cycle: below 0.85 it becomes
					    // 0.85, below 1.0 it becomes 1.0, and exactly 1.0 wraps to 0.75. So 0.75
					    // goes to 0.85, then 1.0, then 0.75. A value above 1.0 is not changed.
					    if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Sensitivity" )
					    {
						    if( engine.input.input.m_StickSensitivity < 0.85f )
						    {
							    engine.input.input.m_StickSensitivity =  0.85f;
						    }
						    else if( engine.input.input.m_StickSensitivity < 1.0f )
						    {
							    engine.input.input.m_StickSensitivity =  1.0f;
						    }
						    else if( engine.input.input.m_StickSensitivity == 1.0f )
						    {
							    engine.input.input.m_StickSensitivity =  0.75f;
						    }
					    }
				    }
                    
				    // The selected option's next entry picks the following menu, so an option can
				    // lead to a submenu or back to its own menu.
				    m_MenuDepth = m_Menus[m_MenuDepth].next[m_Menu0Selected];

				    // The cursor stays put when landing on "controls", so toggling a setting there
				    // keeps the same option highlighted. Every other menu starts at index 0.
				    if( m_Menus[m_MenuDepth].name != "controls" )
					    m_Menu0Selected = 0;

			    }
				

			    if( engine.input.input.m_MenuBack )
			    {
				    // Back uses the prev entry of the highlighted option, which can differ from
				    // one option to another, and then resets the cursor.
				    m_MenuDepth = m_Menus[m_MenuDepth].prev[m_Menu0Selected];
				    m_Menu0Selected = 0;
			    }

                // This runs after navigation and on scroll too, so it uses the menu and option now
                // showing. It updates the preview weapon whenever the cursor moves in the weapons
                // menu.
                if (m_Menus[m_MenuDepth].name == "weapons" && pressed)
			    {
                    // The mutex is held while the preview weapon is changed, so code elsewhere
                    // that takes it does not see m_MenuWeapon halfway through InitType.
                    m_UpdateMutex.WaitOne();
				    bool newType = false;
				    if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Assault With Scope" )
				    {
					    newType = true;
					    m_MenuCurWeaponType = engine.render.weapon.TYPE_M4;

				    }

				    if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Assault" )
				    {
					    newType = true;
					    m_MenuCurWeaponType = engine.render.weapon.TYPE_SIG556;

				    }

				    if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Support" )
				    {
					    newType = true;
					    m_MenuCurWeaponType = engine.render.weapon.TYPE_M60;

				    }

				    if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "RPG" )
				    {
					    newType = true;
					    m_MenuCurWeaponType = engine.render.weapon.TYPE_RPG;

				    }

				    // Options that are not weapons leave the preview type and model unchanged.
				    if( newType )
				    {
					    m_MenuWeapon.InitType( m_MenuCurWeaponType );
				    }
                    m_UpdateMutex.ReleaseMutex();


			    }

                // Roll input changes values only in the options menu. Each unit of roll is a 0.05
                // step.
                if (m_Menus[m_MenuDepth].name == "options" && engine.input.input.m_MenuRoll != 0)
			    {
				    
					    if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Music Volume" )
				        {
						    // The value is clamped to [0, 1]. For example, 0.98 plus one step
						    // gives 1.03, which is clamped to 1.0.
						    m_MusicVolumeMax += engine.input.input.m_MenuRoll * 0.05f;
						    {
							    if( m_MusicVolumeMax < 0.0f )
							    {
								    m_MusicVolumeMax = 0.0f;
							    }
							    else if( m_MusicVolumeMax > 1.0f )
							    {
								    m_MusicVolumeMax = 1.0f;
							    }
						    }
							
						    m_MenuMusicVolume = m_MusicVolumeMax;
						    //this works for both songs
						    m_AmbientEngine.GetCategory("Music").SetVolume( m_MenuMusicVolume );
				    
				
				

				    }
				    else if( m_Menus[m_MenuDepth].options[m_Menu0Selected] == "Brightness" )
				    {
						    m_Brightness += engine.input.input.m_MenuRoll * 0.05f;
						    {
							    if( m_Brightness < 0.0f )
							    {
								    m_Brightness = 0.0f;
							    }
							    else if( m_Brightness > 1.0f )
							    {
								    m_Brightness = 1.0f;
							    }
						    }
						    // Brightness scales a fixed ambient colour by (brightness + 0.0625),
						    // so it never goes fully black. Brightness 0 gives about 0.031 and
						    // brightness 1 gives (0.53125, 0.53125, 0.584375, 1.0625).
						    m_Ambient = new Vector4( 0.5f, 0.5f, 0.55f, 1.0f ) * (m_Brightness + 0.0625f);
				    }
			    }


	        }


            // This runs every call, after input handling. While m_End is set in the "ingame" menu,
            // the cursor is forced to index 4, so any scroll there is undone each frame.
            if (engine.render.helicopter.m_End && m_Menus[m_MenuDepth].name == "ingame")
            {
                m_Menu0Selected = 4;
            }

	    }
        
    }
}
