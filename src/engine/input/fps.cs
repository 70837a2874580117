/*
 * Runs the first-person player: each Update call turns stick and look input into movement,
 * collision, camera orientation, weapon firing and hit effects, and the static fields it writes
 * (eye, look-at, direction, health, ammo, death state) are read through the static getters by
 * other game code. Initialize must run once before anything touches the bullet-hit queue, because
 * it allocates the per-slot hit arrays, loads the step-sound cue names and fills the navigation
 * map from a texture; Reset later restores per-life values without reallocating. Damage arrives
 * asynchronously through AddBulletHit and AddGrenadeHit into a per-render-queue slot, and Update
 * reads that slot to twist the view toward the shots. When health reaches zero, Update switches to
 * a death branch that sinks the camera and counts down to a respawn flag, while a separate timer
 * periodically snapshots position and ammo as the respawn point.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using fenvoTo.engine.math;
using fenvoTo.engine.render;
using fenvoTo.engine.level;
using fenvoTo.engine.physics;

namespace fenvoTo.engine.input
{
    /// <summary>
    /// Nearly all state is static, so every instance shares one player; only the random source,
    /// step-sound bookkeeping and camera yaw/pitch/speed live per instance.
    /// </summary>
    public class fps
    {
        // vars
        static int m_TracerBullet = 0;
        /// <summary>
        /// Selects the active weapon slot: 0 is m_Weapon, 1 is m_SecWeapon; every getter and Update
        /// branch tests it against exactly these two values.
        /// </summary>
        public static int m_CurWeapon = 0;

        // flags
        private static bool m_Fly = false;

        /// <summary>
        /// Player health in the range 0 to 100; damage clamps it at 0, and Update regenerates it
        /// and clamps it at 100.
        /// </summary>
        static float m_MyHealth = 100.0f;
        /// <summary>
        /// Grows toward 1 while the player is dead and the camera has sunk to the ground; it is
        /// exposed through GetDeathRoll and returned to 0 by Reset.
        /// </summary>
        static float m_DeathRoll = 0;
        /// <summary>
        /// Set to 0.5 when a shot hits a character and reduced by gameTime*0.01 every Update, so at
        /// gameTime 16 it stays positive for about three frames.
        /// </summary>
        static public float m_ShowReticleHitTimer = 0.0f;
        /// <summary>
        /// When false while attached to the helicopter, look input is ignored and the attached yaw
        /// and pitch drift back to zero.
        /// </summary>
        static public bool m_AcceptInput = true;

		/// <summary>
		/// Forces the death branch of Update even with health left; it is cleared once the death
		/// timer passes 10.
		/// </summary>
		static public bool m_Restart = false;

        /// <summary>
        /// Amount subtracted from eye height while crouched; it eases toward 90 and back toward 0
        /// when standing.
        /// </summary>
        static float m_CrouchHeight = 0;

        /// <summary>
        /// Cooldown after landing: set to 2 on touchdown and reduced by half of gameTimeHZ each
        /// frame, and a new jump is allowed only once it is below zero.
        /// </summary>
        static float m_JumpTimer = 0.0f;
        /// <summary>
        /// Upward step added to the height each frame during a jump, starting at 16 and reduced a
        /// little every frame until the player drops below ground height.
        /// </summary>
        static float m_JumpForce = 0.0f;
		
		/// <summary>
		/// Set to 100 in Initialize; nothing else in this class reads or writes it.
		/// </summary>
		static public float m_HealthSave = 0.0f;
        /// <summary>
        /// While positive, Update discards stick movement; it counts down by a tenth of gameTimeHZ
        /// per frame and is set by other code.
        /// </summary>
        static public float m_MoveTimer = 0;
		
        /// <summary>
        /// Counts up at a quarter of gameTimeHZ; each time it passes 5, Update evaluates whether to
        /// record a respawn snapshot and restarts it from zero.
        /// </summary>
        static public float m_TestDeathTimer = 0.0f;
        /// <summary>
        /// Shares two roles: after death it counts toward the respawn at 10, and while alive it
        /// measures time since the last snapshot, which must exceed 60 before a normal save.
        /// </summary>
        static public float m_DeathTimer = 0.0f;
        /// <summary>
        /// Raised once the death countdown finishes so other code can respawn the player at the
        /// saved position.
        /// </summary>
        static public bool m_Reserect = false;

        // weapons
        static public weapon m_Weapon = new weapon();
        /// <summary>
        /// Second weapon slot; it starts with IsFPS false and only becomes usable for switching
        /// after InitSecoundWeapon marks it.
        /// </summary>
        static public weapon m_SecWeapon = new weapon();

        /// <summary>
        /// Ammo totals captured at the last respawn snapshot, paired with the death-save position
        /// fields below.
        /// </summary>
        static public int m_556AmmoSave = 0;
        static public int m_m60AmmoSave = 0;
        static public int m_rpgAmmoSave = 0;
        static public int m_fragNagesSave = 0;

        /// <summary>
        /// Live ammo pools: the 5.56 pool is shared by every rifle and machine-gun type, the others
        /// by RPG and frag grenades.
        /// </summary>
        static public int m_556Ammo = 0;
        static public int m_rpgAmmo = 0;
        static public int m_fragNages = 0;

        /// <summary>
        /// Maps a weapon type to its pool; M4, SIG556, M60 and dual M60 all read the same 5.56
        /// count, and any other type yields 0.
        /// </summary>
        public static int GetAmmoCount(int weptype)
        {
            if ((weptype == weapon.TYPE_M4) ||
                (weptype == weapon.TYPE_SIG556) ||
                (weptype == weapon.TYPE_M60) ||
                (weptype == weapon.TYPE_DUALM60))
            {
                return m_556Ammo;
            }
            else if (weptype == weapon.TYPE_RPG)
            {
                return m_rpgAmmo;
            }
            else if (weptype == weapon.TYPE_FRAGNADE)
            {
                return m_fragNages;
            }
            return 0;
        }

        /// <summary>
        /// Writes a pool and clamps it to its cap of 300, 3 or 5; for the dual M60 the count
        /// argument is ignored and the 5.56 pool is set to 2000, above the normal cap.
        /// </summary>
        public static void SetAmmoCount(int weptype, int count)
        {
            if ((weptype == weapon.TYPE_M4) ||
                (weptype == weapon.TYPE_SIG556) ||
                (weptype == weapon.TYPE_M60))
            {
                m_556Ammo = count;
                if (m_556Ammo > 300)
                {
                    m_556Ammo = 300;
                }
            }
            else if (weptype == weapon.TYPE_RPG)
            {
                m_rpgAmmo = count;
                if (m_rpgAmmo > 3)
                {
                    m_rpgAmmo = 3;
                }
            }
            else if (weptype == weapon.TYPE_FRAGNADE)
            {
                m_fragNages = count;
                if (m_fragNages > 5)
                {
                    m_fragNages = 5;
                }
            }
            else if (weptype == weapon.TYPE_DUALM60)
            {
                m_556Ammo = 2000;
            }
        }

        /// <summary>
        /// Same grouping and caps as SetAmmoCount, but adds to the pool, for example 280 plus 50
        /// rifle rounds clamps to 300; a dual M60 pickup again sets the pool to 2000 outright.
        /// </summary>
        public static void AddAmmo(int weptype, int count)
        {
            if ((weptype == weapon.TYPE_M4) ||
                (weptype == weapon.TYPE_SIG556) ||
                (weptype == weapon.TYPE_M60))
            {
                m_556Ammo += count;
                if (m_556Ammo > 300)
                {
                    m_556Ammo = 300;
                }
            }
            else if (weptype == weapon.TYPE_RPG)
            {
                m_rpgAmmo += count;
                if (m_rpgAmmo > 3)
                {
                    m_rpgAmmo = 3;
                }
            }
            else if (weptype == weapon.TYPE_FRAGNADE)
            {
                m_fragNages += count;
                if (m_fragNages > 5)
                {
                    m_fragNages = 5;
                }
            }
            else if (weptype == weapon.TYPE_DUALM60)
            {
                m_556Ammo = 2000;
            }
        }

        /// <summary>
        /// Returns the magazine count of the active slot; slot 1 reports 0 when its weapon type is
        /// -1.
        /// </summary>
        public static int GetCurWeaponAmmoInMag()
        {
            if (m_CurWeapon == 1)
            {
                if (m_SecWeapon.Type != -1)
                {
                    return m_SecWeapon.NumBulletInMag;
                }
                return 0;
            }
            else
            {
                return m_Weapon.NumBulletInMag;
            }
        }

        /// <summary>
        /// Returns the type of whichever slot m_CurWeapon selects, with no check on the second
        /// slot.
        /// </summary>
        public static int GetCurWeaponType()
        {
            if (m_CurWeapon == 1)
            {
                return m_SecWeapon.Type;
            }
            return m_Weapon.Type;
        }

        // callers player position
        static public float m_MoveDis = 0;
        /// <summary>
        /// Phase of the vertical head bob, kept in 0 to 2π; both GetEyePosAdjust and
        /// GetLookAtAdjust add sin of it times 2 to their height.
        /// </summary>
        static float m_MoveItr = 0;
        /// <summary>
        /// Phase of the smaller look-up/down sway, advanced at half the bob rate while moving.
        /// </summary>
        static float m_YawItr = 0;

        /// <summary>
        /// Sway offsets subtracted from or added to the free-look yaw and pitch when building the
        /// view; they decay toward zero every frame.
        /// </summary>
        static float m_YawAdjust = 0;
        static float m_PitAdjust = 0;
        /// <summary>
        /// Yaw offset that turns the view toward incoming fire; it eases toward the value derived
        /// from queued hits.
        /// </summary>
        static float m_YawHitAdjust = 0;
        static float m_PitHitAdjust = 0;
        /// <summary>
        /// Current camera-shake yaw offset, eased each frame toward a cosine wave driven by the
        /// shake angle.
        /// </summary>
        static float m_YawShake = 0;
        static float m_ShakeTime = 0;
        static float m_ShakeIntensity = 0;
        static float m_ShakeAngle = 0;

        /// <summary>
        /// Starts a shake lasting t units of gameTimeHZ with amplitude i; the angle of the cosine
        /// wave advances by 4*i per frame while the time stays positive.
        /// </summary>
        static public void SetCameraShake(float t, float i)
        {
            m_ShakeTime = t;
            m_ShakeIntensity = i;
        }

        /// <summary>
        /// Guards the one-time capture of the ambient audio engine and banks and the filling of the
        /// cue-name tables across repeated Initialize calls.
        /// </summary>
        static bool m_SoundInit = false;

        /// <summary>
        /// Per-render-queue list of up to four incoming hit positions; numHits is both the count
        /// and the next free index, so the list works as a stack.
        /// </summary>
        struct BulletHit
        {
            public int numHits;
            public Vector3[] dirVec;
            public Vector3[] bulletHit;
            public Matrix[] bulletMat;
        };

        /// <summary>
        /// Fixed seed 1, so the sequence of recoil offsets is the same on every run.
        /// </summary>
        readonly System.Random m_Rand = new System.Random(1);

        SoundEffect[] m_LeavesStepSounds = new SoundEffect[6];
        SoundEffect[] m_DirtStepSounds = new SoundEffect[6];
        SoundEffect[] m_WaterStepSounds = new SoundEffect[6];

        /// <summary>
        /// Six cue names per surface; Update plays them in turn through m_StepSoundsIndex, which
        /// wraps after index 5.
        /// </summary>
        static string[] m_CueStepLeaves = new string[6];
        static string[] m_CueStepDirt = new string[6];
        static string[] m_CueStepWater = new string[6];

        int m_StepSoundsIndex = 0;
        float m_StepSoundTimer = 0;

        SoundEffectInstance m_LeavesStepSoundInstance;
        SoundEffectInstance m_DirtStepSoundInstance;
        SoundEffectInstance m_WaterStepSoundInstance;

        static private AudioEngine m_fpsStepEngine;
        static private SoundBank m_fpsStepSoundBank;
        static private WaveBank m_fpsStepWaveBank;

        /// <summary>
        /// One hit list per render-queue index; the index passed to the damage and query methods
        /// must be below Game1.MAX_DATA_QUEUE.
        /// </summary>
        static BulletHit[] m_BulletHits = new BulletHit[Game1.MAX_DATA_QUEUE];
        /// <summary>
        /// Navigation map copied from a texture, read in Update as 512 entries per row with one
        /// entry per 128 world units; the top byte gates movement and the second byte marks the
        /// minefield.
        /// </summary>
        static public uint[] m_UserMap = new uint[512*512];

        /// <summary>
        /// Instance property over the shared static fly flag, which GetFly also reads; flying skips
        /// ground, crouch, jump and minefield handling.
        /// </summary>
        public bool SetFly
        {
            get
            {
                return m_Fly;
            }
            set
            {
                m_Fly = value;
            }
        }

        public static bool GetFly()
        {
            return m_Fly;
        }

        public static float GetMoveDis()
        {
            return m_MoveDis;
        }

        public static float GetHealth()
        {
            return m_MyHealth;
        }

        public static void SetHealth(float h)
        {
            m_MyHealth = h;
        }

        public static float GetDeathRoll()
        {
            return m_DeathRoll;
        }

        float m_FogSpawnTimer = 0;

        /// <summary>
        /// World-space direction built from the stick and yaw; it keeps its last value when the
        /// stick is released, so the position keeps moving while m_Speed decays.
        /// </summary>
        Vector3 m_MovementFactor;

        // camera placement
        public static Vector3 m_Dir;
        /// <summary>
        /// Eye and look-at are rebuilt at the end of every Update: eye equals m_Pos and look-at
        /// lies 100 units along the rotated view.
        /// </summary>
        public static Vector3 m_Eye;
        public static Vector3 m_At;
        public static Vector3 m_Up;
        public static Vector3 m_Pos;

        // camera placement death save
        public static Vector3 m_PosDeathSave;
        /// <summary>
        /// Respawn snapshot written by the periodic save check in Update.
        /// </summary>
        public static Vector3 m_LookAtDeathSave;
        public static Vector3 m_DirDeathSave;
        public static Vector3 m_YawPitchDeathSave;

        // attachment stuff
        public static float m_YawAttached = 0;
        public static float m_PitchAttached = 0;

        /// <summary>
        /// Per-frame stick vector and scaled look delta, both refreshed at the start of each live
        /// Update.
        /// </summary>
        static Vector3 m_Move;
        static Vector3 m_Look;

        /// <summary>
        /// Visibility targets set in Initialize; Update eases Game1.m_Visability toward the fog one
        /// inside the minefield and back outside it.
        /// </summary>
        Vector3 m_NormalVisability;
        Vector3 m_FogVisability;

        // camera settings
        float m_Speed;
        /// <summary>
        /// Free-look yaw wrapped into 0 to 2π; while attached it is overwritten every frame from
        /// the attached yaw plus the helicopter yaw.
        /// </summary>
        float m_Yaw;
        float m_Pitch;
        /// <summary>
        /// Recoil offsets added by each shot and eased back to zero every frame.
        /// </summary>
        float m_YawFire;
        float m_PitchFire;

        // read only settings
        public static Vector3 GetLookDirNorm()
        {
            return m_Dir;
        }

        public static Vector3 GetEyePos()
        {
            return m_Eye;
        }

        public static Vector3 GetLookAt()
        {
            return m_At;
        }

        public static Vector3 GetUp()
        {
            return m_Up;
        }

        public static Vector3 GetLookStep()
        {
            return m_Look;
        }

        /// <summary>
        /// Head-bob corrected eye height: with m_MoveItr at π/2 the sine is 1, so Y rises by 2.
        /// </summary>
        public static Vector3 GetEyePosAdjust()
        {
            Vector3 ret = m_Pos;
            ret.Y += (float)Math.Sin(m_MoveItr) * 2.0f;
            return ret;
        }

        public static Vector3 GetLookAtAdjust()
        {
            Vector3 ret = m_At;
            ret.Y += (float)Math.Sin(m_MoveItr) * 2.0f;
            return ret;
        }

        public static weapon GetWeapon()
        {
            return m_Weapon;
        }

        public static weapon GetSecWeapon()
        {
            return m_SecWeapon;
        }

        /// <summary>
        /// Records a shot from hitFrom into slot index and removes hit*0.125 health, so a hit of 40
        /// costs 5; when the slot already holds four hits the whole call is dropped, damage
        /// included, and crossing below zero clamps health and restarts the death timer.
        /// </summary>
        public static void AddBulletHit(Vector3 hitFrom, Vector3 myPos, Vector3 myDir, int index, float hit)
        {
            if (m_BulletHits[index].numHits < 4)
            {
                if (m_MyHealth > 0.0f)
                {
                    m_MyHealth -= hit * 0.125f;
                    if (m_MyHealth < 0.0)
                    {
                        m_MyHealth = 0;
                        m_DeathTimer = 0;
                    }
                }

                m_BulletHits[index].bulletHit[m_BulletHits[index].numHits] = hitFrom;
                m_BulletHits[index].numHits++;
            }
        }

        /// <summary>
        /// Grenade damage, returned early when the helicopter ending flag is set; on route 3 it is
        /// scaled to 10% within 5 units of the last enemy death and to 25% otherwise, so 40 damage
        /// becomes 4 or 10.
        /// </summary>
        public static void AddGrenadeHit(Vector3 hitFrom, float damage, int index)
        {
            if (helicopter.m_End)
            {
                return;
            }

            if (helicopter.m_CurrentRoute == helicopter.m_Route3)
            {
                if (badguy.m_TimeSinceLastDeath < 5.0f)
                {
                    damage *= 0.1f;
                }
                else
                {
                    damage *= 0.25f;
                }          
            }

            if (m_MyHealth > 0.0f)
            {
                m_MyHealth -= damage;

                if (m_MyHealth < 0.0)
                {
                    m_MyHealth = 0;
                    // died
                    m_DeathTimer = 0;
                }
            }

            // Unlike bullets, the damage above is applied even when the hit list is full; only the
            // position is dropped.
            if (m_BulletHits[index].numHits < 4)
            {
                m_BulletHits[index].bulletHit[m_BulletHits[index].numHits] = hitFrom;
                m_BulletHits[index].numHits++;
            }
        }

        /// <summary>
        /// Pops the most recently stored hit into vecHit and returns true, or returns false with
        /// vecHit untouched when the slot is empty.
        /// </summary>
        public static bool GetBulletHit(int index, ref Vector3 vecHit)
        {
            if (m_BulletHits[index].numHits > 0)
            {
                m_BulletHits[index].numHits--;
                vecHit = m_BulletHits[index].bulletHit[m_BulletHits[index].numHits];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Pops the most recent hit position into vec, taking the same entry that GetBulletHit
        /// would return next.
        /// </summary>
        public static bool GetBulletMatrix(int index, Vector3 myDir, Vector3 myPos, ref Vector3 vec)
        {
            if (m_BulletHits[index].numHits > 0)
            {
                m_BulletHits[index].numHits--;
                vec = m_BulletHits[index].bulletHit[m_BulletHits[index].numHits];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reported yaw includes the hit reaction but not the shake, sway or recoil offsets used to
        /// build the view.
        /// </summary>
        public float GetYaw()
        {
            return m_Yaw - m_YawHitAdjust;
        }

        public void SetYaw(float y)
        {
            m_Yaw = y;
        }

        public float GetPitch()
        {
            return m_Pitch + m_PitHitAdjust;
        }

        public void SetPitch(float p)
        {
            m_Pitch = p;
        }

        public Vector3 GetPos()
        {
            return m_Pos;
        }

        public Vector3 GetMove()
        {
            return m_Move;
        }

        public Vector3 GetLook()
        {
            return m_Look;
        }

        public Vector3 GetMovementFactor()
        {
            return m_MovementFactor;
        }

        /// <summary>
        /// Returns -1 unless the second slot has been marked usable, so callers can treat -1 as no
        /// second weapon.
        /// </summary>
        public int GetSecoundWeaponType()
        {
            if (m_SecWeapon.IsFPS)
            {
                return m_SecWeapon.Type;
            }
            return -1;
        }

        /// <summary>
        /// Loads a weapon type into the second slot and marks it usable, which is what allows
        /// switching from then on.
        /// </summary>
        public void InitSecoundWeapon(int type)
        {
            m_SecWeapon.Initialize(type);
            m_SecWeapon.IsFPS = true;
        }

        static public bool m_InMineField = false;

        static public bool m_SwitchWeapon = false;

        static public bool m_InJump = false;
        static public bool m_InCrouch = false;

        /// <summary>
        /// Starts a switch only off route 3, when none is in progress and a second weapon exists;
        /// both weapons get Switching set, and Update flips m_CurWeapon once the active one clears
        /// it.
        /// </summary>
        public void SwitchWeapons()
        {
            if ((helicopter.m_CurrentRoute != helicopter.m_Route3) && (m_SwitchWeapon == false) && m_SecWeapon.IsFPS)
            {
                m_SwitchWeapon = true;
                GetWeapon().Switching = true;
                GetSecWeapon().Switching = true;
            }
        }

        /// <summary>
        /// One-time setup; it also puts position, orientation and ammo in their starting state,
        /// overlapping with Reset.
        /// </summary>
        public void Initialize()
        {
            m_InJump = false;
            m_InCrouch = false;
            m_Yaw = 0;
            m_Pitch = 0;

            m_YawAttached = 0;
            m_PitchAttached = 0;

            m_Pos = new Vector3(0, 0, 0);
            m_PosDeathSave = new Vector3(0, 0, 0);
            m_HealthSave = 100.0f;

            m_Eye = new Vector3(0, 0, 0);    // start point
            m_At = new Vector3(1, 0, 0);     // end point
            m_Up = new Vector3(0, 1, 0);      // up plane

            // Full pools match the caps enforced by SetAmmoCount and AddAmmo.
            m_556Ammo = 300;
            m_rpgAmmo = 3;
            m_fragNages = 5;

            // Two visibility settings that Update blends between with a factor of gameTimeHZ*0.1.
            m_FogVisability = new Vector3(0.0f, 3.5f, 0.2f);
            m_NormalVisability = new Vector3(0.2f, 2.5f, 0.0f);

            Game1.m_Visability = m_NormalVisability;

            m_Weapon.Initialize(weapon.TYPE_M4);
            m_Weapon.IsFPS = true;
            m_SecWeapon.IsFPS = false;

            // Audio handles are borrowed from Game1's ambient engine and banks, so those must
            // already be created when this runs.
            if (!m_SoundInit)
            {
                m_fpsStepEngine = Game1.m_AmbientEngine;
                m_fpsStepSoundBank = Game1.m_AmbientSoundBank;
                m_fpsStepWaveBank = Game1.m_AmbientWaveBank;

                m_CueStepLeaves[0] = "woodstep0";
                m_CueStepLeaves[1] = "woodstep1";
                m_CueStepLeaves[2] = "woodstep2";
                m_CueStepLeaves[3] = "woodstep3";
                m_CueStepLeaves[4] = "woodstep4";
                m_CueStepLeaves[5] = "woodstep5";

                m_CueStepDirt[0] = "dirtstep0";
                m_CueStepDirt[1] = "dirtstep1";
                m_CueStepDirt[2] = "dirtstep2";
                m_CueStepDirt[3] = "dirtstep3";
                m_CueStepDirt[4] = "dirtstep4";
                m_CueStepDirt[5] = "dirtstep5";

                m_CueStepWater[0] = "waterstep0";
                m_CueStepWater[1] = "waterstep1";
                m_CueStepWater[2] = "waterstep2";
                m_CueStepWater[3] = "waterstep3";
                m_CueStepWater[4] = "waterstep4";
                m_CueStepWater[5] = "waterstep5";

                m_fpsStepEngine.GetCategory("fpsFoley").SetVolume(1.0f);
            }
            m_SoundInit = true;

            // Allocates the four-entry hit arrays for every queue slot; before this runs, the
            // damage methods and Update would index null arrays.
            for (int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
            {
                m_BulletHits[i].dirVec = new Vector3[4];
                m_BulletHits[i].bulletHit = new Vector3[4];
                m_BulletHits[i].bulletMat = new Matrix[4];
                for (int e = 0; e < 4; e++)
                {
                    m_BulletHits[i].bulletMat[e] = Matrix.Identity;
                }
            }

            // created user map for colissioning
            Texture2D rtex = Program.GetGame().Content.Load<Texture2D>("terrian\\navmap");
            // Reads the texture into the navigation map; the map has 512*512 entries and Update
            // indexes it as 512 per row.
            rtex.GetData<uint>(m_UserMap);
        }

        /// <summary>
        /// Per-life reset: restores health, ammo pools, timers, flags and weapon state, but leaves
        /// position and the respawn snapshot for the respawn code, and does not reload audio or the
        /// map.
        /// </summary>
        public void Reset()
        {
            m_Restart = false;
            m_TracerBullet = 0;
            m_CurWeapon = 0;
            m_MyHealth = 100.0f;

            m_DeathRoll = 0;

            m_CrouchHeight = 0;

            m_JumpTimer = 0;
            m_JumpForce = 0;

            m_DeathTimer = 0.0f;
            m_TestDeathTimer = 0.0f;
            m_Reserect = false;

            m_InJump = false;
            m_InCrouch = false;
            m_Yaw = 0;
            m_Pitch = 0;

            m_YawAttached = 0;
            m_PitchAttached = 0;

            m_AcceptInput = true;

            m_556Ammo = 300;
            m_rpgAmmo = 3;
            m_fragNages = 5;

            m_Weapon.Reset();
            m_Weapon.IsFPS = true;
            m_SecWeapon.Reset();
            m_SecWeapon.IsFPS = false;
        }

        /// <summary>
        /// Per-frame step; gameTime is the elapsed time and rqIndex picks both the hit slot to
        /// react to and the weapon matrix to use, so it must match the caller's render-queue slot.
        /// </summary>
        public void Update(float gameTime, int rqIndex)
        {
            // Most rates below are scaled by this value; with gameTime 16 it is 0.16.
            float gameTimeHZ = gameTime * 0.01f;

            // View direction from the previous frame, used by the save snapshot and fog spawning
            // before the camera is rebuilt at the end.
            Vector3 dirNorm = m_At - m_Eye;
            dirNorm.Normalize();

            m_ShowReticleHitTimer -= gameTimeHZ;

            // Shake target is zero once the shake time runs out, so the yaw shake then eases back
            // to rest.
            float ShakeEffectTarget = 0;
            m_ShakeTime -= gameTimeHZ;
            if (m_ShakeTime > 0)
            {
                ShakeEffectTarget = (float)Math.Cos(m_ShakeAngle) * m_ShakeIntensity;
                m_ShakeAngle += m_ShakeIntensity * 4.0f;
            }

            m_YawShake = math.math.fltLerp(m_YawShake, ShakeEffectTarget, gameTimeHZ);

            // Both timers advance at gameTimeHZ*0.25, 0.04 per frame at gameTime 16, so the death
            // branch needs about 250 frames to pass 10 and the save check fires about every 125
            // frames.
            m_TestDeathTimer += gameTimeHZ * 0.25f;
            m_DeathTimer += gameTimeHZ * 0.25f;

            // am I dead?
            if ((m_MyHealth <= 0.0) || m_Restart)
            {
                // check of net death yet
                if (m_DeathTimer > 10.0f)
                {
                    // The countdown has finished: flag a respawn and clear a pending restart.
                    m_DeathTimer = 0.0f;

                    // failed mission therefore return to 
                    // last save point
                    m_Reserect = true;
                    m_Restart = false;

                    // On route 3 the respawn also restarts the helicopter's flight out and the RPG
                    // fight.
                    if (helicopter.m_CurrentRoute == helicopter.m_Route3)
                    {
                        // final mission - reset helicopter
                        Program.GetGame().Huey.SetupFlightOut();
                        Program.GetGame().Farmers.ResetRPGFight();
                    }
                }

                // A restart still pending before the countdown finishes stops the frame here,
                // without the sinking camera below.
                if (m_Restart)
                {
                    return;
                }

                // On route 3 the dead player stays fixed to the helicopter seat while the attached
                // look angles settle back to straight ahead.
                if (helicopter.m_CurrentRoute == helicopter.m_Route3)
                {
                    // final mission reset
                    m_Pos = Program.GetGame().Huey.m_HeliPos + Program.GetGame().Huey.m_HeliOffset;
                    m_Move = Vector3.Zero;
                    m_MoveDis = 0;
                    m_YawAttached = math.math.fltLerp(m_YawAttached, 0.0f, gameTime * 0.001f);
                    m_PitchAttached = math.math.fltLerp(m_PitchAttached, 0.0f, gameTime * 0.001f);
                    return;
                }

                Vector3 up = Vector3.UnitY;

                // Target is 20 above the ground instead of the 180 used while alive, so the camera
                // drops to floor level.
                float height = heightmap.Intersect(m_Pos, ref up) + 20;

                m_Pos.Y = math.math.fltLerp(m_Pos.Y, height, gameTimeHZ  * 0.35f);

                m_At.Y = math.math.fltLerp(m_At.Y, height, gameTimeHZ * 0.355f);
                // Look-at descends slightly faster than the eye; once the two are within 0.5 in
                // height the death roll starts building toward 1.
                if ((m_Pos.Y - m_At.Y) < 0.5f)
                {
                    m_DeathRoll = math.math.fltLerp(m_DeathRoll, 1.0f, gameTimeHZ * 0.45f);
                }

                return;
            }

            // determine test death pos?
            if (m_TestDeathTimer > 5.0f)
            {
                // Riding the helicopter on route 0 forces a snapshot every check, ignoring the
                // 60-unit wait and combat state.
                bool forceSave = false;
                if (Program.GetGame().Huey.m_AttachedToHuey && (helicopter.m_CurrentRoute == helicopter.m_Route0))
                {
                    forceSave = true;
                }

                m_TestDeathTimer = 0.0f;
                // lets see if we can save our progress
                if (badguy.m_PilotSaved || forceSave)
                {
                    // yep saved
                    if ((m_DeathTimer > 60.0f) || forceSave)
                    {
                        // yep save out
                        m_DeathTimer = 0;

                        // Outside forced saves, no snapshot is taken while the farmers are in
                        // combat, though the death timer is still reset.
                        if ((farmers.m_InCombat == false) || forceSave)
                        {
                            m_PosDeathSave = m_Pos;
                            m_LookAtDeathSave = m_At;
                            m_DirDeathSave = dirNorm;

                            m_YawPitchDeathSave.X = m_Yaw;
                            m_YawPitchDeathSave.Y = m_Pitch;

                            m_556AmmoSave = m_556Ammo;
                            m_rpgAmmoSave = m_rpgAmmo;
                            m_fragNagesSave = m_fragNages;
                        }
                    }
                }

                // remove not saved then reset
                if (badguy.m_PilotSaved == false)
                {
                    // Without a rescued pilot the saved ammo is reset to full, even overwriting a
                    // forced snapshot taken just above.
                    m_556AmmoSave = 300;// reset
                    m_rpgAmmoSave = 3;// reset
                    m_fragNagesSave = 5;// reset
                }
            }

            // Regeneration of gameTimeHZ*1.2, about 0.19 health per frame at gameTime 16, capped
            // at 100.
            m_MyHealth += gameTimeHZ * 1.2f;
            if (m_MyHealth > 100)
            {
                m_MyHealth = 100;
            }

            // Look input is scaled by gameTime*0.0001, making turn rate frame-rate independent; at
            // gameTime 16 a stick value of 1 turns 0.0016 radians.
            m_Look = input.GetLook();

            // scale this to game time
            m_Look = m_Look * 0.0001f * gameTime;

            // Movement is frozen until this timer has run down to zero or below.
            m_MoveTimer -= gameTimeHZ * 0.1f;

            if (m_MoveTimer <= 0.0f)
            {
                // get stick state
                m_Move = input.GetMove();
            }
            else
            {
                m_Move = Vector3.Zero;
            }

            // A throw with no grenades clears the request; otherwise one grenade is spent and
            // thrown along the view from the eye.
            if (input.GetThrow())
            {
                // do fragnading
                if (m_fragNages < 1)
                {
                    input.ClearThrow();
                }
                else
                {
                    m_fragNages--;
                    Vector3 dd = m_At - m_Eye;
                    dd.Normalize();
                    Vector3 sidev = Vector3.Cross(dd, Vector3.UnitY);

                    // Cross product with world up gives a horizontal vector perpendicular to the
                    // view, so the grenade starts 48 units to one side of the eye.
                    sidev *= 48.0f;

                    // spawn grenade
                    grenade.Throw(m_Eye + sidev, dd, 0, true, false);
                }
            }

            // Completes a pending switch once the active weapon clears its Switching flag, then
            // toggles the slot 0 to 1 or 1 to 0.
            if (m_SwitchWeapon)
            {
                if (m_CurWeapon == 0)
                {
                    if (GetWeapon().Switching == false)
                    {
                        m_SwitchWeapon = false;
                    }
                }
                else
                {
                    if (GetSecWeapon().Switching == false)
                    {
                        m_SwitchWeapon = false;
                    }
                }
                if (m_SwitchWeapon == false)
                {
                    m_CurWeapon++;
                    if (m_CurWeapon > 1)
                    {
                        m_CurWeapon = 0;
                    }
                }
            }

            // Same start conditions as SwitchWeapons except for the route 3 check.
            if (input.GetSwitchWep() && (m_SwitchWeapon == false) && m_SecWeapon.IsFPS)
            {
                m_SwitchWeapon = true;
                GetWeapon().Switching = true;
                GetSecWeapon().Switching = true;
            }

            // sample hight map bilinear
            Vector3 slopeNorm = Vector3.UnitY;

            // While riding the helicopter and not flying, position is pinned to the seat and
            // refreshed as the respawn point each frame.
            if (Program.GetGame().Huey.m_AttachedToHuey && (m_Fly == false))
            {
                m_Pos = Program.GetGame().Huey.m_HeliPos + Program.GetGame().Huey.m_HeliOffset; ;
                m_PosDeathSave = m_Pos;
                m_Move = Vector3.Zero;
                m_MoveDis = 0;
            }
            else
            {
                // Crouch is a toggle: each frame that reports the crouch input flips the state.
                if ((m_InCrouch == false) && input.GetCrouch())
                {
                    m_InCrouch = true;
                }
                else
                    if (m_InCrouch && input.GetCrouch())
                    {
                        m_InCrouch = false;
                    }

                m_JumpTimer -= gameTimeHZ * 0.5f;

                // Jump needs the cooldown below zero and cancels crouch; the starting force of 16
                // is added to height on the first airborne frame.
                if ((m_InJump == false) && input.GetJump() && (m_JumpTimer < 0.0f))
                {
                    m_InJump = true;
                    m_InCrouch = false;
                    m_JumpForce = 16.0f;
                }

                // sprite length esqe calu for speed adjust
                m_MoveDis = m_Move.Length();

                // Stick Z is applied along yaw+π/2 and stick X along yaw, for example yaw 0 with
                // stick X 1 gives a factor of (0,0,1); pitch adds a vertical part from stick Z.
                if (m_MoveDis != 0.0f)
                {
                    m_MovementFactor = Vector3.Zero;

                    m_MovementFactor.X += (float)Math.Sin(m_Yaw + (Math.PI / 2.0f)) * m_Move.Z;
                    m_MovementFactor.Z += (float)Math.Cos(m_Yaw + (Math.PI / 2.0f)) * m_Move.Z;
                    m_MovementFactor.X += (float)Math.Sin(m_Yaw) * m_Move.X;
                    m_MovementFactor.Z += (float)Math.Cos(m_Yaw) * m_Move.X;
                    m_MovementFactor.Y += (float)Math.Sin(m_Pitch) * m_Move.Z;

                    // Target speed by stance: 0.1 aiming, 0.75 running, 0.25 running crouched, 0.2
                    // walking, 0.15 crouched; with no stick input it decays toward 0 at three
                    // quarters of the rate.
                    if (input.GetSighted())
                    {
                        m_Speed = math.math.fltLerp(m_Speed, 0.1f, gameTimeHZ);
                    }
                    else
                        if (input.GetRun())
                        {
                            if (m_InCrouch)
                            {
                                m_Speed = math.math.fltLerp(m_Speed, 0.25f, gameTimeHZ);
                            }
                            else
                            {
                                m_Speed = math.math.fltLerp(m_Speed, 0.75f, gameTimeHZ);
                            }
                        }
                        else
                            if (m_InCrouch)
                            {
                                m_Speed = math.math.fltLerp(m_Speed, 0.15f, gameTimeHZ);
                            }
                            else
                            {
                                m_Speed = math.math.fltLerp(m_Speed, 0.2f, gameTimeHZ);
                            }
                }
                else
                {
                    m_Speed = math.math.fltLerp(m_Speed, 0.0f, gameTimeHZ * 0.75f);
                }

                // Kept so a move into a blocked map cell can be undone.
                Vector3 posOld = m_Pos;

                // add any movement done relative to camera
                m_Pos += (m_MovementFactor * m_Speed) * gameTime;

                // minefield check first, but only if not flying
                if (m_Fly == false)
                {
                    // bounds check before chop code
                    Vector3 checkPos = m_Pos;

                    // World position to map cell at 128 units per cell; X 1000 and Z 2000 give
                    // column 7, row 15 and index 15*512+7 = 7687.
                    float fx = checkPos.X / 128.0f;
                    float fz = checkPos.Z / 128.0f;

                    int z1 = ((int)fz) * 512;
                    int x1 = ((int)fx);

                    int index = z1 + x1;

                    // A zero top byte marks the cell as blocked, so this frame's step is undone.
                    if ((m_UserMap[index] & 0xff000000) < 1)
                    {
                        m_Pos = posOld;
                    }

                    m_InMineField = false;
                    // Any bit set in the second byte marks a minefield cell: visibility blends
                    // toward fog and fog particles spawn periodically.
                    if ((m_UserMap[index] & 0xff00) > 1)
                    {
                        m_InMineField = true;

                        Game1.m_Visability = math.math.Vec3Lerp(Game1.m_Visability, m_FogVisability, gameTimeHZ * 0.1f);

                        m_FogSpawnTimer += gameTimeHZ;

                        // Fog spawns once the timer passes 4, about every 25 frames at gameTime
                        // 16, drifting along the view only while moving.
                        if (m_FogSpawnTimer > 4.0f)
                        {
                            m_FogSpawnTimer = 0;
                            if (m_MoveDis != 0.0f)
                            {
                                particles.SpawnFog(m_Pos, dirNorm);
                            }
                            else
                            {
                                particles.SpawnFog(m_Pos, Vector3.Zero);
                            }
                        }
                    }
                    else
                    {
                        Game1.m_Visability = math.math.Vec3Lerp(Game1.m_Visability, m_NormalVisability, gameTimeHZ * 0.1f);
                    }
                }

                int numFound = 0;
                Vector3[] finds = new Vector3[128];
                Vector3 totalTreeforce = Vector3.Zero;

                // Trees near the eye are gathered into a 128-entry buffer and the first one found
                // within 96 units horizontally pushes the player away.
                Program.GetGame().Tree.GetTreeGrid(GetEyePos(), ref finds, ref numFound);

                if (numFound > 0)
                {
                    for (int i = 0; i < numFound; i++)
                    {
                        Vector3 tdis = GetEyePos() - finds[i];
                        tdis.Y = 0;
                        float treeDisSqr = tdis.LengthSquared();

                        // 96 squared = 9216 ~ radius of tree
                        if (treeDisSqr < 9216.0f)
                        {
                            // Push falls off with squared distance: at 48 units the squared ratio
                            // is 0.25, so the push is 0.75 of the offset, and the loop stops after
                            // the first close tree.
                            totalTreeforce += tdis * (1.0f - (treeDisSqr / 9216.0f));
                            break;
                        }
                    }
                }

                // Tree push is applied directly to the position, outside the timed movement
                // scaling.
                m_Pos += totalTreeforce;

                // cant be done easily with ray 'cos looping terain would allow you 
                // see around rock and look up through rock
                bool remove = false;
                float dis = 0;
                Vector3 deltaMove = Vector3.Zero;
                RockStruct rock = new RockStruct();
                // Returns the squared distance to a nearby rock and fills rock and deltaMove;
                // rock.model stays null when none is returned, which skips the rock logic.
                float rockDisSqr = rocks.Intersect(ref m_Pos, ref deltaMove, ref rock);

                if (rock.model != null)
                {
                    dis = rock.model.PropPhysicsRadius;
                    dis *= dis;

                    if (rockDisSqr < dis)
                    {
                        // possible collision with that real block of rock
                        // check with ray as why we cant ajust the checks 
                        // distance for rays!
                        float dd = 0;
                        // Ray starts 120 below the player and points horizontally at the rock
                        // centre, testing the lower body against the real mesh.
                        Vector3 tp = m_Pos;
                        tp.Y -= 120;

                        Vector3 dir = (rock.pos - tp);
                        dir.Y = 0;
                        dir.Normalize();

                        Vector3 norm = Vector3.Zero;

                        Matrix mat = Matrix.CreateRotationY(rock.yaw);
                        mat.Translation = rock.pos;
                        if (rock.model.IntersectRay(ref tp, ref dir, ref norm, ref dd, ref mat))
                        {
                            // yep
                            dd *= dd;
                            // A mesh hit closer than 0.2 of the squared physics radius pushes the
                            // player out horizontally, scaled by how deep inside the radius they
                            // are; a farther hit or a miss marks the rock for stepping up onto
                            // instead.
                            if (dd < (dis * 0.2f))
                            {
                                remove = false;
                                deltaMove.Y = 0.0f;
                                m_Pos += deltaMove * (1.0f - (rockDisSqr / dis));
                            }
                            else
                            {
                                remove = true;
                            }
                        }
                        else
                        {
                            remove = true;
                        }
                    }
                }

                int cabinHits = 0;
                float[] cabinDists = new float[8];
                Vector3[] cabinVecs = new Vector3[8];
                // Cabin and helicopter spheres are tested 96 below the eye, roughly at body
                // height.
                Vector3 eye = m_Eye;
                eye.Y -= 96.0f;
                if (cabins.IntersectSphere(ref eye, 48.0f, ref cabinVecs, ref cabinDists, ref cabinHits, 8))
                {
                    // affect player
                    // (radius - dist)
                    for (int i = 0; i < cabinHits; i++)
                    {
                        // Each contact pushes along its returned vector by its returned distance,
                        // up to eight contacts.
                        m_Pos += cabinVecs[i] * cabinDists[i];
                    }
                }

                bool raisePlayer = false;
                float raisedHeight = 1000.0f;
                Vector3 downCabin = Vector3.UnitY * -1;
                Vector3 norm2 = Vector3.Zero;

                // Downward ray from the eye; a hit distance below the starting 1000 means the
                // player is above a cabin roof, and the roof then replaces the terrain as the
                // ground.
                cabins.IntersectRay(ref m_Eye, ref downCabin, ref norm2, ref raisedHeight);
                if (raisedHeight < 1000.0f)
                {
                    // we are above a roof, so no collissioning
                    raisePlayer = true;
                }

                int hueyHits = 0;
                float[] hueyDists = new float[8];
                Vector3[] hueyVecs = new Vector3[8];
                // Helicopter body pushes the player out with a 64-radius sphere, up to eight
                // contacts.
                if (helicopter.IntersectSphere(ref eye, 64.0f, ref hueyVecs, ref hueyDists, ref hueyHits, 8))
                {
                    // affect player
                    // (radius - dist)
                    for (int i = 0; i < hueyHits; i++)
                    {
                        m_Pos += hueyVecs[i] * hueyDists[i];
                    }
                }

                Vector3 checkSpherePos = Vector3.Zero;
                float? shedlen = Program.GetGame().Shed.Intersect(ref m_Pos, ref checkSpherePos);

                if (shedlen.HasValue)
                {
                    // closer than 256 then apply force
                    if (shedlen < (256.0f * 256.0f))
                    {
                        // Shed push applies inside a squared distance of 256²; at half of that the
                        // factor is 0.5.
                        m_Pos += checkSpherePos * (1.0f - (shedlen.Value / (256.0f * 256.0f)));
                    }
                }

                if (m_Fly == false)
                {
                    // grab where the ground is
                    float height = heightmap.Intersect(m_Pos, ref slopeNorm) + 180;

                    // Eye height is 180 above whatever surface was chosen, terrain or cabin roof.
                    if (raisePlayer)
                    {
                        // move player above the cabinet
                        height = (m_Eye + (downCabin * raisedHeight)).Y + 180;
                    }

                    if (remove)
                    {
                        // raise player onto surface
                        float deltaHeight = 0.0f;
                        // When standing on a rock, a ray from 190 above straight down finds the
                        // rock top, and the player is raised to it only if it is higher than the
                        // ground.
                        Vector3 ttp = m_Pos;
                        ttp.Y += 190.0f;

                        Vector3 dir = Vector3.UnitY * -1;

                        Vector3 norm = Vector3.Zero;

                        Matrix mat = Matrix.CreateRotationY(rock.yaw);
                        mat.Translation = rock.pos;
            
                        if (rock.model.IntersectRay(ref ttp, ref dir, ref norm, ref deltaHeight, ref mat))
                        {
                            // (ttp + (dir * deltaHeight)) = final ray hit point (height player should be at)
                            float thgt = (ttp + (dir * deltaHeight)).Y + 180.0f;

                            if (thgt > height)
                            {
                                height = thgt;
                            }
                        }
                    }

                    // check if crouching
                    if (m_InCrouch)
                    {
                        // Eases toward 90 until past 85.9, then holds, so the crouch depth settles
                        // just under 90.
                        if (m_CrouchHeight < 85.9f)
                        {
                            m_CrouchHeight = math.math.fltLerp(m_CrouchHeight, 90, gameTimeHZ * 0.5f);
                        }
                    }
                    else
                    {
                        m_CrouchHeight = math.math.fltLerp(m_CrouchHeight, 0, gameTimeHZ * 0.5f);
                    }

                    if (m_InJump)
                    {
                        m_Pos.Y += m_JumpForce;
                        // Force falls by 4.8*gameTimeHZ per frame, 0.768 at gameTime 16, so the
                        // arc peaks after about 21 frames.
                        m_JumpForce -= (12 * gameTimeHZ * 0.4f);
                        // Landing is detected by dropping below ground height, which also starts
                        // the 2-unit jump cooldown.
                        if (m_Pos.Y < height)
                        {
                            m_InJump = false;
                            m_JumpTimer = 2.0f;
                        }
                    }
                    else
                    {
                        // Grounded height before smoothing: the crouch depth is taken off the
                        // surface height.
                        m_Pos.Y = height - m_CrouchHeight;
                    }

                    // On a slope whose normal is below 0.85 against up, the player slides
                    // downhill; at 0.7 the horizontal push is 96*0.2 = 19.2 times the normal's X
                    // and Z. The height then eases toward the ground at gameTimeHZ*0.125 and is
                    // held at least at 16.
                    float slopeDot = Vector3.Dot(slopeNorm, Vector3.UnitY);

                    if (slopeDot < 0.85f)
                    {
                        // still too steep so move dude in new dir
                        m_Pos.X += slopeNorm.X * 96.0f * (0.9f - slopeDot);
                        m_Pos.Z += slopeNorm.Z * 96.0f * (0.9f - slopeDot);

                        // recalc height
                        height = heightmap.Intersect(m_Pos, ref slopeNorm) + 180.0f;
                    }

                    // work out height placement
                    m_Pos.Y = math.math.fltLerp(m_Pos.Y, height, gameTimeHZ * 0.125f);

                    // stop people going too low
                    if (m_Pos.Y < 16.0f)
                    {
                        m_Pos.Y = 16.0f;
                    }
                }
            }

            // wobble stuff for eye - look down
            // y = dou(sin(x * 359.0f / PI)) + up/down
            // change the 'x' of y and the eye will / up / down - pretty to look at
            // all but last are derived from the movement stick
            float turnAmount;
            // Head-bob rates by stance; aiming sets the rate and vertical nudge to zero, so the
            // bob freezes while sighted.
            float upAmount;
            float yAmount;
            if (input.GetSighted())
            {
                turnAmount = gameTime * 0.000f;
                upAmount = 0.00001f;
                yAmount = 0.0f;
            }
            else
            {
                if (input.GetRun())
                {
                    if (m_InCrouch)
                    {
                        turnAmount = gameTime * 0.0100f;
                        upAmount = 0.0008f;
                        yAmount = 2.5f;
                    }
                    else
                    {
                        turnAmount = gameTime * 0.0225f;
                        upAmount = 0.00195f;
                        yAmount = 8.0f;
                    }
                }
                else
                    if (m_InCrouch)
                    {
                        turnAmount = gameTime * 0.0050f;
                        upAmount = 0.00050f;
                        yAmount = 1.0f;
                    }
                    else
                    {
                        turnAmount = gameTime * 0.0090f;
                        upAmount = 0.00100f;
                        yAmount = 2.0f;
                    }
            }

            // tune down
            float stickBias = input.GetMove().Length();

            // for smoothing effect
            turnAmount *= stickBias;
            // All three amounts scale with stick deflection, so a half-tilted stick bobs half as
            // much.
            upAmount *= stickBias;
            yAmount *= stickBias;

            // turn off because crosshair gets out
            if ((m_InJump == false) && (m_Fly == false))
            {
                // Bob is skipped while jumping or flying so the crosshair does not wander.
                if (m_MoveDis == 0)
                {
                    // settle to zero
                    m_YawItr += turnAmount * (0.0f - m_YawItr);

                    // ease in
                    if (m_MoveItr < (float)(Math.PI))
                    {
                        // With no movement the phases settle toward zero; a bob phase past π
                        // instead eases toward π*yAmount before wrapping.
                        m_MoveItr += turnAmount * (0.0f - m_MoveItr);
                    }
                    else
                    {
                        m_MoveItr += turnAmount * ((float)(Math.PI) * yAmount - m_MoveItr);
                    }

                    // Phases are never left negative after settling.
                    if (m_YawItr < 0.0f) m_YawItr = 0.0f;
                    if (m_MoveItr < 0.0f) m_MoveItr = 0.0f;
                }
                else
                {
                    // used to fill out 0 to 2 * PI
                    m_YawItr += turnAmount * 0.5f;
                    // While moving the bob phase advances at the full rate and the sway phase at
                    // half, both wrapping at 2π.
                    m_MoveItr += turnAmount;
                }

                // ywa - look up/down on stick movments
                if (m_YawItr > (float)(Math.PI * 2.0))
                {
                    m_YawItr -= (float)(Math.PI * 2.0);
                }

                // Sway accumulates sin of its phase into the yaw offset, which is then eased back
                // toward zero further down.
                m_YawAdjust += (float)(Math.Sin(m_YawItr) * (upAmount * 2));

                // y nudge
                if (m_MoveItr > (float)(Math.PI * 2.0))
                {
                    m_MoveItr -= (float)(Math.PI * 2.0);
                }

                // Vertical bob applied straight to the position after ground placement.
                m_Pos.Y += (float)Math.Sin(m_MoveItr) * yAmount;
            }

            // Step interval: at a walking speed of 0.2 the timer restarts at 0.8 and drains by
            // 0.15*gameTimeHZ, about 33 frames at gameTime 16; running doubles the restart value
            // and aiming uses 1.75 minus speed.
            m_StepSoundTimer -= gameTimeHZ * 0.15f;

            if (m_MoveDis != 0.0f && (m_StepSoundTimer < 0.0f))
            {
                // step config
                m_StepSoundTimer = 1.0f - m_Speed;

                if (input.GetSighted())
                {
                    m_StepSoundTimer = 1.75f - m_Speed;
                }
                else
                    if (input.GetRun())
                    {
                        m_StepSoundTimer *= 2;
                    }

                // Below height 180 (20*9) water steps play; otherwise ground with slope dot under
                // 0.9 plays the dirt cues and flatter ground the leaf cues.
                if (m_Pos.Y < (20.0f * 9))
                {
                    m_fpsStepSoundBank.PlayCue(m_CueStepWater[m_StepSoundsIndex]);
                }
                else
                {
                    float dotslop = Vector3.Dot(slopeNorm, Vector3.UnitY);

                    if (dotslop < 0.9f)
                    {
                        m_fpsStepSoundBank.PlayCue(m_CueStepDirt[m_StepSoundsIndex]);
                    }
                    else
                    {
                        m_fpsStepSoundBank.PlayCue(m_CueStepLeaves[m_StepSoundsIndex]);
                    }
                }

                // Cycles through the six cues of the chosen surface.
                m_StepSoundsIndex++;
                if (m_StepSoundsIndex > 5)
                {
                    m_StepSoundsIndex = 0;
                }
            }

            // do bullet collision
            float yawDir = 0;
            float pitDir = 0;

            // Hits in this slot are read but not removed; their horizontal mean direction is
            // compared with the view.
            if (m_BulletHits[rqIndex].numHits > 0)
            {
                Vector3 meanHit = Vector3.Zero;
                for (int i = 0; i < m_BulletHits[rqIndex].numHits; i++)
                {
                    meanHit += m_BulletHits[rqIndex].bulletHit[i];
                }

                Vector3 dd = (m_At - m_Eye);
                meanHit.Y = 0;
                dd.Y = 0;
                meanHit.Normalize();
                dd.Normalize();

                // dotx is the cosine between the view and the hit mean, and side is a horizontal
                // vector perpendicular to the view that tells which side the hits came from.
                float dotx = Vector3.Dot(meanHit, dd);

                Vector3 side = Vector3.Cross(Vector3.UnitY, dd);
                float res = Vector3.Dot(meanHit, side);

                // Yaw turn is 1 minus |dotx|, largest for hits from the side: dotx 0 gives 1,
                // scaled below to 1.5, while hits straight along the view give 0.
                if (dotx > 0)
                {
                    // we are looking away
                    yawDir = (1.0f - dotx);
                    pitDir = dotx;
                }
                else
                {
                    yawDir = 1.0f - Math.Abs(dotx);
                    pitDir = dotx;
                }

                if (res < 0)
                {
                    yawDir *= -1.5f;
                }
                else
                {
                    yawDir *= 1.5f;
                }

                pitDir *= 0.5f;
            }

            // Hit yaw and sway offsets ease at gameTime*0.01; the hit yaw returns to zero once the
            // slot is empty.
            m_YawHitAdjust = math.math.fltLerp(m_YawHitAdjust, yawDir, gameTime * 0.01f);

            m_YawAdjust = math.math.fltLerp(m_YawAdjust, 0, gameTime * 0.01f);
            m_PitAdjust = math.math.fltLerp(m_PitAdjust, 0, gameTime * 0.01f);

            // if we are onboard then calulate accordingly
            if (Program.GetGame().Huey.m_AttachedToHuey && (m_Fly == false))
            {
                // Look while attached moves relative angles: yaw clamped to ±0.35π and pitch
                // between −0.25π and 0.05π.
                if (m_AcceptInput)
                {
                    m_YawAttached -= m_Look.X;
                    if (m_YawAttached > (Math.PI * .35f))
                    {
                        m_YawAttached = (float)(Math.PI * .35f);
                    }

                    else
                        if (m_YawAttached < (-Math.PI * .35f))
                        {
                            m_YawAttached = (float)(-Math.PI * .35f);
                        }

                    m_PitchAttached -= m_Look.Y;
                    if (m_PitchAttached > Math.PI * 0.05f)
                    {
                        m_PitchAttached = (float)(Math.PI * 0.05f);
                    }
                    else
                        if (m_PitchAttached < -Math.PI * 0.25f)
                        {
                            m_PitchAttached = (float)(-Math.PI * 0.25f);
                        }
                }
                else
                {
                    // settle back looking straight ahead when switching seats or there are no weapons fixed to base
                    m_YawAttached = math.math.fltLerp(m_YawAttached, 0, gameTime * 0.001f);
                    m_PitchAttached = math.math.fltLerp(m_PitchAttached, 0, gameTime * 0.001f);
                }
            }
            else
            {
                // Free look wraps yaw into 0 to 2π and clamps pitch between −0.35π and 0.3π.
                m_Yaw -= m_Look.X;

                if (m_Yaw > Math.PI * 2)
                {
                    m_Yaw -= (float)(Math.PI * 2.0);
                }
                else
                    if (m_Yaw < 0)
                    {
                        m_Yaw += (float)(Math.PI * 2.0);
                    }

                // NaN pitch resets to level and a NaN position jumps to the helicopter position,
                // stopping bad values from spreading into the camera.
                if (float.IsNaN(m_Pitch)) { m_Pitch = 0; }
                if (float.IsNaN(m_Pos.X) || float.IsNaN(m_Pos.Y) || float.IsNaN(m_Pos.Z)) m_Pos = Program.GetGame().Huey.m_HeliPos;
                m_Pitch -= m_Look.Y;
                if (m_Pitch > Math.PI * 0.3f)
                {
                    m_Pitch = (float)(Math.PI * 0.3f);
                }
                else
                    if (m_Pitch < -Math.PI * 0.35f)
                    {
                        m_Pitch = (float)(-Math.PI * 0.35f);
                    }
            }

            bool weaponFired = false;

            // Only the active slot is updated, so an inactive weapon does not advance.
            if (m_CurWeapon == 0)
            {
                m_Weapon.Update(gameTime, rqIndex);
                weaponFired = m_Weapon.WeaponFired;
            }
            else
            {
                m_SecWeapon.Update(gameTime, rqIndex);
                weaponFired = m_SecWeapon.WeaponFired;
            }

            if (weaponFired)
            {
                // Each shot adds a random recoil up to 0.021, halved when aiming: with r = 0.8 the
                // yaw moves by 0.3*w and pitch by 0.8*w, so pitch kick is never negative.
                float wobbletarget = 0.021f;

                if (input.GetSighted())
                {
                    wobbletarget /= 2;
                }

                float randomchecker = (float)(m_Rand.NextDouble());
                m_YawFire += (randomchecker - 0.5f) * wobbletarget;
                m_PitchFire += randomchecker * wobbletarget;
            }

            // set reasonable
            m_Eye = new Vector3(0, 0, 0);    // start point
            // View is rebuilt from scratch every frame: a point 100 units along +X, rotated and
            // then offset by the position.
            m_At = new Vector3(100, 0, 0);     // end point
            m_Up = new Vector3(0, 1, 0);      // up plane

            // calulate eye position
            if (Program.GetGame().Huey.m_AttachedToHuey && (m_Fly == false))
            {
                // calulate final vector with add pitch/yaw offset
                m_Yaw = m_YawAttached + helicopter.m_HeliYaw;
                // Attached view combines the relative angles with the helicopter's yaw and pitch
                // and applies shake and recoil, but no sway or hit reaction.
                m_Pitch = m_PitchAttached - helicopter.m_HeliPitch;

                Quaternion quat1 = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, m_Pitch + m_PitchFire);
                Quaternion quat2 = Quaternion.CreateFromAxisAngle(Vector3.UnitY, m_Yaw + m_YawFire + m_YawShake);

                // Pitch about Z and yaw about Y are combined as quat2*quat1 and applied to the
                // forward point.
                Matrix rotat = Matrix.CreateFromQuaternion(quat2 * quat1);

                m_At = Vector3.Transform(m_At, rotat);

                m_At += m_Pos;
                m_Eye += m_Pos;
            }
            else
            {
                // Free view adds hit reaction, sway, recoil and shake on top of the player's yaw
                // and pitch.
                Quaternion quat1 = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, m_Pitch + m_PitHitAdjust + m_PitAdjust + m_PitchFire);
                Quaternion quat2 = Quaternion.CreateFromAxisAngle(Vector3.UnitY, m_Yaw - m_YawHitAdjust - m_YawAdjust + m_YawFire + m_YawShake);

                // roll effect
                Matrix rotat = Matrix.CreateFromQuaternion(quat2 * quat1);

                // update position
                m_At = Vector3.Transform(m_At, rotat);

                m_At += m_Pos;
                m_Eye += m_Pos;
            }

            // compute direction normal
            m_Dir = m_At - m_Eye;
            // Direction from the rebuilt eye and look-at, exposed through GetLookDirNorm.
            m_Dir.Normalize();

            // adjust wobbles
            m_YawFire = math.math.fltLerp(m_YawFire, 0, gameTime * 0.005f);
            // Recoil decays at gameTime*0.005, half the rate of the sway and hit offsets.
            m_PitchFire = math.math.fltLerp(m_PitchFire, 0, gameTime * 0.005f);

            //
            // do bullet collision detection
            //
            int thisweptype = m_Weapon.m_Type;
            // Instant-hit path for every type except the RPG, which fires a projectile in the
            // branch further down.
            if (m_CurWeapon == 1) thisweptype = m_SecWeapon.m_Type;

            if (weaponFired && (thisweptype != weapon.TYPE_RPG))
            {
                // do line check
                Vector3 vecLine = m_At - m_Eye;
                vecLine.Normalize();

                // up vector (poss computed from widget)
                Vector3 up = new Vector3(0, 1, 0);

                // resulting collision point gets written to this vector
                Vector3 hitPoint = new Vector3(0, 1, 0);

                //
                // spawn bullet tracer
                //
                Matrix gunMat = m_Weapon.GetWeaponMatrix(rqIndex);
                // Gun matrix of the active slot places the muzzle effects; its translation is
                // taken out so the offsets rotate only, then added back.
                if (m_CurWeapon == 1)
                {
                    gunMat = m_SecWeapon.GetWeaponMatrix(rqIndex);
                }

                Vector3 bodyPos = gunMat.Translation;

                // Muzzle flash inherits the gun's forward motion only while the player is moving.
                Vector3 bodyForce = gunMat.Forward * 4.0f;

                gunMat.Translation = Vector3.Zero;

                // Muzzle offsets in gun space; the dual M60 uses X +10 for one barrel and offset2
                // at X −10 for the other.
                Vector3 offset = new Vector3(0, 14, -80);
                Vector3 offset2 = new Vector3(-10, 14, -80);

                m_TracerBullet++;

                Vector3 bulletSpawn2 = Vector3.Zero;

                if (thisweptype == weapon.TYPE_M60)
                {
                    // place mg42 bullet
                    offset.Y = 14;
                    offset.Z = -80;
                }
                else
                    if (thisweptype == weapon.TYPE_RPG)
                    {
                        // place rpg bullet
                        offset.Y = 10;
                        offset.Z = -80;
                    }
                    else
                        if (thisweptype == weapon.TYPE_DUALM60)
                        {
                            // place mg42 bullet
                            offset.X = 10;
                            offset.Y = 14;
                            offset.Z = -80;

                            bulletSpawn2 = Vector3.Transform(offset2, gunMat) + bodyPos;
                        }

                // Spawn point computed after the type-specific offset changes above.
                Vector3 bulletSpawn = Vector3.Transform(offset, gunMat) + bodyPos;

                if (m_MoveDis == 0.0f)
                {
                    bodyForce = Vector3.Zero;
                }

                if (thisweptype == weapon.TYPE_DUALM60)
                {
                    // Dual M60 alternates barrels by counter parity and shows tracers only at
                    // counts 7, 17, 27 and 2, 12, 22 before wrapping at 32.
                    if ((m_TracerBullet %2)> 0)
                    {
                        particles.SpawnMuzzleFlash(ref bulletSpawn, ref bodyForce, true);
                        if ((m_TracerBullet == 7) ||
                            (m_TracerBullet == 17) ||
                            (m_TracerBullet == 27))
                        {
                            particles.SpawnTracerBullet(ref bulletSpawn, ref vecLine, true);
                        }
                    }
                    else
                    {
                        particles.SpawnMuzzleFlash(ref bulletSpawn2, ref bodyForce, true);
                        if ((m_TracerBullet == 2) ||
                         (m_TracerBullet == 12) ||
                         (m_TracerBullet == 22))
                        {
                            particles.SpawnTracerBullet(ref bulletSpawn2, ref vecLine, true);
                        }
                    }

                    if (m_TracerBullet >= 32)
                    {
                        m_TracerBullet = 0;
                    }
                }
                else
                {
                    particles.SpawnMuzzleFlash(ref bulletSpawn, ref bodyForce, true);

                    // Other weapons show a tracer every third shot and then restart the count.
                    if (m_TracerBullet >= 3)
                    {
                        particles.SpawnTracerBullet(ref bulletSpawn, ref vecLine, true);
                        m_TracerBullet = 0;
                    }
                }

                // priority pick of the hits for one bullet!
                int collinedBy = 0;

                // Nearest-hit selection: each test writes dis, a smaller value replaces disX, and
                // the category of the nearest hit is kept; shed, cabins and helicopter share
                // category 1, trees are 2 and rocks 3.
                float disX = 1000000.0f;
                float dis = 1000000.0f;

                Program.GetGame().Shed.Intersect(ref m_Eye, ref vecLine, ref up, ref dis);
                if (dis < disX)
                {
                    collinedBy = 1;
                    disX = dis;
                }

                int outmat = 0;
                Program.GetGame().Tree.Intersect(ref m_Eye, ref vecLine, ref up, ref dis, ref outmat);
                if (dis < disX)
                {
                    collinedBy = 2;
                    disX = dis;
                }

                rocks.Intersect(ref m_Eye, ref vecLine, ref up, ref dis);
                if (dis < disX)
                {
                    collinedBy = 3;
                    disX = dis;
                }

                cabins.IntersectRay(ref m_Eye, ref vecLine, ref up, ref dis);
                if (dis < disX)
                {
                    collinedBy = 1;
                    disX = dis;
                }

                helicopter.IntersectRay(ref m_Eye, ref vecLine, ref up, ref dis);
                if (dis < disX)
                {
                    collinedBy = 1;
                    disX = dis;
                }

                // do a list here of hit and process others first
                if (collinedBy == 1)
                {
                    // Surface normal is flipped when it points along the shot, so impact particles
                    // face back toward the shooter.
                    up.Normalize();
                    float dd = Vector3.Dot(vecLine, up);

                    if (dd > 0.0f)
                    {
                        up *= -1.0f;
                    }

                    hitPoint = m_Eye + (vecLine * disX);

                    // Category 1 effects follow prop.m_MaterialHitType: 1 spawns metal sparks, 2
                    // wood, 3 and 4 rock particles.
                    if (prop.m_MaterialHitType == 1)
                    {
                        particles.SpawnBulletHitMetal(ref hitPoint, ref up);
                        m_fpsStepSoundBank.GetCue("hitmetal00").Play();
                    }
                    else
                        if (prop.m_MaterialHitType == 2)
                        {
                            particles.SpawnBulletHitWood(ref hitPoint, ref up);
                            m_fpsStepSoundBank.GetCue("hitwood00").Play();
                        }
                        else
                            if (prop.m_MaterialHitType == 3)
                            {
                                particles.SpawnBulletHitRock(ref hitPoint, ref up);
                                m_fpsStepSoundBank.GetCue("hitwood00").Play();
                            }
                            else
                                if (prop.m_MaterialHitType == 4)
                                {
                                    particles.SpawnBulletHitRock(ref hitPoint, ref up);
                                    m_fpsStepSoundBank.GetCue("hitwood00").Play();
                                }

                    // Impact volume drops with distance: at 8000 units it is 1 − 0.5*0.5 = 0.75.
                    m_fpsStepEngine.GetCategory("BulletHitMaterial").SetVolume(1.0f - (disX / 16000.0f) * 0.5f);
                }
                else
                    if (collinedBy == 2)
                    {
                        // tree particles
                        up.Normalize();
                        hitPoint = m_Eye + (vecLine * disX);

                        // Tree hits pick leaves or trunk effects from the material the tree
                        // intersect returned; only trunk hits play a sound.
                        if (outmat == tree.MATERIAL_LEAVES)
                        {
                            particles.SpawnBulletHitLeaves(ref hitPoint, ref up);
                        }
                        else
                            if (outmat == tree.MATERIAL_TREE)
                            {
                                particles.SpawnBulletHitTree(ref hitPoint, ref up);
                                m_fpsStepSoundBank.GetCue("hitwood00").Play();
                            }

                        m_fpsStepEngine.GetCategory("BulletHitMaterial").SetVolume(1.0f - (disX / 16000.0f) * 0.5f);
                    }
                    else
                        if (collinedBy == 3)
                        {
                            // rock
                            up.Normalize();
                            // Rock normals are always flipped, without the dot test used for
                            // category 1.
                            up *= -1;

                            hitPoint = m_Eye + (vecLine * disX);


                            particles.SpawnBulletHitRock(ref hitPoint, ref up);
                            m_fpsStepSoundBank.GetCue("hitwood00").Play();

                        }

                // do tripwire check
                landmines.IntersectRay(ref m_Eye, ref vecLine);

                // flag collision to prevent effect on farmers
                badguy.m_IsFPSCall = true;

                // do character collision last but remove the player for testing to see what needs to fire
                if (Program.GetGame().Farmers.Intersect(ref m_Eye, ref vecLine, disX) == false)
                {
                    // not intersecting so compute hit locations
                    float lenn = heightmap.Intersect(m_Eye, vecLine, ref up, ref hitPoint);

                    // water periods
                    if ((lenn > 0) && (lenn < 10000))
                    {
                        // Terrain hits are reported only when the distance lies between 0 and
                        // 10000; below height −16 they count as water and spawn a splash,
                        // otherwise dirt.
                        if (hitPoint.Y < -16.0f)
                        {
                            particles.SpawnBulletHitWater(hitPoint);
                        }
                        else
                        {
                            if (Vector3.Dot(up, Vector3.UnitY) < 0)
                            {
                                particles.SpawnBulletHitDirt(hitPoint);
                            }
                            else
                            {
                                particles.SpawnBulletHitDirt(hitPoint);
                            }
                        }
                    }
                }
                else
                {
                    // The character intersect reports a hit on a character, so the reticle hit
                    // marker is shown.
                    m_ShowReticleHitTimer = 0.5f;
                }

                // Cleared right after the character test so later character checks are not treated
                // as coming from the player.
                badguy.m_IsFPSCall = false;
            }
            else if (weaponFired && thisweptype == weapon.TYPE_RPG)
            {
                // do line check
                Vector3 vecLine = m_At - m_Eye;
                vecLine.Normalize();

                //
                // spawn bullet tracer
                //
                Matrix gunMat = m_Weapon.GetWeaponMatrix(rqIndex);
                if (m_CurWeapon == 1)
                {
                    gunMat = m_SecWeapon.GetWeaponMatrix(rqIndex);
                }

                Vector3 bodyPos = gunMat.Translation;

                Vector3 bodyForce = vecLine * 4.0f;

                gunMat.Translation = Vector3.Zero;

                // RPG projectile starts 20 ahead of the gun in gun space and flies along the view
                // line.
                Vector3 offset = new Vector3(0, 14, -20);

                Vector3 bulletSpawn = Vector3.Transform(offset, gunMat) + bodyPos;

                rpg.Shoot(bulletSpawn, vecLine, m_Eye, vecLine, false, false);
            }
        }

        /// <summary>
        /// Draws only the active weapon, and only while alive and outside the menu.
        /// </summary>
        public void Draw(int renderPass, int rqIndex)
        {
            if (m_MyHealth > 0.0f)
            {
                if (Program.GetGame().m_InMenu == false)
                {
                    if (m_CurWeapon == 0)
                    {
                        m_Weapon.Draw(renderPass, rqIndex);
                    }
                    else
                    {
                        m_SecWeapon.Draw(renderPass, rqIndex);
                    }
                }
            }
        }
    }
}
