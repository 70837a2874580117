/*
 * Drives a live game through a scripted gamepad and checks the player's state in a mission through
 * static game fields and, where they are private, reflection. Each test starts with PlayerMission,
 * for the ride in on the helicopter, or with PlayerOnFoot, which builds on it by skipping to the
 * landing pad and stepping off. PlayerStand and PlayerGunner then place the player.
 * PlayerAtFrameEdge makes direct state changes while holding the update mutex, so they land
 * between two update iterations. PlayerPressUntil and PlayerWaitIdle pace the pad input against
 * that running loop. Static switches such as input.m_AlwaysRun and input.m_AimAssist are shared by
 * every test, so a test that clears one sets it back in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;
using Xunit.Sdk;
using fenvoTo.engine.input;
using fenvoTo.engine.render;

namespace fenvoTo.Tests
{
    /// <summary>
    /// The player's own jobs in a mission: the helicopter ride in and its skip, the step-off and
    /// the crash, then on foot moving, looking, jumping, crouching, running, firing, reloading,
    /// aiming and switching weapons.
    /// </summary>
    public partial class Jobs
    {
        /// <summary>Where the on-foot tests stand: open, walkable ground near the landing pad.</summary>
        private static readonly Vector3 s_PlayerField = new Vector3(13000.0f, 380.0f, 49000.0f);

        [Fact]
        public void J13_TheHelicopterCarriesThePlayerInAndYSkipsTheIntro()
        {
            PlayerMission();
            helicopter huey = Play.Game.Huey;
            // Route0 is the ride in and Route1 the route after the step-off (J14), so this
            // confirms the mission began with the ride.
            Assert.Same(helicopter.m_Route0, helicopter.m_CurrentRoute);
            Assert.True(huey.m_AttachedToHuey);
            // The search starts from mark 0 rather than a fresh Play.Mark, so a prompt drawn
            // before this call also counts.
            Play.WaitForText("Press Y To Skip Intro [White]", 0, 30);
            // The route index counts down along the route, so a value below 13 means the first
            // waypoint is behind; the skip in the next step drives it below zero.
            Play.WaitFor(() => helicopter.m_RouteIndex < 13, "the ride to pass its first waypoint");
            // While attached, the player's position must stay within 60 units of the helicopter
            // position plus its seat offset.
            Assert.True((fps.m_Pos - huey.m_HeliPos - huey.m_HeliOffset).Length() < 60.0f);

            // Presses are at least 2100 ms apart, so a press on an edge-read button is not lost
            // inside the button's cooldown.
            PlayerPressUntil("Y", () => helicopter.m_RouteIndex < 0, "the skip to the landing pad", 2100);
            Assert.True((huey.m_HeliPos - helicopter.m_Route0[0]).Length() < 256.0f);
            // m_Intro is a private static Cue on Game1, read by reflection; the skip must also
            // stop the intro sound.
            Assert.True(Play.Get<Cue>(typeof(Game1), "m_Intro").IsStopped);
            Play.WaitFor(() => Game1.m_ButtonMessage[Game1.m_DataQueueUpdate] == "", "the prompt to go");
        }

        [Fact]
        public void J13_RidingTheLookStaysWithinTheSeatLimits()
        {
            PlayerMission();
            // The seated limits checked here are yaw 0.35π (63°), pitch down -0.25π (-45°) and
            // pitch up 0.05π (9°), each with a 0.001 tolerance.
            Play.Pad("RightThumbstickLeft 120");
            Play.WaitFor(() => fps.m_YawAttached >= Math.PI * 0.35f - 0.001f, "the yaw to reach its limit");
            Play.Pad("RightThumbstickDown 150");
            Play.WaitFor(() => fps.m_PitchAttached <= -Math.PI * 0.25f + 0.001f, "the pitch to reach its lower limit");
            Play.Pad("RightThumbstickUp 150");
            Play.WaitFor(() => fps.m_PitchAttached >= Math.PI * 0.05f - 0.001f, "the pitch to reach its upper limit");
            // Holding the stick past the limits must not push either angle beyond them.
            Assert.True(fps.m_YawAttached <= Math.PI * 0.35f + 0.001f);
            Assert.True(fps.m_PitchAttached <= Math.PI * 0.05f + 0.001f);
        }

        [Fact]
        public void J14_TheHelicopterSetsThePlayerDownThenIsShotDownAndCrashes()
        {
            PlayerMission();
            helicopter huey = Play.Game.Huey;
            PlayerPressUntil("Y", () => helicopter.m_RouteIndex < 0, "the skip to the landing pad", 2100);
            Play.WaitFor(() => !huey.m_AttachedToHuey, "the step-off", 30);
            Assert.Same(helicopter.m_Route1, helicopter.m_CurrentRoute);
            // A move timer still above 5 right after the step-off shows that the player is held in
            // place after landing.
            Assert.True(fps.m_MoveTimer > 5.0f);
            Assert.True(fps.m_AcceptInput);

            Play.WaitFor(() => helicopter.m_ShootDown, "the shoot-down", 90);
            Assert.True(rpg.m_RPGHeliExplode < 3);
            // The height at the shoot-down is recorded so the crash can be shown to be lower.
            float high = huey.m_HeliPos.Y;
            Play.WaitFor(() => helicopter.m_DrawCrash, "the crash", 90);
            Assert.True(huey.m_HeliCrashed);
            Assert.True(huey.m_HeliPos.Y < high);
            Play.WaitFor(() => Game1.m_PilotTutorial == 1, "the pilot tutorial", 30);
            // The tutorial counter goes from 1 (shown) to 2 (passed) only on an A press, so A is
            // pressed until it moves.
            PlayerPressUntil("A", () => Game1.m_PilotTutorial == 2, "the tutorial to be passed", 2100);
            Play.WaitFor(() => Game1.m_ButtonMessage[Game1.m_DataQueueUpdate].StartsWith("Pilot Health: "), "the pilot's health");
        }

        [Fact]
        public void J15_TheLeftStickWalksThePlayerWhereHeLooks()
        {
            PlayerOnFoot();
            // The target lies at +X and -Z in equal parts, a 45° heading on flat ground.
            PlayerStand(s_PlayerField, s_PlayerField + new Vector3(1000.0f, 0.0f, -1000.0f));
            Vector3 from = fps.m_Pos;
            // The look direction is taken before the walk so the step can be compared with it.
            Vector3 look = fps.GetLookDirNorm();
            Play.Pad("LeftThumbstickUp 40");
            // Only horizontal distance is measured, so a change in terrain height cannot count as
            // walking.
            Play.WaitFor(() => PlayerFlat(fps.m_Pos - from).Length() > 200.0f, "the player to walk");
            Vector3 step = PlayerFlat(fps.m_Pos - from);
            step.Normalize();
            // A dot product above 0.95 keeps the walk within about 18° of the flat look direction.
            Assert.True(Vector3.Dot(step, PlayerFlat(look)) > 0.95f);
        }

        [Fact]
        public void J15_TheStickIsIgnoredAfterTheStepOffAndTheMapEdgeStopsTheWalk()
        {
            // With spent false the step-off move timer is still running, so the stick must move
            // nothing.
            PlayerOnFoot(false);
            Vector3 from = fps.m_Pos;
            Play.Pad("LeftThumbstickUp 40");
            PlayerWaitIdle();
            Assert.True(fps.m_MoveTimer > 0.0f);
            Assert.True(PlayerFlat(fps.m_Pos - from).Length() < 1.0f);

            // The timer is cleared under the update mutex so the update thread sees the change at
            // the start of an iteration.
            PlayerAtFrameEdge(() => fps.m_MoveTimer = 0.0f);
            Vector3 edge = new Vector3(400.0f, 380.0f, 49000.0f);
            // The player stands at X = 400 facing -X, toward the map edge.
            PlayerStand(edge, edge - Vector3.UnitX * 1000.0f);
            Play.Pad("LeftThumbstickUp 90");
            Play.WaitFor(() => fps.m_Pos.X < 200.0f, "the player to reach the edge");
            PlayerWaitIdle();
            // After the stick is released the player must still be at X ≥ 128, so the edge stops
            // the walk there.
            Assert.True(fps.m_Pos.X >= 128.0f);
        }

        [Fact]
        public void J16_TheRightStickTurnsAndTiltsTheView()
        {
            PlayerOnFoot();
            // Looking along +X gives PlayerStand a yaw of atan2(0, 1) = 0.
            PlayerStand(s_PlayerField, s_PlayerField + Vector3.UnitX * 1000.0f);
            float yaw = Game1.FPS.GetYaw();
            float pitch = Game1.FPS.GetPitch();
            Play.Pad("RightThumbstickRight 20");
            Play.WaitFor(() => Math.Abs(Game1.FPS.GetYaw() - yaw) > 0.1f, "the view to turn");
            PlayerWaitIdle();
            // Turning right from yaw 0 goes below zero and wraps to just under 2π, so the yaw must
            // now be above π.
            Assert.True(Game1.FPS.GetYaw() > Math.PI);
            // A sideways turn must leave the pitch unchanged to three decimals.
            Assert.Equal(pitch, Game1.FPS.GetPitch(), 3);

            Play.Pad("RightThumbstickDown 20");
            Play.WaitFor(() => Game1.FPS.GetPitch() < pitch - 0.1f, "the view to tilt down");
            PlayerWaitIdle();
            Assert.True(fps.GetLookDirNorm().Y < -0.1f);
        }

        [Fact]
        public void J16_PitchStopsAtItsLimitsAndYawWrapsAround()
        {
            PlayerOnFoot();
            PlayerStand(s_PlayerField, s_PlayerField + Vector3.UnitX * 1000.0f);
            Play.Pad("RightThumbstickUp 120");
            // On foot the pitch limits are 0.3π up and -0.35π down, wider than the seated ones in
            // J13.
            Play.WaitFor(() => Game1.FPS.GetPitch() >= Math.PI * 0.3f - 0.001f, "the pitch to reach its upper limit");
            Play.Pad("RightThumbstickDown 200");
            Play.WaitFor(() => Game1.FPS.GetPitch() <= -Math.PI * 0.35f + 0.001f, "the pitch to reach its lower limit");
            PlayerWaitIdle();
            Assert.True(Game1.FPS.GetPitch() >= -Math.PI * 0.35f - 0.001f);

            // A direction of (cos 0.2, 0, sin 0.2) gives atan2(-sin 0.2, cos 0.2) = -0.2, which
            // PlayerStand wraps to 2π - 0.2, just under a full turn.
            PlayerStand(s_PlayerField, s_PlayerField + new Vector3((float)Math.Cos(0.2), 0.0f, (float)Math.Sin(0.2)) * 1000.0f);
            Assert.True(Game1.FPS.GetYaw() > Math.PI * 2.0 - 0.21);
            Play.Pad("RightThumbstickLeft 30");
            // Turning left raises the yaw past 2π, so it must come back as a small value; a value
            // above 0.3 shows it wrapped instead of stopping.
            Play.WaitFor(() => Game1.FPS.GetYaw() > 0.3f && Game1.FPS.GetYaw() < Math.PI, "the yaw to wrap past 2 pi to small values");
            PlayerWaitIdle();
            Assert.InRange(Game1.FPS.GetYaw(), 0.0f, (float)(Math.PI * 2.0));
        }

        [Fact]
        public void J17_AJumpsAndThePlayerLandsAgain()
        {
            PlayerOnFoot();
            PlayerStand(s_PlayerField, s_PlayerField + Vector3.UnitX * 1000.0f);
            float ground = fps.m_Pos.Y;
            float top = ground;
            bool watching = true;
            // The peak of the jump can come and go between two WaitFor polls, so a separate thread
            // samples the height every 2 ms and keeps the highest value.
            Thread watch = new Thread(() =>
            {
                while (watching)
                {
                    top = Math.Max(top, fps.m_Pos.Y);
                    Thread.Sleep(2);
                }
            });
            watch.Start();
            try
            {
                // The jump counts once the sampled peak is more than 50 units above the ground
                // height.
                PlayerPressUntil("A", () => top > ground + 50.0f, "the jump", 2100);
                Play.WaitFor(() => !fps.m_InJump && Math.Abs(fps.m_Pos.Y - ground) < 1.0f, "the landing");
            }
            finally
            {
                // The sampler is stopped and joined even when a wait throws, so no thread outlives
                // the test.
                watching = false;
                watch.Join();
            }
        }

        [Fact]
        public void J17_AJumpStandsUpFromACrouchAndOnTheHelicopterADoesNothing()
        {
            PlayerMission();
            // On the helicopter A only starts input.jumpTimer; the next assertions check that no
            // jump starts.
            Play.Pad("A");
            PlayerWaitIdle();
            Assert.True(input.jumpTimer > 0.0f);
            Assert.False(fps.m_InJump);

            PlayerOnFoot();
            PlayerStand(s_PlayerField, s_PlayerField + Vector3.UnitX * 1000.0f);
            PlayerPressUntil("RightStick", () => fps.m_InCrouch, "the crouch", 300);
            // From a crouch a jump press must first stand the player up.
            PlayerPressUntil("A", () => !fps.m_InCrouch, "the jump to stand up", 2100);
            Play.WaitFor(() => !fps.m_InJump, "the landing");
            Assert.False(fps.m_InCrouch);
        }

        [Fact]
        public void J18_TheRightStickClickCrouchesAndStandsUp()
        {
            PlayerOnFoot();
            PlayerStand(s_PlayerField, s_PlayerField + Vector3.UnitX * 1000.0f);
            PlayerPressUntil("RightStick", () => fps.m_InCrouch, "the crouch", 300);
            // The crouch lowers the eye by more than 80 and less than 91 units below the standing
            // height of 380.
            Play.WaitFor(() => fps.m_Pos.Y < 380.0f - 80.0f, "the eye to go down");
            Assert.True(fps.m_Pos.Y > 380.0f - 91.0f);
            PlayerPressUntil("RightStick", () => !fps.m_InCrouch, "standing up", 300);
            Play.WaitFor(() => fps.m_Pos.Y > 380.0f - 1.0f, "the eye to come back up");
        }

        [Fact]
        public void J19_ThePlayerRunsByDefaultAndTheLeftStickClickWalks()
        {
            PlayerOnFoot();
            PlayerStand(s_PlayerField, s_PlayerField + Vector3.UnitX * 1000.0f);
            Play.Pad("LeftThumbstickUp 60");
            // Speeds are read from the private m_Speed field; a run is above 0.7 and a walk is
            // 0.2.
            Play.WaitFor(() => input.GetRun() && PlayerSpeed() > 0.7f, "the run speed");
            PlayerWaitIdle();
            // Clicking the left stick while pushing forward turns the default run into a walk.
            Play.Pad("LeftThumbstickUp LeftStick 60");
            Play.WaitFor(() => !input.GetRun() && Math.Abs(PlayerSpeed() - 0.2f) < 0.02f, "the walk speed");
            PlayerWaitIdle();
        }

        [Fact]
        public void J19_WithoutAlwaysRunTheClickRunsCrouchedRunsSlowerAndRunningHoldsFire()
        {
            PlayerOnFoot();
            PlayerStand(s_PlayerField, s_PlayerField + Vector3.UnitX * 1000.0f);
            input.m_AlwaysRun = false;
            try
            {
                Play.Pad("LeftThumbstickUp 60");
                // With always-run off, the stick alone walks at 0.2.
                Play.WaitFor(() => !input.GetRun() && Math.Abs(PlayerSpeed() - 0.2f) < 0.02f, "the walk speed");
                PlayerWaitIdle();
                int mag = fps.GetCurWeaponAmmoInMag();
                // The trigger is held during the run; an unchanged magazine shows that running
                // holds fire.
                Play.Pad("LeftThumbstickUp LeftStick RightTrigger 60");
                Play.WaitFor(() => input.GetRun() && PlayerSpeed() > 0.7f, "the run speed");
                PlayerWaitIdle();
                Assert.Equal(mag, fps.GetCurWeaponAmmoInMag());

                PlayerPressUntil("RightStick", () => fps.m_InCrouch, "the crouch", 300);
                Play.Pad("LeftThumbstickUp LeftStick 60");
                // A crouched run is 0.25, slower than the standing run.
                Play.WaitFor(() => input.GetRun() && Math.Abs(PlayerSpeed() - 0.25f) < 0.02f, "the crouched run speed");
                PlayerWaitIdle();
            }
            finally
            {
                // The flag is reset here because it is static and later tests expect the default.
                input.m_AlwaysRun = true;
            }
        }

        [Fact]
        public void J20_TheTriggerFiresFromTheMagazineAndHitsASoldier()
        {
            PlayerOnFoot();
            badguy gunner = PlayerGunner();
            int mag = fps.GetCurWeaponAmmoInMag();
            int health = gunner.Health;

            // A shot through a farmer and on into the gunner behind him hits the farmer.
            badguy farmer = null;
            int farmerHealth = 0;
            // The search runs under the update mutex so farmer positions cannot change between the
            // ray checks and the shot.
            PlayerAtFrameEdge(() =>
            {
                // The chest point sits 129 units above the soldier's position, the same height
                // PlayerGunner aims at.
                Vector3 to = gunner.BadGuyPos + new Vector3(0.0f, 129.0f, 0.0f);
                foreach (engine.level.FarmerGroup group in Play.Game.Farmers.m_FarmerGroups)
                {
                    for (int j = 0; farmer == null && group.render && j < group.numBadGuy; j++)
                    {
                        Vector3 dir = to - group.BadGuy[j].BadGuyPos - new Vector3(0.0f, 129.0f, 0.0f);
                        dir.Normalize();
                        // The ray starts 300 units behind a farmer's chest on the line toward the
                        // gunner's chest, so it meets the farmer first.
                        Vector3 from = group.BadGuy[j].BadGuyPos + new Vector3(0.0f, 129.0f, 0.0f) - dir * 300.0f;
                        // Only a living farmer whose body and the gunner's body both lie on that
                        // ray qualifies.
                        if (group.BadGuy[j].Health > 0 && group.BadGuy[j].Intersect(ref from, ref dir) && gunner.Intersect(ref from, ref dir))
                        {
                            farmer = group.BadGuy[j];
                            farmerHealth = farmer.Health;
                            // Farmers.Intersect must report the hit; the next assertions show that
                            // it lands on the farmer.
                            Assert.True(Play.Game.Farmers.Intersect(ref from, ref dir, 0.0f));
                        }
                    }
                }
            });
            Assert.NotNull(farmer);
            Assert.True(farmer.Health < farmerHealth);
            // The gunner behind him must be untouched, so the shot stops at the first body.
            Assert.Equal(health, gunner.Health);

            // The mark limits the text search below to HUD text drawn after this point.
            int mark = Play.Mark;
            Play.Pad("RightTrigger 30");
            Play.WaitFor(() => gunner.Health < health, "the soldier to be hit");
            PlayerWaitIdle();
            // Rounds fired are measured as the drop in the magazine.
            int shots = mag - fps.GetCurWeaponAmmoInMag();
            Assert.InRange(shots, 1, 10);
            // The reserve of 5.56 rounds stays at 300 because nothing was reloaded.
            Assert.Equal(300, fps.m_556Ammo);
            // The HUD shows magazine over reserve, so with a magazine of 30 and two shots the text
            // to find begins "28/300 [".
            Play.WaitForText(mag - shots + "/300 [", mark);
        }

        [Fact]
        public void J20_ABodyShotTakesFortyAndAnAimedHeadShotKills()
        {
            PlayerOnFoot();
            badguy gunner = PlayerGunner();
            int mag = fps.GetCurWeaponAmmoInMag();
            Play.Pad("RightTrigger 6");
            Play.WaitFor(() => gunner.Health < 100, "the soldier to be hit");
            PlayerWaitIdle();
            // Each body hit takes 40, so two rounds fired leave 100 - 80 = 20.
            Assert.Equal(100 - 40 * (mag - fps.GetCurWeaponAmmoInMag()), gunner.Health);

            input.m_AimAssist = false;
            try
            {
                // Health is restored under the mutex so the head shot starts from full.
                PlayerAtFrameEdge(() => gunner.Health = 100);
                Vector3 eye = fps.GetEyePos();
                // The head is aimed at 174 units above the soldier's position, above the 129 used
                // for the chest.
                PlayerStand(eye, gunner.BadGuyPos + new Vector3(0.0f, 174.0f, 0.0f));
                mag = fps.GetCurWeaponAmmoInMag();
                // Aim assist is off, so only the exact aim decides the hit; one or two rounds must
                // kill.
                Play.Pad("LeftTrigger RightTrigger 8");
                Play.WaitFor(() => gunner.Health <= 0, "the head shot to kill");
                Assert.InRange(mag - fps.GetCurWeaponAmmoInMag(), 1, 2);
            }
            finally
            {
                input.m_AimAssist = true;
            }
        }

        [Fact]
        public void J21_XReloadsAFullMagazineFromTheReserve()
        {
            PlayerOnFoot();
            weapon gun = fps.GetWeapon();
            // The magazine must start short of full so the reload changes something.
            Assert.True(gun.NumBulletInMag < gun.MagSize);
            int reserve = fps.m_556Ammo;
            Play.Pad("X");
            Play.WaitFor(() => weapon.Reloading, "the reload to start");
            Play.WaitFor(() => !weapon.Reloading, "the reload to end");
            Assert.Equal(gun.MagSize, gun.NumBulletInMag);
            // The reserve drops by a whole MagSize, not by the number of rounds that were missing.
            Assert.Equal(reserve - gun.MagSize, fps.m_556Ammo);
            // A full magazine draws the HUD in the colour R:255 G:255 B:0 A:220.
            Play.WaitForText(gun.MagSize + "/" + fps.m_556Ammo + " [R:255 G:255 B:0 A:220]", 0);
        }

        [Fact]
        public void J21_ADryTriggerReloadsAndAShortReserveLoadsWhatIsLeft()
        {
            PlayerOnFoot();
            weapon gun = fps.GetWeapon();
            // An empty magazine and 12 reserve rounds are set together under the mutex, so no
            // frame sees only one of the two changes.
            PlayerAtFrameEdge(() =>
            {
                gun.NumBulletInMag = 0;
                fps.m_556Ammo = 12;
            });
            // An empty magazine is drawn in red.
            Play.WaitForText("0/12 [Red]", 0);
            Play.Pad("RightTrigger 10");
            Play.WaitFor(() => weapon.Reloading, "the reload to start");
            // While the reload runs, the magazine is still empty.
            Assert.Equal(0, gun.NumBulletInMag);
            Play.WaitFor(() => !weapon.Reloading, "the reload to end");
            // With only 12 rounds left, the reload loads those 12 and leaves the reserve at 0.
            Assert.Equal(12, gun.NumBulletInMag);
            Assert.Equal(0, fps.m_556Ammo);
            Play.WaitForText("12/0 [R:255 G:255 B:0 A:220]", 0);
        }

        [Fact]
        public void J22_TheLeftTriggerAimsDownTheSightAndNarrowsTheView()
        {
            PlayerOnFoot();
            PlayerStand(s_PlayerField, s_PlayerField + Vector3.UnitX * 1000.0f);
            float fov = PlayerFov();
            Play.Pad("LeftTrigger LeftThumbstickUp 60");
            // Aiming narrows the view from π/4.5 (40°) to π/7.5 (24°); both are compared within
            // 0.01.
            Play.WaitFor(() => input.GetSighted() && Math.Abs(PlayerFov() - (float)Math.PI / 7.5f) < 0.01f, "the sight view");
            Assert.True(fov > (float)Math.PI / 4.5f - 0.01f);
            // The walk speed while aiming is 0.1, half the normal walk of 0.2.
            Play.WaitFor(() => Math.Abs(PlayerSpeed() - 0.1f) < 0.01f, "the aimed walk speed");
            PlayerWaitIdle();
            // Once the trigger is released the view must return to π/4.5.
            Play.WaitFor(() => Math.Abs(PlayerFov() - (float)Math.PI / 4.5f) < 0.01f, "the view to widen again");
        }

        [Fact]
        public void J22_AimAssistPullsTheSightOntoANearbySoldierOnlyWhenSwitchedOn()
        {
            PlayerOnFoot();
            badguy gunner = PlayerGunner();
            Vector3 eye = fps.GetEyePos();
            Vector3 chest = gunner.BadGuyPos + new Vector3(0.0f, 129.0f, 0.0f);
            // The cross product with the up axis points sideways, and its length is close to the
            // 400-unit range, so 0.06 of it puts the sight about 24 units beside the chest.
            Vector3 beside = chest + Vector3.Cross(chest - eye, Vector3.UnitY) * 0.06f;

            input.m_AimAssist = false;
            try
            {
                PlayerStand(eye, beside);
                float yaw = Game1.FPS.GetYaw();
                Play.Pad("LeftTrigger 40");
                PlayerWaitIdle();
                // With assist off, aiming must leave the yaw unchanged to three decimals.
                Assert.Equal(yaw, Game1.FPS.GetYaw(), 3);
            }
            finally
            {
                input.m_AimAssist = true;
            }

            // The pull acts in the first 0.4 s of aiming only, on a soft target the update thread
            // rebuilds every frame while the input reads it; a slow frame can take all of it, so
            // the player aims again.
            float before = 0.0f;
            float after = 0.0f;
            // The loop makes at most four attempts and stops as soon as the angle to the chest
            // drops below 80% of its starting value.
            for (int i = 0; i < 4 && !(after < before * 0.8f); i++)
            {
                PlayerStand(eye, beside);
                before = PlayerAngle(fps.GetLookDirNorm(), chest - eye);
                Play.Pad("LeftTrigger 40");
                PlayerWaitIdle();
                after = PlayerAngle(fps.GetLookDirNorm(), chest - eye);
            }
            // The two angles go into the failure message so a near miss can be read from it.
            Assert.True(after < before * 0.8f, before + " -> " + after);
        }

        [Fact]
        public void J23_TheLeftShoulderSwitchesToTheSecondWeaponAndBack()
        {
            PlayerOnFoot();
            // The second weapon is created under the mutex so it is fully in place before the
            // first press.
            PlayerAtFrameEdge(() => Game1.FPS.InitSecoundWeapon(weapon.TYPE_SIG556));
            // Presses are 2600 ms apart, so each press gets through the button's cooldown.
            PlayerPressUntil("LeftShoulder", () => fps.m_CurWeapon == 1, "the switch to the second weapon", 2600);
            Assert.Equal(weapon.TYPE_SIG556, fps.GetCurWeaponType());
            // The SIG556 shows 50 rounds in its magazine and the same 300-round reserve.
            Play.WaitForText("50/300 [R:255 G:255 B:0 A:220]", 0);
            PlayerPressUntil("LeftShoulder", () => fps.m_CurWeapon == 0, "the switch back", 2600);
            Assert.Equal(weapon.TYPE_M4, fps.GetCurWeaponType());
        }

        [Fact]
        public void J23_WithoutASecondWeaponTheLeftShoulderKeepsTheGunInHand()
        {
            PlayerOnFoot();
            Play.Pad("LeftShoulder");
            PlayerWaitIdle();
            // With no second weapon the press must start neither the player's switch nor the
            // weapon's switch animation.
            Assert.False(fps.m_SwitchWeapon);
            Assert.False(fps.GetWeapon().Switching);
            Assert.Equal(0, fps.m_CurWeapon);
            Assert.Equal(weapon.TYPE_M4, fps.GetCurWeaponType());
        }

        /// <summary>
        /// A new mission, on the helicopter at the start of the ride; hit markers left from the
        /// last mission show the hit tutorial at once, which is passed as a player would.
        /// </summary>
        private static void PlayerMission()
        {
            Play.NewMission();
            // The ride has begun only when the player is attached and the current route is Route0.
            Play.WaitFor(() => Play.Game.Huey.m_AttachedToHuey && helicopter.m_CurrentRoute == helicopter.m_Route0, "the ride in");
            // The pause gives the tutorial time to show, so the Continue that follows acts on it.
            Thread.Sleep(500);
            Play.Continue();
        }

        /// <summary>
        /// A new mission, skipped to the landing pad and stepped off; with spent set, the move
        /// timer of the step-off is run out and the tutorials count as seen, so nothing freezes.
        /// </summary>
        private static void PlayerOnFoot(bool spent = true)
        {
            PlayerMission();
            PlayerPressUntil("Y", () => helicopter.m_RouteIndex < 0, "the skip to the landing pad", 2100);
            Play.WaitFor(() => !Play.Game.Huey.m_AttachedToHuey, "the step-off", 30);
            // Both changes are made under the update mutex so the update thread picks them up at
            // the start of one iteration.
            PlayerAtFrameEdge(() =>
            {
                if (spent)
                {
                    fps.m_MoveTimer = 0.0f;
                }
                Play.TutorialsSeen();
            });
        }

        /// <summary>
        /// Puts the player at pos looking at a point, as the checkpoint restore does (position,
        /// yaw, pitch), and waits until a frame has been built from them.
        /// </summary>
        private static void PlayerStand(Vector3 pos, Vector3 target)
        {
            Vector3 dir = target - pos;
            dir.Normalize();
            // Yaw is atan2(-z, x), wrapped into [0, 2π); a look along +Z gives -π/2, which wraps
            // to 3π/2.
            float yaw = (float)Math.Atan2(-dir.Z, dir.X);
            if (yaw < 0.0f)
            {
                yaw += (float)(Math.PI * 2.0);
            }
            // Pitch is the arcsine of the vertical part of the unit direction, so a level look
            // gives 0.
            float pitch = (float)Math.Asin(dir.Y);
            // The update thread can move the player again right after the write, so the write is
            // retried up to five times, each followed by up to 5 s of polling.
            for (int i = 0; i < 5; i++)
            {
                PlayerAtFrameEdge(() =>
                {
                    fps.m_Pos = pos;
                    Game1.FPS.SetYaw(yaw);
                    Game1.FPS.SetPitch(pitch);
                });
                DateTime end = DateTime.UtcNow.AddSeconds(5);
                // Only horizontal position is compared, within 2 units, so the height can settle
                // on terrain; the look must match to a dot product above 0.99999, about 0.26°.
                while (DateTime.UtcNow < end && !(PlayerFlat(fps.m_Pos - pos).Length() < 2.0f && Vector3.Dot(fps.GetLookDirNorm(), dir) > 0.99999f))
                {
                    Thread.Sleep(20);
                }
                if (PlayerFlat(fps.m_Pos - pos).Length() < 2.0f && Vector3.Dot(fps.GetLookDirNorm(), dir) > 0.99999f)
                {
                    return;
                }
            }
            // The message gives the wanted position and look beside the actual ones.
            throw new XunitException("could not stand at " + pos + " looking along " + dir + ": at " + fps.m_Pos + " along " + fps.GetLookDirNorm());
        }

        /// <summary>
        /// The first machine gunner (he does not walk), at full health; the player stands 400
        /// units east of him aiming at his chest.
        /// </summary>
        private static badguy PlayerGunner()
        {
            // The soldier of the first M60 post is used.
            badguy gunner = Play.Game.Farmers.m_M60s[0].BadGuy;
            Vector3 at = gunner.BadGuyPos;
            // The player stands 400 units along +X from the gunner, looking down toward Y = 200.
            PlayerStand(new Vector3(at.X + 400.0f, 380.0f, at.Z), new Vector3(at.X, 200.0f, at.Z));
            // The test continues only once the gunner stands at Y = 200, the ground height it is
            // expected to settle at.
            Play.WaitFor(() => Math.Abs(gunner.BadGuyPos.Y - 200.0f) < 2.0f, "the gunner to stand on the ground");
            Assert.Equal(100, gunner.Health);
            Vector3 eye = fps.GetEyePos();
            // The aim is made a second time from the actual eye position, so it meets the chest at
            // 129 units.
            PlayerStand(eye, gunner.BadGuyPos + new Vector3(0.0f, 129.0f, 0.0f));
            return gunner;
        }

        /// <summary>Presses a button until cond holds; an edge-read button waits out its cooldown first.</summary>
        private static void PlayerPressUntil(string button, Func<bool> cond, string what, int cooldownMs)
        {
            // Sixty seconds bound the whole loop, however many presses it takes.
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            while (!cond())
            {
                if (DateTime.UtcNow > end)
                {
                    throw new XunitException("timed out pressing " + button + " for " + what + PlayerState());
                }
                // For every button except A, Play.Continue is called before the press.
                if (button != "A")
                {
                    Play.Continue();
                }
                Play.Pad(button);
                PlayerWaitIdle();
                // After each press the loop waits out the cooldown but returns as soon as the
                // condition holds.
                DateTime next = DateTime.UtcNow.AddMilliseconds(cooldownMs);
                while (DateTime.UtcNow < next && !cond())
                {
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>Waits until the pad script has played every line given and released the pad.</summary>
        private static void PlayerWaitIdle()
        {
            // The script type is looked up by name in the assembly of the framework's GamePad, and
            // its private fields are read by reflection.
            Type script = typeof(Microsoft.Xna.Framework.Input.GamePad).Assembly.GetType("Microsoft.Xna.Framework.Input.GamePadScript");
            BlockingCollection<string> queued = Play.Get<BlockingCollection<string>>(typeof(Play), "s_Pad");
            // The pad is idle when Play's queue is empty, the script has no lines left and it has
            // no frames left to hold.
            Func<bool> idle = () => queued.Count == 0
                && Play.Get<ConcurrentQueue<string>>(script, "lines").IsEmpty
                && Play.Get<int>(script, "framesLeft") == 0;
            // Idleness is checked before and after a 60 ms pause, so a line that is between the
            // two queues at the first check is caught at the second.
            Play.WaitFor(() => idle() && PlayerWait(60) && idle(), "the pad to be played", 120);
            // The extra 100 ms gives the game time to act on the last released input.
            Thread.Sleep(100);
        }

        /// <summary>What a press that did nothing left behind, for the failure message.</summary>
        private static string PlayerState()
        {
            return " (route index " + helicopter.m_RouteIndex + ", on the helicopter " + Play.Game.Huey.m_AttachedToHuey
                + ", frozen " + Play.Frozen + ", in menu " + Play.Game.InMenu + ", at " + fps.m_Pos + ")";
        }

        /// <summary>
        /// It always returns true so a sleep can sit inside the &amp;&amp; chain of a wait
        /// condition.
        /// </summary>
        private static bool PlayerWait(int ms)
        {
            Thread.Sleep(ms);
            return true;
        }

        /// <summary>
        /// Sets game state between two update-thread iterations: the update thread takes the
        /// mutex at the top of each iteration, so while it is held here that thread waits there.
        /// </summary>
        private static void PlayerAtFrameEdge(Action set)
        {
            // The update thread is blocked on this mutex until it is released, so no iteration
            // runs while set changes state.
            Game1.m_UpdateMutex.WaitOne();
            try
            {
                Thread.Sleep(30);
                set();
            }
            finally
            {
                Game1.m_UpdateMutex.ReleaseMutex();
            }
        }

        private static float PlayerSpeed()
        {
            // m_Speed is a private instance field of fps, read from the Game1.FPS instance.
            return (float)typeof(fps).GetField("m_Speed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game1.FPS);
        }

        private static float PlayerFov()
        {
            // m_FOV is a private instance field of Game1, read from the running game.
            return (float)typeof(Game1).GetField("m_FOV", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Play.Game);
        }

        private static Vector3 PlayerFlat(Vector3 v)
        {
            // Dropping Y leaves only horizontal movement, so slopes do not add to distances.
            v.Y = 0.0f;
            return v;
        }

        private static float PlayerAngle(Vector3 a, Vector3 b)
        {
            a.Normalize();
            b.Normalize();
            // Rounding can push the dot of two unit vectors a little above 1, which would make
            // Acos return NaN, so it is clamped.
            return (float)Math.Acos(Math.Min(1.0f, Vector3.Dot(a, b)));
        }
    }
}
