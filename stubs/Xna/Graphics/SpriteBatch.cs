// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.SpriteBatch and SpriteFont; the strings drawn are the game's visible output.
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Draws nothing, but records each DrawString of the frame as "text [ColourName]". EndFrame writes
    /// the frame's lines to standard output when there is at least one and they differ from the last
    /// frame written.
    /// </summary>
    public class SpriteBatch
    {
        private static readonly object s_Lock = new object();
        private static readonly List<string> s_Frame = new List<string>();
        private static string s_LastWritten;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
        }

        public void Begin()
        {
        }

        public void Begin(SpriteBlendMode blendMode)
        {
        }

        public void End()
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            if (spriteFont == null)
                throw new ArgumentNullException("spriteFont");
            if (text == null)
                throw new ArgumentNullException("text");

            string line = OneLine(text) + " [" + ColourName(color) + "]";
            lock (s_Lock)
            {
                s_Frame.Add(line);
            }
        }

        /// <summary>Ends the frame: writes its strings if there are any and they changed, then forgets them.</summary>
        internal static void EndFrame()
        {
            lock (s_Lock)
            {
                if (s_Frame.Count == 0)
                    return;

                string block = string.Join("\n", s_Frame);
                s_Frame.Clear();
                if (block == s_LastWritten)
                    return;

                s_LastWritten = block;
                foreach (string line in block.Split('\n'))
                    Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        /// <summary>A text of several lines is written on one: its trimmed, non-empty lines joined by " / ".</summary>
        private static string OneLine(string text)
        {
            if (text.IndexOf('\n') < 0 && text.IndexOf('\r') < 0)
                return text;

            StringBuilder builder = new StringBuilder();
            foreach (string part in text.Split('\n', '\r'))
            {
                string trimmed = part.Trim();
                if (trimmed.Length == 0)
                    continue;
                if (builder.Length > 0)
                    builder.Append(" / ");
                builder.Append(trimmed);
            }
            return builder.ToString();
        }

        private static string ColourName(Color color)
        {
            string name = Color.NameOf(color);
            if (string.IsNullOrEmpty(name))
                name = "R:" + color.R + " G:" + color.G + " B:" + color.B + " A:" + color.A;
            return name;
        }
    }

    /// <summary>A font with fixed-size glyphs: each character is 14 pixels wide and each line 24 pixels high.</summary>
    public class SpriteFont
    {
        private const float CharWidth = 14.0f;
        private const float LineHeight = 24.0f;

        internal SpriteFont()
        {
        }

        public Vector2 MeasureString(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            int lines = 1;
            int longest = 0;
            int current = 0;
            foreach (char c in text)
            {
                if (c == '\n')
                {
                    lines++;
                    current = 0;
                }
                else if (c != '\r')
                {
                    current++;
                    if (current > longest)
                        longest = current;
                }
            }
            return new Vector2(longest * CharWidth, lines * LineHeight);
        }
    }
}
