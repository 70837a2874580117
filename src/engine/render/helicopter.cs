/*
 * Moves a helicopter along fixed waypoint routes and steps it through a scripted sequence: arrival
 * on Route0, the player stepping off, a shoot-down and crash on Route1, a pickup on Route2, and
 * the flight out on Route3. Update runs once per frame for a data-queue slot. It advances the
 * route or phase state in static and instance fields, rebuilds that slot's body and rotor
 * matrices, and sets the positional engine sound and its volume. Draw later reads the same slot's
 * matrices, so Update must fill a slot before Draw uses it. The static ray and sphere tests share
 * the m_Render and m_DrawCrash flags, and only hit the crashed wreck. Initialize must run before
 * Reset or Update, because it loads the model and the first engine cue.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using fenvoTo.engine.input;
using fenvoTo.engine.physics;

namespace fenvoTo.engine.render
{
    public class helicopter
    {
    #region RenderPassDefines
        /// <summary>
        /// Draw compares its pass argument against these values. The normal and shadow passes pick
        /// an effect technique, and any other value keeps whichever technique is already current.
        /// </summary>
        public const int RENDER_PASS_NORMAL = 0x1;
        public const int RENDER_PASS_SHADOW = 0x2;
        public const int RENDER_PASS_REFLECT = 0x3;
    #endregion //RenderPassDefines

    #region MemberVariables
        public const float FIRE_RATE_12PER_SEC = 0.0825f;

        public static int m_TargetIndex = 0xb;

        /// <summary>
        /// These phase flags are static, so every instance shares them, and the static collision
        /// tests can read m_Render and m_DrawCrash without an instance. Reset puts them back to
        /// these starting values.
        /// </summary>
        public static bool m_InFlight = true;
        public static bool m_Extraction = false;
        public static bool m_End = false;
        public static bool m_Done = false;
        public static int m_HeliFlyInIndex = 20;

        public static float m_HeliYaw = 0;
        public static float m_HeliPitch = 0;
        public static float m_HeliRoll = 0;

        public static bool m_ShootDown = false;
        public static bool m_DrawCrash = false;

        public static bool m_Render = false;


        static private Vector3 m_M60_0_Offset = Vector3.Zero;
        static private Vector3 m_M60_1_Offset = Vector3.Zero;
        /// <summary>
        /// Gun offsets in the helicopter's local space. Update turns them into world-space offsets
        /// each frame using the rotated and scaled body matrix.
        /// </summary>
        static private Vector3 m_M60_0_OffsetVector;
        static private Vector3 m_M60_1_OffsetVector;


        public bool m_AttachedToHuey = true;

        /// <summary>
        /// Direction vectors describing the helicopter's current frame. Route following moves the
        /// helicopter opposite to m_HeliDir, and m_HeliDirLast keeps the previous frame's direction
        /// so the roll can be computed.
        /// </summary>
        public Vector3 m_HeliDir = new Vector3(1,0,0);
        public Vector3 m_HeliDirLast = new Vector3(1,0,0);
        public Vector3 m_HeliRight = new Vector3(0,0,1);
        public Vector3 m_HeliUp = new Vector3(0,1,0);
        public Vector3 m_HeliPos = new Vector3(0,0,0);
        public Vector3 m_HeliOffset = new Vector3(50,100,0);

        /// <summary>
        /// The reference axis for the yaw written while the camera follows: yaw is measured from
        /// this +Z axis to the flattened heading.
        /// </summary>
        private static Vector3 m_HeliUTargetYaw = new Vector3(0, 0, 1);
        public float m_Heli2ExplodeTimer = 3.0f;

        public Vector3 m_HeliPosShootDown = new Vector3(0, 0, 0);


        private Vector3 m_LookStep = new Vector3(0, 0, 0);

        public bool SkipIntro
        {
            get { return m_SkipIntro; }
            set { m_SkipIntro = value; }
        }

        public bool IsFPS
        {
            get { return m_FPS; }
            set { m_FPS = value; }
        }

        public bool WeaponFired
        {
            get { return m_HeliFired; }
            set { m_HeliFired = value; }
        }

        public Matrix Transform
        {
            get { return m_Transform; }
            set { m_Transform = value; }
        }

        Model m_HeliModel;
        Texture2D m_HeliTexture;
        Texture2D m_HeliNormalMap;

        /// <summary>
        /// Holds one body matrix per data-queue slot, so Update can write one slot while Draw reads
        /// a different one.
        /// </summary>
        Matrix[] m_HeliTransform = new Matrix[Game1.MAX_DATA_QUEUE];

        /// <summary>
        /// The crashed-wreck prop is static because the static IntersectRay and IntersectSphere
        /// test against it.
        /// </summary>
        static prop m_HeliModelCrash;

    #region Rotors
        public static float m_TRotor = 0.0f;
        public static float m_BRotor = 0.0f;
        public static Vector3 m_BRotorTrans = Vector3.Zero;
        /// <summary>
        /// Per-slot rotor matrices, rebuilt on every Update from the static rotor angles above.
        /// </summary>
        Matrix[] m_HeliTRotor = new Matrix[Game1.MAX_DATA_QUEUE];
        Matrix[] m_HeliBRotor = new Matrix[Game1.MAX_DATA_QUEUE];
    #endregion //Rotors

        #region NewM60
        /// <summary>
        /// Absolute bone transforms of the helicopter model, copied once in Initialize. Bone 1 is
        /// the pivot for the back rotor and bone 2 for the top rotor.
        /// </summary>
        public static Matrix[] m_HeliTransforms;
        prop m_DualM60;
	    #endregion //NewM60

        public bool m_SkipIntro = false;
        /// <summary>
        /// The index counts down toward 0 as waypoints are reached, so a route is flown from its
        /// last entry to its first.
        /// </summary>
        public static int m_RouteIndex = 13;
        public static int m_RouteNumIndex = 13;
        public static int m_CurrentRouteNumIndex = 13;
        public bool m_FPS = false;
        public bool m_HeliFired = false;
        private Matrix m_Transform;
        private float m_HeliStepOffTimer = 0.0f;

        private float m_HeliPitchItr = 0.0f;

        private float m_HeliRunYaw = 0.0f;
        private float m_HeliRunPitch = 0.0f;
        private float m_HeliWalkPitch = 0.0f;

        public bool m_HeliCrashed = false;
        public float m_HeliShootDownFall = 0.00015f;
        public float m_HeliYawShootDown = 0.0f;
        private int m_fpsSingleSoundIndex = 0;

        static Random m_Random = new Random(7);

        static private bool m_SoundInit = false;

        #region Waypoints
        /// <summary>
        /// The arrival route. It starts at index 13, its last entry, and the walk-off sequence
        /// starts once the index falls below 0.
        /// </summary>
        public static Vector3[] m_Route0 =
        {
            new Vector3 (13083,220,49500),

            new Vector3 (15000,1100,50000),
            new Vector3 (16950,2110,50500),
            new Vector3 (20300,2320,50800),
            new Vector3 (22380,2050,49300),
            new Vector3 (23700,1980,45000),

            new Vector3 (23500,2350,42380),
            new Vector3 (23260,2540,40440),
            new Vector3 (23680,2500,37130),
            new Vector3 (25290,2250,34300),
            new Vector3 (26515,2250,33500),
            new Vector3 (28260,2500,32500),

            new Vector3 (46000,2250,16930),
            new Vector3 (47000,2000,16930)

        };

        public static Vector3[] m_Route1 =
        {
            new Vector3 (21700,0,-18109),
            new Vector3 (19400,3000,26900),
            new Vector3 (14000,2000,45700)
        };

        public static Vector3[] m_Route2 =
        {
            new Vector3(43441,650,6760),
            new Vector3(39260,2220,5670),
            new Vector3(14000,2000,-40000),
            new Vector3(10000,2000,-50000)
        };

        public static Vector3[] m_Route3 =
        {
            new Vector3(10380,2380,43920),
            new Vector3(23380,4380,43920), 
            new Vector3(31540,2600,51100),

            new Vector3(37000,1900,52000),
            new Vector3(45000,2700,47600),

            new Vector3(54500,3000,24000),
            new Vector3(46900,3200,11700),

            new Vector3(43600,2100,7380)
        }; 
        #endregion //Waypoints

        /// <summary>
        /// Identifies the current phase. Update compares it by reference against the four route
        /// arrays to choose which branch runs.
        /// </summary>
        public static Vector3[] m_CurrentRoute;

        #region Sound
        static AudioEngine m_HeliEngine;
        static SoundBank m_SoundBank;
        static WaveBank m_WaveBank;
        static Cue m_HueyCue;
        static Cue m_HueyCrashCue;
        static Cue m_GoingDown;
        static Cue m_RaysDead;
        static Cue m_PilotSaved;
        AudioCategory m_HueyCategory;
        #endregion //Sound
        #endregion //MemberVariables

        /// <summary>
        /// Counters for the crash fire and the falling smoke, which spread particle spawns over
        /// several frames.
        /// </summary>
        private static int flameCnt = 0;
        private static Vector3 crashFire0 = new Vector3(16338,150,36918);
        private static Vector3 crashFire1 = new Vector3(16795,300,36871);

        private static int heliSmokeInt = 0;

        /// <summary>
        /// Loads the body, texture and wreck. The audio objects are taken from Game1's ambient
        /// engine only the first time any instance initializes. The method then copies the bone
        /// transforms, gives every mesh part the shared game effect, and places the helicopter at
        /// the start of Route0.
        /// </summary>
        public void Initialize()
        {
            
            m_HeliModel = Program.GetGame().Content.Load<Model>("models\\Vehicles\\huey");
            m_HeliTexture = Program.GetGame().Content.Load<Texture2D>("textures\\huey");
            // As for the wreck and the soldiers, the normal map slot takes the same texture.
            m_HeliNormalMap = Program.GetGame().Content.Load<Texture2D>("textures\\huey");
            m_HeliModelCrash = new prop();
            m_HeliModelCrash.Initialize("models\\Vehicles\\hueycrash", "textures\\hueycrash", "textures\\hueycrash");
            // m_SoundInit is static, so only the first instance to initialize fetches the cue and
            // category.
            if(m_SoundInit == false)
            {
                m_HeliEngine = Game1.m_AmbientEngine;
                m_SoundBank = Game1.m_AmbientSoundBank;
                m_WaveBank = Game1.m_AmbientWaveBank;
                m_HueyCue = m_SoundBank.GetCue("heli00");
                m_HueyCategory = m_HeliEngine.GetCategory("huey");
            }
            m_SoundInit = true;

            m_HeliTransforms = new Matrix[m_HeliModel.Bones.Count];
            m_HeliModel.CopyAbsoluteBoneTransformsTo(m_HeliTransforms);
            // Keeps only the translation of bone 1. Update uses it to move the spinning back rotor
            // back to its pivot.
            m_BRotorTrans = m_HeliModel.Bones[1].Transform.Translation;
            foreach (ModelMesh mesh in m_HeliModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = Game1.GetEffect();
                }
            }
            for (int x = 0; x < Game1.MAX_DATA_QUEUE; x++)
            {
                m_HeliTransform[x] = Matrix.Identity;
            }
            // Adds one unit along X so the position never equals the waypoint exactly. Otherwise
            // the first pos-minus-waypoint vector would be zero, and normalizing it in Update
            // would give NaN.
            m_HeliPos = m_Route0[m_RouteIndex]+Vector3.UnitX;
            m_HeliDir = Vector3.UnitX;
            m_CurrentRoute = m_Route0;
            m_CurrentRouteNumIndex = 13;
            m_HeliOffsetVector = new Vector3(-60, 180, 0);
            m_M60_0_OffsetVector = new Vector3(-60, 150, 0);
            m_M60_1_OffsetVector = new Vector3(60, 150, 0);
            m_DualM60 = new prop();
            m_DualM60.Initialize("models\\Weapons\\dualm60", "textures\\m60", "textures\\m60",2.0f);
            m_DualM60.SetPartTexture("textures\\metals00");
        }

        /// <summary>
        /// The shoot-down script state for Route1: the number of RPGs still to fire and a countdown
        /// that decides when each one fires. Reset restores both values.
        /// </summary>
        private static int numRPGs = 4;
        private static float rpgTimer = 15.0f;
        /// <summary>
        /// Returns every phase flag, timer and route field to its arrival state at the end of
        /// Route0. It then swaps the engine cue for a fresh one with default 3D settings, so Update
        /// will start it again. It needs Initialize to have run first, because it disposes and
        /// replaces m_HueyCue.
        /// </summary>
        public void Reset()
        {
            for (int x = 0; x < Game1.MAX_DATA_QUEUE; x++)
            {
                m_HeliTransform[x] = Matrix.Identity;
            }
            m_DrawCrash = false;
            m_ShootDown = false;
            m_TargetIndex = 0xb; //B
            m_InFlight = true;
            m_Extraction = false;
            m_SkipIntro = false;
            m_End = false;
            m_Done = false;
            m_HeliFlyInIndex = 20;
            m_HeliYaw = 0;
            m_HeliPitch = 0;
            m_HeliRoll = 0;
            m_HeliStepOffTimer = 0.0f;
            m_Heli2ExplodeTimer = 3.0f;
            m_HeliPitchItr = 0.0f;
            m_HeliRunYaw = 0.0f;
            m_HeliRunPitch = 0.0f;
            m_HeliWalkPitch = 0.0f;
            m_Render = false;
            m_AttachedToHuey = true;
            m_HeliDir = Vector3.UnitX;
            m_HeliDirLast = Vector3.UnitX;
            m_HeliRight = Vector3.UnitZ;
            m_HeliUp = Vector3.UnitY;
            m_HeliPos = Vector3.Zero;
            m_HeliOffset = new Vector3(50, 100, 0);
            m_LookStep = Vector3.Zero;
            m_fpsSingleSoundIndex = 0;
            m_RouteIndex = 13;
            m_RouteNumIndex = 13;
            m_CurrentRouteNumIndex = 13;
            m_HeliPos = m_Route0[m_RouteIndex] + Vector3.UnitX;
            m_HeliDir = Vector3.UnitX;
            m_CurrentRoute = m_Route0;
            m_HeliOffsetVector = new Vector3(-60, 180, 0);
            rpgTimer = 15.0f;
            numRPGs = 4;
            // Replaces the cue instead of stopping it, so a cue left over from the crash sequence
            // is not carried into the next run.
            m_HueyCue.Dispose();
            m_HueyCue = m_SoundBank.GetCue("heli00");
            AudioListener audioListener = new AudioListener();
            AudioEmitter audioEmitter = new AudioEmitter();
            m_HueyCue.Apply3D(audioListener, audioEmitter);
        }

        public void PauseSound()
        {
            if (m_HueyCue.IsPlaying)
            {
                m_HueyCue.Pause();
            }
        }

        /// <summary>
        /// Jumps straight to the end state of the pickup, ready to fly Route3 from its last
        /// waypoint. This is the same state the Route2 branch of Update sets once its timer runs
        /// out.
        /// </summary>
        public void SetupFlightOut()
        {
            m_HeliOffsetVector = new Vector3(-138, 155, 0);
            m_HeliYaw = -1.57f;
            m_CurrentRoute = m_Route3;
            // Offset by one unit along Z so the first direction to waypoint 7 is not zero. The
            // heading is set to -Z to match it.
            m_HeliPos = m_Route3[7] + Vector3.UnitZ;
            m_HeliDir = -Vector3.UnitZ;
            m_RouteIndex = 7;
            m_CurrentRouteNumIndex = 7;
        }

        static private Vector3 m_HeliOffsetVector;
        /// <summary>
        /// The last volume applied. During the final fade it counts down from whatever value the
        /// distance formula left.
        /// </summary>
        static private float heliVolume = 0.0f;
	    static private BoundingSphere tmpSphere;
        /// <summary>
        /// Runs one frame for data-queue slot rqIndex. It spins the rotors, culls by distance, runs
        /// the branch for the current phase, rebuilds the body matrix with roll, works out the gun
        /// and camera offsets, and sets the sound position and volume. The phase branches form an
        /// if/else chain, so only one runs per call.
        /// </summary>
        public void Update(float gameTime, int rqIndex)
        {
            bool cameraIsFollowing = true;
            bool cameraIsDown = false;

            Vector3 eyePos = Game1.m_DataQueue[rqIndex].eyePos;
            Vector3 lookAt = Game1.m_DataQueue[rqIndex].lookAt;
            float pitch = Game1.FPS.GetPitch();

            // Derived from the game's own time, not from the gameTime argument. The RPG countdown
            // is the only user.
            float updateTime = Game1.m_GameTime * 0.025f;

            // The rotors advance a fixed angle on each call, whatever gameTime is.
            m_TRotor += 0.75f;
            m_BRotor += 0.5f;
            // The back rotor spins about its own X axis at the origin, and is then moved back to
            // the bone-1 pivot. This is why bone 1's translation is cleared first and added back
            // through brotor.
            Matrix brotor = Matrix.CreateRotationX(m_BRotor);
            brotor.Translation = m_BRotorTrans;
            m_HeliTRotor[rqIndex] = m_HeliTransforms[2] * Matrix.CreateRotationY(m_TRotor);
            m_HeliBRotor[rqIndex] = m_HeliTransforms[1];
            m_HeliBRotor[rqIndex].Translation = Vector3.Zero;
            m_HeliBRotor[rqIndex] = m_HeliBRotor[rqIndex]*brotor;

            // The limits are squared distances: 1e8 is 10000 units, and Route1 and Route2 allow
            // 24000 and 86000 units. Beyond the limit the engine sound is paused, m_Render is
            // cleared so Draw and the collision tests skip the helicopter, and nothing else in the
            // frame is updated.
            float renderDistance = 1e8f;
            if (m_CurrentRoute == m_Route1) renderDistance = 576000000f;
            if (m_CurrentRoute == m_Route2) renderDistance = 7396000000f;
            Vector3 heliToEye = m_HeliPos - eyePos;
            if (heliToEye.LengthSquared() > renderDistance)
            {
                if (m_HueyCue.IsPlaying)
                {
                    m_HueyCue.Pause();
                }
                m_Render = false;
                return;
            }
            else
            {
                m_Render = true;
            }

            // Restarts the engine sound only before a crash. After the crash a fresh, unplayed cue
            // is kept, and this check stops it from playing.
            if ((!m_HueyCue.IsPlaying) || (m_HueyCue.IsPaused == true))
            {
                if (!m_DrawCrash)
                {
                    AudioListener audioListener = new AudioListener();
                    AudioEmitter audioEmitter = new AudioEmitter();
                    m_HueyCue.Apply3D(audioListener, audioEmitter);
                    if (m_HueyCue.IsPaused)
                    {
                        m_HueyCue.Resume();
                    }
                    else
                    {
                        m_HueyCue.Play();
                    }
                    m_HueyCategory.SetVolume(1.0f);
                }
            }

            m_HeliDirLast = m_HeliDir;
            m_HeliUp = Vector3.UnitY;
            // Skipping the intro only works while on Route0. It moves the helicopter next to
            // waypoint 0, so the next step drops the index below 0 and the walk-off starts.
            if(m_SkipIntro)
                if(m_CurrentRoute == m_Route0)
                {
                    m_HeliDir = Vector3.UnitX;
                    m_HeliDirLast = Vector3.UnitX;
                    m_HeliPos = m_Route0[0]+Vector3.UnitX;
                    m_RouteIndex = 0;
                    m_SkipIntro = false;
                }

            #region 3rd Route Hit Detection
            // On Route1 the countdown runs only while the index is 1. Worked through with 4 RPGs:
            // the first fires when the timer drops below 4, the second below 2, and the third
            // below 1. The fourth then needs only the timer below 1, which is already true, so it
            // fires on the next call.
            if(m_CurrentRoute == m_Route1)
            {
                //shoot down heli hack
                rpgTimer -= updateTime * 0.1f;
                bool fireRPG = false;
                if(m_RouteIndex == 1)
                    if(numRPGs > 0)
                    {
                        if (numRPGs > 3)
                        {
                            if (rpgTimer < 4.0f)
                                fireRPG = true;
                        }
                        if (numRPGs > 2)
                        {
                            if (rpgTimer < 2.0f)
                                fireRPG = true;
                        }
                        if (numRPGs > 0)
                        {
                            if (rpgTimer < 1.0f)
                                fireRPG = true;
                        }
                        // An RPG is fired from a fixed world point straight up, aimed using the
                        // player's eye position.
                        if (fireRPG)
                        {
                            numRPGs--;
                            Vector3 dir = Vector3.UnitY;
                            Vector3 extUp = -Vector3.UnitZ;
                            Vector3 offset = new Vector3(9700,800,40300);
                            rpg.Shoot(offset, dir, fps.GetEyePos(), extUp, true, false);
                        }
                    }
            }
            // The shoot-down starts once rpg.m_RPGHeliExplode drops below 3 while on Route1, and
            // it happens only once because m_ShootDown stays set until Reset. Setting it skips the
            // route-following branch from then on.
            if ((m_CurrentRoute == m_Route1) && (rpg.m_RPGHeliExplode < 3) && (!m_ShootDown))
            {
                m_ShootDown = true;
                m_HeliCrashed = false;
                m_HeliShootDownFall = 0.00015f;
                m_HeliYawShootDown = 0.0f;
                m_HeliPosShootDown = m_HeliPos;
                m_HueyCue.Dispose();
                m_HueyCue = m_SoundBank.GetCue("helirotorcrash");
                m_SoundBank.GetCue("goingdown").Play();
            }
            #endregion //3rd Route Hit proc

            #region FirstRoute
            // Steers toward m_CurrentRoute[m_RouteIndex] by blending the direction toward the
            // waypoint, and moves by subtracting the direction. The heading changes slowly in X
            // and Z and quickly in Y.
            if ((m_RouteIndex >= 0) && (!m_ShootDown))
            {
                ///1st Route Bv
                m_HeliStepOffTimer = 0.0f;
                Vector3 v0 = m_HeliPos - m_CurrentRoute[m_RouteIndex];
                if(m_RouteIndex>0)
                {
                    Vector3 v1 = m_HeliPos - m_CurrentRoute[m_RouteIndex - 1];
                    float d0 = Vector3.Dot(v0, v1);
                    // A negative dot product means the helicopter lies between the current
                    // waypoint and the previous one, so that waypoint has been passed. The target
                    // moves to the previous entry.
                    if (d0 < 0.0f)
                    {
                        m_RouteIndex--;
                        v0 = v1;
                    }
                }
                float len0 = v0.LengthSquared();
                // 65536 is 256 squared. Coming within 256 units of a waypoint moves on to the next
                // one down. At index 0 this makes the index -1, which ends route following and
                // lets the next branch run.
                if (len0 < 65536.0f)
                {
                    m_RouteIndex--;
                }
                // v0 is never zero at this point in the expected flow, because the start positions
                // are offset from their waypoints. Normalizing a zero vector would give NaN.
                v0.Normalize();
                m_HeliDir.X = math.math.fltLerp(m_HeliDir.X, v0.X, gameTime * 0.0009f);
                m_HeliDir.Z = math.math.fltLerp(m_HeliDir.Z, v0.Z, gameTime * 0.0009f);
                m_HeliDir.Y = math.math.fltLerp(m_HeliDir.Y, v0.Y, gameTime * 0.007f);
                // Route3 moves at half the speed of the other routes.
                if (m_CurrentRoute == m_Route3)
                {
                    m_HeliPos -= m_HeliDir * 150.0f * (gameTime * 0.005f);
                }
                else
                {
                    m_HeliPos -= m_HeliDir * 150.0f * (gameTime * 0.01f);
                }
                // Player input is switched off near the end of any route flown in this branch.
                if (m_RouteIndex < 2)
                {
                    fps.m_AcceptInput = false;
                }
            }
            #endregion //1st Route Bv
            #region 0thRoute
            else if (m_CurrentRoute == m_Route0)
            {
            ///0 Route walk to heli pad
                cameraIsFollowing = false;
                // The walk-off from the pad, timed by m_HeliStepOffTimer. For 0.75 units the
                // camera offset slides sideways and rises, until 1.5 it slides and the camera
                // drops to the ground, and until 3.5 it only turns. After that the player is
                // released and Route1 begins at its last index, 2.
                m_HeliStepOffTimer += gameTime * 0.001f;
                if (m_HeliStepOffTimer < 0.75f)
                {
                    m_HeliOffsetVector.X -= 96.0f * (gameTime * 0.002f);
                    m_HeliOffsetVector.Y += 48.0f * (gameTime * 0.001f);
                    m_HeliYaw = math.math.fltLerp(m_HeliYaw, 1.57f, gameTime * 0.0015f);
                }
                else if (m_HeliStepOffTimer < 1.5f)
                {
                    cameraIsDown = true;
                    m_HeliOffsetVector.X -= 96.0f * (gameTime * 0.002f);
                    m_HeliYaw = math.math.fltLerp(m_HeliYaw, 1.57f, gameTime * 0.0015f);
                }
                else if (m_HeliStepOffTimer < 3.5f)
                {
                    cameraIsDown = true;
                    m_HeliYaw = math.math.fltLerp(m_HeliYaw, 1.57f, gameTime * 0.0015f);
                }
                else
                {
                    // Clearing m_AttachedToHuey makes the engine sound positional from here on, in
                    // the block near the end of Update.
                    m_HeliStepOffTimer = 0.0f;
                    m_AttachedToHuey = false;
                    fps.m_AcceptInput = true;
                    m_CurrentRoute = m_Route1;
                    m_RouteIndex = 2;
                    m_CurrentRouteNumIndex = 2;
                    fps.m_MoveTimer = 10.0f;
                }
            }
            #endregion //0thoute
            //Now fall out of the Heli
            #region DownPath
            else if ((m_CurrentRoute == m_Route1) && (m_ShootDown))
            {
                // Once shot down on Route1, the helicopter falls while above the heightmap height
                // under it. On the first frame at or below that height it crashes. After that it
                // only advances the pilot tutorial.
                Vector3 dumpPoint = Vector3.Zero;
                float terrainVal = heightmap.Intersect(m_HeliPos,ref dumpPoint);
                if (m_HeliPos.Y > terrainVal)
                {
                    // The fall blends Y toward 0 by a factor that grows 0.85% per call, so the
                    // descent speeds up. The spin angle also grows, turning the heading around a
                    // rotating target direction.
                    m_HeliPos.Y = math.math.fltLerp(m_HeliPos.Y, 0.0f, gameTime * m_HeliShootDownFall);
                    m_HeliYawShootDown += gameTime * 0.0015f;
                    Matrix m0 = Matrix.CreateRotationY(m_HeliYawShootDown);
                    m_HeliPosShootDown = Vector3.Transform(Vector3.UnitZ, m0);
                    m_HeliDir = math.math.Vec3Lerp(m_HeliDir, m_HeliPosShootDown, gameTime * 0.01f);
                    m_HeliShootDownFall *= 1.0085f;
                    m_HeliYawShootDown *= 1.005f;
                    m_HeliPos.Z -= gameTime * 0.5f;
                    m_HeliPos.X += gameTime * 0.052f;
                    // Smoke is spawned once every five calls, when the counter passes 4.
                    heliSmokeInt++;
                    if (heliSmokeInt > 4)
                    {
                        heliSmokeInt = 0;
                        particles.SpawnHeliHitSmoke(m_HeliPos, m_HeliDir * -1f);
                    }
                    // The timer counts down by gameTime*0.001 per call. It starts at 3 and is
                    // reset to 5 after each blast, so the blasts repeat while the helicopter is
                    // falling.
                    m_Heli2ExplodeTimer -= gameTime * 0.001f;
                    if (m_Heli2ExplodeTimer < 0.0f)
                    {
                        m_Heli2ExplodeTimer = 5.0f;
                        Vector3 rpgRay = eyePos - lookAt;
                        rpgRay.Normalize();
                        rpg.Explode(m_HeliPos, eyePos, rpgRay);
                        particles.SpawnHeliHit(m_HeliPos, m_HeliDir * -1f);
                    }
                }
                else if (!m_HeliCrashed)
                {
                    // The crash runs once. It switches drawing to the wreck and plays the crash
                    // cue. The engine cue is swapped for a fresh one that the m_DrawCrash check at
                    // the top of Update keeps silent.
                    m_HeliCrashed = true;
                    m_DrawCrash = true;
                    particles.SpawnHeliCrash(m_HeliPos);
                    AudioListener audioListener = new AudioListener();
                    AudioEmitter audioEmitter = new AudioEmitter();
                    m_HueyCrashCue = m_SoundBank.GetCue("helicrash");
                    m_HueyCrashCue.Apply3D(audioListener, audioEmitter);
                    m_HueyCrashCue.Play();
                    m_HueyCue.Dispose();
                    m_HueyCue = m_SoundBank.GetCue("heli00");
                }
                else
                {
                    // Moves the pilot tutorial from ready to draw once the helicopter is on the
                    // ground.
                    if ((m_HeliPos.Y <= terrainVal)&&(Game1.m_PilotTutorial == Game1.TUTORIAL_READY))
                    {
                        Game1.m_PilotTutorial = Game1.TUTORIAL_DRAW;
                    }
                }

            }
            //2nd Route after the Pilot is saved
            #endregion
            #region Extract
            else if (m_CurrentRoute == m_Route2)
            {
                ///2 Extraction
                Vector3 distToObj = fps.GetEyePos() - m_HeliPos;

                // m_HeliStepOffTimer works as the pickup state. Below 0.1 it waits for the player
                // to come within 556 units. From 0.2 it counts up. At 5 or more it switches to
                // Route3.
                if ((distToObj.LengthSquared() < (556.0f * 556.0f))
                    && (m_HeliStepOffTimer < 0.1f))
                {
                    m_Extraction = true;
                    fps.m_AcceptInput = false;
                    m_HeliStepOffTimer = 0.2f;
                }
                else if ((m_HeliStepOffTimer > 0.1f) && (m_HeliStepOffTimer < 5.0f))
                {
                    m_HeliStepOffTimer += gameTime * 0.001f;
                }
                else if (m_HeliStepOffTimer >= 5.0f)
                {
                    // Gives the player the dual M60 and moves to the first weapon slot if another
                    // slot is selected. The helicopter then starts Route3 from its last waypoint,
                    // as in SetupFlightOut.
                    fps.GetWeapon().Initialize(weapon.TYPE_DUALM60);
                    if (fps.m_CurWeapon != 0)
                    {
                        Game1.FPS.SwitchWeapons();
                    }
                    cameraIsDown = false;
                    cameraIsFollowing = false;
                    m_AttachedToHuey = true;
                    m_HeliOffsetVector = distToObj;
                    fps.m_AcceptInput = false;
                    //Route3 extraction
                    m_HeliOffsetVector = new Vector3(-138, 155, 0);
                    m_HeliYaw = -1.57f;
                    m_Extraction = false;
                    m_CurrentRoute = m_Route3;
                    m_RouteIndex = 7;
                    m_CurrentRouteNumIndex = 7;
                    fps.m_AcceptInput = true;
                }
            }
            // m_End is set once Route3 reaches its last two waypoints.
            if (m_CurrentRoute == m_Route3)
            {
                if (m_RouteIndex < 2)
                {
                    m_End = true;
                }
            }
            #endregion //2 Extraction
            // The flattened heading. It is Forward in the matrix built below.
            Vector3 heading = m_HeliDir;
            // The roll comes from the cross product of last frame's direction with Up, dotted with
            // the new heading. A straight flight gives 0, and turning gives a value that grows
            // with the rate of turn, scaled by -64, or by -24 while falling.
            float rollValue;
            heading.Y = 0.0f;
            heading.Normalize();
            Vector3 rollValueVec = Vector3.Cross(m_HeliDirLast, Vector3.Up);
            rollValue = Vector3.Dot(rollValueVec, heading) * -64.0f;
            if ((m_CurrentRoute == m_Route1) && (m_ShootDown))
            {
                rollValue = Vector3.Dot(rollValueVec, heading) * -24.0f;
            }
            // The small blend factor makes the roll follow the turn slowly instead of snapping to
            // it.
            m_HeliRoll = math.math.fltLerp(m_HeliRoll, rollValue, gameTime * 0.000125f);
            Matrix rotmat = Matrix.CreateFromAxisAngle(m_HeliDir, m_HeliRoll);
            m_HeliUp = Vector3.Transform(Vector3.UnitY, rotmat);
            // Builds the body frame directly: the flattened heading, the rolled up vector, and a
            // normalized Right from their cross product. It is then scaled by 1.25.
            m_HeliTransform[rqIndex] = Matrix.Identity;
            m_HeliTransform[rqIndex].Forward = heading;
            m_HeliTransform[rqIndex].Up = m_HeliUp;
            m_HeliTransform[rqIndex].Right = Vector3.Cross(heading, m_HeliUp);
            m_HeliTransform[rqIndex].Right *= 1.0f / m_HeliTransform[rqIndex].Right.Length();
            m_HeliRight = m_HeliTransform[rqIndex].Right;
            m_HeliTransform[rqIndex] *= Matrix.CreateScale(1.25f);
            // These run before the translation is set, so they come out as offsets relative to the
            // helicopter, with rotation and scale but no position. Draw adds the gun offsets to
            // the body matrix's translation.
            m_M60_0_Offset = 
                Vector3.Transform(m_M60_0_OffsetVector, m_HeliTransform[rqIndex]);
            m_M60_1_Offset =
                Vector3.Transform(m_M60_1_OffsetVector, m_HeliTransform[rqIndex]);
            m_HeliOffset = Vector3.Transform(m_HeliOffsetVector, m_HeliTransform[rqIndex]);
            // While the camera is lowered, the Y of the camera offset is blended toward the
            // heightmap result plus 180.
            if (cameraIsDown)
            {
                Vector3 dumpPoint = Vector3.Zero;
                float terrainVal = 
                    heightmap.Intersect(m_HeliOffset,ref dumpPoint) + 180f;
                m_HeliOffset.Y = math.math.fltLerp(m_HeliOffset.Y, terrainVal, gameTime * 0.005f);
            }
            m_HeliTransform[rqIndex].Translation = m_HeliPos;

            // The yaw is negated when the heading points toward negative X, so turning to either
            // side of +Z gives opposite signs. The pitch written is the opposite of the roll.
            if (cameraIsFollowing)
            {
                m_HeliYaw = (float)math.math.AngleBetweenVectors(heading, m_HeliUTargetYaw);
                if (heading.X < 0)
                {
                    m_HeliYaw *= -1.0f;
                }
                m_HeliPitch = m_HeliRoll * -1f;
            }
            // helicopter sound
            Vector3 dist = eyePos - m_HeliPos;
            // Positional sound is used only after the player has left the helicopter. The listener
            // faces along eye minus look-at, and the emitter is placed at eye minus helicopter.
            // While the player is on board, the cue keeps whatever 3D settings it was last given.
            if (!m_AttachedToHuey)
            {
                AudioListener audioListener = new AudioListener();
                Vector3 dir = eyePos - lookAt;
                dir.Normalize();
                audioListener.Forward = dir;
                audioListener.Up = Vector3.UnitY;
                AudioEmitter audioEmitter = new AudioEmitter();
                audioEmitter.Position = dist;
                if (!m_DrawCrash)
                {
                    m_HueyCue.Apply3D(audioListener, audioEmitter);
                }
                else
                {
                    m_HueyCrashCue.Apply3D(audioListener, audioEmitter);
                }
            }
            //if we're done then fade out
            if ((m_CurrentRoute == m_Route3) && (m_RouteIndex < 1))
            {
                // The final fade on Route3 lowers the volume by gameTime*0.001 per call. Once it
                // passes 0, m_Done is set and the volume stays at 0.
                heliVolume -= gameTime * 0.001f;
                if(heliVolume < 0.0f)
                {
                    m_Done = true;
                    heliVolume = 0.0f;
                }
            }
            else
            {
                // The volume falls off linearly with distance. 10000 units gives 0.5, and anything
                // from 20000 units on is clamped to 0.
                float tmpHeliVol = 1.0f - dist.Length() * 0.00005f;
                if (tmpHeliVol < 0.0f)
                    tmpHeliVol = 0.0f;
                heliVolume = tmpHeliVol;
            }
            m_HueyCategory.SetVolume(heliVolume);
            Vector3 fireAdd = Vector3.UnitY;
            // Near the wreck, fire is spawned at two fixed points on counts 2 to 5 of each
            // five-call cycle. Smoke is added on count 5, when the counter resets.
            if ((m_DrawCrash) && (eyePos.X < 20600) && (eyePos.Z > 33800))
            {
                flameCnt++;
                if (flameCnt > 1)
                {

                    particles.SpawnFire(ref crashFire0, ref fireAdd);
                    particles.SpawnFire(ref crashFire1, ref fireAdd);
                    if (flameCnt > 4)
                    {
                        flameCnt = 0;
                        particles.SpawnFireSmoke(ref crashFire0, ref fireAdd);
                        particles.SpawnFireSmoke(ref crashFire1, ref fireAdd);
                    }
                }
            }
        }


        /// <summary>
        /// Draws the slot's frame: either the flying helicopter with its two rotors, plus the pair
        /// of guns on Route2, or the wreck once m_DrawCrash is set. Nothing is drawn while the last
        /// Update culled the helicopter.
        /// </summary>
        public void Draw(int renderPass, int rqIndex)
        {
            if (!m_Render)
            {
                return;
            }
            Game1.EffectParametersStruct effectParams = 
                Game1.GetEffectParams();
            // Culling is switched off for the helicopter and set back to clockwise culling at the
            // end of Draw.
            Game1.GetDevice().RenderState.CullMode = CullMode.None;
            if (renderPass == RENDER_PASS_NORMAL)
                Game1.GetEffect().CurrentTechnique = effectParams.m_T_Prop;
            else if (renderPass == RENDER_PASS_SHADOW)
                Game1.GetEffect().CurrentTechnique = effectParams.m_T_PropShadow;
            Matrix trot = Matrix.CreateRotationY(m_TRotor);
            Matrix brot = Matrix.CreateRotationX(m_BRotor);
            m_Transform = m_HeliTransform[rqIndex];
            if (!m_DrawCrash)
            {
                foreach (ModelMesh mesh in m_HeliModel.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        if (effect != null)
                        {
                            Matrix worldmat;
                            // The rotor meshes are matched by name and use the spinning matrices
                            // for this slot. Every other mesh uses its absolute bone transform,
                            // then the body matrix.
                            if (mesh.Name == "trotor")
                            {
                                worldmat = m_HeliTRotor[rqIndex] * m_Transform;
                            }
                            else if (mesh.Name == "brotor")
                            {
                                worldmat = m_HeliBRotor[rqIndex] * m_Transform;
                            }
                            else
                            {
                                worldmat = m_HeliTransforms[mesh.ParentBone.Index] * m_Transform;
                            }
                            effectParams.m_matWorld.SetValue(worldmat);
                            // The effect's rotation parameter is the world matrix with the
                            // translation removed.
                            worldmat.Translation = Vector3.Zero;
                            effectParams.m_matRotation.SetValue(worldmat);
                            effectParams.m_ColorMap1.SetValue(m_HeliTexture);
                            effectParams.m_ColorMap2.SetValue(m_HeliNormalMap);
                            Game1.GetEffect().CommitChanges();
                        }
                    }
                    mesh.Draw();
                }
                // On Route2 the gun prop is drawn twice, turned +1.9 and -1.9 in yaw and tilted
                // down. Each copy is placed by adding its world-space offset to the body position.
                if (m_CurrentRoute == m_Route2)
                {
                    Matrix w0 =
                        Matrix.CreateFromYawPitchRoll(1.9f, -0.25f, 0.0f) * m_Transform;
                    w0.Translation = w0.Translation + m_M60_0_Offset;
                    m_DualM60.m_PropTransform[rqIndex] = w0;
                    m_DualM60.Draw(renderPass,rqIndex);

                    w0 =
                        Matrix.CreateFromYawPitchRoll(-1.9f, -0.25f, 0.0f) * m_Transform;
                    w0.Translation = w0.Translation + m_M60_1_Offset;
                    m_DualM60.m_PropTransform[rqIndex] = w0;
                    m_DualM60.Draw(renderPass,rqIndex);

                }
            }
            else
            {
                // The wreck has a fixed world pose. IntersectRay and IntersectSphere build the
                // same matrix, so all three must stay the same or collisions will not match what
                // is drawn.
                Matrix cScale = Matrix.CreateScale(1.0f);
                cScale = Matrix.CreateFromYawPitchRoll(1.57f, -0.15f, 0.0f) * cScale;
                cScale.Translation = new Vector3(16820f, 200f, 36900f);
                m_HeliModelCrash.m_PropTransform[rqIndex] = cScale;
                m_HeliModelCrash.Draw(renderPass, rqIndex);
            }
            Game1.GetDevice().RenderState.CullMode = CullMode.CullClockwiseFace;
        }
        /// <summary>
        /// Ray test against the wreck only. It returns false while the helicopter is culled or has
        /// not crashed, so the flying helicopter never blocks rays.
        /// </summary>
        public static bool IntersectRay(
                    ref Vector3 pos,
                    ref Vector3 dir,
                    ref Vector3 normal,
                    ref float lineParam)
        {
            if (!m_Render)
            {
                return false;
            }
            if (!m_DrawCrash)
            {
                return false;
            }
            // Reads the update-side data-queue slot under Game1's update mutex.
            Game1.m_UpdateMutex.WaitOne();
            int rqIndex = Game1.m_DataQueueUpdate;
            Game1.m_UpdateMutex.ReleaseMutex();

            Matrix cScale = Matrix.CreateScale(1.0f);
            cScale = Matrix.CreateFromYawPitchRoll(1.57f, -0.15f, 0.0f) * cScale;
            cScale.Translation = new Vector3(16820f, 200f, 36900f);

            if (m_HeliModelCrash.IntersectRay(ref pos, ref dir, 
                    ref normal, ref lineParam, ref cScale))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sphere test against the wreck, with the same culling and crash conditions as
        /// IntersectRay. Any hits are reported through normal, lineParam and numHit, and maxTest is
        /// passed on to the prop's own test.
        /// </summary>
        public static bool IntersectSphere(ref Vector3 origin, float radius,
            ref Vector3[] normal, ref float[] lineParam, ref int numHit, int maxTest)
        {
            if (!m_Render)
            {
                return false;
            }

            if (!m_DrawCrash)
            {
                return false;
            }

            Game1.m_UpdateMutex.WaitOne();
            int rqIndex = Game1.m_DataQueueUpdate;
            Game1.m_UpdateMutex.ReleaseMutex();

            // The sphere is built in the static tmpSphere field and passed by reference instead of
            // as a new local.
            tmpSphere.Center = origin;
            tmpSphere.Radius = radius;
            Matrix cScale = Matrix.CreateScale(1.0f);
            cScale = Matrix.CreateFromYawPitchRoll(1.57f, -0.15f, 0.0f) * cScale;
            cScale.Translation = new Vector3(16820f, 200f, 36900f);

            if (m_HeliModelCrash.IntersectSphere(ref tmpSphere, ref normal, ref lineParam,
                ref numHit, ref cScale, maxTest))
            {
                return true;
            }
            return false;
        }
    }
}
