/*
 * Runs a fixed pool of grenades: Throw claims a free slot, Update advances each grenade's delay,
 * fuse, flight and explosion every frame, and Draw renders the live ones. Initialize must run
 * first, because it loads the model and texture, binds every mesh part to the shared game effect,
 * and takes the cue and category from Game1's ambient audio. Update also rebuilds up to four
 * hit-marker rotations each frame for nearby grenades. Reset frees all slots and markers without
 * touching the loaded assets.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace fenvoTo.engine.render
{
    public class grenade
    {
        /// <summary>
        /// Draw sets a technique only for the NORMAL and SHADOW passes, so REFLECT keeps whatever
        /// technique is already set.
        /// </summary>
        public const int RENDER_PASS_NORMAL = 1;
        public const int RENDER_PASS_SHADOW = 2;
        public const int RENDER_PASS_REFLECT = 3;

        /// <summary>
        /// When all eight slots are in use, Throw returns without claiming anything, so the throw
        /// is lost.
        /// </summary>
        public const int NUM_GRENADES = 8;

        public static GrenadeStruct[] m_Grenades = new GrenadeStruct[NUM_GRENADES];

        private static Model m_GrenadeModel;
        private static Matrix[] m_GrenadeTransforms;
        private static Texture2D m_GrenadeTexture;

        /// <summary>
        /// This flag makes the audio handles get fetched only once, while the model and texture are
        /// loaded again on every Initialize call.
        /// </summary>
        static bool m_SoundInit = false;
        static AudioEngine       m_AudioEngine;
        static SoundBank         m_SoundBank;
        static WaveBank          m_WaveBank;
        static Cue               m_GrenadeCue;
        static AudioCategory     m_GrenadeCategory;
        static AudioListener     m_AL = new AudioListener();
        static AudioEmitter      m_AE = new AudioEmitter();

        /// <summary>
        /// Update clears these every frame and then refills them from grenades within 900 units.
        /// </summary>
        public static GrenadeHitStruct[] m_GrenadeHit = new GrenadeHitStruct[4];

        //**************************************************************
        public static void Initialize()
        {
            m_GrenadeModel = Program.GetGame().Content.Load<Model>("models\\Weapons\\grenade");
            m_GrenadeTexture = Program.GetGame().Content.Load<Texture2D>("textures\\grenade");
	
            if ( m_SoundInit == false  )
            {
                m_AudioEngine = Game1.m_AmbientEngine;
                m_SoundBank   = Game1.m_AmbientSoundBank;
                m_WaveBank    = Game1.m_AmbientWaveBank;

                // This is only the first cue, because each explosion in Update fetches a fresh
                // one.
                m_GrenadeCue  = m_SoundBank.GetCue("grenade00");
                m_GrenadeCategory = m_AudioEngine.GetCategory("Grenade");
            }
            m_SoundInit = true;
	
            m_GrenadeTransforms = new Matrix[m_GrenadeModel.Bones.Count];
            m_GrenadeModel.CopyAbsoluteBoneTransformsTo(m_GrenadeTransforms);

            foreach (ModelMesh mesh in m_GrenadeModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // All mesh parts share one effect, which lets Draw set parameters and commit
                    // them on that single effect.
                    meshPart.Effect = Game1.GetEffect();
                }
            }

            Matrix mat = Matrix.Identity;

            for (int i = 0; i < m_GrenadeModel.Bones.Count; i++)
            {
                m_GrenadeTransforms[i] = m_GrenadeTransforms[i] * mat;
            }

            for ( int i = 0; i < NUM_GRENADES; i++ )
            {
                m_Grenades[i].use   = false;
                m_Grenades[i].mine  = false;
                m_Grenades[i].timer = 0.0f;
                m_Grenades[i].pos   = Vector3.Zero;
            }

            for (int i = 0; i < 4; i++)
            {
                m_GrenadeHit[i].valid = false;
                m_GrenadeHit[i].mat   = Matrix.Identity;
            }
        }
        //**************************************************************
        public static void Reset()
        {
            for ( int i = 0; i < NUM_GRENADES; i++ )
            {
                m_Grenades[i].use    = false;
                m_Grenades[i].mine   = false;
                m_Grenades[i].timer  = 0.0f;
            }
	
            for (int i = 0; i < 4; i++)
            {
                m_GrenadeHit[i].valid = false;
                m_GrenadeHit[i].mat = Matrix.Identity;
            }
        }
        //**************************************************************
        public static void Throw(Vector3 pos, Vector3 dir, float delay, bool mine, bool badguy)
        {
            // Takes the first slot that is not in use. Mines get a 4.5 fuse and thrown grenades
            // get 5.5, both counted down in Update's time step.
            for ( int i = 0; i < NUM_GRENADES; i++ )
            {
                if ( m_Grenades[i].use == false )
                {
	                m_Grenades[i].use    = true;
	                m_Grenades[i].mine   = mine;
	                m_Grenades[i].badguy = badguy;
	                m_Grenades[i].delay  = delay;
                    if ( mine == true )
                    {
                        m_Grenades[i].timer = 4.5f;
                    }
                    else
                    {
                        m_Grenades[i].timer = 5.5f;
                    }
	
                    m_Grenades[i].pos = pos;
	                // Speed grows with the upward part of dir. A flat unit dir gives 2.0 * 1400 =
	                // 2800, and dir (0.6,0.8,0) gives 2.8 * 1400 = 3920.
	                m_Grenades[i].vel = dir * ((dir.Y+2.0f)*1400.0f);
	                return;
                }
            }
        }
        //**************************************************************
        private static float tmpClosest = 0.0f;
        /// <summary>
        /// This is scratch space for the terrain normal that the heightmap query writes out, and
        /// every grenade shares it.
        /// </summary>
        private static Vector3 tmpNorm = new Vector3( 0, 1, 0 );
        public static void Update(float gameTime, int rqIndex)
        {
            Vector3 campos  = fenvoTo.engine.input.fps.GetEyePosAdjust();
            Vector3 lookAt  = Game1.m_DataQueue[rqIndex].lookAt;

            float yaw = Game1.FPS.GetYaw();
            float pitch = Game1.FPS.GetPitch();
            // The step comes from Game1.m_GameTime scaled by 0.0015, not from the gameTime
            // argument.
            float fDeltaTime = Game1.m_GameTime * 0.0015f;

	        Vector3 viewDir = lookAt - campos;
	        viewDir.Normalize();
	
	        // Markers are rebuilt from scratch, so a grenade that has gone or moved out of range
	        // loses its marker here.
	        for ( int j = 0; j < 4; j++ )
	        {
		        m_GrenadeHit[j].valid = false;
	        }
	
	        for ( int i = 0; i < NUM_GRENADES; i++ )
	        {
		        if ( m_Grenades[i].use == true )
		        {
			        // The delay runs out first, and the fuse, flight and rendering only begin once
			        // it drops below zero.
			        m_Grenades[i].delay -= fDeltaTime;

			        if ( m_Grenades[i].delay < 0.0f )
			        {
			            m_Grenades[i].timer -= fDeltaTime;
				        // The explosion frees the slot right away. A position below y = 0 counts
				        // as water and picks the second cue and the water particles.
				        if ( m_Grenades[i].timer < 0.0f )
				        {
					        m_Grenades[i].use = false;
					
					        if ( m_Grenades[i].pos.Y < 0 )
					        {
						        m_GrenadeCue = m_SoundBank.GetCue("grenade01");
						        particles.SpawnGrenadeInWater( m_Grenades[i].pos );
					        }
					        else
					        {
						        m_GrenadeCue = m_SoundBank.GetCue("grenade00");
						        particles.SpawnGrenadeExplosion ( m_Grenades[i].pos );
					        }

					        // AUDIO
					        Vector3 pos = m_Grenades[i].pos - campos;
					        float d;

					        // The listener sits at the origin with the emitter placed relative to
					        // the camera, so only the offset matters.
					        m_AL.Forward = viewDir;
					        m_AL.Position = Vector3.Zero;
					        m_AL.Up = Vector3.UnitY;
					        m_AE.Position = pos;
					
					        // Loudness falls off linearly. At 3000 units, d = 1 - 0.474 = 0.526,
					        // and it reaches zero at about 6329 units. Only the volume is clamped,
					        // so the shake and vibration get d as it was computed.
					        d = 1.0f - pos.Length() * 0.000158f;
					        m_GrenadeCategory.SetVolume( d < 0.0f ? 0.0f : d );
					        m_GrenadeCue.Apply3D(m_AL, m_AE);
					        m_GrenadeCue.Play();
					
					        fenvoTo.engine.input.fps.SetCameraShake( d * 4, d * 0.1f );

					        fenvoTo.engine.input.input.SetControllerVibration( d, 0.7f, 0.0f );
					
					
					        int closestMine = 0;
					        // The nearest landmine is blown when it is within 600 units, and
					        // comparing squares means no square root is needed.
					        float df = fenvoTo.engine.level.landmines.DistanceSqr ( ref m_Grenades[i].pos, ref closestMine );
					        if ( df < 600 * 600 )
						        fenvoTo.engine.level.landmines.Blow ( closestMine, m_Grenades[i].pos, viewDir );
					
					        // Only grenades from the player hit Farmers, and m_IsFPSCall is set
					        // just for the length of that call.
					        if (m_Grenades[i].badguy == false)
					        {
						        badguy.m_IsFPSCall=true;
						        Program.GetGame().Farmers.IntersectGrenade( ref m_Grenades[i].pos, Vector3.UnitY );
						        badguy.m_IsFPSCall=false;
					        }


				        }
				        else if ( m_Grenades[i].timer < 3.8f )
				        {
					        // Each step is an explicit Euler step with 0.9925 drag per step and
					        // 850 of gravity.
					        m_Grenades[i].pos += m_Grenades[i].vel * fDeltaTime;
					        m_Grenades[i].vel *= 0.9925f;
					        m_Grenades[i].vel.Y -= 850.0f * fDeltaTime;

					        float closest = fenvoTo.engine.physics.heightmap.Intersect ( m_Grenades[i].pos, ref tmpNorm );
					        // The grenade rests 8 units above the terrain. Touching the ground
					        // damps the velocity by 0.9 and clears mine, so landed mines also get
					        // hit markers.
					        closest += 8;
					        if ( m_Grenades[i].pos.Y < closest )
					        {
						        m_Grenades[i].vel              *= 0.9f;
						        m_Grenades[i].pos.Y             = closest;
						        m_Grenades[i].mine              = false;
                            }
				        }

				        Vector3 diff = m_Grenades[i].pos - campos;
				        float dist = diff.LengthSquared();
				        // The slot was freed above but the timer is still negative, so this push
				        // runs exactly once per explosion. Power falls from 200 at the centre to 0
				        // at 900 units, so at 450 units it is (1 - 0.25) * 200 = 150.
				        if ( m_Grenades[i].timer < 0.0f && dist < 900 * 900 )
				        {
					        float pw = (1.0f - dist / (900 * 900)) * 200;
					        fenvoTo.engine.input.fps.AddGrenadeHit( m_Grenades[i].pos, pw, rqIndex );
				        }

				        if ( !m_Grenades[i].mine )
				        {
				            if ( dist < 900 * 900 )
					        {
						        // Only the first free marker is filled, so any grenade beyond the
						        // fourth in range gets no marker.
						        for ( int j = 0; j < 4; j++ )
						        {
							        if ( !m_GrenadeHit[j].valid )
							        {
								        Vector3 pos = diff;
								        // Both vectors are flattened, so the angle ignores height
								        // and measures only the horizontal bearing from the view
								        // to the grenade.
								        Vector3 dir = lookAt - campos;
								        dir.Y = 0;
								        pos.Y = 0;

								        float angle = (float) fenvoTo.engine.math.math.AngleBetweenVectors ( dir,pos );  

                                        pos.Normalize();
                                        Vector3 desiredRight = Vector3.Cross(Vector3.UnitY, pos);

                                        // The sign depends on which side of the grenade direction
                                        // the view points, and this turns the unsigned angle into
                                        // a signed screen rotation.
                                        if (Vector3.Dot(desiredRight, viewDir) > 0)
                                        {
									        angle *= -1;
								        }

								        m_GrenadeHit[j].valid = true;
								        m_GrenadeHit[j].mat   = Matrix.CreateRotationZ ( angle );

								        break;
							        }
						        }
					        }
				        }

			        }
		        }
	        }
		
        }
        //**************************************************************
        public static void Draw(int renderPass, int rqIndex)
        {
            // Culling is switched off, and every live grenade past its delay is drawn at 1.5 scale
            // at its position, with the effect parameters committed before each mesh draws.
            Game1.EffectParametersStruct effectParm = Game1.GetEffectParams();

            Game1.GetDevice().RenderState.CullMode = CullMode.None;

	        if ( renderPass == RENDER_PASS_NORMAL )
	        {
		        Game1.GetEffect().CurrentTechnique = effectParm.m_T_Prop;
	        }
	        else if ( renderPass == RENDER_PASS_SHADOW )
	        {
		        Game1.GetEffect().CurrentTechnique = effectParm.m_T_PropShadow;
	        }

	        Matrix entMat = Matrix.CreateScale(1.5f);

            for (int i = 0; i < NUM_GRENADES; i++)
	        {
		        if ( m_Grenades[i].use && m_Grenades[i].delay < 0.0f )
		        {
			        entMat.Translation = m_Grenades[i].pos;
			        Matrix worldMatrix;

                    foreach (ModelMesh mesh in m_GrenadeModel.Meshes)
			        {
				        foreach ( Effect effect in mesh.Effects )
				        {
					        if ( effect != null )
					        {
						        worldMatrix = m_GrenadeTransforms[mesh.ParentBone.Index] * entMat;

						        effectParm.m_matWorld.SetValue(worldMatrix);
						        // With the translation removed, the matrix keeps only the bone
						        // rotation and the scale, and it is sent as the rotation
						        // parameter.
						        worldMatrix.Translation = Vector3.Zero;
                                effectParm.m_matRotation.SetValue(worldMatrix);
                                effectParm.m_ColorMap1.SetValue(m_GrenadeTexture);

                                Game1.GetEffect().CommitChanges();
					        }
				        }
				        mesh.Draw();
			        }
		        }
	        }
        }
        //**************************************************************
    }
}
