/*
 * Plain value types that hold game data: physics meshes with their vertex, index and triangle
 * arrays, grenade and RPG projectile state, placed level objects such as rocks, sheds, mines,
 * cabins, machine-gun nests and enemy groups, and terrain strip and render-queue entries. Because
 * these are structs, assigning one or reading one out of an array yields a copy, so changes must
 * be written back to the array element to persist. Their array and class-typed fields are
 * references, though, so such copies still share the same arrays and objects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvoTo.engine.render;


namespace fenvoTo.engine.render
{
    public struct PhysicsElement
    {
        public uint flags;
        public int numPrim;
        public int numVert;
        public int materialType;
        public string name;
        public BoundingSphere bSphere;
        /// <summary>
        /// Indices are 16-bit signed, so a single element can only address vertex positions up to
        /// 32767 through this buffer.
        /// </summary>
        public short[] indexBuff;
        public VertexFormat[] vertxBuff;
        public MeshTriangles[] meshTris;
    }

    public struct MeshTriangles
    {
        public Vector3 p0;
        public Vector3 p1;
        public Vector3 p2;
        public Vector3 n;
        public float offset;
    }

    public struct GrenadeHitStruct
    {
        public bool valid;
        public Matrix mat;
    }

    public struct RPGHitStruct
    {
        public bool valid;
        public Matrix mat;
    }

    public struct GrenadeStruct
    {
        public bool use;
        public Vector3 pos;
        public Vector3 vel;

        public float timer;
        public float delay;

        public bool mine;
        public bool badguy;
    }

    public struct RPGStruct
    {
        public bool use;
        public Vector3 pos;
        public Vector3 posLast;
        public Vector3 vel;

        public Vector3 offset;
        public float offsetTimer;

        public float timer;
        public float delay;
        public bool tracking;

        public bool groundHit;
        public bool baguys;

        /// <summary>
        /// Cue is a class, so a copied RPGStruct refers to the same playing sound as the original.
        /// </summary>
        public Microsoft.Xna.Framework.Audio.Cue rpgFly;
    }
}
namespace fenvoTo.engine.render
{
    public struct RockStruct
    {
        public Vector3 pos;
        public float yaw;
        public prop model;
        /// <summary>
        /// The array itself is shared between copies of a RockStruct, so changing one entry changes
        /// it for every copy.
        /// </summary>
        public bool[] render;
        public bool searched;
    }

    public struct RockGRidStruct
    {
        public int numRocks;
        public RockStruct[] rocks;
    }
}
namespace fenvoTo.engine.level
{
    public struct ShedStruct
    {
        public bool render;
        public Vector3 pos;
        public bool searched;
    }
}
namespace fenvoTo.engine.level
{
    public struct M60BadGuy
    {
        public badguy BadGuy;
        public bool render;
    }
}
namespace fenvoTo.engine.level
{
    public struct LandMineStruct
    {
        public bool render;

        public Vector3 pos;
        public Vector3 posTrans;

        public bool blown;
        public float timer;
    }
}
namespace fenvoTo.engine.level
{
    public struct CabinStruct
    {
        public bool render;

        public Vector3 cabnPos;
        public Vector3 ammoPos;
        public Vector3 weapPos;

        public float cabnRot;
        public float ammoRot;
        public float weapRot;

        public int modelIndex;
        public float timer;
        public bool blown;
    }
}
namespace fenvoTo.engine.level
{
    public struct FarmerGroup
    {
        public int numBadGuy;
        public badguy[] BadGuy;
        public bool render;
        public bool combat;
        public int groupType;
        public float renderDis;
        public float visiblDis;
        public float combatDis;
        public Vector3 groupPos;
    }
}
namespace fenvoTo.engine.level
{
    public struct BadGuyUpdateStruct
    {
        public int index;
        /// <summary>
        /// Comparing squared distances gives the same ordering as comparing true distances, without
        /// a square root.
        /// </summary>
        public float disSqr;
    }
}
namespace fenvoTo.engine.level
{
    public struct MGNestStruct
    {
        public bool render;

        public Vector3 pos;
        public int damage;
        public bool blown;
    }
}


/// <summary>
/// Three Vector3s or Vector2s of floats give eight floats, or 32 bytes, per vertex in sequential
/// layout.
/// </summary>
public struct VertexFormat
{
    public Vector3 pos;
    public Vector3 norm;
    public Vector2 uv;
}
public struct TerrianVerticeStripData
{
    public bool isSpecial;
    public int id;

    public int startX;
    public int endX;
    public int startZ;
    public int endZ;

    public int vertScale;

    public float startU;
    public float startV;
    public float texScale;
    public Vector3 offset;
}

public struct TerrianRenderQueue
{
    public bool render;
    public bool renderGrass;

    public int lodGrass;

    public int grid;

    public int buffer;
    public int lod;

    public float dis;

    public int x;
    public int y;

    public Vector3 eyePos;
    public Vector3 gridOffset;
}
/// <summary>
/// A default KGBUnLock has a null Unlocked array, which must be allocated before any entry is read
/// or set.
/// </summary>
public struct KGBUnLock
{
    public bool[] Unlocked;
}
