/*
 * Moves up to eight rocket projectiles held in fixed slots, tests each one's path against scene
 * geometry, plays positional launch, flight and explosion sounds, and draws the projectile model.
 * Initialize must run before the other methods, because it loads the model and, on its first call,
 * fetches the sound bank, cues and categories they use. Shoot claims a free slot in m_Grenades.
 * Update advances every claimed slot once per frame, detonates it when its timer drops below zero
 * and then frees it. Draw renders the claimed slots. All state is static, so every caller shares
 * one pool.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using fenvoTo.engine.math;

namespace fenvoTo.engine.render
{
    public class rpg
    {
        /// <summary>
        /// Decremented on each close pass of a tracking projectile near m_HeliPos. Its value at
        /// that moment decides whether the pass hits or flies on, as traced in Update.
        /// </summary>
        public static int m_RPGHeliExplode = 4;
        /// <summary>
        /// Fixed pool of projectile slots. A slot is live while use is true, and Shoot does nothing
        /// when all NUM_GRENADES slots are live.
        /// </summary>
        public static RPGStruct[] m_Grenades = new RPGStruct[NUM_GRENADES];
        /// <summary>
        /// Set after the first Initialize, so later calls reload the model but keep the sound
        /// objects fetched the first time.
        /// </summary>
        private static bool m_SoundInit = false;
        /// <summary>
        /// One listener and one emitter are shared by all sounds. Each user overwrites their fields
        /// right before calling Apply3D.
        /// </summary>
        private static AudioListener m_AL = new AudioListener();
        private static AudioEmitter m_AE = new AudioEmitter();
        /// <summary>
        /// Four hit records whose valid flags Update clears at the start of every frame.
        /// </summary>
        public static RPGHitStruct[] m_GrenadeHit = new RPGHitStruct[4];

        public const int RENDER_PASS_NORMAL = 1;
        public const int RENDER_PASS_SHADOW = 2;
        public const int RENDER_PASS_REFLECT = 3;

        public const int NUM_GRENADES = 8;

        private static Model m_GrenadeModel;
        private static Matrix[] m_GrenadeTransforms;
        private static Texture2D m_GrenadeTexture;

        private static AudioEngine m_AudioEngine;
        private static SoundBank m_SoundBank;
        private static WaveBank m_WaveBank;

        private static Cue m_GrenadeCue;
        private static AudioCategory m_GrenadeCategory;

        private static Cue m_RPGLaunchCue;
        private static Cue m_RPGFlyCue;
        private static AudioCategory m_RPGCategory;

        /// <summary>
        /// Receives the surface normal from the heightmap query in Update.
        /// </summary>
        private static Vector3 tmpNorm = new Vector3(0, 1, 0);

        /// <summary>
        /// Plays a freshly fetched explosion cue placed relative to the player. The listener sits
        /// at the origin facing myLook and the emitter at the offset from myPos, so only relative
        /// position matters. A different cue is chosen when the blast is below Y = 0.
        /// </summary>
        public static void Explode(Vector3 explodePos, Vector3 myPos, Vector3 myLook)
        {
            if (explodePos.Y < 0)
                m_GrenadeCue = m_SoundBank.GetCue("grenade01");
            else
                m_GrenadeCue = m_SoundBank.GetCue("grenade00");
            Vector3 dif = explodePos - myPos;

            m_AL.Forward = myLook;
            m_AL.Position = Vector3.Zero;
            m_AL.Up = Vector3.UnitY;

            m_AE.Position = dif;

            // Linear falloff that reaches silence at 20000 units. For example, a blast 8000 units
            // away gives 1 - 0.4 = 0.6. The volume is set on the whole category, so it affects
            // every cue in it.
            float vol = 1f - dif.Length() * 0.00005f;
            m_GrenadeCategory.SetVolume(vol < 0f ? 0f : vol);
            m_GrenadeCue.Apply3D(m_AL, m_AE);
            m_GrenadeCue.Play();
        }

        /// <summary>
        /// Loads the projectile model and texture, points every mesh part at the shared effect,
        /// caches absolute bone transforms for Draw, and clears all projectile and hit slots.
        /// </summary>
        public static void Initialize()
        {
            m_GrenadeModel = Program.GetGame().Content.Load<Model>("models\\Weapons\\grenade");
            m_GrenadeTexture = Program.GetGame().Content.Load<Texture2D>("textures\\grenade");

            if (!m_SoundInit)
            {
                m_AudioEngine = Game1.m_AmbientEngine;
                m_SoundBank = Game1.m_AmbientSoundBank;
                m_WaveBank = Game1.m_AmbientWaveBank;

                m_GrenadeCue = m_SoundBank.GetCue("grenade00");
                m_GrenadeCategory = m_AudioEngine.GetCategory("Grenade");

                m_RPGLaunchCue = m_SoundBank.GetCue("rpglaunch");
                m_RPGFlyCue = m_SoundBank.GetCue("rpgfly");
                m_RPGCategory = m_AudioEngine.GetCategory("RPG");
            }
            m_SoundInit = true;

            // Draw multiplies these cached bone transforms by each projectile's scale and
            // position, so they must exist before the first Draw.
            m_GrenadeTransforms = new Matrix[m_GrenadeModel.Bones.Count];
            m_GrenadeModel.CopyAbsoluteBoneTransformsTo(m_GrenadeTransforms);

            foreach (ModelMesh modelMesh in m_GrenadeModel.Meshes)
                foreach (ModelMeshPart meshParts in modelMesh.MeshParts)
                    meshParts.Effect = Game1.GetEffect();

            Matrix tMat = Matrix.Identity;
            for (int i = 0; i < m_GrenadeModel.Bones.Count; i++)
                m_GrenadeTransforms[i] *= tMat;

            // Unlike Reset, this also zeroes the positions.
            for (int i = 0; i < NUM_GRENADES; i++)
            {
                m_Grenades[i].use = false;
                m_Grenades[i].groundHit = false;
                m_Grenades[i].timer = 0f;
                m_Grenades[i].pos = Vector3.Zero;
            }

            for (int i = 0; i < 4; i++)
            {
                m_GrenadeHit[i].valid = false;
                m_GrenadeHit[i].mat = Matrix.Identity;
            }
        }

        /// <summary>
        /// Frees every projectile and clears the hit records. It leaves sounds, positions and
        /// m_RPGHeliExplode as they are.
        /// </summary>
        public static void Reset()
        {
            for (int i = 0; i < NUM_GRENADES; i++)
            {
                m_Grenades[i].use = false;
                m_Grenades[i].groundHit = false;
                m_Grenades[i].timer = 0f;
            }

            for (int i = 0; i < 4; i++)
            {
                m_GrenadeHit[i].valid = false;
                m_GrenadeHit[i].mat = Matrix.Identity;
            }
        }

        /// <summary>
        /// Launches from the first free slot at speed 1800 along dir, so dir should be unit length.
        /// tracking selects helicopter-seeking mode and a lifetime of 7 instead of 4.5. badguy is
        /// stored and later decides the tutorial check and whether Farmers receives the blast.
        /// </summary>
        public static void Shoot(Vector3 pos, Vector3 dir, Vector3 myPos, Vector3 myDir, bool tracking, bool badguy)
        {
            for (int i = 0; i < NUM_GRENADES; i++)
            {
                if (!m_Grenades[i].use)
                {
                    m_Grenades[i].use = true;
                    m_Grenades[i].tracking = tracking;
                    m_Grenades[i].groundHit = false;
                    m_Grenades[i].baguys = badguy;

                    m_Grenades[i].delay = 0f;

                    // The timer is a lifetime reduced by frameTime each update; the projectile
                    // detonates wherever it is when the timer falls below zero.
                    m_Grenades[i].timer = 4.5f;
                    if (tracking)
                        m_Grenades[i].timer = 7f;

                    m_Grenades[i].offsetTimer = 0.2f;
                    // Starting wobble offset, pointing downward until Update re-rolls it once 0.2
                    // of frame time has passed.
                    m_Grenades[i].offset = Vector3.UnitY * -64f;

                    m_Grenades[i].pos = pos;
                    m_Grenades[i].posLast = pos;
                    m_Grenades[i].vel = dir * 1800f;

                    // Each slot gets its own flight cue so several projectiles can be heard at
                    // once. Update starts it on the slot's first frame.
                    m_Grenades[i].rpgFly = m_SoundBank.GetCue("rpgfly");

                    Vector3 dif = pos - myPos;

                    m_AL.Forward = myDir;
                    m_AL.Position = Vector3.Zero;
                    m_AL.Up = Vector3.UnitY;

                    m_AE.Position = dif;

                    // Steeper falloff than explosions: silent past about 6330 units, and 1 - 0.316
                    // = 0.684 at 2000 units.
                    float vol = 1f - dif.Length() * 0.000158f;
                    m_RPGCategory.SetVolume(vol < 0f ? 0f : vol);

                    m_RPGLaunchCue = m_SoundBank.GetCue("rpglaunch");
                    m_RPGLaunchCue.Apply3D(m_AL, m_AE);
                    m_RPGLaunchCue.Play();

                    // Stopping at the first free slot means one shot claims exactly one slot.
                    break;
                }
            }
        }

        /// <summary>
        /// For each live slot, per frame: hit-tests non-tracking projectiles along the segment
        /// moved since the last frame, steers tracking ones toward the helicopter, applies drag,
        /// gravity and ground contact, detonates expired slots, and spawns trail particles and
        /// updates flight sound. rqIndex selects the data queue entry used for the view direction
        /// and for grenade-hit feedback.
        /// </summary>
        public static void Update(float gameTime, int rqIndex)
        {
            Vector3 myPos = fenvoTo.engine.input.fps.GetEyePosAdjust();
            Vector3 lookAt = Game1.m_DataQueue[rqIndex].lookAt;
            float yp = Game1.FPS.GetYaw();
            float pp = Game1.FPS.GetPitch();

            // All timers, motion and the lerp factor below use this scaled frame time rather than
            // the gameTime argument.
            float frameTime = Game1.m_GameTime * 1.5e-3f;
            Vector3 viewDir = lookAt - myPos;
            viewDir.Normalize();

            for (int i = 0; i < 4; i++)
                m_GrenadeHit[i].valid = false;

            for (int i = 0; i < NUM_GRENADES; i++)
            {
                if (m_Grenades[i].use)
                {
                    // Shoot sets delay to zero, so it is already negative on the first update and
                    // the slot moves at once. Draw also waits for delay < 0.
                    m_Grenades[i].offsetTimer -= frameTime;
                    m_Grenades[i].delay -= frameTime;

                    if (m_Grenades[i].delay < 0)
                    {
                        m_Grenades[i].timer -= frameTime;

                        // Only non-tracking projectiles with time left are hit-tested. Tracking
                        // ones rely on the proximity check further down.
                        if (m_Grenades[i].timer > 0 && !m_Grenades[i].tracking)
                        {
                            Vector3 grenadePos = m_Grenades[i].pos;
                            Vector3 grenadePosLast = m_Grenades[i].posLast;
                            // The ray runs from last position to current one. It starts
                            // at posLast and len is the distance moved, so a hit point is posLast
                            // + dir * t.
                            Vector3 dir = grenadePos - grenadePosLast;

                            Vector3 v = new Vector3(0f, 1f, 0f);
                            Vector3 norm = new Vector3(0f, 1f, 0f);
                            int col = 0;

                            float len = dir.Length();
                            // t is shared by every intersect call below, so each test starts from
                            // whatever value the previous one left. len holds the nearest hit
                            // distance so far, and col records which test produced it.
                            float t = 1000000f;
                            dir.Normalize();

                            Program.GetGame().Shed.Intersect(ref grenadePosLast, ref dir, ref v, ref t);
                            // A hit counts only if it lies within this frame's movement. For
                            // example, a 30-unit move with a hit at t = 12 shortens len to 12.
                            if (t < len)
                            {
                                col = 1;
                                len = t;
                            }

                            int tri = 0;
                            Program.GetGame().Tree.Intersect(ref grenadePosLast, ref dir, ref v, ref t, ref tri);
                            if (t < len)
                            {
                                col = 2;
                                len = t;
                            }

                            rocks.Intersect(ref grenadePosLast, ref dir, ref v, ref t);
                            if (t < len)
                            {
                                col = 3;
                                len = t;
                            }

                            int nest = 0;
                            // Blow is called on the hit nest only when the nest is nearer than
                            // every earlier hit.
                            if (engine.level.mgnest.IntersectRay(ref grenadePosLast, ref dir, ref t, ref nest))
                            {
                                if (t < len)
                                {
                                    col = 4;
                                    len = t;
                                    engine.level.mgnest.Blow(nest, grenadePosLast, dir);
                                }
                            }

                            //HELI
                            if (helicopter.m_CurrentRoute == helicopter.m_Route3)
                            {
                                // While on m_Route3, coming within 400 units (160000 squared) of
                                // the player position forces detonation. In that case len is still
                                // the full move, so the projectile stays where it is.
                                Vector3 dif = fenvoTo.engine.input.fps.m_Pos - grenadePos;
                                float heliDist = dif.LengthSquared();
                                if (heliDist < 160000f)
                                    col = 1;
                            }

                            // Forcing the timer below zero makes the detonation branch below run
                            // in this same frame, at the hit point.
                            if (col > 0)
                            {
                                m_Grenades[i].timer = -1f;
                                m_Grenades[i].pos = grenadePosLast + dir * len;
                            }

                            //tut
                            if (m_Grenades[i].baguys)
                            {
                                // An enemy projectile within 1500 units (2250000 squared) of the
                                // viewer moves the RPG tutorial from ready to draw.
                                if (Game1.m_RPGTutorial == Game1.TUTORIAL_READY)
                                {
                                    Vector3 dif = m_Grenades[i].pos - myPos;
                                    if (dif.LengthSquared() < 2250000)
                                        Game1.m_RPGTutorial = Game1.TUTORIAL_DRAW;
                                }
                            }
                        }

                        // Saved before moving, so the next frame's ray covers exactly the motion
                        // applied below.
                        m_Grenades[i].posLast = m_Grenades[i].pos;

                        // Detonation frees the slot, but the rest of this iteration still runs
                        // once: it spawns trail particles and adds the grenade hit below.
                        if (m_Grenades[i].timer < 0f)
                        {
                            m_Grenades[i].use = false;

                            // Chooses the effect: below Y = 0 gives the water effect, a heightmap
                            // contact gives a grenade-style explosion, and anything else an RPG
                            // explosion.
                            if (m_Grenades[i].pos.Y < 0)
                                particles.SpawnGrenadeInWater(m_Grenades[i].pos);
                            else if (m_Grenades[i].groundHit)
                                particles.SpawnGrenadeExplosion(m_Grenades[i].pos);
                            else
                                particles.SpawnRPGExplosion(m_Grenades[i].pos);

                            // A stopped XNA cue cannot be played again, so a new one is fetched
                            // for the slot's next use.
                            if (m_Grenades[i].rpgFly.IsPlaying)
                            {
                                m_Grenades[i].rpgFly.Stop(AudioStopOptions.Immediate);
                                m_Grenades[i].rpgFly = m_SoundBank.GetCue("rpgfly");
                            }

                            Explode(m_Grenades[i].pos, myPos, viewDir);

                            //VIBRATION
                            Vector3 dif = m_Grenades[i].pos - myPos;
                            // Uses the same 20000-unit falloff as Explode, then scales by 0.75. A
                            // blast 8000 units away gives 0.6 * 0.75 = 0.45 vibration and a camera
                            // shake of 1.8 and 0.045.
                            float vol = 1f - dif.Length() * 0.00005f;
                            vol = (vol < 0f ? 0f : vol) * 0.75f;
                            fenvoTo.engine.input.input.SetControllerVibration(vol, 0.7f, 0f);

                            // Camera shake is skipped while the helicopter is on m_Route3.
                            if (helicopter.m_CurrentRoute != helicopter.m_Route3) {
                                engine.input.fps.SetCameraShake(vol * 4f, vol * 0.1f);
                            }
                            // Only projectiles without the badguy flag are passed to
                            // Farmers.IntersectGrenade, and m_IsFPSCall is raised for just that
                            // call.
                            if (!m_Grenades[i].baguys)
                            {
                                badguy.m_IsFPSCall = true;
                                Program.GetGame().Farmers.IntersectGrenade(ref m_Grenades[i].pos, Vector3.UnitY);

                                badguy.m_IsFPSCall = false;
                            }
                        }
                        else
                        {
                            if (m_Grenades[i].tracking)
                            {
                                // vel first holds the offset to the helicopter, is checked for
                                // distance, and is then rescaled to speed 1400.
                                m_Grenades[i].vel = Program.GetGame().Huey.m_HeliPos;
                                m_Grenades[i].vel = m_Grenades[i].vel - m_Grenades[i].pos;

                                if (m_Grenades[i].vel.LengthSquared() < 250000f)
                                {
                                    // Within 500 units, m_RPGHeliExplode decides the outcome and
                                    // is then decremented. At 4 or 2 the projectile stops tracking
                                    // and flies on; at 3, 1 or below it detonates with a heli hit.
                                    // Starting from 4, successive close passes go miss, hit, miss,
                                    // hit, then hit every time.
                                    if (m_RPGHeliExplode == 4 || m_RPGHeliExplode == 2)
                                    {
                                        m_Grenades[i].tracking = false;
                                    }
                                    else
                                    {
                                        m_Grenades[i].timer = -1f;
                                        particles.SpawnHeliHit(m_Grenades[i].pos, m_Grenades[i].vel);
                                    }
                                    m_RPGHeliExplode--;
                                }

                                // Beyond 1500 units, the aim point is shifted 2000 units against
                                // m_HeliDir before normalizing.
                                if (m_Grenades[i].vel.LengthSquared() > 2250000f)
                                    m_Grenades[i].vel += Program.GetGame().Huey.m_HeliDir * (-2000f);

                                m_Grenades[i].vel.Normalize();
                                m_Grenades[i].vel = m_Grenades[i].vel * 1400f;
                            }

                            // Position steps by velocity times frame time. Velocity then loses
                            // 0.05% per update, and gravity of 48 per unit of frame time is
                            // applied.
                            m_Grenades[i].pos += m_Grenades[i].vel * frameTime;
                            m_Grenades[i].vel = m_Grenades[i].vel * 0.9995f;
                            m_Grenades[i].vel.Y -= (48f) * frameTime;

                            // The ground limit is the heightmap height plus 8. Dropping below it
                            // clamps the projectile there and detonates it as a ground hit.
                            float height = fenvoTo.engine.physics.heightmap.Intersect(
                                m_Grenades[i].pos, 
                                ref tmpNorm) + 8f;

                            if (m_Grenades[i].pos.Y < height)
                            {
                                m_Grenades[i].pos.Y = height;
                                m_Grenades[i].timer = -1f;
                                m_Grenades[i].groundHit = true;
                            }
                        }

                        // Each time offsetTimer runs out, a new horizontal offset scaled by 86 is
                        // drawn and the timer is reset to 0.4. The lerp then moves pos by offset *
                        // frameTime, giving a sideways wobble.
                        if (m_Grenades[i].offsetTimer < 0f)
                        {
                            m_Grenades[i].offsetTimer = 0.4f;
                            fenvoTo.engine.math.math.RandomVector(ref m_Grenades[i].offset);
                            m_Grenades[i].offset = m_Grenades[i].offset * 86f;
                            m_Grenades[i].offset.Y = 0;
                        }

                        m_Grenades[i].pos = fenvoTo.engine.math.math.Vec3Lerp(
                            m_Grenades[i].pos, m_Grenades[i].pos + m_Grenades[i].offset, frameTime);

                        Vector3 eyeDif = m_Grenades[i].pos - myPos;
                        float eyeDistSq = eyeDif.LengthSquared();

                        Vector3 flyDir = m_Grenades[i].vel;
                        flyDir.Normalize();

                        // The trail starts only once the timer is below 4.3, which is 0.2 after a
                        // 4.5 launch. Exhaust is spawned every frame.
                        if (m_Grenades[i].timer < 4.3f)
                            particles.SpawnRPGTrial(m_Grenades[i].pos, flyDir);

                        particles.SpawnRPGExhaust(m_Grenades[i].pos, flyDir);

                        //SOUND FX
                        if (m_Grenades[i].timer > 0)
                        {
                            // While the projectile has time left, its flight cue is started if it
                            // is not playing; otherwise only its 3D position is re-applied.
                            m_AL.Forward = viewDir;
                            m_AL.Position = Vector3.Zero;
                            m_AL.Up = Vector3.UnitY;

                            m_AE.Position = eyeDif;

                            float vol = 1f - eyeDif.Length() * 0.000158f;
                            m_RPGCategory.SetVolume(vol < 0f ? 0f : vol);

                            if (!m_Grenades[i].rpgFly.IsPlaying)
                            {
                                m_Grenades[i].rpgFly.Apply3D(m_AL, m_AE);
                                m_Grenades[i].rpgFly.Play();
                            }
                            else
                                m_Grenades[i].rpgFly.Apply3D(m_AL, m_AE);
                        }

                        // Only the detonation frame reaches here with a negative timer. Within
                        // 1000 units the power falls off linearly, so 500 units gives (1 - 0.25) *
                        // 100 = 75.
                        if (m_Grenades[i].timer < 0f && eyeDistSq < 1000000f)
                        {
                            float pwr = (1f - eyeDistSq / 1000000f) * 100f;
                            fenvoTo.engine.input.fps.AddGrenadeHit(m_Grenades[i].pos, pwr, rqIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws each live projectile whose delay has passed, at scale 1.5 and its slot position.
        /// Normal passes use the prop technique and shadow passes the shadow technique; any other
        /// pass value keeps the current technique.
        /// </summary>
        public static void Draw(int renderPass, int rqIndex)
        {
            Game1.EffectParametersStruct param = Game1.GetEffectParams();

            // Culling is turned off here and this method does not restore it.
            Game1.GetDevice().RenderState.CullMode = CullMode.None;

            if (renderPass == RENDER_PASS_NORMAL)
                Game1.GetEffect().CurrentTechnique = param.m_T_Prop;
            else if (renderPass == RENDER_PASS_SHADOW)
                Game1.GetEffect().CurrentTechnique = param.m_T_PropShadow;

            Matrix tMat = Matrix.CreateScale(1.5f);

            for (int i = 0; i < NUM_GRENADES; i++)
            {
                if (m_Grenades[i].use && m_Grenades[i].delay < 0)
                {
                    tMat.Translation = m_Grenades[i].pos;

                    foreach (ModelMesh modelMesh in m_GrenadeModel.Meshes)
                    {
                        foreach (Effect effect in modelMesh.Effects)
                        {
                            if (effect != null)
                            {
                                // Applies the bone transform, then the scale and translation. The
                                // rotation parameter is the same matrix with its translation
                                // cleared.
                                Matrix world = m_GrenadeTransforms[modelMesh.ParentBone.Index] * tMat;

                                param.m_matWorld.SetValue(world);

                                world.Translation = Vector3.Zero;
                                param.m_matRotation.SetValue(world);

                                param.m_ColorMap1.SetValue(m_GrenadeTexture);

                                Game1.GetEffect().CommitChanges();
                            }
                        }

                        modelMesh.Draw();
                    }
                }
            }
        }
    }
}
