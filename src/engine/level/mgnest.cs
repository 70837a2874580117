/*
 * Manages two fixed machine-gun nest props for the level, keeping their state in the static
 * m_MGNest array that every method reads or writes. Initialize loads the model and texture, places
 * each nest on the terrain and takes the shared audio handles, so it must run before Blow plays a
 * sound. Each Update sets a nest's render flag when it is within 9000 units of the eye.
 * DistanceSqr and IntersectRay consider only nests flagged this way, so they see the state from
 * the last Update. Ray hits add damage, and Blow turns a nest with enough damage into its
 * destroyed mesh, kills its linked M60 enemy and plays a positioned explosion.
 */
using System;
// Model:
using Microsoft.Xna.Framework.Graphics;
// Math:
using Microsoft.Xna.Framework;
// Input:
using fenvoTo.engine.input;
// Physics:
using fenvoTo.engine.physics;
// Render:
using fenvoTo.engine.render;
using Microsoft.Xna.Framework.Audio;

namespace fenvoTo.engine.level {
    public class mgnest {
        /// <summary>
        /// Only X and Z are used as given; Initialize replaces Y with the terrain height at that
        /// point.
        /// </summary>
        private static Vector3[] mgnestPositions = { new Vector3( 27850, 0, 11900 ), new Vector3( 37842, 0, 45924 ) };
        /// <summary>
        /// Entry i is the index into Farmers.m_M60s whose BadGuy is killed when nest i is blown.
        /// </summary>
        private static int[] m_MGNestBadGuyIndex = { 8, 9 };

        public const int NUM_MGNEST = 2;
        public static MGNestStruct[] m_MGNest = new MGNestStruct[ NUM_MGNEST ];

        // Rendering:
        public const int RENDER_PASS_NORMAL = 1;
        public const int RENDER_PASS_SHADOW = 2;
        public const int RENDER_PASS_REFLECT = 3;

        /// <summary>
        /// Offset added to a blown nest's position, so the destroyed mesh is drawn 36 units higher.
        /// </summary>
        private static Vector3 vecBlowPos = new Vector3( 0, 36, 0 );
        private static Matrix matScale = Matrix.CreateScale( 1.5f );
        private static Matrix matScaleBlown = Matrix.CreateScale( 1, 0.75f, 1 );
        private static Matrix matRotate = Matrix.CreateRotationZ( 0.75f );
        /// <summary>
        /// Scratch matrix rebuilt at the start of each Draw and then reused for every nest.
        /// </summary>
        private static Matrix matTransform;
        private static Random m_Rand;
        private Model m_Model;
        private Matrix[] m_Transforms;
        private Texture2D m_Texture;

        public static bool m_Done = false;

        // Sounds:
        private static AudioEngine m_AudioEngine;
        private static SoundBank m_SoundBank;
        private static WaveBank m_WaveBank;
        private static Cue m_LandMineCue;
        private static AudioCategory m_GrenadeCategory;
        private static AudioListener m_AL = new AudioListener();
        private static AudioEmitter m_AE = new AudioEmitter();
        /// <summary>
        /// Stays true after the first Initialize, so the audio handles are taken from Game1 only
        /// once even if Initialize runs again.
        /// </summary>
        private static bool m_SoundInit = false;

        // Collision
        private static Ray ray = new Ray();
        private static BoundingSphere tmpSphere = new BoundingSphere();
        /// <summary>
        /// Set by Update, true only when every nest was blown at that call.
        /// </summary>
        public static bool m_AllDestroyed = false;

