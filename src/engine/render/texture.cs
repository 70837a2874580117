using System;
using Microsoft.Xna.Framework.Graphics;

namespace fenvoTo.engine.render {
    public class texture {
        /// <summary>
        /// Fills mip levels by point sampling the base image in textureData, without filtering. The
        /// scratch buffer is sized for the full base level, so every smaller level fits in it.
        /// </summary>
        public static void MakeMipMap(Texture2D texture, uint[] textureData) {
            uint[] mipData = new uint[texture.Width * texture.Height];

            int nMipMapCount = texture.LevelCount - 1;

            // A side never shrinks below one texel, as with the texture's own levels.
            int width = Math.Max(texture.Width / 2, 1), height = Math.Max(texture.Height / 2, 1);

            // Starts at level 1 because level 0 is the base image, and runs to the last level.
            for (int mipLevel = 1; mipLevel <= nMipMapCount; ++mipLevel) {
                int index = 0,
                    widthScale = texture.Width / width,
                    heightScale = texture.Height / height;

                for (int w = 0; w < width; ++w) {
                    int dataIndex = 0;
                    for (int h = 0; h < height; ++h) {
                        // Writes the rows of this level tightly packed, width texels apart, so
                        // SetData can take the first width * height entries.
                        int mipIndex = h * width + w;
                        // Reads every scale-th texel of the base image. At level 1 of a 256x256
                        // texture, both scales are 2.
                        int dataCopyIndex = dataIndex * texture.Width + index;
                        mipData[mipIndex] = textureData[dataCopyIndex];
                        dataIndex += heightScale;
                    }
                    index += widthScale;
                }

                texture.SetData<uint>(mipLevel, null, mipData, 0, width * height, SetDataOptions.None);

                width = Math.Max(width / 2, 1);
                height = Math.Max(height / 2, 1);
            }
        }
    }
}
