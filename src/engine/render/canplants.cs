using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using fenvoTo.engine.input;
using fenvoTo.engine.physics;

namespace fenvoTo.engine.render
{
    /// <summary>
    /// The crop fields of the "Burn All Crops" objective. Each field is one crop model at a fixed
    /// spot; the player sets it alight with Y, and it burns for a while before it is left as
    /// stubble.
    /// </summary>
    public class canplants
    {
        public const int NUM_FIELDS = 4;

        //RENDER PASSES
        public const int RENDER_PASS_NORMAL = 1;
        public const int RENDER_PASS_SHADOW = 2;

        // Fields closer than this (squared) are drawn, and only they spawn fire.
        private const float RENDER_DIS_SQR = 9000.0f * 9000.0f;
        // The eye must be this close (squared) to a field's centre to set it alight. The eye is
        // about 180 units above the ground, so on the ground this is about 675 units.
        private const float REACH_DIS_SQR = 700.0f * 700.0f;
        // Fire is spawned anywhere inside this radius around the field's centre.
        private const float FIELD_RADIUS = 400.0f;
        // Seconds of fire, after which the field is drawn burnt out.
        private const float BURN_TIME = 30.0f;
        // Seconds between two fire spawns and between two smoke spawns on one field.
        private const float FIRE_DELAY = 0.1f;
        private const float SMOKE_DELAY = 0.4f;

        /// <summary>
        /// The closest field not yet burning, for the minimap tracker. When every field is burning
        /// it keeps the last one.
        /// </summary>
        public static Vector3 m_ClosestPlant = Vector3.Zero;
        /// <summary>
        /// Alpha of the crop marker on the map: 1 while any field is unburnt, 0 after.
        /// </summary>
        public static float m_PalntActive = 1.0f;

        private static Random m_Rand;                                           //MY OWN LOCAL RANDOM GENERATOR

        /// <summary>
        /// Ground positions in world units. Y is replaced with the terrain height in Initialize.
        /// </summary>
        private static Vector3[] fieldPositions =
        {
                                        new Vector3(45380, 0, 22175),               //1
                                        new Vector3(39300, 0, 33150),               //2
                                        new Vector3(29100, 0, 29525),               //3
                                        new Vector3(60200, 0, 50080)                //4
        };

        // A burnt out field is flattened to stubble.
        private static Matrix matBurnt = Matrix.CreateScale(1.0f, 0.3f, 1.0f);

        private Model m_Model;
        private Matrix[] m_Transforms;
        private Texture2D m_Texture;
        private Texture2D m_BurntTexture;

        private Vector3[] m_FieldPos = new Vector3[NUM_FIELDS];
        private bool[] m_Render = new bool[NUM_FIELDS];
        private bool[] m_Burning = new bool[NUM_FIELDS];
        private float[] m_BurnTimer = new float[NUM_FIELDS];
        private float[] m_FireTimer = new float[NUM_FIELDS];
        private float[] m_SmokeTimer = new float[NUM_FIELDS];

