// Stands in for XACT in XNA 3.1: Microsoft.Xna.Framework.Audio.AudioStopOptions.
namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        AsAuthored = 0,
        Immediate = 1,
    }
}
