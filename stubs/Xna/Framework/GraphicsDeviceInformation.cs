// Stands in for XNA 3.1: Microsoft.Xna.Framework.GraphicsDeviceInformation.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceInformation
    {
        public GraphicsDeviceInformation()
        {
            Adapter = GraphicsAdapter.DefaultAdapter;
            PresentationParameters = new PresentationParameters();
        }

        public GraphicsAdapter Adapter { get; set; }

        public PresentationParameters PresentationParameters { get; set; }
    }
}