        /// <summary>
        /// True once every field has been set alight.
        /// </summary>
        public bool IsBurning
        {
            get
            {
                for (int i = 0; i < NUM_FIELDS; i++)
                {
                    if (!m_Burning[i])
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Loads the crop model and places the fields; must run after heightmap.Set.
        /// </summary>
        public void Initialize()
        {
            //INITIALIZE LOCAL RANDOM GENERATOR
            m_Rand = new Random(31);

            m_Model = Program.GetGame().Content.Load<Model>("models\\Props\\canplants00");
            m_Texture = Program.GetGame().Content.Load<Texture2D>("textures\\canplants00");
            m_BurntTexture = Program.GetGame().Content.Load<Texture2D>("textures\\treeburn00");

            m_Transforms = new Matrix[m_Model.Bones.Count];
            m_Model.CopyAbsoluteBoneTransformsTo(m_Transforms);

            foreach (ModelMesh mesh in m_Model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = Game1.GetEffect();
                }
            }

            //LAY IN POSITIONS
            Vector3 normTmp = Vector3.Zero;
            for (int i = 0; i < NUM_FIELDS; i++)
            {
                m_FieldPos[i] = fieldPositions[i];
                m_FieldPos[i].Y = heightmap.Intersect(m_FieldPos[i], ref normTmp);
            }

            Reset();
        }

        /// <summary>
        /// Puts every field back to unburnt, for a new mission.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < NUM_FIELDS; i++)
            {
                m_Render[i] = false;
                m_Burning[i] = false;
                m_BurnTimer[i] = 0.0f;
                m_FireTimer[i] = 0.0f;
                m_SmokeTimer[i] = 0.0f;
            }

            m_ClosestPlant = m_FieldPos[0];
            m_PalntActive = 1.0f;
        }

        /// <summary>
        /// Per frame (seconds): culls by distance, offers the burn prompt near an unburnt field,
        /// spawns the fire of burning fields and finds the closest unburnt field.
        /// </summary>
        public void Update(float gameTime, int rqIndex)
        {
            Vector3 eyepos = fps.GetEyePos();
            Vector3 up = Vector3.UnitY;
            Vector3 normTmp = Vector3.Zero;

            float closestDist = float.MaxValue;
            bool anyUnburnt = false;

            for (int i = 0; i < NUM_FIELDS; i++)
            {
                m_Render[i] = false;

                Vector3 dif = eyepos - m_FieldPos[i];
                float len = dif.LengthSquared();

                if (len < RENDER_DIS_SQR)      //NOTE LENGTH IS SQUARED
                {
                    m_Render[i] = true;

                    if (len < REACH_DIS_SQR)
                    {
                        if (!m_Burning[i])
                        {
                            Game1.m_ButtonMessage[rqIndex] = "Press Y To Burn Crops";

                            if (input.input.GetUse())
                            {
                                m_Burning[i] = true;
                                m_BurnTimer[i] = 0.0f;
                                m_FireTimer[i] = 0.0f;
                                m_SmokeTimer[i] = 0.0f;
                            }
                        }
                        else if (m_BurnTimer[i] < BURN_TIME)
                        {
                            Game1.m_ButtonMessage[rqIndex] = "Crops Burning";
                        }
                    }
                }

                if (m_Burning[i])
                {
                    m_BurnTimer[i] += gameTime;

                    // Fire is only spawned while the field burns and can be seen; one fire and
                    // one smoke at most per frame, whatever the frame time.
                    if ((m_BurnTimer[i] < BURN_TIME) && m_Render[i])
                    {
                        m_FireTimer[i] -= gameTime;
                        if (m_FireTimer[i] <= 0.0f)
                        {
                            m_FireTimer[i] = FIRE_DELAY;

                            Vector3 firePos = FirePosition(i, ref normTmp);
                            particles.SpawnFire(ref firePos, ref up);
                        }

                        m_SmokeTimer[i] -= gameTime;
                        if (m_SmokeTimer[i] <= 0.0f)
                        {
                            m_SmokeTimer[i] = SMOKE_DELAY;

                            Vector3 smokePos = FirePosition(i, ref normTmp);
                            // The smoke starts above the flames.
                            smokePos.Y += 60.0f;
                            particles.SpawnFireSmoke(ref smokePos, ref up);
                        }
                    }
                }
                else
                {
                    anyUnburnt = true;

                    if (len < closestDist)
                    {
                        closestDist = len;
                        m_ClosestPlant = m_FieldPos[i];
                    }
                }
            }

            m_PalntActive = anyUnburnt ? 1.0f : 0.0f;
        }

        /// <summary>
        /// A random spot on the ground inside the field.
        /// </summary>
        private Vector3 FirePosition(int field, ref Vector3 normTmp)
        {
            // The square root spreads the spots evenly over the disc.
            double angle = m_Rand.NextDouble() * Math.PI * 2.0;
            float radius = (float)Math.Sqrt(m_Rand.NextDouble()) * FIELD_RADIUS;

            Vector3 pos = m_FieldPos[field];
            pos.X += (float)Math.Cos(angle) * radius;
            pos.Z += (float)Math.Sin(angle) * radius;
            pos.Y = heightmap.Intersect(pos, ref normTmp);

            return pos;
        }

        /// <summary>
        /// Draws the visible fields for pass 1 (normal) or 2 (shadow); other passes draw nothing.
        /// </summary>
        public void Draw(int renderPass, int rqIndex)
        {
            Game1.EffectParametersStruct epStruct = Game1.GetEffectParams();

            Game1.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            if (renderPass == RENDER_PASS_NORMAL)
            {
                Game1.GetEffect().CurrentTechnique = epStruct.m_T_CanPlants;
            }
            else if (renderPass == RENDER_PASS_SHADOW)
            {
                Game1.GetEffect().CurrentTechnique = epStruct.m_T_CanPlantsShadow;
            }
            else
            {
                return;
            }

            for (int i = 0; i < NUM_FIELDS; i++)
            {
                if (m_Render[i])
                {
                    Matrix fieldTmp = Matrix.Identity;
                    if (m_Burning[i] && (m_BurnTimer[i] >= BURN_TIME))
                    {
                        fieldTmp = matBurnt;
                        epStruct.m_ColorMap1.SetValue(m_BurntTexture);
                    }
                    else
                    {
                        epStruct.m_ColorMap1.SetValue(m_Texture);
                    }
                    fieldTmp.Translation = m_FieldPos[i];

                    foreach (ModelMesh mesh in m_Model.Meshes)
                    {
                        Matrix matTmp = m_Transforms[mesh.ParentBone.Index] * fieldTmp;

                        epStruct.m_matWorld.SetValue(matTmp);

                        matTmp.Translation = Vector3.Zero;

                        epStruct.m_matRotation.SetValue(matTmp);

                        Game1.GetEffect().CommitChanges();

                        mesh.Draw();
                    }
                }
            }
        }
    }
}
