using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using fenvoTo.engine.render;
using fenvoTo.engine.input;

namespace fenvoTo
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        protected override void Draw(GameTime gameTime)
        {
            // if the game is exiting do not draw any more frames
            if (m_GameExit)
            {
                base.Draw(gameTime);
                return;
            }

            if (m_InMenuLoad)
            {
                if (TerrianInitalized)
                {
                    // The title screen stays up until a controller has been chosen; after that
                    // this branch falls through to the normal frame path.
                    if (!engine.input.input.m_ControllerSet)
                    {
                        effectParams.m_vecTextureOffset.SetValue(new Vector2(0, 0));
                        Draw2D(m_StartScreen);

                        // draw the press start blinker
                        blinkPressStart += (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;
                        // The timer runs in seconds over a one-second cycle: the text is hidden
                        // for the first half, shown for the second half, then the timer resets.
                        if (blinkPressStart > 1.0f)
                        {
                            blinkPressStart = 0.0f;
                        }
                        else if (blinkPressStart > 0.5f)
                        {
                            Vector2 pos = new Vector2(graphics.GraphicsDevice.Viewport.Width / 2f, graphics.GraphicsDevice.Viewport.Height / 1.5f);
                            //center on the string minus half the string width
                            pos.X -= 72;

                            spriteBatch.Begin();
                            spriteBatch.DrawString(Font1, "Press Start", pos, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                            spriteBatch.End();
                        }
                        
                        base.Draw(gameTime);
                        return;
                    }
                }
                else
                {
                    // Until the terrain is initialized, only the loading image is drawn each
                    // frame.
                    effectParams.m_vecTextureOffset.SetValue(new Vector2(0, 0));
                    Draw2D(m_Loading00);
                    base.Draw(gameTime);
                    return;
                }
            }

            if (TerrianInitalized && init)
            {
                // While rendering is frozen or the guide is open, no new frame is produced and the
                // current target is presented again.
                if (m_FreezeRender || m_GuideActive)
                {
                    PresentBackBuffer(m_CurrentMainRenderTarget);
                }
                else if (RenderUpdate())
                {
                    // The frame shown is the buffer not being rendered into now, so the index
                    // alternates between 0 and 1: current 0 shows 1, current 1 shows 0.
                    int drawBuffer = m_CurrentMainRenderTarget - 1;
                    if (drawBuffer < 0)
                        drawBuffer = 1;
                    // Here we copy the current render targets and use them as textures when we draw
                    // our full screen buffer
                    PresentBackBuffer(drawBuffer);

                    if (m_InMenu)
                    {
                        // lock the mutex to make sure all game data has been updated
                        m_UpdateMutex.WaitOne();
                        // Only the queue index is read under the mutex, so the menu draws from one
                        // consistent data slot while the lock is held as briefly as possible.
                        int dataindex = m_DataQueueRender;
                        m_UpdateMutex.ReleaseMutex();
                        DrawMenu(dataindex);
                    }
                } else
                    PresentBackBuffer(m_CurrentMainRenderTarget);

                base.Draw(gameTime);

                // some devices need to see the render target preapred prior to rendering
                m_RenderPresented = true;
            }
            else
            {
                base.Draw(gameTime);
            }
        }

        private void DrawStatistics(Vector3 dir)
        {
            spriteBatch.Begin();
            String report;

            report = "FPS Render = " + m_fpsRender.ToString() + 
            "\nStickRightLR = " + engine.input.input.stickInput.X.ToString() + 
            "\nStickRightUD = " + engine.input.input.stickInput.Y.ToString() + 
            "\nPos = " + engine.input.fps.GetEyePos().ToString() + 
            "\nHeliYaw = " + helicopter.m_HeliYaw.ToString() + 
            "\nfpsYaw = " + FPS.GetYaw() + 
            "\nRender Misses = " + m_numRenderMiss.ToString() +
            "\nFPS Update = " + m_fpsUpdate.ToString() +  
            "\nTerrain Update = " + m_terrainUpdate.ToString() + 
            "\nUtility 0 Update = " + m_utility0Update.ToString() + 
            "\nUtility 1 Update = " + m_utility1Update.ToString() + 
            "\nMode Dis = " + engine.input.fps.GetMoveDis();

            Vector2 pos = new Vector2(220, 401);
            // The pos vector is passed as the origin, so it offsets the text from FontPos rather
            // than placing it there.
            spriteBatch.DrawString(Font1, report, FontPos, Color.Yellow, 0, pos, 0.45f, SpriteEffects.None, 0.5f);
            spriteBatch.End();
        }

        private void DrawSecondViewport(Texture2D sprite)
        {
            // draw the pip rectangle onto the back buffer
            Rectangle rectangle = new Rectangle(
                PIPViewport.X,
                PIPViewport.Y,
                PIPViewport.Width,
                PIPViewport.Height);

            // With no blending, the picture-in-picture image replaces the back buffer pixels under
            // its rectangle, whatever its alpha.
            spriteBatch.Begin(SpriteBlendMode.None);
            spriteBatch.Draw(sprite,
                rectangle,
                Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Returns a matrix for the specified light position that
        /// results in a spot cone just wide enough to enclose the
        /// specified bounding sphere.
        /// </summary>
        private static Matrix CalcLightProjection(
            Vector3 lightPos, BoundingSphere bounds, Vector2 viewport)
        {
	        // Set up matrix to position light at sphere center and
	        // point toward sphere center.
            Vector3 directionToTarget = lightPos - bounds.Center;

            // Crossing the light direction with Up and then crossing the direction with that
            // result gives a vector perpendicular to the direction, in the plane that contains Up.
            // This needs the direction not to be parallel to Up.
            Vector3 n = Vector3.Cross(directionToTarget, Vector3.Up);
            n = Vector3.Cross(directionToTarget, n);
            n.Normalize();

            // Scaled to the radius, the vector reaches from the center to the sphere's silhouette
            // edge as seen from the light.
            n *= bounds.Radius;

	        // Set the SpotAngle to encompass the full cone of the
	        // bounding sphere.
            Vector3 coneEdge = lightPos - (bounds.Center + n);
            float lightDistance = directionToTarget.Length();
            // The angle to the silhouette edge is half the cone, so it is doubled to get the full
            // field of view.
            float SpotAngle = (float)engine.math.math.AngleBetweenVectors(
                -directionToTarget, -coneEdge) * 2;

            // Set the near plane according to the sphere size and distance.
            float zNear = lightDistance - bounds.Radius;
            // The near and far planes tightly bracket the sphere along the light's view. For
            // example, at distance 10 with radius 2, the range is 8 to 12.
            float zFar = lightDistance + bounds.Radius;

            // Make sure the spot light doesn't go beyond 180 degrees, or the
            // projection matrix will get clipped in outside the valid range.
            SpotAngle = MathHelper.Clamp(SpotAngle, 0.01f, 179.99f);

            // Alsom make sure that the near plane doesn't get less than
            // some small minimum, as this can cause a non-linear depth
            // distribution, which can cause all kinds of rendering artifacts.
            zNear = MathHelper.Max(zNear, 0.01f);

            // Set up a perspective field-of-view matrix to encompass the sphere.
            return Matrix.CreatePerspectiveFieldOfView(
                SpotAngle, viewport.X/viewport.Y, zNear, zFar);
        }
    }
}
