/*
 * Creates, resets, updates, draws and applies hits to every enemy on the level: nineteen farmer
 * groups of two to four members, eleven RPG gunners, ten M60 gunners, a sniper array sized by
 * NUM_SNIPER, and one pilot who fights the first two farmer groups. Initialize must run before
 * anything else, because it allocates each badguy that the other methods only reposition and
 * Reset. Each frame, Update measures distances to the player's eye, sets the render flags, counts
 * down the timers, steers the groups and runs the pilot fight. Draw uses those flags. Intersect,
 * IntersectGrenade and IntersectRPG apply bullet, grenade and rocket hits, and each one briefly
 * locks Game1.m_UpdateMutex before it reads the shared data queue.
 */
using System;
using Microsoft.Xna.Framework;
using fenvoTo.engine.render;
using fenvoTo.engine.input;
using fenvoTo.engine.physics;

namespace fenvoTo.engine.level
{
    public class farmers        
    {
        /// <summary>
        /// Group slots indexed 0 to 18. Index 0 and 1 are the two groups the pilot fights: they
        /// always get four members, and while the pilot lives they are hostile and forced into
        /// combat.
        /// </summary>
        public FarmerGroup[] m_FarmerGroups = new FarmerGroup[farmers.NUM_FARMER_GROUPS];
        /// <summary>
        /// One world matrix per data-queue slot, so rqIndex passed to Update must be below
        /// Game1.MAX_DATA_QUEUE. Update resets the selected slot to identity.
        /// </summary>
        private Matrix[] m_UpdateQueue = new Matrix[Game1.MAX_DATA_QUEUE];

        /// <summary>
        /// Scratch list, reused for each group in turn, that Update sorts by squared distance to
        /// the player; four entries are enough because no group has more members.
        /// </summary>
        private BadGuyUpdateStruct[] m_bgUpdateList = new BadGuyUpdateStruct[MAX_FARMERS_IN_GROUP];

        /// <summary>
        /// Must equal the length of the farmerGroupPositions table, because Initialize reads one
        /// row per group.
        /// </summary>
        public const int NUM_FARMER_GROUPS  = 19;
        /// <summary>
        /// Upper bound for the random group size and the size of m_bgUpdateList. Groups 0 and 1
        /// always take this size.
        /// </summary>
        public const int MAX_FARMERS_IN_GROUP = 4;
        
        /// <summary>
        /// Initialize and every reset set a group to STATIONARY; no code here ever assigns MOBILE.
        /// </summary>
        public const int GROUP_TYPE_STATIONARY = 1;
        public const int GROUP_TYPE_MOBILE     = 2;

        /// <summary>
        /// Static scratch vector for the patrol steering in Update. It is shared by every instance,
        /// so Update overwrites it for each member it steers.
        /// </summary>
        private static Vector3 m_tmpVec = new Vector3();
        /// <summary>
        /// Both flags are cleared at the start of every Update and set again when any living enemy
        /// is in render range (m_InRender) or inside its combat distance or in combat state
        /// (m_InCombat).
        /// </summary>
        public static bool    m_InCombat = false;
        public static bool    m_InRender = false;

        /// <summary>
        /// Values passed through Draw to each badguy's Draw call, one call per pass.
        /// </summary>
        public const int RENDER_PASS_NORMAL = 1;
        public const int RENDER_PASS_SHADOW = 2;
        public const int RENDER_PASS_REFLECT = 3;

        /// <summary>
        /// Squared distances: 1000, 4000 and 7000 units. Intersect uses BG_TO_CLOSE_2U as the near
        /// band for damage falloff.
        /// </summary>
        public const float BG_TO_CLOSE_2U = 1000000.0f;
        public const float BG_DIS_FIRING_SEES_U_SQR = 16000000.0f;
        public const float BG_DIS_FIRING_COMBAT_SQR = 49000000.0f;

        /// <summary>
        /// Each count must match the number of rows in the matching position table below, since
        /// Initialize indexes the tables with the same loop counter.
        /// </summary>
        public const int NUM_RPGS = 11;
        public const int NUM_M60S = 10;
        public const int NUM_SNIPER = 0;

        /// <summary>
        /// The RPG, M60 and sniper arrays all hold M60BadGuy entries: each pairs one badguy with a
        /// render flag that Update sets and Draw and the Intersect methods read.
        /// </summary>
        public M60BadGuy[] m_RPGs = new M60BadGuy[NUM_RPGS];
        public M60BadGuy[] m_M60s = new M60BadGuy[NUM_M60S];
        public M60BadGuy[] m_Snipers = new M60BadGuy[NUM_SNIPER];
        /// <summary>
        /// Created in Initialize, so it is null until that runs; Update and Draw dereference it
        /// without a check.
        /// </summary>
        public M60BadGuy   m_Pilot;

        /// <summary>
        /// Screen-space marker for the pilot rescue message. It is zero whenever the marker must be
        /// hidden (see Update).
        /// </summary>
        public static Vector3 m_PilotMsgPos = Vector3.Zero;

        /// <summary>
        /// Seconds until the first damage check on the pilot; afterwards Update reloads it with a
        /// random 5 to 10 s.
        /// </summary>
        private float m_PilotHealthTimer = 10.0f;

        /// <summary>
        /// Static and shared: Initialize seeds it from the millisecond part of the real elapsed
        /// time (0 to 999), so at most a thousand distinct spawn layouts can result.
        /// </summary>
        private static Random m_Rand;

        /// <summary>
        /// Initialize reads X and Z as the group centre, Y as the group's combatDis and W as both
        /// renderDis and visiblDis. Example: row 4 gives centre (4252, 21930), combat radius 4000
        /// and render distance 5000.
        /// </summary>
        static Vector4[] farmerGroupPositions = new Vector4[NUM_FARMER_GROUPS]
        {
            //x, y=radius of bg spawn, z, timeToStopSpawning
            new Vector4(12924.0f, 8500.0f, 39600.0f, 9000.0f), //pilot group
            new Vector4(11224.0f, 8500.0f, 39600.0f, 9000.0f), //1
            new Vector4(13900.0f, 5000.0f, 29500.0f, 8000.0f), //2
            new Vector4(9260.0f, 5000.0f, 7170.0f, 8000.0f),  //last group
            new Vector4(4252.0f, 4000.0f, 21930.0f, 5000.0f),  //4 first group after start
            new Vector4(10319.0f, 4000.0f, 19620.0f, 8000.0f), //5
            new Vector4(22320.0f, 4000.0f, 9190.0f, 9000.0f), //6
            new Vector4(29400.0f, 4000.0f, 8800.0f, 9000.0f), //7
            new Vector4(35770.0f, 4000.0f, 43360.0f, 8000.0f), //8
            new Vector4(29800.0f, 4000.0f, 28925.0f, 6000.0f), //9
            new Vector4(44780.0f, 4000.0f, 21675.0f, 6000.0f), //10
            new Vector4(38600.0f, 5000.0f, 33750.0f, 8000.0f), //11
            new Vector4(41080.0f,  5000.0f, 52250.0f, 8000.0f), //12
            new Vector4(60250.0f,  5000.0f, 60400.0f, 8000.0f),//13
            new Vector4(60900.0f, 5000.0f, 49580.0f, 8000.0f), //14
            new Vector4(61200.0f, 5000.0f, 39000.0f, 8000.0f), //15
            new Vector4(49780.0f, 5000.0f, 48600.0f, 8000.0f), //16
            new Vector4(60730.0f, 5000.0f, 17000.0f, 8000.0f), //17
            new Vector4(51540.0f, 5000.0f, 58600.0f, 8000.0f), //18
        };



        /// <summary>
        /// Fixed RPG gunner spots. Only X, Y and Z are copied into the position, and Y is 0 in
        /// every row.
        /// </summary>
        static Vector4[] rpgPositions = new Vector4[NUM_RPGS]
        {
            new Vector4(48665.0f, 0.0f, 21177.0f, 0.0f),
            new Vector4(50500.0f, 0.0f, 30480.0f, 0.0f),

            new Vector4(49440.0f, 0.0f, 19640.0f, 0.0f),
            new Vector4(49300.0f, 0.0f, 23111.0f, 0.0f),
            new Vector4(50080.0f, 0.0f, 25590.0f, 0.0f),

            new Vector4(49556.0f, 0.0f, 33568.0f, 0.0f),
            new Vector4(44480.0f, 0.0f, 38095.0f, 0.0f),
            new Vector4(44350.0f, 0.0f, 39730.0f, 0.0f),

            new Vector4(39080.0f, 0.0f, 48717.0f, 0.0f), //smoke goes off

            new Vector4(36950.0f, 0.0f, 48525.0f, 0.0f),
            new Vector4(35430.0f, 0.0f, 47865.0f, 0.0f),

        };

