// Stands in for XNA 3.1: the enumerations of Microsoft.Xna.Framework.Graphics that the game names.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Flags]
    public enum TextureUsage
    {
        None = 0,
        AutoGenerateMipMap = 0x400,
        Linear = 0x40000000,
        Tiled = unchecked((int)0x80000000),
    }

    public enum SurfaceFormat
    {
        Unknown = -1,
        Color = 1,
        Bgr32,
        Bgra1010102,
        Rgba32,
        Rgb32,
        Rgba1010102,
        Rg32,
        Rgba64,
        Bgr565,
        Bgra5551,
        Bgr555,
        Bgra4444,
        Bgr444,
        Alpha8,
        Single,
        Vector2,
        Vector4,
        HalfSingle,
        HalfVector2,
        HalfVector4,
        Dxt1,
        Dxt3,
        Dxt5,
        Luminance8,
        Luminance16,
    }

    public enum VertexElementFormat
    {
        Single,
        Vector2,
        Vector3,
        Vector4,
        Color,
        Byte4,
        Short2,
        Short4,
        Rgba32,
        NormalizedShort2,
        NormalizedShort4,
        Rg32,
        Rgba64,
        UInt101010,
        Normalized101010,
        HalfVector2,
        HalfVector4,
        Unused,
    }

    public enum VertexElementMethod
    {
        Default = 0,
        UV = 4,
        LookUp = 5,
        LookUpPresampled = 6,
    }

    public enum VertexElementUsage
    {
        Position,
        BlendWeight,
        BlendIndices,
        Normal,
        PointSize,
        TextureCoordinate,
        Tangent,
        Binormal,
        TessellateFactor,
        Color = 10,
        Fog,
        Depth,
        Sample,
    }

    [Flags]
    public enum BufferUsage
    {
        None = 0,
        WriteOnly = 8,
        Points = 64,
    }

    public enum SetDataOptions
    {
        None,
        Discard,
        NoOverwrite,
    }

    public enum CullMode
    {
        None = 1,
        CullClockwiseFace,
        CullCounterClockwiseFace,
    }

    public enum FillMode
    {
        Point = 1,
        WireFrame,
        Solid,
    }

    public enum Blend
    {
        Zero = 1,
        One,
        SourceColor,
        InverseSourceColor,
        SourceAlpha,
        InverseSourceAlpha,
        DestinationAlpha,
        InverseDestinationAlpha,
        DestinationColor,
        InverseDestinationColor,
        SourceAlphaSaturation,
        BothSourceAlpha,
        BothInverseSourceAlpha,
        BlendFactor,
        InverseBlendFactor,
    }

    public enum BlendFunction
    {
        Add = 1,
        Subtract,
        ReverseSubtract,
        Min,
        Max,
    }

    public enum CompareFunction
    {
        Never = 1,
        Less,
        Equal,
        LessEqual,
        Greater,
        NotEqual,
        GreaterEqual,
        Always,
    }

    public enum TextureFilter
    {
        None,
        Point,
        Linear,
        Anisotropic,
        PyramidalQuad = 6,
        GaussianQuad,
    }

    public enum TextureAddressMode
    {
        Wrap = 1,
        Mirror,
        Clamp,
        Border,
        MirrorOnce,
    }

    [Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2,
        Stencil = 4,
    }

    public enum DepthFormat
    {
        Unknown = -1,
        Depth15Stencil1 = 56,
        Depth16 = 54,
        Depth24 = 51,
        Depth24Stencil4 = 50,
        Depth24Stencil8 = 48,
        Depth24Stencil8Single = 49,
        Depth32 = 52,
    }

    public enum MultiSampleType
    {
        None = 0,
        NonMaskable,
        TwoSamples,
        ThreeSamples,
        FourSamples,
        FiveSamples,
        SixSamples,
        SevenSamples,
        EightSamples,
        NineSamples,
        TenSamples,
        ElevenSamples,
        TwelveSamples,
        ThirteenSamples,
        FourteenSamples,
        FifteenSamples,
        SixteenSamples,
    }

    public enum ShaderProfile
    {
        PS_1_1,
        PS_1_2,
        PS_1_3,
        PS_1_4,
        PS_2_0,
        PS_2_A,
        PS_2_B,
        PS_2_SW,
        PS_3_0,
        XPS_3_0,
        VS_1_1,
        VS_2_0,
        VS_2_A,
        VS_2_SW,
        VS_3_0,
        XVS_3_0,
        Unknown,
    }

    public enum SpriteBlendMode
    {
        None,
        AlphaBlend,
        Additive,
    }

    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1,
        FlipVertically = 256,
    }

    public enum PrimitiveType
    {
        PointList = 1,
        LineList,
        LineStrip,
        TriangleList,
        TriangleStrip,
        TriangleFan,
    }

    [Flags]
    public enum ColorWriteChannels
    {
        None = 0,
        Red = 1,
        Green = 2,
        Blue = 4,
        Alpha = 8,
        All = 15,
    }

    public enum RenderTargetUsage
    {
        DiscardContents,
        PreserveContents,
        PlatformContents,
    }
}
