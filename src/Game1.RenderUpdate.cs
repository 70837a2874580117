/*
 * Renders one frame from a snapshot held in a ring of data-queue slots, which are guarded by
 * m_UpdateMutex. RenderUpdate uses the slot at m_DataQueueRender only when it is marked full, and
 * copies its camera and light matrices into locals. It then draws a shadow target, a reflection
 * target and the main scene into terrainTargetX. That scene is downsampled, blurred across the two
 * HDRTexture targets and tone-mapped into mainRenderTarget, and then particles and, outside the
 * menu, reticle, hit and grenade indicators, frag count and map are drawn on top. Last, the slot
 * is marked empty and the read index advances.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using fenvoTo.engine;
using fenvoTo.engine.math;
using fenvoTo.engine.input;
using fenvoTo.engine.render;
using fenvoTo.engine.level;
#endregion

namespace fenvoTo
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    /// 
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Returns false without drawing when the current slot is not full; m_DataQueueRender is
        /// then left unchanged, so the next call checks the same slot again. Returns true after a
        /// whole frame, having moved the read index on by one.
        /// </summary>
        public bool RenderUpdate()
        {
            GameTime gameTime = GetGameTime();

            // TotalGameTime.Seconds is only the 0-59 seconds component, but any change in it still
            // marks a new second: going from 12.9 s to 13.0 s changes it from 12 to 13. When that
            // happens, each running counter is published to its displayed value and reset.
            if (m_secoundsCount != gameTime.TotalGameTime.Seconds)
            {
                m_secoundsCount = gameTime.TotalGameTime.Seconds;


                m_fpsRender = m_fpsRenderCount;
                m_fpsUpdate = m_fpsUpdateCount;
                m_terrainUpdate = m_terrianUpdateCount;
                m_fpsRenderCount = 0;
                m_fpsUpdateCount = 0;
                m_terrianUpdateCount = 0;

                m_utility0Update = m_utility0UpdateCount;
                m_utility1Update = m_utility1UpdateCount;
                m_utility0UpdateCount = 0;
                m_utility1UpdateCount = 0;

                m_numRenderMiss = m_numRenderMissCount;
                m_numRenderMissCount = 0;
            }

            // Counted before the queue check, so calls that end as render misses are included in
            // m_fpsRender as well as in m_numRenderMiss.
            m_fpsRenderCount++;


            // The read index and the slot status are read under the mutex that the producer of the
            // slots also takes.
            m_UpdateMutex.WaitOne();

                int currentDataQueue = m_DataQueueRender;

                // A slot that is not full has no finished snapshot yet, so the mutex is released
                // before the early return and the call is counted as a miss.
                if (m_DataQueue[currentDataQueue].status != DATA_QUEUE_FULL)
                {
                    m_numRenderMissCount++;
                    m_UpdateMutex.ReleaseMutex();
                    return false;
                }

                // Copying the snapshot into locals lets every draw below run after the mutex is
                // released.
                float yaw = m_DataQueue[currentDataQueue].yaw;
                Vector3 eyePos = m_DataQueue[currentDataQueue].eyePos;
                Vector3 lookAt = m_DataQueue[currentDataQueue].lookAt;
                Matrix world = m_DataQueue[currentDataQueue].world;
                Matrix view = m_DataQueue[currentDataQueue].view;
                Matrix proj = m_DataQueue[currentDataQueue].projection;
                Matrix textureProj = m_DataQueue[currentDataQueue].textureProj;
                Matrix reflection = m_DataQueue[currentDataQueue].reflection;
                Matrix lightView = m_DataQueue[currentDataQueue].lightView;
                Matrix lightProj = m_DataQueue[currentDataQueue].lightProj;
                Matrix lightView0 = m_DataQueue[currentDataQueue].lightView0;
                Matrix lightView1 = m_DataQueue[currentDataQueue].lightView1;
                Matrix lightProj0 = m_DataQueue[currentDataQueue].lightProj0;
                Matrix lightProj1 = m_DataQueue[currentDataQueue].lightProj1;
                Matrix mapMatrix = m_DataQueue[currentDataQueue].mapMatrix;
                Matrix markerMatrix = m_DataQueue[currentDataQueue].markerMatrix;
                Plane nearPlane = m_DataQueue[currentDataQueue].nearPlane;
                float globalTime = m_DataQueue[currentDataQueue].gameTime;

            m_UpdateMutex.ReleaseMutex();



            // Bloom and blur constants are set again on every frame. The two Gaussian scales work
            // out to 1/512 and 1/256.
            effectParams.m_fBloomThresh.SetValue(.25f);
            effectParams.m_hGaussianScale.SetValue(0.001953125f);
            effectParams.m_vGaussianScale.SetValue(0.00390625f);
            effectParams.m_fBloomIntensity.SetValue(.75f);
            effectParams.m_fBaseIntensity.SetValue(1.0f);
            effectParams.m_fBloomSaturation.SetValue(.75f);
            effectParams.m_fBaseSaturation.SetValue(.20f);

            effectParams.m_vecAmbientLight.SetValue(m_Ambient);
            effectParams.m_vecDiffuseLight.SetValue(m_Diffuse);
            effectParams.m_fIndicatorAlpha.SetValue(1.0f);
            effectParams.m_fDamageBlend.SetValue(1.0f);
            // A new random value goes to the shader on each frame.
            effectParams.m_fRand.SetValue((float)rand.NextDouble());

            // The eye position is sent as a point, with W set to 1.
            Vector4 eyePosTmp = new Vector4(eyePos.X, eyePos.Y, eyePos.Z, 1.0f);
            effectParams.m_vecEyePos.SetValue(eyePosTmp);

            // The wind position is taken from Huey.m_HeliPos on each frame.
            effectParams.m_vecWindPos.SetValue(Huey.m_HeliPos);

            //Calc Quantized eye pos to use for z offset
            Vector4 vNormal = Vector4.Zero;
            // The near plane is packed as (normal.X, normal.Y, normal.Z, D).
            vNormal.X = nearPlane.Normal.X;
            vNormal.Y = nearPlane.Normal.Y;
            vNormal.Z = nearPlane.Normal.Z;
            vNormal.W = nearPlane.D;
            effectParams.m_vecNearPlane.SetValue(vNormal);
            // The eye is snapped to a 64-unit grid in X and Z, and the cast truncates toward zero.
            // For an eye at X=130, Z=-70 this gives x=2, z=-1, so vEye=(128,0,-64), and after
            // doubling (256,0,-128).
            int x = (int)(eyePosTmp.X / 64f);
            int z = (int)(eyePosTmp.Z / 64f);
            Vector3 vEye = Vector3.Zero;
            vEye.X = x * 64;
            vEye.Z = z * 64;
            vEye.Y = 0;

            vEye *= 2;

            Vector4 vEyeQuant = Vector4.Zero;
            // W is the negative dot product of the plane normal with the snapped, doubled point.
            // The result is a plane with the near plane's normal passing through that point, so it
            // only changes when the eye crosses a grid cell.
            vEyeQuant.W = -Vector3.Dot(nearPlane.Normal, vEye);
            vEyeQuant.X = nearPlane.Normal.X;
            vEyeQuant.Y = nearPlane.Normal.Y;
            vEyeQuant.Z = nearPlane.Normal.Z;
            effectParams.m_vecQuantizedEyePos.SetValue(vEyeQuant);


            effectParams.m_vecVisability.SetValue(m_Visability);

            // Light position, direction and ambient displacement are read straight from the slot
            // rather than from the locals copied above.
            effectParams.m_vecLightPos.SetValue(m_DataQueue[currentDataQueue].lightPos);
            effectParams.m_vecLightDir.SetValue(m_DataQueue[currentDataQueue].lightDir);
            effectParams.m_uvDisplacement.SetValue(m_DataQueue[currentDataQueue].ambientDisplacement);

            // zoomBlur eases toward 1 while sighted and not reloading, and toward 0 otherwise. The
            // lerp amount is elapsed milliseconds times 0.005, so a 16 ms frame uses 0.08.
            if (engine.input.input.GetSighted() && !weapon.m_Reloading)
                zoomBlur = math.fltLerp(zoomBlur, 1.0f, GetGameTime().ElapsedRealTime.Milliseconds * 0.005f);
            else
                zoomBlur = math.fltLerp(zoomBlur, 0.0f, GetGameTime().ElapsedRealTime.Milliseconds * 0.005f);

            effectParams.m_bSighted.SetValue(zoomBlur);




            //Pre Render Pass
            graphics.GraphicsDevice.VertexTextures[0] = heightMap;
            graphics.GraphicsDevice.VertexTextures[1] = windTex;
            // Both light view-projection products are set before the shadow pass so the casters
            // drawn into shadowTex use them.
            effectParams.m_matLightViewProj0.SetValue(lightView0 * lightProj0);
            effectParams.m_matLightViewProj1.SetValue(lightView1 * lightProj1);

            graphics.GraphicsDevice.RenderState.FillMode = FillMode.Solid;



            //Set viewing direction
            Vector3 viewingDir = lookAt - eyePos;
            // The normalized view direction is used later only to choose the tone-map exposure.
            viewingDir.Normalize();


            // The shadow pass clears shadowTex to white and draws each caster with pass id 2,
            // culling counter-clockwise faces.
            graphics.GraphicsDevice.SetRenderTarget(0, shadowTex);
            graphics.GraphicsDevice.DepthStencilBuffer = shadowDepth;
            graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Graphics.Color.White,
                1.0f, 0);

            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;


            // Blending is off for the shadow casters.
            GetDevice().RenderState.AlphaBlendEnable = false;
            Tree.Draw(m_GameTime, eyePos, 2, currentDataQueue);
            CanPlants.Draw(2, currentDataQueue);
            Racks.Draw(2, currentDataQueue);
            Shed.Draw(2, currentDataQueue);
            MGNest.Draw(2, currentDataQueue);
            Cabins.Draw(2, currentDataQueue);
            Farmers.Draw(2, currentDataQueue);
            Huey.Draw(2, currentDataQueue);


            Color ClearColor = Microsoft.Xna.Framework.Graphics.Color.DarkSlateGray;

            // The reflection target is cleared to DarkSlateGray. It culls the opposite face from
            // the other passes and puts the reflection matrix in front of view and projection.
            graphics.GraphicsDevice.SetRenderTarget(0, reflectTex);
            graphics.GraphicsDevice.DepthStencilBuffer = reflectDepth;
            graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, ClearColor, 1.0f, 0);
            
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
            worldViewProjection = reflection * view * proj;
            effectParams.m_matWorldViewProj.SetValue(worldViewProjection);
            effectParams.m_matViewProj.SetValue(view * proj);


            SkyBox.Draw(gameTime, eyePos, engine.render.skybox.RENDER_PASS_REFLECT);

            // Terrain is drawn only once TerrianInitalized is set, here and in the main pass.
            if (TerrianInitalized)
            {
                effectParams.m_ColorMap1.SetValue(m_TerrianMap);
                Terrian.Draw(gameTime, engine.render.TC.RENDER_REFLECT);
            }

            // Racks is the only object drawn with pass id 3 into the reflection target.
            Racks.Draw(3, currentDataQueue);

            // The main scene goes into terrainTargetX, cleared to 100000 in every channel, with
            // combineDepth as its depth buffer. The HDR chain reads this target later.
            graphics.GraphicsDevice.SetRenderTarget(0, terrainTargetX);
            graphics.GraphicsDevice.DepthStencilBuffer = combineDepth;
            Vector4 clearColor = new Vector4(100000, 100000, 100000, 100000);
            graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, clearColor, 1, 0);

            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            worldViewProjection = view * proj;
            effectParams.m_matWorld.SetValue(world);
            effectParams.m_matWorldViewProj.SetValue(worldViewProjection);

            // The sky box is drawn before the terrain in the main pass, as in the reflection pass.
            SkyBox.Draw(gameTime, eyePos, engine.render.skybox.RENDER_PASS_NORMAL);



            worldViewProjection = view * proj;
            effectParams.m_matWorldViewProj.SetValue(worldViewProjection);

            // The light and texture-projection matrices have to be set before the terrain and
            // objects that sample shadowTex.
            effectParams.m_matLightViewProj.SetValue(lightView * lightProj);
            effectParams.m_matTexProj.SetValue(lightView * lightProj * textureProj);

            effectParams.m_matTexProj0.SetValue(lightView0 * lightProj0 * textureProj);
            effectParams.m_matTexProj1.SetValue(lightView1 * lightProj1 * textureProj);

            effectParams.m_ColorMap1.SetValue(m_TerrianMap);
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            if (TerrianInitalized)
            {
                // The shadow render target has been switched away by this point, so its texture
                // can be bound as ColorMap0.
                effectParams.m_ColorMap0.SetValue(shadowTex.GetTexture());
                Terrian.Draw(gameTime, engine.render.TC.RENDER_NORMAL);
            }


            // Colour writes and depth read and write are turned on explicitly before the object
            // draws.
            graphics.GraphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.All;
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

            Matrix scale;
            scale = Matrix.CreateScale(1.0f, 1.0f, 1.0f);

            effectParams.m_ColorMap0.SetValue(shadowTex.GetTexture());

            

            // Objects are drawn with pass id 1. ColorMap0 is set back to the shadow texture before
            // Tree and CanPlants, after other draws that may have changed it.
            Farmers.Draw(1, currentDataQueue);
            Huey.Draw(1, currentDataQueue);
            Racks.Draw(1, currentDataQueue);
            Shed.Draw(1, currentDataQueue);
            LandMines.Draw(1, currentDataQueue);
            MGNest.Draw(1, currentDataQueue);
            Cabins.Draw(1, currentDataQueue);
            grenade.Draw(1, currentDataQueue);
            rpg.Draw(1, currentDataQueue);
            FPS.Draw(1, currentDataQueue);
            effectParams.m_ColorMap0.SetValue(shadowTex.GetTexture());
            Tree.Draw(m_GameTime, eyePos, 1, currentDataQueue);
            
            if (TerrianInitalized)
            {
                // Vertex texture 0 is switched to the terrain's own height map for the grass. It
                // stays that way until the start of the next frame's pre-render pass.
                GetDevice().VertexTextures[0] = Terrian.GetHeightMap();
                Grass.DrawGrid(gameTime, 1.0f, currentDataQueue);
            }

            effectParams.m_ColorMap0.SetValue(shadowTex.GetTexture());
            CanPlants.Draw(1, currentDataQueue);

            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            // Water uses world times view times projection, and samples m_TerrianMap1 together
            // with the reflection texture rendered above.
            worldViewProjection = world * view * proj;
            effectParams.m_matWorldViewProj.SetValue(worldViewProjection);
            effectParams.m_matTexProj.SetValue(view * proj * textureProj);
            effectParams.m_ColorMap0.SetValue(m_TerrianMap1);
            effectParams.m_ColorMap1.SetValue(reflectTex.GetTexture());
            Water.Draw(gameTime);
            Particles.Draw(1, currentDataQueue);

            //HDR Post Processing
            //Downsample Diffuse for Blur
            graphics.GraphicsDevice.SetRenderTarget(0, HDRTexture[0]);
            // Each post-process step draws a two-triangle strip from postVertBuff with cull
            // disabled. The scene is downsampled into HDRTexture[0].
            graphics.GraphicsDevice.DepthStencilBuffer = HDRDepth;
            graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Graphics.Color.CornflowerBlue, 1.0f, 0);
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
            scale = Matrix.CreateScale(1.0f, 1.0f, 1.0f);
            effectParams.m_matWorld.SetValue(scale);
            graphics.GraphicsDevice.VertexDeclaration = postVertexDeclaration;
            graphics.GraphicsDevice.Vertices[0].SetSource(postVertBuff, 0, VERT_POS_NORM_COLOR_TEX1.SizeInBytes);
            effectParams.m_ColorMap0.SetValue(terrainTargetX.GetTexture());
            effect.CurrentTechnique = effectParams.m_T_HDRDownSample;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                pass.End();
            }
            effect.End();

            //Horizontal Blur
            graphics.GraphicsDevice.SetRenderTarget(0, HDRTexture[1]);
            // The horizontal blur reads HDRTexture[0] and writes HDRTexture[1]. The two targets
            // alternate so that no texture is sampled while it is the bound target.
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
            effectParams.m_matWorld.SetValue(scale);
            graphics.GraphicsDevice.VertexDeclaration = postVertexDeclaration;
            graphics.GraphicsDevice.Vertices[0].SetSource(postVertBuff, 0, VERT_POS_NORM_COLOR_TEX1.SizeInBytes);
            effectParams.m_ColorMap0.SetValue(HDRTexture[0].GetTexture());
            effect.CurrentTechnique = effectParams.m_T_HDRGaussianBlurHorz;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                pass.End();
            }
            effect.End();

            //Vertical Blur
            graphics.GraphicsDevice.SetRenderTarget(0, HDRTexture[0]);
            // The vertical blur writes back into HDRTexture[0], reusing the vertex declaration,
            // source and cull state from the horizontal step.
            effectParams.m_ColorMap0.SetValue(HDRTexture[1].GetTexture());
            effect.CurrentTechnique = effectParams.m_T_HDRGaussianBlurVert;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                pass.End();
            }
            effect.End();

            //Tone Map
            graphics.GraphicsDevice.SetRenderTarget(0, mainRenderTarget);
            // The tone-map step combines the unblurred scene in terrainTargetX with the blurred
            // HDRTexture[0] into mainRenderTarget, and puts combineDepth back as the depth buffer.
            graphics.GraphicsDevice.DepthStencilBuffer = combineDepth;
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
            Vector3 lightDirNorm = new Vector3(m_LightDir.X, m_LightDir.Y, m_LightDir.Z);
            // Exposure is 2.5 times the dot of m_LightDir with the view direction, clamped to
            // [1.5, 2.0]. A dot of 0.7 gives 1.75, a dot of 1 gives 2.5 and is capped at 2.0, and
            // any dot of 0.6 or less gives 1.5.
            float ExpoLevel = Vector3.Dot(lightDirNorm, viewingDir) * 2.5f;
            if (ExpoLevel > 2.0f)
                ExpoLevel = 2.0f;
            if (ExpoLevel < 1.5f)
                ExpoLevel = 1.5f;

            // DamageBlend is 0.0175 times health, capped at 1, so any health of about 57.14 or
            // more gives 1 and a health of 40 gives 0.7.
            float DamageBlend = 0.0175f * fps.GetHealth();
            if (DamageBlend > 1.0f)
                DamageBlend = 1.0f;

            effectParams.m_fDamageBlend.SetValue(DamageBlend);
            effectParams.m_fExposureLevel.SetValue(ExpoLevel);
            effectParams.m_ColorMap0.SetValue(terrainTargetX.GetTexture());
            effectParams.m_ColorMap1.SetValue(HDRTexture[0].GetTexture());
            effect.CurrentTechnique = effectParams.m_T_HDRToneMap;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                pass.End();
            }
            effect.End();

            effectParams.m_ColorMap0.SetValue(terrainTargetX.GetTexture());
            effectParams.m_ColorMap1.SetValue(HDRTexture[0].GetTexture());

            //Draw Particles After HDR
            Particles.Draw(5, currentDataQueue);
            
            
           
            // Particles are drawn with pass id 5 and then pass id 1 on top of the tone-mapped
            // image. Pass 1 was also drawn before the HDR chain.
            Particles.Draw(1, currentDataQueue);
            



            // The reticle is drawn only outside the menu and while the run input is not active.
            if (!m_InMenu)
            {
                if (!engine.input.input.GetRun())
                {
                    bool isRPG = false;

                    // When m_CurWeapon is 1 the secondary weapon decides the RPG reticle;
                    // otherwise the primary weapon does.
                    if (fps.m_CurWeapon == 1)
                    {
                        if (fps.GetSecWeapon().Type == weapon.TYPE_RPG)
                            isRPG = true;
                    }
                    else
                    {
                        if (fps.GetWeapon().Type == weapon.TYPE_RPG)
                            isRPG = true;
                    }

                    // The reticle scale eases toward 0.08, with an amount equal to the snapshot's
                    // game time times 0.01.
                    m_ReticleScale = math.fltLerp(m_ReticleScale, 0.08f, globalTime * .01f);

                    float aspect = 1.7777778f;
                    float scaleX = m_ReticleScale;
                    // Y is stretched by 16/9 so the quad is not squashed on a widescreen target.
                    float scaleY = m_ReticleScale * aspect;

                    GetDevice().RenderState.AlphaBlendEnable = false;
                    // The reticle uses alpha testing with blending off.
                    GetDevice().RenderState.AlphaTestEnable = true;
                    effect.CurrentTechnique = effectParams.m_T_DrawReticle;
                    scale = Matrix.CreateScale(scaleX, scaleY, 1.0f);
                    effectParams.m_matWorld.SetValue(scale);
                    graphics.GraphicsDevice.VertexDeclaration = postVertexDeclaration;
                    graphics.GraphicsDevice.Vertices[0].SetSource(postVertBuff, 0, VERT_POS_NORM_COLOR_TEX1.SizeInBytes);
                    effect.Begin();

                    // The base reticle is hidden while sighted. The hit marker below is drawn
                    // whenever m_ShowReticleHitTimer is zero or more, sighted or not.
                    if (!engine.input.input.GetSighted())
                    {
                        if (isRPG)
                            effectParams.m_ColorMap0.SetValue(m_ReticleTexRPG);
                        else
                            effectParams.m_ColorMap0.SetValue(m_ReticleTex);
                        foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                        {
                            pass.Begin();
                            graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                            pass.End();
                        }
                    }

                    if (fps.m_ShowReticleHitTimer >= 0)
                    {
                        effectParams.m_ColorMap0.SetValue(m_ReticleTexHit);
                        foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                        {
                            pass.Begin();
                            graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                            pass.End();
                        }
                    }
                    effect.End();
                }
            }

            if (!m_InMenu)
            {
                float indicatorAspect = 1.7777778f;
                float indicatorScaleX = 0.8f;
                float indicatorScaleY = 0.8f * indicatorAspect;


                GetDevice().RenderState.AlphaBlendEnable = true;
                GetDevice().RenderState.AlphaTestEnable = false;
                effect.CurrentTechnique = effectParams.m_T_DrawReticle;
                Matrix indScale = Matrix.CreateScale(indicatorScaleX, indicatorScaleY, 1.0f);

                effectParams.m_ColorMap0.SetValue(m_HitIndicatorTex);
                graphics.GraphicsDevice.VertexDeclaration = postVertexDeclaration;
                // Hit indicators switch the vertex source to postVertBuffHit and turn on alpha
                // blending.
                graphics.GraphicsDevice.Vertices[0].SetSource(postVertBuffHit, 0, VERT_POS_NORM_COLOR_TEX1.SizeInBytes);
                effect.Begin();

                // Each of the 16 indicator slots with alpha above zero is drawn with its own
                // matrix times indScale and its own alpha. Drawing the first one moves the hit
                // tutorial from READY to DRAW.
                for (int i = 0; i < 16; i++)
                {
                    if (m_HitIndicatorAlphas[i] > 0)
                    {
                        effectParams.m_fIndicatorAlpha.SetValue(m_HitIndicatorAlphas[i]);
                        effectParams.m_matWorld.SetValue(m_HitIndicators[i] * indScale);
                        foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                        {
                            pass.Begin();
                            graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                            pass.End();
                        }

                        if (m_HitTutorial == TUTORIAL_READY)
                            m_HitTutorial = TUTORIAL_DRAW;
                    }
                }

                effect.End();
            }

            if (!m_InMenu)
            {
                float grenadeAspect = 1.7777778f;
                float grenadeScaleX = 0.8f;
                float grenadeScaleY = 0.8f * grenadeAspect;

                
                // This block relies on the reticle technique, the postVertBuffHit vertex source
                // and the blending state left by the hit-indicator block just above, which always
                // runs under the same condition.
                Matrix indScale = Matrix.CreateScale(grenadeScaleX, grenadeScaleY, 1.0f);
                effectParams.m_ColorMap0.SetValue(m_GrenadeHitTex);
                

                effectParams.m_fIndicatorAlpha.SetValue(1.0f);

                // One Begin covers both the grenade markers and the frag count, ending at the
                // single End below.
                effect.Begin();

                // Each of the 4 grenade-hit slots marked valid is drawn at its matrix. The first
                // one drawn moves the grenade tutorial from READY to DRAW.
                for (int i = 0; i < 4; i++)
                {
                    if (engine.render.grenade.m_GrenadeHit[i].valid)
                    {
                        effectParams.m_matWorld.SetValue(engine.render.grenade.m_GrenadeHit[i].mat * indScale);
                        foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                        {
                            pass.Begin();
                            graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                            pass.End();
                        }

                        if (m_GrenadeTutorial == TUTORIAL_READY)
                            m_GrenadeTutorial = TUTORIAL_DRAW;
                    }
                }

                // The frag count quad is 0.16 wide and about 0.0825 tall (1.4222 times 0.058),
                // placed at (0.475, -0.74), and drawn from postVertBuff again.
                indScale = Matrix.CreateScale(grenadeScaleX * 0.2f, grenadeScaleY * 0.058f, 1.0f);
                indScale.Translation = new Vector3(0.475f, -0.74f, 0.0f);
                effectParams.m_matWorld.SetValue(indScale);

                // The frag count texture follows the current weapon type: the RPG count for an RPG
                // and the other count for any other weapon.
                if (fps.GetCurWeaponType() != fenvoTo.engine.render.weapon.TYPE_RPG)
                    effectParams.m_ColorMap0.SetValue(m_FragCount556);
                else
                    effectParams.m_ColorMap0.SetValue(m_FragCountRPG);

                graphics.GraphicsDevice.VertexDeclaration = postVertexDeclaration;
                graphics.GraphicsDevice.Vertices[0].SetSource(postVertBuff, 0, VERT_POS_NORM_COLOR_TEX1.SizeInBytes);

                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                    pass.End();
                }

                effect.End();
            }

            if (!m_InMenu)
            {
                Vector2 textureOffset = Vector2.Zero;

                // The eye X and Z are divided by 65536 to get the map texture offset, so X=32768
                // gives 0.5.
                float scale1 = 1.0f / 65536;
                textureOffset.X = eyePos.X * scale1;
                textureOffset.Y = eyePos.Z * scale1;

                effectParams.m_vecTextureOffset.SetValue(textureOffset);
                effectParams.m_fPlantAlpha.SetValue(canplants.m_PalntActive);
                effectParams.m_ColorMap0.SetValue(m_MapTex);
                effectParams.m_ColorMap1.SetValue(m_MapMarkerTex);
                effectParams.m_ColorMap2.SetValue(m_MapMarkerTex0);

                effect.CurrentTechnique = effectParams.m_T_DrawMap;
                effectParams.m_matWorld.SetValue(mapMatrix);
                graphics.GraphicsDevice.VertexDeclaration = postVertexDeclaration;
                graphics.GraphicsDevice.Vertices[0].SetSource(postVertBuff, 0, VERT_POS_NORM_COLOR_TEX1.SizeInBytes);
                effect.Begin();
                int index = 0;
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    // Pass 0 draws with mapMatrix. markerMatrix is set before pass 1 begins and
                    // stays in use for any later passes.
                    if (index == 1)
                        effectParams.m_matWorld.SetValue(markerMatrix);

                    pass.Begin();
                    graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                    pass.End();

                    index++;
                }

                effect.End();
             }

             // m_CurrentMainRenderTarget alternates between 0 and 1 on each completed frame.
             m_CurrentMainRenderTarget++;
             
             if( m_CurrentMainRenderTarget > 1 )
                m_CurrentMainRenderTarget = 0;

             // The slot is marked empty so it can be filled again; this write happens outside the
             // mutex.
             m_DataQueue[currentDataQueue].status = DATA_QUEUE_EMPTY;

             m_UpdateMutex.WaitOne();
             // The read index advances under the mutex and wraps to 0 at MAX_DATA_QUEUE.
             m_DataQueueRender++;
             if (m_DataQueueRender >= MAX_DATA_QUEUE)
                 m_DataQueueRender = 0;
             m_UpdateMutex.ReleaseMutex();


            return true;
        }
    }
}