        /// <summary>
        /// Fixed M60 gunner spots, read like rpgPositions. Initialize and Reset pick each gunner's
        /// facing axis by index, so reordering rows changes which gunner faces which way and which
        /// two are MG nests.
        /// </summary>
        static Vector4[] m60Positions = new Vector4[NUM_M60S]
        {
            new Vector4(8220.0f, 0.0f, 24180.0f, 0.0f),

            new Vector4(26000.0f, 0.0f, 6650.0f, 0.0f),
            new Vector4(39430.0f, 0.0f, 17730.0f, 0.0f),


            new Vector4(31100.0f, 0.0f, 25500.0f, 0.0f),

            new Vector4(55225.0f, 0.0f, 48584.0f, 0.0f),

            //left
            new Vector4(48658.0f, 0.0f, 11560.0f, 0.0f),
            new Vector4(54660.0f, 0.0f, 9750.0f, 0.0f),
            new Vector4(53450.0f, 0.0f, 23000.0f, 0.0f),

            new Vector4(27920.0f, 0.0f, 12000.0f, 0.0f), //under helipad

            new Vector4(38000f, 0.0f, 46100f, 0.0f), //roof top

        };

        static Vector4[] sniperPositions = new Vector4[NUM_SNIPER]
        {
            
        };
        


        /// <summary>
        /// Allocates a new badguy for every slot and places it. Because it draws from m_Rand, group
        /// sizes, offsets and timers differ on each run. Call it once before Update, Draw or any
        /// reset, which only reuse what it builds.
        /// </summary>
        public void Initialize()
        {
            // TotalRealTime.Milliseconds is the 0–999 millisecond component, not the total, so the
            // seed stays in that range.
            m_Rand = new System.Random(Game1.GetGameTime().TotalRealTime.Milliseconds);
            for (int i = 0; i < NUM_FARMER_GROUPS; i++)
            { 
                Vector4 fgp = farmerGroupPositions[i];

                // Random.Next has an exclusive upper bound, so this yields 2, 3 or 4 members.
                m_FarmerGroups[i].numBadGuy = m_Rand.Next(2, MAX_FARMERS_IN_GROUP + 1);
                // The pilot fight in Update loops over groups 0 and 1 only, so both are pinned to
                // the full four members.
                if (i == 0 || i == 1) //P Pilot Group and group in cliff
                {                   
                    m_FarmerGroups[i].numBadGuy = MAX_FARMERS_IN_GROUP;
                }

                // Y is forced to 0 here, so the members placed below start at height 0 until Reset
                // samples the heightmap.
                m_FarmerGroups[i].groupPos.X = fgp.X;
                m_FarmerGroups[i].groupPos.Y = 0.0f;
                m_FarmerGroups[i].groupPos.Z = fgp.Z;

                // The array is sized to the member count, and every loop over members uses
                // numBadGuy, so the two stay equal.
                m_FarmerGroups[i].BadGuy = new badguy[m_FarmerGroups[i].numBadGuy];
                for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                {
                    Vector3 pos = Vector3.Zero;
                    //random pos
                    pos.X = ((float)m_Rand.NextDouble() * 2.0f - 1.0f);
                    // Each axis is uniform in [-1, 1) and then scaled by 500, so members land in a
                    // 1000-by-1000 square around the centre. Example: randoms 0.75 and 0.1 give an
                    // offset of (250, 0, -400).
                    pos.Z = ((float)m_Rand.NextDouble() * 2.0f - 1.0f);
                    //scale it by radius
                    pos *= 500.0f;

                    m_FarmerGroups[i].BadGuy[j] = new badguy();
                    // A random start in [0, 1) so members of the same group do not tick in
                    // lockstep.
                    m_FarmerGroups[i].BadGuy[j].Timer = (float)m_Rand.NextDouble() * 1.0f;
                    m_FarmerGroups[i].BadGuy[j].BadGuyPos = m_FarmerGroups[i].groupPos + pos;
                    // The destination is one unit along +X from the start position; every
                    // placement in this class sets BadGuyDes this way, as a unit step from
                    // BadGuyPos.
                    m_FarmerGroups[i].BadGuy[j].BadGuyDes = m_FarmerGroups[i].BadGuy[j].BadGuyPos + Vector3.UnitX;

                    // With j running 0 to 3, only the fourth member of a four-man group carries an
                    // RPG; groups of two or three have rifles only.
                    if (j < 3) //3 rifle guys 1 RPG
                    {
                        m_FarmerGroups[i].BadGuy[j].WeaponType = weapon.TYPE_SIG556;
                    }
                    else
                    {
                        m_FarmerGroups[i].BadGuy[j].WeaponType = weapon.TYPE_RPG;
                    }
                    
                
                    //init anim etc
                    m_FarmerGroups[i].BadGuy[j].Initialize(badguy.CLASS_PATROL, false);
                }
                // Every group starts hidden, out of combat and stationary; Update turns render on
                // once the player is inside renderDis.
                m_FarmerGroups[i].render = false;
                m_FarmerGroups[i].combat = false;
                m_FarmerGroups[i].groupType = GROUP_TYPE_STATIONARY;
                // renderDis and visiblDis both take the table's W. combatDis takes Y and is used
                // both as a radius for picking destinations and as the engagement radius in
                // Update.
                m_FarmerGroups[i].renderDis = fgp.W;
                m_FarmerGroups[i].visiblDis = fgp.W;
                m_FarmerGroups[i].combatDis = fgp.Y;
            }

            //rpgs are static
            for (int i = 0; i < NUM_RPGS; i++)
            {
                // The RPG gunners do not move, so the table position is used as is, with no random
                // offset.
                m_RPGs[i].BadGuy = new badguy();
                m_RPGs[i].BadGuy.Timer = (float)m_Rand.NextDouble() * 1.0f;               
      
                Vector3 pos = Vector3.Zero;
                pos.X = rpgPositions[i].X;
                pos.Y = rpgPositions[i].Y;
                pos.Z = rpgPositions[i].Z;

                m_RPGs[i].BadGuy.BadGuyPos = pos;
                m_RPGs[i].BadGuy.BadGuyDes = m_RPGs[i].BadGuy.BadGuyPos + Vector3.UnitX;

                m_RPGs[i].BadGuy.WeaponType = weapon.TYPE_RPG;

                //init anim etc
                m_RPGs[i].BadGuy.Initialize(badguy.CLASS_RPG, false);
            }

            //m60 gunners
            for (int i = 0; i < NUM_M60S; i++)
            {
                // Same placement as the RPG gunners, with the facing axis then chosen per index.
                m_M60s[i].BadGuy = new badguy();
                m_M60s[i].BadGuy.Timer = (float)m_Rand.NextDouble() * 1.0f;

                Vector3 pos = Vector3.Zero;
                pos.X = m60Positions[i].X;
                pos.Y = m60Positions[i].Y;
                pos.Z = m60Positions[i].Z;

                m_M60s[i].BadGuy.BadGuyPos = pos;
                m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos + Vector3.UnitX;
                // Gunners 1 and 4 step toward -X, 2 and 3 toward -Z, 7 toward +Z, 8 toward -X and
                // 9 toward -Z; the others keep +X. Reset repeats this table, so both places must
                // be edited together.
                if (i == 1)
                {
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitX;
                }
                else if (i == 2)
                {
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitZ;
                }
                else if (i == 3)
                {
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitZ;
                }
                else if (i == 4)
                {
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitX;
                }
                else if (i == 7)
                {
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos + Vector3.UnitZ;
                }
                else if (i == 8)
                {
                    // Gunners 8 and 9 are marked as MG nests; Intersect, IntersectGrenade and
                    // IntersectRPG all skip MG-nest gunners, so those two cannot be killed through
                    // these methods.
                    m_M60s[i].BadGuy.SetMGNest(true);
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitX;
                }
                else if (i == 9)
                {
                    m_M60s[i].BadGuy.SetMGNest(true);
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitZ;
                }


                // Every M60 slot gets the M60 weapon regardless of index, after SetMGNest, and
                // before Initialize.
                m_M60s[i].BadGuy.WeaponType = weapon.TYPE_M60;

                //init anim etc
                m_M60s[i].BadGuy.Initialize(badguy.CLASS_m60, false);
            }

            //snipers
            for (int i = 0; i < NUM_SNIPER; i++)
            {
                m_Snipers[i].BadGuy = new badguy();
                m_Snipers[i].BadGuy.Timer = (float)m_Rand.NextDouble() * 1.0f;

                Vector3 pos = Vector3.Zero;
                pos.X = sniperPositions[i].X;
                pos.Y = sniperPositions[i].Y;
                pos.Z = sniperPositions[i].Z;

                m_Snipers[i].BadGuy.BadGuyPos = pos;
                m_Snipers[i].BadGuy.BadGuyDes = m_Snipers[i].BadGuy.BadGuyPos + Vector3.UnitX;
                if (i == 1)
                {
                    m_Snipers[i].BadGuy.BadGuyDes = m_Snipers[i].BadGuy.BadGuyPos - Vector3.UnitZ;
                }
                else if (i == 2)
                {
                    m_Snipers[i].BadGuy.BadGuyDes = m_Snipers[i].BadGuy.BadGuyPos - Vector3.UnitX;
                }
                else if (i == 3)
                {
                    m_Snipers[i].BadGuy.BadGuyDes = m_Snipers[i].BadGuy.BadGuyPos - Vector3.UnitX;
                }
                else if (i == 4)
                {
                    m_Snipers[i].BadGuy.BadGuyDes = m_Snipers[i].BadGuy.BadGuyPos + Vector3.UnitZ;
                }


                m_Snipers[i].BadGuy.WeaponType = weapon.TYPE_SIG556;

                //init anim etc
                m_Snipers[i].BadGuy.Initialize(badguy.CLASS_SNIPER, false);
            }


            // The pilot is the only one created with true as Initialize's second argument.
            // Initialize places him at (16820, 200, 36900), while the resets use (17350, 200,
            // 36985).
            m_Pilot = new M60BadGuy();
            m_Pilot.BadGuy = new badguy();
            m_Pilot.BadGuy.Timer = (float)m_Rand.NextDouble() * 1.0f;

            // Height is set to 200 directly instead of being sampled from the heightmap.
            m_Pilot.BadGuy.BadGuyPos = new Vector3(16820.0f, 200.0f, 36900.0f);
            m_Pilot.BadGuy.BadGuyDes = m_Pilot.BadGuy.BadGuyPos + Vector3.UnitZ;
            m_Pilot.BadGuy.WeaponType = weapon.TYPE_M4;

            //init anim etc
            m_Pilot.BadGuy.Initialize(badguy.CLASS_PILOT, true);
        }

