/*
 * Keeps a fixed set of landmines at set world positions, with their state held in a static array
 * shared by every instance and by the static methods. Initialize loads the model and texture,
 * places each mine on the terrain and takes the sound objects from the game's ambient audio. Blow
 * uses those sound objects, so Initialize must run before it. Each Update marks the mines near the
 * player's eye and advances the fuse of any triggered mine until it counts as blown, and Draw then
 * renders intact and blown mines with different techniques. Other code calls DistanceSqr to find
 * the nearest visible mine and IntersectRay to trigger one with a ray. Both routes end in Blow,
 * which spawns the explosion, plays a positioned sound and applies damage.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

using fenvoTo.engine.input;
using fenvoTo.engine.render;
using fenvoTo.engine.physics;

using fenvoTo.engine.level;

namespace fenvoTo.engine.level {
    public class landmines {
        // Landmine
        public const int NUM_LANDMINES = 21;
        public const int RENDER_PASS_NORMAL = 1;
        public const int RENDER_PASS_SHADOW = 2;
        public const int RENDER_PASS_REFLECT = 3;

        public static bool m_Done = false;

        /// <summary>
        /// Static, so the audio objects are fetched only once even if Initialize runs again or on
        /// another instance.
        /// </summary>
        private static bool m_SoundInit = false;
        private static AudioListener m_AL = new AudioListener();
        private static AudioEmitter m_AE = new AudioEmitter();

        private static Random m_Rand;

        /// <summary>
        /// Every height here is 0. Initialize replaces Y with the terrain height, and entries match
        /// m_LandMines by index.
        /// </summary>
        private static Vector3[] minePositions = new Vector3[NUM_LANDMINES]{
                    // Landmine Right, by XLA gate
                    new Vector3(29540.0f, 0.0f, 17675.0f),
                    new Vector3(29680.0f, 0.0f, 17900.0f),

                    // Landmine Left, by Warehouse
                    new Vector3(33030.0f, 0.0f, 18675.0f),
                    new Vector3(33150.0f, 0.0f, 18920.0f),

                    // Landmine, End of road to Church
                    new Vector3(36040.0f, 0.0f, 17820.0f),
                    new Vector3(35850.0f, 0.0f ,17720.0f),

                    // Landmine, Start of road to Katehdral rarely used
                    new Vector3(37182.0f, 0.0f, 15676.0f),

                    // Landmine, Start of Forest Road (defending)
                    new Vector3(27630.0f, 0.0f, 18500.0f),
                    new Vector3(27780.0f, 0.0f, 18630.0f),

                    // Landmines, Left of Radar Post
                    new Vector3(30328.0f, 0.0f, 24800.0f),
                    new Vector3(30790.0f, 0.0f, 24740.0f),

                    // Landmine, East of Radar Post
                    new Vector3(39835.0f, 0.0f, 24018.0f),
                    new Vector3(39400.0f, 0.0f, 24000.0f),

                    // Landmine, NE of Radar Post
                    new Vector3(39490.00f, 0.0f, 19885.0f),
                    new Vector3(39080.0f, 0.0f, 20340.0f),

                    // Landmine, SW of Radar Post
                    new Vector3(35010.0f, 0.0f, 24950.0f),
                    new Vector3(35400.0f, 0.0f, 24550.0f),

                    // Landmine, S-SW of Radar Post
                    new Vector3(32029.0f, 0.0f, 26490.0f),
                    new Vector3(32130.0f, 0.0f, 26950.0f),

                    // Landmine, SE EXtreme Corner
                    new Vector3(41414.0f, 0.0f, 28110.0f),
                    new Vector3(42048.0f, 0.0f, 28122.0f)
                };
        /// <summary>
        /// Per-mine state. render means the mine is in range this frame, blown means it has
        /// finished exploding, timer is the fuse (0 means untriggered), pos is the position on the
        /// terrain and posTrans is the table position.
        /// </summary>
        public static LandMineStruct[] m_LandMines = new LandMineStruct[NUM_LANDMINES];
        private Model m_Model;
        private Matrix[] m_Transforms;

        private Texture2D m_Texture;

        private static AudioEngine m_AudioEngine;
        private static SoundBank m_SoundBank;
        private static WaveBank m_WaveBank;
        private static Cue m_LandMineCue;
        private static AudioCategory m_GrenadeCategory;

        /// <summary>
        /// Raises the blown model 36 units above the mine's position in Draw.
        /// </summary>
        private static Vector3 vecBlowPos = new Vector3(0.0f, 36.0f, 0.0f);

        private static Matrix matScale = Matrix.CreateScale(0.5f);
        private static Matrix matScaleBlown = Matrix.CreateScale(1.0f, 0.75f, 1.0f);
        private static Matrix matRotate = Matrix.CreateRotationX(-MathHelper.PiOver2);
        private static Matrix matTransform;
        private static Ray ray = new Ray();
        private static BoundingSphere tmpSphere = new BoundingSphere();

        public void Initialize() {
            m_Model = Program.GetGame().Content.Load<Model>(@"models\Weapons\landmine");
            m_Texture = Program.GetGame().Content.Load<Texture2D>(@"terrian\mine");

            m_Transforms = new Matrix[m_Model.Bones.Count];
            m_Model.CopyAbsoluteBoneTransformsTo(m_Transforms);

            // Every mesh part gets the game's shared effect, so Draw can switch techniques and set
            // parameters on that one effect.
            foreach (ModelMesh m in m_Model.Meshes) {
                foreach (ModelMeshPart part in m.MeshParts) {
                    part.Effect = Game1.GetEffect();
                }
            }

            Vector3 tmpNormal = Vector3.Zero;

            for (int n = 0; n < NUM_LANDMINES; ++n) {
                m_LandMines[n].render = false;
                m_LandMines[n].blown = false;
                m_LandMines[n].timer = 0.0f;
                m_LandMines[n].posTrans = minePositions[n];
                m_LandMines[n].pos = minePositions[n];
                // Sets each mine 24 units above the heightmap surface at the mine's X and Z.
                m_LandMines[n].pos.Y = heightmap.Intersect(m_LandMines[n].pos, ref tmpNormal) + 24.0f;
            }

            if (!m_SoundInit) {
                m_AudioEngine = Game1.m_AmbientEngine;
                m_SoundBank = Game1.m_AmbientSoundBank;
                m_WaveBank = Game1.m_AmbientWaveBank;
                // Blow sets the volume of this category, so it must exist before any mine is
                // blown.
                m_GrenadeCategory = m_AudioEngine.GetCategory("Grenade");
            }

            m_SoundInit = true;
        }

        /// <summary>
        /// Clears the flags and fuse but keeps the positions. Because Blow only accepts a timer of
        /// exactly 0, this lets every mine be triggered again.
        /// </summary>
        public void Reset() {
            for (int n = 0; n < NUM_LANDMINES; ++n) {
                m_LandMines[n].render = false;
                m_LandMines[n].blown = false;
                m_LandMines[n].timer = 0.0f;
            }
        }

        public void Update(float gameTime, int rqIndex) {
            Vector3 playerPos = fps.GetEyePos();
            float yaw = Game1.FPS.GetYaw();
            float pitch = Game1.FPS.GetPitch();

            // The fuse grows by this amount on each update.
            float tick = Game1.m_GameTime * 0.010f;

            for (int n = 0; n < NUM_LANDMINES; ++n) {
                m_LandMines[n].render = false;
                Vector3 toPlayer = playerPos - m_LandMines[n].pos;

                float distSqr = toPlayer.LengthSquared();
                // 12250000 is 3500 squared, so only mines within 3500 units of the eye are flagged
                // to render. Draw, DistanceSqr and IntersectRay all consider only flagged mines.
                if (distSqr < 12250000.0f) {
                    m_LandMines[n].render = true;

                    // A mine advances only after Blow has set its timer above 0, and only while it
                    // is in range. For example, starting at 0.001 with a tick of 0.02, the timer
                    // reaches 0.101 on the fifth update and the mine is marked blown.
                    if (m_LandMines[n].timer > 0.0f && !m_LandMines[n].blown) {
                        m_LandMines[n].timer += tick;
                        if (m_LandMines[n].timer > 0.1f) {
                            m_LandMines[n].blown = true;
                        }
                    }
                }
            }
        }

        public void Draw(int renderPass, int rqIndex) {
            Game1.EffectParametersStruct ep = Game1.GetEffectParams();

            Game1.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            ep.m_ColorMap1.SetValue(m_Texture);

            // Scales to half size, then turns a quarter turn about X. The same matrix is reused
            // for each mine, with only its translation replaced.
            matTransform = matScale * matRotate;
            ep.m_matRotation.SetValue(matTransform);

            Game1.GetEffect().CommitChanges();
            Game1.GetEffect().CurrentTechnique = ep.m_T_LandMine;

            // Draw Landmines that are inside radar radius
            for (int n = 0; n < NUM_LANDMINES; ++n) {
                if (m_LandMines[n].render && !m_LandMines[n].blown) {
                    matTransform.Translation = m_LandMines[n].pos;
                    ep.m_matWorld.SetValue(matTransform);
                    m_Model.Meshes[0].Draw();
                }
            }

            // Draw Blow landmines
            matTransform = matRotate * matScaleBlown;
            // Blown mines use their own technique and a different matrix: rotate first, then
            // squash Y to 0.75, with no half-size scale.
            Game1.GetEffect().CurrentTechnique = ep.m_T_LandMineBlown;
            for (int n = 0; n < NUM_LANDMINES; ++n) {
                if (m_LandMines[n].render && m_LandMines[n].blown) {
                    matTransform.Translation = m_LandMines[n].pos + vecBlowPos;
                    ep.m_matWorld.SetValue(matTransform);
                    m_Model.Meshes[0].Draw();
                }
            }
        }

        public static float DistanceSqr(ref Vector3 pos, ref int closestIndex) {
            // The search starts capped at 12000 squared. If no rendered mine is closer, the result
            // is exactly 144000000 and closestIndex stays 0, so callers must check the returned
            // distance, not the index.
            float distSqr = 12000.0f * 12000.0f;
            closestIndex = 0;

            for (int n = 0; n < NUM_LANDMINES; ++n) {
                if (m_LandMines[n].render) {
                    float newDistSqr = (pos - m_LandMines[n].pos).LengthSquared();
                    if (newDistSqr < distSqr) {
                        distSqr = newDistSqr;
                        closestIndex = n;
                    }
                }
            }

            return distSqr;
        }

        public static void Blow(int closestIndex, Vector3 myPos, Vector3 myLook) {
            // A timer of exactly 0 is required, so each mine can be blown only once until Reset.
            if (closestIndex >= 0 && closestIndex < NUM_LANDMINES && m_LandMines[closestIndex].timer == 0.0f) {
                m_LandMines[closestIndex].timer = 0.001f;
                particles.SpawnLandMineExplosion(m_LandMines[closestIndex].pos);

                m_LandMineCue = m_SoundBank.GetCue("landmine");
                Vector3 toMine = m_LandMines[closestIndex].pos - myPos;
                // The listener sits at the origin and the emitter at the offset from myPos to the
                // mine. This makes the 3D sound relative to the caller's position and facing.
                m_AL.Forward = myLook;
                m_AL.Position = Vector3.Zero;
                m_AL.Up = Vector3.UnitY;
                m_AE.Position = toMine;

                // Volume falls linearly with distance and reaches 0 at 20000 units; for example,
                // 10000 units gives 0.5. The volume is applied to the whole Grenade category.
                float volume = 1.0f - toMine.Length() * 0.000050f;
                m_GrenadeCategory.SetVolume((volume < 0.0f) ? 0.0f : volume);
                m_LandMineCue.Apply3D(m_AL, m_AE);
                m_LandMineCue.Play();

                float distSqr = toMine.LengthSquared();
                // 810000 is 900 squared. Damage falls with squared distance from 200 at the mine:
                // at 450 units, distSqr is 202500, and (1 - 0.25) × 200 gives 150.
                if (distSqr < 810000.0f) {
                    float damage = (1.0f - distSqr / 810000.0f) * 200.0f;
                    fps.AddGrenadeHit(m_LandMines[closestIndex].pos, damage, Game1.m_DataQueueUpdate);
                }
            }
        }

        public static bool IntersectRay(ref Vector3 origin, ref Vector3 direction) {
            ray.Position = origin;
            ray.Direction = direction;

            for (int n = 0; n < NUM_LANDMINES; ++n) {
                if (m_LandMines[n].render && !m_LandMines[n].blown) {
                    // Each mine is hit-tested as a sphere of radius 80. The first hit in array
                    // order is blown, not the nearest one, and true is returned even if Blow
                    // ignores it because its fuse has already started.
                    tmpSphere.Radius = 80.0f;
                    tmpSphere.Center = m_LandMines[n].pos;
                    if (tmpSphere.Intersects(ray) != null) {
                        Blow(n, origin, direction);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