        public void Initialize() {
            m_Model = Program.GetGame().Content.Load<Model>("models\\Props\\mgnest");
            m_Texture = Program.GetGame().Content.Load<Texture2D>( "textures\\sandbag"  );

            // Absolute bone transforms are cached once; Draw uses the entry for the parent bone of
            // Meshes[0].
            m_Transforms = new Matrix[ m_Model.Bones.Count ];
            m_Model.CopyAbsoluteBoneTransformsTo(m_Transforms);

            // Assign Prop Effect:
            foreach( ModelMesh mesh in m_Model.Meshes ) {
                foreach( ModelMeshPart meshPart in mesh.MeshParts ) {
                    meshPart.Effect = Game1.GetEffect();
                }
            }
            {
                Vector3 pNormal = Vector3.Zero;
                for( int i = 0; i < NUM_MGNEST; i++ ) {

                    m_MGNest[ i ].render = false;
                    m_MGNest[ i ].blown = false;
                    m_MGNest[ i ].damage = 0;

                    m_MGNest[ i ].pos = mgnestPositions[ i ];
                    // The normal returned through pNormal is discarded; only the height at the
                    // nest's X/Z is kept.
                    m_MGNest[ i ].pos.Y = heightmap.Intersect( m_MGNest[ i ].pos, ref pNormal );
                }

                if( !m_SoundInit ) {
                    // Start up XACT:
                    m_AudioEngine = Game1.m_AmbientEngine;
                    m_SoundBank = Game1.m_AmbientSoundBank;
                    m_WaveBank = Game1.m_AmbientWaveBank;

                    m_GrenadeCategory = m_AudioEngine.GetCategory( "Grenade" );
                }
                m_SoundInit = true;
            }
        }

        /// <summary>
        /// Clears damage and flags but keeps the terrain-snapped positions. With render false, no
        /// nest is found by DistanceSqr or IntersectRay until the next Update.
        /// </summary>
        public void Reset() {
            m_AllDestroyed = false;
            for( int i = 0; i < NUM_MGNEST; i++ ) {
                m_MGNest[ i ].render = false;
                m_MGNest[ i ].blown = false;
                m_MGNest[ i ].damage = 0;
            }
        }

        public void Update( float gameTime, int rqIndex ) {
            Vector3 vecEyePos = fps.GetEyePos();
            Vector3 vecLook = fps.GetLookAt() - vecEyePos;
            float fYaw = Game1.FPS.GetYaw();
            float fPitch = Game1.FPS.GetPitch();

            float dt = Game1.m_GameTime;

            // Assumed true, then cleared by any nest that is not yet blown.
            m_AllDestroyed = true;
            for( int i = 0; i < NUM_MGNEST; i++ ) {
                m_MGNest[ i ].render = false;

                if( !m_MGNest[ i ].blown ) {
                    m_AllDestroyed = false;
                }

                Vector3 vecDiff = vecEyePos - m_MGNest[ i ].pos;
                float fLengthSqr = vecDiff.LengthSquared();
                // Squared distances avoid a square root: 9000 * 9000 = 81,000,000. A nest inside
                // this range is both drawn and open to ray hits.
                if( fLengthSqr < ( 9000 * 9000 ) ) {
                    m_MGNest[ i ].render = true;

                    if( !m_MGNest[ i ].blown ) {
                        // In close player can destroy it easily:
                        if( fLengthSqr < ( 3500 * 3500 ) ) {
                            vecLook.Y = 0;
                            vecLook.Normalize();
                            vecDiff = vecEyePos - m_MGNest[ i ].pos;
                            vecDiff.Normalize();

                            fps.AddBulletHit( m_MGNest[ i ].pos, vecEyePos, vecLook, rqIndex, 4 );
                        }
                    }
                }
            }
            return;
        }

        // Draw:
        public void Draw( int renderPass, int rqIndex ) {
            Game1.EffectParametersStruct epStruct = Game1.GetEffectParams();

            // The reflect pass uses the same prop technique as the normal pass; only the shadow
            // pass differs.
            Game1.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            if( renderPass == RENDER_PASS_NORMAL ) {
                Game1.GetEffect().CurrentTechnique = epStruct.m_T_Prop;
            }
            else if( renderPass == RENDER_PASS_SHADOW ) {
                Game1.GetEffect().CurrentTechnique = epStruct.m_T_PropShadow;
            }
            else if( renderPass == RENDER_PASS_REFLECT ) {
                Game1.GetEffect().CurrentTechnique = epStruct.m_T_Prop;
            }
            epStruct.m_ColorMap1.SetValue( m_Texture );
            // In XNA's row-vector order the scale of 1.5 applies first, then the 0.75 radian Z
            // rotation, then the bone transform.
            matTransform = matScale *  matRotate;
            matTransform *= m_Transforms[m_Model.Meshes[0].ParentBone.Index];
            // Multiplying by 2 doubles every element of the matrix before it is passed as the
            // rotation parameter.
            epStruct.m_matRotation.SetValue( matTransform*2 );

            Game1.GetEffect().CommitChanges();
            for( int i = 0; i < NUM_MGNEST; i++ ) {
                if( m_MGNest[ i ].render ) {
                    if( !m_MGNest[ i ].blown ) {
                        // Setting Translation overwrites the matrix's position row, so each nest
                        // shares the same scale and rotation and differs only by its position.
                        matTransform.Translation = m_MGNest[ i ].pos;
                        epStruct.m_matWorld.SetValue( matTransform );

                        // Meshes[0] is the intact nest; a blown nest draws Meshes[1] instead.
                        m_Model.Meshes[ 0 ].Draw();
                    }
                    else {
                        matTransform.Translation = m_MGNest[ i ].pos + vecBlowPos;
                        epStruct.m_matWorld.SetValue( matTransform );

                        m_Model.Meshes[ 1 ].Draw();
                    }
                }
            }
            return;
        }

