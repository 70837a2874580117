/*
 * These jobs test the world the player meets on foot. Each one starts from WorldOnFoot, places the
 * player with WorldPut, and then polls game statics through Play's wait helpers until they change:
 * health, nest and mine flags, camp searches, helicopter routes and music cues. Every direct write
 * to game state goes through WorldQuiet, which sets Game1's m_FreezeRender and waits for the
 * update counter to settle before running the write. WorldPut takes its ground height from
 * heightmap.Intersect. WorldKillGuards and the route jumps in J38 also write through WorldQuiet.
 * Private Game1 fields are read by name through Play.Get.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;
using Xunit.Sdk;
using fps = fenvoTo.engine.input.fps;
using badguy = fenvoTo.engine.render.badguy;
using helicopter = fenvoTo.engine.render.helicopter;
using weapon = fenvoTo.engine.render.weapon;
using heightmap = fenvoTo.engine.physics.heightmap;
using farmers = fenvoTo.engine.level.farmers;
using sheds = fenvoTo.engine.level.sheds;
using cabins = fenvoTo.engine.level.cabins;
using landmines = fenvoTo.engine.level.landmines;
using mgnest = fenvoTo.engine.level.mgnest;

namespace fenvoTo.Tests
{
    /// <summary>
    /// The world the player meets on foot: enemies, the pilot, MG nests, camps, the ammo dump,
    /// mines, death and respawn, extraction and the music that follows the player's situation.
    /// </summary>
    public partial class Jobs
    {
        [Fact]
        public void J31_FarmersWhoSeeThePlayerGoIntoCombatAndHurtHim()
        {
            WorldOnFoot();
            badguy[] group = Play.Game.Farmers.m_FarmerGroups[13].BadGuy;
            Vector3 farmer = group[0].BadGuyPos;
            Vector3 ahead = group[0].Heading;
            // The heading is flattened and normalised, so the 1500 offset is horizontal; WorldPut
            // sets the height from the ground.
            ahead.Y = 0.0f;
            ahead.Normalize();
            WorldPut(farmer + ahead * 1500.0f, farmer + Vector3.UnitY * 150.0f);

            Play.WaitFor(() => group.Any(b => b.State == badguy.STATE_COMBAT && b.HaveSight), "a farmer to see the player", 30);
            Play.WaitFor(() => farmers.m_InCombat, "the combat flag");
            // A farmer's m_BulletCount below 30 is taken as a sign that he has fired, and health
            // under 100 as a sign that the player was hit.
            Play.WaitFor(() => group.Any(b => b.m_BulletCount < 30) && fps.GetHealth() < 100.0f, "the farmers to fire and hit", 30);
        }

        [Fact]
        public void J32_PilotIsSavedWhenHisGuardsAreDeadAndThePlayerReachesHim()
        {
            WorldOnFoot();
            Vector3 pilot = Play.Game.Farmers.m_Pilot.BadGuy.BadGuyPos;
            // With 0, every guard in groups 0 and 1 is killed before the player stands 150 from
            // the pilot.
            WorldKillGuards(0);
            WorldPut(pilot + new Vector3(150, 0, 0), pilot);
            Play.WaitFor(() => badguy.m_PilotSaved, "the pilot to be saved", 20);
            // Once saved, the pilot is expected out of combat and back on patrol.
            Assert.Equal(badguy.STATE_PATROL, Play.Game.Farmers.m_Pilot.BadGuy.State);

            int mark = Play.Mark;
            Play.OpenInGameMenu();
            Play.WaitForText("Objectives [White]", mark);
            // The green objective line is required only when m_DrawCrash is set; otherwise the
            // Objectives heading is enough.
            if (helicopter.m_DrawCrash)
            {
                Play.WaitForText("Save The Pilot [Green]", mark);
            }
        }

        [Fact]
        public void J32b_PilotIsNotSavedWhileAGuardLivesNorFromBeyond300()
        {
            WorldOnFoot();
            Vector3 pilot = Play.Game.Farmers.m_Pilot.BadGuy.BadGuyPos;
            badguy last = Play.Game.Farmers.m_FarmerGroups[1].BadGuy[0];
            // Slot 0 of group 1 is spared, and 'last' keeps a handle on that living guard.
            WorldKillGuards(1);
            WorldPut(pilot + new Vector3(150, 0, 0), pilot);
            // The pilot must not count as saved at any moment while that guard still has health.
            Assert.False(Play.Within(() => last.Health > 0 && badguy.m_PilotSaved, 4));
            Assert.Equal(badguy.STATE_COMBAT, Play.Game.Farmers.m_Pilot.BadGuy.State);

            // At 420 the player is past the 300 reach in the test's name. Killing the last guard
            // there must end the pilot's fight without saving him.
            WorldPut(pilot + new Vector3(420, 0, 0), pilot);
            WorldKillGuards(0);
            Play.WaitFor(() => Play.Game.Farmers.m_Pilot.BadGuy.State == badguy.STATE_PATROL, "the pilot to stop fighting");
            Assert.False(Play.Within(() => badguy.m_PilotSaved, 4));

            // At 250 the player is inside the reach, so the pilot is expected to be saved.
            WorldPut(pilot + new Vector3(250, 0, 0), pilot);
            Play.WaitFor(() => badguy.m_PilotSaved, "the pilot to be saved", 10);
        }

        [Fact]
        public void J33_MGNestsHurtThePlayerNearbyAndRocketsBlowThem()
        {
            WorldOnFoot();
            Vector3 safe = fps.m_PosDeathSave;
            // The RPG as the cabins' weapon crate gives it.
            WorldQuiet(() =>
            {
                Game1.FPS.InitSecoundWeapon(weapon.TYPE_RPG);
                Game1.FPS.SwitchWeapons();
                fps.AddAmmo(weapon.TYPE_RPG, 3);
            });
            // The rocket is fired only after the switch has finished on both the player's side and
            // the weapon's side.
            Play.WaitFor(() => fps.GetCurWeaponType() == weapon.TYPE_RPG && !fps.m_SwitchWeapon && !fps.GetSecWeapon().Switching,
                "the RPG in hand");

            for (int i = 0; i < mgnest.NUM_MGNEST; i++)
            {
                int nest = i;
                Vector3 pos = mgnest.m_MGNest[nest].pos;
                // Behind its gunner (nest 0 faces -X, nest 1 -Z), 1100 away: outside the rocket's blast.
                Vector3 back = nest == 0 ? Vector3.UnitX : Vector3.UnitZ;
                Vector3 side = nest == 0 ? Vector3.UnitZ : Vector3.UnitX;
                // 'lowest' records the least health seen near this nest over all its shots.
                float lowest = 100.0f;
                // Each nest gets at most three rockets; the loop stops as soon as the nest is
                // blown.
                for (int shot = 0; shot < 3 && !mgnest.m_MGNest[nest].blown; shot++)
                {
                    // A dead player is not moved; the wait for 95 then also covers his respawn.
                    if (fps.GetHealth() < 60.0f)
                    {
                        // A rocket that met a tree close by hurts the player too: he gets his breath back first.
                        if (fps.GetHealth() > 0.0f)
                        {
                            WorldPut(safe, safe + Vector3.UnitX);
                        }
                        Play.WaitFor(() => fps.GetHealth() >= 95.0f, "the player to recover");
                    }
                    Play.PressUntil("X", () => fps.GetCurWeaponAmmoInMag() > 0, "a rocket loaded");
                    // A rocket that met a tree is fired again from a little aside.
                    double angle = shot * (shot % 2 == 0 ? 0.3 : -0.3);
                    Vector3 from = pos + (back * (float)Math.Cos(angle) + side * (float)Math.Sin(angle)) * 1100.0f;
                    // The aim point is 45 above the nest's position.
                    WorldPut(from, pos + new Vector3(0, 45, 0));
                    Play.Pad("RightTrigger 8");
                    // The 5 s watch both records the least health and ends early once the nest
                    // blows.
                    Play.Within(() =>
                    {
                        lowest = Math.Min(lowest, fps.GetHealth());
                        return mgnest.m_MGNest[nest].blown;
                    }, 5);
                }
                Assert.True(mgnest.m_MGNest[nest].blown);
                // Health below 99 at some moment shows the nest's fire reached the player at 1100.
                Assert.True(lowest < 99.0f);
            }
            Play.WaitFor(() => mgnest.m_AllDestroyed, "all nests destroyed");
        }

        [Fact]
        public void J33b_MGNestFireReachesTo3500AndNoFurther()
        {
            WorldOnFoot();
            Vector3 pos = mgnest.m_MGNest[0].pos;
            float eye = fps.GetEyePos().Y;
            // Horizontal offsets whose distance to the nest, eye height included, is just over and just under 3500.
            float outside = (float)Math.Sqrt(3560.0 * 3560.0 - (eye - pos.Y) * (eye - pos.Y));
            // For example, an eye 200 above the nest gives an outside offset of sqrt(3560² - 200²)
            // ≈ 3554.4. The eye height is read before the move.
            float inside = (float)Math.Sqrt(3440.0 * 3440.0 - (eye - pos.Y) * (eye - pos.Y));
            WorldPut(pos + new Vector3(0, 0, outside), pos);
            // Three seconds without any damage count as being out of range.
            Assert.False(Play.Within(() => fps.GetHealth() < 100.0f, 3));

            WorldPut(pos + new Vector3(0, 0, inside), pos);
            Play.WaitFor(() => fps.GetHealth() < 95.0f, "the nest's fire", 10);
        }

        [Fact]
        public void J34_SearchingTheFirstCampFindsTheMapsAndCallsTheHelicopter()
        {
            WorldOnFoot();
            Vector3 camp = Play.Game.Shed.m_Sheds[0].pos;
            int mark = Play.Mark;
            WorldPut(camp + new Vector3(600, 0, 0), camp);
            Play.WaitForText("Press Y To Search Camp [White]", mark);

            mark = Play.Mark;
            // Y is pressed again until the flag is set, so a press that lands between prompts is
            // not fatal.
            Play.PressUntil("Y", () => Play.Game.Shed.m_Sheds[0].searched, "the camp to be searched");
            Play.WaitForText("Maps To Border Crossing Found [White]", mark);
            Assert.True(sheds.m_Done);
            // Finding the maps switches the helicopter onto m_Route2.
            Assert.Same(helicopter.m_Route2, helicopter.m_CurrentRoute);
            // The m_Exit cue is read by reflection and must be the one named "mapsfound".
            Cue maps = Play.Get<Cue>(typeof(Game1), "m_Exit");
            Assert.Equal("mapsfound", maps.Name);
            Play.WaitFor(() => maps.IsPlaying, "the maps-found cue");
        }

        [Fact]
        public void J34b_OtherCampsAreSearchedOnlyWithinReachAndHoldNoMaps()
        {
            WorldOnFoot();
            Vector3 camp = Play.Game.Shed.m_Sheds[6].pos;
            float eye = fps.GetEyePos().Y;
            // This horizontal offset puts the eye 920 from camp 6, just beyond its reach; the 700
            // used later is within it.
            float outside = (float)Math.Sqrt(920.0 * 920.0 - (eye - camp.Y) * (eye - camp.Y));
            int mark = Play.Mark;
            WorldPut(camp + new Vector3(outside, 0, 0), camp);
            Play.Pad("Y");
            // Pressing Y out of reach must neither show the prompt nor search the camp.
            Assert.False(Play.Within(() => Play.Saw("Press Y To Search Camp", mark) || Play.Game.Shed.m_Sheds[6].searched, 2));

            mark = Play.Mark;
            WorldPut(camp + new Vector3(700, 0, 0), camp);
            Play.WaitForText("Press Y To Search Camp [White]", mark);
            mark = Play.Mark;
            Play.PressUntil("Y", () => Play.Game.Shed.m_Sheds[6].searched, "the camp to be searched");
            Play.WaitForText("Camp Searched [White]", mark);
            // A camp other than camp 0 must neither complete the maps objective nor change the
            // route.
            Assert.False(sheds.m_Done);
            Assert.NotSame(helicopter.m_Route2, helicopter.m_CurrentRoute);
        }

        [Fact]
        public void J35_ExplosivesSetAtTheAmmoDumpCountDownAndBlowIt()
        {
            WorldOnFoot();
            // The spot is offset from cabin 3's position, and the player faces +X from it.
            Vector3 bomb = cabins.m_Cabins[3].cabnPos + new Vector3(-100, 32, 200);
            int mark = Play.Mark;
            WorldPut(bomb, bomb + new Vector3(100, 0, 0));
            Play.WaitForText("Press Y To Set Exsplosives [White]", mark);

            mark = Play.Mark;
            // The timer dropping under 6 is taken as the fuse being lit, and "TIMER: 5.9" as its
            // first readout.
            Play.PressUntil("Y", () => cabins.m_Cabins[3].timer < 6.0f, "the fuse to be lit");
            Play.WaitForText("TIMER: 5.9", mark);
            float lit = cabins.m_Cabins[3].timer;
            // A fall of more than 0.05 from the first reading shows the count is running.
            Play.WaitFor(() => cabins.m_Cabins[3].timer < lit - 0.05f, "the timer to count down");
            Assert.False(cabins.m_AllBlown);

            // The fuse burns about 17 s; the rest of it is moved along.
            WorldQuiet(() => cabins.m_Cabins[3].timer = 0.05f);
            Play.WaitFor(() => cabins.m_Cabins[3].blown, "the ammo dump to blow");
            Play.WaitFor(() => cabins.m_AllBlown, "the objective");
        }

        [Fact]
        public void J36_TheMinefieldFogsTheViewAndAMineUnderfootBlows()
        {
            WorldOnFoot();
            Vector3 mine = landmines.m_LandMines[0].pos;
            // 330 short of mine 0 is inside the minefield, yet the mine is not set off.
            WorldPut(mine + new Vector3(-330, 0, 0), mine);
            Play.WaitFor(() => fps.m_InMineField, "the minefield");
            // A visibility Y above 3 is taken as the minefield fog.
            Play.WaitFor(() => Game1.m_Visability.Y > 3.0f, "the fog");
            Assert.False(landmines.m_LandMines[0].blown);
            Assert.Equal(100.0f, fps.GetHealth());

            // m_MoveTimer is cleared so that walking starts at once.
            WorldQuiet(() => fps.m_MoveTimer = 0);
            // The player faces the mine, so holding the stick forward walks him onto it.
            Play.Pad("LeftThumbstickUp 90");
            Play.WaitFor(() => landmines.m_LandMines[0].blown, "the mine to blow");
            Play.WaitFor(() => fps.GetHealth() <= 0.0f, "the blast to kill the player");
            // Only the mine that was stepped on may blow.
            Assert.False(landmines.m_LandMines[1].blown);
        }

        [Fact]
        public void J36b_AMineBlastHurtsByDistanceAndNotBeyond900()
        {
            WorldOnFoot();
            float eye = fps.GetEyePos().Y;
            // A shot mine blows where it lies and hurts whoever is within 900 of it.
            Vector3 far = landmines.m_LandMines[2].pos;
            // At 950 the player is past the 900 blast reach, so shooting this mine must cost no
            // health.
            float at950 = (float)Math.Sqrt(950.0 * 950.0 - (eye - far.Y) * (eye - far.Y));
            WorldPut(far - new Vector3(0, 0, at950), far);
            Play.PressUntil("RightTrigger 12", () => landmines.m_LandMines[2].blown, "the far mine to blow");
            Assert.False(Play.Within(() => fps.GetHealth() < 100.0f, 1));

            Vector3 near = landmines.m_LandMines[0].pos;
            // At 800 the player is inside the reach; J33b uses the same horizontal offset from eye
            // height.
            float at800 = (float)Math.Sqrt(800.0 * 800.0 - (eye - near.Y) * (eye - near.Y));
            WorldPut(near - new Vector3(0, 0, at800), near);
            float lowest = 100.0f;
            Play.PressUntil("RightTrigger 12", () =>
            {
                lowest = Math.Min(lowest, fps.GetHealth());
                return landmines.m_LandMines[0].blown;
            }, "the near mine to blow");
            // The lowest health is still recorded for 0.3 s after the blow, in case damage lands a
            // frame late. The 50 to 62 range brackets the expected 58.
            Play.Within(() => { lowest = Math.Min(lowest, fps.GetHealth()); return false; }, 0.3);
            // (1 - 800²/900²) · 200 ≈ 42 off 100.
            Assert.InRange(lowest, 50.0f, 62.0f);
        }

        [Fact]
        public void J37_ThePlayerKilledAtAnMGNestRespawnsWithFullHealthAtTheCheckpoint()
        {
            WorldOnFoot();
            Vector3 checkpoint = fps.m_PosDeathSave;
            Vector3 nest = mgnest.m_MGNest[0].pos;
            // 2000 from nest 0 is well within its 3500 reach, so the player stays under fire until
            // he dies.
            WorldPut(nest + new Vector3(0, 0, 2000), nest);
            Play.WaitFor(() => fps.GetHealth() < 80.0f, "the nest's fire");
            Play.WaitFor(() => fps.GetHealth() <= 0.0f, "the player to die", 30);
            // Health back to 100 marks the respawn.
            Play.WaitFor(() => fps.GetHealth() >= 100.0f, "the respawn", 30);
            Vector3 pos = fps.m_Pos;
            // X and Z distances are summed and Y is ignored, so ground height does not matter.
            Assert.InRange(Math.Abs(pos.X - checkpoint.X) + Math.Abs(pos.Z - checkpoint.Z), 0.0f, 100.0f);
            // m_Reserect must be cleared once the respawn is done.
            Assert.False(fps.m_Reserect);
        }

        [Fact]
        public void J38_ExtractionAfterTheMapsFliesOutToTheCredits()
        {
            WorldOnFoot();
            Vector3 camp = Play.Game.Shed.m_Sheds[0].pos;
            WorldPut(camp + new Vector3(600, 0, 0), camp);
            Play.PressUntil("Y", () => sheds.m_Done, "the maps");

            // The pickup flight is a minute long; the helicopter is moved along its route to the pickup point.
            Vector3 pickup = helicopter.m_Route2[0];
            // The player stands 300 along X from the pickup point, looking at it.
            WorldPut(new Vector3(pickup.X + 300, 0, pickup.Z), pickup);
            WorldQuiet(() =>
            {
                // The helicopter is put 1 unit off the pickup point, with the route and leg
                // indices both reset to 0.
                Play.Game.Huey.m_HeliPos = pickup + Vector3.UnitZ;
                helicopter.m_RouteIndex = 0;
                helicopter.m_CurrentRouteNumIndex = 0;
            });
            // Either the extraction flag or the switch to m_Route3 lets the test go on, in case
            // the flag is missed between polls.
            Play.WaitFor(() => helicopter.m_Extraction || helicopter.m_CurrentRoute == helicopter.m_Route3, "the extraction");
            Play.WaitFor(() => helicopter.m_CurrentRoute == helicopter.m_Route3, "the fly-out", 20);
            Assert.True(Play.Game.Huey.m_AttachedToHuey);
            // On the ride out, the helicopter's dual M60 must be in hand.
            Assert.Equal(weapon.TYPE_DUALM60, fps.GetCurWeaponType());

            // The fly-out is longer still; it is moved along to its last legs.
            int mark = Play.Mark;
            WorldQuiet(() =>
            {
                // The helicopter goes to leg 2 of m_Route3 with the index at 2; the credits text
                // must follow from there.
                Play.Game.Huey.m_HeliPos = helicopter.m_Route3[2] + Vector3.UnitX;
                helicopter.m_RouteIndex = 2;
                helicopter.m_CurrentRouteNumIndex = 2;
            });
            Play.WaitForText("To Be Continued... On The Border [White]", mark);
            Assert.True(helicopter.m_End);
            WorldQuiet(() =>
            {
                // The legs are taken in falling order, 2 and then 0, as in WorldOnFoot's skip
                // check; m_Done is awaited from leg 0.
                Play.Game.Huey.m_HeliPos = helicopter.m_Route3[0] + Vector3.UnitX;
                helicopter.m_RouteIndex = 0;
                helicopter.m_CurrentRouteNumIndex = 0;
            });
            Play.WaitFor(() => helicopter.m_Done, "the end");
            Play.WaitFor(() => Play.Game.InMenu, "the closing menu");
        }

        [Fact]
        public void J39_MusicAndCalloutsFollowThePlayersSituation()
        {
            // The music's maximum volume is set before the mission, so the fade checks below have
            // a level to work with.
            Game1.m_MusicVolumeMax = 0.6f;
            WorldOnFoot();
            Vector3 callout = Play.Get<Vector3>(typeof(Game1), "m_MineFieldAheadPos");
            // The player stands 500 along Z from the callout's position, looking at it.
            WorldPut(new Vector3(callout.X, 0, callout.Z + 500), callout);
            Play.WaitFor(() => Play.Get<bool>(typeof(Game1), "m_MineFieldAheadPlayed"), "the landmines-ahead callout");
            // The menu music must stop within 30 s once the player is on foot.
            Play.WaitFor(() => !Play.Get<bool>(typeof(Game1), "isPlaying"), "the menu music to fade out", 30);

            Vector3 mine = landmines.m_LandMines[0].pos;
            WorldPut(mine + new Vector3(-400, 0, 0), mine);
            // The minefield cue must be playing and its volume above 0.05, which shows the fade-in
            // has begun.
            Play.WaitFor(() => WorldMusicPlaying("m_MineMusic", "minefield") && Play.Get<float>(typeof(Game1), "m_MineMusicVolume") > 0.05f,
                "the minefield music to fade in");

            // Far from every enemy: calm.
            WorldPut(new Vector3(20000, 0, 60000), new Vector3(21000, 0, 60000));
            // The spot at X 20000, Z 60000 is taken as far from every enemy.
            Play.WaitFor(() => WorldMusicPlaying("m_RoamMusic", "insight"), "the calm music");
            Cue minefield = Play.Get<Cue>(typeof(Game1), "m_MineMusic");
            // The minefield cue must both stop and have its volume fall to 0 or below.
            Play.WaitFor(() => !minefield.IsPlaying && Play.Get<float>(typeof(Game1), "m_MineMusicVolume") <= 0.0f,
                "the minefield music to fade out and stop");
        }

        private static bool WorldMusicPlaying(string field, string cue)
        {
            Cue music = Play.Get<Cue>(typeof(Game1), field);
            // A field that holds no cue yet reads as not playing, so waits can poll before the cue
            // exists.
            return music != null && music.Name == cue && music.IsPlaying;
        }

        /// <summary>
        /// A new mission, the intro skipped with Y and the step-off done: the player stands on his
        /// own feet. The tutorials count as seen, so none of them freezes the game.
        /// </summary>
        private static void WorldOnFoot()
        {
            Play.NewMission();
            // Tutorials are marked seen both before and after the step-off, since each Continue
            // may be followed by a new tutorial.
            Play.TutorialsSeen();
            Play.Continue();
            // Y is pressed until the helicopter has left m_Route0 or its index has reached 0.
            Play.PressUntil("Y", () => helicopter.m_CurrentRoute != helicopter.m_Route0 || helicopter.m_RouteIndex <= 0, "the intro to be skipped");
            Play.WaitFor(() => !Play.Game.Huey.m_AttachedToHuey, "the step-off", 20);
            Play.TutorialsSeen();
            Play.Continue();
        }

        /// <summary>Puts the player at a spot (on the ground), looking at a point.</summary>
        private static void WorldPut(Vector3 spot, Vector3 lookAt)
        {
            Vector3 normal = Vector3.UnitY;
            // Only the X and Z of spot are used. The ground height under them comes from
            // heightmap.Intersect with normal preset to UnitY, and the eye is placed 180 above it.
            Vector3 pos = new Vector3(spot.X, heightmap.Intersect(spot, ref normal) + 180.0f, spot.Z);
            Vector3 d = lookAt - pos;
            // The yaw is measured from +X towards -Z. For example, d = (1,0,0) gives 0 and d =
            // (0,0,-1) gives π/2.
            float yaw = (float)Math.Atan2(-d.Z, d.X);
            // The pitch is the angle of the rise over the horizontal distance, so looking down
            // gives a negative value.
            float pitch = (float)Math.Atan2(d.Y, Math.Sqrt(d.X * d.X + d.Z * d.Z));
            WorldQuiet(() =>
            {
                fps.m_Pos = pos;
                fps.m_Eye = pos;
                // m_At lies 100 units from pos along d. A d of zero length, from looking at the
                // eye point itself, would make this division by zero.
                fps.m_At = pos + d * (100.0f / d.Length());
                // A negative yaw is wrapped into the range 0 to 2π. For example, -π/2 becomes
                // 3π/2.
                Game1.FPS.SetYaw(yaw < 0 ? yaw + 2.0f * (float)Math.PI : yaw);
                Game1.FPS.SetPitch(pitch);
                fps.m_MoveTimer = 0.0f;
            });
            // The move counts as done once the eye is within 100 of pos.
            Play.WaitFor(() => (fps.GetEyePos() - pos).LengthSquared() < 100.0f * 100.0f, "the player at " + pos);
        }

        /// <summary>
        /// Kills the pilot's guards (groups 0 and 1) from slot 'from' of group 1 on, and all of group 0;
        /// as the pilot's shots do.
        /// </summary>
        private static void WorldKillGuards(int from)
        {
            WorldQuiet(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    badguy[] group = Play.Game.Farmers.m_FarmerGroups[i].BadGuy;
                    // Group 1 starts at slot 'from', while group 0 is always cleared from slot 0.
                    for (int j = (i == 1 ? from : 0); j < group.Length; j++)
                    {
                        // Guards who are already dead are skipped, so Kill runs at most once for
                        // each guard here.
                        if (group[j].Health > 0)
                        {
                            group[j].Health = 0;
                            group[j].Kill();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Runs an action between two iterations of the update thread: the game's freeze holds the
        /// thread at the top of its loop (it stops counting updates) until the action is done.
        /// </summary>
        private static void WorldQuiet(Action action)
        {
            // m_fpsUpdateCount is a private instance field and is read here as a float.
            FieldInfo count = typeof(Game1).GetField("m_fpsUpdateCount", BindingFlags.Instance | BindingFlags.NonPublic);
            Game1 game = Play.Game;
            Play.Set(typeof(Game1), "m_FreezeRender", true);
            try
            {
                // If the counter has not settled within 10 s, the job fails instead of hanging.
                DateTime end = DateTime.UtcNow.AddSeconds(10);
                float last = (float)count.GetValue(game);
                DateTime still = DateTime.UtcNow;
                // The counter must stay the same for 100 ms in a row; any change restarts that
                // span.
                while (DateTime.UtcNow - still < TimeSpan.FromMilliseconds(100))
                {
                    if (DateTime.UtcNow > end)
                    {
                        throw new XunitException("the update thread did not stop");
                    }
                    Thread.Sleep(5);
                    float now = (float)count.GetValue(game);
                    if (now != last)
                    {
                        last = now;
                        still = DateTime.UtcNow;
                    }
                }
                // The action runs only after the counter has settled.
                action();
            }
            finally
            {
                // The freeze is lifted in the finally block, so a throwing action or a timeout
                // cannot leave the game frozen.
                Play.Set(typeof(Game1), "m_FreezeRender", false);
            }
        }
    }
}
