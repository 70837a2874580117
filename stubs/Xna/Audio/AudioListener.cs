// Stands in for XACT in XNA 3.1: Microsoft.Xna.Framework.Audio.AudioListener and AudioEmitter (positions kept; no sound).
namespace Microsoft.Xna.Framework.Audio
{
    public class AudioListener
    {
        public AudioListener()
        {
            Forward = new Vector3(0.0f, 0.0f, -1.0f);
            Up = Vector3.Up;
        }

        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Up { get; set; }
    }

    public class AudioEmitter
    {
        public AudioEmitter()
        {
            Forward = new Vector3(0.0f, 0.0f, -1.0f);
            Up = Vector3.Up;
        }

        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Up { get; set; }
    }
}