        // Return distance squared:
        public static float DistanceSqr( ref Vector3 pos, ref int closestIndex ) {
            closestIndex = 0;
            float fDistClosestSqr = 12000 * 12000;

            for( int i = 0; i < NUM_MGNEST; i++ ) {
                if( m_MGNest[ i ].render ) {
                    float fLengthSqr = ( pos - m_MGNest[ i ].pos ).LengthSquared();
                    if( fLengthSqr < fDistClosestSqr ) {
                        fDistClosestSqr = fLengthSqr;
                        closestIndex = i;
                    }
                }
            }
            return ( fDistClosestSqr );
        }

        public static void Blow( int index, Vector3 myPos, Vector3 myLook ) {
            if( index >= 0 && index < NUM_MGNEST ) {
                // Damage comes from IntersectRay. One hit closer than 200 units gives 100, and two
                // farther hits give 50 + 50, so either case lets Blow succeed.
                if( m_MGNest[ index ].damage >= 100 ) {
                    m_MGNest[ index ].blown = true;
                    Program.GetGame().Farmers.m_M60s[ m_MGNestBadGuyIndex[ index ] ].BadGuy.Kill();

                    particles.SpawnMGNestExplosion( m_MGNest[ index ].pos );

                    m_LandMineCue = m_SoundBank.GetCue( "landmine" );
                    // The listener sits at the origin and the emitter at the nest's offset from
                    // myPos, so Apply3D places the sound relative to the player.
                    Vector3 vecSoundDiff = m_MGNest[ index ].pos - myPos;
                    m_AL.Forward = myLook;
                    m_AL.Position = Vector3.Zero;
                    m_AL.Up = Vector3.UnitY;
                    m_AE.Position = vecSoundDiff;
                    // Volume falls linearly with distance. At 10000 units it is 1 - 0.5 = 0.5, and
                    // at 20000 units or more it is clamped to 0. It is set on the whole Grenade
                    // category.
                    float fVolume = 1.0f - vecSoundDiff.Length() * 0.00005f;
                    m_GrenadeCategory.SetVolume( fVolume < 0 ? 0 : fVolume );
                    m_LandMineCue.Apply3D( m_AL, m_AE );
                    m_LandMineCue.Play();
                }
            }
            return;
        }

        // Check for intersection & set value of line parameter:
        public static bool IntersectRay( ref Vector3 origin, ref Vector3 direction, ref float lineParam, ref int index ) {
            ray.Position = origin;
            ray.Direction = direction;

            for( int i = 0; i < NUM_MGNEST; i++ ) {
                if( m_MGNest[ i ].render && ( !m_MGNest[ i ].blown ) ) {
                    tmpSphere.Radius = 1000; // Width, just cover everything
                    tmpSphere.Center = m_MGNest[ i ].pos;
                    tmpSphere.Center.Y -= 120; // Height, just cover everything..

                    Nullable<float> intersection = tmpSphere.Intersects( ray );
                    if( intersection.HasValue ) {
                        index = i;

                        lineParam = ( m_MGNest[ i ].pos - origin ).Length();
                        if( lineParam < 200 ) {
                            // A shot from closer than 200 units is reported at distance 0 and does
                            // enough damage to destroy the nest at once.
                            lineParam = 0;
                            m_MGNest[ i ].damage += 100;
                        }
                        else {
                            m_MGNest[ i ].damage += 50;
                        }

                        return ( true );
                    }
                }
            }

            return ( false );
        }
    }
}
