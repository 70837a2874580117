/*
 * Turns gamepad, or keyboard and mouse, state into one per-frame input snapshot that game code
 * reads through static getters. Each call to Update ages the cooldown and vibration timers and
 * picks the controlling pad. It then fills local wants values from either the pad path or the
 * keyboard path. Finally it copies them all into the private static fields while holding
 * m_InputMutex, so the lock-taking getters never see half a frame. Initialize must run before
 * Update or any getter, because it creates that mutex and centres the mouse that mouse look
 * measures against. Menu flags and timers are public statics shared without the lock.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;


namespace fenvoTo.engine.input
{
    /// <summary>
    /// Snapshot fields are static and shared by every instance, while acceptInput and the two
    /// keyboard states belong to the instance whose Update runs.
    /// </summary>
    public class input
    {
        /// <summary>
        /// Published snapshot: written only by Update, SetJump and ClearThrow, each time while
        /// holding m_InputMutex, and read through the Get methods.
        /// </summary>
        private static bool fire   = false ;
        private static bool sighted= false;
        private static bool run    = false;
        private static bool use    = false;
        private static bool reload = false;
        private static bool jump   = false;
        private static bool crouch = false;
        private static bool grthrow= false;
        private static bool switchWeapons = false;
        private static Vector3 move   = new Vector3(0.0f, 0.0f, 0.0f);
        private static Vector3 look   = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Keyboard gate toggled by each release of Q; while false, the keyboard path publishes an
        /// empty snapshot with no movement, look or actions.
        /// </summary>
        private bool acceptInput = false;

        private static float m_MMTimer = 0;
        private static Vector3 m_MoveMultiplyer = new Vector3(0, 0, 0);

        /// <summary>
        /// Created by Initialize; every getter, setter and the publish step of Update take it, so
        /// none of them may run before Initialize.
        /// </summary>
        public static Mutex m_InputMutex;
        /// <summary>
        /// When true, moving runs by default and clicking the left stick or holding LeftShift
        /// walks; when false, those same inputs request running.
        /// </summary>
        public static bool m_AlwaysRun = true;
        /// <summary>
        /// Absolute right-stick deflections from the last pad gameplay frame, taken before the look
        /// curve, so each component lies in 0..1.
        /// </summary>
        public static Vector3 stickInput = new Vector3(0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Scales the cosh look-curve argument; at 0.75 a full stick push gives about 13.6 on X and
        /// 9.1 on Y.
        /// </summary>
        public static float m_StickSensitivity = 0.75f;
        /// <summary>
        /// Cooldowns count down by gameTime times a per-timer rate, and an action fires only while
        /// its timer is below zero, which then reloads it. For example, useTimer = 2.0 at rate
        /// 0.001 blocks the next use for 2000 units of gameTime.
        /// </summary>
        public static float useTimer = 0;
        public static float jumpTimer = 0;
        public static float crouchTimer = 0;
        public static float switchWepTimer = 0;
        public static float throwGRTimer = 0;
        /// <summary>
        /// Counts up instead of down and is zeroed whenever aiming is off, so it measures how long
        /// aim has been held; pad aim assist acts only below 0.4, which is 400 units at rate 0.001.
        /// </summary>
        public static float targetAssistTimer = 0;


        /// <summary>
        /// Multiplies right-stick Y, so at -1 pushing the stick up gives a negative look Y.
        /// </summary>
        public static float m_InvertY = -1.0f;
        /// <summary>
        /// Set to the first pad that presses Start, or to the first index when Enter confirms on
        /// the keyboard; vibration calls also target it.
        /// </summary>
        public static PlayerIndex controllingPlayer;
        /// <summary>
        /// Menu outputs are cleared and refilled on each menu frame by Update outside the mutex;
        /// scroll is +1 for up and -1 for down, or the raw stick Y on a pad.
        /// </summary>
        public static float m_MenuScroll = 0;
        public static float m_MenuRoll = 0;
        public static bool m_MenuSelect = false;
        public static bool m_MenuBack = false;
        public static bool m_MenuOpen = false;
        public static bool m_MenuExit = false;
        /// <summary>
        /// Stays false until a player is chosen; while it is false, Update returns early and
        /// publishes nothing.
        /// </summary>
        public static bool m_ControllerSet = false;

        public static bool m_AimAssist = true;

        public static Vector3 m_SoftTargetInfluence = Vector3.Zero;

        /// <summary>
        /// Holds the right-stick look after Y inversion but before the curve, keeping its sign,
        /// unlike stickInput.
        /// </summary>
        public static Vector2 newInputTest = Vector2.Zero;

        /// <summary>
        /// Repeat delay shared by pad menus, keyboard menus and the keyboard use key; it decays at
        /// 0.005 per unit of gameTime, so 1.5 lasts 300 units.
        /// </summary>
        public static float inputTimer = 0;

        /// <summary>
        /// Each getter copies one field while holding m_InputMutex, so it returns a value from a
        /// single completed Update and blocks while Update is publishing.
        /// </summary>
        public static bool GetCrouch()
        {
            m_InputMutex.WaitOne();
            bool returnVal;
            returnVal = crouch;
            m_InputMutex.ReleaseMutex();
            return returnVal;
        }
        public static bool GetJump()
        {
            m_InputMutex.WaitOne();
            bool returnVal;
            returnVal = jump;
            m_InputMutex.ReleaseMutex();
            return returnVal;
        }
        /// <summary>
        /// Lets game code overwrite the jump flag between updates, for example to consume a jump;
        /// the next Update replaces it with fresh input.
        /// </summary>
        public static void SetJump(bool j)
        {
            m_InputMutex.WaitOne();
            jump = j;
            m_InputMutex.ReleaseMutex();
        }
        public static bool GetThrow()
        {
            m_InputMutex.WaitOne();
            bool returnVal;
            returnVal = grthrow;
            m_InputMutex.ReleaseMutex();
            return returnVal;
        }
        /// <summary>
        /// Clears a throw so it is not acted on twice before the next Update republishes the flag.
        /// </summary>
        public static void ClearThrow()
        {
            m_InputMutex.WaitOne();
            grthrow = false;
            m_InputMutex.ReleaseMutex();
        }
        public static bool GetReload()
        {
            m_InputMutex.WaitOne();
            bool returnVal;
            returnVal = reload;
            m_InputMutex.ReleaseMutex();
            return returnVal;
        }
        public static bool GetFire()
        {
            m_InputMutex.WaitOne();
            bool rv;
            rv = fire;
            m_InputMutex.ReleaseMutex();
            return rv;
        }
        public static bool GetSwitchWep()
        {
            m_InputMutex.WaitOne();
            bool returnVal;
            returnVal = switchWeapons;
            m_InputMutex.ReleaseMutex();
            return returnVal;
        }
        public static bool GetRun()
        {
            
            m_InputMutex.WaitOne();
            Boolean returnVal = run;
            m_InputMutex.ReleaseMutex();
            return returnVal;
        }
        public static bool GetSighted()
        {
            m_InputMutex.WaitOne();
            bool rv;
            rv = sighted;
            m_InputMutex.ReleaseMutex();
            return rv;
        }
        public static bool GetUse()
        {
            m_InputMutex.WaitOne();
            bool returnVal;
            returnVal = use;
            m_InputMutex.ReleaseMutex();
            return returnVal;
        }
        /// <summary>
        /// Vector3 is a struct, so the caller gets a copy taken under the lock, and later publishes
        /// do not change it.
        /// </summary>
        public static Vector3 GetMove()
        {
            m_InputMutex.WaitOne();
            Vector3 returnVal;
            returnVal = move;
            m_InputMutex.ReleaseMutex();
            return returnVal;
        }
        public static Vector3 GetLook()
        {
            m_InputMutex.WaitOne();
            Vector3 returnVal;
            returnVal = look;
            m_InputMutex.ReleaseMutex();
            return returnVal;
        }
        public static float m_CVTimer = 0;
        public static float m_CVLeft = 0;
        public static float m_CVRight = 0;
        /// <summary>
        /// Starts both motors at once and arms m_CVTimer. Update turns the motors off once that
        /// timer, decaying at 0.00085 per unit of gameTime, drops below zero, so t = 1 lasts about
        /// 1176 units. This method does not take the mutex.
        /// </summary>
        public static void SetControllerVibration(float t, float l, float r)
        {
            m_CVTimer = t;
            m_CVLeft = l;
            m_CVRight = r;

            GamePad.SetVibration(controllingPlayer, m_CVLeft, m_CVRight);
        }


        /// <summary>
        /// Priming oldState keeps a key already held at start from counting as a release on the
        /// first frame. The mouse is centred at 100,100, the point that mouse look measures offsets
        /// from.
        /// </summary>
        public void Initialize()
        {
            acceptInput = false;
            run = false;
            use = false;
            oldState = Keyboard.GetState();

            Mouse.SetPosition(100, 100);
            m_InputMutex = new Mutex();
        }



        KeyboardState newState;
        KeyboardState oldState;

        public static float eTime = 0;
        public static float divisor = 254;
        /// <summary>
        /// gameTime is subtracted from every cooldown, so it is treated as the time since the
        /// previous call. All work goes into local wants values, which are copied to the shared
        /// snapshot in one locked block at the end; the early returns skip that block and leave the
        /// old snapshot in place.
        /// </summary>
        public void Update(float gameTime)
        {
            Boolean wantsReload = false;
            Boolean wantsSwitchWeapons = false;
            Boolean wantsGrenadeThrow = false;
            Boolean wantsUse   = false;
            Boolean wantsJump  = false;
            Boolean wantsCrouch= false;
            Boolean wantsRun   = false;
            Boolean wantsFire  = false;
            Boolean wantsSighted = false;
            Vector3 wantsMove  = new Vector3(0, 0, 0);
            Vector3 wantsLook  = new Vector3(0, 0, 0);
            // Rates differ per timer: crouchTimer decays ten times faster than jumpTimer, so its
            // 2.5 reload lasts 250 units while a jump's 2.0 lasts 2000.
            inputTimer -= gameTime * 0.005f;
            jumpTimer -= gameTime * 0.001f;
            useTimer -= gameTime * 0.001f;
            crouchTimer -= gameTime * 0.01f;
            switchWepTimer -= gameTime * 0.001f;
            throwGRTimer -= gameTime * 0.001f;
            targetAssistTimer += gameTime * 0.001f;
            m_CVTimer -= gameTime * 0.00085f;

            // Once the vibration timer has run out, the motors are set to zero again on every
            // call, not just once.
            if (m_CVTimer < 0)
            {
                GamePad.SetVibration(controllingPlayer, 0, 0);
            }

            // Read with the previous controllingPlayer, before the selection loop below may change
            // it; this state alone decides between the pad and keyboard paths.
            GamePadState controllerState = GamePad.GetState(controllingPlayer);
            // Until a pad presses Start, nothing else is read and the snapshot is left unchanged.
            // The first pad found with Start held becomes the controlling player and picks the
            // storage device. Without a connected pad, the keyboard path below picks it on Enter.
            if (!m_ControllerSet)
            {
                // Reset to the first index so that a keyboard-only start uses it; the loop checks
                // pads in rising order, so the lowest index holding Start wins.
                controllingPlayer = (PlayerIndex)0;
                for (PlayerIndex player = (PlayerIndex)0; player <= PlayerIndex.Four; player++)
                {
                    GamePadState padState = GamePad.GetState(player);
                    if (padState.Buttons.Start == ButtonState.Pressed)
                    {
                        controllingPlayer = player;
                        m_ControllerSet = true;
                        Game1.SetStorageDevice(controllingPlayer);
                        
                        return;
                    }
                }
                // No pad pressed Start: if the pad read above is connected, keep waiting;
                // otherwise fall through to the keyboard path, which can choose a player with
                // Enter.
                if (controllerState.IsConnected)
                {
                    return;
                }

            }
            if (controllerState.IsConnected)
            {

                // All menu outputs are cleared first so that an action lasts one frame. The
                // gameplay wants stay at their defaults, so the snapshot holds no movement or
                // actions while a menu is up.
                if (Program.GetGame().InMenu)
                {
                    m_MenuScroll = 0;
                    m_MenuRoll = 0;
                    m_MenuSelect = false;
                    m_MenuBack = false;
                    m_MenuOpen = false;
                    m_MenuExit = false;

                    if (inputTimer < 0)
                    {
                        m_MenuScroll = GamePad.GetState(controllingPlayer).ThumbSticks.Left.Y;
                        m_MenuSelect = GamePad.GetState( controllingPlayer).IsButtonDown(Buttons.A);
                        m_MenuBack = GamePad.GetState(controllingPlayer).IsButtonDown(Buttons.B);

                        // The D-pad overrides the stick and the A and B buttons. Only the first
                        // pressed direction in the order up, down, right, left counts; right acts
                        // as select and left as back.
                        if (GamePad.GetState(controllingPlayer).DPad.Up == ButtonState.Pressed)
                        {
                            m_MenuScroll = 1.0f;
                        }
                        else if (GamePad.GetState(controllingPlayer).DPad.Down == ButtonState.Pressed)
                        {
                            m_MenuScroll = -1.0f;
                        }
                        else if (GamePad.GetState(controllingPlayer).DPad.Right == ButtonState.Pressed)
                        {
                            m_MenuSelect = true;
                        }
                        else if (GamePad.GetState(controllingPlayer).DPad.Left == ButtonState.Pressed)
                        {
                            m_MenuBack = true;
                        }
                        // Any menu action arms the 1.5 delay, which is 300 units, so a held button
                        // repeats at that pace; only a stick resting at exactly zero avoids arming
                        // it.
                        if (m_MenuSelect || m_MenuBack || m_MenuScroll != 0)
                        {
                            inputTimer = 1.5f;
                        }
                    }

                    // Roll follows the right stick on every frame, outside the repeat delay.
                    m_MenuRoll = GamePad.GetState(controllingPlayer).ThumbSticks.Right.X;
                }
                else
                {
                    // Back or Start asks for the menu; the flag is level-based and stays true
                    // while either is held.
                    m_MenuOpen = GamePad.GetState(controllingPlayer).IsButtonDown(Buttons.Back);
                    m_MenuOpen |= GamePad.GetState(controllingPlayer).IsButtonDown(Buttons.Start);

                    // Left stick X strafes and its Y drives Z, so pushing up moves along +Z; move
                    // Y stays zero.
                    wantsMove.X = GamePad.GetState(controllingPlayer).ThumbSticks.Left.X;
                    wantsMove.Z = GamePad.GetState(controllingPlayer).ThumbSticks.Left.Y;

                    wantsLook.X = GamePad.GetState(controllingPlayer).ThumbSticks.Right.X;
                    wantsLook.Y = GamePad.GetState(controllingPlayer).ThumbSticks.Right.Y * m_InvertY;

                    newInputTest.X = GamePad.GetState(controllingPlayer).ThumbSticks.Right.X;
                    newInputTest.Y = GamePad.GetState(controllingPlayer).ThumbSticks.Right.Y * m_InvertY;

                    // Reload is reported on every frame that X is held, with no cooldown.
                    wantsReload = GamePad.GetState(controllingPlayer).IsButtonDown(Buttons.X);
                    wantsJump = GamePad.GetState(controllingPlayer).IsButtonDown(Buttons.A);
                    // Press-with-cooldown pattern, also used for use, weapon switch, grenade and
                    // crouch: the flag is true only on a frame where the timer has expired, and
                    // that reloads it. A held button therefore repeats once per cooldown, here
                    // every 2000 units.
                    if (jumpTimer < 0 && wantsJump != false)
                    {
                        jumpTimer = 2.0f;
                    }
                    else
                    {
                        wantsJump = false;
                    }
                    wantsUse = GamePad.GetState(controllingPlayer).IsButtonDown(Buttons.Y);
                    if (useTimer < 0 && wantsUse != false)
                    {
                        useTimer = 2.0f;
                    }
                    else
                    {
                        wantsUse = false;
                    }
                    wantsSwitchWeapons = GamePad.GetState(controllingPlayer).IsButtonDown(Buttons.LeftShoulder);
                    if (switchWepTimer < 0 && wantsSwitchWeapons != false)
                    {
                        switchWepTimer = 2.5f;
                    }
                    else
                    {
                        wantsSwitchWeapons = false;
                    }
                    wantsGrenadeThrow = GamePad.GetState(controllingPlayer).IsButtonDown(Buttons.RightShoulder);
                    if (throwGRTimer < 0 && wantsGrenadeThrow != false)
                    {
                        throwGRTimer = 2.5f;
                    }
                    else
                    {
                        wantsGrenadeThrow = false;
                    }

                    wantsCrouch = GamePad.GetState(controllingPlayer).IsButtonDown(Buttons.RightStick);
                    if (wantsCrouch && crouchTimer < 0)
                    {
                        crouchTimer = 2.5f;
                    }
                    else
                    {
                        wantsCrouch = false;
                    }

                    wantsRun = GamePad.GetState(controllingPlayer).IsButtonDown(Buttons.LeftStick);
                    // Run?
                    if (m_AlwaysRun)
                    {
                        // With always-run, the stick click inverts the request, so the player runs
                        // unless the left stick is pressed in. Firing, aiming or standing still
                        // then cancel running.
                        wantsRun = !wantsRun;
                        wantsFire = GamePad.GetState( controllingPlayer).IsButtonDown(Buttons.RightTrigger);
                        wantsSighted = GamePad.GetState( controllingPlayer).IsButtonDown(Buttons.LeftTrigger);
                        if (wantsSighted || wantsFire)
                        {
                            wantsRun = false;
                        }
                        // Releasing the aim trigger restarts the aim-assist window.
                        if (!wantsSighted) targetAssistTimer = 0;
                        if (wantsMove.LengthSquared() == 0)
                        {
                            wantsRun = false;
                        }

                    }
                    else if (wantsRun == false)
                    {
                        // Without always-run, the triggers are read only when not running, so
                        // holding the stick click to run leaves fire and aim false and does not
                        // reset targetAssistTimer.
                        wantsFire = GamePad.GetState( controllingPlayer).IsButtonDown(Buttons.RightTrigger);
                        wantsSighted = GamePad.GetState( controllingPlayer).IsButtonDown(Buttons.LeftTrigger);
                        if (!wantsSighted) targetAssistTimer = 0;
                    }

                    float gstick_mod = 1.0f;

                    if (render.badguy.m_SoftTarget > 0.95f)
                    {
                        gstick_mod = (0.95f - render.badguy.m_SoftTarget) * 6.67f;
                        if (gstick_mod < 0.25f)
                        {
                            gstick_mod = 0.25f;
                        }
                    }

                    // Signs are saved and only the magnitudes are curved, because cosh is even and
                    // would lose the direction.
                    float rawLookX;
                    float rawLookY;
                    rawLookX = wantsLook.X;
                    rawLookY = wantsLook.Y;
                    wantsLook.X = Math.Abs(wantsLook.X);
                    wantsLook.Y = Math.Abs(wantsLook.Y);
                    stickInput = wantsLook;

                    // cosh(a) - 1 is zero at rest and grows fast. With sensitivity 0.75, X uses a
                    // = 3.375 times deflection, so half deflection gives about 1.8 and full
                    // deflection about 13.6; Y uses 3.0 per unit and reaches about 9.1.
                    wantsLook.X = (float)(Math.Cosh(wantsLook.X * 0.5f * (9.0f * m_StickSensitivity)) - 1);
                    wantsLook.Y = (float)(Math.Cosh(wantsLook.Y * 0.5f * (8.0f * m_StickSensitivity)) - 1);
                    if (rawLookX < 0)
                    {
                        wantsLook.X = wantsLook.X * -1;
                    }
                    if (rawLookY < 0)
                    {
                        wantsLook.Y = wantsLook.Y * -1;
                    }

                    // Assist needs the option on, the trigger held, under 0.4 of hold time and
                    // render.badguy.m_SoftTarget above 0.98. It adds 42 times the components of
                    // render.badguy.m_SoftTargetVec to the curved look, with signs chosen from
                    // render.badguy.m_SoftTargetVecTo.
                    if (m_AimAssist && wantsSighted != false && targetAssistTimer < 0.4f && render.badguy.m_SoftTarget > 0.98)
                    {
                        if (render.badguy.m_SoftTargetVecTo.Z > 0.0f)
                            wantsLook.X -= (render.badguy.m_SoftTargetVec.X * 42);
                        else
                            wantsLook.X += (render.badguy.m_SoftTargetVec.X * 42);

                        if (render.badguy.m_SoftTargetVecTo.X > 0.0f)
                            wantsLook.X += (render.badguy.m_SoftTargetVec.Z * 42);
                        else
                            wantsLook.X -= (render.badguy.m_SoftTargetVec.Z * 42);

                        wantsLook.Y += (render.badguy.m_SoftTargetVec.Y * 42);
                    }
                    else if (wantsSighted)
                    {
                        // Aiming without assist quarters the curved rate, so a full horizontal
                        // push drops from about 13.6 to 3.4.
                        wantsLook.X = wantsLook.X * 0.25f;
                        wantsLook.Y = wantsLook.Y * 0.25f;
                    }
                }

            }
            else
            {
                // Update the current state of the input devices 
                newState = Keyboard.GetState();
                wantsMove.X = 0;
                wantsMove.Y = 0;
                wantsMove.Z = 0;
                wantsLook.X = 0;
                wantsLook.Y = 0;
                wantsLook.Z = 0;

                // Q toggles on release: the key must be down in the previous state and up in this
                // one, which relies on oldState being updated at the end of each call.
                if (acceptInput == false && oldState.IsKeyDown(Keys.Q) == true && newState.IsKeyDown(Keys.Q) == false)
                {
                    acceptInput = true;
                }
                else if (acceptInput == true && oldState.IsKeyDown(Keys.Q) == true && newState.IsKeyDown(Keys.Q) == false)
                {
                    acceptInput = false;
                }
                if (acceptInput)
                {

                    // Releasing Enter picks the first player index and its storage device. The
                    // early return saves oldState first so release detection keeps working, and it
                    // publishes nothing.
                    if (!m_ControllerSet)
                    {
                        controllingPlayer = (PlayerIndex)(0);
                        if (oldState.IsKeyDown(Keys.Enter) && newState.IsKeyDown(Keys.Enter) == false)
                        {
                            m_ControllerSet = true;
                            Game1.SetStorageDevice(controllingPlayer);
                        }
                        oldState = newState;
                        return;
                    }
                    else
                    {
                        if (Program.GetGame().InMenu)
                        {
                            m_MenuScroll = 0;
                            m_MenuRoll = 0;
                            m_MenuSelect = false;
                            m_MenuBack = false;
                            m_MenuOpen = false;
                            // The keyboard menu rearms its 0.75 delay whenever it expires, pressed
                            // or not, so keys are sampled once per 150 units and a short tap can
                            // fall between samples.
                            if (inputTimer < 0)
                            {
                                inputTimer = 0.75f;
                                if (newState.IsKeyDown(Keys.Down))
                                {
                                    m_MenuScroll = -1;
                                }
                                // Up is checked after Down, so Up wins when both are held.
                                if (newState.IsKeyDown(Keys.Up))
                                {
                                    m_MenuScroll = 1;
                                }

                                m_MenuSelect = newState.IsKeyDown(Keys.Enter);
                                m_MenuBack = newState.IsKeyDown(Keys.Back);
                            }

                            // Roll is read on every menu frame: Right gives -1 and Left gives +1,
                            // the opposite pairing to the pad's right-stick X.
                            if (newState.IsKeyDown(Keys.Right))
                            {
                                m_MenuRoll = -1;
                            }
                            else if (newState.IsKeyDown(Keys.Left))
                            {
                                m_MenuRoll = 1;
                            }

                        }
                        else
                        {

                            // Use shares inputTimer with the menus and rearms it to 2.0, so a menu
                            // opened soon after a use also waits up to 400 units for input.
                            if (newState.IsKeyDown(Keys.F) && inputTimer < 0)
                            {
                                inputTimer = 2.0f;
                                wantsUse = true;
                            }
                            if (newState.IsKeyDown(Keys.R))
                            {
                                wantsReload = true;
                            }
                            if (newState.IsKeyDown(Keys.F1) && switchWepTimer < 0)
                            {
                                switchWepTimer = 2.5f;
                                wantsSwitchWeapons = true;
                            }
                            else
                            {
                                wantsSwitchWeapons = false;
                            }
                            // Unlike on the pad, jump repeats on every frame Space is held, with
                            // no cooldown.
                            if (newState.IsKeyDown(Keys.Space))
                            {
                                wantsJump = true;
                            }
                            if (newState.IsKeyDown(Keys.C) && crouchTimer < 0)
                            {
                                crouchTimer = 2.0f;
                                wantsCrouch = true;
                            }
                            if (newState.IsKeyDown(Keys.G) && throwGRTimer < 0)
                            {
                                throwGRTimer = 2.0f;
                                wantsGrenadeThrow = true;
                            }
                            // Escape sets the menu request, which stays set until the menu branch
                            // clears it.
                            if (newState.IsKeyDown(Keys.Escape))
                            {
                                m_MenuOpen = newState.IsKeyDown(Keys.Escape);
                            }

                            // W beats S and A beats D when both keys of a pair are held; keys give
                            // full values, so a diagonal has length about 1.41.
                            if (newState.IsKeyDown(Keys.W))
                            {
                                wantsMove.Z = 1.0f;
                            }
                            else if (newState.IsKeyDown(Keys.S))
                            {
                                wantsMove.Z = -1.0f;
                            }
                            if (newState.IsKeyDown(Keys.A))
                            {
                                wantsMove.X = -1.0f;
                            }
                            else if (newState.IsKeyDown(Keys.D))
                            {
                                wantsMove.X = 1.0f;
                            }
                            // With always-run, moving runs unless LeftShift is held, and standing
                            // still never runs.
                            if (m_AlwaysRun)
                            {
                                if (newState.IsKeyDown(Keys.LeftShift))
                                {
                                    wantsRun = false;
                                }
                                else if (wantsMove.LengthSquared() == 0)
                                {
                                    wantsRun = false;
                                }
                                else
                                {
                                    wantsRun = true;
                                }
                            }
                            else
                            {
                                if (newState.IsKeyDown(Keys.LeftShift))
                                {
                                    wantsRun = true;
                                }
                            }

                            // Mouse buttons
                            MouseState mouseState = Mouse.GetState();
                            if (mouseState.LeftButton == ButtonState.Pressed)
                            {
                                wantsFire = true;
                            }

                            // The right button aims and cancels running; without it, the
                            // aim-assist hold time restarts.
                            if (mouseState.RightButton == ButtonState.Pressed)
                            {
                                wantsSighted = true;
                                wantsRun = false;
                            }
                            else
                            {
                                targetAssistTimer = 0;
                            }


                            // Mouse look is the cursor offset from the centre point 100,100; for
                            // example, a cursor at 130,95 gives a look of 30,-5.
                            wantsLook.X = mouseState.X - 100;
                            wantsLook.Y = mouseState.Y - 100;
                            // Early in an aim with a strong soft target, the target value is
                            // cleared, which also makes the halving below skip this frame.
                            if (wantsSighted && targetAssistTimer < 0.5f && render.badguy.m_SoftTarget > 0.98)
                            {
                                render.badguy.m_SoftTarget = 0;
                            }


                            if (wantsLook.LengthSquared() != 0)
                            {

                                // Aiming scales mouse look by 0.15, so the 30-pixel move above
                                // becomes 4.5.
                                if (wantsSighted)
                                {
                                    wantsLook.X = wantsLook.X * 0.15f;
                                    wantsLook.Y = wantsLook.Y * 0.15f;
                                }

                                // Re-centring after each move keeps the next frame's offset
                                // relative to the centre.
                                Mouse.SetPosition(100, 100);
                            }

                            if (render.badguy.m_SoftTarget > 0.98)
                            {
                                // A strong soft target halves mouse look.
                                wantsLook = wantsLook * 0.5f;
                            }
                        }
                    }
                }
                // Keeps this frame's keys for next frame's release checks on Q and Enter.
                oldState = newState;

            }

            // All snapshot fields are written in one critical section, so a getter sees either all
            // of this frame's values or all of the last frame's.
            m_InputMutex.WaitOne();
            reload         = wantsReload;
            switchWeapons  = wantsSwitchWeapons;
            grthrow        = wantsGrenadeThrow;
            use            = wantsUse;
            jump           = wantsJump;
            crouch         = wantsCrouch;
            run            = wantsRun;
            fire           = wantsFire;
            sighted        = wantsSighted;
            move           = wantsMove;
            look           = wantsLook;

            m_SoftTargetInfluence = Vector3.Zero;

            // On this helicopter route, jump, aim and weapon switching are forced off, and firing
            // is also forced off for the first route points, in the same locked frame.
            if (render.helicopter.m_CurrentRoute == render.helicopter.m_Route3)
            {

                jump = false;
                sighted = false;
                switchWeapons = false;
                if (render.helicopter.m_RouteIndex <= 1)
                {
                    fire = false;
                }
            }
            m_InputMutex.ReleaseMutex();
        }
        /// <summary>
        /// Reads the keyboard state kept by the last keyboard-path update; while a pad is
        /// connected, newState is not refreshed. This method does not take the mutex.
        /// </summary>
        public bool IsKeyDown(Keys key)
        {
            return this.newState.IsKeyDown(key);
        }
    }
}
