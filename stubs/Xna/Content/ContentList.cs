// Part of the XNA 3.1 stand-in with no XNA counterpart: reads the content list and builds the
// placeholder assets that ContentManager hands out in place of .xnb files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// One asset a line, "Type name [arguments]"; the lines after it that start with "rect",
    /// "bone", "mesh" or "tag" add to it. Words are split at spaces, "quoted phrases" are one
    /// word, and "#" starts a comment. The list file describes each form at its top.
    /// </summary>
    internal sealed class ContentList
    {
        internal const string FileName = "content.txt";

        /// <summary>Position, normal and texture coordinate: the layout of the models' vertices.</summary>
        private const int VertexStride = 32;

        private static readonly VertexDeclaration s_VertexDeclaration = new VertexDeclaration(null, new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        });

        private readonly Dictionary<string, Entry> m_Entries = new Dictionary<string, Entry>();

        /// <summary>
        /// Lower-cases the name and turns each '/' into '\', so "Textures/Ball" and "textures\ball"
        /// reach one entry; Read keys entries the same way, so a duplicate that differs only in
        /// case or slashes is caught there.
        /// </summary>
        internal static string Key(string assetName)
        {
            return assetName.Replace('/', '\\').ToLowerInvariant();
        }

        internal Entry Find(string key)
        {
            Entry entry;
            m_Entries.TryGetValue(key, out entry);
            return entry;
        }

        internal static ContentList Read(string path)
        {
            if (!File.Exists(path))
                throw new ContentLoadException("The content list \"" + path + "\" was not found.");

            ContentList list = new ContentList();
            Entry current = null;
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string where = path + " line " + (i + 1);
                string[] words = Split(lines[i], where);
                if (words.Length == 0)
                    continue;

                if (words[0] == "rect" || words[0] == "bone" || words[0] == "mesh" || words[0] == "tag")
                {
                    if (current == null)
                        throw Bad(where, "\"" + words[0] + "\" comes before any asset");
                    current.Lines.Add(words);
                    continue;
                }

                if (words.Length < 2)
                    throw Bad(where, "an asset needs a type and a name");
                current = new Entry(words, where);
                string key = Key(words[1]);
                if (list.m_Entries.ContainsKey(key))
                    throw Bad(where, "\"" + words[1] + "\" is listed twice");
                list.m_Entries.Add(key, current);
            }
            return list;
        }

        private static string[] Split(string line, string where)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            // A '#' inside quotes is kept as text, and only an unquoted one ends the line; a
            // closing quote ends its word at once, so "a"b gives two words.
            foreach (char c in line)
            {
                if (quoted)
                {
                    if (c == '"')
                    {
                        quoted = false;
                        words.Add(word.ToString());
                        word = null;
                    }
                    else
                    {
                        word.Append(c);
                    }
                }
                else if (c == '#')
                {
                    break;
                }
                else if (c == '"')
                {
                    if (word != null)
                        throw Bad(where, "a quote inside a word");
                    quoted = true;
                    word = new StringBuilder();
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (word != null)
                        words.Add(word.ToString());
                    word = null;
                }
                else
                {
                    if (word == null)
                        word = new StringBuilder();
                    word.Append(c);
                }
            }
            if (quoted)
                throw Bad(where, "an unclosed quote");
            if (word != null)
                words.Add(word.ToString());
            return words.ToArray();
        }

        private static ContentLoadException Bad(string where, string what)
        {
            return new ContentLoadException("Content list error at " + where + ": " + what + ".");
        }

        private static int Int(string word)
        {
            return int.Parse(word, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        private static float Float(string word)
        {
            return float.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>0xAARRGGBB in hex, or a decimal number.</summary>
        private static uint Packed(string word)
        {
            if (word.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return uint.Parse(word.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            return uint.Parse(word, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        internal sealed class Entry
        {
            private readonly string[] m_Words;
            private readonly string m_Where;

            internal Entry(string[] words, string where)
            {
                m_Words = words;
                m_Where = where;
                Lines = new List<string[]>();
                switch (words[0])
                {
                    case "Texture2D": AssetType = typeof(Texture2D); break;
                    case "Model": AssetType = typeof(Model); break;
                    case "Effect": AssetType = typeof(Effect); break;
                    case "SpriteFont": AssetType = typeof(SpriteFont); break;
                    default: throw Bad(where, "unknown asset type \"" + words[0] + "\"");
                }
            }

            internal Type AssetType { get; private set; }

            /// <summary>The "rect", "bone", "mesh" and "tag" lines that follow the asset's line.</summary>
            internal List<string[]> Lines { get; private set; }

            internal object Build(ContentManager manager, string assetName)
            {
                try
                {
                    if (AssetType == typeof(Texture2D))
                        return BuildTexture();
                    if (AssetType == typeof(Model))
                        return BuildModel(manager, assetName);
                    if (m_Words.Length > 2 || Lines.Count > 0)
                        throw Bad(m_Where, m_Words[0] + " takes no arguments");
                    if (AssetType == typeof(Effect))
                        return new Effect(null);
                    return new SpriteFont();
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    throw new ContentLoadException("Error loading \"" + assetName + "\": bad content list entry at " + m_Where + ".", e);
                }
            }

            /// <summary>Texture2D name width height format [fill], then "rect x y width height value" lines.</summary>
            private Texture2D BuildTexture()
            {
                int width = Int(m_Words[2]);
                int height = Int(m_Words[3]);
                SurfaceFormat format = (SurfaceFormat)Enum.Parse(typeof(SurfaceFormat), m_Words[4]);
                Texture2D texture = new Texture2D(null, width, height, 1, TextureUsage.None, format);
                if (m_Words.Length == 5 && Lines.Count == 0)
                    return texture;

                if (format == SurfaceFormat.Single)
                    texture.SetData<float>(Texels<float>(width, height, Float));
                else if (format == SurfaceFormat.Color)
                    texture.SetData<uint>(Texels<uint>(width, height, Packed));
                else
                    throw Bad(m_Where, "only Single and Color textures take a fill");
                return texture;
            }

            private T[] Texels<T>(int width, int height, Func<string, T> parse)
            {
                T[] texels = new T[width * height];
                if (m_Words.Length > 6)
                    throw Bad(m_Where, "too many words");
                if (m_Words.Length == 6)
                    Array.Fill(texels, parse(m_Words[5]));

                foreach (string[] line in Lines)
                {
                    if (line[0] != "rect" || line.Length != 6)
                        throw Bad(m_Where, "a texture takes only \"rect x y width height value\" lines");
                    int x = Int(line[1]);
                    int y = Int(line[2]);
                    int w = Int(line[3]);
                    int h = Int(line[4]);
                    if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > width || y + h > height)
                        throw Bad(m_Where, "a rect lies outside the texture");
                    T value = parse(line[5]);
                    // Texels start at the default 0 unless a fill word is given, and each rect
                    // then overwrites row by row, so a later rect wins where rects overlap; for
                    // example, width 4 and rect 1 2 2 1 fill indices 9 and 10.
                    for (int row = y; row < y + h; row++)
                        Array.Fill(texels, value, row * width + x, w);
                }
                return texels;
            }

            /// <summary>
            /// Model name [bones], then "bone", "mesh" and "tag" lines. Bone 0 is the root and the
            /// other bones are its children, at the identity unless "bone index x y z" moves one.
            /// </summary>
            private Model BuildModel(ContentManager manager, string assetName)
            {
                if (m_Words.Length > 3)
                    throw Bad(m_Where, "too many words");
                int boneCount = m_Words.Length == 3 ? Int(m_Words[2]) : 1;
                if (boneCount < 1)
                    throw Bad(m_Where, "a model has at least one bone");

                Matrix[] transforms = new Matrix[boneCount];
                for (int i = 0; i < boneCount; i++)
                    transforms[i] = Matrix.Identity;
                foreach (string[] line in Lines)
                {
                    if (line[0] != "bone")
                        continue;
                    if (line.Length != 5)
                        throw Bad(m_Where, "a bone line is \"bone index x y z\"");
                    int index = Int(line[1]);
                    if (index < 0 || index >= boneCount)
                        throw Bad(m_Where, "bone " + line[1] + " is not in the model");
                    transforms[index] = Matrix.CreateTranslation(Float(line[2]), Float(line[3]), Float(line[4]));
                }

                ModelBone[] bones = new ModelBone[boneCount];
                for (int i = 0; i < boneCount; i++)
                    bones[i] = new ModelBone(i, i == 0 ? "Root" : "Bone" + i, i == 0 ? null : bones[0], transforms[i]);

                List<ModelMesh> meshes = new List<ModelMesh>();
                object tag = null;
                foreach (string[] line in Lines)
                {
                    if (line[0] == "mesh")
                        meshes.Add(BuildMesh(line, bones));
                    else if (line[0] == "tag")
                        tag = ReadTag(manager, assetName, line);
                    else if (line[0] != "bone")
                        throw Bad(m_Where, "a model takes only \"bone\", \"mesh\" and \"tag\" lines");
                }

                Model model = new Model(bones, meshes.ToArray());
                model.Tag = tag;
                return model;
            }

            /// <summary>
            /// mesh name [bone index] [box minX minY minZ maxX maxY maxZ]: one part; a box is 8
            /// vertices and 12 triangles (16-bit indices), wound clockwise seen from outside.
            /// </summary>
            private ModelMesh BuildMesh(string[] line, ModelBone[] bones)
            {
                if (line.Length < 2)
                    throw Bad(m_Where, "a mesh needs a name");
                int bone = 0;
                float[] box = null;
                for (int w = 2; w < line.Length; )
                {
                    if (line[w] == "bone" && w + 1 < line.Length)
                    {
                        bone = Int(line[w + 1]);
                        w += 2;
                    }
                    else if (line[w] == "box" && w + 6 < line.Length)
                    {
                        box = new float[6];
                        for (int i = 0; i < 6; i++)
                            box[i] = Float(line[w + 1 + i]);
                        w += 7;
                    }
                    else
                    {
                        throw Bad(m_Where, "a mesh takes \"bone index\" and \"box minX minY minZ maxX maxY maxZ\"");
                    }
                }
                if (bone < 0 || bone >= bones.Length)
                    throw Bad(m_Where, "mesh " + line[1] + " names a bone the model does not have");

                if (box == null)
                {
                    // A mesh with no box gets one part with no vertices or triangles, a
                    // zero-radius sphere at the origin and null buffers.
                    ModelMeshPart emptyPart = new ModelMeshPart(s_VertexDeclaration, VertexStride, 0, 0);
                    return new ModelMesh(line[1], bones[bone], new BoundingSphere(Vector3.Zero, 0.0f), null, null,
                        new ModelMeshPart[] { emptyPart });
                }

                // Corner c takes the maximum on axis a when bit a of c is set. Its normal points
                // out through the corner.
                float[] vertices = new float[8 * 8];
                // Each corner's normal is ±1/√3 on every axis, and its texture coordinate at
                // floats 6 and 7 stays 0.
                float unit = 1.0f / (float)Math.Sqrt(3.0);
                for (int c = 0; c < 8; c++)
                {
                    for (int a = 0; a < 3; a++)
                    {
                        bool high = (c & (1 << a)) != 0;
                        vertices[c * 8 + a] = high ? box[3 + a] : box[a];
                        vertices[c * 8 + 3 + a] = high ? unit : -unit;
                    }
                }

                // The corners f, f+u, f+u+v, f+v go counterclockwise seen from the +axis side (u
                // and v are the next two axes), so the +axis face is reversed to wind clockwise.
                short[] indices = new short[36];
                int n = 0;
                for (int axis = 0; axis < 3; axis++)
                {
                    for (int side = 0; side < 2; side++)
                    {
                        // For example, on axis 0, u is 2 and v is 4; side 0 gives corners 0,2,6,4,
                        // and side 1 reverses 1,3,7,5 to 5,7,3,1, each quad split into triangles
                        // 0-1-2 and 0-2-3.
                        int u = 1 << ((axis + 1) % 3);
                        int v = 1 << ((axis + 2) % 3);
                        int f = side == 1 ? 1 << axis : 0;
                        int[] quad = { f, f | u, f | u | v, f | v };
                        if (side == 1)
                            Array.Reverse(quad);
                        int[] order = { 0, 1, 2, 0, 2, 3 };
                        foreach (int q in order)
                            indices[n++] = (short)quad[q];
                    }
                }

                VertexBuffer vertexBuffer = new VertexBuffer(null, 8 * VertexStride, BufferUsage.None);
                vertexBuffer.SetData<float>(vertices);
                IndexBuffer indexBuffer = new IndexBuffer(null, typeof(short), indices.Length, BufferUsage.None);
                indexBuffer.SetData<short>(indices);

                float dx = box[3] - box[0];
                float dy = box[4] - box[1];
                float dz = box[5] - box[2];
                // The radius is half the box diagonal: a box from 0,0,0 to 2,2,1 gives centre
                // (1,1,0.5) and radius 1.5.
                BoundingSphere sphere = new BoundingSphere(
                    new Vector3((box[0] + box[3]) * 0.5f, (box[1] + box[4]) * 0.5f, (box[2] + box[5]) * 0.5f),
                    0.5f * (float)Math.Sqrt(dx * dx + dy * dy + dz * dz));

                ModelMeshPart part = new ModelMeshPart(s_VertexDeclaration, VertexStride, 8, 12);
                return new ModelMesh(line[1], bones[bone], sphere, vertexBuffer, indexBuffer, new ModelMeshPart[] { part });
            }

            /// <summary>
            /// tag readerType arguments: the reader type is found by its assembly-qualified name, as
            /// XNA finds a content type reader, and reads the arguments through a ContentReader.
            /// </summary>
            private object ReadTag(ContentManager manager, string assetName, string[] line)
            {
                if (line.Length < 2)
                    throw Bad(m_Where, "a tag needs a reader type");
                Type readerType = Type.GetType(line[1], false);
                if (readerType == null || !typeof(ContentTypeReader).IsAssignableFrom(readerType))
                    throw new ContentLoadException("Error loading \"" + assetName + "\". Cannot find ContentTypeReader " + line[1] + ".");

                // The reader may have a non-public constructor, and it reads the line's remaining
                // words instead of binary data; its result becomes Model.Tag, and a later tag line
                // replaces an earlier one.
                ContentTypeReader reader = (ContentTypeReader)Activator.CreateInstance(readerType, true);
                string[] arguments = new string[line.Length - 2];
                Array.Copy(line, 2, arguments, 0, arguments.Length);
                return reader.Read(new ContentReader(manager, assetName, arguments), null);
            }
        }
    }
}