        /// <summary>
        /// Restarts only the pilot fight. It re-scatters groups 0 and 1, resets the pilot, and
        /// clears badguy.m_PilotSaved, leaving every other enemy as it is.
        /// </summary>
        public void ResetPilotFight()
        {
            //groups
            Vector3 normal = Vector3.Zero;
            // Only the two pilot-fight groups are touched; their member counts stay as Initialize
            // chose them.
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                {
                    Vector3 offset = Vector3.Zero;
                    //random pos
                    offset.X = ((float)m_Rand.NextDouble() * 2.0f - 1.0f);
                    // Same 500-unit square as Initialize, but here Y comes from
                    // heightmap.Intersect called with the offset before groupPos (whose Y is 0) is
                    // added.
                    offset.Z = ((float)m_Rand.NextDouble() * 2.0f - 1.0f);
                    //scale it by radius
                    offset *= 500.0f;
                    //get y
                    offset.Y = heightmap.Intersect(offset, ref normal);

                    m_FarmerGroups[i].BadGuy[j].BadGuyPos = m_FarmerGroups[i].groupPos + offset;
                    m_FarmerGroups[i].BadGuy[j].BadGuyDes = m_FarmerGroups[i].BadGuy[j].BadGuyPos + Vector3.UnitX;
                    // Position and destination must be set before Reset, so the badguy restarts
                    // from the new spot.
                    m_FarmerGroups[i].BadGuy[j].Reset();
                }

                m_FarmerGroups[i].render = false;
                m_FarmerGroups[i].combat = false;
                m_FarmerGroups[i].groupType = GROUP_TYPE_STATIONARY;
            }




            // The pilot is moved to the reset spot, not the Initialize spot, and gets a new random
            // timer.
            m_Pilot.BadGuy.Timer = (float)m_Rand.NextDouble() * 1.0f;

            m_Pilot.BadGuy.BadGuyPos = new Vector3(17350.0f, 200.0f, 36985.0f);
            m_Pilot.BadGuy.BadGuyDes = m_Pilot.BadGuy.BadGuyPos + Vector3.UnitZ;
            m_Pilot.BadGuy.WeaponType = weapon.TYPE_M4;

            //init anim etc
            m_Pilot.BadGuy.Reset();

            // Clearing this static flag re-enables the rescue marker and the idle animation that
            // Update gates on it.
            badguy.m_PilotSaved = false;
        }

        /// <summary>
        /// Restarts the RPG gunners only: each keeps its fixed position, has its destination
        /// restored to one unit along +X, and is reset.
        /// </summary>
        public void ResetRPGFight()
        {
            Vector3 pos = Vector3.Zero;
            //RPGs
            for (int i = 0; i < NUM_RPGS; i++)
            {
                m_RPGs[i].BadGuy.BadGuyDes = m_RPGs[i].BadGuy.BadGuyPos + Vector3.UnitX;

                //init anim etc
                m_RPGs[i].BadGuy.Reset();
            }
        }


        /// <summary>
        /// Full level restart. It re-scatters every group on the heightmap, restores the RPG and
        /// M60 facings, resets the pilot and clears the rescue flag and marker. It keeps every
        /// allocation and group size made by Initialize.
        /// </summary>
        public void Reset()
        {
            //groups
            Vector3 normal = Vector3.Zero;
            // Same per-member scatter as ResetPilotFight, applied to all nineteen groups.
            for (int i = 0; i < NUM_FARMER_GROUPS; i++)
            {
                for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                {
                    Vector3 offset = Vector3.Zero;
                    //random pos
                    offset.X = ((float)m_Rand.NextDouble() * 2.0f - 1.0f);
                    offset.Z = ((float)m_Rand.NextDouble() * 2.0f - 1.0f);
                    //scale it by radius
                    offset *= 500.0f;
                    //get y
                    offset.Y = heightmap.Intersect(offset, ref normal);

                    m_FarmerGroups[i].BadGuy[j].BadGuyPos = m_FarmerGroups[i].groupPos + offset;
                    m_FarmerGroups[i].BadGuy[j].BadGuyDes = m_FarmerGroups[i].BadGuy[j].BadGuyPos + Vector3.UnitX;
                    m_FarmerGroups[i].BadGuy[j].Reset();
                }

                m_FarmerGroups[i].render = false;
                m_FarmerGroups[i].combat = false;
                m_FarmerGroups[i].groupType = GROUP_TYPE_STATIONARY;
            }            

            //RPGs
            for (int i = 0; i < NUM_RPGS; i++)
            {                
                // RPG positions are left untouched; only the destination is restored before Reset.
                m_RPGs[i].BadGuy.BadGuyDes = m_RPGs[i].BadGuy.BadGuyPos + Vector3.UnitX;

                //init anim etc
                m_RPGs[i].BadGuy.Reset();
            }

            //M60's
            for (int i = 0; i < NUM_M60S; i++)
            {
                // Must mirror the facing table in Initialize. Here the else branch restores +X for
                // gunners 0, 5 and 6, since a gunner's destination may have moved since
                // Initialize.
                if (i == 1)
                {
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitX;
                }
                else if (i == 2)
                {
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitZ;
                }
                else if (i == 3)
                {
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitZ;
                }
                else if (i == 4)
                {
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitX;
                }
                else if (i == 7)
                {
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos + Vector3.UnitZ;
                }
                else if (i == 8)
                {
                    m_M60s[i].BadGuy.SetMGNest(true);
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitX;
                }
                else if (i == 9)
                {
                    m_M60s[i].BadGuy.SetMGNest(true);
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos - Vector3.UnitZ;
                }
                else
                {
                    m_M60s[i].BadGuy.BadGuyDes = m_M60s[i].BadGuy.BadGuyPos + Vector3.UnitX;
                }

                //init anim etc
                m_M60s[i].BadGuy.Reset();
            }

            //snipers
            for (int i = 0; i < NUM_SNIPER; i++)
            {
                if (i == 1)
                {
                    m_Snipers[i].BadGuy.BadGuyDes = m_Snipers[i].BadGuy.BadGuyPos - Vector3.UnitZ;
                }
                else if (i == 2)
                {
                    m_Snipers[i].BadGuy.BadGuyDes = m_Snipers[i].BadGuy.BadGuyPos - Vector3.UnitX;
                }
                else if (i == 3)
                {
                    m_Snipers[i].BadGuy.BadGuyDes = m_Snipers[i].BadGuy.BadGuyPos - Vector3.UnitX;
                }
                else if (i == 4)
                {
                    m_Snipers[i].BadGuy.BadGuyDes = m_Snipers[i].BadGuy.BadGuyPos + Vector3.UnitZ;
                }
                else
                {
                    m_Snipers[i].BadGuy.BadGuyDes = m_Snipers[i].BadGuy.BadGuyPos + Vector3.UnitX;
                }

                m_Snipers[i].BadGuy.Reset();
            }




            // Hides the rescue marker until Update recomputes it.
            m_PilotMsgPos = Vector3.Zero;
            m_Pilot.BadGuy.Timer = (float)m_Rand.NextDouble() * 1.0f;

            // Same spot as ResetPilotFight, not the Initialize spot.
            m_Pilot.BadGuy.BadGuyPos = new Vector3(17350.0f, 200.0f, 36985.0f);
            m_Pilot.BadGuy.BadGuyDes = m_Pilot.BadGuy.BadGuyPos + Vector3.UnitZ;
            m_Pilot.BadGuy.WeaponType = weapon.TYPE_M4;

            //init anim etc
            m_Pilot.BadGuy.Reset();

            badguy.m_PilotSaved = false;
        }


