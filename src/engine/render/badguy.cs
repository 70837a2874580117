/*
 * Drives one enemy soldier per instance: it decides what the soldier sees and shoots at, moves it
 * along routes, follows the ground, blends its skinned animations, and draws the body, props and
 * gun. Each Update call reads one slot of Game1.m_DataQueue (eye position, look-at, frustum
 * planes) and writes the bone matrices, gun matrix and visibility flag for that same slot. Draw
 * and Intersect later read those per-slot arrays. Models, textures, clips, physics meshes and
 * sound banks are static, loaded by the first Initialize and shared by every instance. Initialize
 * must run on an instance before Update, Draw or Reset, because it creates the animation players,
 * per-slot transform arrays and the weapon setup. Intersect sets hit flags that the next Update
 * turns into hit reactions and then clears.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using SkinnedModel;

using fenvoTo.engine.render;
using fenvoTo.engine.input;
using fenvoTo.engine.physics;

namespace fenvoTo.engine.render
{
    /// <summary>
    /// Much of the working state is static and shared across instances: the scratch blend arrays
    /// m_TransformBlend and m_WorldTransformBlend, the random generator, the soft-target fields and
    /// the audio listener and emitter. The scratch values are only meaningful within the Update
    /// call that filled them. Per-instance results that must survive between calls are kept in the
    /// per-slot arrays m_BadGuyTransform, m_WeaponTransform and m_BadGuyRender.
    /// </summary>
    public class badguy
    {
        //
        // Render Passes
        public const int RENDER_PASS_NORMAL = 1;
        /// <summary>
        /// Draw picks a technique only for NORMAL and SHADOW. For any other pass value, including
        /// REFLECT, it keeps whatever technique is already current on the shared effect.
        /// </summary>
        public const int RENDER_PASS_SHADOW = 2;
        public const int RENDER_PASS_REFLECT = 3;

        // 
        // BG CLASS
        public const int CLASS_PATROL = 1;
        /// <summary>
        /// Update branches on these values. The RPG, m60 and sniper classes share one
        /// sight-and-fire pattern, the pilot has its own branch, and only CLASS_PATROL runs
        /// obstacle avoidance and route movement. Initialize also uses the class to pick the
        /// weapon: m60 gets M60, sniper gets SIG556, RPG gets RPG, pilot gets M4, and patrol uses
        /// whatever m_WeaponType holds.
        /// </summary>
        public const int CLASS_m60 = 2;
        public const int CLASS_SNIPER = 3;
        public const int CLASS_RPG = 4;
        public const int CLASS_PILOT = 5;
        //
        // Weapons
        public int m_WeaponType;
        /// <summary>
        /// Set only by Initialize. The Class property exposes it read-only, so changing a soldier's
        /// class means calling Initialize again.
        /// </summary>
        public int m_Class;

        //
        // AF_FLAGS - Anim flags
        private const UInt32 AF_CLEAR = 0x00000000;
        /// <summary>
        /// Bit flags stored in each m_Anims entry and tested with '&amp;'. AF_ONEOFF clips return
        /// to the previous animation when their blend-out is reached. AF_DEATH clips instead freeze
        /// the pose through m_DeathAnimDone. AF_CROUCH selects the crouch variants of the reload,
        /// hit and death animations. AF_CAN_FIRE is required before a patrol soldier pulls the
        /// trigger.
        /// </summary>
        private const UInt32 AF_ONEOFF = 0x00000001;
        private const UInt32 AF_CROUCH = 0x00000002;
        private const UInt32 AF_CAN_FIRE = 0x00000004;
        private const UInt32 AF_DEATH = 0x00000008;

        //
        // Distances
        public const float BG_SCALE = 2.75f;
        /// <summary>
        /// Most of these are squared distances, so they can be compared against LengthSquared
        /// results without a square root. For example, BG_DIS_RAPID_FIRE_SQR is 640000, so a target
        /// within 800 horizontal units gets a fixed 0.5 trigger delay and patrol 8-round bursts.
        /// BG_DIS_CLEARANCE is left unsquared because the rock and shed thresholds multiply it into
        /// products of their own.
        /// </summary>
        public const float BG_DIS_TO_DES_SQR = 8.0f * 8.0f;
        public const float BG_DIS_CLEARANCE = 128.0f;
        public const float BG_DIS_CLEARANCE_SQR = 128.0f * 128.0f;
        public const float BG_DIS_RAPID_FIRE_SQR = 800.0f * 800.0f;
        public const float BG_DIS_STAND_CROUCH_FIRE_SQR = 2000.0f * 2000.0f;
        public const float BG_DIS_ROUTE_2CLOSE_SQR = 1000.0f * 1000.0f;

        //
        // States
        public const int STATE_PATROL = 1;
        public const int STATE_COMBAT = 2;
        public const int STATE_SEARCHING = 3;

        //
        // Route states
        public const int RS_NULL = 0;
        public const int RS_AT_DEST = 1;
        public const int RS_IN_ROUTE = 2;
        public const int RS_ROUTE_PAUSE = 3;
        //
        //
        private static AnimationState[] m_Anims = new AnimationState[ ]
        {
            new AnimationState("dudeidle", AF_CLEAR, 0.0f, 1.0f, null),//0
            new AnimationState("dude", AF_CLEAR, 6.0f, 1.0f, null),//1
            new AnimationState("dudecrouchfire", AF_CROUCH | AF_CAN_FIRE, 0.0f, 1.0f, null),//2
            new AnimationState("dudestandfire", AF_CAN_FIRE, 0.0f, 1.0f, null),//3
            new AnimationState("dudewalkfire", AF_CAN_FIRE, 7.0f, 1.0f, null),//4
            new AnimationState("dudesidestepleft", AF_CAN_FIRE, 5.5f, 1.0f, null),//5
            new AnimationState("dudesidestepright", AF_CAN_FIRE, 5.5f, 1.0f, null),//6
            new AnimationState("duderun", AF_CLEAR, 18.0f, 0.5f, null),//7
            new AnimationState("dudecrouchreload", AF_ONEOFF | AF_CROUCH, 0.0f, 0.25f, null), //8
            new AnimationState("dudestandreload", AF_ONEOFF, 0.0f, 0.25f, null),//9
            new AnimationState("dudehit00", AF_ONEOFF, 0.0f, 0.1f, null),
            new AnimationState("dudehit01", AF_ONEOFF, 0.0f, 0.1f, null),
            new AnimationState("dudehit02", AF_ONEOFF, 0.0f, 0.1f, null),
            new AnimationState("dudehit03", AF_ONEOFF, 0.0f, 0.1f, null),
            new AnimationState("dudehit04", AF_DEATH | AF_ONEOFF, 0.0f, 0.5f, null),
            new AnimationState("dudedie01", AF_DEATH | AF_ONEOFF, 0.0f, 0.75f, null),
            new AnimationState("dudecrouchhit00", AF_ONEOFF , 0.0f, 0.75f, null),
            new AnimationState("dudecrouchdeath0", AF_DEATH | AF_ONEOFF, 0.0f, 0.75f, null),
            new AnimationState("dudecrouchdeath1", AF_DEATH | AF_ONEOFF, 0.0f, 0.75f, null),
            new AnimationState("dudepronem60", AF_CAN_FIRE , 0.0f, 1.0f, null),
            new AnimationState("dudepronedead", AF_DEATH | AF_ONEOFF, 0.0f, 0.5f, null),
            new AnimationState("dudethrownade", AF_ONEOFF , 0.0f, 0.5f, null),
            new AnimationState("dudepilot", AF_ONEOFF , 0.5f, 0.5f, null),
        };
        //
        //
        const int NUM_ANIMATIONS = 23;

        //
        // Animation name index
        public const int m_Dudeidle = 0;
        /// <summary>
        /// These constants are positions in the m_Anims table, and NUM_ANIMATIONS must equal the
        /// table's 23 entries. Reordering or inserting table entries means renumbering these, since
        /// PlayAnimation indexes the table directly. Some constant names differ from the clip names
        /// at the same slot; the slot number, not the name, decides which clip plays.
        /// </summary>
        private const int m_Dudewalk = 1,
                         m_Dudecrouchfire = 2,
                         m_Dudestandfire = 3,
                         m_Dudewalkfire = 4,
                         m_Dudesidestepleft = 5,
                         m_Dudesidestepright = 6,
                         m_Duderun = 7,
                         m_Dudecrouchreload = 8,
                         m_Dudestandreload = 9,
                         m_Dudehithard = 10,
                         m_Dudehitfalldown = 11,
                         m_Dudehitright = 12,
                         m_Dudehitleft = 13,
                         m_Dudehitdie04 = 14,
                         m_Dudedead01 = 15,
                         m_Dudecrouchhit00 = 16,
                         m_Dudecrouchdeath0 = 17,
                         m_Dudecrouchdeath1 = 18,
                         m_Dudepronem60 = 19,
                         m_Dudepronedead = 20,
                         m_DudeThrowNade = 21,
                         m_DuduePilotSaved = 22;
                     
        //
        // Timers
        //
        public float m_DeadTimer = 0.0f;
        /// <summary>
        /// Update only tests m_HaveSightTimer, m_CombatTimer, m_AtDestinationTimer,
        /// m_RoutePauseTimer and m_TargetYouTimer for dropping below zero, and then reloads them.
        /// Nothing in this class counts them down, which is why they are public and exposed through
        /// properties. m_PullTriggerTimer and m_FireWeaponTimer are advanced inside Update itself.
        /// </summary>
        public float m_Timer = 0.0f;
        public float m_AtDestinationTimer = 0.0f;
        public float m_PatrolTimer = 0.0f;
        public float m_SearchTimer = 0.0f;
        public float m_UpdateTimer = 0.0f;
        public float m_HaveSightTimer = 0.0f;
        public float m_CombatTimer = 0.0f;
        public float m_RoutePauseTimer = 0.0f;
        public float m_PullTriggerTimer = 0.0f;
        public float m_FireWeaponTimer = 0.0f;
        /// <summary>
        /// Rounds left in the current burst. Update fires one round each time m_FireWeaponTimer
        /// passes the weapon's fire rate, and decrements this value each time. The size of the
        /// burst picks its sound: 1 is a single shot, 3 and 8 are the two burst cues, and any other
        /// value (the m60's 10) plays the long-burst cue. Odd counts spawn tracers, so an 8-round
        /// burst shows tracers on counts 7, 5, 3 and 1.
        /// </summary>
        public int m_WeaponFired = 0;
        /// <summary>
        /// For the m60 class, a nest fixes the trigger delay at 0.5 and multiplies the aiming error
        /// by 0.2 instead of 0.5.
        /// </summary>
        public bool m_MGNest = false;

        //
        // badguy stuff
        //
        public float m_Speed = 4.0f;
        /// <summary>
        /// Initialize and Reset set this to 100. A value above zero selects the living branch of
        /// Update. PlayOneOffAnimation picks the hit reaction from the bands 70, 60, 40 and 20.
        /// </summary>
        public int m_Health = 0;
        public bool m_BadGuyFired = false;
        public bool m_InCombat = false;
        public bool m_HaveSight = false;
        public bool m_HadSight = false;
        public bool m_Running = false;
        /// <summary>
        /// Intersect sets these, and the pilot branch also sets m_JustShot on its target. Update
        /// clears both at its very end, so a hit registered between two Update calls is seen
        /// exactly once, by the next call's PlayOneOffAnimation.
        /// </summary>
        public bool m_JustShot = false;
        public bool m_HeadShot = false;
        /// <summary>
        /// Set when a clip flagged AF_DEATH reaches its blend-out. From then on the animation
        /// players are no longer updated, so the corpse keeps its last pose.
        /// </summary>
        public bool m_DeathAnimDone = false;
        /// <summary>
        /// Recomputed every patrol update from the shed distance test. While it is true,
        /// UpdateInRoute will not choose walk-and-fire.
        /// </summary>
        public bool m_IntersectingProp = false;
        public bool m_JustThrewNade = false;
        /// <summary>
        /// 0 means no strafing, +1 strafes to the right and -1 to the left. UpdateInRoute turns
        /// this into a direction perpendicular to the target direction on every call.
        /// </summary>
        public float m_StrafeToSide = 0.0f;
        public float m_ReloadTimer = 0.0f;
        public bool m_GrenadeHit = false;

        //
        // Animation
        private int m_NumAnimations;
        /// <summary>
        /// At most two animation players are active. m_NumAnimations is 2 while a new clip on
        /// player 1 is fading in. m_AnimationBlendTime starts at the clip's blendTime, is the
        /// weight given to player 0, and counts down to zero, at which point the players swap.
        /// m_PreviusAnim is the clip a finished one-off returns to.
        /// </summary>
        private int m_CurrentAnim;
        private int m_PreviusAnim;
        private float m_AnimationBlendTime;
        private float m_AnimationBlendTimeScale;
        /// <summary>
        /// m_OptionIndex selects the texture pair and the extra prop: option 0 draws a hat, option
        /// 4 draws the vest and helmet, and options 1 to 3 draw neither. m_ModelIndex selects one
        /// of the three skinned models.
        /// </summary>
        private int m_OptionIndex;
        private int m_ModelIndex;

        //
        // Sound
        private static AudioEngine m_SoundEngine;
        private static SoundBank m_SoundBank;
        private static WaveBank m_WaveBank;

        //
        // Physics
        private static int m_NumPhysicsMesh;
        private static PhysicsMesh[] m_PhysicsMesh;
        private static Model m_PhysicsModel;

        /// <summary>
        /// For patrol soldiers, Initialize passes this value to the weapon, so it must be set
        /// before Initialize. UpdateInRoute and UpdateAtDestination compare it against
        /// weapon.TYPE_RPG when choosing combat moves.
        /// </summary>
        public int WeaponType
        {
            get { return m_WeaponType; } set { m_WeaponType = value; }
        }
        public int Class
        {
            get { return m_Class; }
        }
        public bool IsMGNest()
        {
            return m_MGNest;
        }
        public void SetMGNest(bool v)
        {
            m_MGNest = v;
        }

        //
        // Target
        public bool TargetYou
        {
            get { return m_TargetYou; } set { m_TargetYou = value; }
        }
        public float TargetYouTimer
        {
            get { return m_TargetYouTimer; } set { m_TargetYouTimer = value; }
        }
        /// <summary>
        /// The pilot branch sets this to 2 on every combat update. SetTargetPos only reconsiders
        /// the pilot's target once it is zero or below, and the pilot-saved event needs it below
        /// zero.
        /// </summary>
        public float m_TargetYouTimer = 0.0f;
        /// <summary>
        /// Used only by the pilot branch. When set, it loses 20 health on a 19-in-100 roll per
        /// trigger pull and is killed at zero or below, so it must be non-null while a pilot is in
        /// combat.
        /// </summary>
        public badguy m_TargetPtr = null;
        public Vector3 GetTargetPos() { return m_TargetPos; }
        /// <summary>
        /// Normally this just stores the position and marks the player as the target. For a pilot
        /// whose retarget timer has run out, it compares the squared distance to pos against 0.75
        /// times the squared distance to a fixed world point, which is offset by 200 in X and Y
        /// when there is no sight. The fixed point wins while it is within about 1.155 times the
        /// player's distance. Example: player 1000 away gives 1000000, point 1100 away gives
        /// 1210000 × 0.75 = 907500, so the point is taken and m_TargetYou becomes false.
        /// </summary>
        public void SetTargetPos(Vector3 pos, bool pilot)
        {
            m_TargetYou = true;
            if (pilot && m_TargetYouTimer <= 0.0f)
            {
                Vector3 tmpPos = new Vector3(17350.0f, 260.0f, 36985.0f);
                if (m_HaveSight == false) { tmpPos.X += 200.0f; tmpPos.Y += 200.0f; }

                float distSqr0;
                float distSqr1;
                Vector3 vec;
                vec = pos - m_BadGuyPos;
                distSqr0 = vec.LengthSquared();
                vec = tmpPos - m_BadGuyPos;
                distSqr1 = vec.LengthSquared() * 0.75f;

                if (distSqr1 < distSqr0)
                {
                    m_TargetYou = false;
                    m_TargetPos = tmpPos;
                    return;
                }
                else
                {
                    m_TargetPos = pos;
                    return;
                }
            }
            m_TargetPos = pos;
        }
        /// <summary>
        /// Aims at another soldier rather than the player, lifted 120 units above the given
        /// position. Because m_TargetYou becomes false, rounds that would hit never call
        /// fps.AddBulletHit; every round becomes a dust hit near the target instead.
        /// </summary>
        public void SetTargetBadGuy(Vector3 pos)
        {
            m_TargetYou = false;
            m_TargetPos = pos;
            m_TargetPos.Y += 120.0f;
        }

        //
        // Heading stuff
        public float DestinationTimer
        {
            get { return m_AtDestinationTimer; } set { m_AtDestinationTimer = value; }
        }
        public float Timer
        {
            get { return m_Timer; } set { m_Timer = value; }
        }
        public float UpdateTimer
        {
            get { return m_UpdateTimer; } set { m_UpdateTimer = value; }
        }
        public int Health
        {
            get { return m_Health; } set { m_Health = value; }
        }
        public float PatrolTimer
        {
            get { return m_PatrolTimer; } set { m_PatrolTimer = value; }
        }
        public float CombatTimer
        {
            get { return m_CombatTimer; } set { m_CombatTimer = value; }
        }
        public float RoutePauseTimer
        {
            get { return m_RoutePauseTimer; } set { m_RoutePauseTimer = value; }
        }
        public float SearchTimer
        {
            get { return m_SearchTimer; } set { m_SearchTimer = value; }
        }
        public float HaveSightTimer
        {
            get { return m_HaveSightTimer; } set { m_HaveSightTimer = value; }
        }
        public float ReloadTimer
        {
            get { return m_ReloadTimer; } set { m_ReloadTimer = value; }
        }
        public bool Combat
        {
            get { return m_InCombat; } set { m_InCombat = value; }
        }
        public bool HaveSight
        {
            get { return m_HaveSight; } set { m_HaveSight = value; }
        }
        public bool HadSight
        {
            get { return m_HadSight; } set { m_HadSight = value; }
        }
        public Vector3 BadGuyPos
        {
            get { return m_BadGuyPos; } set { m_BadGuyPos = value; }
        }
        public Vector3 BadGuyDes
        {
            get { return m_BadGuyDes; } set { m_BadGuyDes = value; }
        }
        /// <summary>
        /// The two accessors are asymmetric. Reading returns the current smoothed heading, but
        /// writing sets m_BadGuyNextHead, which Update eases toward each frame.
        /// </summary>
        public Vector3 Heading
        {
            get { return m_BadGuyHead; } set { m_BadGuyNextHead = value; }
        }
        public Vector3 HeadingOffset
        {
            get { return m_HeadingOffset; } set { m_HeadingOffset = value; }
        }
        public Vector3 RightAngleToU
        {
            get { return m_RightAngleToU; } set { m_RightAngleToU = value; }
        }
        public float DistanceSqrToU
        {
            get { return m_DstSqrToU; } set { m_DstSqrToU = value; }
        }
        /// <summary>
        /// These are per-instance fields, not constants, so each soldier's sight range can be tuned
        /// separately. A crouching player is only noticed within 4000 units, compared with 6000
        /// units when standing; both are compared squared against m_DstSqrToU.
        /// </summary>
        public float BG_DIS_TO_SEE_U_CROUCH_SQR = 4000.0f * 4000.0f;
        public float BG_DIS_TO_SEE_U_SQR = 6000.0f * 6000.0f;
        /// <summary>
        /// The starting value is 10000 squared. That is beyond both sight ranges, so no sight is
        /// gained before the first real distance is computed. It is also above Draw's 6250000 LOD
        /// cutoff, so Draw uses the LOD technique and skips the shadow pass.
        /// </summary>
        public float m_DstSqrToU = 100000000.0f;
        public int m_State = STATE_PATROL;
        public int m_RouteState = RS_AT_DEST;
        /// <summary>
        /// Reset to the magazine size by Initialize, Reset and reloads, and decremented once per
        /// round. When it reaches zero or below, PlayOneOffAnimation starts a reload. An RPG launch
        /// sets it to 0 so the next check reloads. On death, any rounds left are converted into the
        /// player's ammo pickup.
        /// </summary>
        public int m_BulletCount = 30;
        public bool m_Armed = true;
        public int State
        {
            get { return m_State; } set { m_State = value; }
        }
        public int RouteState
        {
            get { return m_RouteState; } set { m_RouteState = value; }
        }

        //
        // Update Method
        public void Update(float gameTime, ref bool otherBadGuyFireing, int rqIndex)
        {
            // rqIndex selects the data queue slot that this call reads the camera from and writes
            // transforms into. Draw must be called later with the same index to see the results.
            Vector3 eyePos = Game1.m_DataQueue[rqIndex].eyePos;
            Vector3 targetPos = Game1.m_DataQueue[rqIndex].lookAt;
            float currentYaw = Game1.FPS.GetYaw();
            float currentPitch = Game1.FPS.GetPitch();
            // Movement, ground easing, dead time and the fire-rate accumulator scale with
            // globalTimeScale. The trigger, heading and blend timers scale with the gameTime
            // parameter. These are two separate time bases.
            float globalTimeScale = Game1.m_GameTime * 0.025f;

            //Plane 
            Plane nearPlane = Game1.m_DataQueue[rqIndex].nearPlane;
            Plane leftPlane = Game1.m_DataQueue[rqIndex].leftPlane;
            Plane rightPlane = Game1.m_DataQueue[rqIndex].rightPlane;


            // Unit vector from the camera's look-at point back toward the eye. It serves as the
            // reference for the soft-target dot product, and it is negated to give the bullet
            // direction passed to fps.AddBulletHit.
            Vector3 vecTo = eyePos - targetPos;
            vecTo.Normalize();

            // Position before any movement this frame. It is restored when the ground under the
            // new position is too steep or too low, and it is handed to CancelRoute when sight is
            // first gained.
            Vector3 oldPos = m_BadGuyPos;
            Matrix badGuyWorld = Matrix.Identity;
            if (m_Health > 0)
            {
                Vector3 toU = m_TargetPos - m_BadGuyPos;
                Vector3 toDes = m_BadGuyDes - m_BadGuyPos;

                // Heights are removed so that distances, facing tests and the combat facing
                // direction are all horizontal.
                toU.Y = 0.0f;
                toDes.Y = 0.0f;

                Vector3 vecToUN = toU;
                vecToUN.Normalize();
                Vector3 vecToDesN = toDes;
                vecToDesN.Normalize();

                float dstSqrToDes = toDes.LengthSquared();                
                m_DstSqrToU = toU.LengthSquared();

                // RPG soldiers re-test sight whenever m_HaveSightTimer drops below zero, then wait
                // another 2 units of that timer. Unlike the m60 and sniper classes, they do not
                // require the target to be in front of them.
                if (m_Class == CLASS_RPG)
                {
                    if (m_HaveSightTimer < 0.0f)
                    {
                        m_HaveSightTimer = 2.0f;
                        m_HaveSight = false;
                        if (((!fps.m_InCrouch && m_DstSqrToU < BG_DIS_TO_SEE_U_SQR) || (fps.m_InCrouch && m_DstSqrToU < BG_DIS_TO_SEE_U_CROUCH_SQR)))
                        {
                            Vector3 pickNormal = Vector3.UnitY;
                            Vector3 normal = Vector3.UnitY;
                            Vector3 eye1 = m_BadGuyPos;
                            eye1.Y += 36.0f;

                            Vector3 lookat = m_TargetPos - eye1;
                            lookat.Normalize();

                            // heightmap.Intersect gives the distance along the ray from the eye,
                            // 36 units up, to the terrain. The RPG class stretches it by 1.5, so
                            // terrain slightly in front of the target does not block sight.
                            // Example: target 1000 away with terrain hit at 800 gives 1200, and
                            // 1200² > 1000², so sight is granted; without the factor, 800 would
                            // fail.
                            float dstToU = 1.5f * heightmap.Intersect(eye1, lookat, ref pickNormal, ref normal);
                            if (dstToU * dstToU > m_DstSqrToU)
                            {
                                // Only the switch into combat zeros the combat timer and sets a
                                // one-unit pause. A soldier already in combat keeps its running
                                // timers when sight is re-confirmed.
                                if (m_State != STATE_COMBAT)
                                {
                                    m_CombatTimer = 0.0f;
                                    m_AtDestinationTimer = 1.0f;
                                }
                                m_HaveSight = true;
                                m_State = STATE_COMBAT;
                            }
                        }
                    }

                    // While in sight, the soldier turns toward the target and ticks the trigger
                    // timer. A pull is suppressed while PlayOneOffAnimation reports a one-off,
                    // reload or hit reaction. When a pull happens, Next(0,100) > 30 passes on 31
                    // to 99, so 69 of 100 pulls load a single round; for this class that round
                    // becomes a rocket in the shared firing block further down.
                    if (m_HaveSight == true)
                    {
                        m_PullTriggerTimer -= gameTime * 0.001f;
                        m_BadGuyNextHead = toU;
                        if (PlayOneOffAnimation() == false)
                        {
                            if (m_PullTriggerTimer < 0.0f)
                            {
                                m_WeaponFired = 0;
                                if (m_Random.Next(0, 100) > 30)
                                {
                                    m_WeaponFired = 1;
                                    PlayAnimation(m_Dudestandfire, false);
                                }
                            }
                        }
                    }
                }
                if (m_Class == CLASS_m60)
                {
                    if (m_HaveSightTimer < 0.0f)
                    {
                        m_HaveSightTimer = 2.0f;
                        m_HaveSight = false;
                        if (((!fps.m_InCrouch && m_DstSqrToU < BG_DIS_TO_SEE_U_SQR) || (fps.m_InCrouch && m_DstSqrToU < BG_DIS_TO_SEE_U_CROUCH_SQR)))
                        {
                            // Both vectors are unit length, so a dot product above 0.25 means the
                            // target is within about 75.5 degrees of where the soldier is facing.
                            // A target behind the soldier is never noticed by this class.
                            if (Vector3.Dot(vecToUN, m_BadGuyHead) > 0.25f)
                            {
                                Vector3 pickNormal = Vector3.UnitY;
                                Vector3 normal = Vector3.UnitY;
                                Vector3 eye1 = m_BadGuyPos;
                                eye1.Y += 36.0f;

                                Vector3 lookat = m_TargetPos - eye1;
                                lookat.Normalize();

                                float dstToU = heightmap.Intersect(eye1, lookat, ref pickNormal, ref normal);
                                if (dstToU * dstToU > m_DstSqrToU)
                                {
                                    if (m_State != STATE_COMBAT)
                                    {
                                        m_CombatTimer = 0.0f;
                                        m_AtDestinationTimer = 1.0f;
                                    }
                                    m_HaveSight = true;
                                    m_State = STATE_COMBAT;
                                }
                            }
                        }
                    }

                    if (m_HaveSight == true)
                    {
                        m_PullTriggerTimer -= gameTime * 0.001f;
                        m_BadGuyNextHead = toU;
                        if (PlayOneOffAnimation() == false)
                        {
                            if (m_PullTriggerTimer < 0.0f)
                            {
                                m_WeaponFired = 0;
                                if (m_Random.Next(0, 100) > 30)
                                {
                                    // A 10-round burst does not match 1, 3 or 8, so the shared
                                    // firing block plays the long-burst cue and sets a 1 to 2 unit
                                    // trigger delay for it.
                                    m_WeaponFired = 10;
                                    PlayAnimation(m_Dudecrouchfire, false);
                                }
                            }
                        }
                    }

                }

                if (m_Class == CLASS_SNIPER)
                {
                    if (m_HaveSightTimer < 0.0f)
                    {
                        m_HaveSightTimer = 2.0f;
                        m_HaveSight = false;
                        if (((!fps.m_InCrouch && m_DstSqrToU < BG_DIS_TO_SEE_U_SQR) || (fps.m_InCrouch && m_DstSqrToU < BG_DIS_TO_SEE_U_CROUCH_SQR)))
                        {
                            if (Vector3.Dot(vecToUN, m_BadGuyHead) > 0.25f)
                            {
                                Vector3 pickNormal = Vector3.UnitY;
                                Vector3 normal = Vector3.UnitY;
                                Vector3 eye1 = m_BadGuyPos;
                                eye1.Y += 36.0f;

                                Vector3 lookat = m_TargetPos - eye1;
                                lookat.Normalize();

                                float dstToU = heightmap.Intersect(eye1, lookat, ref pickNormal, ref normal);
                                if (dstToU * dstToU > m_DstSqrToU)
                                {
                                    if (m_State != STATE_COMBAT)
                                    {
                                        m_CombatTimer = 0.0f;
                                        m_AtDestinationTimer = 1.0f;
                                    }
                                    m_HaveSight = true;
                                    m_State = STATE_COMBAT;
                                }
                            }
                        }
                    }

                    if (m_HaveSight == true)
                    {
                        m_PullTriggerTimer -= gameTime * 0.001f;
                        m_BadGuyNextHead = toU;
                        if (PlayOneOffAnimation() == false)
                        {
                            if (m_PullTriggerTimer < 0.0f)
                            {
                                    m_WeaponFired = 0;
                                    // Next(0,100) > 20 passes for 21..99, so 79 of 100 sniper
                                    // trigger pulls fire.
                                    if (m_Random.Next(0, 100) > 20)
                                    {
                                        m_WeaponFired = 1;
                                        PlayAnimation(m_Dudecrouchfire, false);
                                    }
                            }
                        }
                    }
                }

                // The pilot is always treated as having sight. In combat, one Next(100) roll picks
                // the burst: 71 to 99 gives 1 round, 51 to 70 gives 3, 11 to 50 gives 8, and 0 to
                // 10 fires nothing. A separate roll above 80 (19 of 100) damages m_TargetPtr
                // directly, whether or not a burst was chosen.
                if (m_Class == CLASS_PILOT)
                {
                    m_HaveSight = true;
                    if (m_State == STATE_COMBAT)
                    {
                        m_TargetYouTimer = 2.0f;
                        m_PullTriggerTimer -= gameTime * 0.001f;
                        m_BadGuyNextHead = toU;
                        if (PlayOneOffAnimation() == false)
                        {
                            if (m_PullTriggerTimer < 0.0f)
                            {
                                m_WeaponFired = 0;
                                int trn = m_Random.Next(100);

                                if (trn > 70)
                                {
                                    m_WeaponFired = 1;
                                }
                                else
                                    if (trn > 50)
                                    {
                                        m_WeaponFired = 3;
                                    }
                                    else
                                        if (trn > 10)
                                        {
                                            m_WeaponFired = 8;
                                        }
                                if (m_Random.Next(100) > 80)
                                {
                                    m_TargetPtr.m_JustShot = true;
                                    m_TargetPtr.Health -= 20;
                                    if (m_TargetPtr.Health <= 0)
                                    {
                                        m_TargetPtr.Kill();
                                    }
                                }
                                PlayAnimation(m_Dudecrouchfire, false);
                            }
                        }
                    }
                    else
                    {
                        // m_PilotSaved is static, so the save event fires once across all
                        // instances, and Reset does not clear it. It needs the target within 300
                        // units and the retarget timer below zero. The pilot then turns to face
                        // the player's eye position, flattened to the horizontal, before playing
                        // the clip and cue.
                        if ((m_PilotSaved == false) &&
                            (m_DstSqrToU < (300.0f * 300.0f)) &&
                            (m_TargetYouTimer < 0.0f))
                        {
                            m_PilotSaved = true;
                            m_BadGuyNextHead = fps.GetEyePos() - m_BadGuyPos;
                            m_BadGuyNextHead.Y = 0.0f;
                            m_BadGuyNextHead.Normalize();

                            PlayAnimation(m_DuduePilotSaved, false);
                            m_SoundBank.GetCue("pilotsaved").Play();
                        }
                        else
                        {
                            if (PlayOneOffAnimation() == false)
                            {
                                PlayAnimation(m_Dudeidle, false);
                            }
                        }
                    }
                }
                else
                if (m_Class == CLASS_PATROL)
                {
                    // Only the first tree closer than BG_DIS_CLEARANCE pushes, because of the
                    // break. The push is the away vector scaled by how deep inside the clearance
                    // the soldier stands. Example: 64 units from a tree gives 4096/16384 = 0.25,
                    // so the push is 0.75 times the 64-unit vector. Later, Update applies only 0.2
                    // of m_HeadingOffset to the position.
                    int trees = 0;
                    Program.GetGame().Tree.GetTreeGrid(m_BadGuyPos, ref m_TreePositions, ref trees);
                    if (trees > 0)
                    {
                        for (int t0 = 0; t0 < trees; t0++)
                        {
                            Vector3 dist = m_BadGuyPos - m_TreePositions[t0];
                            dist.Y = 0.0f;
                            float dstSQR = dist.LengthSquared();
                            if (dstSQR < BG_DIS_CLEARANCE_SQR)
                            {
                                m_HeadingOffset += dist * (1.0f - (dstSQR / BG_DIS_CLEARANCE_SQR));
                                break;
                            }
                        }
                    }

                    Vector3 nrm = Vector3.Zero;
                    float rockDist = 0.0f;

                    // The rock test returns a value that is compared with (128 × 2.1) × 128 =
                    // 34406.4. The push fades linearly to zero at that value. Example: a result of
                    // 17203.2 applies half of the flattened normal.
                    rockDist = rocks.Intersect(ref m_BadGuyPos, ref nrm, ref rockDist);
                    nrm.Y = 0.0f;
                    if (rockDist < (BG_DIS_CLEARANCE * 2.1f) * BG_DIS_CLEARANCE)
                    {
                        m_HeadingOffset += nrm * (1.0f - rockDist / ((BG_DIS_CLEARANCE * 2.1f) * BG_DIS_CLEARANCE));
                    }

                    m_IntersectingProp = false;
                    Vector3 nrm1 = Vector3.Zero;
                    // Same pattern as the rocks, with a threshold of (128 × 6) × 128 = 98304.
                    // Being inside it also marks m_IntersectingProp for UpdateInRoute.
                    float shedDist = Program.GetGame().Shed.Intersect(ref m_BadGuyPos, ref nrm1);
                    if (shedDist < (BG_DIS_CLEARANCE * 6.0f) * BG_DIS_CLEARANCE)
                    {
                        m_IntersectingProp = true;
                        m_HeadingOffset += nrm1 * (1.0f - shedDist/((BG_DIS_CLEARANCE * 6.0f) * BG_DIS_CLEARANCE));
                    }


                    // When set by choosing a burst below, this forces the sight check further down
                    // to run this same frame instead of waiting for m_HaveSightTimer.
                    bool crouchFireHack = false;
                    m_PullTriggerTimer -= gameTime * 0.001f;
                    if (m_PullTriggerTimer < 0.0f)
                    {
                        // Patrol soldiers pull only while the current clip carries AF_CAN_FIRE, so
                        // walking, running, reloading and hit clips never start a burst. A ray
                        // from the soldier toward the target that meets a rock or the shed also
                        // cancels the pull.
                        if ((m_Anims[m_CurrentAnim].flags & AF_CAN_FIRE) > 0)
                        {
                            m_WeaponFired = 0;
                            Vector3 nrm2 = Vector3.Zero;
                            float dist = 0.0f;
                            bool los1 = rocks.Intersect(ref m_BadGuyPos, ref vecToUN, ref nrm2, ref dist);
                            los1 = los1 | Program.GetGame().Shed.Intersect(ref m_BadGuyPos, ref vecToUN, ref nrm2, ref dist);
                            if ( los1 == false)
                            {
                                // An RPG-armed patrol soldier takes one round, which becomes a
                                // rocket. Within rapid-fire range the burst is always 8. Otherwise
                                // 69 of 100 pulls fire: a second roll gives 1 round on 81 to 99
                                // (19), 3 rounds on 51 to 80 (30), or 8 rounds on 0 to 50 (51).
                                if (m_Weapon.Type == weapon.TYPE_RPG)
                                {
                                    m_WeaponFired = 1;
                                }
                                else
                                    if (m_DstSqrToU < BG_DIS_RAPID_FIRE_SQR)
                                    {
                                        crouchFireHack = true;
                                        m_WeaponFired = 8;
                                    }
                                    else
                                        if (m_Random.Next(100) > 30)
                                        {
                                            int trn = m_Random.Next(100);

                                            if (trn > 80)
                                            {
                                                crouchFireHack = true;
                                                m_WeaponFired = 1;
                                            }
                                            else
                                                if (trn > 50)
                                                {
                                                    crouchFireHack = true;
                                                    m_WeaponFired = 3;
                                                }
                                                else
                                                {
                                                    crouchFireHack = true;
                                                    m_WeaponFired = 8;
                                                }
                                        }
                            }
                        }
                    }

                    // Patrol soldiers check sight from 200 units above their position instead of
                    // 36, with the same forward-cone test as the m60 and sniper classes. On first
                    // gaining sight they also cancel their route at the pre-move position, so they
                    // stop where they were.
                    if ((m_HaveSightTimer < 0.0f) || (crouchFireHack == true))
                    {
                        m_HaveSightTimer = 2.0f;
                        m_HaveSight = false;
                        if (((!fps.m_InCrouch && m_DstSqrToU < BG_DIS_TO_SEE_U_SQR) || (fps.m_InCrouch && m_DstSqrToU < BG_DIS_TO_SEE_U_CROUCH_SQR)))
                        {
                            if (Vector3.Dot(vecToUN, m_BadGuyHead) > 0.25f)
                            {
                                Vector3 pickNormal = Vector3.UnitY;
                                Vector3 normal = Vector3.UnitY;
                                Vector3 eye1 = m_BadGuyPos;
                                eye1.Y += 200.0f;

                                Vector3 lookat = m_TargetPos - eye1;
                                lookat.Normalize();

                                float dstToU = heightmap.Intersect(eye1, lookat, ref pickNormal, ref normal);
                                if (dstToU * dstToU > m_DstSqrToU)
                                {
                                    if (m_State != STATE_COMBAT)
                                    {
                                        CancelRoute(ref oldPos, RS_AT_DEST);
                                        m_CombatTimer = 0.0f;
                                        m_AtDestinationTimer = 1.0f;
                                    }
                                    m_HaveSight = true;
                                    m_State = STATE_COMBAT;
                                }
                            }
                        }
                    }

                    // A soldier in route moves only while it is more than 128 units from its
                    // destination and more than 1000 units from the target. Reaching either limit
                    // puts it at destination with a random wait: 1 to 3 when searching, 2 to 6
                    // otherwise.
                    if (m_RouteState == RS_IN_ROUTE)
                    {   
                        //Dist From U
                        if (dstSqrToDes > BG_DIS_CLEARANCE_SQR && m_DstSqrToU > BG_DIS_ROUTE_2CLOSE_SQR)
                        {
                            // UpdateInRoute can overwrite vecToDesN with a strafe direction, so
                            // the move uses the direction as it is after the call. The distance
                            // moved comes from the current clip's moveSpeed: the run clip's 18
                            // moves three times as far as the walk clip's 6, and a clip with speed
                            // 0, such as crouch fire, holds the soldier in place even while in
                            // route.
                            UpdateInRoute(ref vecToDesN, vecToUN);
                            m_BadGuyPos = m_BadGuyPos + vecToDesN * m_Anims[m_CurrentAnim].moveSpeed * globalTimeScale;
                        }
                        else
                        {
                            m_CombatTimer = 0.0f;
                            m_RouteState = RS_AT_DEST;
                            if (m_State == STATE_SEARCHING)
                            {
                                m_AtDestinationTimer = (float)m_Random.NextDouble() * 2.0f + 1.0f;
                            }
                            else
                            {
                                m_AtDestinationTimer = (float)m_Random.NextDouble() * 4.0f + 2.0f;
                            }
                        }
                    }
                    else
                        if (m_RouteState == RS_AT_DEST)
                        {
                            // The soldier sets off again only when its wait timer has run out and
                            // the destination is more than 128 units away. Until then
                            // UpdateAtDestination decides its stance and facing.
                            if (dstSqrToDes > BG_DIS_CLEARANCE_SQR && m_AtDestinationTimer < 0.0f)
                            {
                                m_CombatTimer = 0.0f;
                                m_RouteState = RS_IN_ROUTE;
                            }
                            else
                            {
                                UpdateAtDestination(ref vecToDesN, vecToUN);
                            }
                        }
                }

                // This block only arms a burst. It runs on the frame the trigger timer is below
                // zero, and the rounds themselves are fired later in Update. The next delay is 2
                // to 6 units, a quarter of that for pilots (0.5 to 1.5), and a flat 0.5 when
                // within rapid-fire range or in an MG nest, overriding both.
                if ((m_HaveSight == true) && (m_WeaponFired > 0))
                {
                    if (m_PullTriggerTimer < 0.0f)
                    {
                        m_PullTriggerTimer = (float)m_Random.NextDouble() * 4.0f + 2.0f;
                        if (m_Class == CLASS_PILOT) { m_PullTriggerTimer *= 0.25f; }
                        if (m_DstSqrToU < BG_DIS_RAPID_FIRE_SQR || m_MGNest == true) { m_PullTriggerTimer = 0.5f; }

                        Vector3 lookAt = targetPos - m_TargetPos;
                        lookAt.Normalize();

                        // The shared listener sits at the origin facing along the camera's look
                        // direction. The emitter is placed at the soldier's offset from its target
                        // scaled by 0.00075, so the cue pans by direction with a short range.
                        // Example: a soldier 4000 units away ends up 3 units from the listener.
                        al.Position = Vector3.Zero;
                        al.Forward = lookAt;
                        al.Up = Vector3.UnitY;

                        ae.Position = (m_BadGuyPos - m_TargetPos) * 0.00075f;

                        // A rocket replaces the rifle rounds: the burst is cleared, the magazine
                        // is emptied so the next PlayOneOffAnimation reloads, and the next shot
                        // waits 4 to 6. The launch point is the gun position plus the muzzle
                        // offset rotated by the gun matrix. While the helicopter follows m_Route3,
                        // the aim adds Huey.m_HeliDir scaled by -1500 before normalizing.
                        if (m_Weapon.Type == weapon.TYPE_RPG && m_WeaponFired == 1)
                        {
                            m_WeaponFired = 0;
                            m_BulletCount = 0;
                            m_PullTriggerTimer = (float)m_Random.NextDouble() * 2.0f + 4.0f;
                            Matrix world = m_WeaponTransform[rqIndex];
                            world.Translation = Vector3.Zero;
                            Vector3 pos = Vector3.Transform(tmpFlashPos, world);
                            Vector3 dir = (m_TargetPos + (Vector3.UnitY * 1.0f)) - m_BadGuyPos;
                            if (helicopter.m_CurrentRoute == helicopter.m_Route3)
                            {
                                dir += (Program.GetGame().Huey.m_HeliDir * -1500.0f);
                            }
                            dir.Normalize();
                            Vector3 launchPos = m_WeaponTransform[rqIndex].Translation + pos;
                            rpg.Shoot( launchPos, dir, m_TargetPos, dir, false, true);
                        }
                        else
                        {
                            // The cue is chosen from the burst size at the moment the burst is
                            // armed. Single-shot snipers also get a shorter 1 to 2 delay.
                            Cue sndCue;
                            if (m_WeaponFired == 1)
                            {
                                if (m_Class == CLASS_SNIPER) { m_PullTriggerTimer = (float)m_Random.NextDouble() * 1.0f + 1.0f; }
                                sndCue = m_SoundBank.GetCue("bgsingle");
                            }
                            else if (m_WeaponFired == 3)
                            {
                                sndCue = m_SoundBank.GetCue("bggurst0");
                            }
                            else if (m_WeaponFired == 8)
                            {
                                sndCue = m_SoundBank.GetCue("bggurst1");
                            }
                            else
                            {
                                sndCue = m_SoundBank.GetCue("m6010burst");
                                m_PullTriggerTimer = (float)m_Random.NextDouble() * 1.0f + 1.0f;
                            }
                            sndCue.Apply3D(al, ae);
                            sndCue.Play();
                        }
                    }
                }

                //Update heading
                m_BadGuyHead = math.math.Vec3Lerp(m_BadGuyHead, m_BadGuyNextHead, gameTime * 0.0075f);
                // The lerp between two unit vectors is shorter than unit length when they differ.
                // Renormalizing keeps the heading valid for the 0.25 facing test and for use as a
                // matrix axis.
                m_BadGuyHead.Normalize();

                // The farmer group update zeroes m_HeadingOffset before each call, so only this
                // update's pushes move the soldier.
                m_BadGuyPos += m_HeadingOffset * 0.2f;

                // In combat the model faces the target instantly. Otherwise it uses the smoothed
                // heading. Right is Cross(forward, UnitY), and together with UnitY as up this
                // forms the rotation part of the world matrix.
                if (m_State == STATE_COMBAT)
                {
                    badGuyWorld.Forward = vecToUN;
                    badGuyWorld.Right = Vector3.Cross(vecToUN, Vector3.UnitY);
                }
                else
                {
                    badGuyWorld.Forward = m_BadGuyHead;
                    badGuyWorld.Right = Vector3.Cross(m_BadGuyHead, Vector3.UnitY);
                }
                badGuyWorld.Up = Vector3.UnitY;
                
                // The scale is applied before the translation is written at the end of this
                // branch, so the 2.75 factor affects only the axes, not the position.
                badGuyWorld *= Matrix.CreateScale(BG_SCALE);

                //Collide with landscape
                Vector3 hitNormal = Vector3.Zero;
                // The height eases toward the terrain at a quarter of globalTimeScale per frame
                // instead of snapping to it. Ground whose normal has a dot with up below 0.90
                // (steeper than about 25.8 degrees), or a position below -64, is refused. A routed
                // soldier cancels its route at the old position and turns back; any other soldier
                // is put back where it was.
                float rslt = heightmap.Intersect(m_BadGuyPos, ref hitNormal);
                m_BadGuyPos.Y = math.math.fltLerp(m_BadGuyPos.Y, rslt, globalTimeScale * 0.25f);
                if (Vector3.Dot(hitNormal, Vector3.UnitY) < 0.90f ||
                    m_BadGuyPos.Y < -64.0f)
                {
                    if (m_RouteState == RS_IN_ROUTE)
                    {
                        CancelRoute(ref oldPos, RS_AT_DEST);
                        m_BadGuyNextHead = m_BadGuyPos - m_BadGuyDes;
                        m_BadGuyNextHead.Normalize();
                    }
                    else
                    {
                        m_BadGuyPos = oldPos;
                    }
                    // A standing clip that moves would keep pushing into refused ground, so it is
                    // forced to stand-fire in combat or to idle otherwise. Crouch clips and clips
                    // with zero speed are left alone.
                    if (m_Anims[m_CurrentAnim].moveSpeed > 0.0f &&
                        (m_Anims[m_CurrentAnim].flags & AF_CROUCH) < 1)
                    {
                        if (m_State == STATE_COMBAT)
                        {
                            PlayAnimation(m_Dudestandfire, true);
                        }
                        else
                        {
                            PlayAnimation(m_Dudeidle, true);
                        }
                    }
                }

                badGuyWorld.Translation = m_BadGuyPos;

                //
                //Cacl dist
                Matrix specialHackFinalXForm = m_PhysicsMesh[17].transform * m_BadGuyTransform[rqIndex][m_PhysicsBones[17]];

                Vector3 vecTo0 = eyePos - specialHackFinalXForm.Translation;
                vecTo0.Normalize();
                float softDot = Vector3.Dot(vecTo, vecTo0);
                if (softDot > m_SoftTarget)
                {
                    m_SoftTarget = softDot;
                    m_SoftTargetVec = vecTo0 - vecTo;
                    m_SoftTargetVecTo = vecTo0;
                    m_SoftTargetPos = specialHackFinalXForm.Translation;
                }
            }
            else//Dead
            {
                // The dead timer grows with globalTimeScale. Draw stops drawing the body once it
                // passes 360, and it uses the timer modulo 3 to blink the dropped gun.
                m_DeadTimer = m_DeadTimer + globalTimeScale * 0.1f;
                Vector3 toU0 = m_TargetPos - m_BadGuyPos;
                toU0.Y = 0.0f;
                //Dist From U
                m_DstSqrToU = toU0.LengthSquared();
                // Within 256 horizontal units of the target, the corpse hands over ammo once,
                // because m_BulletCount is zeroed afterward. An RPG gives 2 rockets, an M4 or
                // SIG556 gives the remaining rounds plus 6, and an M60 gives the remaining rounds
                // plus 20; 0 or 1 frag grenade is added at random. Example: an M4 soldier with 12
                // rounds left gives 18 M4 rounds.
                if (m_DstSqrToU < 256.0f * 256.0f)
                {
                    int type0 = m_Weapon.Type;
                    if (m_BulletCount > 0)
                    {
                        int ammoM4 = 0;
                        int ammoRPG = 0;
                        int ammoM60 = 0;
                        if (type0 == weapon.TYPE_RPG)
                        {
                            ammoRPG += 2;
                        }
                        else
                            if (type0 == weapon.TYPE_M4 || type0 == weapon.TYPE_SIG556)
                            {
                                ammoM4 += (m_BulletCount + 6);
                            }
                            else
                                if (type0 == weapon.TYPE_M60)
                                {
                                    ammoM60 += (m_BulletCount + 20);
                                }

                        fps.AddAmmo(weapon.TYPE_M4, ammoM4);
                        fps.AddAmmo(weapon.TYPE_M60, ammoM60);
                        fps.AddAmmo(weapon.TYPE_RPG, ammoRPG);
                        fps.AddAmmo(weapon.TYPE_FRAGNADE, m_Random.Next(0, 2));

                        m_SoundBank.GetCue("getbullets").Play();
                        m_BulletCount = 0;
                    }

                    // The swap prompt is written every frame while in range and armed. On the
                    // primary weapon with no secondary, the player takes this gun as a secondary,
                    // the corpse is disarmed and the player switches. On the primary with a
                    // secondary, the two primaries' types are exchanged. On the secondary, the
                    // corpse takes the player's secondary type and the player's secondary becomes
                    // the corpse's.
                    if (m_Armed)
                    {
                        Game1.m_ButtonMessage[rqIndex] = "Press Y To Swap Weapons";
                        if (input.input.GetUse())
                        {
                            if (input.fps.m_CurWeapon == 0)
                            {
                                if (Game1.FPS.GetSecoundWeaponType() == -1)
                                {
                                    m_Armed = false;
                                    Game1.FPS.InitSecoundWeapon(type0);
                                    Game1.FPS.SwitchWeapons();
                                }
                                else
                                {
                                    m_Weapon.InitType(fps.GetWeapon().Type);
                                    fps.GetWeapon().InitType(type0);
                                }
                            }
                            else
                            {
                                if (Game1.FPS.GetSecoundWeaponType() != -1)
                                {
                                    m_Weapon.InitType(Game1.FPS.GetSecoundWeaponType());
                                    Game1.FPS.InitSecoundWeapon(type0);
                                }
                            }
                            //Unlocks
                            bool doAlert = false;
                            // Unlock slots 1, 2 and 3 match SIG556, M60 and RPG. The unlock data
                            // is saved, the cue played and the message shown for 5 only when a
                            // slot actually changes from locked to unlocked.
                            Game1.ReadUnlock(ref Game1.m_CurrentUnlocks);

                            if (type0 == weapon.TYPE_SIG556)
                            {
                                if (Game1.m_CurrentUnlocks.Unlocked[1] == false)
                                {
                                    doAlert = true;
                                    Game1.m_CurrentUnlocks.Unlocked[1] = true;
                                    Game1.m_AchevmentMessage = "Assault Rifle Unlocked!";
                                }
                            }
                            else if (type0 == weapon.TYPE_M60)
                            {
                                if (Game1.m_CurrentUnlocks.Unlocked[2] == false)
                                {
                                    doAlert = true;
                                    Game1.m_CurrentUnlocks.Unlocked[2] = true;
                                    Game1.m_AchevmentMessage = "Heavy Support Weapon Unlocked!";
                                }
                            }
                            else if (type0 == weapon.TYPE_RPG)
                            {
                                if (Game1.m_CurrentUnlocks.Unlocked[3] == false)
                                {
                                    doAlert = true;
                                    Game1.m_CurrentUnlocks.Unlocked[3] = true;
                                    Game1.m_AchevmentMessage = "RPG Weapon Unlocked!";
                                }
                            }

                            if (doAlert)
                            {
                                Game1.SaveUnlock(ref Game1.m_CurrentUnlocks);
                                m_SoundBank.GetCue("achev").Play();
                                Game1.m_AchevmentMessTimer = 5.0f;
                            }
                        }
                    }
                }


                // A dead soldier keeps its last smoothed heading, so the corpse's facing does not
                // change.
                badGuyWorld.Forward = m_BadGuyHead;
                badGuyWorld.Right = Vector3.Cross(m_BadGuyHead, Vector3.UnitY);
                badGuyWorld.Up = Vector3.UnitY;
                badGuyWorld *= Matrix.CreateScale(BG_SCALE);
                badGuyWorld.Translation = m_BadGuyPos;
            }
            // Visibility is cleared first and set only when a 256-radius sphere around the soldier
            // is in front of or crossing each of the near, left and right planes. The top, bottom
            // and far planes are not tested. Draw skips the soldier for this slot when the flag is
            // false.
            m_BadGuyRender[rqIndex] = false;
            BoundingSphere tmp;
            tmp.Center = m_BadGuyPos;
            tmp.Radius = 64.0f * 4.0f;
            PlaneIntersectionType ret0;
            PlaneIntersectionType ret1;
            PlaneIntersectionType ret2;
            ret0 = nearPlane.Intersects(tmp);
            ret1 = leftPlane.Intersects(tmp);
            ret2 = rightPlane.Intersects(tmp);

            // The three nested ifs act as one AND of the three plane tests.
            if(ret0 == PlaneIntersectionType.Front || ret0 == PlaneIntersectionType.Intersecting)
            if (ret1 == PlaneIntersectionType.Front || ret1 == PlaneIntersectionType.Intersecting)
            if (ret2 == PlaneIntersectionType.Front || ret2 == PlaneIntersectionType.Intersecting)m_BadGuyRender[rqIndex] = true;
            
            // Each active player advances with this frame's world matrix. After the death clip has
            // finished, the players are not advanced, but their last transforms are still copied,
            // which keeps the corpse's pose.
            for (int i=0;i< m_NumAnimations ;i++)
            {
                //
                //Update Anims
                if( m_DeathAnimDone == false)
                    m_AnimationPlayer[i].Update(Game1.GetGameTime().ElapsedGameTime, true, badGuyWorld );

                m_TransformBlend[i] = m_AnimationPlayer[i].GetSkinTransforms();
                m_WorldTransformBlend[i] = m_AnimationPlayer[i].GetWorldTransforms();
            }

            // While fading, each of the 58 bones is a weighted sum: the old clip on player 0
            // weighted by m_AnimationBlendTime, and the new clip on player 1 weighted by one minus
            // it. Example: at 0.75 the pose is 75 percent old and 25 percent new. The world
            // transforms are blended the same way into slot 0, which the gun placement below
            // reads.
            if (m_AnimationBlendTime>0.0f && m_DeathAnimDone == false)
            {
                for( int i=0;i< 58;i++ )
                {
                    m_BadGuyTransform[rqIndex][i] = Matrix.Multiply(m_TransformBlend[ 0 ][i], m_AnimationBlendTime);
                    m_WorldTransformBlend[ 0 ][i] = Matrix.Multiply(m_WorldTransformBlend[ 0 ][i], m_AnimationBlendTime);
                    if(m_NumAnimations > 1)
                    {
                        m_BadGuyTransform[rqIndex][i] += Matrix.Multiply(m_TransformBlend[1][i], (1.0f - m_AnimationBlendTime));
                        m_WorldTransformBlend[ 0 ][i] += Matrix.Multiply(m_WorldTransformBlend[1][i], (1.0f - m_AnimationBlendTime));
                    }
                }
            }
            else
            {
                // With no fade running, the skin transforms are copied straight from player 0.
                // This is also where finished one-off clips are detected.
                for (int i = 0; i < 58; i++)
                {
                    m_BadGuyTransform[rqIndex][i] = m_TransformBlend[0][i];
                }
                //
                //Check for regular anim
                if ((m_Anims[ m_CurrentAnim ].flags & AF_ONEOFF) > 0)
                {
                    // When a one-off clip reaches its blend-out, a death clip marks the corpse as
                    // finished. Any other one-off forces a switch back to the clip that was
                    // playing before it.
                    if (m_AnimationPlayer[ 0 ].BlendOutReached == true)
                    {
                        if ((m_Anims[ m_CurrentAnim ].flags & AF_DEATH) > 0 )
                        {
                            // Last death anim
                            m_DeathAnimDone = true;
                        }
                        else
                        {
                            PlayAnimation( m_PreviusAnim, true);
                        }
                    }
                }
            }



            //
            //Update BlendHackerMan
            if (m_AnimationBlendTime > 0.0f && m_DeathAnimDone == false)
            {
                // The fade shrinks by gameTime × 0.0025. Example: a blendTime of 1.0 lasts 400
                // gameTime units, a hit clip's 0.1 lasts 40. When it passes zero the players swap,
                // so player 0 holds the new clip, and player 1 is emptied for the next
                // PlayAnimation.
                m_AnimationBlendTime -= gameTime * 0.0025f;
                if (m_AnimationBlendTime < 0.0f)
                {
                    m_AnimationBlendTime = 0.0f;

                    m_NumAnimations = 1;

                    AnimationPlayer tmpPlayer = m_AnimationPlayer[0];
                    m_AnimationPlayer[0] = m_AnimationPlayer[1];
                    m_AnimationPlayer[1] = tmpPlayer;
                    m_AnimationPlayer[ 1 ].StartClip(null);
                }
            }

            //Dude Fire Weapon
            if ((m_HaveSight == true) && (m_WeaponFired > 0))
            {
                // Rounds are metered by accumulating time and subtracting the fire rate, so the
                // leftover carries into the next frame and the rate stays even. At most one round
                // leaves per call. The burst waits, but is kept, while sight is lost.
                m_FireWeaponTimer += globalTimeScale * 0.05f;
                if (m_FireWeaponTimer > m_Weapon.FireRate)
                {

                    m_FireWeaponTimer -= m_Weapon.FireRate;
                    //
                    //Check for hit
                    float hitChance = (float)m_Random.NextDouble();
                    // The error is a random fraction of the squared target distance times
                    // 0.000015, reduced for the m60 (0.5, or 0.2 in a nest) and for snipers
                    // (0.25). A round hits the player when the error is under 50, and deals 60
                    // minus the error. Example: at 2000 units the error reaches up to 60, so about
                    // 83 percent of rounds hit. At 1000 units the error stays below 15, so every
                    // round hits for 45 to 60.
                    float dderr = hitChance * ( ( m_DstSqrToU )*0.000015f);
                    if (m_Class == CLASS_m60)
                    {
                        if (m_MGNest == true)
                        {
                            dderr *= 0.2f;
                        }
                        else
                        {
                            dderr *= 0.5f;
                        }
                    }
                    if (m_Class == CLASS_SNIPER)
                    {
                        dderr *= 0.25f;
                    }
                    if (m_TargetYou == true && dderr < 50.0f)
                    {
                        float dmg = 60.0f - dderr;
                        Vector3 hitDir;
                        hitDir = targetPos - m_TargetPos;
                        hitDir.Y = 0.0f;
                        hitDir.Normalize();

                        vecTo = vecTo * -1.0f;
                        //
                        //
                        fps.AddBulletHit(m_WeaponTransform[rqIndex].Translation, m_TargetPos, vecTo, rqIndex, dmg);

                        m_SoundBank.GetCue("hit00").Play();
                    }
                    else
                    {
                        //
                        //Add Dust
                        Vector3 giveToHeightMap = Vector3.UnitY;

                        // Both offsets fall in [-400, 400), so missed rounds throw dust all around
                        // the target.
                        float dderrX = ((float)m_Random.NextDouble() * 800.0f) - 400.0f;
                        // A miss is drawn onto the terrain by sampling the height at the
                        // randomized X and Z point, so the dirt appears on the ground.
                        float dderrZ = ((float)m_Random.NextDouble() * 800.0f) - 400.0f;
                        Vector3 dustHit = new Vector3( dderrX + m_TargetPos.X, 0.0f, dderrZ + m_TargetPos.Z  );
                        dustHit.Y = heightmap.Intersect(dustHit, ref giveToHeightMap);

                        particles.SpawnBulletHitDirt(dustHit);
                    }
                    // Only odd remaining counts draw a tracer, so about half the rounds of a burst
                    // show one. The tracer starts at the gun and heads toward the target with a
                    // small random sideways offset.
                    if ((m_WeaponFired % 2) == 1)
                    {
                        Vector3 targetDir = m_TargetPos;
                        targetDir -= m_WeaponTransform[rqIndex].Translation;
                        Vector3 tracerPos = m_WeaponTransform[rqIndex].Translation;
                        // The jitter is r * 16 - 8 with r in [0,1), which gives -8 to 8 units
                        // added to X and Z before normalizing.
                        targetDir.X += (((float)m_Random.NextDouble()) * 16.0f - 8.0f);
                        targetDir.Z += (((float)m_Random.NextDouble()) * 16.0f - 8.0f);
                        targetDir.Normalize();
                        particles.SpawnTracerBullet(ref tracerPos, ref targetDir, false);

                        //
                        //Wizzzz
                        if (m_TargetYou == true)
                        {
                            int w = m_Random.Next(0, 3);
                            // The same random value that decided the hit picks one of the three
                            // fly-by cues, so each band of a third maps to one cue.
                            if (hitChance > 0.66f)
                            {
                                m_SoundBank.GetCue("wiz0").Play();
                            }
                            else
                                if (hitChance > 0.33f)
                                {
                                    m_SoundBank.GetCue("wiz1").Play();
                                }
                                else
                                {
                                    m_SoundBank.GetCue("wiz2").Play();
                                }
                        }
                    }

                    // Both counters drop per round. Reaching zero on m_BulletCount makes the next
                    // PlayOneOffAnimation start a reload.
                    m_WeaponFired--;
                    m_BulletCount--;
                    //
                    //Muzzle Flash
                    Matrix a = m_WeaponTransform[rqIndex];
                    a.Translation = Vector3.Zero;
                    Vector3 loc = Vector3.Transform(tmpFlashPos, a);
                    Vector3 tmpVec = Vector3.Zero;

                    Vector3 hackGun = m_WeaponTransform[rqIndex].Translation;
                    particles.SpawnGunSmoke(ref hackGun, ref tmpVec, false);
                    hackGun += loc;
                    particles.SpawnMuzzleFlash(ref hackGun, ref tmpVec, false);
                }
            }

            // The gun hangs from bone 34 of the blended world transforms, turned by -1.57 radians
            // of yaw and roll, shifted by tmpTranslation and scaled to 0.365. Because this runs
            // after the firing block, shots in this call use the gun matrix stored for this slot
            // by the previous call.
            Matrix gunMatAdjust = Matrix.CreateFromYawPitchRoll(-1.57f, 0.0f, -1.57f);
            gunMatAdjust.Translation = tmpTranslation;

            Matrix gunScaleAdjust = Matrix.CreateScale(0.365f);
            m_WeaponTransform[rqIndex] = gunScaleAdjust * gunMatAdjust * m_WorldTransformBlend[0][34];
            // A dead soldier's gun is dropped to 8 units above the terrain at its current X and Z.
            if (m_Health <= 0)
            {
                Vector3 groundNormal = Vector3.Zero;
                Vector3 gunPos = m_WeaponTransform[rqIndex].Translation;
                gunPos.Y = heightmap.Intersect(gunPos, ref groundNormal) + 8.0f;
                m_WeaponTransform[rqIndex].Translation = gunPos;
            }
            m_Weapon.UpdateBG();

            //
            //
            m_JustShot = false;
            m_HeadShot = false;
        }

        //
        //
        private void UpdateInRoute(ref Vector3 vecToDesN, Vector3 vecToUN)
        {
            if (PlayOneOffAnimation() == true)
            {
                m_BadGuyNextHead = vecToDesN;
                return;
            }
            if (m_State == STATE_SEARCHING)
            {
                // A searching soldier that gains sight switches to combat and ends its route with
                // a half-unit wait. It still plays the run clip and keeps heading for the
                // destination on this call.
                if (m_HaveSight == true)
                {
                    m_State = STATE_COMBAT;
                    m_RouteState = RS_AT_DEST;
                    m_AtDestinationTimer = 0.5f;
                    m_CombatTimer = 0.0f;
                }
                PlayAnimation(m_Duderun, false);
                m_BadGuyNextHead = vecToDesN;
                return;
            }
            if (m_State == STATE_PATROL)
            {
                PlayAnimation(m_Dudewalk, false);
                m_BadGuyNextHead = vecToDesN;
                return;
            }
            if (m_State == STATE_COMBAT)
            {
                if (m_HaveSight == true)
                {
                    //Start Combat
                    if (m_CombatTimer < 0.0f && m_RoutePauseTimer < 0.0f)
                    {
                        // A fresh combat move is chosen only when both the combat timer and the
                        // pause timer have run out. A grenade needs no grenade just before, a roll
                        // above 30, and a squared distance between 1200000 and 10000000 (about
                        // 1095 to 3162 units). Otherwise, walk-and-fire needs a roll above 50 and
                        // no nearby shed. Crouch-fire needs a roll above 25, more than 2000 units
                        // of distance and a non-RPG weapon. Anything else strafes.
                        int combat = m_Random.Next(0, 100);
                        m_StrafeToSide = 0.0f;

                        if( m_JustThrewNade == false && combat > 30 && m_DstSqrToU > (BG_DIS_STAND_CROUCH_FIRE_SQR * 0.3) && m_DstSqrToU < (BG_DIS_STAND_CROUCH_FIRE_SQR * 2.5))
                        {
                            PlayAnimation(m_DudeThrowNade, true);
                            m_RoutePauseTimer = 2.0f;
                            m_JustThrewNade = true;

                            Vector3 aimDir = m_TargetPos - m_BadGuyPos;
                            aimDir.Normalize();
                            // The unit aim direction is shortened to 0.5 or 0.75 length below the
                            // two squared-distance cutoffs and left at full length beyond them.
                            // grenade.Throw receives the scaled vector. The throw starts 48 units
                            // to the side along Cross(UnitY, aimDir) and 140 units up.
                            if (m_DstSqrToU < 5958735.0f)
                            {
                                aimDir *= 0.5f;
                            }
                            else
                                if (m_DstSqrToU < 7997357.0f)
                                {
                                    aimDir *= 0.75f;
                                }

                            Vector3 offset = Vector3.Cross(Vector3.UnitY, aimDir)*48.0f;
                            Vector3 grenadePos = m_BadGuyPos + offset;
                            grenadePos.Y += 140.0f;
                            grenade.Throw(grenadePos, aimDir, 0.75f, false, true);
                        }
                        else
                            if (combat > 50 && m_IntersectingProp == false)//Walk and Fire
                            {
                                PlayAnimation(m_Dudewalkfire, false);
                                m_BadGuyNextHead = vecToDesN;
                                m_JustThrewNade = false;
                            }
                            else
                                if (combat > 25 && m_DstSqrToU > BG_DIS_STAND_CROUCH_FIRE_SQR && m_WeaponType != weapon.TYPE_RPG)//Stand and Fire
                                {
                                    PlayAnimation(m_Dudecrouchfire, false);
                                    // Crouch-firing pauses the route for 5 to 13, and the crouch
                                    // clip's zero move speed keeps the soldier still.
                                    m_RoutePauseTimer = (float)m_Random.NextDouble() * 8.0f + 5.0f;
                                    m_JustThrewNade = false;
                                }
                                else//Strafe
                                {
                                    // The strafe side follows whether m_RightAngleToU points along
                                    // Cross(target direction, up): yes sets +1 with the right
                                    // step, no flips the vector to -1 with the left step. The
                                    // soldier keeps looking at the target while stepping.
                                    vecToDesN = Vector3.Cross(vecToUN, Vector3.UnitY);
                                    float dot = Vector3.Dot(m_RightAngleToU, vecToDesN);
                                    if (dot > 0.0f)
                                    {
                                        m_StrafeToSide = 1.0f;
                                        PlayAnimation(m_Dudesidestepright, true);
                                    }
                                    else
                                    {
                                        m_StrafeToSide = -1.0f;
                                        vecToDesN = vecToDesN * -1.0f;
                                        PlayAnimation(m_Dudesidestepleft, true);
                                    }
                                    m_BadGuyNextHead = vecToUN;
                                    m_JustThrewNade = false;
                                }
                        // Whatever move was chosen holds for 2 to 10 before the next choice.
                        m_CombatTimer = (float)m_Random.NextDouble() * 8.0f + 2.0f;
                    }
                    //Strafe
                    if (m_StrafeToSide == 0)
                    {
                        m_BadGuyNextHead = vecToDesN;
                        return;
                    }
                    vecToDesN = Vector3.Cross(vecToUN, Vector3.UnitY);
                    vecToDesN = vecToDesN * m_StrafeToSide;
                    m_BadGuyNextHead = vecToUN;
                    return;
                }
                else//Lost Sight
                {
                    // In combat without sight, the route ends where the soldier stands and it
                    // turns toward the last target direction.
                    CancelRoute(ref m_BadGuyPos, RS_AT_DEST);
                    m_BadGuyNextHead = vecToUN;
                    return;
                }
            }
            m_BadGuyNextHead = vecToDesN;
            return;
        }

        //
        //
        private void UpdateAtDestination(ref Vector3 vecToDesN, Vector3 vecToUN)
        {
            if (PlayOneOffAnimation() == true)
            {
                m_BadGuyNextHead = vecToDesN;
                return;
            }
            if (m_State == STATE_COMBAT)
            {
                if (m_CombatTimer < 0.0f)
                {
                    int combat = m_Random.Next(0, 100);
                    // Here the grenade needs a roll above 50 (49 of 100) in the same 1095 to 3162
                    // unit band. A failed grenade with a high roll, or any RPG soldier,
                    // stand-fires; the rest crouch-fire. The choice holds for 2 to 10.
                    if (m_JustThrewNade == false && combat > 50 && m_DstSqrToU > (BG_DIS_STAND_CROUCH_FIRE_SQR * 0.3) && m_DstSqrToU < (BG_DIS_STAND_CROUCH_FIRE_SQR * 2.5))
                    {
                        PlayAnimation(m_DudeThrowNade, true);
                        m_RoutePauseTimer = 2.0f;
                        m_JustThrewNade = true;

                        Vector3 aimDir = m_TargetPos - m_BadGuyPos;
                        aimDir.Normalize();
                        if (m_DstSqrToU < 5958735.0f)
                        {
                            aimDir *= 0.5f;
                        }
                        else
                            if (m_DstSqrToU < 7997357.0f)
                            {
                                aimDir *= 0.75f;
                            }

                        Vector3 offset = Vector3.Cross(Vector3.UnitY, aimDir) * 48.0f;
                        Vector3 grenadePos = m_BadGuyPos + offset;
                        grenadePos.Y += 140.0f;
                        grenade.Throw(grenadePos, aimDir, 0.75f, false, true);
                    }
                    else
                        if (combat > 50 || m_WeaponType == weapon.TYPE_RPG)
                        {
                            PlayAnimation(m_Dudestandfire, false);
                            m_JustThrewNade = false;
                        }
                        else
                        {
                            PlayAnimation(m_Dudecrouchfire, false);
                            m_JustThrewNade = false;
                        }
                    m_CombatTimer = (float)m_Random.NextDouble() * 8.0f + 2.0f;
                }
                m_BadGuyNextHead = vecToUN;
                return;
            }
            if (m_State == STATE_SEARCHING)
            {
                // A searching soldier that gains sight enters combat with a half-unit delay before
                // its first combat move. Until then it crouches facing the target direction.
                if (m_HaveSight == true)
                {
                    m_State = STATE_COMBAT;
                    m_CombatTimer = 0.5f;
                }
                else
                {
                    PlayAnimation(m_Dudecrouchfire, false);
                }
                m_BadGuyNextHead = vecToUN;
                return;
            }
            // Patrol soldiers at their destination idle, and their heading is left as it was.
            PlayAnimation(m_Dudeidle, false);
            return;
        }

        //
        //
        public void PlayAnimation(int animClip, bool force)
        {
            if (m_AnimationPlayer[0].CurrentClip == null)
            {
                m_PreviusAnim = m_CurrentAnim;
                m_CurrentAnim = animClip;

                m_AnimationPlayer[0].StartClip(m_Anims[m_CurrentAnim].clip);
                return;
            }
            else
            {
                if (m_NumAnimations >= 2 && force == false)
                {
                    return;
                }
                if (m_AnimationPlayer[0].CurrentClip.Equals(m_Anims[animClip].clip) == false || force == true)
                {
                    m_PreviusAnim = m_CurrentAnim;
                    m_CurrentAnim = animClip;
                    m_NumAnimations = 2;
                    m_AnimationBlendTime = m_Anims[ m_CurrentAnim ].blendTime;
                    m_AnimationPlayer[ 1 ].StartClip(m_Anims[m_CurrentAnim].clip);
                }

            }
        }

        //
        //
        public bool PlayOneOffAnimation()
        {
            if ((m_Anims[m_CurrentAnim].flags & AF_ONEOFF) > 0)
            {
                return true;
            }
            if (m_BulletCount <= 0)
            {
                m_BulletCount = m_Weapon.MagSize;
                if ((m_Anims[m_CurrentAnim].flags & AF_CROUCH) > 0)
                {
                    PlayAnimation(m_Dudecrouchreload, false);
                }
                else
                {
                    PlayAnimation(m_Dudestandreload, false);
                }
                return true;
            }

            if (m_JustShot == true)
            {
                //Real Hard
                if (m_Health > 70)
                {
                    if ((m_Anims[m_CurrentAnim].flags & AF_CROUCH) < 1)
                    {
                        PlayAnimation(m_Dudehitright, false);
                    }
                    else
                    {
                        PlayAnimation(m_Dudecrouchhit00, false);
                    }
                }
                else
                    if (m_Health > 60)
                    {
                        if ((m_Anims[m_CurrentAnim].flags & AF_CROUCH) < 1)
                        {
                            PlayAnimation(m_Dudehithard, false);
                        }
                        else
                        {
                            PlayAnimation(m_Dudecrouchhit00, false);
                        }
                    }
                    else
                        if (m_Health > 40)
                        {
                            if ((m_Anims[m_CurrentAnim].flags & AF_CROUCH) < 1)
                            {
                                PlayAnimation(m_Dudehitleft, false);
                            }
                            else
                            {
                                PlayAnimation(m_Dudecrouchhit00, false);
                            }
                        }
                        else
                            if (m_Health > 20)
                            {
                                if ((m_Anims[m_CurrentAnim].flags & AF_CROUCH) < 1)
                                {
                                    PlayAnimation(m_Dudehitfalldown, false);
                                }
                                else
                                {
                                    PlayAnimation(m_Dudecrouchhit00, false);
                                }
                            }
                return true;
            }

            return false;
        }

        //
        //
        private static int m_OptionIndexCounter = 0;
        /// <summary>
        /// The static counter hands non-pilot soldiers options 0, 1, 2, 3 and then wraps. Options 0
        /// and 1 use model 0, and 2 and 3 use model 1. Example: the fifth non-pilot soldier gets
        /// option 0 again. Pilots always get option 4 and model 2, which is the helmet-and-vest
        /// look in Draw.
        /// </summary>
        public void Initialize(int bgClass, bool isPilot)
        {

            m_Class = bgClass;

            if (isPilot == false)
            {
                m_OptionIndex = m_OptionIndexCounter;
                m_OptionIndexCounter++;
                if (m_OptionIndexCounter > 3) { m_OptionIndexCounter = 0; }

                if (m_OptionIndex > 1)
                {
                    m_ModelIndex = 1;
                }
                else
                {
                    m_ModelIndex = 0;
                }
            }
            else
            {
                m_OptionIndex = 4;
                m_ModelIndex = 2;
            }


            m_NumAnimations = 1;
            m_AnimationBlendTime = 0.0f;
            m_AnimationBlendTimeScale = 1.0f;
            m_Health = 100;
            m_Timer = 0.0f;
            m_Speed = 4.0f;

            // The first Initialize loads every shared model and texture. Later instances reuse
            // them through the static fields.
            if (modelInit == false)
            {
                m_BadGuyModel = new Model[3];
                m_BadGuyModel[0] = Program.GetGame().Content.Load<Model>("models\\BadGuy\\dudeModel");
                m_BadGuyModel[1] = Program.GetGame().Content.Load<Model>("models\\BadGuy\\dudeModel01");
                m_BadGuyModel[2] = Program.GetGame().Content.Load<Model>("models\\BadGuy\\dudeModel02");

                m_BadGuyTexture = new Texture2D[5];
                m_BadGuyNormalMap = new Texture2D[5];
                m_BadGuyTexture[0] = Program.GetGame().Content.Load<Texture2D>("textures\\bgtex00");
                m_BadGuyNormalMap[0] = Program.GetGame().Content.Load<Texture2D>("textures\\bgtex00");
                m_BadGuyTexture[1] = Program.GetGame().Content.Load<Texture2D>("textures\\bgtex01");
                m_BadGuyNormalMap[1] = Program.GetGame().Content.Load<Texture2D>("textures\\bgtex01");
                m_BadGuyTexture[2] = Program.GetGame().Content.Load<Texture2D>("textures\\bgtex02");
                m_BadGuyNormalMap[2] = Program.GetGame().Content.Load<Texture2D>("textures\\bgtex02");
                m_BadGuyTexture[3] = Program.GetGame().Content.Load<Texture2D>("textures\\bgtex03");
                m_BadGuyNormalMap[3] = Program.GetGame().Content.Load<Texture2D>("textures\\bgtex03");
                m_BadGuyTexture[4] = Program.GetGame().Content.Load<Texture2D>("textures\\bgtex04");
                m_BadGuyNormalMap[4] = Program.GetGame().Content.Load<Texture2D>("textures\\bgtex04");

                m_PhysicsModel = Program.GetGame().Content.Load<Model>("models\\BadGuy\\physicsmodel");
                
                // counter walks the physics meshes in model order. Each mesh's name is looked up
                // in m_PhysicsBoneMap to find the skeleton bone it follows, so m_PhysicsBones[i]
                // pairs with m_PhysicsMesh[i]. The vertex and index data are copied out once, with
                // each mesh's absolute bind transform.
                int counter = 0;
                m_NumPhysicsMesh = m_PhysicsModel.Meshes.Count;
                m_PhysicsMesh = new PhysicsMesh[m_NumPhysicsMesh];

                Matrix[] transforms = new Matrix[m_PhysicsModel.Bones.Count];
                m_PhysicsModel.CopyAbsoluteBoneTransformsTo(transforms);
                foreach (ModelMesh mesh in m_PhysicsModel.Meshes)
                {
                    //
                    //Always mapped check first
                    for (int i = 0; i < 18; i++)
                    {
                        if (mesh.Name.Equals(m_PhysicsBoneMap[i].Name))
                        {
                            m_PhysicsBones[counter] = m_PhysicsBoneMap[i].Bone;
                            break;
                        }
                    }

                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        //
                        //Clone effects
                        meshPart.Effect = Game1.GetEffect();

                        m_PhysicsMesh[counter].primitiveCount = meshPart.PrimitiveCount;
                        m_PhysicsMesh[counter].numVertices = meshPart.NumVertices;
                    }

                    m_PhysicsMesh[counter].vertBuff = new VertexFormat[m_PhysicsMesh[counter].numVertices];
                    m_PhysicsMesh[counter].indexBuff = new short[m_PhysicsMesh[counter].primitiveCount * 3];

                    mesh.VertexBuffer.GetData<VertexFormat>(m_PhysicsMesh[counter].vertBuff);
                    mesh.IndexBuffer.GetData<short>(m_PhysicsMesh[counter].indexBuff);
                    m_PhysicsMesh[counter].transform = transforms[mesh.ParentBone.Index];

                    counter++;
                }
                for (int j = 0; j < 3; j++)
                {
                    foreach (ModelMesh mesh in m_BadGuyModel[j].Meshes)
                    {
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            //
                            //Clone effects
                            meshPart.Effect = Game1.GetEffect();
                        }
                    }
                }
                m_Hat = Program.GetGame().Content.Load<Model>("models\\BadGuy\\hat00");
                // The hat offset is baked on top of physics mesh 13's bind transform. Draw then
                // attaches it to that mesh's bone.
                m_HatTrans = Matrix.CreateTranslation(0.5f, -0.5f, 1.5f) * m_PhysicsMesh[13].transform;
                foreach (ModelMesh mesh in m_Hat.Meshes)
                {
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        //
                        //Clone effects
                        meshPart.Effect = Game1.GetEffect();
                    }
                }

                m_Helmet = Program.GetGame().Content.Load<Model>("models\\BadGuy\\helmet00");
                m_HelmetTex = Program.GetGame().Content.Load<Texture2D>("textures\\helmet00");
                m_HelmetTrans = new Matrix[m_Helmet.Bones.Count];
                m_Helmet.CopyAbsoluteBoneTransformsTo(m_HelmetTrans);
                foreach (ModelMesh mesh in m_Helmet.Meshes)
                {
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        //
                        //Clone effects
                        meshPart.Effect = Game1.GetEffect();
                    }
                }

                m_Vest = Program.GetGame().Content.Load<Model>("models\\BadGuy\\vest00");
                m_VestTrans = new Matrix[m_Vest.Bones.Count];
                m_Vest.CopyAbsoluteBoneTransformsTo(m_VestTrans);
                foreach (ModelMesh mesh in m_Vest.Meshes)
                {
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        //
                        //Clone effects
                        meshPart.Effect = Game1.GetEffect();
                    }
                }
            }

            modelInit = true;


            // This sets the weapon from the class, as listed with the class constants. The
            // magazine size read next depends on that weapon.
            if (m_Class == CLASS_m60)
            {
                m_Weapon.Initialize(weapon.TYPE_M60);
            }
            else
                if (m_Class == CLASS_PATROL)
                {
                    m_Weapon.Initialize(m_WeaponType);
                }
                else
                    if (m_Class == CLASS_SNIPER)
                    {
                        m_Weapon.Initialize(weapon.TYPE_SIG556);
                    }
                    else
                        if (m_Class == CLASS_RPG)
                        {
                            m_Weapon.Initialize(weapon.TYPE_RPG);
                        }
                        else
                            if (m_Class == CLASS_PILOT)
                            {
                                m_Weapon.Initialize(weapon.TYPE_M4);
                            }



            m_BulletCount = m_Weapon.MagSize;

            // One 60-bone array per data queue slot, so each slot keeps its own pose while another
            // slot is being updated. Update fills 58 of the bones.
            for (int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
            {
                m_BadGuyTransform[i] = new Matrix[60];
                for (int j = 0; j < 60; j++)
                {
                    m_BadGuyTransform[i][j] = Matrix.Identity;
                }
            }

            for (int i = 0; i < 3; i++)
            {
                m_TransformBlend[i] = new Matrix[60];
                m_WorldTransformBlend[i] = new Matrix[60];
                for (int j = 0; j < 60; j++)
                {
                    m_TransformBlend[i][j] = Matrix.Identity;
                    m_WorldTransformBlend[i][j] = Matrix.Identity;
                }
            }


            //
            //Load anims
            if (clipInit == false)
            {
                for (int i = 0; i < NUM_ANIMATIONS; i++)
                {
                    animName = "models\\BadGuy\\" + m_Anims[i].name;
                    tmpModel = Program.GetGame().Content.Load<Model>(animName);
                    //
                    //Dirty code, all anims have a rest clip to that is why we force the code to load Take001 clip
                    skinningData = tmpModel.Tag as SkinningData;
                    m_Anims[i].clip = skinningData.AnimationClips["Take 001"];
                }
                clipInit = true;
            }
            //
            //Create Animation players
            skinningData = m_BadGuyModel[ m_ModelIndex ].Tag as SkinningData;
            m_AnimationPlayer[ 0 ] = new AnimationPlayer(skinningData);
            skinningData = m_BadGuyModel[ m_ModelIndex ].Tag as SkinningData;
            m_AnimationPlayer[ 1 ] = new AnimationPlayer(skinningData);
            m_AnimationPlayer[0].StartClip(m_Anims[0].clip);
            
            
            //
            //Sound engine
            AudioCategory cat;
            // Audio is wired to Game1's ambient engine once. The Default category volume is set to
            // 2.0 for all cues played through it.
            if (m_SoundInit == false)
            {
                m_SoundInit = true;
                m_SoundEngine = Game1.m_AmbientEngine;
                m_SoundBank = Game1.m_AmbientSoundBank;
                m_WaveBank = Game1.m_AmbientWaveBank;
                cat = m_SoundEngine.GetCategory("Default");
                cat.SetVolume(2.0f);
            }

            // The soldier starts facing its destination, with no turn pending.
            m_BadGuyHead = m_BadGuyDes - m_BadGuyPos;
            m_BadGuyHead.Normalize();
            m_BadGuyNextHead = m_BadGuyHead;
        }

        //
        //
        public void Reset()
        {
            m_IsFPSCall = false;

            m_DeadTimer = 0.0f;
            m_Timer = 0.0f;
            m_AtDestinationTimer = 0.0f;
            m_PatrolTimer = 0.0f;
            m_SearchTimer = 0.0f;
            m_UpdateTimer = 0.0f;
            m_HaveSightTimer = 0.0f;
            m_CombatTimer = 0.0f;
            m_RoutePauseTimer = 0.0f;
            m_PullTriggerTimer = 0.0f;
            m_FireWeaponTimer = 0.0f;
            m_WeaponFired = 0;

            //badguy stuff
            m_BadGuyFired = false;
            m_InCombat = false;
            m_HaveSight = false;
            m_HadSight = false;
            m_Running = false;
            m_JustShot = false;
            m_HeadShot = false;
            m_DeathAnimDone = false;
            m_IntersectingProp = false;
            m_StrafeToSide = 0.0f;
            m_DstSqrToU = 100000000.0f;
            m_State = STATE_PATROL;
            m_RouteState = RS_AT_DEST;
            m_Armed = true;
            
            //Heading stuff
            m_ReloadTimer = 0.0f;
            m_HeadingOffset = Vector3.Zero;
            m_RightAngleToU = Vector3.UnitX;

            m_CurrentAnim = 0;
            m_PreviusAnim = 0;
            m_NumAnimations = 1;
            m_AnimationBlendTime = 0.0f;
            m_AnimationBlendTimeScale = 1.0f;
            m_Health = 100;
            m_Timer = 0.0f;
            m_Speed = 4.0f;

            m_BulletCount = m_Weapon.MagSize;

            m_GrenadeHit = false;

            m_BadGuyHead = m_BadGuyDes - m_BadGuyPos;
            m_BadGuyHead.Normalize();
            m_BadGuyNextHead = m_BadGuyHead;

            m_AnimationPlayer[ 0 ].StartClip(m_Anims[0].clip);
            m_Weapon.m_BlinkTimer = 0.0f;
            if (m_Class == CLASS_PILOT)
            {
                PlayAnimation(m_Dudecrouchfire, false);
            }
        }

        //
        //
        public void Draw(int renderPass, int rqIndex)
        {
            if( m_BadGuyRender[rqIndex] == false)
            {
                return;
            }
            if (m_DeadTimer < 360.0f)
            {

                Game1.EffectParametersStruct eps = Game1.GetEffectParams();
                Game1.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;

                //
                //BadGuy
                if (renderPass == RENDER_PASS_NORMAL)
                {
                    // (50×50)×(50×50) is 6250000, the square of 2500. Soldiers closer than 2500
                    // units use the full technique in the normal pass and cast shadows. Farther
                    // ones use the LOD technique and are left out of the shadow pass.
                    if (m_DstSqrToU < ( 50.0f*50.0f ) * ( 50.0f * 50.0f) )
                    {
                        Game1.GetEffect().CurrentTechnique = eps.m_T_Badguy;
                    }
                    else
                    {
                        Game1.GetEffect().CurrentTechnique = eps.m_T_BadguyLOD;
                    }
                }
                else
                    if (renderPass == RENDER_PASS_SHADOW)
                    {
                        if (m_DstSqrToU < (50.0f * 50.0f) * (50.0f * 50.0f))
                        {
                            Game1.GetEffect().CurrentTechnique = eps.m_T_BadguyShadow;
                        }
                        else
                        {
                            return;
                        }
                    }

                // The same per-slot bone palette skins every mesh of the body, with the colour and
                // normal map chosen by the option index.
                eps.m_matBones.SetValue(m_BadGuyTransform[rqIndex]);
                foreach (ModelMesh mesh in m_BadGuyModel[m_ModelIndex].Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        if (effect != null)
                        {
                            eps.m_ColorMap1.SetValue(m_BadGuyTexture[m_OptionIndex]);
                            eps.m_ColorMap2.SetValue(m_BadGuyNormalMap[m_OptionIndex]);
                            Game1.GetEffect().CommitChanges();
                        }
                    }
                    mesh.Draw();
                }

                //
                //Helmet
                if (m_OptionIndex == 4)
                {
                    // Props are drawn with face culling off. The first five vest meshes each
                    // follow the bone listed at the same position in m_VestTransMap. The helmet
                    // follows physics mesh 13's bone.
                    if (renderPass == RENDER_PASS_NORMAL)
                    {
                        Game1.GetEffect().CurrentTechnique = eps.m_T_Prop;
                    }
                    else
                        if (renderPass == RENDER_PASS_SHADOW)
                        {
                            Game1.GetEffect().CurrentTechnique = eps.m_T_PropShadow;
                        }
                    Game1.GetDevice().RenderState.CullMode = CullMode.None;
                    //Vest
                    for (int i = 0; i < 5; i++)
                    {
                        ModelMesh mesh = m_Vest.Meshes[i];
                        foreach (Effect effect in mesh.Effects)
                        {
                            if (effect != null)
                            {
                                Matrix transform = m_VestTrans[mesh.ParentBone.Index] * m_BadGuyTransform[rqIndex][m_VestTransMap[i]];
                                eps.m_matWorld.SetValue(transform);
                                transform.Translation = Vector3.Zero;
                                eps.m_matRotation.SetValue(transform);
                                eps.m_ColorMap1.SetValue(m_BadGuyTexture[m_OptionIndex]);
                                eps.m_ColorMap2.SetValue(m_BadGuyNormalMap[m_OptionIndex]);
                                Game1.GetEffect().CommitChanges();
                            }
                        }
                        mesh.Draw();
                    }
                    //helmet
                    foreach (ModelMesh mesh in m_Helmet.Meshes)
                    {
                        foreach (Effect effect in mesh.Effects)
                        {
                            if (effect != null)
                            {
                                Matrix transform = m_HelmetTrans[mesh.ParentBone.Index] * m_BadGuyTransform[rqIndex][m_PhysicsBones[13]];
                                eps.m_matWorld.SetValue(transform);
                                transform.Translation = Vector3.Zero;
                                eps.m_matRotation.SetValue(transform);
                                eps.m_ColorMap1.SetValue(m_HelmetTex);
                                eps.m_ColorMap2.SetValue(m_HelmetTex);
                                Game1.GetEffect().CommitChanges();
                            }
                        }
                        mesh.Draw();
                    }
                }
                else if (m_OptionIndex == 0)
                {
                    //
                    //Hat
                    if (renderPass == RENDER_PASS_NORMAL)
                    {
                        Game1.GetEffect().CurrentTechnique = eps.m_T_Prop;
                    }
                    else
                        if (renderPass == RENDER_PASS_SHADOW)
                        {
                            Game1.GetEffect().CurrentTechnique = eps.m_T_PropShadow;
                        }
                    Game1.GetDevice().RenderState.CullMode = CullMode.None;
                    foreach (ModelMesh mesh in m_Hat.Meshes)
                    {
                        foreach (Effect effect in mesh.Effects)
                        {
                            if (effect != null)
                            {
                                Matrix transform = m_HatTrans * m_BadGuyTransform[rqIndex][m_PhysicsBones[13]];
                                eps.m_matWorld.SetValue(transform);
                                transform.Translation = Vector3.Zero;
                                eps.m_matRotation.SetValue(transform);
                                eps.m_ColorMap1.SetValue(m_BadGuyTexture[m_OptionIndex]);
                                eps.m_ColorMap2.SetValue(m_BadGuyNormalMap[m_OptionIndex]);
                                Game1.GetEffect().CommitChanges();
                            }
                        }
                        mesh.Draw();
                    }
                }
            }

            //
            //Gun
            if (m_Armed)
            {
                // After death, the gun's blink timer cycles through 0 to 3 as m_DeadTimer grows.
                if (m_DeadTimer > 0.0f)
                {
                    m_Weapon.m_BlinkTimer = m_DeadTimer % 3.0f;
                }
                m_Weapon.Transform = m_WeaponTransform[rqIndex];
                m_Weapon.Draw(renderPass, rqIndex);
            }

        }

        //
        //
        public void CancelRoute(ref Vector3 newPos, int newState)
        {
            if (newState != RS_NULL)
            {
                m_RouteState = newState;
            }
            m_BadGuyPos = newPos;
            m_BadGuyDes = m_BadGuyPos + m_BadGuyHead;
            m_CombatTimer = 0.0f;
            m_AtDestinationTimer = (float)m_Random.NextDouble() * 4.0f + 2.0f;
        }

        //
        //
        public bool Intersect(ref Vector3 pos, ref Vector3 dir)
        {
            int tmpQueue = Game1.m_DataQueueUpdate;
            for (int i = 0; i < m_NumPhysicsMesh; i++)
            {
                int numIndex = m_PhysicsMesh[i].primitiveCount * 3;
                Matrix specialHackFinalXForm = m_PhysicsMesh[i].transform * m_BadGuyTransform[tmpQueue][m_PhysicsBones[i]];

                for (int j = 0; j < numIndex; j += 3)
                {
                    int i0 = m_PhysicsMesh[i].indexBuff[j];
                    int i1 = m_PhysicsMesh[i].indexBuff[j + 1];
                    int i2 = m_PhysicsMesh[i].indexBuff[j + 2];

                    Vector3 p0 = m_PhysicsMesh[i].vertBuff[i0].pos;
                    Vector3 p1 = m_PhysicsMesh[i].vertBuff[i1].pos;
                    Vector3 p2 = m_PhysicsMesh[i].vertBuff[i2].pos;

                    Vector3.Transform(ref p0, ref specialHackFinalXForm, out p0);
                    Vector3.Transform(ref p1, ref specialHackFinalXForm, out p1);
                    Vector3.Transform(ref p2, ref specialHackFinalXForm, out p2);

                    //Do the intersect
                    float dist = 0.0f;
                    if (math.math.IntersectRayTriangle(ref pos, ref dir, ref p0, ref p1, ref p2, ref dist))
                    {
                        // Mesh 13 is the same physics mesh that the hat and helmet follow.
                        if (i == 13)
                        {
                            m_HeadShot = true;
                        }
                        m_JustShot = true;
                        return true;
                    }
                }
            }
            return false;
        }

        //
        //
        public void Kill()
        {
            int rnd = m_Random.Next( 0, 100 );
            int anim = m_Dudehitdie04;
            if (m_Class != badguy.CLASS_PILOT)
            {
                if (m_IsFPSCall && Game1.m_KillTutorial == Game1.TUTORIAL_READY)
                {
                    Game1.m_KillTutorial = Game1.TUTORIAL_DRAW;
                }
            }

            m_TimeSinceLastDeath = 0.0f;
            if (m_Class == CLASS_m60)
            {
                anim = m_Dudecrouchdeath0;
            }
            else
                if ((m_Anims[m_CurrentAnim].flags & AF_CROUCH) > 0)
                {
                    if (rnd > 50)
                    {
                        anim = m_Dudecrouchdeath0;
                    }
                    else
                    {
                        anim = m_Dudecrouchdeath1;
                    }
                }
                else
                    if( rnd > 50)
                    {
                        anim = m_Dudedead01;
                    }

            // Every death clip carries AF_DEATH, so Update freezes the pose when it ends instead
            // of returning to m_PreviusAnim.
            PlayAnimation( anim, true);
            
            //Make sure it is not just overwritten
            m_PreviusAnim = 128;
        }

        //
        //
        private static String animName = null;
        private static Model tmpModel = null;
        private static SkinningData skinningData = null;

        private static Model[] m_BadGuyModel;
        private static Texture2D[] m_BadGuyTexture;
        private static Texture2D[] m_BadGuyNormalMap;
        private static Model m_Hat;
        private static Model m_Helmet;
        private static Texture2D m_HelmetTex;
        private static Matrix[] m_HelmetTrans;
        private static Model m_Vest;
        private static Matrix[] m_VestTrans;

        /// <summary>
        /// A single generator with a fixed seed is shared by all soldiers, so the same sequence of
        /// calls gives the same rolls every run.
        /// </summary>
        private static Random m_Random = new Random( 33 );
        /// <summary>
        /// Shared by all instances: the pilot can be saved once per run of the program, and the
        /// last-death timer is zeroed by every Kill.
        /// </summary>
        public static bool m_PilotSaved = false;
        public static float m_TimeSinceLastDeath = 0.0f;
        public static bool m_IsFPSCall = false;

        private static bool m_SoundInit = false;
        public static float m_SoftTarget = 0.0f;
        public static Vector3 m_SoftTargetVec = Vector3.Zero;
        public static Vector3 m_SoftTargetVecTo = Vector3.Zero;
        public static Vector3 m_SoftTargetPos = Vector3.Zero;

        /// <summary>
        /// The destination starts one unit along X from the origin, so the first heading in
        /// Initialize normalizes a non-zero vector.
        /// </summary>
        private Vector3 m_BadGuyPos = new Vector3(0.0f,0.0f,0.0f);
        private Vector3 m_BadGuyDes = new Vector3(1.0f, 0.0f, 0.0f);
        private Vector3 m_BadGuyHead = new Vector3(1.0f, 0.0f, 0.0f);
        private Vector3 m_BadGuyNextHead = new Vector3(1.0f, 0.0f, 0.0f);
        private Vector3 m_HeadingOffset = new Vector3(0.0f, 0.0f, 0.0f);
        private Vector3 m_RightAngleToU = new Vector3(1.0f, 0.0f, 0.0f);
        public Vector3 m_GrenadeDir = Vector3.Zero;

        /// <summary>
        /// Index 0 plays the current clip and index 1 fades in the next one. The two are swapped
        /// when a fade ends.
        /// </summary>
        private AnimationPlayer[] m_AnimationPlayer = new AnimationPlayer[2];
        private weapon m_Weapon = new weapon();
        public bool m_TargetYou = true;
        public Vector3 m_TargetPos = new Vector3(0.0f, 0.0f, 0.0f);
        private Vector3 m_BadGuyOffset = new Vector3(0.0f, 0.0f, 0.0f);
        private Vector3 m_LookStep = new Vector3(0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Filled by Tree.GetTreeGrid for each patrol update. Being static, its contents are valid
        /// only until the next soldier's update.
        /// </summary>
        private static Vector3[] m_TreePositions = new Vector3[128];   

        /// <summary>
        /// All three arrays are indexed by data queue slot. Update writes them and Draw reads them
        /// for the same slot.
        /// </summary>
        private bool[] m_BadGuyRender = new bool[Game1.MAX_DATA_QUEUE];
        private Matrix[][] m_BadGuyTransform = new Matrix[Game1.MAX_DATA_QUEUE][];
        private Matrix[] m_WeaponTransform = new Matrix[Game1.MAX_DATA_QUEUE];
        /// <summary>
        /// tmpFlashPos is the muzzle offset in gun space, used for the flash and the rocket launch
        /// point. tmpTranslation places the gun relative to its hand bone.
        /// </summary>
        private Vector3 tmpFlashPos = new Vector3(0.0f, 12.0f, -70.0f);
        private Vector3 tmpTranslation = new Vector3(3.75f, 1.0f, 0.75f);
        
        /// <summary>
        /// m_PhysicsBones[i] is the skeleton bone that physics mesh i follows, filled by Initialize
        /// from the name map.
        /// </summary>
        private static int[] m_PhysicsBones = new int[18];
        /// <summary>
        /// Three slots are allocated, but Update reads and writes only the first two, one per
        /// animation player.
        /// </summary>
        private static Matrix[][] m_TransformBlend = new Matrix[3][];
        private static Matrix[][] m_WorldTransformBlend = new Matrix[3][];
        private static Matrix m_HatTrans = Matrix.Identity;
        /// <summary>
        /// Bone index for each of the first five vest meshes, in mesh order. The fourth and fifth
        /// meshes share bone 6.
        /// </summary>
        private static int[] m_VestTransMap = new int[5]
        {
            2,4,6,6,5
        };

        /// <summary>
        /// Pairs a physics mesh name with the skeleton bone it should follow. Initialize compares
        /// each mesh name against all 18 entries, and the first exact match wins.
        /// </summary>
        private struct PhysicsMap
        {
            private string name;
            private int bone;
            public PhysicsMap(string str, int b)
            {
                name = String.Copy(str);
                bone = b;
            }
            public string Name { get { return name; } }
            public int Bone { get { return bone; } }
        }        

        /// <summary>
        /// The bone numbers are indices into the skinned skeleton's bone palette, so they must
        /// agree with the models' skeletons and the 60-entry transform arrays.
        /// </summary>
        private static PhysicsMap[] m_PhysicsBoneMap = new PhysicsMap[]
        {
            new PhysicsMap( "head", 7 ),
            new PhysicsMap( "pelvis", 2 ),
            new PhysicsMap( "spine", 3 ),
            new PhysicsMap( "spine1", 4 ),
            new PhysicsMap( "spine2", 5 ),
            new PhysicsMap( "neck", 6 ),
            new PhysicsMap( "larm", 13 ),
            new PhysicsMap( "lfarm", 14 ),
            new PhysicsMap( "lhand", 15 ),
            new PhysicsMap( "rarm", 32 ),
            new PhysicsMap( "rfarm", 33 ),
            new PhysicsMap( "rhand", 34 ),
            new PhysicsMap( "lthigh", 50 ),
            new PhysicsMap( "lknee", 51 ),
            new PhysicsMap( "lfoot", 52 ),
            new PhysicsMap( "rthigh", 54 ),
            new PhysicsMap( "rknee", 55 ),
            new PhysicsMap( "rfoot", 56 )
        };
        /// <summary>
        /// CPU-side copy of one physics mesh. Its vertices are transformed on each Intersect call,
        /// and primitiveCount × 3 gives the number of indices read.
        /// </summary>
        private struct PhysicsMesh
        {
            public int numVertices;
            public int primitiveCount;
            public Int16[] indexBuff;
            public VertexFormat[] vertBuff;
            public Matrix transform;
        }
        
        /// <summary>
        /// A single listener and emitter are reused for every soldier's gunfire. Update overwrites
        /// them just before each cue's Apply3D.
        /// </summary>
        private static AudioListener al = new AudioListener();
        private static AudioEmitter ae = new AudioEmitter();
        /// <summary>
        /// These gate the one-time loading of the shared models and animation clips in Initialize.
        /// </summary>
        private static bool modelInit = false;
        private static bool clipInit = false;
        private static int m_AnimPlayerIndex = 0;
    }
}
