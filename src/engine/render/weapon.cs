/*
 * Drives and draws a first-person weapon. Each Update picks one pose state in priority order
 * (throw, switch, reload, aim, run, fire, idle, walk). It eases the weapon's yaw, pitch and local
 * offset toward per-type targets, then writes a world matrix into the m_WeaponTransform slot for
 * the given render-queue index, which Draw reads back. Initialize must run before Update or Draw:
 * it calls InitType to load the model, pose targets and magazine size, and on its first call it
 * sets up the static arms model and sound bank shared by every instance. Shots are timed in
 * Update; ammo is spent and refilled there against the reserve that fps.GetAmmoCount reports.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using fenvoTo.engine;
using fenvoTo.engine.math;
using fenvoTo.engine.input;

namespace fenvoTo.engine.render
{
    public class weapon
    {
        /// <summary>
        /// Pass ids given to Draw to choose the effect technique; RENDER_PASS_REFLECT has no branch
        /// in Draw, so that pass keeps whatever technique is already current on the shared effect.
        /// </summary>
        public const int RENDER_PASS_NORMAL = 1;
        public const int RENDER_PASS_SHADOW = 2;
        public const int RENDER_PASS_REFLECT = 3;
        public const int RENDER_PASS_MENU = 4;

        /// <summary>
        /// Default m_FireRate. It is compared with m_WeaponFireTimer, which grows by delta * 0.05
        /// on each Update while fire is held; a shot is released when the timer exceeds this value.
        /// </summary>
        public const float FIRE_RATE_12PER_SEC = 0.077f;

        /// <summary>
        /// Per-instance weapon model, replaced on each InitType; unused for the dual M60, which
        /// draws through m_DualM60 instead.
        /// </summary>
        private Model m_WeaponModel;
        /// <summary>
        /// Absolute bone transforms copied once in InitType; Draw multiplies each mesh's
        /// parent-bone matrix by m_Transform.
        /// </summary>
        private Matrix[] m_WeaponTransforms;
        /// <summary>
        /// Arms model, its transforms and texture are static, loaded once by the first Initialize
        /// and shared by all instances.
        /// </summary>
        private static Model m_WeaponModelArms;
        private static Matrix[] m_WeaponArmsTransforms;

        private Texture2D m_WeaponTexture;
        private static Texture2D m_ArmsTexture;
        /// <summary>
        /// One world matrix per data-queue slot, indexed by rqIndex, so a slot written by Update
        /// can be drawn later by Draw or read through GetWeaponMatrix.
        /// </summary>
        private Matrix[] m_WeaponTransform = new Matrix[Game1.MAX_DATA_QUEUE];
        /// <summary>
        /// Static, so a new dual-M60 InitType on any instance replaces the prop every instance
        /// draws.
        /// </summary>
        private static prop m_DualM60;

        private static Random m_Random = new Random(7);
        /// <summary>
        /// m_WeaponPos is copied from the eye adjustment on each Update; m_WeaponOffset is the
        /// eased offset that Update rotates into the eye frame.
        /// </summary>
        private Vector3 m_WeaponPos = Vector3.Zero;
        private Vector3 m_WeaponOffset = Vector3.Zero;

        /// <summary>
        /// Draw uses the blink technique in the normal pass while this exceeds 1; Reset zeroes it.
        /// </summary>
        public float m_BlinkTimer = 0.0f;

        public float m_FireRate = FIRE_RATE_12PER_SEC;
        /// <summary>
        /// Offset targets in the weapon's local frame, set per type by InitType: Reload0 for the
        /// early reload phase, Reload1 for the last part, Sighted/SightedFire while aiming.
        /// </summary>
        public Vector3 m_Reload0;
        public Vector3 m_Reload1;
        public Vector3 m_Sighted;
        public Vector3 m_SightedFire;

        /// <summary>
        /// The *Fire targets are used only on the Update in which a shot is released; the
        /// *PullTrigger targets apply while fire is held between shots.
        /// </summary>
        public Vector3 m_WepPosIdle;
        public Vector3 m_WepPosWalk;
        public Vector3 m_WepPosWalkPullTrigger;
        public Vector3 m_WepPosWalkFire;

        public Vector3 m_WepPosRun;
        public Vector3 m_WepPosRunPullTrigger;
        public Vector3 m_WepPosRunFire;

        /// <summary>
        /// m_ThrowTimer counts Updates, not time, once the weapon has been lowered for a throw.
        /// </summary>
        public float m_ThrowTimer = 0.0f;
        public bool m_ThrowNade = false;

        /// <summary>
        /// m_NumBulletsInMag drops by one per shot in Update and is refilled from the fps reserve;
        /// InitType overwrites it with m_MagSize, so the initial 30 lasts only until the first
        /// InitType.
        /// </summary>
        public int m_NumBullets = 300;
        public int m_NumBulletsInMag = 30;
        public int m_MagSize;

        /// <summary>
        /// Type ids compared with m_Type; they are static fields, not constants, so they cannot
        /// serve as switch case labels.
        /// </summary>
        public static int TYPE_SIG556 = 1;
        public static int TYPE_M60 = 2;
        public static int TYPE_M4 = 3;
        public static int TYPE_RPG = 4;
        public static int TYPE_FRAGNADE = 5;
        public static int TYPE_DUALM60 = 6;

        /// <summary>
        /// Static: Draw zeroes it on each normal pass, adds m_MenuRoll * 0.1 per menu pass, and
        /// Reset restores this starting value.
        /// </summary>
        public static float m_WeaponMenuYaw = 3.6128316f;
        public int m_Type = 0;
        public float m_SwitchTimer = 0.0f;
        public bool m_Switching = false;
        /// <summary>
        /// Static, so a reload started by any instance is seen by every instance's Update, which
        /// then takes the reload branch.
        /// </summary>
        public static bool m_Reloading = false;
        public float m_ReloadTimer = 0.0f;
        /// <summary>
        /// Only when true does Update spend ammo, play shot sounds and vibrate, and Draw copy the
        /// queued matrix into m_Transform and draw the arms.
        /// </summary>
        public bool m_FPS;

        /// <summary>
        /// World matrix Draw uses; when m_FPS is false it comes only from the Transform setter.
        /// </summary>
        private Matrix m_Transform;
        private float m_WeaponFireTimer = 0.0f;
        public bool m_WeaponFired = false;
        /// <summary>
        /// Static guard so the shared sound and arms setup in Initialize runs once for all
        /// instances.
        /// </summary>
        private static bool m_SoundInit = false;

        /// <summary>
        /// Phases of the sine bob, advanced by Update and wrapped back below 2π after passing it.
        /// </summary>
        private float m_WeaponYawItr = 0.0f;
        private float m_WeaponPitchItr = 0.0f;
        private float m_WeaponYaw = 0.0f;
        private float m_WeaponPitch = 0.0f;
        /// <summary>
        /// Eased weapon rotation relative to the eye frame; m_WeaponWalkPitch is added to the eye
        /// pitch instead.
        /// </summary>
        private float m_WeaponRunYaw = 0.0f;
        private float m_WeaponRunPitch = 0.0f;
        private float m_WeaponWalkPitch = 0.0f;
        /// <summary>
        /// Eye yaw (Y) and pitch (X) from the previous Update, used to measure how far the view
        /// turned since then.
        /// </summary>
        private Vector3 m_LookStep = Vector3.Zero;

        private static float m_GamePadTimer = 0.0f;

        private int m_fpsSingleSoundIndex = 0;
        /// <summary>
        /// Borrowed from Game1's ambient audio objects, not created here.
        /// </summary>
        private static AudioEngine m_fpsEngine;
        private static SoundBank m_fpsSoundBank;
        private static WaveBank m_fpsWaveBank;

        public float FireRate
        {
            get { return m_FireRate; }
        }

        public int MagSize
        {
            get { return m_MagSize; }
        }

        public int Type
        {
            get { return m_Type; }
        }

        public int NumBullets
        {
            get { return m_NumBullets; }
            set { m_NumBullets = value; }
        }

        public int NumBulletInMag
        {
            get { return m_NumBulletsInMag; }
            set { m_NumBulletsInMag = value; }
        }

        public bool Switching
        {
            get { return m_Switching; }
            set { m_Switching = value; }
        }

        public static bool Reloading
        {
            get { return m_Reloading; }
            set { m_Reloading = value; }
        }

        public bool IsFPS
        {
            get { return m_FPS; }
            set { m_FPS = value; }
        }

        public bool WeaponFired
        {
            get { return m_WeaponFired; }
            set { m_WeaponFired = value; }
        }

        public Matrix Transform
        {
            get { return m_Transform; }
            set { m_Transform = value; }
        }

        /// <summary>
        /// Returns the matrix last written to that slot by Update, or identity if no Update has run
        /// since InitType.
        /// </summary>
        public Matrix GetWeaponMatrix(int rqIndex)
        {
            return m_WeaponTransform[rqIndex];
        }

        /// <summary>
        /// mat must hold at least Game1.MAX_DATA_QUEUE entries, or indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void SetWeaponTransform(Matrix[] mat)
        {
            for(int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
            {
                m_WeaponTransform[i] = mat[i];
            }

            return;
        }

        /// <summary>
        /// InitType runs on every call; the static block runs only the first time. The volume of
        /// the "Default" category is set on the shared ambient engine, so it applies to every cue
        /// in that category.
        /// </summary>
        public void Initialize(int type)
        {
            InitType(type);

            if (!m_SoundInit)
            {
                m_fpsEngine = Game1.m_AmbientEngine;
                m_fpsSoundBank = Game1.m_AmbientSoundBank;
                m_fpsWaveBank = Game1.m_AmbientWaveBank;

                m_fpsEngine.GetCategory("Default").SetVolume(2.0f);

                m_WeaponModelArms = Program.GetGame().Content.Load<Model>("models\\Weapons\\scararms");
                m_ArmsTexture = Program.GetGame().Content.Load<Texture2D>("textures\\m416");

                foreach (ModelMesh mesh in m_WeaponModelArms.Meshes)
                {
                    foreach (ModelMeshPart meshpart in mesh.MeshParts)
                    {
                        // Every mesh part gets Game1's shared effect, so Draw can drive all meshes
                        // through one set of parameters.
                        meshpart.Effect = Game1.GetEffect();
                    }
                }

                // Bone transforms are taken once from the bind pose and reused each frame.
                m_WeaponArmsTransforms = new Matrix[m_WeaponModelArms.Bones.Count];
                m_WeaponModelArms.CopyAbsoluteBoneTransformsTo(m_WeaponArmsTransforms);
            }

            m_SoundInit = true;
        }

        /// <summary>
        /// Loads the model and texture for the type, sets all pose targets and the magazine size,
        /// fills the magazine and resets every queue matrix to identity. ContentManager caches
        /// loads by asset name, so switching back to a type returns the same assets.
        /// </summary>
        public void InitType(int type)
        {
            m_Type = type;

            if (m_Type == TYPE_SIG556)
            {
                // Lower than the default, so a shot needs less accumulated timer.
                m_FireRate = 0.070f;
                m_WeaponModel = Program.GetGame().Content.Load<Model>("models\\Weapons\\myscarlh");
                m_WeaponTexture = Program.GetGame().Content.Load<Texture2D>("textures\\myScarlh");

                m_Reload0 = new Vector3(12, -25, -32);
                m_Reload1 = new Vector3(12, -20, -22);
                m_Sighted = new Vector3(0, -19.5f, -4);
                m_SightedFire = new Vector3(0, -19.5f, -2);

                m_WepPosIdle = new Vector3(6, -24, -16);
                m_WepPosWalk = new Vector3(6, -24, -16);
                m_WepPosWalkPullTrigger = new Vector3(6, -24, -16);
                m_WepPosWalkFire = new Vector3(6, -24, -15);

                m_WepPosRun = new Vector3(8, -26, -16);
                m_WepPosRunPullTrigger = new Vector3(6, -22, -16);
                m_WepPosRunFire = new Vector3(6, -21.5f, -15);

                m_MagSize = 50;
            }
            else if (m_Type == TYPE_M4)
            {
                m_FireRate = FIRE_RATE_12PER_SEC;
                m_WeaponModel = Program.GetGame().Content.Load<Model>("models\\Weapons\\m416");
                m_WeaponTexture = Program.GetGame().Content.Load<Texture2D>("textures\\m416");

                m_Reload0 = new Vector3(12, -25, -32);
                m_Reload1 = new Vector3(12, -20, -22);
                m_Sighted = new Vector3(0, -23.5f, 0);
                m_SightedFire = new Vector3(0, -23.5f, 2);

                m_WepPosIdle = new Vector3(8, -26, -26);
                m_WepPosWalk = new Vector3(8, -28, -24);
                m_WepPosWalkPullTrigger = new Vector3(8, -28, -24);
                m_WepPosWalkFire = new Vector3(8, -28, -22);

                m_WepPosRun = new Vector3(8, -26, -16);
                m_WepPosRunPullTrigger = new Vector3(6, -22, -16);
                m_WepPosRunFire = new Vector3(6, -21.5f, -15);

                m_MagSize = 50;
            }
            else if (m_Type == TYPE_M60)
            {
                m_FireRate = 0.08f;
                m_WeaponModel = Program.GetGame().Content.Load<Model>("models\\Weapons\\m60");
                m_WeaponTexture = Program.GetGame().Content.Load<Texture2D>("textures\\m60");

                m_Reload0 = new Vector3(12, -25, -32);
                m_Reload1 = new Vector3(12, -20, -22);
                m_Sighted = new Vector3(0, -22.5f, 2);
                m_SightedFire = new Vector3(0, -22f, 4);

                m_WepPosIdle = new Vector3(6, -24, -16);
                m_WepPosWalk = new Vector3(6, -24, -16);
                m_WepPosWalkPullTrigger = new Vector3(6, -24, -16);
                m_WepPosWalkFire = new Vector3(6, -23, -10);

                m_WepPosRun = new Vector3(8, -26, -16);
                m_WepPosRunPullTrigger = new Vector3(6, -22, -16);
                m_WepPosRunFire = new Vector3(6, -21.0f, -14);

                m_MagSize = 100;
            }
            else if (m_Type == TYPE_RPG)
            {
                // No m_FireRate assignment, so the RPG keeps the value from the previous type, or
                // the default.
                m_WeaponModel = Program.GetGame().Content.Load<Model>("models\\Weapons\\rpg");
                m_WeaponTexture = Program.GetGame().Content.Load<Texture2D>("textures\\rpg");

                m_Reload0 = new Vector3(12, -25, -32);
                m_Reload1 = new Vector3(12, -20, -22);
                m_Sighted = new Vector3(0, -22.5f, -8);
                m_SightedFire = new Vector3(0, -21.5f, -4);

                m_WepPosIdle = new Vector3(12, -18, -10);
                m_WepPosWalk = new Vector3(12, -18, -10);
                m_WepPosWalkPullTrigger = new Vector3(6, -24, -16);
                m_WepPosWalkFire = new Vector3(12, -14, -6);

                m_WepPosRun = new Vector3(8, -26, -16);
                m_WepPosRunPullTrigger = new Vector3(6, -22, -16);
                m_WepPosRunFire = new Vector3(6, -21.0f, -14);

                // With one round per magazine, each shot empties it and the next trigger pull
                // starts a reload.
                m_MagSize = 1;
            }
            else if (m_Type == TYPE_DUALM60)
            {
                m_FireRate = 0.045f;
                // A new prop is created on each dual-M60 InitType. Every pose target is the same
                // point, so pose changes do not move this weapon.
                m_DualM60 = new prop();
                m_DualM60.Initialize("models\\Weapons\\dualm60", "textures\\m60", "textures\\m60");
                m_DualM60.SetPartTexture("textures\\metals00");

                m_Reload0 = new Vector3(0, -24, 52);
                m_Reload1 = new Vector3(0, -24, 52);
                m_Sighted = new Vector3(0, -24, 52);
                m_SightedFire = new Vector3(0, -24, 52);

                m_WepPosIdle = new Vector3(0, -24, 52);
                m_WepPosWalk = new Vector3(0, -24, 52);
                m_WepPosWalkPullTrigger = new Vector3(0, -24, 52);
                m_WepPosWalkFire = new Vector3(0, -24, 52);

                m_WepPosRun = new Vector3(0, -24, 52);
                m_WepPosRunPullTrigger = new Vector3(0, -24, 52);
                m_WepPosRunFire = new Vector3(0, -24, 52);

                m_MagSize = 3000;
            }

            // The magazine is filled on every type change regardless of the reserve.
            m_NumBulletsInMag = m_MagSize;

            // m_WeaponModel is not loaded for the dual M60, so its mesh setup is skipped.
            if (m_Type != TYPE_DUALM60)
            {
                foreach (ModelMesh mesh in m_WeaponModel.Meshes)
                {
                    foreach (ModelMeshPart meshpart in mesh.MeshParts)
                    {
                        meshpart.Effect = Game1.GetEffect();
                    }
                }

                m_WeaponTransforms = new Matrix[m_WeaponModel.Bones.Count];
                m_WeaponModel.CopyAbsoluteBoneTransformsTo(m_WeaponTransforms);
            }

            // Identity in every slot gives Draw a defined matrix before the first Update for that
            // slot.
            for (int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
            {
                m_WeaponTransform[i] = Matrix.Identity;
            }
        }

        /// <summary>
        /// Restores counters and timers only; type, model, m_Reloading, m_Switching and m_ThrowNade
        /// are untouched. m_WeaponMenuYaw and m_GamePadTimer are static, so this also resets them
        /// for all instances.
        /// </summary>
        public void Reset()
        {
            m_WeaponMenuYaw = 3.6128316f;
            m_NumBullets = 300;
            m_NumBulletsInMag = 30;
            m_SwitchTimer = 0.0f;
            m_ReloadTimer = 0.0f;
            m_WeaponFired = false;
            m_GamePadTimer = 0.0f;
            m_BlinkTimer = 0.0f;
        }

        /// <summary>
        /// Step size comes from the queue entry's gameTime, not the gameTime argument. Exactly one
        /// pose branch runs per call, in this order: throw, switch, reload, aim, run while moving,
        /// fire, stand still, walk.
        /// </summary>
        public void Update(float gameTime, int rqIndex)
        {
            Vector3 offset = fps.GetEyePosAdjust();
            float eyeYaw = Game1.FPS.GetYaw();
            float eyePitch = Game1.FPS.GetPitch();
            // Example: a queue gameTime of 16 gives delta 0.4, so a delta * 0.25 ease moves 10% of
            // the remaining distance per Update.
            float delta = Game1.m_DataQueue[rqIndex].gameTime * 0.025f;

            // Cleared each call, so it is true only for the Update in which the fire timer crosses
            // m_FireRate.
            m_WeaponFired = false;
            float yawOffset = 0;
            float pitchOffset = 0;

            // y and x are the view's yaw and pitch change since the last Update; the weapon eases
            // toward these, so it trails the turn.
            float y = -(m_LookStep.Y - eyeYaw);
            float x = -(m_LookStep.X - eyePitch);

            // Wraparound: last yaw 3.1 and current -3.1 give y = -6.2; since |y| > π and
            // m_WeaponRunYaw is not below y, 2π is added, giving about 0.083.
            if (Math.Abs(y) > Math.PI)
            {
                if (m_WeaponRunYaw < y) y -= ((float)Math.PI * 2);
                else y += ((float)Math.PI * 2);
            }

            if (m_ThrowNade || input.input.GetThrow())
            {
                // Latches the throw so it finishes after the input is released.
                if (input.input.GetThrow()) m_ThrowNade = true;

                float itr = (delta * 0.25f);

                // The weapon lowers toward Y = -35 until it passes -34; a target beyond the
                // threshold lets the ease actually cross it. Then m_ThrowTimer climbs from 0 to 9,
                // and the next Update clears the throw.
                if(m_WeaponOffset.Y > -34.0f)
                {
                    m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, 1.0f, itr);
                    m_WeaponRunPitch = math.math.fltLerp(m_WeaponRunPitch, -0.5f, itr);
                    m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, new Vector3(1.2f * 10, -3.5f * 10, -1.6f * 10), itr);
                }
                else if(m_ThrowTimer > 8)
                {
                    m_ThrowTimer = 0;
                    m_ThrowNade = false;
                }
                else
                {
                    m_ThrowTimer++;
                }
            }
            else if (m_Switching)
            {
                // Same lowering as a throw; switching ends as soon as the offset passes -34, with
                // no timer.
                float itr = (delta * 0.25f);

                if (m_WeaponOffset.Y > -34.0f)
                {
                    m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, 1.0f, itr);
                    m_WeaponRunPitch = math.math.fltLerp(m_WeaponRunPitch, -0.5f, itr);
                    m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, new Vector3(1.2f * 10, -3.5f * 10, -1.6f * 10), itr);
                }
                else
                {
                    m_SwitchTimer = 0;
                    m_Switching = false;
                }
            }
            else if (m_Reloading)
            {
                float itr = (delta * 0.15f);

                // From 3.0 at delta 0.4, the timer falls 0.03 per Update, so the refill comes
                // after about 100 Updates.
                m_ReloadTimer -= delta * 0.075f;
                if (m_ReloadTimer < 0)
                {
                    m_Reloading = false;
                    // Example with magazine size 50: reserve 120 gives a full magazine and leaves
                    // 70; reserve 20 sets the magazine to 20 and leaves 0; reserve 0 leaves the
                    // magazine unchanged.
                    int extra = fps.GetAmmoCount(m_Type);

                    if (extra >= m_MagSize)
                    {
                        m_NumBulletsInMag = m_MagSize;
                        extra -= m_MagSize;
                    }
                    else if (extra > 0)
                    {
                        m_NumBulletsInMag = extra;
                        extra = 0;
                    }

                    fps.SetAmmoCount(m_Type, extra);
                }

                // While the timer is at least 0.5 the weapon moves to Reload0, and the RPG waits
                // until the timer drops below 2.0. The last 0.5 eases to Reload1 and back in line
                // with the view. On the refill Update the timer is already negative, so the second
                // branch runs.
                if (m_ReloadTimer >= 0.5f)
                {
                    if (m_Type == TYPE_RPG)
                    {
                        if (m_ReloadTimer < 2.0f)
                        {
                            m_WeaponRunPitch = math.math.fltLerp(m_WeaponRunPitch, -0.35f, itr);
                            m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, 1.0f, itr);
                            m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, m_Reload0, itr);
                        }
                    }
                    else
                    {
                        m_WeaponRunPitch = math.math.fltLerp(m_WeaponRunPitch, -0.1f, itr);
                        m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, 1.0f, itr);
                        m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, m_Reload0, itr);
                    }
                }
                else if (m_ReloadTimer < 0.5f)
                {
                    m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, y + ((float)Math.PI * 0.015f), (delta * 0.25f));
                    m_WeaponRunPitch = math.math.fltLerp(m_WeaponRunPitch, x + 0.0f, (delta * 0.25f));
                    m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, m_Reload1, (delta * 0.25f));
                }
            }
            else if (input.input.GetSighted())
            {
                // Aiming sets rotation straight to the look change, with no easing, so the sights
                // follow the view. On a shot Update the offset eases at half rate toward
                // m_SightedFire and gains a 0.01π pitch kick.
                float addSightPitchVal = 0;
                Vector3 sightList = m_Sighted;
                float itr1 = delta;

                if (input.input.GetFire() && m_NumBulletsInMag > 0)
                {
                    m_WeaponFireTimer += delta * 0.05f;
                    if (m_WeaponFireTimer > m_FireRate)
                    {
                        m_WeaponFired = true;
                        m_WeaponFireTimer = 0;
                        itr1 = delta * 0.5f;
                        addSightPitchVal = ((float)Math.PI * 0.01f);
                        sightList = m_SightedFire;
                    }
                }
                else
                {
                    m_WeaponFireTimer = 0;
                }

                m_WeaponRunYaw = y;
                m_WeaponRunPitch = x;
                m_WeaponWalkPitch = math.math.fltLerp(m_WeaponWalkPitch, addSightPitchVal, (itr1 * 0.5f));
                m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, sightList, itr1);

                // Bob phases advance while moving and decay toward zero when still; their small
                // amplitudes keep aimed sway slight.
                if (fps.GetMoveDis() != 0)
                {
                    m_WeaponYawItr += (delta * 0.1f);
                    if (m_WeaponYawItr > ((float)Math.PI * 2.0f)) m_WeaponYawItr -= ((float)Math.PI * 2.0f);

                    m_WeaponPitchItr += (delta * 0.2f);
                    if (m_WeaponPitchItr > ((float)Math.PI * 2.0f)) m_WeaponPitchItr -= ((float)Math.PI * 2.0f);
                }
                else
                {
                    m_WeaponYawItr = math.math.fltLerp(m_WeaponYawItr, 0, (delta * 0.1f));
                    m_WeaponPitchItr = math.math.fltLerp(m_WeaponPitchItr, 0, (delta * 0.1f));
                }

                yawOffset += ((float)Math.Sin(m_WeaponYawItr) * 0.01f);
                pitchOffset += ((float)Math.Sin(m_WeaponPitchItr) * 0.0025f);
            }
            else if (input.input.GetRun() && fps.GetMoveDis() != 0)
            {
                // Running while moving: crouched running keeps a firing posture; otherwise the
                // weapon turns 0.15π aside and pitches down 0.1π with a faster bob.
                if (fps.m_InCrouch)
                {
                    // Crouched fire uses the run pull-trigger and run-fire targets. The pitch bob
                    // phase is held at zero here.
                    if (input.input.GetFire() && m_NumBulletsInMag > 0)
                    {
                        m_WeaponYawItr += (delta * 0.2f);
                        m_WeaponPitchItr = 0;

                        float itr = delta * 0.5f;
                        float addWalkYawVal = ((float)Math.PI * 0.015f);
                        float addWalkPitchVal = 0.0f;
                        float addWalkRollVal = -((float)Math.PI * 0.005f);
                        Vector3 wepPos = m_WepPosRunPullTrigger;

                        m_WeaponFireTimer += delta * 0.05f;
                        if (m_WeaponFireTimer > m_FireRate)
                        {
                            m_WeaponFired = true;
                            m_WeaponFireTimer = 0;
                            addWalkYawVal = ((float)Math.PI * 0.015f);
                            addWalkPitchVal = ((float)Math.PI * 0.01f);
                            addWalkRollVal = 0.0f;
                            wepPos = m_WepPosRunFire;
                        }
                        else
                        {
                            m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, y + addWalkYawVal, itr);
                            m_WeaponRunPitch = math.math.fltLerp(m_WeaponRunPitch, x + addWalkPitchVal, itr);
                            m_WeaponWalkPitch = math.math.fltLerp(m_WeaponWalkPitch, addWalkRollVal, itr);
                            m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, wepPos, itr);

                            m_WeaponYawItr = math.math.fltLerp(m_WeaponYawItr, 0.0f, itr);
                            yawOffset += ((float)Math.Sin(m_WeaponYawItr) * 0.015f);
                        }
                    }
                    else
                    {
                        m_WeaponYawItr += (delta * 0.2f);
                        m_WeaponPitchItr += (delta * 0.4f);
                        m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, y + ((float)Math.PI * 0.015f), (delta * 0.2f));
                        m_WeaponRunPitch = math.math.fltLerp(m_WeaponRunPitch, x - 0.0f, (delta * 0.2f));
                        m_WeaponWalkPitch = math.math.fltLerp(m_WeaponWalkPitch, 0.0f, (delta * 0.2f));
                        m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, m_WepPosRun, delta);
                        m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, y + ((float)Math.PI * 0.015f), (delta * 0.2f));
                    }
                }
                else
                {
                    m_WeaponYawItr += (delta * 0.4f);
                    m_WeaponPitchItr += (delta * 0.8f);
                    m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, y + (((float)Math.PI * 0.15f)), (delta * 0.5f));
                    m_WeaponRunPitch = math.math.fltLerp(m_WeaponRunPitch, x - (((float)Math.PI * 0.1f)), (delta * 0.5f));
                    m_WeaponWalkPitch = math.math.fltLerp(m_WeaponWalkPitch, 0.0f, (delta * 0.5f));
                    m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, m_WepPosRun, delta);
                }

                // Both bob phases wrap, then add a ±0.05 sine offset for every running case.
                if (m_WeaponYawItr > ((float)Math.PI * 2)) m_WeaponYawItr -= ((float)Math.PI * 2);
                yawOffset += ((float)Math.Sin(m_WeaponYawItr) * 0.05f);

                if (m_WeaponPitchItr > ((float)Math.PI * 2)) m_WeaponPitchItr -= ((float)Math.PI * 2.0f);
                pitchOffset += ((float)Math.Sin(m_WeaponPitchItr) * 0.05f);
            }
            else if (input.input.GetFire() && m_NumBulletsInMag > 0)
            {
                // Firing while standing or walking eases toward the pull-trigger pose; on the shot
                // Update the target switches to the fire pose with a 0.015π pitch kick and no
                // roll.
                float itr = delta * 0.5f;
                float addWalkYawVal = ((float)Math.PI * 0.015f);
                float addWalkPitchVal = 0.0f;
                float addWalkRollVal = ((float)Math.PI * 0.005f);
                Vector3 wepPos = m_WepPosWalkPullTrigger;

                m_WeaponFireTimer += delta * 0.05f;
                if (m_WeaponFireTimer > m_FireRate)
                {
                    m_WeaponFired = true;
                    m_WeaponFireTimer = 0;
                    addWalkYawVal = ((float)Math.PI * 0.015f);
                    addWalkPitchVal = ((float)Math.PI * 0.015f);
                    addWalkRollVal = 0.0f;
                    wepPos = m_WepPosWalkFire;
                }

                m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, y + addWalkYawVal, itr);
                m_WeaponRunPitch = math.math.fltLerp(m_WeaponRunPitch, x + addWalkPitchVal, itr);
                m_WeaponWalkPitch = math.math.fltLerp(m_WeaponWalkPitch, addWalkRollVal, itr);
                m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, wepPos, itr);

                // The yaw phase eases back toward zero, so sway fades while the trigger is held.
                m_WeaponYawItr = math.math.fltLerp(m_WeaponYawItr, 0.0f, itr);
                yawOffset += ((float)Math.Sin(m_WeaponYawItr) * 0.015f);
            }
            else if (fps.GetMoveDis() == 0)
            {
                m_WeaponFireTimer = 0;
                m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, y + ((float)Math.PI * 0.015f), (delta * 0.25f));
                m_WeaponRunPitch = math.math.fltLerp(m_WeaponRunPitch, x + 0.0f, (delta * 0.25f));
                m_WeaponWalkPitch = math.math.fltLerp(m_WeaponWalkPitch, 0.0f, (delta * 0.25f));
                m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, m_WepPosIdle, (delta * 0.25f));

                if (fps.GetCurWeaponType() == weapon.TYPE_DUALM60)
                {
                    yawOffset = 0;
                }
                else
                {
                    m_WeaponYawItr += (delta * 0.075f);

                    if (m_WeaponYawItr > ((float)Math.PI * 2)) m_WeaponYawItr -= ((float)Math.PI * 2.0f);
                    yawOffset += ((float)Math.Sin(m_WeaponYawItr) * 0.015f);
                }
            }
            else
            {
                // Walking scales both bob rates by fps.GetMoveDis, so faster movement advances the
                // phases faster.
                m_WeaponFireTimer = 0;
                m_WeaponRunYaw = math.math.fltLerp(m_WeaponRunYaw, y + ((float)Math.PI * 0.025f), (delta * 0.25f));
                m_WeaponRunPitch = math.math.fltLerp(m_WeaponRunPitch, x + ((float)Math.PI * 0.015f), (delta * 0.25f));
                m_WeaponWalkPitch = math.math.fltLerp(m_WeaponWalkPitch, 0.0f, (delta * 0.25f));
                m_WeaponOffset = math.math.Vec3Lerp(m_WeaponOffset, m_WepPosWalk, (delta * 0.25f));

                float movedis = fps.GetMoveDis() * (1.0f / 1.0f);

                m_WeaponYawItr += ((delta * 0.25f) * movedis);
                if (m_WeaponYawItr > ((float)Math.PI * 2)) m_WeaponYawItr -= ((float)Math.PI * 2.0f);
                yawOffset += ((float)Math.Sin(m_WeaponYawItr) * 0.025f);

                m_WeaponPitchItr += ((delta * 0.5f) * movedis);
                if (m_WeaponPitchItr > ((float)Math.PI * 2)) m_WeaponPitchItr -= ((float)Math.PI * 2.0f);
                pitchOffset += ((float)Math.Sin(m_WeaponPitchItr) * 0.01f);

                yawOffset = 0.0f;
            }

            // The weapon is anchored at the eye-adjusted position; everything else is an offset
            // from it.
            m_WeaponPos.X = offset.X;
            m_WeaponPos.Z = offset.Z;
            m_WeaponPos.Y = offset.Y;

            Matrix matAdjRotation; 
            // mat holds the weapon's own eased tilt plus pitch bob. The eye frame uses eye yaw
            // minus π/2, the yaw sway and the walk pitch. The offset is rotated by the eye frame
            // alone, and with XNA's row vectors Multiply(mat, eye) applies the tilt first, then
            // the eye rotation.
            Matrix mat = Matrix.CreateFromYawPitchRoll(m_WeaponRunYaw, m_WeaponRunPitch + pitchOffset, 0.0f);
            matAdjRotation = Matrix.CreateFromYawPitchRoll(eyeYaw - (((float)Math.PI * 0.5f)) - yawOffset, eyePitch + m_WeaponWalkPitch, 0.0f);

            Vector3 offsetTransVector3 = Vector3.Transform(m_WeaponOffset, matAdjRotation);

            matAdjRotation = Matrix.Multiply(mat, matAdjRotation);
            matAdjRotation.Translation = m_WeaponPos + offsetTransVector3;

            // While flying, the result is replaced by a fixed half-turn yaw and a translation of
            // (0, 1000, 0).
            if (fps.GetFly())
            {
                matAdjRotation = Matrix.CreateFromYawPitchRoll((float)Math.PI, 0.0f, 0.0f);
                matAdjRotation.Translation = new Vector3(0, 1000, 0);
            }

            // m_LookStep is stored after use, so the next Update measures the turn made since this
            // one.
            m_WeaponTransform[rqIndex] = matAdjRotation;
            m_LookStep.Y = eyeYaw;
            m_LookStep.X = eyePitch;

            if (!m_Reloading)
            {
                // A reload starts on a dry trigger pull or on the reload input when the magazine
                // is not full, and only while the reserve the refill draws from
                // (fps.GetAmmoCount) holds rounds.
                if ((m_NumBulletsInMag <= 0 && input.input.GetFire()) || (input.input.GetReload() && m_NumBulletsInMag < m_MagSize))
                {
                    if (fps.GetAmmoCount(m_Type) > 0)
                    {
                        m_Reloading = true;
                        m_ReloadTimer = 3.0f;               // in 3 seconds, we'll replenish the clip as long as we have bullets

                        // The reload cue plays once, when the reload starts.
                        Cue cue = m_fpsSoundBank.GetCue("reload");
                        cue.Play();
                    }
                }
            }

            if (m_WeaponFired && m_FPS)
            {
                // Each branch that sets m_WeaponFired first requires m_NumBulletsInMag > 0, so
                // this decrement stops at zero.
                m_NumBulletsInMag--;

                // M60 types use the M60 cue; all others use the other single-shot cue. Vibration
                // is the same for both.
                if (m_Type == weapon.TYPE_M60 || m_Type == weapon.TYPE_DUALM60)
                {
                    m_fpsSoundBank.GetCue("m60single").Play();

                    input.input.SetControllerVibration(0.22f, 0.75f, 0.5f);
                }
                else
                {
                    m_fpsSoundBank.GetCue("sigsingle").Play();

                    input.input.SetControllerVibration(0.22f, 0.75f, 0.5f);
                }
            }
        }

        public void UpdateBG()
        {
        }

        /// <summary>
        /// The dual M60 is delegated to its prop with the queued matrix. Other types set cull mode
        /// and technique, draw the weapon meshes, then draw the arms when in FPS mode outside the
        /// menu.
        /// </summary>
        public void Draw(int renderPass, int rqIndex)
        {
            if (m_Type == TYPE_DUALM60)
            {
                m_DualM60.m_PropTransform[rqIndex] = m_WeaponTransform[rqIndex];
                m_DualM60.Draw(renderPass, rqIndex);
            }
            else
            {
                Game1.EffectParametersStruct esp = Game1.GetEffectParams();

                if (m_Type == weapon.TYPE_SIG556)
                {
                    // No culling for this weapon type, so faces are drawn from both sides.
                    Game1.GetDevice().RenderState.CullMode = CullMode.None;
                }
                else
                {
                    Game1.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                }

                if (renderPass == RENDER_PASS_NORMAL)
                {
                    m_WeaponMenuYaw = 0;

                    if (m_BlinkTimer > 1)
                    {
                        Game1.GetEffect().CurrentTechnique = esp.m_T_FPSWeaponBlink;
                    }
                    else
                    {
                        Game1.GetEffect().CurrentTechnique = esp.m_T_FPSWeapon;
                    }
                }
                else if (renderPass == RENDER_PASS_SHADOW)
                {
                    Game1.GetEffect().CurrentTechnique = esp.m_T_FPSWeaponShadow;
                }
                else if (renderPass == RENDER_PASS_MENU)
                {
                    m_WeaponMenuYaw += input.input.m_MenuRoll * 0.1f;

                    Game1.GetEffect().CurrentTechnique = esp.m_T_FPSWeaponMenu;
                    // The menu pass forces counter-clockwise culling even for the type drawn
                    // unculled above.
                    Game1.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                }

                // Outside FPS mode m_Transform keeps whatever the Transform setter last stored.
                if (m_FPS) m_Transform = m_WeaponTransform[rqIndex];

                foreach (ModelMesh mesh in m_WeaponModel.Meshes)
                {
                    // Any mesh named grenade is hidden while the magazine is empty.
                    if (mesh.Name == "grenade")
                    {
                        if (m_NumBulletsInMag < 1)
                        {
                            continue;
                        }
                    }

                    foreach (Effect currenteffect in mesh.Effects)
                    {
                        if (currenteffect != null)
                        {
                            // World matrix is the mesh's bone matrix times m_Transform. The
                            // rotation parameter gets the same matrix with translation zeroed,
                            // then the texture is set on the shared effect before mesh.Draw.
                            Matrix mat = m_WeaponTransforms[mesh.ParentBone.Index] * m_Transform;
                            esp.m_matWorld.SetValue(mat);

                            mat.Translation = Vector3.Zero;

                            esp.m_matRotation.SetValue(mat);

                            esp.m_ColorMap1.SetValue(m_WeaponTexture);

                            Game1.GetEffect().CommitChanges();
                        }
                    }

                    mesh.Draw();
                }

                if (m_FPS && renderPass != RENDER_PASS_MENU)
                {
                    // Each arm mesh uses one world matrix: a uniform scale of 0.385 applied before
                    // m_Transform.
                    Matrix matSKinScale = Matrix.CreateScale(0.385f);

                    foreach (ModelMesh mesh in m_WeaponModelArms.Meshes)
                    {
                        foreach (Effect currenteffect in mesh.Effects)
                        {
                            if (currenteffect != null)
                            {
                                Matrix mat = matSKinScale * m_Transform;
                                esp.m_matWorld.SetValue(mat);

                                mat.Translation = Vector3.Zero;

                                esp.m_matRotation.SetValue(mat);

                                esp.m_ColorMap1.SetValue(m_ArmsTexture);

                                Game1.GetEffect().CommitChanges();
                            }
                        }

                        mesh.Draw();
                    }
                }
            }
        }

        public void FireWeapon(float gameTime, AudioListener al, AudioEmitter ae)
        {
            return;
        }
    }
}
