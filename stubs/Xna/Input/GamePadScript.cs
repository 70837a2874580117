// Stands in for XNA 3.1's gamepad hardware: pad One's buttons, read as a script from standard input.
//
// Each line names Buttons values held together (e.g. "A", "DPadDown", "LeftThumbstickUp RightTrigger"),
// optionally followed by the number of frames to hold them; they are then released for ReleaseFrames
// frames before the next line is taken. A line with only a number waits that many frames. Names are
// separated by spaces, commas or '+', case does not matter, and '#' starts a comment. At the end of
// the input the pad stays idle. Frames are the Game loop's: Game.Run calls Tick once per frame.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    internal static class GamePadScript
    {
        /// <summary>
        /// Default hold. The game's menu takes one action per press and then ignores the pad for
        /// 300 ms (input.cs: inputTimer = 1.5, less 0.005 per elapsed millisecond), so a short hold
        /// cannot be read twice unless a frame takes longer than 75 ms.
        /// </summary>
        internal const int HoldFrames = 4;

        /// <summary>
        /// Default release after a held line: hold + release = 24 frames, 400 ms at 60 Hz, so the
        /// next menu press comes after the 300 ms lockout has run out.
        /// </summary>
        internal const int ReleaseFrames = 20;

        private static readonly object sync = new object();
        private static volatile TextReader source;
        private static ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private static volatile Buttons current;
        private static int framesLeft;
        private static bool holding;

        /// <summary>
        /// Buttons held on pad One this frame.
        /// </summary>
        internal static Buttons Current
        {
            get
            {
                StartReader();
                return current;
            }
        }

        /// <summary>
        /// Advances the script by one frame; takes the next line when the last one is done.
        /// </summary>
        internal static void Tick()
        {
            StartReader();
            lock (sync)
            {
                if (framesLeft > 0)
                {
                    framesLeft--;
                    if (framesLeft > 0)
                    {
                        return;
                    }
                    if (holding)
                    {
                        holding = false;
                        current = 0;
                        framesLeft = ReleaseFrames;
                        return;
                    }
                }

                string line;
                while (framesLeft == 0 && lines.TryDequeue(out line))
                {
                    Start(line);
                }
            }
        }

        private static void Start(string line)
        {
            int hash = line.IndexOf('#');
            if (hash >= 0)
            {
                line = line.Substring(0, hash);
            }

            Buttons pressed = 0;
            int frames = -1;
            foreach (string token in line.Split(new char[] { ' ', '\t', ',', '+' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int number;
                Buttons button;
                if (int.TryParse(token, out number))
                {
                    frames = Math.Max(number, 0);
                }
                else if (Enum.TryParse<Buttons>(token, true, out button) && Enum.IsDefined(typeof(Buttons), button))
                {
                    pressed |= button;
                }
                else
                {
                    Console.Error.WriteLine("pad: unknown button '" + token + "' ignored");
                }
            }

            if (pressed != 0)
            {
                current = pressed;
                holding = true;
                framesLeft = frames < 0 ? HoldFrames : Math.Max(frames, 1);
            }
            else
            {
                current = 0;
                holding = false;
                framesLeft = frames < 0 ? 0 : frames;
            }
        }

        /// <summary>
        /// Starts reading Console.In on first use, and starts over (script and pad state) when a
        /// caller has since pointed Console.In elsewhere with Console.SetIn.
        /// </summary>
        private static void StartReader()
        {
            TextReader input = Console.In;
            if (input == source)
            {
                return;
            }
            lock (sync)
            {
                if (input == source)
                {
                    return;
                }
                ConcurrentQueue<string> queue = new ConcurrentQueue<string>();
                lines = queue;
                current = 0;
                framesLeft = 0;
                holding = false;
                source = input;
                Thread thread = new Thread(() => Read(input, queue));
                thread.IsBackground = true;
                thread.Name = "GamePad stdin";
                thread.Start();
            }
        }

        private static void Read(TextReader input, ConcurrentQueue<string> lines)
        {
            try
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lines.Enqueue(line);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
