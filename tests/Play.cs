using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace fenvoTo.Tests
{
    /// <summary>
    /// The one Game1 that Program creates, run once for the whole test run on a thread of its own:
    /// the pad is fed as a player would (lines of the stand-in's pad script), and what the game
    /// draws as text is caught line by line.
    /// </summary>
    public static class Play
    {
        private static readonly BlockingCollection<string> s_Pad = new BlockingCollection<string>();
        private static readonly List<string> s_Lines = new List<string>();
        private static Thread s_Thread;
        private static TextWriter s_Out;
        private static readonly List<string> s_Log = new List<string>();
        private static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();

        public static void Start()
        {
            lock (s_Lines)
            {
                // The test runner may point Console.Out elsewhere around each test.
                if (s_Out != null && Console.Out != s_Out)
                {
                    Console.SetOut(new LineCatcher());
                    s_Out = Console.Out;
                }
                if (s_Thread != null)
                    return;
                string root = Path.Combine(Path.GetTempPath(), "fenvoTo-tests-" + Environment.ProcessId);
                Directory.CreateDirectory(root);
                Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", root);
                Console.SetIn(new PadReader());
                Console.SetOut(new LineCatcher());
                s_Out = Console.Out;
                s_Thread = new Thread(() => Game.Run());
                s_Thread.IsBackground = true;
                s_Thread.Start();
            }
        }

        /// <summary>The Game1 that Program holds and runs.</summary>
        public static Game1 Game
        {
            get { return (Game1)typeof(Game1).Assembly.GetType("fenvoTo.Program").GetMethod("GetGame").Invoke(null, null); }
        }

        public static string StorageRoot
        {
            get { return Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT"); }
        }

        public static bool Ended
        {
            get { return s_Thread != null && !s_Thread.IsAlive; }
        }

        /// <summary>Queues pad lines, e.g. "A", "DPadDown", "LeftThumbstickUp 60", "30".</summary>
        public static void Pad(params string[] lines)
        {
            foreach (string line in lines)
            {
                lock (s_Lines) s_Log.Add(s_Clock.ElapsedMilliseconds + " > " + line + " (" + MenuDepth + "/" + MenuRow + ")");
                s_Pad.Add(line);
            }
        }

        /// <summary>How many lines have been written so far; a mark for Saw.</summary>
        public static int Mark
        {
            get { lock (s_Lines) return s_Lines.Count; }
        }

        /// <summary>Whether a line starting with text was written after the mark.</summary>
        public static bool Saw(string text, int mark = 0)
        {
            lock (s_Lines)
                return s_Lines.Skip(mark).Any(l => l.StartsWith(text, StringComparison.Ordinal));
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            string trace = "";
            while (!condition())
            {
                string now = MenuDepth + "/" + MenuRow + "/" + engine.input.input.m_MenuScroll + "/" + Mark + " ";
                if (!trace.EndsWith(now)) trace += now;
                if (DateTime.UtcNow > end)
                {
                    string tail;
                    lock (s_Lines)
                        tail = string.Join("\n", s_Log.Skip(Math.Max(0, s_Log.Count - 60)));
                    throw new XunitException("timed out waiting for " + what + " (menu " + MenuDepth + " row " + MenuRow
                        + ", in menu " + Game.InMenu + ") trace " + trace + "; last lines:\n" + tail);
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>Whether the condition comes true within the time (for what must not happen).</summary>
        public static bool Within(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        public static void WaitForText(string text, int mark = 0, int seconds = 30)
        {
            WaitFor(() => Saw(text, mark), "\"" + text + "\"", seconds);
        }

        /// <summary>A private static of the game's, read by name.</summary>
        public static T Get<T>(Type type, string name)
        {
            return (T)Field(type, name).GetValue(null);
        }

        public static void Set(Type type, string name, object value)
        {
            Field(type, name).SetValue(null, value);
        }

        private static FieldInfo Field(Type type, string name)
        {
            return type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public static int MenuDepth
        {
            get { return Get<int>(typeof(Game1), "m_MenuDepth"); }
        }

        public static int MenuRow
        {
            get { return Get<int>(typeof(Game1), "m_Menu0Selected"); }
        }

        /// <summary>
        /// Presses a button and waits until the menu is at depth and row. The game reads a menu
        /// press in one frame only, and its update thread may miss that frame on a busy machine,
        /// so a press that changed nothing is given again.
        /// </summary>
        public static void Menu(string button, int depth, int row)
        {
            if (MenuDepth == depth && MenuRow == row)
            {
                Pad(button);
                Thread.Sleep(450);
            }
            else
            {
                Press(button);
            }
            WaitFor(() => MenuDepth == depth && MenuRow == row, button + " to menu " + depth + " row " + row);
        }

        /// <summary>Presses a button until the menu moves.</summary>
        public static void Press(string button)
        {
            int fromDepth = MenuDepth;
            int fromRow = MenuRow;
            bool fromMenu = Game.InMenu;
            for (int i = 0; i < 5; i++)
            {
                Pad(button);
                Thread.Sleep(450);
                if (Within(() => MenuDepth != fromDepth || MenuRow != fromRow || Game.InMenu != fromMenu, 2))
                    return;
            }
            throw new XunitException(button + " did not move the menu from " + fromDepth + "/" + fromRow);
        }

        /// <summary>Scrolls the current menu to a row, a press at a time.</summary>
        public static void ToRow(int row)
        {
            for (int i = 0; i < 12 && MenuRow != row; i++)
                Press(MenuRow < row ? "DPadDown" : "DPadUp");
            Assert.Equal(row, MenuRow);
        }

        /// <summary>From the title, or wherever the menus are, to the start menu.</summary>
        public static void ToStartMenu()
        {
            Start();
            if (!engine.input.input.m_ControllerSet)
            {
                WaitForText("Press Start", 0, 120);
                Pad("Start");
            }
            WaitFor(() => !Game1.m_InMenuLoad, "the menu", 60);
            OpenInGameMenu();
            while (MenuDepth != 0)
            {
                if (MenuDepth >= 5)
                {
                    if (MenuDepth == 6 || MenuDepth == 7)
                        Press("B");
                    else if (MenuDepth == 5 && MenuRow != 4)
                        ToRow(4);
                    else
                        Press("A");
                }
                else
                {
                    Press("B");
                }
            }
            ToRow(0);
        }

        /// <summary>In the game, Start opens the in-game menu.</summary>
        public static void OpenInGameMenu()
        {
            for (int i = 0; i < 5 && !Game.InMenu; i++)
            {
                Continue();
                Pad("Start 10");
                Within(() => Game.InMenu, 3);
            }
            WaitFor(() => Game.InMenu, "the in-game menu");
        }

        public static bool Frozen
        {
            get { return Get<bool>(typeof(Game1), "m_FreezeRender"); }
        }

        /// <summary>A tutorial freezes the game until A is pressed; presses A until it goes on.</summary>
        public static void Continue()
        {
            for (int i = 0; i < 10 && Frozen; i++)
            {
                Pad("A");
                Within(() => !Frozen, 2);
            }
            Assert.False(Frozen);
        }

        /// <summary>Every tutorial marked seen, so that none of them freezes the game.</summary>
        public static void TutorialsSeen()
        {
            Game1.m_HitTutorial = 2;
            Game1.m_GrenadeTutorial = 2;
            Game1.m_KillTutorial = 2;
            Game1.m_RPGTutorial = 2;
            Game1.m_PilotTutorial = 2;
            Game1.m_GetRPGTutorial = 2;
            Game1.m_AimAssistTutorial = 2;
        }

        /// <summary>Presses a button until the condition holds.</summary>
        public static void PressUntil(string button, Func<bool> condition, string what)
        {
            for (int i = 0; i < 5 && !condition(); i++)
            {
                Pad(button);
                Within(condition, 2);
            }
            WaitFor(condition, what);
        }

        /// <summary>A new mission: Single Player, Deploy, and the game is on.</summary>
        public static void NewMission()
        {
            ToStartMenu();
            Menu("A", 1, 0);
            Press("A");
            WaitFor(() => !Game.InMenu, "the mission", 30);
        }

        private class PadReader : TextReader
        {
            public override string ReadLine()
            {
                return s_Pad.Take();
            }
        }

        private class LineCatcher : TextWriter
        {
            private readonly StringBuilder m_Line = new StringBuilder();

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            public override void Write(char value)
            {
                lock (s_Lines)
                {
                    if (value == '\n')
                    {
                        s_Lines.Add(m_Line.ToString());
                        s_Log.Add(s_Clock.ElapsedMilliseconds + " " + m_Line.ToString());
                        m_Line.Clear();
                    }
                    else if (value != '\r')
                    {
                        m_Line.Append(value);
                    }
                }
            }
        }
    }

    /// <summary>Runs a class's tests in the order of their names: the jobs are one play-through.</summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases)
            where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