        /// <summary>
        /// Per-frame simulation. gameTime is scaled by 0.001 for every timer, so a gameTime of 16
        /// lowers each timer by 0.016. Enemies are processed in this order: RPGs, then (unless the
        /// player rides the Huey) M60s, snipers, pilot damage, rescue marker, pilot AI, and last
        /// the farmer groups. All range tests compare squared distances to the player's eye.
        /// </summary>
        public void Update(float gameTime, int rqIndex)
        {
            // The same eye position serves as the target and the distance origin for every enemy
            // this frame.
            Vector3 pos    = input.fps.GetEyePos();            
            float   head   = Game1.FPS.GetYaw();
            float   pitch  = Game1.FPS.GetPitch();            
            //update anim

            float updateAnimTime = Game1.m_GameTime * 0.025f;
            // Scaled from Game1.m_GameTime at 0.025 rather than from the gameTime argument.
            badguy.m_TimeSinceLastDeath += updateAnimTime;

            // A ref into the queue, so the identity write lands in the slot itself.
            ref Matrix world = ref m_UpdateQueue[rqIndex];
            world = Matrix.Identity;

            // Cleared here so each flag reflects only this frame's enemies.
            m_InCombat = false;
            m_InRender = false;
            badguy.m_SoftTarget = 0.0f;

            // RPG render flags are cleared every frame and set again only for gunners in range.
            for (int i = 0; i < NUM_RPGS; i++)
            {
                m_RPGs[i].render = false;

                // Gunner 0 is always considered; the other ten only while the helicopter's current
                // route is m_Route3.
                if (i == 0 || helicopter.m_CurrentRoute == helicopter.m_Route3)
                {
                    Vector3 vec = m_RPGs[i].BadGuy.BadGuyPos - pos;
                    float disSqrToU = vec.LengthSquared();

                    // 9000 squared is 81,000,000, so any gunner more than 9000 units from the eye
                    // is neither rendered nor updated.
                    const float RPG_RENDER_DIS = 9000.0f;

                    if (disSqrToU < RPG_RENDER_DIS * RPG_RENDER_DIS)
                    {
                        m_RPGs[i].render = true;
                        // Gunner 0 is the only RPG gunner given true as SetTargetPos's second
                        // argument.
                        if (i == 0) //P Pilot Group and group in cliff
                        {                       
                            m_RPGs[i].BadGuy.SetTargetPos(pos, true);
                        }
                        else
                        {
                            m_RPGs[i].BadGuy.SetTargetPos(pos, false);
                        }

                        // Dead gunners keep rendering but skip the timer countdown and the combat
                        // test.
                        if (m_RPGs[i].BadGuy.Health > 0)
                        {
                            m_InRender = true;
                            const float BAD_GUY_COMBAT_DIS = 5000.0f;

                            m_RPGs[i].BadGuy.HaveSightTimer -= gameTime * 0.001f;
                            m_RPGs[i].BadGuy.CombatTimer    -= gameTime * 0.001f;
                            m_RPGs[i].BadGuy.ReloadTimer    -= gameTime * 0.001f;
                            m_RPGs[i].BadGuy.m_TargetYouTimer -= gameTime * 0.001f;

                            // Within 5000 units a living gunner enters combat and flags
                            // m_InCombat. Combat is never cleared here, so it stays set once set.
                            if (disSqrToU < BAD_GUY_COMBAT_DIS * BAD_GUY_COMBAT_DIS)
                            {
                                m_RPGs[i].BadGuy.Combat = true;
                                m_InCombat = true;
                            }
                        }
                        // A gunner in range still does not run its own Update until the
                        // helicopter's route index passes 1.
                        if (helicopter.m_RouteIndex > 1)
                        {
                            bool farmerCanHit = false;
                            m_RPGs[i].BadGuy.Update(gameTime, ref farmerCanHit, rqIndex);
                        }
                    }
                }
            }

            // While attached to the Huey, the M60s, snipers, pilot and farmer groups are skipped
            // for the frame, and their render flags keep last frame's values.
            if (Program.GetGame().Huey.m_AttachedToHuey)
            {
                return;
            }

            // Same pattern as the RPG loop, with a 9000-unit render range and a 6500-unit combat
            // range. M60 gunners always update when in range, whatever the helicopter route.
            for (int i = 0; i < NUM_M60S; i++)
            {
                m_M60s[i].render = false;

                Vector3 vec = m_M60s[i].BadGuy.BadGuyPos - pos;
                float disSqrToU = vec.LengthSquared();

                const float M60_RENDER_DIS = 9000.0f;

                if (disSqrToU < M60_RENDER_DIS * M60_RENDER_DIS)
                {
                    m_M60s[i].render = true;

                    m_M60s[i].BadGuy.SetTargetPos(pos, false);

                    if (m_M60s[i].BadGuy.Health > 0)
                    {
                        m_InRender = true;

                        const float BAD_GUY_COMBAT_DIS = 6500.0f;

                        m_M60s[i].BadGuy.HaveSightTimer -= gameTime * 0.001f;
                        m_M60s[i].BadGuy.CombatTimer    -= gameTime * 0.001f;
                        m_M60s[i].BadGuy.ReloadTimer    -= gameTime * 0.001f;
                        m_M60s[i].BadGuy.m_TargetYouTimer -= gameTime * 0.001f;

                        if (disSqrToU < BAD_GUY_COMBAT_DIS * BAD_GUY_COMBAT_DIS)
                        {
                            m_M60s[i].BadGuy.Combat = true;
                            m_InCombat = true;
                        }
                    }

                    // farmerCanHit is passed by ref, but its value after the call is not read.
                    bool farmerCanHit = false;
                    m_M60s[i].BadGuy.Update(gameTime, ref farmerCanHit, rqIndex);
                }
            }

            for (int i = 0; i < NUM_SNIPER; i++)
            {
                m_Snipers[i].render = false;

                Vector3 vec = m_Snipers[i].BadGuy.BadGuyPos - pos;
                float disSqrToU = vec.LengthSquared();

                const float SNIPER_RENDER_DIS = 9000.0f;

                if (disSqrToU < SNIPER_RENDER_DIS * SNIPER_RENDER_DIS)
                {
                    m_Snipers[i].render = true;
                    m_Snipers[i].BadGuy.SetTargetPos(pos, false);

                    if (m_Snipers[i].BadGuy.Health > 0)
                    {
                        m_InRender = true;
                        const float BAD_GUY_COMBAT_DIS = 8000.0f;

                        m_Snipers[i].BadGuy.HaveSightTimer -= gameTime * 0.001f;
                        m_Snipers[i].BadGuy.CombatTimer    -= gameTime * 0.001f;
                        m_Snipers[i].BadGuy.ReloadTimer    -= gameTime * 0.001f;
                        m_Snipers[i].BadGuy.m_TargetYouTimer -= gameTime * 0.001f;

                        if (disSqrToU < BAD_GUY_COMBAT_DIS * BAD_GUY_COMBAT_DIS)
                        {
                            m_Snipers[i].BadGuy.Combat = true;
                            m_InCombat = true;
                        }
                    }

                    bool farmerCanHit = false;
                    m_Snipers[i].BadGuy.Update(gameTime, ref farmerCanHit, rqIndex);
                }
            }

            //pilot health
            m_PilotHealthTimer -= gameTime * 0.001f;
            // Once every 5 to 10 s, each pilot-fight group can wound the pilot once: the break
            // leaves the member loop after the first living member that has fired, so a single
            // check removes at most 20 health.
            if (m_PilotHealthTimer < 0.0f)
            {
                m_PilotHealthTimer = (float)m_Rand.NextDouble() * 5.0f + 5.0f;

                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                    {
                        // A member counts only while alive and with a positive m_WeaponFired.
                        if (m_FarmerGroups[i].BadGuy[j].Health > 0 &&
                            m_FarmerGroups[i].BadGuy[j].m_WeaponFired > 0)
                        {
                            m_Pilot.BadGuy.m_JustShot = true;
                            m_Pilot.BadGuy.Health -= 10;
                            // Pilot death kills him and starts the player restart sequence by
                            // setting the fps resurrect and restart flags and zeroing the death
                            // timer.
                            if (m_Pilot.BadGuy.Health <= 0)
                            {
                                m_Pilot.BadGuy.Kill();

                                // If a restart is already pending, the flags are not set again.
                                if (input.fps.m_Restart)
                                {
                                    break;
                                }

                                input.fps.m_Reserect = true;
                                input.fps.m_Restart = true;
                                input.fps.m_DeathTimer = 0.0f;
                            }
                            break;
                        }
                    }
                }
            }


