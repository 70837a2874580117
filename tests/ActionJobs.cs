/*
 * Drives the running game through pad One's script to check what the player does on foot. Each
 * test starts a fresh mission with ActOnFoot, moves the player directly with ActPlace, presses pad
 * lines through Play, and then polls game state, particle counts or drawn text until a limit runs
 * out. Private fields are read by reflection through ActGet, ActFrozen and Play.Get. Particles are
 * told apart by colour. Expected text has the SpriteBatch stub's form: the text, then its colour
 * name in brackets, with the lines of a multi-line text joined by " / ". Values the test writes
 * may be overwritten by the game's update, so ActPlace writes again until they hold.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Xunit.Sdk;
using fenvoTo.engine.input;
using fenvoTo.engine.level;
using fenvoTo.engine.render;

namespace fenvoTo.Tests
{
    /// <summary>
    /// What the player does on foot: grenades, the RPG, using things, the map tracker, tutorials and
    /// their pause, unlock messages and burning the crops; and the particles and rocks these rest on.
    /// </summary>
    public partial class Jobs
    {
        // Open country with no enemy within 9000 (farmers.cs, rocks.cs): nobody shoots here.
        private static readonly Vector3 s_ActQuiet = new Vector3(30000, 0, 60000);
        // Cabin 1 with its crates (cabins.cs: position, ammo and weapon offsets).
        private static readonly Vector3 s_ActCabin = new Vector3(35018, 0, 35970);
        /// <summary>
        /// Both crates are fixed offsets from the cabin's position, so moving s_ActCabin moves them
        /// too.
        /// </summary>
        private static readonly Vector3 s_ActAmmoCrate = s_ActCabin + new Vector3(-200, 0, -75);
        private static readonly Vector3 s_ActWeaponCrate = s_ActCabin + new Vector3(-120, 0, 120);
        // The crop fields (canplants.cs) and the maps' camp (sheds.cs).
        private static readonly Vector3[] s_ActFields =
        {
            new Vector3(45380, 0, 22175), new Vector3(39300, 0, 33150), new Vector3(29100, 0, 29525), new Vector3(60200, 0, 50080)
        };
        private static readonly Vector3 s_ActMapsCamp = new Vector3(59960, 0, 18950);
        // Particle kinds by colour (particles.cs).
        private static readonly Color s_ActFireball = new Color(255, 150, 50, 230);
        /// <summary>
        /// ActParticles compares only R, G and B, so the alpha given here plays no part in
        /// matching; each kind must differ from the others in RGB, as these five do.
        /// </summary>
        private static readonly Color s_ActMuzzleFlash = new Color(255, 200, 120, 255);
        private static readonly Color s_ActRockChips = new Color(140, 135, 125, 255);
        private static readonly Color s_ActFlame = new Color(255, 140, 40, 200);
        private static readonly Color s_ActExhaust = new Color(255, 180, 80, 255);

        [Fact]
        public void J15_ARockPushesThePlayerBackAndStopsABullet()
        {
            ActOnFoot();
            RockStruct rock = ActQuietRock();
            Vector3 centre = rock.pos + new Vector3(0, 80, 0);
            Vector3 vecTo = Vector3.Zero;
            RockStruct found = new RockStruct();
            // The three-argument Intersect returns a float that is below 1 for a point 80 over the
            // rock's centre, and it fills found with that rock.
            Assert.True(rocks.Intersect(ref centre, ref vecTo, ref found) < 1.0f);
            Assert.Equal(rock.pos, found.pos);
            Vector3 nowhere = new Vector3(-40000, 0, -40000);
            RockStruct none = new RockStruct();
            // Far from every rock it returns exactly 12000 squared (144000000) and leaves found's
            // model null.
            Assert.Equal(12000.0f * 12000.0f, rocks.Intersect(ref nowhere, ref vecTo, ref none));
            Assert.Null(none.model);

            // Eye height is 180 over the ground, so the push reaches out to about 121 from the rock's centre.
            ActPlace(rock.pos - Vector3.UnitX * 106, 0, 0);
            // The player is placed 106 from the centre and must end more than 115 away, so the
            // push moved them at least 9.
            Play.WaitFor(() => ActFlat(fps.m_Pos - rock.pos) > 115, "the rock to push the player back", 10);

            // Looking down at the rock from 400 away.
            ActPlace(rock.pos - Vector3.UnitX * 400, 0, -0.26f);
            // A ray straight up from a point 1000 to the side, in the sky, must miss every rock.
            Vector3 up = Vector3.UnitY;
            Vector3 normal = Vector3.Zero;
            // eye and look are read once, before the wait, so the polled ray stays the same while
            // the game runs on.
            Vector3 eye = fps.GetEyePos();
            Vector3 look = fps.GetLookDirNorm();
            float hit = 0;
            Play.WaitFor(() => rocks.Intersect(ref eye, ref look, ref normal, ref hit), "the rock in the line of sight", 10);
            Vector3 sky = eye + Vector3.UnitX * 1000;
            Assert.False(rocks.Intersect(ref sky, ref up, ref normal, ref hit));
            int mag = fps.GetWeapon().NumBulletInMag;
            // Each press holds RightTrigger for 10 frames and is repeated until a round has left
            // the magazine.
            Play.PressUntil("RightTrigger 10", () => fps.GetWeapon().NumBulletInMag < mag, "a shot");
            Play.WaitFor(() => ActParticles(s_ActRockChips, rock.pos, 500) > 0, "rock chips where the bullet hit", 5);
            // The shot is recorded as having hit rock material, not just drawn as chips.
            Assert.Equal(prop.MATERIAL_HIT_ROCK, prop.m_MaterialHitType);
        }

        [Fact]
        public void J15_ATreeIsHitAsItIsDrawnTurnedByItsOwnYaw()
        {
            ActOnFoot();
            // Reads the tree grid by reflection and takes the tree nearest s_ActQuiet on the
            // ground plane.
            tree.TreeInstanceStruct t = Play.Get<tree.TreeGridStruct[]>(typeof(tree), "m_TreeGrid")
                .SelectMany(g => g.treeList.Cast<tree.TreeInstanceStruct>()).OrderBy(i => ActFlat(i.position - s_ActQuiet)).First();
            ActPlace(t.position - Vector3.UnitX * 600, 0, 0);
            // A level ray at the trunk, then the same ray turned back by the tree's yaw at the tree
            // with no yaw: both meet the trunk at the same distance.
            float yaw = t.rotation.Y;
            // The ray runs level at height 178 and starts 150 before the trunk's axis along -X.
            Vector3 axis = t.position + Vector3.UnitY * 178;
            Vector3 from = axis - Vector3.UnitX * 150;
            Vector3 dir = Vector3.UnitX;
            float turned = ActTreeHit(from, dir);
            Matrix back = Matrix.CreateRotationY(-yaw);
            // The tree's yaw is cleared for the second ray and restored in the finally block, so
            // later tests see the tree as it was.
            t.rotation.Y = 0;
            try
            {
                // Turning the ray's start about the axis and its direction by -yaw gives the same
                // hit in the unturned tree as the original ray gets in the turned one; the
                // distances must agree to one decimal place.
                float still = ActTreeHit(axis + Vector3.Transform(from - axis, back), Vector3.Transform(dir, back));
                Assert.Equal(still, turned, 1);
            }
            finally
            {
                t.rotation.Y = yaw;
            }
        }

        [Fact]
        public void J20_GunfireParticlesLiveUntilTheirLifeEnds()
        {
            ActOnFoot();
            ActPlace(s_ActQuiet, 0, -0.3f);
            // A muzzle flash lives 0.045 to 0.075 s.
            Play.Pad("RightTrigger 20");
            Play.WaitFor(() => ActParticles(s_ActMuzzleFlash, fps.m_Pos, 500) > 0, "muzzle flashes", 10);
            Play.WaitFor(() => ActParticles(s_ActMuzzleFlash, fps.m_Pos, 500) == 0, "the flashes to burn out", 5);
        }

        [Fact]
        public void J24_RightShoulderThrowsAGrenadeThatExplodesOutOfReach()
        {
            ActOnFoot();
            int before = fps.m_fragNages;
            // Thrown level, a grenade flies and rolls some 2000-3000 before it goes off.
            int slot = ActThrow(s_ActQuiet, 0);
            Assert.True(slot >= 0);
            Vector3 blast = ActBlast(slot, out float health);
            Assert.True(fps.m_fragNages < before);
            Play.WaitFor(() => ActParticles(s_ActFireball, blast, 1500) > 0, "the fireball", 2);
            // A blast more than 900 from the player on the ground plane leaves health at the full
            // 100.
            Assert.True(ActFlat(blast - fps.m_Pos) > 900);
            Assert.Equal(100.0f, fps.GetHealth());
        }

        [Fact]
        public void J24_GrenadeBlastKillsWithin700SparesBeyondAndHurtsThePlayerWithin900()
        {
            ActOnFoot();
            // The M60 gunner in slot 6 is the target for both throws.
            badguy gunner = Play.Game.Farmers.m_M60s[6].BadGuy;
            Assert.True(gunner.Health > 0);

            // Thrown 0.4 down, a grenade comes to rest about 810 ahead: 1100 short of the gunner.
            int slot = ActThrow(gunner.BadGuyPos - Vector3.UnitX * (810 + 1100), -0.4f);
            Play.WaitFor(() => ActFlat(grenade.m_Grenades[slot].vel) < 20, "the grenade to come to rest", 5);
            // The player is moved 800 behind the resting grenade, so the blast falls within 900 of
            // the eye and hurts.
            ActPlace(grenade.m_Grenades[slot].pos - Vector3.UnitX * 800, 0, 0);
            Vector3 blast = ActBlast(slot, out float health);
            Assert.True(ActFlat(blast - gunner.BadGuyPos) > 700);
            Assert.True((blast - fps.GetEyePosAdjust()).Length() < 900);
            // The health loss is measured from the reading ActBlast took just before the
            // explosion, so healing between frames does not hide it.
            Play.WaitFor(() => fps.GetHealth() < health - 15, "the blast to hurt the player", 1);
            Assert.True(gunner.Health > 0);

            // Healing above 90 first keeps the second blast's damage from killing the player.
            Play.WaitFor(() => fps.GetHealth() > 90, "the player to heal", 20);
            // The throw starts 810 + 300 = 1110 before the gunner, so the grenade rests about 300
            // short of him, inside the 700 kill range.
            blast = ActBlast(ActThrow(gunner.BadGuyPos - Vector3.UnitX * (810 + 300), -0.4f), out health);
            Assert.True(ActFlat(blast - gunner.BadGuyPos) < 700);
            Play.WaitFor(() => gunner.Health <= 0, "the gunner to die", 2);
        }

        [Fact]
        public void J25_TheRPGFiresARocketThatExplodesAndReloadsFromTheReserve()
        {
            ActOnFoot();
            ActTakeRPG();
            // A pitch of 0.05 aims slightly upward, the opposite sign of the grenade throws' -0.4
            // downward.
            ActPlace(s_ActQuiet, 0, 0.05f);
            int rockets = fps.m_rpgAmmo;
            // A player rocket is a slot in use whose baguys flag is clear.
            Play.PressUntil("RightTrigger 10", () => rpg.m_Grenades.Any(r => r.use && !r.baguys), "a rocket");
            int slot = Array.FindIndex(rpg.m_Grenades, r => r.use && !r.baguys);
            Play.WaitFor(() => ActParticles(s_ActExhaust, rpg.m_Grenades[slot].pos, 300) > 0, "the rocket's exhaust", 2);
            Play.WaitFor(() => !rpg.m_Grenades[slot].use, "the rocket to explode", 10);
            // The position is read after use has cleared, so it is where the rocket stopped.
            Vector3 blast = rpg.m_Grenades[slot].pos;
            Play.WaitFor(() => ActParticles(s_ActFireball, blast, 1500) > 0, "the fireball", 2);
            // The tube holds one rocket; the reload takes the next from the reserve.
            Play.PressUntil("X", () => fps.m_rpgAmmo < rockets, "a reload");
            // The reserve must fall by exactly one per reload.
            Assert.Equal(rockets - 1, fps.m_rpgAmmo);
            Play.WaitFor(() => fps.GetCurWeaponAmmoInMag() == 1, "the next rocket in the tube", 5);

            // A rocket launched just off a rock's face flies on away from it.
            RockStruct rock = ActQuietRock();
            ActPlace(rock.pos - Vector3.UnitX * 400, 0, 0);
            // away is +X turned by the rock's yaw; the launch point is 110 out along it and 80 up.
            Vector3 away = Vector3.Transform(Vector3.UnitX, Matrix.CreateRotationY(rock.yaw));
            Vector3 launch = rock.pos + away * 110 + Vector3.UnitY * 80;
            Vector3 back = -away;
            Vector3 normal = Vector3.Zero;
            float behind = 0;
            // The test waits until a ray from the launch point back toward the rock hits it, which
            // confirms the rock face lies just behind the launch.
            Play.WaitFor(() => rocks.Intersect(ref launch, ref back, ref normal, ref behind), "the rock just behind the launch", 10);
            // The first free slot is noted before the shot, and the wait below follows that slot.
            slot = Array.FindIndex(rpg.m_Grenades, r => !r.use);
            PlayerAtFrameEdge(() => rpg.Shoot(launch, away, fps.m_Pos, away, false, false));
            Play.WaitFor(() => !rpg.m_Grenades[slot].use, "the rocket off the rock to explode", 10);
            // The rocket must burst more than 300 from the rock's centre, so it did not go off on
            // the face 110 away.
            Assert.True(ActFlat(rpg.m_Grenades[slot].pos - rock.pos) > 300);
        }

        [Fact]
        public void J26_YTakesTheRPGAndDeadEnemiesAndTheAmmoCrateRefillAmmo()
        {
            ActOnFoot();
            badguy gunner = Play.Game.Farmers.m_M60s[6].BadGuy;
            // This throw uses the same 1110 distance as the killing throw in J24.
            ActBlast(ActThrow(gunner.BadGuyPos - Vector3.UnitX * (810 + 300), -0.4f), out float health);
            Play.WaitFor(() => gunner.Health <= 0, "the gunner to die", 2);
            Play.WaitFor(() => fps.GetHealth() > 50, "the player to heal", 20);
            // Setting the 5.56 stock to 100 lets the body's pickup show as any rise above it.
            fps.m_556Ammo = 100;
            int mark = Play.Mark;
            ActPlace(gunner.BadGuyPos - Vector3.UnitX * 150, 0, 0);
            Play.WaitFor(() => fps.m_556Ammo > 100, "the body's ammunition", 5);
            Play.WaitForText("Press Y To Swap Weapons [White]", mark, 5);

            // The stocks are lowered so that the crate's refill to exactly 300, 5 and 3 can be
            // seen.
            fps.m_556Ammo = 10;
            fps.m_fragNages = 1;
            fps.m_rpgAmmo = 0;
            ActPlace(s_ActAmmoCrate, 0, 0);
            Play.WaitFor(() => fps.m_556Ammo == 300 && fps.m_fragNages == 5 && fps.m_rpgAmmo == 3, "the crate's refill", 5);

            ActTakeRPG();
            // Taking the RPG makes it the secondary weapon.
            Assert.Equal(weapon.TYPE_RPG, Game1.FPS.GetSecoundWeaponType());
        }

        [Fact]
        public void J27_TheTrackerPointsAtTheClosestCropFieldUntilTheMapsAreFound()
        {
            // Standing 3000 from the target, looking the same way, the marker sits in the same place
            // on the map, whichever the target is.
            ActOnFoot();
            // The offset is 3000 along +Z, and the yaw is the same each time, so only the target
            // changes between readings.
            Vector3 offset = new Vector3(0, 0, 3000);
            Vector3 field = s_ActFields[3];
            ActPlace(field + offset, 0, 0);
            // The tracker's target is taken as the field once the closest plant is within 1 of it.
            Play.WaitFor(() => ActFlat(canplants.m_ClosestPlant - field) < 1, "the closest field", 5);
            Matrix atField = ActMarker();

            Vector3 extraction = helicopter.m_Route2[0];
            ActPlace(extraction + offset, 0, 0);
            // Before the maps are found, the target is still the field, so the marker moves when
            // the player stands by the extraction point instead.
            Assert.NotEqual(atField.Translation, ActMarker().Translation);

            ActPlace(s_ActMapsCamp + new Vector3(500, 0, 0), 0, 0);
            Play.PressUntil("Y", () => sheds.m_Done, "the maps");
            ActPlace(extraction + offset, 0, 0);
            Matrix atExtraction = ActMarker();
            // Only the marker's X and Y are compared, to three decimal places.
            Assert.Equal(atField.Translation.X, atExtraction.Translation.X, 3);
            Assert.Equal(atField.Translation.Y, atExtraction.Translation.Y, 3);
        }

        [Fact]
        public void J28_ATutorialFreezesTheGameAndEachAMarksOneSeenWithoutJumping()
        {
            ActOnFoot();
            ActPlace(s_ActQuiet, 0, 0);
            // As after the step-off's wait; two tutorials come due at once.
            fps.m_MoveTimer = 0;
            Game1.m_GrenadeTutorial = 1;
            Game1.m_AimAssistTutorial = 1;
            Play.WaitFor(() => ActFrozen, "the freeze", 5);
            Vector3 pos = fps.m_Pos;
            Play.Pad("LeftThumbstickUp 30");
            // Within returns false when the condition never held within 1; a frozen game must not
            // move the player more than 1 on the ground plane while the stick is held up.
            Assert.False(Play.Within(() => ActFlat(fps.m_Pos - pos) > 1, 1));

            Play.PressUntil("A", () => Game1.m_GrenadeTutorial == 2, "the grenade tutorial to be seen");
            // One press of A marks only the current tutorial as seen; the other stays at 1.
            Assert.Equal(1, Game1.m_AimAssistTutorial);
            Play.WaitFor(() => ActFrozen, "the next tutorial's freeze", 5);
            Play.PressUntil("A", () => Game1.m_AimAssistTutorial == 2, "the aim assist tutorial to be seen");
            Play.WaitFor(() => !ActFrozen, "the game to go on", 5);
            // The A presses that closed the tutorials must not have made the player jump.
            Assert.False(fps.m_InJump);
            Play.Pad("LeftThumbstickUp 30");
            Play.WaitFor(() => ActFlat(fps.m_Pos - pos) > 50, "the player to walk again", 5);
        }

        [Fact]
        public void J29_TouchingTheRPGCrateShowsItsTutorialUntilAIsPressed()
        {
            ActOnFoot();
            // Set to 0 so that touching the crate shows the tutorial again; it reads 1 while the
            // tutorial is shown and 2 once A has been pressed.
            Game1.m_GetRPGTutorial = 0;
            int mark = Play.Mark;
            ActPlace(s_ActWeaponCrate, 0, 0);
            Play.WaitForText("This RPG Can Be Used To Destroy MG Nest / MG Nest Are Sandbag Structures On Hills / PRESS A TO CONTINUE [White]", mark, 10);
            Assert.Equal(1, Game1.m_GetRPGTutorial);
            Assert.True(ActFrozen);
            Play.PressUntil("A", () => Game1.m_GetRPGTutorial == 2, "the tutorial to be seen");
            Play.WaitFor(() => !ActFrozen, "the game to go on", 5);
        }

        [Fact]
        public void J30_TakingTheRPGShowsItsUnlockOnceOverThePrompt()
        {
            // Only the first of the four unlocks is saved as had, so unlock 3, the RPG, is new
            // when the RPG is taken.
            KGBUnLock locked = new KGBUnLock();
            locked.Unlocked = new bool[] { true, false, false, false };
            Game1.SaveUnlock(ref locked);
            ActOnFoot();
            int mark = Play.Mark;
            ActTakeRPG();
            Play.WaitForText("RPG Weapon Unlocked! [Yellow]", mark, 5);
            Assert.True(Game1.m_CurrentUnlocks.Unlocked[3]);
            mark = Play.Mark;
            // The unlock message replaces the "Get RPG" prompt: the prompt must not be drawn again
            // within 1 of the mark.
            Assert.False(Play.Within(() => Play.Saw("Press Y To Get RPG", mark), 1));

            Play.WaitFor(() => input.useTimer < 0, "the use button to be ready", 5);
            // A second RPG, the unlock already had: the message is not shown again.
            float timer = Game1.m_AchevmentMessTimer;
            fps.m_rpgAmmo = 0;
            Play.PressUntil("Y", () => fps.m_rpgAmmo > 0, "a second RPG");
            // A second pickup must not restart the message timer.
            Assert.True(Game1.m_AchevmentMessTimer <= timer);
        }

        [Fact]
        public void J40_YSetsTheCropsAlightTheObjectiveTurnsGreenAndANewMissionRegrowsThem()
        {
            ActOnFoot();
            // The test waits until the helicopter's route index is 1 or less before going near the
            // fields.
            Play.WaitFor(() => helicopter.m_RouteIndex <= 1, "the RPG gunner by the first field to stand down", 20);
            // The array is read once, but later writes to its elements still show through as long
            // as the field keeps the same array.
            bool[] burning = ActGet<bool[]>(Play.Game.CanPlants, "m_Burning");
            for (int i = 0; i < s_ActFields.Length; i++)
            {
                ActPlace(s_ActQuiet, 0, 0);
                Play.WaitFor(() => input.useTimer < 0 && fps.GetHealth() > 60, "the player to be ready", 20);
                int mark = Play.Mark;
                // The fields are guarded: Y at once, and off again.
                ActPlace(s_ActFields[i] - Vector3.UnitX * 300, 0, 0);
                // The for loop's i is shared by every closure, so each lambda captures its own
                // copy of it.
                int field = i;
                Play.PressUntil("Y", () => burning[field], "field " + i + " to burn");
                Play.WaitForText("Crops Burning [White]", mark, 5);
                // The burn prompt must have been drawn before the crops caught fire.
                Assert.True(Play.Saw("Press Y To Burn Crops [White]", mark));
                Play.WaitFor(() => ActParticles(s_ActFlame, s_ActFields[field], 1000) > 0, "flames on field " + i, 5);
                // IsBurning turns true only once the last of the four fields is alight.
                Assert.Equal(i == s_ActFields.Length - 1, Play.Game.CanPlants.IsBurning);
            }
            ActPlace(s_ActQuiet, 0, 0);
            Assert.Equal(0.0f, canplants.m_PalntActive);

            // The objectives are listed once the helicopter crashed or the maps were found.
            ActPlace(s_ActMapsCamp + Vector3.UnitX * 500, 0, 0);
            Play.PressUntil("Y", () => sheds.m_Done, "the maps");
            int menu = Play.Mark;
            Play.PressUntil("Start", () => Play.Game.InMenu, "the in-game menu");
            // The objective is drawn in green once all the crops burn.
            Play.WaitForText("Burn All Crops [Green]", menu, 5);
            ActMission();
            Assert.False(Play.Game.CanPlants.IsBurning);
            // The new mission clears every field's burning flag and sets m_PalntActive back to 1.
            Assert.DoesNotContain(true, burning);
            Assert.Equal(1.0f, canplants.m_PalntActive);
        }

        /// <summary>A new mission through the menus, each press repeated until the game took it.</summary>
        private static void ActMission()
        {
            Play.Start();
            // Only before the controller is set does the game show "Press Start", looked for in
            // all text since mark 0 for up to 120.
            if (!input.m_ControllerSet)
            {
                Play.WaitForText("Press Start [White]", 0, 120);
                Play.PressUntil("Start", () => Play.Game.InMenu && !Game1.m_InMenuLoad, "the start menu");
            }
            Play.TutorialsSeen();
            // A tutorial that is still freezing the game is closed with A before the menus are
            // used.
            if (ActFrozen)
                Play.PressUntil("A", () => !ActFrozen, "the game to go on");
            if (!Play.Game.InMenu)
                Play.PressUntil("Start", () => Play.Game.InMenu, "the in-game menu");
            // The loop backs out of the menus one level per step. At depth 5 it moves down to row
            // 4 and presses A, as it also does at depth 8 (Quit, Yes); at any other depth it
            // presses B. For example, at depth 5 on row 2, DPadDown is pressed until the row
            // changes, and again until row 4 is reached.
            while (Play.MenuDepth != 0)
            {
                int depth = Play.MenuDepth;
                int row = Play.MenuRow;
                if (depth == 5 && row != 4)
                    Play.PressUntil("DPadDown", () => Play.MenuRow != row, "the next row");
                else if (depth == 5 || depth == 8)
                    Play.PressUntil("A", () => Play.MenuDepth != depth, "Quit, Yes");
                else
                    Play.PressUntil("B", () => Play.MenuDepth != depth, "back");
            }
            // From row 0 of the top menu, the first A chooses Single Player and the next one
            // chooses Deploy.
            while (Play.MenuRow != 0)
            {
                int row = Play.MenuRow;
                Play.PressUntil("DPadUp", () => Play.MenuRow != row, "the row above");
            }
            Play.PressUntil("A", () => Play.MenuDepth == 1 || !Play.Game.InMenu, "Single Player");
            Play.PressUntil("A", () => !Play.Game.InMenu, "Deploy");
        }

        /// <summary>A new mission, the intro skipped with Y, and the player stepped off the helicopter.</summary>
        private static void ActOnFoot()
        {
            ActMission();
            Play.TutorialsSeen();
            // Y skips the intro once the helicopter's route index drops below 2.
            Play.PressUntil("Y", () => helicopter.m_RouteIndex < 2, "the intro to be skipped");
            Play.WaitFor(() => !Play.Game.Huey.m_AttachedToHuey, "the step-off", 15);
        }

        /// <summary>
        /// Puts the player on the ground at pos, looking along yaw and pitch, as the respawn does;
        /// written again until the update thread has not overwritten it.
        /// </summary>
        private static void ActPlace(Vector3 pos, float yaw, float pitch)
        {
            Vector3 normal = Vector3.Zero;
            // The eye is placed 180 above the heightmap at pos, whatever Y was given.
            pos.Y = engine.physics.heightmap.Intersect(pos, ref normal) + 180;
            for (int i = 0; i < 20; i++)
            {
                fps.m_Pos = pos;
                Game1.FPS.SetYaw(yaw);
                Game1.FPS.SetPitch(pitch);
                // A try counts only when the eye and the position stay within 20 of the target on
                // the ground plane over a wait of 1, and the position and yaw still match
                // afterwards. Pitch is not checked. After 20 failed tries the method throws.
                if (Play.Within(() => ActFlat(fps.GetEyePos() - pos) < 20 && ActFlat(fps.m_Pos - pos) < 20, 1)
                    && ActFlat(fps.m_Pos - pos) < 20 && Math.Abs(Game1.FPS.GetYaw() - yaw) < 0.01f)
                    return;
            }
            throw new XunitException("could not place the player at " + pos);
        }

        /// <summary>Throws a grenade from pos with RightShoulder; returns its slot.</summary>
        private static int ActThrow(Vector3 pos, float pitch)
        {
            ActPlace(pos, 0, pitch);
            int before = fps.m_fragNages;
            Play.PressUntil("RightShoulder", () => fps.m_fragNages < before, "a grenade throw");
            // The first live grenade that is not an enemy's is taken as the throw's slot.
            return Array.FindIndex(grenade.m_Grenades, g => g.use && !g.badguy);
        }

        /// <summary>Waits for the grenade to explode; returns where, and the player's health just before.</summary>
        private static Vector3 ActBlast(int slot, out float health)
        {
            float last = fps.GetHealth();
            // Health is sampled on each poll while the grenade is live, so the last value read is
            // from just before the explosion was seen.
            Play.WaitFor(() =>
            {
                if (!grenade.m_Grenades[slot].use)
                    return true;
                last = fps.GetHealth();
                return false;
            }, "the grenade to explode", 10);
            health = last;
            return grenade.m_Grenades[slot].pos;
        }

        /// <summary>Walks onto cabin 1's weapon crate and takes the RPG with Y; it is then in hand.</summary>
        private static void ActTakeRPG()
        {
            int mark = Play.Mark;
            ActPlace(s_ActWeaponCrate, 0, 0);
            Play.WaitForText("Press Y To Get RPG", mark, 5);
            Play.PressUntil("Y", () => Game1.FPS.GetSecoundWeaponType() == weapon.TYPE_RPG, "the RPG");
            Play.WaitFor(() => fps.GetCurWeaponType() == weapon.TYPE_RPG, "the RPG in hand", 5);
        }

        /// <summary>The tracker's place on the minimap, once the last three frames agree on it.</summary>
        private static Matrix ActMarker()
        {
            Play.WaitFor(() =>
            {
                // Each entry in the data queue must be within 1e-4 of entry 0.
                Vector3 a = Game1.m_DataQueue[0].markerMatrix.Translation;
                return Game1.m_DataQueue.All(q => (q.markerMatrix.Translation - a).Length() < 1e-4f);
            }, "the marker to settle", 5);
            return Game1.m_DataQueue[0].markerMatrix;
        }

        /// <summary>A rock with no enemy within 12000.</summary>
        private static RockStruct ActQuietRock()
        {
            RockGRidStruct[] grid = Play.Get<RockGRidStruct[]>(typeof(rocks), "m_RockGrid");
            // Only the first numRocks entries of each cell are real rocks. The rock wanted is the
            // one within 1 of (22775, 0, 48041), and First throws when there is none.
            return grid.SelectMany(g => g.rocks.Take(g.numRocks)).First(r => ActFlat(r.pos - new Vector3(22775, 0, 48041)) < 1);
        }

        /// <summary>How far along the ray the trees are hit, once the tree queue holds them.</summary>
        private static float ActTreeHit(Vector3 from, Vector3 dir)
        {
            Vector3 normal = Vector3.Zero;
            float hit = 0;
            int material = 0;
            Play.WaitFor(() => Play.Game.Tree.Intersect(ref from, ref dir, ref normal, ref hit, ref material), "the tree in the ray", 10);
            return hit;
        }

        private static int ActParticles(Color kind, Vector3 near, float radius)
        {
            // Only live particles count. Distance is measured in 3D from near, not on the ground
            // plane.
            return particles.m_Particles.Count(p => p.use && p.color.R == kind.R && p.color.G == kind.G && p.color.B == kind.B
                && (p.pos - near).Length() < radius);
        }

        private static bool ActFrozen
        {
            // m_FreezeRender is a static field of Game1, read by reflection.
            get { return Play.Get<bool>(typeof(Game1), "m_FreezeRender"); }
        }

        private static T ActGet<T>(object owner, string name)
        {
            // Only non-public instance fields are looked up, so a static or public field name
            // finds nothing.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static float ActFlat(Vector3 v)
        {
            // Y is dropped, so this is the distance on the ground plane.
            v.Y = 0;
            return v.Length();
        }
    }
}
