/*
 * Loads a sky dome model and builds five textured quads of a large box, then draws only the dome
 * each frame. Initialize must run first: it sets the shared effect on the dome meshes, caches bone
 * transforms, fills one vertex buffer per box face and loads one texture per face. Draw chooses a
 * technique from the render pass, binds the dome texture, and renders the dome with depth testing
 * and depth writes off, re-enabling both afterwards.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace fenvoTo.engine.render {
    public class skybox {
        public static int RENDER_PASS_NORMAL = 1;
        public static int RENDER_PASS_REFLECT = 2;

        private VertexDeclaration skyBoxVertexDeclaration;

        /// <summary>
        /// One four-vertex array per face, kept alongside the matching entry in vertBuff.
        /// </summary>
        private VERT_POS_NORM_COLOR_TEX1[][] skyBoxVertices;

        private VertexBuffer[] vertBuff;

        public static Model m_Dome;
        public static Texture2D m_DomeTex;
        public static Matrix[] m_DomeTransforms;

        /// <summary>
        /// Loaded in the same face order as coords, with the top face last.
        /// </summary>
        public static Texture2D[] texture = new Texture2D[5];

        /// <summary>
        /// Corners of five faces of a unit cube: four sides, then the top at Y = 1. Each face lists
        /// its corners so that corner index k takes its texture coordinates from row k of uvs.
        /// </summary>
        private static Vector3[,] coords = new Vector3[5, 4] {
            { new Vector3(-1f, 1f, -1f), new Vector3(1f, 1f, -1f), new Vector3(-1f, -1f, -1f), new Vector3(1f, -1f, -1f) },
            { new Vector3(1f, 1f, -1f), new Vector3(1f, 1f, 1f), new Vector3(1f, -1f, -1f), new Vector3(1f, -1f, 1f) },
            { new Vector3(-1f, 1f, 1f), new Vector3(-1f, 1f, -1f), new Vector3(-1f, -1f, 1f), new Vector3(-1f, -1f, -1f) },
            { new Vector3(1f, 1f, 1f), new Vector3(-1f, 1f, 1f), new Vector3(1f, -1f, 1f), new Vector3(-1f, -1f, 1f) },
            { new Vector3(1f, 1f, 1f), new Vector3(1f, 1f, -1f), new Vector3(-1f, 1f, 1f), new Vector3(-1f, 1f, -1f) }
        };

        /// <summary>
        /// Each normal points toward the cube's centre, so lighting faces the inside of the box.
        /// </summary>
        private static Vector3[] norms = new Vector3[5] {
            new Vector3(0f, 0f, 1f),
            new Vector3(-1f, 0f, 0f),
            new Vector3(1f, 0f, 0f),
            new Vector3(0f, 0f, -1f),
            new Vector3(0f, -1f, 0f)
        };

        private static Color colors = new Color(255, 255, 255, 255);

        /// <summary>
        /// Texture coordinates for corners 0 to 3: (0,0), (1,0), (0,1), (1,1).
        /// </summary>
        private static float[,] uvs = new float[4, 2] { { 0f, 0f }, { 1f, 0f }, { 0f, 1f }, { 1f, 1f } };

        /// <summary>
        /// Builds the sky geometry. Each face's corners are rotated about Y, scaled, lowered and
        /// then uploaded to their own vertex buffer.
        /// </summary>
        public void Initialize() {
            m_Dome = Program.GetGame().Content.Load<Model>("skybox\\skydome");
            m_DomeTex = Program.GetGame().Content.Load<Texture2D>("skybox\\360_00");

            m_DomeTransforms = new Matrix[m_Dome.Bones.Count];
            m_Dome.CopyAbsoluteBoneTransformsTo(m_DomeTransforms);
            
            foreach (ModelMesh modelMesh in m_Dome.Meshes) {
                foreach (ModelMeshPart meshParts in modelMesh.MeshParts) {
                    meshParts.Effect = Game1.GetEffect();
                }
            }

            skyBoxVertexDeclaration = new VertexDeclaration(
                Game1.GetDevice(),
                VERT_POS_NORM_COLOR_TEX1.VertexElements
            );

            skyBoxVertices = new VERT_POS_NORM_COLOR_TEX1[5][];
            vertBuff = new VertexBuffer[5];
            // A yaw of 1.2π turns the box about the vertical axis, which moves the faces around
            // but leaves every height unchanged.
            Matrix matrix = Matrix.CreateFromYawPitchRoll((float)Math.PI * 1.2f, 0f, 0f);

            for (int i = 0; i < 5; i++) {
                skyBoxVertices[i] = new VERT_POS_NORM_COLOR_TEX1[4];
                skyBoxVertices[i][0] = new VERT_POS_NORM_COLOR_TEX1(coords[i, 0], norms[i], colors, uvs[0, 0], uvs[0, 1]);
                skyBoxVertices[i][1] = new VERT_POS_NORM_COLOR_TEX1(coords[i, 1], norms[i], colors, uvs[1, 0], uvs[1, 1]);
                skyBoxVertices[i][2] = new VERT_POS_NORM_COLOR_TEX1(coords[i, 2], norms[i], colors, uvs[2, 0], uvs[2, 1]);
                skyBoxVertices[i][3] = new VERT_POS_NORM_COLOR_TEX1(coords[i, 3], norms[i], colors, uvs[3, 0], uvs[3, 1]);

                skyBoxVertices[i][0].Position = Vector3.Transform(skyBoxVertices[i][0].Position, matrix);
                skyBoxVertices[i][1].Position = Vector3.Transform(skyBoxVertices[i][1].Position, matrix);
                skyBoxVertices[i][2].Position = Vector3.Transform(skyBoxVertices[i][2].Position, matrix);
                skyBoxVertices[i][3].Position = Vector3.Transform(skyBoxVertices[i][3].Position, matrix);

                // Scales the unit cube to a half-width of 50000.
                skyBoxVertices[i][0].Position = skyBoxVertices[i][0].Position * 50000f;
                skyBoxVertices[i][1].Position = skyBoxVertices[i][1].Position * 50000f;
                skyBoxVertices[i][2].Position = skyBoxVertices[i][2].Position * 50000f;
                skyBoxVertices[i][3].Position = skyBoxVertices[i][3].Position * 50000f;

                // The net effect is to subtract 5000 from Y, so top corners end at 45000 and
                // bottom corners at -55000.
                skyBoxVertices[i][0].PositionY = skyBoxVertices[i][0].PositionY =
                                                    skyBoxVertices[i][0].PositionY - 5000f;
                skyBoxVertices[i][1].PositionY = skyBoxVertices[i][1].PositionY =
                                                    skyBoxVertices[i][1].PositionY - 5000f;
                skyBoxVertices[i][2].PositionY = skyBoxVertices[i][2].PositionY =
                                                    skyBoxVertices[i][2].PositionY - 5000f;
                skyBoxVertices[i][3].PositionY = skyBoxVertices[i][3].PositionY =
                                                    skyBoxVertices[i][3].PositionY - 5000f;

                // Sized for exactly the four vertices of this face in the VERT_POS_NORM_COLOR_TEX1
                // layout.
                vertBuff[i] = new VertexBuffer(
                    Game1.GetDevice(),
                    skyBoxVertices[i].Length * VERT_POS_NORM_COLOR_TEX1.SizeInBytes,
                    BufferUsage.None
                );

                vertBuff[i].SetData<VERT_POS_NORM_COLOR_TEX1>(skyBoxVertices[i]);
            }

            texture[0] = Program.GetGame().Content.Load<Texture2D>("skybox\\front");
            texture[1] = Program.GetGame().Content.Load<Texture2D>("skybox\\right");
            texture[2] = Program.GetGame().Content.Load<Texture2D>("skybox\\left");
            texture[3] = Program.GetGame().Content.Load<Texture2D>("skybox\\back");
            texture[4] = Program.GetGame().Content.Load<Texture2D>("skybox\\sky");
        }

        /// <summary>
        /// Renders only the dome, rotated half a turn about Y and then scaled by 200.
        /// </summary>
        public void Draw(GameTime gameTime, Vector3 eyePos, int renderPass) {
            Matrix tMat1 = Matrix.CreateRotationY(MathHelper.Pi);
            tMat1 = tMat1 * Matrix.CreateScale(200);

            // Pass values other than this class's own 1 and 2 keep whatever technique is current.
            if (renderPass == RENDER_PASS_NORMAL) {
                Game1.GetEffect().CurrentTechnique = Game1.GetEffectParams().m_T_SkyBoxTextureClamp;
            } else if (renderPass == RENDER_PASS_REFLECT) {
                Game1.GetEffect().CurrentTechnique = Game1.GetEffectParams().m_T_SkyBoxReflect;
            }

            Game1.GetEffectParams().m_ColorMap2.SetValue(m_DomeTex);

            // With depth testing and writes off, the dome ignores existing depth and nothing drawn
            // after it is hidden by it. Both flags are set back to true at the end.
            Game1.GetDevice().RenderState.DepthBufferWriteEnable = false;
            Game1.GetDevice().RenderState.DepthBufferEnable = false;

            foreach (ModelMesh modelMesh in m_Dome.Meshes) {
                foreach (Effect effect in modelMesh.Effects) {
                    if (effect != null) {
                        // Applies the bone transform and then tMat1. The rotation parameter is the
                        // same matrix with its translation cleared.
                        Matrix world = m_DomeTransforms[modelMesh.ParentBone.Index] * tMat1;

                        Game1.GetEffectParams().m_matWorld.SetValue(world);

                        world.Translation = Vector3.Zero;
                        Game1.GetEffectParams().m_matRotation.SetValue(world);

                        Game1.GetEffect().CommitChanges();
                    }
                }

                modelMesh.Draw();
            }

            Game1.GetDevice().RenderState.DepthBufferWriteEnable = true;
            Game1.GetDevice().RenderState.DepthBufferEnable = true;
        }
    }
}