            // Recomputed each frame and left at zero unless the pilot is unsaved and the crash is
            // being drawn.
            m_PilotMsgPos = Vector3.Zero;
            if (!badguy.m_PilotSaved && helicopter.m_DrawCrash)
            {
                // Projects the point 280 units above the pilot to screen space for the rescue
                // marker. Points behind the eye or 15000 or more units deep hide the marker by
                // zeroing it.
                Matrix pmat = Game1.m_DataQueue[rqIndex].view * Game1.m_DataQueue[rqIndex].projection;
                // The marker sits 280 units above the pilot's position.
                m_PilotMsgPos = m_Pilot.BadGuy.BadGuyPos;
                m_PilotMsgPos.Y += 280.0f;
                m_PilotMsgPos = Vector3.Transform(m_PilotMsgPos, pmat);

                if (m_PilotMsgPos.Z > 0.0f && m_PilotMsgPos.Z < 15000.0f)
                {
                    // Dividing by Z gives perspective-divided screen coordinates.
                    m_PilotMsgPos.X /= m_PilotMsgPos.Z;
                    m_PilotMsgPos.Y /= m_PilotMsgPos.Z;
                    // Beyond 120 units Z becomes a depth fade of 1 − Z/15000, clamped to at least
                    // 0.5. Example: Z = 3000 gives 0.8, while Z = 12000 gives 0.2, which is raised
                    // to 0.5. At 120 or less, Z keeps the raw depth.
                    if (m_PilotMsgPos.Z > 120.0f)
                    {
                        m_PilotMsgPos.Z = 1.0f - m_PilotMsgPos.Z / 15000.0f;
                        m_PilotMsgPos.Z = m_PilotMsgPos.Z < 0.5f ? 0.5f : m_PilotMsgPos.Z;
                    }
                }
                else
                {
                    m_PilotMsgPos = Vector3.Zero;
                }
            }

            // Cleared first so Draw skips the pilot whenever he is beyond 9000 units.
            m_Pilot.render = false;

            //pilot
            Vector3 vecPilot = m_Pilot.BadGuy.BadGuyPos - pos;
            float disSqrToUPilot = vecPilot.LengthSquared();
            const float PILOT_RENDER_DIS = 9000.0f;

            // The pilot's fight runs only while the player is within 9000 units, so out of range
            // he neither targets nor updates.
            if (disSqrToUPilot < PILOT_RENDER_DIS * PILOT_RENDER_DIS)
            {
                m_Pilot.render = true;

                m_Pilot.BadGuy.SetTargetPos(pos, false);

                //find closest target
                int closestIndex = -1;
                int closestGroupIndex = -1;
                // 100,000,000 is 10,000 squared, so a farmer more than 10,000 units away is never
                // chosen as a target.
                float closestDis = 100000000.0f;

                // Scans the living members of groups 0 and 1 for the one nearest the pilot;
                // m_TargetPtr follows the best candidate found so far.
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                    {
                        if (m_FarmerGroups[i].BadGuy[j].Health > 0)
                        {
                            //distanceToTarget
                            Vector3 vec = m_Pilot.BadGuy.BadGuyPos - m_FarmerGroups[i].BadGuy[j].BadGuyPos;
                            float disSqrToU = vec.LengthSquared();
                            if (disSqrToU < closestDis)
                            {
                                closestDis = disSqrToU;
                                closestIndex = j;
                                closestGroupIndex = i;
                                m_Pilot.BadGuy.m_TargetPtr = m_FarmerGroups[i].BadGuy[j];
                            }
                        }
                    }
                }

                m_Pilot.BadGuy.HaveSightTimer -= gameTime * 0.001f;
                m_Pilot.BadGuy.CombatTimer    -= gameTime * 0.001f;
                m_Pilot.BadGuy.ReloadTimer    -= gameTime * 0.001f;
                m_Pilot.BadGuy.m_TargetYouTimer -= gameTime * 0.001f;
                // With a living target the pilot is put in combat aimed at it; otherwise he
                // returns to patrol.
                if (closestIndex > -1)
                {
                    m_Pilot.BadGuy.m_State = badguy.STATE_COMBAT;
                    m_Pilot.BadGuy.Combat = true;
                    m_Pilot.BadGuy.SetTargetBadGuy(m_FarmerGroups[closestGroupIndex].BadGuy[closestIndex].BadGuyPos);
                }
                else
                {
                    m_Pilot.BadGuy.m_State = badguy.STATE_PATROL;
                    m_Pilot.BadGuy.Combat = false;
                    m_Pilot.BadGuy.m_TargetYou = false;
                    // With no living attacker left, health is refilled to 100 every frame, so
                    // damage does not carry over between waves.
                    m_Pilot.BadGuy.m_Health = 100;
                    if (!badguy.m_PilotSaved)
                    {
                        m_Pilot.BadGuy.PlayAnimation(0, true);
                    }
                }

