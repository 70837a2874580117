using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace fenvoTo.engine.render
{
    /// <summary>
    /// Draws an 8 by 8 grid of large water quads around the origin from a single shared vertex
    /// buffer, using only the tiles near the eye.
    /// </summary>
    public class water
    {
        private const float WATER_QUAD_SIZE = 24000f;

        /// <summary>  
        /// Defines how the vertex data is layed out  
        /// </summary>  
        VertexDeclaration waterVertexDeclaration;

        /// <summary>  
        /// Holds the vertex data building a quad  
        /// </summary>  
        VERT_POS_NORM_COLOR_TEX2[] waterVertices;

        /// <summary>  
        /// The resource holding the vertex data  
        /// </summary>  
        VertexBuffer vertBuff;

        /// <summary>  
        /// This is the texture holding the water ripple data  
        /// </summary> 
        Texture2D texture;

        /// <summary>
        /// Needs the graphics device and content to be ready. It builds one quad and uploads it
        /// once, and Draw reuses it for every tile.
        /// </summary>
        public void Initialize()
        {
            // Define how our custom vertex structure is built up.  
            // For this, we use a class called VertexDeclaration. This class defines the memory layout of the vertex data.  
            waterVertexDeclaration = new VertexDeclaration(Game1.GetDevice(), VERT_POS_NORM_COLOR_TEX2.VertexElements);


            // This sample uses a simple quad which we define here  
            Vector3 u0 = new Vector3(1, 0, 1);
            Vector3 u1 = new Vector3(1, 0, -1);
            Vector3 v0 = new Vector3(-1, 0, 1);
            Vector3 v1 = new Vector3(-1, 0, -1);
            Vector3 normalUp = new Vector3(0, 1, 0);
            Color color = new Color(60, 94, 169);

            

            // The vertex order u0, u1, v0, v1 forms a two-triangle strip. The texture coordinates
            // run to 64 and 32, so the ripple texture repeats across each tile.
            waterVertices = new VERT_POS_NORM_COLOR_TEX2[4];
            waterVertices[0] = new VERT_POS_NORM_COLOR_TEX2(u0, normalUp, color, 0, 0, 0, 0);
            waterVertices[1] = new VERT_POS_NORM_COLOR_TEX2(u1, normalUp, color, 64, 0, 32, 0);
            waterVertices[2] = new VERT_POS_NORM_COLOR_TEX2(v0, normalUp, color, 0, 64, 0, 32);
            waterVertices[3] = new VERT_POS_NORM_COLOR_TEX2(v1, normalUp, color, 64, 64, 32, 32);

            // The unit corners of ±1 become ±12000, so one quad spans WATER_QUAD_SIZE, which
            // matches the tile spacing in Draw.
            waterVertices[0].Position = waterVertices[0].Position * (WATER_QUAD_SIZE * 0.5f);
            waterVertices[1].Position = waterVertices[1].Position * (WATER_QUAD_SIZE * 0.5f);
            waterVertices[2].Position = waterVertices[2].Position * (WATER_QUAD_SIZE * 0.5f);
            waterVertices[3].Position = waterVertices[3].Position * (WATER_QUAD_SIZE * 0.5f);
            int numvert = waterVertices.Length;

            // Then we create the resource used by the graphics card using the defined vertex data and create the vertex declaration.  
            vertBuff = new VertexBuffer(Game1.GetDevice(), waterVertices.Length * VERT_POS_NORM_COLOR_TEX2.SizeInBytes, BufferUsage.None);
            vertBuff.SetData(waterVertices);

            // Here we load the water ripple data
            this.texture = Program.GetGame().Content.Load<Texture2D>("water\\wavesWaves");
        }

        /// <summary>
        /// The eye position is copied under the update mutex so the update thread cannot swap the
        /// queue slot during the read. Blending is on and culling is off, so the surface shows from
        /// both above and below.
        /// </summary>
        public void Draw(GameTime gameTime)
        {

            // Set the correct rendering state 
            Game1.m_UpdateMutex.WaitOne();
            int gameReadIndex = Game1.m_DataQueueRender;
            Vector3 eyePos = Game1.m_DataQueue[gameReadIndex].eyePos;
            Game1.m_UpdateMutex.ReleaseMutex();
            Game1.GetDevice().RenderState.CullMode = CullMode.None;
            Game1.GetDevice().RenderState.AlphaBlendEnable = true;
            Game1.GetDevice().RenderState.AlphaTestEnable = false;
            Game1.GetDevice().RenderState.SourceBlend = Blend.SourceAlpha;
            Game1.GetDevice().RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            Game1.EffectParametersStruct efp = Game1.GetEffectParams();

            // Apply the correct shading technique
                if (eyePos.Y > 0)
                {
                    Game1.GetEffect().CurrentTechnique = efp.m_T_Water;

                }
                else
                {

                    Game1.GetEffect().CurrentTechnique = efp.m_T_UnderWater;
                }
            Game1.GetDevice().VertexDeclaration = waterVertexDeclaration;
            // Set the vertex buffer
            Game1.GetDevice().Vertices[0].SetSource(vertBuff, 0, VERT_POS_NORM_COLOR_TEX2.SizeInBytes);

            // Setup shader parameter
            efp.m_ColorMap3.SetValue(this.texture);

            // Begin + End on the effect will also begin + end on the active effect technique
            // It is like nesting.  
            for (int x = -4; x < 4; x++)
            {
                for (int y = -4; y < 4; y++)
                {
                    // Tile offsets run from -4 to 3 times 24000, covering -96000 to 72000 on each
                    // axis. W is 0 so the offset is passed to the shader unchanged.
                    Vector4 vecWorldPos = new Vector4(x * WATER_QUAD_SIZE, 0, y * WATER_QUAD_SIZE, 0);
                    Vector3 diff = eyePos;
                    diff.X -= vecWorldPos.X;
                    diff.Z -= vecWorldPos.Z;
                    // Only tiles within about 33941 units (24000·√2) of the eye are drawn. The eye
                    // height also counts toward this distance, so a high camera draws fewer tiles.
                    if (diff.LengthSquared() < (WATER_QUAD_SIZE * WATER_QUAD_SIZE) * 2)
                    {
                        efp.m_vecWorldPos.SetValue(vecWorldPos);
                        Game1.GetEffect().Begin();
                        foreach (EffectPass pass in Game1.GetEffect().CurrentTechnique.Passes)
                        {
                            pass.Begin();
                            Game1.GetDevice().DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                            pass.End();
                        }
                        Game1.GetEffect().End();
                    }
                }
            }
        }
    }
}
