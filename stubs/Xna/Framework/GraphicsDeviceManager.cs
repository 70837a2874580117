// Stands in for XNA 3.1: Microsoft.Xna.Framework.GraphicsDeviceManager (makes the headless device when the game runs).
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceManager : IDisposable
    {
        public static readonly int DefaultBackBufferWidth = 800;
        public static readonly int DefaultBackBufferHeight = 600;

        private readonly Game game;
        private GraphicsDevice device;

        public GraphicsDeviceManager(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }
            this.game = game;
            PreferredBackBufferWidth = DefaultBackBufferWidth;
            PreferredBackBufferHeight = DefaultBackBufferHeight;
            MinimumPixelShaderProfile = ShaderProfile.PS_1_1;
            MinimumVertexShaderProfile = ShaderProfile.VS_1_1;
            SynchronizeWithVerticalRetrace = true;
            game.graphicsDeviceManager = this;
            // Registered under its own class here; XNA registers it as IGraphicsDeviceManager and
            // IGraphicsDeviceService.
            game.Services.AddService(typeof(GraphicsDeviceManager), this);
        }

        /// <summary>
        /// Raised before the device is made; the handler may edit the presentation parameters.
        /// </summary>
        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        public GraphicsDevice GraphicsDevice
        {
            get { return device; }
        }

        public int PreferredBackBufferWidth { get; set; }

        public int PreferredBackBufferHeight { get; set; }

        public ShaderProfile MinimumPixelShaderProfile { get; set; }

        public ShaderProfile MinimumVertexShaderProfile { get; set; }

        public bool SynchronizeWithVerticalRetrace { get; set; }

        /// <summary>
        /// Makes the device if there is none yet; a device already made is kept as it is.
        /// </summary>
        public void ApplyChanges()
        {
            // Once a device exists, later changes to the preferred size are ignored here; XNA's
            // ApplyChanges resets the device with the new settings.
            if (device == null)
            {
                CreateDevice();
            }
        }

        internal void CreateDevice()
        {
            if (device != null)
            {
                return;
            }

            PresentationParameters presentation = new PresentationParameters();
            presentation.BackBufferWidth = PreferredBackBufferWidth;
            presentation.BackBufferHeight = PreferredBackBufferHeight;

            GraphicsDeviceInformation information = new GraphicsDeviceInformation();
            information.Adapter = GraphicsAdapter.DefaultAdapter;
            information.PresentationParameters = presentation;

            EventHandler<PreparingDeviceSettingsEventArgs> handler = PreparingDeviceSettings;
            if (handler != null)
            {
                handler(this, new PreparingDeviceSettingsEventArgs(information));
            }

            device = new GraphicsDevice(information.PresentationParameters);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
