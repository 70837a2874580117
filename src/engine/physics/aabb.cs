/*
 * Keeps an axis-aligned box as minimum and maximum corners, plus a center, half-size extents and a
 * translation offset that every intersection test adds on top of the stored corners. The Set
 * overloads fit the box around a point array, optionally scaling it, and recompute center and
 * extents; ResetMinMaxY overwrites only the vertical range. Each of these clears the offset, so
 * SetOffset must be called after them. Intersection tests cover another box, a plane and a ray,
 * and Draw renders a debug model stretched over the box, which needs Initialize to have run first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvoTo.engine.input;

using System.Security;
using System.Security.Permissions;

namespace fenvoTo.engine.physics
{
    //Axis Aligned Bounding Box Class
    public class aabb
    {
        //Initialization Complete
        public bool m_Init = false;


        //Minima
        public Vector3 m_Minima;

        //Maxima
        public Vector3 m_Maxima;

        //Center
        public Vector3 m_Center;

        //Extents
        public Vector3 m_Extents;

        //Offset
        public Vector3 m_Offset;

        //Render
        public bool m_Render = false;

        //Debug Model
        private Model m_DebugModel;
        /// <summary>
        /// One absolute transform per bone of the debug model, indexed by bone index and filled
        /// once in Initialize.
        /// </summary>
        private Matrix[] m_DebugTransforms;

        /// <summary>
        /// Loads the debug model and caches its bone transforms; Draw reads both, so it fails if
        /// this has not run. Only the scaled Set overload calls it lazily through m_Init.
        /// </summary>
        public void Initialize()
        {
            //Render
            m_Render = true;

            m_DebugModel = Program.GetGame().Content.Load<Model>("models\\Debug\\redbox");
            // The array must have one slot per bone before CopyAbsoluteBoneTransformsTo can fill
            // it.
            m_DebugTransforms = new Matrix[m_DebugModel.Bones.Count];
            m_DebugModel.CopyAbsoluteBoneTransformsTo(m_DebugTransforms);

            m_Init = true;
        }

        public void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Fits the box to the first numPoints positions; points[0] is always read, so at least one
        /// point is needed. Example: corners (0,0,0) and (4,2,6) give center (2,1,3) and extents
        /// (2,1,3).
        /// </summary>
        public void Set(VERT_TERRIAN[] points, int numPoints)
        {
            // Seeding both corners with the first point means the loop can start at index 1 and no
            // sentinel values are needed.
            m_Minima = points[0].Position;
            m_Maxima = points[0].Position;

            for (int i = 1; i < numPoints; i++)
            {
                if (m_Minima.X > points[i].Position.X)
                    m_Minima.X = points[i].Position.X;
                if (m_Minima.Y > points[i].Position.Y)
                    m_Minima.Y = points[i].Position.Y;
                if (m_Minima.Z > points[i].Position.Z)
                    m_Minima.Z = points[i].Position.Z;
                if (m_Maxima.X < points[i].Position.X)
                    m_Maxima.X = points[i].Position.X;
                if (m_Maxima.Y < points[i].Position.Y)
                    m_Maxima.Y = points[i].Position.Y;
                if (m_Maxima.Z < points[i].Position.Z)
                    m_Maxima.Z = points[i].Position.Z;
            }

            m_Center = (m_Maxima + m_Minima) * 0.5f;
            // Extents are half the size on each axis, measured from the center to the maximum
            // corner.
            m_Extents = m_Maxima - m_Center;
            m_Offset = Vector3.Zero;
        }

        /// <summary>
        /// Replaces only the vertical range, for example to stretch the box over a height band,
        /// then recomputes center and extents the same way Set does.
        /// </summary>
        public void ResetMinMaxY(float minY, float maxY)
        {
            m_Minima.Y = minY;
            m_Maxima.Y = maxY;

            m_Center = (m_Maxima + m_Minima) * 0.5f;
            m_Extents = m_Maxima - m_Center;
            m_Offset = Vector3.Zero;
        }

        /// <summary>
        /// Same fit as the two-argument Set, but initializes the debug model on first use and
        /// scales the result.
        /// </summary>
        public void Set(VERT_TERRIAN[] points, int numPoints, float scale)
        {
            if (!m_Init)
                Initialize();

            m_Minima = points[0].Position;
            m_Maxima = points[0].Position;

            for (int i = 1; i < numPoints; i++)
            {
                if (m_Minima.X > points[i].Position.X)
                    m_Minima.X = points[i].Position.X;
                if (m_Minima.Y > points[i].Position.Y)
                    m_Minima.Y = points[i].Position.Y;
                if (m_Minima.Z > points[i].Position.Z)
                    m_Minima.Z = points[i].Position.Z;
                if (m_Maxima.X < points[i].Position.X)
                    m_Maxima.X = points[i].Position.X;
                if (m_Maxima.Y < points[i].Position.Y)
                    m_Maxima.Y = points[i].Position.Y;
                if (m_Maxima.Z < points[i].Position.Z)
                    m_Maxima.Z = points[i].Position.Z;
            }

            // Both corners are multiplied after fitting, so the box scales about the world origin,
            // not its own center: (1,1,1)-(3,3,3) with scale 2 becomes (2,2,2)-(6,6,6), center
            // (4,4,4).
            m_Minima *= scale;
            m_Maxima *= scale;

            m_Center = (m_Maxima + m_Minima) * 0.5f;
            m_Extents = m_Maxima - m_Center;
            m_Offset = Vector3.Zero;
        }

        /// <summary>
        /// Vector3 version of the scaled fit; unlike the VERT_TERRIAN overload it does not call
        /// Initialize.
        /// </summary>
        public void Set(Vector3[] points, int numPoints, float scale)
        {
            m_Minima = points[0];
            m_Maxima = points[0];

            for (int i = 1; i < numPoints; i++)
            {
                if (m_Minima.X > points[i].X)
                    m_Minima.X = points[i].X;
                if (m_Minima.Y > points[i].Y)
                    m_Minima.Y = points[i].Y;
                if (m_Minima.Z > points[i].Z)
                    m_Minima.Z = points[i].Z;
                if (m_Maxima.X < points[i].X)
                    m_Maxima.X = points[i].X;
                if (m_Maxima.Y < points[i].Y)
                    m_Maxima.Y = points[i].Y;
                if (m_Maxima.Z < points[i].Z)
                    m_Maxima.Z = points[i].Z;
            }

            m_Minima *= scale;
            m_Maxima *= scale;

            m_Center = (m_Maxima + m_Minima) * 0.5f;
            m_Extents = m_Maxima - m_Center;
            m_Offset = Vector3.Zero;
        }

        /// <summary>
        /// The offset moves the box without touching the stored corners, center or extents; the
        /// intersection tests and Draw add it each time.
        /// </summary>
        public void SetOffset(Vector3 offset)
        {
            m_Offset = offset;
        }

        /// <summary>
        /// Separating-axis test on the three world axes: the boxes overlap unless one lies wholly
        /// past the other on some axis. Touching faces count as overlap because the comparisons are
        /// strict.
        /// </summary>
        public bool Intersect(aabb other)
        {
            Vector3 minimaA = m_Minima + m_Offset;
            Vector3 maximaA = m_Maxima + m_Offset;
            Vector3 minimaB = other.m_Minima + other.m_Offset;
            Vector3 maximaB = other.m_Maxima + other.m_Offset;

            if (minimaA.X > maximaB.X || minimaB.X > maximaA.X)
                return false;
            if (minimaA.Y > maximaB.Y || minimaB.Y > maximaA.Y)
                return false;
            if (minimaA.Z > maximaB.Z || minimaB.Z > maximaA.Z)
                return false;

            return true;
        }

        public bool Intersect(Plane p)
        {
            // r is the box's projected radius onto the plane normal, the largest distance any
            // corner can reach from the center along that normal.
            float r = m_Extents.X * Math.Abs(p.Normal.X) + m_Extents.Y * Math.Abs(p.Normal.Y) + m_Extents.Z * Math.Abs(p.Normal.Z);
            // s is the signed distance of the offset center from the plane, scaled by the normal's
            // length.
            float s = Vector3.Dot(p.Normal, m_Center + m_Offset) + p.D;

            if (Math.Abs(s) <= r)
                return true;

            // A box wholly on the positive side also passes, so the result is false only when the
            // box lies fully behind the plane. Example: extents (1,1,1), normal (0,1,0), D 0:
            // center y 3 gives s 3 and true, center y -3 gives s -3 and false.
            if (s > r)
                return true;

            return false;
        }

        /// <summary>
        /// Slab test of a ray from p0 along dir, clipping the entry and exit parameters axis by
        /// axis in the order X, Z, Y. m_Render ends true only on a hit, so it records the outcome
        /// of the last ray test.
        /// </summary>
        public bool Intersect(Vector3 p0, Vector3 dir)
        {
            m_Render = false;

            Vector3 minima = m_Minima + m_Offset;
            Vector3 maxima = m_Maxima + m_Offset;
            // Starting bounds; any entry or exit parameter beyond plus or minus one million is
            // clamped to them.
            float largestMin = -1000000.0f;
            float smallestMax = 1000000.0f;

            // A ray nearly parallel to this axis never crosses its slabs, so it hits only if the
            // origin already lies between them.
            if (Math.Abs(dir.X) < 0.000001f)
            {
                if (p0.X < minima.X || p0.X > maxima.X)
                    return false;
            }
            else
            {
                float min = (minima.X - p0.X) / dir.X;
                float max = (maxima.X - p0.X) / dir.X;

                // A negative direction reverses which face is reached first, so the two parameters
                // are swapped into entry and exit order.
                if (min > max)
                {
                    float swap = min;
                    min = max;
                    max = swap;
                }

                if (min > largestMin)
                    largestMin = min;
                if (max < smallestMax)
                    smallestMax = max;

                // The ray misses if the box is entirely behind the origin or if the entry into one
                // slab comes after the exit from another. Example: p0 at the origin, dir (1,0,0),
                // X range 2 to 4 gives entry 2 and exit 4, a hit.
                if (smallestMax < 0 || largestMin > smallestMax)
                    return false;
            }

            if (Math.Abs(dir.Z) < 0.000001f)
            {
                if (p0.Z < minima.Z || p0.Z > maxima.Z)
                    return false;
            }
            else
            {
                float min = (minima.Z - p0.Z) / dir.Z;
                float max = (maxima.Z - p0.Z) / dir.Z;

                if (min > max)
                {
                    float swap = min;
                    min = max;
                    max = swap;
                }

                if (min > largestMin)
                    largestMin = min;
                if (max < smallestMax)
                    smallestMax = max;

                if (smallestMax < 0 || largestMin > smallestMax)
                    return false;
            }

            if (Math.Abs(dir.Y) < 0.000001f)
            {
                if (p0.Y < minima.Y || p0.Y > maxima.Y)
                    return false;
            }
            else
            {
                float min = (minima.Y - p0.Y) / dir.Y;
                float max = (maxima.Y - p0.Y) / dir.Y;

                if (min > max)
                {
                    float swap = min;
                    min = max;
                    max = swap;
                }

                if (min > largestMin)
                    largestMin = min;
                if (max < smallestMax)
                    smallestMax = max;

                if (smallestMax < 0 || largestMin > smallestMax)
                    return false;
            }

            m_Render = true;
            return true;
        }

        public void Draw()
        {
            //Get The Game Information
            Game1.m_UpdateMutex.WaitOne();
            // The view and projection are copied while the mutex is held, so the queue slot can
            // change afterwards without affecting this draw.
            int renderStateIndex = Game1.m_DataQueueRender;
            Matrix view = Game1.m_DataQueue[renderStateIndex].view;
            Matrix projection = Game1.m_DataQueue[renderStateIndex].projection;
            Game1.m_UpdateMutex.ReleaseMutex();

            // Update the debugging box values based on the newest data
            Vector3 mapGridWorldCenter = (m_Center + m_Offset) * new Vector3(1.0f, 1.0f, 1.0f);
            // Doubling the extents gives the full box size on each axis, which the debug model is
            // scaled by before being moved to the offset center.
            Vector3 mapGridWorldExtents = m_Extents * new Vector3(2.0f, 2.0f, 2.0f);

            Matrix mapGridWorld = Matrix.CreateScale(mapGridWorldExtents);
            mapGridWorld.Translation = mapGridWorldCenter;

            // Blending and no culling make the box's inside faces visible; both settings are set
            // back at the end of Draw.
            Game1.GetDevice().RenderState.AlphaBlendEnable = true;
            Game1.GetDevice().RenderState.CullMode = CullMode.None;

            for (int i = 0; i < m_DebugModel.Meshes.Count; i++)
            {
                ModelMesh mesh = m_DebugModel.Meshes[i];

                //For Each Mesh Drawing
                foreach (Microsoft.Xna.Framework.Graphics.Effect effect in mesh.Effects)
                {
                    // The cast throws if a mesh uses any effect other than BasicEffect.
                    BasicEffect e = (BasicEffect)effect;
                    e.EnableDefaultLighting();
                    // The bone's own transform is applied first, then the box scale and
                    // translation.
                    e.World = m_DebugTransforms[mesh.ParentBone.Index] * mapGridWorld;
                    e.View = view;
                    e.Projection = projection;
                }

                mesh.Draw();
            }

            Game1.GetDevice().RenderState.AlphaBlendEnable = false;
            // Restores blending off and counter-clockwise culling, not whatever state was set
            // before Draw.
            Game1.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

    }
}
