// Stands in for XNA 3.1: Microsoft.Xna.Framework.PreparingDeviceSettingsEventArgs.
using System;

namespace Microsoft.Xna.Framework
{
    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        private readonly GraphicsDeviceInformation information;

        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation information)
        {
            this.information = information;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation
        {
            get { return information; }
        }
    }
}
