/*
 * Manages five fixed cabins on the terrain, all sharing a static table of cabin state and one
 * static prop per model that every cabin reuses. Initialize loads the props and places each cabin
 * using the heightmap, so heightmap.Set must run first; otherwise every cabin sits at height -30.
 * Update runs each frame and flags cabins near the eye for rendering. It also lets the player arm
 * and detonate explosives at cabin 3, hands out ammo and an RPG at cabins 0 to 2, and projects
 * those pickup spots toward screen space. Draw, DistanceSqr, IntersectRay and IntersectSphere act
 * only on cabins the last Update flagged, so Update must come before them.
 */
using System;
using System.Linq;
using fenvoTo.engine.render;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace fenvoTo.engine.level
{
    public class cabins
    {
        /// <summary>
        /// Bounds every loop here and the length of m_Cabins; cabinsPositions, ammoPos and
        /// weaponPos hold exactly five entries each, so changing this count means extending all
        /// three tables.
        /// </summary>
        public const int NUM_CABINS = 5;
        
        //RENDER PASSES
        public const int RENDER_PASS_NORMAL = 1;
        public const int RENDER_PASS_SHADOW = 2;
        public const int RENDER_PASS_REFLECT = 3;
                              
        public static bool m_Done = false;
        public static float m_FuseTimer = 6.0f;
        /// <summary>
        /// Recomputed by every Update: set true at the start and cleared only while cabin 3 is not
        /// yet blown, so it follows that one cabin alone, at any distance.
        /// </summary>
        public static bool m_AllBlown = false;                               
        /// <summary>
        /// Reset to zero at the start of every Update and overwritten by each in-range cabin 0 to
        /// 2, so it holds the projected ammo spot of the last such cabin processed, or zero.
        /// </summary>
        public static Vector3 m_AmmoPos = Vector3.Zero;
        /// <summary>
        /// Filled only while cabin 3 is in range, unarmed and unblown; otherwise it stays at the
        /// zero set at the start of Update.
        /// </summary>
        public static Vector3 m_ExplosivesPos = Vector3.Zero;

        /// <summary>
        /// Reseeded with 16 on every Initialize, so the debris directions of the explosion repeat
        /// the same sequence after each initialization.
        /// </summary>
        private static Random m_Rand;                                           //MY OWN LOCAL RANDOM GENERATOR

        /// <summary>
        /// Indexed by CabinStruct.modelIndex, which Initialize sets to 0 for cabins 0 to 2 and 1
        /// for cabins 3 and 4.
        /// </summary>
        public static prop[] m_Model = new prop[2];    //CABIN MODELS

        //NOTE WE WANT TO MAKE THESE MODELS STATIC SO THAT ONLY 1 INSTANCE OF EACH IS AROUND
        public static prop m_CabinBlown;                               //BLOWN MODEL
        public static prop m_AmmoModel;
        public static prop m_WeaponModel;
        public static prop m_BombModel;
        public static prop m_SandBagsModel;

        /// <summary>
        /// Set after the first Initialize so later calls reuse the audio objects already taken from
        /// Game1 rather than fetching them again.
        /// </summary>
        private static bool m_SoundInit = false;
        private static AudioEngine m_AudioEngine;
        private static SoundBank m_SoundBank;
        private static WaveBank m_WaveBank;
        private static AudioListener m_AL = new AudioListener();
        private static AudioEmitter m_AE = new AudioEmitter();

        private static Cue m_LandMineCue;
        private static AudioCategory m_GrenadeCategory;

        //MODEL POSITIONS
        private static Matrix matTransform;
        /// <summary>
        /// Entry i is cabin i; only X and Z are used, because Initialize replaces Y with the
        /// terrain height.
        /// </summary>
        private static Vector3[] cabinsPositions = 
        {
                                        new Vector3(19230, 0, 6840),                //1
                                        new Vector3(35018, 0, 35970),               //2
                                        new Vector3(51586, 0, 49800),               //3
                                        new Vector3(51977, 0, 52200),               //4
                                        new Vector3(47690, 0, 47630)                //5
        };

        /// <summary>
        /// Offsets from each cabin's origin, added to the position in world axes and not rotated by
        /// the cabin's 0.7 rotation.
        /// </summary>
        private static Vector3[] ammoPos =
        {                                                        
                                        new Vector3(-200, 58, -75),               //1
                                        new Vector3(-200, 58, -75),               //2
                                        new Vector3(-200, 58, -75),               //3
                                        new Vector3(-280, 38, -150),               //4
                                        new Vector3(-200, 58, -75)                //5
        };

        /// <summary>
        /// Weapon crate offsets per cabin, also added straight to the cabin position without
        /// rotation.
        /// </summary>
        private static Vector3[] weaponPos =
        {                                                        
                                        new Vector3(-120, 62, 120),                 //1
                                        new Vector3(-120, 62, 120),                 //2
                                        new Vector3(-120, 62, 120),                 //3
                                        new Vector3(180, 48, 0),                    //4
                                        new Vector3(-120, 62, 120)                  //5
        };

        private static Vector3 vecBlowPos = new Vector3(0, 36, 0);
        private static Vector3 vecSand = new Vector3(-300, 28, -130);
        /// <summary>
        /// Offset of the explosives prop beside cabin 3; Update also uses it as the spot the player
        /// must stand near to arm the fuse.
        /// </summary>
        private static Vector3 vecBomb = new Vector3(-100, 32, 200);
        private static Matrix matWeapon = Matrix.CreateScale(-2.2f);
        private static Matrix matScaleBlown = Matrix.CreateScale(1, 0.75f, 1);
        /// <summary>
        /// Same 0.7 radian angle that Initialize stores in cabnRot; Draw and both intersection
        /// tests build their transforms from this matrix, not from cabnRot.
        /// </summary>
        private static Matrix matRotate = Matrix.CreateRotationY(0.7f);


        //LOCAL STRUCT
        public static CabinStruct[] m_Cabins = new CabinStruct[NUM_CABINS];


        /// <summary>
        /// Loads every prop and lays out all five cabins; the heightmap must already be set up, and
        /// Game1's ambient audio objects must exist on the first call.
        /// </summary>
        public void Initialize()
        {
            //INITIALIZE LOCAL RANDOM GENERATOR
            m_Rand = new Random(16);
            
            //NORMAL CABIN MODEL
            m_Model[0] = new prop();
            m_Model[0].Initialize("models\\Props\\cabin00", "textures\\cabin00", "textures\\cabin00", 2.0f);
            m_Model[1] = new prop();
            m_Model[1].Initialize("models\\Props\\cabin01", "textures\\shed00", "textures\\shed00", 2.0f);

            //AMMO CRATES
            m_AmmoModel = new prop();
            m_AmmoModel.Initialize("models\\Props\\rpgpile", "textures\\rpg", "textures\\rpg", 2.0f);
            m_AmmoModel.SetPartTexture("textures\\metals00");

            //WEAPON CRATE
            m_WeaponModel = new prop();
            m_WeaponModel.Initialize("models\\Props\\rpgcase", "textures\\rpg", "textures\\rpg", 2.0f);
            m_WeaponModel.SetPartTexture("textures\\metals00");

            //BLOWN UP CABIN MODEL
            m_CabinBlown = new prop();
            // Shares the shed texture with model 1; Draw swaps it in for cabin 3 after the
            // explosion.
            m_CabinBlown.Initialize("models\\Props\\cabin01blown", "textures\\shed00", "textures\\shed00", 2.0f);

            //BOMB MODEL
            m_SandBagsModel = new prop();
            m_SandBagsModel.Initialize("models\\Props\\sandbagscornerstack", "textures\\sandbag", "textures\\sandbag", 2.0f);
            m_BombModel = new prop();
            m_BombModel.Initialize("models\\Props\\explosiveswithbomb", "textures\\woodbox", "textures\\woodbox", 2.0f);

                        
            //LAY IN POSITIONS
            Vector3 normal = Vector3.Zero;
            for (int i = 0; i < NUM_CABINS; i++)
            {
                m_Cabins[i].render = false;
                m_Cabins[i].cabnPos = cabinsPositions[i];
                m_Cabins[i].cabnRot = 0.7f;
                // Places the cabin 30 units below the terrain height at its X,Z; the surface
                // normal returned through normal is discarded.
                m_Cabins[i].cabnPos.Y = physics.heightmap.Intersect(m_Cabins[i].cabnPos, ref normal) - 30.0f;

                // Stores the offset, not a world position; Update and Draw add cabnPos each time.
                m_Cabins[i].ammoPos = ammoPos[i];
                m_Cabins[i].ammoRot = m_Cabins[i].cabnRot;

                m_Cabins[i].weapPos = weaponPos[i];
                m_Cabins[i].weapRot = m_Cabins[i].cabnRot;

                // 6.0 is the unarmed value, and Update tests it with exact equality, so Reset and
                // Initialize must restore exactly 6.0.
                m_Cabins[i].timer = 6.0f;
                m_Cabins[i].blown = false;
                // Cabins 0 to 2 get the cabin model and cabins 3 and 4 the shed model.
                if (i < 3)
                {
                    m_Cabins[i].modelIndex = 0;
                }
                else
                {
                    m_Cabins[i].modelIndex = 1;
                }
            }
                                    
            //SOUND EFFECTS
            if (!m_SoundInit)
            {
                // The audio engine and banks are borrowed from Game1's ambient set; only the sound
                // bank is used later to play cues.
                m_AudioEngine = Game1.m_AmbientEngine;
                m_SoundBank = Game1.m_AmbientSoundBank;
                m_WaveBank = Game1.m_AmbientWaveBank;                
                m_GrenadeCategory = m_AudioEngine.GetCategory("Grenade");
            }

            m_SoundInit = true;
        }

        /// <summary>
        /// Restores only the per-cabin state; positions, models and audio stay as Initialize left
        /// them, and the shared flags are rebuilt by the next Update.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < NUM_CABINS; i++)
            {
                m_Cabins[i].render = false;                
                m_Cabins[i].timer = 6.0f;
                m_Cabins[i].blown = false;
            }
        }


        /// <summary>
        /// Steps the fuse by dt, which is derived from Game1.m_GameTime times 0.00035, not from the
        /// gameTime argument; for example, a game time of 1000 gives dt 0.35, so a full 6.0 fuse
        /// runs out after about 18 such updates.
        /// </summary>
        public void Update(float gameTime, int rqIndex)
        {
            Vector3 eyepos;
            Vector3 dir;
            float yaw, pitch;

            eyepos = input.fps.GetEyePos();
            dir = input.fps.GetLookAt() - eyepos;
            yaw = Game1.FPS.GetYaw();
            pitch = Game1.FPS.GetPitch();
            
            float dt = Game1.m_GameTime * 0.00035f;
            m_AllBlown = true;
            m_AmmoPos = Vector3.Zero; 
            m_ExplosivesPos = Vector3.Zero;

            // Every cabin is first marked hidden and is set visible again only inside the range
            // test, so a cabin left behind stops drawing and colliding on the next Update.
            for (int y = 0; y < NUM_CABINS; y++)
            {
                //CULL THE CABIN
                m_Cabins[y].render = false;

                // Checked before the distance test so that m_AllBlown reflects cabin 3 even when
                // the player is far away.
                if (y == 3)
                {
                    if (m_Cabins[y].blown == false)
                    {
                        m_AllBlown = false;
                    }
                }
                
                Vector3 dif = (eyepos - m_Cabins[y].cabnPos);
                float len = dif.LengthSquared();

                // Squared radius of 9000 units (90000 * 900 = 8.1e7 = 9000²). A lit fuse cabin is
                // updated at any distance, so its fuse burns on until it blows.
                if (len < 90000.0f * 900.0f || (y == 3 && m_Cabins[y].timer < 6.0f && m_Cabins[y].blown == false))      //NOTE LENGTH IS SQUARED
                {
                    // Being flagged here is what makes Draw, DistanceSqr and the intersection
                    // tests include this cabin until the next Update.
                    m_Cabins[y].render = true;

                    //UPDATE BASED ON DISTANCE HERE
                    if (y == 3)                                   //THE FUSE CABIN                        
                    {
                        // Once the timer has left 6.0 it keeps falling every update in range,
                        // including after the blast; Draw relies on this to pass -0.15.
                        if (m_Cabins[y].timer < 6.0f)
                        {
                            m_Cabins[y].timer -= dt;
                        }

                        // Exact comparison with the unarmed value, so arming and the projected
                        // marker are only possible before the first decrement.
                        if (m_Cabins[y].timer == 6.0f)
                        {
                            if (!m_Cabins[y].blown)
                            {
                                //CHECK FOR USING REGION
                                Matrix tmpViewProj = Game1.m_DataQueue[rqIndex].view * Game1.m_DataQueue[rqIndex].projection;
                                // The marker point sits 90 units above the explosives prop.
                                m_ExplosivesPos = m_Cabins[y].cabnPos + vecBomb;
                                m_ExplosivesPos.Y += 90.0f;
                                // Transformed by view times projection without a divide by W. Z is
                                // then used as the divisor: points with Z between 0 and 6000 keep
                                // X/Z and Y/Z, and anything else becomes the zero vector.
                                m_ExplosivesPos = Vector3.Transform(m_ExplosivesPos, tmpViewProj);
                                if (m_ExplosivesPos.Z > 0.0f && m_ExplosivesPos.Z < 6000.0f)
                                {
                                    m_ExplosivesPos.X = m_ExplosivesPos.X / m_ExplosivesPos.Z;
                                    m_ExplosivesPos.Y = m_ExplosivesPos.Y / m_ExplosivesPos.Z;
                                    // Beyond Z 120 the depth is remapped to 1 - Z/6000 with a
                                    // floor of 0.5. For example, Z 1200 gives 0.8, and Z 3000 or
                                    // more gives 0.5. At 120 or less, Z keeps its raw value.
                                    if (m_ExplosivesPos.Z > 120.0f)
                                    {
                                        m_ExplosivesPos.Z = 1.0f - (m_ExplosivesPos.Z / 6000.0f);
                                        m_ExplosivesPos.Z = m_ExplosivesPos.Z < 0.5f ? 0.5f : m_ExplosivesPos.Z;
                                    }
                                }
                                else
                                {
                                    m_ExplosivesPos = Vector3.Zero;
                                }

                                Vector3 loc = eyepos - (m_Cabins[y].cabnPos + vecBomb);
                                // 55225 is 235 squared, so the prompt and arming work when the eye
                                // is within 235 units of the explosives prop's origin.
                                if (loc.LengthSquared() < 55225.0f)                                        //151 UNIT RADIUS
                                {
                                    //EXPLOSIVES HERE
                                    //INFO MESSAGE
                                    Game1.m_ButtonMessage[rqIndex] = "Press Y To Set Exsplosives";

                                    //TO SET EXPLOSIVE PRESS USE
                                    if (input.input.GetUse())
                                    {
                                        // One decrement moves the timer off 6.0, so from the next
                                        // update the countdown at the top runs on its own; a
                                        // single press arms the fuse, and a dt of zero would leave
                                        // it unarmed.
                                        m_Cabins[y].timer -= dt;
                                        m_SoundBank.GetCue("getbullets").Play();
                                    }
                                }
                                
                            }
                        }

                        // While armed and unblown, the button message is replaced by the remaining
                        // time on every update, overriding the arming prompt.
                        if (m_Cabins[y].timer < 6.0f && m_Cabins[y].blown == false)
                        {
                            if (m_Cabins[y].timer < 0.0f)                                        //BLOW IT UP!
                            {
                                // Set before the effects so the explosion, debris and sound fire
                                // once; later updates fail the unblown test and skip this block.
                                m_Cabins[y].blown = true;
                                
                                Vector3 outLoc = Vector3.Zero;                                
                                particles.SpawnCabinExplosion(m_Cabins[y].cabnPos);
                                // Eight debris trails: the random vector's Y is overwritten with
                                // 0.5 to 1.5 so every trail heads upward, and scaling by 16 gives
                                // a vertical component of 8 to 24.
                                for (int i = 0; i < 8; i++)
                                {
                                    math.math.RandomVector(ref outLoc);
                                    outLoc.Y = 0.5f + (float)(m_Rand.NextDouble() * 1.0f);
                                    outLoc *= 16.0f;
                                    particles.SpawnBlastTrial(m_Cabins[y].cabnPos, outLoc);             //VERY DROPLETY
                                }
                                m_SoundBank.GetCue("cabinExplode").Play();
                            }

                            //INFO MESSAGE                            
                            Game1.m_ButtonMessage[rqIndex] = "TIMER: " + m_Cabins[y].timer.ToString();
                        }
                    }
                    else if (y != 4)                          //REGULAR CABIN W/ AMMO CRATES
                    {

                        //CHECK FOR USING AMMO REGION
                        Matrix tmpViewProj = Game1.m_DataQueue[rqIndex].view * Game1.m_DataQueue[rqIndex].projection;
                        // Same projection as the explosives marker, applied to the ammo pile 90
                        // units above its offset.
                        m_AmmoPos = m_Cabins[y].cabnPos + m_Cabins[y].ammoPos;
                        m_AmmoPos.Y += 90.0f;
                        m_AmmoPos = Vector3.Transform(m_AmmoPos, tmpViewProj);
                        if (m_AmmoPos.Z > 0.0f && m_AmmoPos.Z < 6000.0f)
                        {
                            m_AmmoPos.X = m_AmmoPos.X / m_AmmoPos.Z;
                            m_AmmoPos.Y = m_AmmoPos.Y / m_AmmoPos.Z;
                            if (m_AmmoPos.Z > 120.0f)
                            {
                                m_AmmoPos.Z = 1.0f - (m_AmmoPos.Z / 6000.0f);
                                m_AmmoPos.Z = m_AmmoPos.Z < 0.5f ? 0.5f : m_AmmoPos.Z;
                            }
                        }
                        else
                        {
                            m_AmmoPos = Vector3.Zero;
                        }

                        //IF TOUCHING BOX GIVE AMMO ETC
                        Vector3 final = eyepos - (m_Cabins[y].cabnPos + m_Cabins[y].ammoPos);

                        // 40000 is 200 squared, so standing within 200 units of the ammo pile's
                        // origin triggers the refill on every update while there.
                        len = final.LengthSquared();
                        if (len < 40000.0f)
                        {
                            bool getit = false;
                            //Give The Ammo
                            if (input.fps.GetAmmoCount(weapon.TYPE_M4) < 300) { 
                                getit = true;
                                input.fps.AddAmmo(weapon.TYPE_M4, 300);
                            }
                            if (input.fps.GetAmmoCount(weapon.TYPE_M60) < 300) 
                            { 
                                getit = true;
                                input.fps.AddAmmo(weapon.TYPE_M60, 300);
                            }
                            if (input.fps.GetAmmoCount(weapon.TYPE_FRAGNADE) < 5) 
                            {
                                getit = true;
                                input.fps.AddAmmo(weapon.TYPE_FRAGNADE, 5);
                            }
                            if (input.fps.GetAmmoCount(weapon.TYPE_RPG) < 3) 
                            { 
                                getit = true;
                                input.fps.AddAmmo(weapon.TYPE_RPG, 3);
                            }

                            // The pickup sound plays only if at least one ammo type was topped up,
                            // so standing at the pile with full ammo stays silent.
                            if (getit)
                            {
                                m_SoundBank.GetCue("getbullets").Play();
                            }                            
                        }

                        //IF TOUCHING THE WEAPON GIVE THE WEAPON                         
                        final = eyepos - (m_Cabins[y].cabnPos + m_Cabins[y].weapPos);

                        len = final.LengthSquared();
                        // Same 200 unit radius, measured to the weapon crate's origin.
                        if (len < 40000.0f)
                        {
                            // Advances the tutorial only from its ready state, so this step
                            // happens at most once.
                            if (Game1.m_GetRPGTutorial == Game1.TUTORIAL_READY)
                            {
                                Game1.m_GetRPGTutorial = Game1.TUTORIAL_DRAW;
                            }

                            Game1.m_ButtonMessage[rqIndex] = "Press Y To Get RPG";

                            //PICK UP THE WEAPON
                            if (input.input.GetUse())
                            {                                
                                // Runs on every update in which use is held within range, each
                                // time granting the RPG, switching away from weapon slot 0 and
                                // adding 3 rockets.
                                Game1.FPS.InitSecoundWeapon(weapon.TYPE_RPG);
                                if (input.fps.m_CurWeapon == 0)
                                {
                                    Game1.FPS.SwitchWeapons();
                                }                                
                                input.fps.AddAmmo(weapon.TYPE_RPG, 3);
                                m_SoundBank.GetCue("getbullets").Play();

                                //UNLOCK BITS
                                bool unlock = false;
                                // The unlock record is reread before testing slot 3, and saved,
                                // with the achievement sound and a 5 second message, only when the
                                // slot changes from locked to unlocked.
                                Game1.ReadUnlock(ref Game1.m_CurrentUnlocks);
                                if (Game1.m_CurrentUnlocks.Unlocked[3] == false)
                                {
                                    unlock = true;
                                    Game1.m_CurrentUnlocks.Unlocked[3] = true;
                                    Game1.m_AchevmentMessage = "RPG Weapon Unlocked!";
                                }

                                if (unlock)
                                {
                                    Game1.SaveUnlock(ref Game1.m_CurrentUnlocks);
                                    m_SoundBank.GetCue("achev").Play();                                    
                                    Game1.m_AchevmentMessTimer = 5.0f;
                                }
                            }
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Each prop is shared by every cabin, so its transform for this queue slot is set and the
        /// prop drawn right away before the next cabin overwrites it.
        /// </summary>
        public void Draw(int renderPass, int rqIndex)
        {
            for (int i = 0; i < NUM_CABINS; i++)
            {
                if (m_Cabins[i].render)
                {
                    // matTransform is a static also written by IntersectRay and IntersectSphere,
                    // so it is rebuilt from matRotate for each cabin.
                    matTransform = matRotate;                    
                    matTransform.Translation = m_Cabins[i].cabnPos;
                    if (i == 3)             //THE HUT WITH THE EXPLOSIVES
                    {
                        // The blown model appears only after the timer falls past -0.15. For
                        // example, if the blast happened at -0.003 with dt 0.05, the intact cabin
                        // still shows for about three more updates.
                        if (m_Cabins[i].blown == true && m_Cabins[i].timer < -0.15f)
                        {
                            m_CabinBlown.m_PropTransform[rqIndex] = matTransform;
                            m_CabinBlown.Draw(renderPass, rqIndex);
                        }
                        else
                        {
                            m_Model[m_Cabins[i].modelIndex].m_PropTransform[rqIndex] = matTransform;
                            m_Model[m_Cabins[i].modelIndex].Draw(renderPass, rqIndex);

                            //FIND OFFSET
                            matTransform.Translation = m_Cabins[i].cabnPos + vecBomb;
                            m_BombModel.m_PropTransform[rqIndex] = matTransform;
                            m_BombModel.Draw(renderPass, rqIndex);

                            //FIND OFFSET
                            matTransform.Translation = m_Cabins[i].cabnPos + vecSand;
                            m_SandBagsModel.m_PropTransform[rqIndex] = matTransform;
                            m_SandBagsModel.Draw(renderPass, rqIndex);

                        }                        
                    }
                    else
                    {
                        m_Model[m_Cabins[i].modelIndex].m_PropTransform[rqIndex] = matTransform;
                        m_Model[m_Cabins[i].modelIndex].Draw(renderPass, rqIndex);
                    }

                    // Crates are drawn at every cabin except 4, including cabin 3 before and after
                    // the blast, although pickups only work at cabins 0 to 2.
                    if (i != 4)
                    {
                        //FIND OFFSET
                        matTransform.Translation = m_Cabins[i].cabnPos + m_Cabins[i].ammoPos;
                        m_AmmoModel.m_PropTransform[rqIndex] = matTransform;
                        m_AmmoModel.Draw(renderPass, rqIndex);

                        //FIND OFFSET
                        matTransform = Matrix.CreateRotationY(0.25f);
                        matTransform.Translation = m_Cabins[i].cabnPos + m_Cabins[i].weapPos;
                        m_WeaponModel.m_PropTransform[rqIndex] = matTransform;
                        m_WeaponModel.Draw(renderPass, rqIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from 120000 squared so any visible cabin closer than that wins. With no visible
        /// cabin it returns 1.44e10 and leaves closestIndex at 0, so callers must check the
        /// distance before using the index.
        /// </summary>
        public static float DistanceSqr(ref Vector3 pos, ref int closestIndex)
        {
            closestIndex = 0;
            float closestDist = 120000.0f * 120000.0f;
            
            for (int i = 0; i < NUM_CABINS; i++)
            {
                if (m_Cabins[i].render)
                {
                    float test = (pos - m_Cabins[i].cabnPos).LengthSquared();
                    if (test < closestDist)
                    {
                        closestDist = test;
                        closestIndex = i;
                    }
                }
            }

            return closestDist;
        }

        /// <summary>
        /// Returns true at the first visible cabin, in index order, whose mesh reports a hit; that
        /// is not necessarily the nearest hit. normal and lineParam come from whichever prop
        /// reported it. Crates are not tested.
        /// </summary>
        public static bool IntersectRay(ref Vector3 pos, ref Vector3 dir, ref Vector3 normal, ref float lineParam)
        {
            //HOLD UNTIL RECALC DONE
            Game1.m_UpdateMutex.WaitOne();
            int rqIndexPrev = Game1.m_DataQueueUpdate;
            Game1.m_UpdateMutex.ReleaseMutex();
            
            for (int i = 0; i < NUM_CABINS; i++)
            {
                if (m_Cabins[i].render)
                {
                    //TRIMESH INTERSECTION WOO
                    matTransform = matRotate;
                    matTransform.Translation = m_Cabins[i].cabnPos;
                    bool result = false;
                    if (i == 3)                         //THE ONE WITH THE EXPLOSIVES
                    {
                        // Collision switches to the blown mesh as soon as blown is set, whereas
                        // Draw waits for the timer to pass -0.15.
                        if (m_Cabins[i].blown == true)
                        {
                            //JUST TEST IF LOCATION FOUND
                            result = m_CabinBlown.IntersectRay(ref pos, ref dir, ref normal, ref lineParam, ref matTransform);
                        }
                        else
                        {
                            matTransform.Translation = m_Cabins[i].cabnPos;
                            // For the intact cabin 3, the cabin, then the explosives, then the
                            // sandbags are tried, stopping at the first mesh that reports a hit.
                            result = m_Model[m_Cabins[i].modelIndex].IntersectRay(ref pos, ref dir, ref normal, ref lineParam, ref matTransform);
                            if (result == false)
                            {
                                matTransform.Translation = m_Cabins[i].cabnPos + vecBomb;
                                result = m_BombModel.IntersectRay(ref pos, ref dir, ref normal, ref lineParam, ref matTransform);
                                if (result == false)
                                {
                                    matTransform.Translation = m_Cabins[i].cabnPos + vecSand;
                                    result = (result || m_SandBagsModel.IntersectRay(ref pos, ref dir, ref normal, ref lineParam, ref matTransform));
                                }
                            }
                        }
                    }
                    else
                    {
                        result = m_Model[m_Cabins[i].modelIndex].IntersectRay(ref pos, ref dir, ref normal, ref lineParam, ref matTransform);
                    }
                    //break out and return result OK
                    if (result)
                    {
                        return true;
                    }
                }
            }            

            return false;
        }


        /// <summary>
        /// Shared static sphere; every call overwrites its center and radius before use.
        /// </summary>
        private static BoundingSphere tmpSphere = new BoundingSphere();
        /// <summary>
        /// Unlike the ray test, the intact cabin 3 tries all three of its meshes and ORs the
        /// results, so each can add contacts through normal, lineParam and numHit, with maxTest
        /// passed on. The method returns after the first visible cabin with any contact.
        /// </summary>
        public static bool IntersectSphere(ref Vector3 origin, float radius, ref Vector3[] normal, ref float[] lineParam, ref int numHit, int maxTest)
        {
            tmpSphere.Center = origin;
            tmpSphere.Radius = radius;

            for (int i = 0; i < NUM_CABINS; i++)
            {
                if (m_Cabins[i].render)
                {
                    //TRIMESH INTERSECTION WOO
                    matTransform = matRotate;
                    matTransform.Translation = m_Cabins[i].cabnPos;
                    bool result = false;
                    if (i == 3)                         //THE ONE WITH THE EXPLOSIVES
                    {
                        if (m_Cabins[i].blown == true)
                        {
                            //JUST TEST IF LOCATION FOUND
                            result = m_CabinBlown.IntersectSphere(ref tmpSphere, ref normal, ref lineParam, ref numHit, ref matTransform, maxTest);
                        }
                        else
                        {
                            matTransform.Translation = m_Cabins[i].cabnPos + vecBomb;
                            result = m_BombModel.IntersectSphere(ref tmpSphere, ref normal, ref lineParam, ref numHit, ref matTransform, maxTest);
                            matTransform.Translation = m_Cabins[i].cabnPos + vecSand;
                            result |= m_SandBagsModel.IntersectSphere(ref tmpSphere, ref normal, ref lineParam, ref numHit, ref matTransform, maxTest);
                            matTransform.Translation = m_Cabins[i].cabnPos;
                            result |= m_Model[m_Cabins[i].modelIndex].IntersectSphere(ref tmpSphere, ref normal, ref lineParam, ref numHit, ref matTransform, maxTest);
                        }
                    }
                    else
                    {
                        result = m_Model[m_Cabins[i].modelIndex].IntersectSphere(ref tmpSphere, ref normal, ref lineParam, ref numHit, ref matTransform, maxTest);
                    }
                    //break out and return result OK
                    if (result)
                    {
                        return true;
                    }
                }
            }

            return false;
        }        
    }
}
