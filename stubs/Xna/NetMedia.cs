// Stands in for XNA 3.1: the Microsoft.Xna.Framework.Net and Microsoft.Xna.Framework.Media namespaces (the game only names them in using lines).
namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked,
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing,
        Paused,
    }
}
