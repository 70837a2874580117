/*
 * Plays one shared Game1 through its title screen, menus, a mission, saved unlocks and Exit. The
 * tests run in name order and share state. Each test first reaches its own starting point through
 * Play helpers, which walk back from wherever the last test left the menus. Text checks use a mark
 * taken just before a press, so only lines drawn after that press can match.
 */
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace fenvoTo.Tests
{
    /// <summary>
    /// The jobs the game offers a player, one play-through of the one game: title, menus and their
    /// options, the mission and what is done in it, and last Exit.
    /// </summary>
    [TestCaseOrderer("fenvoTo.Tests.ByName", "fenvoTo.Tests")]
    public partial class Jobs
    {
        public Jobs()
        {
            // After the first call this only re-attaches the line catcher if the runner has
            // swapped Console.Out, so every test's constructor can call it.
            Play.Start();
        }

        [Fact]
        public void J01_StartOnTheTitleOpensTheStartMenu()
        {
            Play.Start();
            // Mark 0 searches every line since the run began, so a title drawn before this test
            // still counts.
            Play.WaitForText("Press Start [White]", 0, 120);
            int mark = Play.Mark;
            Play.Pad("Start");
            Play.WaitForText("Single Player [White]", mark, 60);
            Assert.True(Play.Saw("Exit [Gray]", mark));
            Assert.NotNull(Game1.m_StorageDevice);
        }

        [Fact]
        public void J02_MenuScrollStopsAtTheEndsAndBackReturns()
        {
            Play.ToStartMenu();
            Play.ToRow(0);
            int mark = Play.Mark;
            Play.ToRow(1);
            Play.WaitForText("Options [White]", mark);
            Play.ToRow(2);
            Play.ToRow(3);
            // Menu presses once at row 3 and then requires 0/3 still, which proves the bottom row
            // stops scrolling instead of wrapping.
            Play.Menu("DPadDown", 0, 3);
            Play.ToRow(2);
            Play.ToRow(1);
            Play.Menu("A", 3, 0);
            // Back from Options lands on row 0, not on the row it was entered from.
            Play.Menu("B", 0, 0);
        }

        [Fact]
        public void J03_SinglePlayerDeployStartsAMissionAndTheInGameMenuQuits()
        {
            Play.NewMission();
            Assert.Equal(100.0f, engine.input.fps.GetHealth());
            Assert.True(Play.Game.Huey.m_AttachedToHuey);
            int mark = Play.Mark;
            Play.OpenInGameMenu();
            Play.WaitForText("Resume [White]", mark);
            Play.Press("A");
            Play.WaitFor(() => !Play.Game.InMenu, "Resume");
            Play.OpenInGameMenu();
            // Row 4 opens the quit confirmation at depth 8. Its A then returns to the start menu
            // at 0/0.
            Play.ToRow(4);
            mark = Play.Mark;
            Play.Menu("A", 8, 0);
            Play.WaitForText("Quit? All Progress Will Be Lost [White]", mark);
            Play.Menu("A", 0, 0);
        }

        [Fact]
        public void J06_OptionsRollChangesMusicVolumeWithinItsLimits()
        {
            Play.ToStartMenu();
            Play.ToRow(1);
            Play.Menu("A", 3, 0);
            int mark = Play.Mark;
            Play.Pad("RightThumbstickLeft 60");
            // The long hold pins the volume at its floor, and the field must then be exactly 0.
            Play.WaitForText("Music Volume    0 [White]", mark);
            Assert.Equal(0.0f, Game1.m_MusicVolumeMax);
            // A short push only has to lift it above 0.1, so no exact step size is assumed.
            Play.Pad("RightThumbstickRight 4");
            Play.WaitFor(() => Game1.m_MusicVolumeMax > 0.1f, "the volume to rise");
            Play.Pad("RightThumbstickRight 60");
            Play.WaitForText("Music Volume    100 [White]", mark);
            Play.Menu("B", 0, 0);
        }

        [Fact]
        public void J07_ControlsSelectTogglesInvertYAndKeepsTheRow()
        {
            Play.ToStartMenu();
            Play.Menu("A", 1, 0);
            Play.ToRow(1);
            Play.ToRow(2);
            Play.Menu("A", 4, 2);
            Play.ToRow(1);
            Play.ToRow(0);
            // The current sign is kept so each toggle can be checked as a negation. A positive
            // value afterwards reads as Inverted.
            float invert = engine.input.input.m_InvertY;
            int mark = Play.Mark;
            Play.PressUntil("A", () => engine.input.input.m_InvertY == -invert, "Invert Y to flip");
            Play.WaitForText(invert < 0 ? "Inverted [White]" : "Not Inverted [White]", mark);
            Play.PressUntil("A", () => engine.input.input.m_InvertY == invert, "Invert Y to flip back");
            Assert.Equal(0, Play.MenuRow);
            Play.Menu("B", 1, 0);
            Play.Menu("B", 0, 0);
        }

        [Fact]
        public void J08_BuyGameShowsTheMarketplaceInTrialAndIsSkippedOutsideIt()
        {
            Play.ToStartMenu();
            Assert.True(Guide.IsTrialMode);
            Play.ToRow(1);
            Play.ToRow(2);
            int mark = Play.Mark;
            // Pad rather than Press, because buying moves no menu and Press would keep retrying.
            Play.Pad("A");
            Play.WaitForText("Marketplace shown", mark);
            Play.ToRow(1);

            // Outside trial the Buy Game row is skipped: down from row 1 lands on 3, and up from 3
            // lands on 1. The finally block restores trial mode for later tests.
            Guide.SimulateTrialMode = false;
            try
            {
                Play.Menu("DPadDown", 0, 3);
                Play.Menu("DPadUp", 0, 1);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
            Play.ToRow(0);
        }

        [Fact]
        public void J12_UnlocksAreSavedAndReadBackAndAMissingOrShortFileReadsLocked()
        {
            Play.ToStartMenu();
            KGBUnLock saved = new KGBUnLock();
            saved.Unlocked = new bool[] { true, false, true, false };
            Game1.SaveUnlock(ref saved);
            KGBUnLock read = new KGBUnLock();
            read.Unlocked = new bool[4];
            Game1.ReadUnlock(ref read);
            Assert.Equal(saved.Unlocked, read.Unlocked);

            string file = Directory.GetFiles(Play.StorageRoot, "*UnLocks.txt", SearchOption.AllDirectories)[0];
            // A one-line file sets only the first flag and reads the rest as false.
            File.WriteAllLines(file, new[] { "true" });
            Game1.ReadUnlock(ref read);
            Assert.Equal(new[] { true, false, false, false }, read.Unlocked);
            File.Delete(file);
            // Setting a flag first shows that a missing file clears every flag rather than leaving
            // old values.
            read.Unlocked[0] = true;
            Game1.ReadUnlock(ref read);
            Assert.Equal(new bool[4], read.Unlocked);
        }

        [Fact]
        public void Z09_ExitEndsTheGame()
        {
            Play.ToStartMenu();
            Play.ToRow(1);
            Play.ToRow(2);
            Play.ToRow(3);
            // Pad, not Press: Exit moves no menu, so success is the game thread ending. The Z name
            // makes it sort last, since Start never relaunches an ended game.
            Play.Pad("A");
            Play.WaitFor(() => Play.Ended, "the game to end", 30);
        }
    }
}
