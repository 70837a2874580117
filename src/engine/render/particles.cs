using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace fenvoTo.engine.render
{
    /// <summary>
    /// One live particle. A slot is live while use is true; Update clears it when life runs out.
    /// </summary>
    public struct ParticleStruct
    {
        public bool use;
        public Vector3 pos;
        public Vector3 vel;
        public float life;
        public float lifeMax;
        public float size;
        public float grow;
        public float gravity;
        public float drag;
        public float distortion;
        public Color color;
    }

    /// <summary>
    /// What Draw needs of one particle, copied per data-queue slot by Update.
    /// </summary>
    public struct ParticleRenderStruct
    {
        public Vector3 pos;
        public float size;
        public float distortion;
        public Color color;
    }

    /// <summary>
    /// The look of one kind of particle. Speed multiplies the direction a Spawn is given, spread
    /// adds a random velocity, scatter a random offset to the place. Life, size and speed vary by
    /// up to ±25% (speed ±50%) per particle. Gravity pulls down (negative rises), drag is the part
    /// of the velocity lost per second, grow is added to the size per second. Kinds with a
    /// distortion above zero are drawn in the post pass only, the rest in the normal pass.
    /// </summary>
    public struct ParticleKind
    {
        public int count;
        public float speed, spread, scatter;
        public float life, size, grow;
        public float gravity, drag, distortion;
        public Color color;

        public ParticleKind(int cnt, float spd, float sprd, float sctr, float lf, float sz, float grw, float grav, float drg, float dist, Color col)
        {
            count = cnt;
            speed = spd; spread = sprd; scatter = sctr;
            life = lf; size = sz; grow = grw;
            gravity = grav; drag = drg; distortion = dist;
            color = col;
        }
    }

    /// <summary>
    /// A fixed pool of NUM_PARTICLES camera-facing particles. The pool and the Spawn methods are
    /// static and belong to the update thread, like Update. Update also copies the live particles
    /// into the data-queue slot it is given, and Draw, on the main thread, reads only the slot it is
    /// given, so the two threads never share a slot.
    /// </summary>
    public class particles
    {
        public const int RENDER_PASS_NORMAL = 1;
        public const int RENDER_PASS_POST = 5;

        public const int NUM_PARTICLES = 2048;

        public static ParticleStruct[] m_Particles = new ParticleStruct[NUM_PARTICLES];

        // The first slot the next spawn tries, so a burst does not rescan the live ones.
        private static int m_NextFree = 0;
        private static Random m_Rand = new Random();

        private static ParticleRenderStruct[][] m_RenderQueue = NewRenderQueue();
        private static int[] m_NumInRenderQueue = new int[Game1.MAX_DATA_QUEUE];
        // Counts Updates; a slot keeps the count it was filled at, so Draw rebuilds a pass's
        // vertices only when it is given a slot it has not built yet.
        private static int m_UpdateCount = 0;
        private static int[] m_SlotSerial = new int[Game1.MAX_DATA_QUEUE];

        // Main thread only: one vertex buffer per pass (0 normal, 1 post), six vertices a particle.
        private VertexDeclaration m_VertexDeclaration;
        private VertexBuffer[] m_VertBuff = new VertexBuffer[2];
        private VERT_PARTICLE[] m_Verts = new VERT_PARTICLE[NUM_PARTICLES * 6];
        private int[] m_BuiltSerial = new int[2];
        private int[] m_BuiltCount = new int[2];

        // Kinds:                                       count speed spread scatter life  size  grow   gravity drag dist  colour
        private static readonly ParticleKind m_MuzzleFlash   = new ParticleKind( 2,   20f,    8f,   2f, 0.06f,  14f,   60f,     0f, 0f, 0f,   new Color(255, 200, 120, 255));
        private static readonly ParticleKind m_Tracer        = new ParticleKind( 1, 15000f,   0f,   0f, 0.12f,   4f,    0f,     0f, 0f, 0f,   new Color(255, 230, 150, 255));
        private static readonly ParticleKind m_GunSmoke      = new ParticleKind( 2,   10f,   20f,   2f, 1.2f,   10f,   40f,   -20f, 1f, 0f,   new Color(180, 180, 180, 90));
        private static readonly ParticleKind m_Sparks        = new ParticleKind( 8,  400f,  250f,   0f, 0.3f,    2f,    0f,   900f, 0.5f, 0f, new Color(255, 220, 140, 255));
        private static readonly ParticleKind m_Splinters     = new ParticleKind( 6,  250f,  150f,   0f, 0.5f,    3f,    0f,   900f, 1f, 0f,   new Color(150, 110, 60, 255));
        private static readonly ParticleKind m_Chips         = new ParticleKind( 6,  300f,  200f,   0f, 0.5f,    3f,    0f,   900f, 1f, 0f,   new Color(140, 135, 125, 255));
        private static readonly ParticleKind m_Leaves        = new ParticleKind( 6,  120f,  100f,   0f, 1.5f,    5f,    0f,   150f, 2f, 0f,   new Color(60, 110, 40, 255));
        private static readonly ParticleKind m_Bark          = new ParticleKind( 6,  200f,  120f,   0f, 0.6f,    3f,    0f,   900f, 1f, 0f,   new Color(90, 70, 50, 255));
        private static readonly ParticleKind m_HitDust       = new ParticleKind( 3,   60f,   40f,   2f, 1.0f,   12f,   40f,     0f, 2f, 0f,   new Color(140, 125, 105, 120));
        private static readonly ParticleKind m_Clods         = new ParticleKind( 6,  250f,  150f,   0f, 0.6f,    3f,    0f,   900f, 1f, 0f,   new Color(110, 90, 60, 255));
        private static readonly ParticleKind m_Droplets      = new ParticleKind(10,  350f,  120f,   0f, 0.6f,    3f,    0f,   980f, 0.5f, 0f, new Color(200, 220, 255, 200));
        private static readonly ParticleKind m_Fog           = new ParticleKind( 3,   20f,   15f, 900f, 8.0f,  400f,   40f,     0f, 0f, 0f,   new Color(200, 205, 210, 60));
        private static readonly ParticleKind m_Flame         = new ParticleKind( 2,  120f,   40f,  40f, 0.8f,   60f,  -30f,  -100f, 1f, 0f,   new Color(255, 140, 40, 200));
        private static readonly ParticleKind m_Heat          = new ParticleKind( 1,  150f,   30f,  40f, 0.8f,   80f,   40f,     0f, 0f, 0.5f, new Color(255, 255, 255, 255));
        private static readonly ParticleKind m_FireSmoke     = new ParticleKind( 1,  150f,   40f,  40f, 5.0f,   80f,  120f,   -20f, 0.3f, 0f, new Color(40, 40, 40, 150));
        private static readonly ParticleKind m_HeliSmoke     = new ParticleKind( 3,  150f,   60f,  30f, 4.0f,   90f,  140f,   -30f, 0.5f, 0f, new Color(60, 60, 60, 150));
        private static readonly ParticleKind m_Fireball      = new ParticleKind(24,    0f,  500f,  40f, 0.7f,  120f,  250f,     0f, 3f, 0f,   new Color(255, 150, 50, 230));
        private static readonly ParticleKind m_BlastSmoke    = new ParticleKind(10,    0f,  250f,  60f, 4.0f,  150f,  150f,   -40f, 1f, 0f,   new Color(50, 50, 50, 170));
        private static readonly ParticleKind m_Debris        = new ParticleKind(16,  700f,  500f,  20f, 1.5f,    8f,    0f,   980f, 0.3f, 0f, new Color(90, 75, 55, 255));
        private static readonly ParticleKind m_Shock         = new ParticleKind( 4,    0f,  300f,  20f, 0.5f,  250f,  800f,     0f, 2f, 1.0f, new Color(255, 255, 255, 255));
        private static readonly ParticleKind m_WaterColumn   = new ParticleKind(30,  900f,  250f,  30f, 1.6f,   30f,   20f,   980f, 0.3f, 0f, new Color(210, 225, 255, 210));
        private static readonly ParticleKind m_Mist          = new ParticleKind( 8,   80f,  150f,  40f, 3.0f,  150f,  100f,     0f, 1f, 0f,   new Color(220, 230, 240, 100));
        private static readonly ParticleKind m_RPGTrail      = new ParticleKind( 1,   10f,   20f,   4f, 2.0f,   20f,   60f,   -10f, 1f, 0f,   new Color(200, 200, 200, 110));
        private static readonly ParticleKind m_RPGExhaust    = new ParticleKind( 1, -300f,   30f,   0f, 0.08f,  16f,    0f,     0f, 0f, 0f,   new Color(255, 180, 80, 255));
        private static readonly ParticleKind m_BlastDrops    = new ParticleKind(10,   50f,   60f,   0f, 1.5f,   12f,   -6f,   980f, 0f, 0f,   new Color(255, 160, 60, 230));

        private static ParticleRenderStruct[][] NewRenderQueue()
        {
            ParticleRenderStruct[][] queue = new ParticleRenderStruct[Game1.MAX_DATA_QUEUE][];
            for (int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
                queue[i] = new ParticleRenderStruct[NUM_PARTICLES];
            return queue;
        }

        //**************************************************************
        public void Initialize()
        {
            m_VertexDeclaration = new VertexDeclaration(Game1.GetDevice(), VERT_PARTICLE.VertexElements);
            for (int p = 0; p < 2; p++)
            {
                m_VertBuff[p] = new VertexBuffer(Game1.GetDevice(), NUM_PARTICLES * 6 * VERT_PARTICLE.SizeInBytes, BufferUsage.WriteOnly);
                m_BuiltSerial[p] = m_UpdateCount;
                m_BuiltCount[p] = 0;
            }

            for (int i = 0; i < NUM_PARTICLES; i++)
                m_Particles[i].use = false;
            m_NextFree = 0;
        }

        //**************************************************************
        // Puts kind.count particles of a kind at pos, moving along dir * kind.speed. When the pool
        // is full the rest of the burst is dropped.
        private static void Emit(ParticleKind kind, Vector3 pos, Vector3 dir)
        {
            for (int n = 0; n < kind.count; n++)
            {
                int i = m_NextFree;
                int tries = 0;
                while (m_Particles[i].use)
                {
                    i = (i + 1) % NUM_PARTICLES;
                    if (++tries >= NUM_PARTICLES)
                        return;
                }
                m_NextFree = (i + 1) % NUM_PARTICLES;

                float life = kind.life * (0.75f + 0.5f * (float)m_Rand.NextDouble());
                m_Particles[i].use = true;
                m_Particles[i].pos = pos + RandomVector() * kind.scatter;
                m_Particles[i].vel = dir * (kind.speed * (0.5f + (float)m_Rand.NextDouble())) + RandomVector() * kind.spread;
                m_Particles[i].life = life;
                m_Particles[i].lifeMax = life;
                m_Particles[i].size = kind.size * (0.75f + 0.5f * (float)m_Rand.NextDouble());
                m_Particles[i].grow = kind.grow;
                m_Particles[i].gravity = kind.gravity;
                m_Particles[i].drag = kind.drag;
                m_Particles[i].distortion = kind.distortion;
                m_Particles[i].color = kind.color;
            }
        }

        // Each component in -1..1.
        private static Vector3 RandomVector()
        {
            return new Vector3((float)m_Rand.NextDouble() * 2f - 1f, (float)m_Rand.NextDouble() * 2f - 1f, (float)m_Rand.NextDouble() * 2f - 1f);
        }

        // dir made unit length, or zero when it has none.
        private static Vector3 Unit(Vector3 dir)
        {
            if (dir.LengthSquared() > 0f)
                dir.Normalize();
            return dir;
        }

        //**************************************************************
        // bodyForce-style velocity (forward * 4 or zero); the player's flash is halved, since it
        // sits right in front of the camera.
        public static void SpawnMuzzleFlash(ref Vector3 pos, ref Vector3 vel, bool player)
        {
            ParticleKind k = m_MuzzleFlash;
            if (player)
                k.size *= 0.5f;
            Emit(k, pos, vel);
        }

        public static void SpawnTracerBullet(ref Vector3 pos, ref Vector3 dir, bool player)
        {
            ParticleKind k = m_Tracer;
            if (!player)
                k.color = new Color(255, 120, 80, 255);
            Emit(k, pos, Unit(dir));
        }

        public static void SpawnGunSmoke(ref Vector3 pos, ref Vector3 vel, bool player)
        {
            Emit(m_GunSmoke, pos, vel);
        }

        public static void SpawnBulletHitMetal(ref Vector3 pos, ref Vector3 norm)
        {
            Emit(m_Sparks, pos, Unit(norm));
        }

        public static void SpawnBulletHitWood(ref Vector3 pos, ref Vector3 norm)
        {
            Emit(m_Splinters, pos, Unit(norm));
            Emit(m_HitDust, pos, Unit(norm));
        }

        public static void SpawnBulletHitRock(ref Vector3 pos, ref Vector3 norm)
        {
            Emit(m_Chips, pos, Unit(norm));
            Emit(m_HitDust, pos, Unit(norm));
        }

        public static void SpawnBulletHitLeaves(ref Vector3 pos, ref Vector3 norm)
        {
            Emit(m_Leaves, pos, Unit(norm));
        }

        public static void SpawnBulletHitTree(ref Vector3 pos, ref Vector3 norm)
        {
            Emit(m_Bark, pos, Unit(norm));
        }

        public static void SpawnBulletHitDirt(Vector3 pos)
        {
            Emit(m_Clods, pos, Vector3.UnitY);
            Emit(m_HitDust, pos, Vector3.UnitY);
        }

        public static void SpawnBulletHitWater(Vector3 pos)
        {
            Emit(m_Droplets, pos, Vector3.UnitY);
        }

        // Banks of fog are laid ahead of where the player walks; moveDir is zero standing still.
        public static void SpawnFog(Vector3 pos, Vector3 moveDir)
        {
            Emit(m_Fog, pos + moveDir * 800f, moveDir);
        }

        public static void SpawnFire(ref Vector3 pos, ref Vector3 up)
        {
            Emit(m_Flame, pos, up);
            Emit(m_Heat, pos, up);
        }

        public static void SpawnFireSmoke(ref Vector3 pos, ref Vector3 up)
        {
            Emit(m_FireSmoke, pos, up);
        }

        public static void SpawnHeliHit(Vector3 pos, Vector3 dir)
        {
            Emit(m_Fireball, pos, Unit(dir));
            Emit(m_BlastSmoke, pos, Unit(dir));
            Emit(m_Shock, pos, Vector3.Zero);
        }

        public static void SpawnHeliHitSmoke(Vector3 pos, Vector3 dir)
        {
            Emit(m_HeliSmoke, pos, Unit(dir));
        }

        public static void SpawnHeliCrash(Vector3 pos)
        {
            Emit(m_Fireball, pos, Vector3.UnitY);
            Emit(m_Fireball, pos, Vector3.UnitY);
            Emit(m_BlastSmoke, pos, Vector3.UnitY);
            Emit(m_Debris, pos, Vector3.UnitY);
            Emit(m_Shock, pos, Vector3.Zero);
        }

        public static void SpawnGrenadeExplosion(Vector3 pos)
        {
            Emit(m_Fireball, pos, Vector3.UnitY);
            Emit(m_BlastSmoke, pos, Vector3.UnitY);
            Emit(m_Debris, pos, Vector3.UnitY);
            Emit(m_Shock, pos, Vector3.Zero);
        }

        public static void SpawnGrenadeInWater(Vector3 pos)
        {
            Emit(m_WaterColumn, pos, Vector3.UnitY);
            Emit(m_Mist, pos, Vector3.UnitY);
        }

        // A rocket blast in the air: no ground thrown up.
        public static void SpawnRPGExplosion(Vector3 pos)
        {
            Emit(m_Fireball, pos, Vector3.Zero);
            Emit(m_BlastSmoke, pos, Vector3.Zero);
            Emit(m_Sparks, pos, Vector3.UnitY);
            Emit(m_Shock, pos, Vector3.Zero);
        }

        public static void SpawnRPGTrial(Vector3 pos, Vector3 dir)
        {
            Emit(m_RPGTrail, pos, dir);
        }

        public static void SpawnRPGExhaust(Vector3 pos, Vector3 dir)
        {
            Emit(m_RPGExhaust, pos, dir);
        }

        public static void SpawnLandMineExplosion(Vector3 pos)
        {
            Emit(m_Fireball, pos, Vector3.UnitY);
            Emit(m_BlastSmoke, pos, Vector3.UnitY);
            Emit(m_Debris, pos, Vector3.UnitY);
            Emit(m_Debris, pos, Vector3.UnitY);
            Emit(m_Shock, pos, Vector3.Zero);
        }

        public static void SpawnMGNestExplosion(Vector3 pos)
        {
            Emit(m_Fireball, pos, Vector3.UnitY);
            Emit(m_BlastSmoke, pos, Vector3.UnitY);
            Emit(m_Debris, pos, Vector3.UnitY);
            Emit(m_Splinters, pos, Vector3.UnitY);
            Emit(m_Shock, pos, Vector3.Zero);
        }

        public static void SpawnCabinExplosion(Vector3 pos)
        {
            Emit(m_Fireball, pos, Vector3.UnitY);
            Emit(m_Fireball, pos, Vector3.UnitY);
            Emit(m_BlastSmoke, pos, Vector3.UnitY);
            Emit(m_BlastSmoke, pos, Vector3.UnitY);
            Emit(m_Debris, pos, Vector3.UnitY);
            Emit(m_Shock, pos, Vector3.Zero);
        }

        // velocity is a throw of about 16 to 30 units; the drops spread out along it into a streak.
        public static void SpawnBlastTrial(Vector3 pos, Vector3 velocity)
        {
            Emit(m_BlastDrops, pos, velocity);
        }

        //**************************************************************
        /// <summary>
        /// Moves, fades and retires the particles, then copies the live ones into the given
        /// data-queue slot for Draw.
        /// </summary>
        public void Update(float seconds, int slot)
        {
            ParticleRenderStruct[] queue = m_RenderQueue[slot];
            int num = 0;

            for (int i = 0; i < NUM_PARTICLES; i++)
            {
                if (!m_Particles[i].use)
                    continue;

                m_Particles[i].life -= seconds;
                if (m_Particles[i].life <= 0f)
                {
                    m_Particles[i].use = false;
                    continue;
                }

                float keep = 1f - m_Particles[i].drag * seconds;
                m_Particles[i].vel *= (keep < 0f ? 0f : keep);
                m_Particles[i].vel.Y -= m_Particles[i].gravity * seconds;
                m_Particles[i].pos += m_Particles[i].vel * seconds;
                m_Particles[i].size += m_Particles[i].grow * seconds;
                if (m_Particles[i].size < 0f)
                    m_Particles[i].size = 0f;

                // Alpha falls linearly from the kind's alpha to zero over the particle's life.
                Color col = m_Particles[i].color;
                col.A = (byte)(col.A * (m_Particles[i].life / m_Particles[i].lifeMax));

                queue[num].pos = m_Particles[i].pos;
                queue[num].size = m_Particles[i].size;
                queue[num].distortion = m_Particles[i].distortion;
                queue[num].color = col;
                num++;
            }

            m_NumInRenderQueue[slot] = num;
            m_SlotSerial[slot] = ++m_UpdateCount;
        }

        //**************************************************************
        /// <summary>
        /// Pass 1 draws the particles without distortion with m_T_Particle; pass 5 draws the
        /// distortion ones with m_T_PostParticle over the tone-mapped scene. Quads face the camera
        /// of the slot.
        /// </summary>
        public void Draw(int pass, int rqIndex)
        {
            int p;
            if (pass == RENDER_PASS_NORMAL)
                p = 0;
            else if (pass == RENDER_PASS_POST)
                p = 1;
            else
                return;

            GraphicsDevice device = Game1.GetDevice();

            if (m_BuiltSerial[p] != m_SlotSerial[rqIndex])
            {
                m_BuiltSerial[p] = m_SlotSerial[rqIndex];

                Matrix view = Game1.m_DataQueue[rqIndex].view;
                Vector3 right = new Vector3(view.M11, view.M21, view.M31);
                Vector3 up = new Vector3(view.M12, view.M22, view.M32);
                Vector3 norm = new Vector3(view.M13, view.M23, view.M33);

                ParticleRenderStruct[] queue = m_RenderQueue[rqIndex];
                int num = m_NumInRenderQueue[rqIndex];
                int v = 0;
                for (int i = 0; i < num; i++)
                {
                    if ((queue[i].distortion > 0f) != (p == 1))
                        continue;

                    Vector3 r = right * (queue[i].size * 0.5f);
                    Vector3 u = up * (queue[i].size * 0.5f);
                    Vector3 c = queue[i].pos;
                    Color col = queue[i].color;
                    float d = queue[i].distortion;

                    VERT_PARTICLE v0 = new VERT_PARTICLE(c - r - u, norm, col, d, 0f, 1f);
                    VERT_PARTICLE v1 = new VERT_PARTICLE(c + r - u, norm, col, d, 1f, 1f);
                    VERT_PARTICLE v2 = new VERT_PARTICLE(c + r + u, norm, col, d, 1f, 0f);
                    VERT_PARTICLE v3 = new VERT_PARTICLE(c - r + u, norm, col, d, 0f, 0f);
                    m_Verts[v++] = v0; m_Verts[v++] = v1; m_Verts[v++] = v2;
                    m_Verts[v++] = v0; m_Verts[v++] = v2; m_Verts[v++] = v3;
                }
                m_BuiltCount[p] = v / 6;

                if (v > 0)
                {
                    // A buffer may not be written while it is set on the device.
                    device.Vertices[0].SetSource(null, 0, 0);
                    m_VertBuff[p].SetData(m_Verts);
                }
            }

            if (m_BuiltCount[p] == 0)
                return;

            Game1.EffectParametersStruct efp = Game1.GetEffectParams();
            Effect effect = Game1.GetEffect();

            // The same blend states the water leaves; depth writes are off only while drawing.
            device.RenderState.CullMode = CullMode.None;
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            device.RenderState.DepthBufferWriteEnable = false;

            effect.CurrentTechnique = (p == 1) ? efp.m_T_PostParticle : efp.m_T_Particle;
            efp.m_matWorld.SetValue(Matrix.Identity);
            device.VertexDeclaration = m_VertexDeclaration;
            device.Vertices[0].SetSource(m_VertBuff[p], 0, VERT_PARTICLE.SizeInBytes);

            effect.Begin();
            effect.CommitChanges();
            foreach (EffectPass ep in effect.CurrentTechnique.Passes)
            {
                ep.Begin();
                device.DrawPrimitives(PrimitiveType.TriangleList, 0, m_BuiltCount[p] * 2);
                ep.End();
            }
            effect.End();

            device.RenderState.DepthBufferWriteEnable = true;
        }
    }
}
