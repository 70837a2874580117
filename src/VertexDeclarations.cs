/*
 * Defines the vertex formats that the renderer hands to the graphics device. In each struct, the
 * private fields hold the bytes of one vertex. Its VertexElements array tells the device where
 * each value sits and which shader input it feeds, and SizeInBytes gives the byte size of one
 * vertex. These three are kept in step by hand: the field order in memory, the element offsets and
 * the size must all agree. The properties only wrap the fields and add no bytes. One format splits
 * its data over two vertex streams and gives a size for each.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// The field order is 12 bytes of position, 12 of normal, 4 of color and 4+4 of UV, for 36 bytes in
/// all. C# structs are laid out in declaration order by default, so moving a private field moves
/// its bytes away from the offset VertexElements declares for it.
/// </summary>
public struct VERT_POS_NORM_COLOR_TEX1 {
    public VERT_POS_NORM_COLOR_TEX1(Vector3 position, Vector3 normal, Color colorIn, float TexCoordU, float TexCoordV) {
        pos = position;
        norm = normal;
        color = colorIn;
        u = TexCoordU; v = TexCoordV;
    }

    private Vector3 pos;
    public Vector3 Position {
        get { return pos; }
        set { pos = value; }
    }

    /// <summary>
    /// Writes only the Y of the stored position. Because this is a struct, the change lands in a
    /// buffer's array only when it is made on the array element or a variable, not on a copy.
    /// </summary>
    public float PositionY {
        get { return pos.Y; }
        set { pos.Y = value; }
    }

    private Vector3 norm;
    public Vector3 Normal {
        get { return norm; }
        set { norm = value; }
    }

    /// <summary>
    /// Changes only the A byte of the stored color and leaves the RGB bytes as they are.
    /// </summary>
    public byte ColorAlpha {
        get { return color.A; }
        set { color.A = value; }
    }

    private Color color;
    public Color vertColor {
        get { return color; }
        set { color = value; }
    }

    private float u, v;
    public float TexCoordU {
        get { return u; }
        set { u = value; }
    }
    public float TexCoordV {
        get { return v; }
        set { v = value; }
    }

    /// <summary>
    /// Each offset is the running sum of the field sizes before it: position at 0, normal at 0+12,
    /// color at 12+12 = 24 and UV at 24+4 = 28. All elements read from stream 0.
    /// </summary>
    public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement( 0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 ),
            new VertexElement( 0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal,   0 ),
            new VertexElement( 0, 24, VertexElementFormat.Color,   VertexElementMethod.Default, VertexElementUsage.Color,    0 ),
            new VertexElement( 0, 28, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0 )
        };

    /// <summary>
    /// Fixed at 28+8 = 36, the end of the last element. It must be changed by hand whenever a field
    /// is added or resized.
    /// </summary>
    public static int SizeInBytes {
        get { return 36; }
    }
}

/// <summary>
/// The same layout as the one-UV format plus a second UV pair. The Vector2 at 36 is texture
/// coordinate usage index 1, so the shader receives two separate UV sets, and the vertex ends at
/// 36+8 = 44.
/// </summary>
public struct VERT_POS_NORM_COLOR_TEX2 {
    public VERT_POS_NORM_COLOR_TEX2(Vector3 position, Vector3 normal, Color colorIn, float TexU0, float TexV0, float TexU1, float TexV1) {
        pos = position;
        norm = normal;
        color = colorIn;
        u0 = TexU0; v0 = TexV0;
        u1 = TexU1; v1 = TexV1;
    }

    private Vector3 pos;
    public Vector3 Position {
        get { return pos; }
        set { pos = value; }
    }

    private Vector3 norm;
    public Vector3 Normal {
        get { return norm; }
        set { norm = value; }
    }

    private Color color;
    public Color vertColor {
        get { return color; }
        set { color = value; }
    }

    private float u0, v0, u1, v1;
    public float TexU0 {
        get { return u0; }
        set { u0 = value; }
    }
    public float TexV0 {
        get { return v0; }
        set { v0 = value; }
    }

    public float TexU1 {
        get { return u1; }
        set { u1 = value; }
    }
    public float TexV1 {
        get { return v1; }
        set { v1 = value; }
    }

    public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement( 0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 ),
            new VertexElement( 0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal,   0 ),
            new VertexElement( 0, 24, VertexElementFormat.Color,   VertexElementMethod.Default, VertexElementUsage.Color,    0 ),
            new VertexElement( 0, 28, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0 ),
            new VertexElement( 0, 36, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1 )            
        };

    public static int SizeInBytes {
        get { return 44; }
    }
}

/// <summary>
/// Texture coordinate 0 is declared as a Vector3 at offset 28, so it spans the three floats d, u
/// and v in that order. The shader therefore receives the distortion as X and the UV as Y and Z.
/// For example, Distortion 0.5, U 0.25 and V 1 arrive as (0.5, 0.25, 1). The total is 28+12 = 40
/// bytes.
/// </summary>
public struct VERT_PARTICLE {
    public VERT_PARTICLE(Vector3 position, Vector3 normal, Color colorIn, float Distortion, float TexCoordU, float TexCoordV) {
        pos = position;
        norm = normal;
        color = colorIn;
        d = Distortion;
        u = TexCoordU; v = TexCoordV;
    }

    private Vector3 pos;
    public Vector3 Position {
        get { return pos; }
        set { pos = value; }
    }

    public float PositionY {
        get { return pos.Y; }
        set { pos.Y = value; }
    }

    private Vector3 norm;
    public Vector3 Normal {
        get { return norm; }
        set { norm = value; }
    }

    public byte ColorAlpha {
        get { return color.A; }
        set { color.A = value; }
    }

    private Color color;
    public Color vertColor {
        get { return color; }
        set { color = value; }
    }

    private float d;
    public float Distortion {
        get { return d; }
        set { d = value; }
    }

    private float u, v;
    public float TexCoordU {
        get { return u; }
        set { u = value; }
    }
    public float TexCoordV {
        get { return v; }
        set { v = value; }
    }

    public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement( 0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 ),
            new VertexElement( 0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal,   0 ),
            new VertexElement( 0, 24, VertexElementFormat.Color,   VertexElementMethod.Default, VertexElementUsage.Color,    0 ),
            new VertexElement( 0, 28, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0 )
        };

    public static int SizeInBytes {
        get { return 40; }
    }
}

/// <summary>
/// The offset vector reaches the shader as a Vector3 texture coordinate 0 at byte 24, and the UV as
/// texture coordinate 1 at byte 36. This gives 36+8 = 44 bytes, with the normal still at 12.
/// </summary>
public struct VERT_TREE_LOD {
    public VERT_TREE_LOD(Vector3 position, Vector3 normal, Vector3 offsetIn, float TexCoordU, float TexCoordV) {
        pos = position;
        norm = normal;
        offset = offsetIn;
        u = TexCoordU; v = TexCoordV;
    }

    private Vector3 pos;
    public Vector3 Position {
        get { return pos; }
        set { pos = value; }
    }

    public float PositionY {
        get { return pos.Y; }
        set { pos.Y = value; }
    }

    private Vector3 norm;
    public Vector3 Normal {
        get { return norm; }
        set { norm = value; }
    }

    private Vector3 offset;
    public Vector3 Offset {
        get { return offset; }
        set { offset = value; }
    }

    private float u, v;
    public float TexCoordU {
        get { return u; }
        set { u = value; }
    }
    public float TexCoordV {
        get { return v; }
        set { v = value; }
    }

    public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement( 0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 ),
            new VertexElement( 0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal,   0 ),
            new VertexElement( 0, 24, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0 ),
            new VertexElement( 0, 36, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1 )            
        };

    public static int SizeInBytes {
        get { return 44; }
    }
}

/// <summary>
/// Billboard corner of a tree in a grid cell. The tree position goes in as texture coordinate 0 at
/// offset 12, and the UVs go in as texture coordinate 1 at offset 24. Total: 12 + 12 + 8 = 32 bytes.
/// </summary>
public struct VERT_TREE_GRIDLOD {
    /// <summary>
    /// No constructor is declared, so a vertex starts as the default all-zero value and is filled
    /// through the properties. The field order pos, origin, u, v is what produces the offsets 0, 12
    /// and 24 in VertexElements.
    /// </summary>
    private Vector3 pos;
    public Vector3 Position {
        get { return pos; }
        set { pos = value; }
    }

    private Vector3 origin;
    public Vector3 Origin {
        get { return origin; }
        set { origin = value; }
    }

    private float u, v;
    public float TexU {
        get { return u; }
        set { u = value; }
    }
    public float TexV {
        get { return v; }
        set { v = value; }
    }

    public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement( 0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 ),
            new VertexElement( 0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0 ),
            new VertexElement( 0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1 )
        };

    public static int SizeInBytes {
        get { return 32; }
    }
}


/// <summary>
/// Carries only a position, so one vertex is just the 12 bytes of a Vector3.
/// </summary>
public struct VERT_TERRIAN {
    public VERT_TERRIAN(Vector3 position) {
        pos = position;
    }

    private Vector3 pos;
    public Vector3 Position {
        get { return pos; }
        set { pos = value; }
    }

    public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement( 0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 )
        };

    public static int SizeInBytes {
        get { return 12; }
    }
}

/// <summary>
/// The normal is a full Vector4 of 16 bytes, so everything after it moves four bytes later than in
/// the Vector3 formats. The offset starts at 12+16 = 28, the UV at 28+12 = 40, and the vertex ends
/// at 40+8 = 48.
/// </summary>
public struct VERT_GRASS {
    public VERT_GRASS(Vector3 position, Vector4 normal, Vector3 vOffset, float TexU, float TexV) {
        pos = position;
        norm = normal;
        offset = vOffset;
        u = TexU; v = TexV;
    }


    private Vector3 pos;
    public Vector3 Position {
        get { return pos; }
        set { pos = value; }
    }


    /// <summary>
    /// All four components reach the shader as the normal input. The constructor sets them straight
    /// from its Vector4 argument.
    /// </summary>
    private Vector4 norm;
    public Vector4 Normal {
        get { return norm; }
        set { norm = value; }
    }


    private Vector3 offset;
    public Vector3 Offset {
        get { return offset; }
        set { offset = value; }
    }


    private float u, v;
    public float TexU {
        get { return u; }
        set { u = value; }
    }
    public float TexV {
        get { return v; }
        set { v = value; }
    }

    public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement( 0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 ),
            new VertexElement( 0, 12, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Normal,   0 ),
            new VertexElement( 0, 28, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0 ),
            new VertexElement( 0, 40, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1 )
        };

    public static int SizeInBytes {
        get { return 48; }
    }
}

/// <summary>
/// The struct holds only the stream-0 part of a vertex: position, normal and UV, 12+12+8 = 32
/// bytes. The last element reads a Vector3 from stream 1, a second vertex buffer, at its offset 0
/// and feeds it to position usage index 1. None of this struct's fields supply that value.
/// </summary>
public struct VERT_TREE01 {
    public VERT_TREE01(Vector3 position, Vector3 normal, float TexU, float TexV) {
        pos = position;
        norm = normal;
        u = TexU; v = TexV;
    }


    private Vector3 pos;
    public Vector3 Position {
        get { return pos; }
        set { pos = value; }
    }

    private Vector3 norm;
    public Vector3 Normal {
        get { return norm; }
        set { norm = value; }
    }

    private float u, v;
    public float TexU {
        get { return u; }
        set { u = value; }
    }
    public float TexV {
        get { return v; }
        set { v = value; }
    }

    public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement( 0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 ),
            new VertexElement( 0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal,   0 ),
            new VertexElement( 0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0 ),

            new VertexElement( 1,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 1 )
        };

    /// <summary>
    /// Size of one stream-0 vertex, matching the 32 bytes of this struct's fields.
    /// </summary>
    public static int Stream0SizeInBytes {
        get { return 32; }
    }

    /// <summary>
    /// Written as 4 + 8, which comes to 12, the size of the single Vector3 element read from stream
    /// 1.
    /// </summary>
    public static int Stream1SizeInBytes {
        get { return 4 + 8; }
    }
}
