/*
 * Three jobs drive the running game through Play's menu, pad and wait helpers and check what
 * follows. J05 picks the first row of the weapons menu and then tries a locked row. J13 leaves the
 * helicopter's SkipIntro flag set before a new mission starts. J21 empties the reserve after one
 * shot and checks that X starts no reload.
 */
using Xunit;
using fenvoTo.engine.input;
using fenvoTo.engine.render;

namespace fenvoTo.Tests
{
    public partial class Jobs
    {
        [Fact]
        public void J05_WeaponsMenuAppliesTheFirstRowAndRefusesALockedOne()
        {
            Play.ToStartMenu();
            Play.Menu("A", 1, 0);
            Play.ToRow(1);
            Play.Menu("A", 2, 0);
            Play.Menu("A", 1, 0);
            Play.WaitFor(() => fps.GetWeapon().Type == weapon.TYPE_M4, "the M4 to be applied");

            Play.ToRow(1);
            Play.Menu("A", 2, 0);
            Play.ToRow(1);
            Play.ToRow(2);
            // The mark is taken before moving to row 3, so the wait only matches text drawn after
            // this point.
            int mark = Play.Mark;
            Play.ToRow(3);
            Play.WaitForText("RPG [Red]", mark);
            Play.Menu("A", 1, 0);
            Play.Menu("B", 0, 0);
            Play.NewMission();
            // Pressing A on the locked RPG row and backing out with B must leave the M4 in hand
            // into the next mission.
            Assert.Equal(weapon.TYPE_M4, fps.GetWeapon().Type);
        }

        [Fact]
        public void J13_ASkippedFlyOutLeavesTheNextMissionsIntro()
        {
            Play.NewMission();
            Play.OpenInGameMenu();
            // What Y does while riding out at the end of a mission (Game1.UpdateThread.cs), after the intro.
            Play.Game.Huey.SkipIntro = true;
            int mark = Play.Mark;
            Play.NewMission();
            Play.WaitForText("Press Y To Skip Intro", mark);
            // WorldOnFoot counts an index of 0 or less as a skipped intro, so an index above 2
            // shows this intro was not run out.
            Assert.True(helicopter.m_RouteIndex > 2);
        }

        [Fact]
        public void J21_NoReloadStartsWithAnEmptyReserve()
        {
            Play.NewMission();
            Play.Continue();
            int type = fps.GetWeapon().Type;
            Play.Pad("RightTrigger 20");
            // The shot leaves the magazine short of m_MagSize, so only the empty reserve can keep
            // a reload from starting.
            Play.WaitFor(() => fps.GetWeapon().NumBulletInMag < fps.GetWeapon().m_MagSize, "a shot");
            Play.WaitFor(() => !weapon.m_Reloading, "the trigger to be let go");
            fps.SetAmmoCount(type, 0);
            Play.Pad("X", "X");
            Assert.False(Play.Within(() => weapon.m_Reloading, 2));
        }
    }
}