                bool farmerCanHit = false;
                m_Pilot.BadGuy.Update(gameTime, ref farmerCanHit, rqIndex);
            }

            // Each group is simulated only while the player is inside its renderDis; outside it
            // the group drops its combat flag and its members are not updated.
            for (int i = 0; i < NUM_FARMER_GROUPS; i++)
            {
                m_FarmerGroups[i].render = false;

                Vector3 vec = pos - m_FarmerGroups[i].groupPos;
                float disSqr = vec.LengthSquared();          

                // Example: group 4 has renderDis 5000, so it activates once the eye is within 5000
                // units of (4252, 0, 21930).
                if (disSqr < m_FarmerGroups[i].renderDis * m_FarmerGroups[i].renderDis)
                {
                    bool forceCombat = false;
                    m_FarmerGroups[i].render = true;

                    //calc dis sqrs, 
                    int numAlive = 0;
                    for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                    {
                        vec = pos - m_FarmerGroups[i].BadGuy[j].BadGuyPos;
                        float disSqrToU = vec.LengthSquared();

                        m_FarmerGroups[i].BadGuy[j].DistanceSqrToU = disSqrToU;
                        // Fills the scratch list with each member's index and squared distance,
                        // and stores the distance on the badguy for Intersect's damage falloff.
                        m_bgUpdateList[j].index = j;
                        m_bgUpdateList[j].disSqr = disSqrToU;

                        // One member in combat, or one dead member, is enough to push the whole
                        // group into searching below.
                        if (m_FarmerGroups[i].BadGuy[j].State == badguy.STATE_COMBAT ||
                            m_FarmerGroups[i].BadGuy[j].Health <= 0)
                        {
                            forceCombat = true;
                        }
                        if (m_FarmerGroups[i].BadGuy[j].Health > 0)
                        {
                            numAlive++;
                        }
                    }
                    //sort by dis
                    for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                    {
                        // An exchange sort by ascending distance; with at most four members it
                        // needs no more than six comparisons.
                        for (int j2 = j + 1; j2 < m_FarmerGroups[i].numBadGuy; j2++)
                        {
                            if (m_bgUpdateList[j2].disSqr < m_bgUpdateList[j].disSqr)
                            {
                                BadGuyUpdateStruct tmp = m_bgUpdateList[j];
                                m_bgUpdateList[j] = m_bgUpdateList[j2]; //swapperino
                                m_bgUpdateList[j2] = tmp;
                            }
                        }
                    }

                    //draw and udpate in order
                    for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                    {
                        // The nearest-first order is used only while the group's combat flag is
                        // set; otherwise members run in array order.
                        badguy bg;
                        bool farmerCanHit = false;
                        if (m_FarmerGroups[i].combat)
                        {
                            bg = m_FarmerGroups[i].BadGuy[m_bgUpdateList[j].index];
                        }
                        else
                        {
                            bg = m_FarmerGroups[i].BadGuy[j];
                        }

                        // While the pilot lives, every member of groups 0 and 1 is hostile and
                        // forces the group into combat; after his death they become friendly like
                        // the rest.
                        if (i < 2 && m_Pilot.BadGuy.Health > 0) //pilot group
                        {
                            forceCombat = true;
                            bg.SetTargetPos(pos, true); //hostile
                        }
                        else
                        {
                            bg.SetTargetPos(pos, false); //friendly
                        }


                        // Dead members skip all steering but still reach their own Update at the
                        // end of the loop.
                        if (bg.Health > 0)
                        {
                            m_InRender = true;
                            const float BAD_GUY_COMBAT_DIS = 5000.0f;

                            // Separation: each groupmate closer than 128 units pushes this member
                            // away, weighted by 128²/d². Example: a mate 64 units off has d² =
                            // 4096, giving a weight of 4, so the push is 256 units long.
                            bg.HeadingOffset = Vector3.Zero;                      

                            for (int k = 0; k < m_FarmerGroups[i].numBadGuy; k++)
                            {
                                if(!bg.Equals(m_FarmerGroups[i].BadGuy[k]))
                                {
                                    Vector3 tmp = bg.BadGuyPos - m_FarmerGroups[i].BadGuy[k].BadGuyPos;
                                    float bgtmpDisSqr = tmp.LengthSquared();
                                    if (bgtmpDisSqr < 128.0f*128.0f)
                                    {
                                        bg.HeadingOffset += (tmp * (1.0f / ((bgtmpDisSqr) / (128.0f * 128.0f))));
                                    }
                                }
                            }

                            // All per-member timers count down in seconds, but only while the
                            // member is alive.
                            bg.DestinationTimer -= gameTime * 0.001f;
                            bg.HaveSightTimer   -= gameTime * 0.001f;
                            bg.CombatTimer      -= gameTime * 0.001f;
                            bg.RoutePauseTimer  -= gameTime * 0.001f;
                            bg.PatrolTimer      -= gameTime * 0.001f;
                            bg.SearchTimer      -= gameTime * 0.001f;
                            bg.ReloadTimer      -= gameTime * 0.001f;             
                            bg.TargetYouTimer    -= gameTime * 0.001f;

                            Vector3 bgHead, bgHeadNorm, groupPDis;

                            // The normalized direction to the target is reused for both patrol
                            // steering and the combat approach.
                            bgHead = bg.GetTargetPos() - bg.BadGuyPos;
                            bgHeadNorm = bgHead;
                            bgHeadNorm.Normalize();
                            // The member's offset from the group centre, tested against combatDis
                            // in the combat branch.
                            groupPDis = bg.BadGuyPos - m_FarmerGroups[i].groupPos;

                            //ticker update
                            if (bg.State == badguy.STATE_PATROL ||
                                bg.State == badguy.STATE_SEARCHING)
                            {
                                // A patrolling member switches to searching once the group is
                                // forced into combat.
                                if (forceCombat)
                                {
                                    bg.State = badguy.STATE_SEARCHING;
                                }

                                // New orders are issued only when the member has reached its
                                // destination and its destination timer has run out.
                                if (bg.RouteState == badguy.RS_AT_DEST)
                                {
                                    if (bg.DestinationTimer < 0.0f)
                                    {
                                        m_tmpVec.Y = 0.0f;
                                        m_tmpVec.X = (float)m_Rand.NextDouble();
                                        m_tmpVec.Z = (float)m_Rand.NextDouble();
                                        // Vector3 times Vector3 is component-wise, so the random
                                        // 0-to-1 X and Z are scaled by the target direction's
                                        // components.
                                        m_tmpVec *= bgHeadNorm;
                                        // Compares the candidate direction with the current
                                        // heading; the result above 0.5 decides whether a pure
                                        // turn is taken.
                                        float curAngleSim = Vector3.Dot(m_tmpVec, bg.Heading);

                                        // Groups with fewer than three living members, and
                                        // searching members, move toward a random point within the
                                        // group's combat radius.
                                        if (numAlive < 3 || bg.State == badguy.STATE_SEARCHING)
                                        {
                                           //approach U
                                            float dis = m_FarmerGroups[i].combatDis * ((float)m_Rand.NextDouble() * 0.75f + 0.1f);
                                            // The point's distance from the centre is combatDis ×
                                            // [0.1, 0.85). Example: combatDis 4000 and a random
                                            // 0.5 give 4000 × 0.475 = 1900.
                                            Vector3 dest = Vector3.Zero;
                                            dest.X = m_tmpVec.X * dis;
                                            dest.Z = m_tmpVec.Z * dis;
                                            dest = m_FarmerGroups[i].groupPos + dest;
                                            bg.BadGuyDes = dest;
                                        }
                                        else if (bg.DestinationTimer < 0.0f && curAngleSim > 0.5f )
                                        {
                                            // Otherwise the member only turns to the new direction
                                            // and holds it for 2 to 6 s.
                                            bg.DestinationTimer = (float)m_Rand.NextDouble() * 4.0f + 2.0f;
                                            m_tmpVec.Normalize();
                                            bg.Heading = m_tmpVec;
                                        }
                                    }
                                }
                            }
                            else if (bg.State == badguy.STATE_COMBAT)
                            {
                                // Any combat-state member marks the frame as in combat.
                                m_InCombat = true;
                                // Starting from +X, the sum of offsets away from each groupmate is
                                // normalized into a flank direction. The initial +X keeps the sum
                                // nonzero when the member is alone.
                                Vector3 rightAngle = Vector3.UnitX;
                                for (int k = 0; k < m_FarmerGroups[i].numBadGuy; k++)
                                {
                                    if (!bg.Equals(m_FarmerGroups[i].BadGuy[k]))
                                    {
                                        rightAngle += bg.BadGuyPos - m_FarmerGroups[i].BadGuy[k].BadGuyPos;
                                    }
                                }
                                rightAngle.Normalize();
                                bg.RightAngleToU = rightAngle;

                                // Movement in combat is steered only while the member has sight.
                                if (bg.HaveSight)
                                {
                                    // Note that disSqr is the player's squared distance from the
                                    // group centre, not from this member.
                                    float radSqr = m_FarmerGroups[i].combatDis * m_FarmerGroups[i].combatDis;
                                    if(groupPDis.LengthSquared() < radSqr || 
                                        disSqr < radSqr)
                                    {
                                        // Inside the radius, the member takes a spot 128 units to
                                        // the flank of its target.
                                        Vector3 p = bg.GetTargetPos() + rightAngle * 128.0f;
                                        // The destination is replaced only when it would move more
                                        // than 128 units, so small target motions do not reset the
                                        // path every frame.
                                        if ((bg.BadGuyDes - p).LengthSquared() > 128.0f * 128.0f)
                                        {
                                            bg.BadGuyDes = p;
                                        }
                                    }
                                    else
                                    {
                                        //approach U
                                        Vector3 p = bg.BadGuyPos + bgHeadNorm;
                                        // Outside the radius, the destination is one unit ahead
                                        // toward the target, with the same 128-unit rule.
                                        if ((bg.BadGuyDes - p).LengthSquared() > 128.0f * 128.0f)
                                        {
                                            bg.BadGuyDes = p;
                                        }
                                    }
                                }
                            }
                        }
                        // Every member of an in-range group runs its own Update, alive or not, and
                        // in the order chosen above.
                        bg.Update(gameTime, ref farmerCanHit, rqIndex);
                    }
                }
                else
                {
                    // This is the only place in Update that clears a group's combat flag;
                    // IntersectRPG is what sets it.
                    m_FarmerGroups[i].combat = false;
                }
            }        
        }

        /// <summary>
        /// Draw order is pilot, RPG gunners, M60 gunners, snipers, then every farmer member. The
        /// pilot and RPGs are gated on their render flags; the remaining loops call Draw on every
        /// slot.
        /// </summary>
        public void Draw(int renderPass, int rqIndex)
        {
            if (m_Pilot.render)
            {
                m_Pilot.BadGuy.Draw(renderPass, rqIndex);
            }

            for (int i = 0; i < NUM_RPGS; i++)
            {
                if (m_RPGs[i].render)
                    m_RPGs[i].BadGuy.Draw(renderPass, rqIndex);
            }

            for (int i = 0; i < NUM_M60S; i++)
            {
                m_M60s[i].BadGuy.Draw(renderPass, rqIndex);
            }

            for (int i = 0; i < NUM_SNIPER; i++)
            {
                m_Snipers[i].BadGuy.Draw(renderPass, rqIndex);
            }

            for (int i = 0; i < NUM_FARMER_GROUPS; i++)
            {
                for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                {
                    m_FarmerGroups[i].BadGuy[j].Draw(renderPass, rqIndex);
                    
                }
            }
        }

        /// <summary>
        /// Resolves one bullet along pos + t·dir and damages at most one enemy. It returns true on
        /// a hit. lineParam is not read. The ray is tested against farmers first, then M60s,
        /// snipers and RPGs, where only a target nearer the origin than the current pick replaces
        /// it.
        /// </summary>
        public bool Intersect(ref Vector3 pos, ref Vector3 dir, float lineParam)
        {
            // The view matrix and game time are read under the update mutex because they belong to
            // the shared data queue.
            Game1.m_UpdateMutex.WaitOne();
            Matrix lastViewMat = Game1.m_DataQueue[Game1.m_DataQueueUpdate].view;
            float gameTime = Game1.m_GameTime;
            Game1.m_UpdateMutex.ReleaseMutex();

            bool ret = false;

            // The chosen victim and its squared distance from the ray origin, carried across all
            // four enemy kinds.
            badguy intersectBG = null;
            float intersectDisSqr = float.MaxValue;

            // Only rendered groups are tested, so a group outside its render distance cannot be
            // shot.
            for (int i = 0; i < NUM_FARMER_GROUPS; i++)
            {
                if (m_FarmerGroups[i].render)
                {
                    // Within one group, the member nearest the ray origin wins.
                    int intersectIndex = -1;
                    float disSqrIndex = 100000000.0f;

                    for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                    {
                        if (m_FarmerGroups[i].BadGuy[j].Health > 0)
                        {
                            Vector3 vecBg = m_FarmerGroups[i].BadGuy[j].BadGuyPos - pos;
                            // The aim point is raised 90 units to the body's middle.
                            vecBg.Y += 90.0f; //bg height / 2

                            // |b|² − (b·d)²/|d|² is the squared perpendicular distance from the
                            // raised point to the ray's line; a member must pass within 200 units
                            // before the exact intersect runs.
                            float dDOTd = Vector3.Dot(dir, dir);
                            float bDOTb = Vector3.Dot(vecBg, vecBg);
                            float bDOTd = Vector3.Dot(vecBg, dir);

                            if (bDOTb - ((bDOTd * bDOTd) / dDOTd) < 200.0f * 200.0f)
                            {
                                // The badguy's own Intersect decides the actual hit, and in
                                // Intersect it may also set m_HeadShot, which is read below.
                                if (m_FarmerGroups[i].BadGuy[j].Intersect(ref pos, ref dir))
                                {
                                    Vector3 vec3D = pos - m_FarmerGroups[i].BadGuy[j].BadGuyPos;
                                    float disSqr = vec3D.LengthSquared();

                                    if (disSqr < disSqrIndex)
                                    {
                                        intersectIndex = j;
                                        disSqrIndex = disSqr;
                                    }
                                }
                            }
                        }
                    }

                    // Groups are tested in index order, and the first group with a hit stops the
                    // search, so a later group is never compared even if its member is nearer.
                    if (intersectIndex >= 0)
                    {
                        intersectBG = m_FarmerGroups[i].BadGuy[intersectIndex];
                        intersectDisSqr = disSqrIndex;
                        ret = true;
                        break;
                    }
                }
            }

            // The M60, sniper and RPG loops each break only out of their own loop. A later loop
            // takes the hit only from an enemy nearer the ray origin than the one already chosen,
            // so a farmer in front of a gunner takes the damage, not the gunner.
            for (int i = 0; i < NUM_M60S; i++)
            {
                if (m_M60s[i].render)
                {
                    // MG-nest gunners are skipped, so gunners 8 and 9 cannot be shot here.
                    if (m_M60s[i].BadGuy.Health > 0 &&
                        !m_M60s[i].BadGuy.IsMGNest() &&
                        (pos - m_M60s[i].BadGuy.BadGuyPos).LengthSquared() < intersectDisSqr &&
                        m_M60s[i].BadGuy.Intersect(ref pos, ref dir))
                    {
                        intersectBG = m_M60s[i].BadGuy;
                        intersectDisSqr = (pos - m_M60s[i].BadGuy.BadGuyPos).LengthSquared();
                        ret = true;
                        break;
                    }
                }
            }

            for (int i = 0; i < NUM_SNIPER; i++)
            {
                if (m_Snipers[i].render)
                {
                    if (m_Snipers[i].BadGuy.Health > 0 &&
                        (pos - m_Snipers[i].BadGuy.BadGuyPos).LengthSquared() < intersectDisSqr &&
                        m_Snipers[i].BadGuy.Intersect(ref pos, ref dir))
                    {
                        intersectBG = m_Snipers[i].BadGuy;
                        intersectDisSqr = (pos - m_Snipers[i].BadGuy.BadGuyPos).LengthSquared();
                        ret = true;
                        break;
                    }
                }
            }

            for (int i = 0; i < NUM_RPGS; i++)
            {
                if (m_RPGs[i].render)
                {
                    if (m_RPGs[i].BadGuy.Health > 0 &&
                        (pos - m_RPGs[i].BadGuy.BadGuyPos).LengthSquared() < intersectDisSqr &&
                        m_RPGs[i].BadGuy.Intersect(ref pos, ref dir))
                    {
                        intersectBG = m_RPGs[i].BadGuy;
                        intersectDisSqr = (pos - m_RPGs[i].BadGuy.BadGuyPos).LengthSquared();
                        ret = true;
                        break;
                    }
                }
            }
            if (ret)
            {
                if (intersectBG != null)
                {
                    // Any hit, lethal or not, gives the victim a 6-second TargetYouTimer.
                    intersectBG.TargetYouTimer = 6.0f;

                    //calc damage
                    float dis = intersectBG.DistanceSqrToU;
                    // Damage depends on head or body and the squared distance stored as
                    // DistanceSqrToU. Headshots take 100 when the player is sighted, or else 80
                    // within 1000 units, 60 within 2000, and 50 beyond. Body shots take 40 within
                    // 1000, 30 within 3000, and 25 beyond.
                    if (intersectBG.m_HeadShot)
                    {
                        if (input.input.GetSighted())
                        {
                            intersectBG.m_Health -= 100;
                        }
                        else if (dis < BG_TO_CLOSE_2U)
                        {
                            intersectBG.m_Health -= 80;
                        }
                        else if (dis < 2000 * 2000)
                        {
                            intersectBG.m_Health -= 60;
                        }
                        else
                        {
                            intersectBG.m_Health -= 50;
                        }
                    }
                    else
                    {
                        if (dis < BG_TO_CLOSE_2U)
                        {
                            intersectBG.m_Health -= 40;
                        }
                        else if (dis < 3000 * 3000)
                        {
                            intersectBG.m_Health -= 30;
                        }
                        else
                        {
                            intersectBG.m_Health -= 25;
                        }
                    }
                    // RPG-class targets lose 40 more per hit. Example: a body shot at 2500 units
                    // costs an RPG gunner 30 + 40 = 70.
                    if (intersectBG.Class == badguy.CLASS_RPG)
                    {
                        intersectBG.m_Health -= 40; //took more bullets
                    }
                    // A lethal hit kills; otherwise the victim is put straight into combat with
                    // sight, so any shot that doesn't kill provokes it.
                    if (intersectBG.m_Health <= 0)
                    {
                        intersectBG.Kill();
                    }
                    else
                    {
                        intersectBG.State = badguy.STATE_COMBAT;
                        intersectBG.HaveSight = true;
                    }
                }
                

                return true;
            }

            return false;
        }

        /// <summary>
        /// Grenade blast at pos: every living, rendered enemy within 700 units (100 + 600) is
        /// killed outright, with the grenade flag and dir stored on it for its death. There is no
        /// early exit, so one blast can kill across every group and gunner kind, except MG-nest
        /// gunners.
        /// </summary>
        public void IntersectGrenade(ref Vector3 pos, Vector3 dir)
        {
            // The values read under the mutex are not used further in this method.
            Game1.m_UpdateMutex.WaitOne();
            Matrix lastViewMat = Game1.m_DataQueue[Game1.m_DataQueueUpdate].view;

            float gameTime = Game1.m_GameTime;
            
            Game1.m_UpdateMutex.ReleaseMutex();

            Vector3 vecBg = Vector3.Zero;

            // Only rendered groups are tested, so a blast cannot reach members of a group the
            // player is out of range of.
            for (int i = 0; i < NUM_FARMER_GROUPS; i++)
            {
                if (m_FarmerGroups[i].render)
                {
                    for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                    {
                        if (m_FarmerGroups[i].BadGuy[j].Health > 0)
                        {
                            vecBg = m_FarmerGroups[i].BadGuy[j].BadGuyPos - pos;

                            // The squared radius is 490,000, compared directly with the squared
                            // distance from the blast.
                            if (vecBg.LengthSquared() < ((100.0f + 600.0f) * (100.0f + 600.0f)))
                            {
                                m_FarmerGroups[i].BadGuy[j].m_GrenadeHit = true;
                                m_FarmerGroups[i].BadGuy[j].m_GrenadeDir = dir;
                                m_FarmerGroups[i].BadGuy[j].m_Health = 0;
                                m_FarmerGroups[i].BadGuy[j].Kill();
                            }
                        }
                    }
                }
            }

            // MG-nest gunners are excluded from blasts, as they are from bullets.
            for (int i = 0; i < NUM_M60S; i++)
            {
                if (m_M60s[i].render)
                {
                    if (m_M60s[i].BadGuy.Health > 0 &&
                        !m_M60s[i].BadGuy.IsMGNest())
                    {
                        vecBg = m_M60s[i].BadGuy.BadGuyPos - pos;

                        if (vecBg.LengthSquared() < ((100.0f + 600.0f) * (100.0f + 600.0f)))
                        {
                            m_M60s[i].BadGuy.m_GrenadeHit = true;
                            m_M60s[i].BadGuy.m_GrenadeDir = dir;
                            m_M60s[i].BadGuy.m_Health = 0;
                            m_M60s[i].BadGuy.Kill();
                        }
                    }
                }
            }

            for (int i = 0; i < NUM_SNIPER; i++)
            {
                if (m_Snipers[i].render)
                {
                    if (m_Snipers[i].BadGuy.Health > 0)
                    {
                        vecBg = m_Snipers[i].BadGuy.BadGuyPos - pos;

                        if (vecBg.LengthSquared() < ((100.0f + 600.0f) * (100.0f + 600.0f)))
                        {
                            m_Snipers[i].BadGuy.m_GrenadeHit = true;
                            m_Snipers[i].BadGuy.m_GrenadeDir = dir;
                            m_Snipers[i].BadGuy.m_Health = 0;
                            m_Snipers[i].BadGuy.Kill();
                        }
                    }
                }
            }

            for (int i = 0; i < NUM_RPGS; i++)
            {
                if (m_RPGs[i].render)
                {
                    if (m_RPGs[i].BadGuy.Health > 0)
                    {
                        vecBg = m_RPGs[i].BadGuy.BadGuyPos - pos;

                        if (vecBg.LengthSquared() < ((100.0f + 600.0f) * (100.0f + 600.0f)))
                        {
                            m_RPGs[i].BadGuy.m_GrenadeHit = true;
                            m_RPGs[i].BadGuy.m_GrenadeDir = dir;
                            m_RPGs[i].BadGuy.m_Health = 0;
                            m_RPGs[i].BadGuy.Kill();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a rocket hit: the first victim found is killed and the method returns true at
        /// once, so at most one enemy dies per call. The search order is farmer groups by index,
        /// then non-nest M60s, snipers and RPGs, with no distance comparison across kinds.
        /// </summary>
        public bool IntersectRPG(ref Vector3 pos, ref Vector3 dir, float lineParamSqr)
        {
            Game1.m_UpdateMutex.WaitOne();
            Matrix lastViewMat = Game1.m_DataQueue[Game1.m_DataQueueUpdate].view;

            float gameTime = Game1.m_GameTime;
    
            Game1.m_UpdateMutex.ReleaseMutex();

            // Only farmers are held to the range test below; gunners are killed whenever their own
            // Intersect reports a hit.
            for (int i = 0; i < NUM_FARMER_GROUPS; i++)
            {
                if (m_FarmerGroups[i].render)
                {
                    // The nearest member of each rendered group to the ray origin is the
                    // candidate.
                    int intersectIndex = -1;
                    float disSqrIndex = 100000000.0f;

                    for (int j = 0; j < m_FarmerGroups[i].numBadGuy; j++)
                    {
                        if (m_FarmerGroups[i].BadGuy[j].Health > 0 &&
                            m_FarmerGroups[i].BadGuy[j].Intersect(ref pos, ref dir))
                        {
                            Vector3 vec3D = pos - m_FarmerGroups[i].BadGuy[j].BadGuyPos;
                            float disSqr = vec3D.LengthSquared();

                            if (disSqr < disSqrIndex)
                            {
                                intersectIndex = j;
                                disSqrIndex = disSqr;
                            }
                        }
                    }

                    // The candidate must lie within twice the root of lineParamSqr. Example:
                    // lineParamSqr 250,000 (500²) allows 1,000,000, a distance of 1000 units.
                    if (intersectIndex >= 0 && disSqrIndex < (lineParamSqr * 4.0f))
                    {
                        m_FarmerGroups[i].BadGuy[intersectIndex].m_Health -= 100;
                        m_FarmerGroups[i].BadGuy[intersectIndex].Kill();
                        // This is the only place in this class that sets a group's combat flag,
                        // which makes Update process that group nearest member first.
                        m_FarmerGroups[i].combat = true;
                        return true;
                    }
                }
            }

            // Same kill-and-return rule for M60 gunners, again skipping MG nests.
            for (int i = 0; i < NUM_M60S; i++)
            {
                if (m_M60s[i].render)
                {
                    if (m_M60s[i].BadGuy.Health > 0 &&
                        !m_M60s[i].BadGuy.IsMGNest() &&
                        m_M60s[i].BadGuy.Intersect(ref pos, ref dir))
                    {
                        m_M60s[i].BadGuy.m_Health -= 100;
                        m_M60s[i].BadGuy.Kill();
                        return true;
                    }
                }
            }

            for (int i = 0; i < NUM_SNIPER; i++)
            {
                if (m_Snipers[i].render)
                {
                    if (m_Snipers[i].BadGuy.Health > 0 &&
                        m_Snipers[i].BadGuy.Intersect(ref pos, ref dir))
                    {
                        m_Snipers[i].BadGuy.m_Health -= 100;
                        m_Snipers[i].BadGuy.Kill();
                        return true;
                    }
                }
            }

            for (int i = 0; i < NUM_RPGS; i++)
            {
                if (m_RPGs[i].render)
                {
                    if (m_RPGs[i].BadGuy.Health > 0 &&
                        m_RPGs[i].BadGuy.Intersect(ref pos, ref dir))
                    {
                        m_RPGs[i].BadGuy.m_Health -= 100;
                        m_RPGs[i].BadGuy.Kill();
                        return true;
                    }
                }
            }

            // Reached only when no living, rendered enemy intersected the ray.
            return false;
        }


    }
}
