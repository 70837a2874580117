/*
 * Configures the graphics device. The constructor sets the preferred back-buffer size,
 * shader-model 3.0 minimums and vertical sync on the GraphicsDeviceManager, and subscribes a
 * handler. The manager raises that handler before creating the device, and it fixes four-sample
 * multisampling, a 1024 by 576 Color back buffer and a 24-bit depth, 8-bit stencil buffer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvoTo;
using fenvoTo.engine;

namespace fenvoTo
{
    class GfxComponent : GameComponent
    {
        public GfxComponent(Game game, GraphicsDeviceManager graphics)
            : base(game)
        {
            
            graphics.PreferredBackBufferHeight = 576;
            graphics.PreferredBackBufferWidth = 1024;
            
            // 1024 / 576 = 1.7777…, cut to four decimals; change it together with the back-buffer
            // size in both places.
            Game1.m_AspectRatio = 1.7777f;

            graphics.MinimumPixelShaderProfile = ShaderProfile.PS_3_0;
            graphics.MinimumVertexShaderProfile = ShaderProfile.VS_3_0;
            graphics.SynchronizeWithVerticalRetrace = true;

            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);

        }

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            GraphicsAdapter adapter = e.GraphicsDeviceInformation.Adapter;
            SurfaceFormat format = adapter.CurrentDisplayMode.Format;
            DisplayMode mode = adapter.CurrentDisplayMode;

            // Quality level 0, the first one, is used together with four samples per pixel. The
            // device must support that combination for this format.
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 0;
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = MultiSampleType.FourSamples;

            // Sets the size again directly on the device settings, replacing what the manager
            // computed, so it must stay equal to the preferred size set in the constructor.
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth = 1024;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight = 576;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferFormat = SurfaceFormat.Color;
            e.GraphicsDeviceInformation.PresentationParameters.AutoDepthStencilFormat = DepthFormat.Depth24Stencil8;
            e.GraphicsDeviceInformation.PresentationParameters.EnableAutoDepthStencil = true;

            
        }
    }
}
