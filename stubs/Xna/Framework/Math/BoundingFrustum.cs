// Stands in for XNA 3.1: Microsoft.Xna.Framework.BoundingFrustum.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The volume a view * projection matrix maps into clip space (-w..w in x and y, 0..w in z).
    /// Its six planes are unit length with normals pointing out of the volume.
    /// </summary>
    public class BoundingFrustum
    {
        private Matrix m_Matrix;
        private Plane m_Near;
        private Plane m_Far;
        private Plane m_Left;
        private Plane m_Right;
        private Plane m_Top;
        private Plane m_Bottom;

        public BoundingFrustum(Matrix value)
        {
            Matrix = value;
        }

        public Matrix Matrix
        {
            get { return m_Matrix; }
            set
            {
                m_Matrix = value;
                Matrix m = value;
                m_Near = MakePlane(-m.M13, -m.M23, -m.M33, -m.M43);
                m_Far = MakePlane(m.M13 - m.M14, m.M23 - m.M24, m.M33 - m.M34, m.M43 - m.M44);
                m_Left = MakePlane(-m.M14 - m.M11, -m.M24 - m.M21, -m.M34 - m.M31, -m.M44 - m.M41);
                m_Right = MakePlane(m.M11 - m.M14, m.M21 - m.M24, m.M31 - m.M34, m.M41 - m.M44);
                m_Bottom = MakePlane(-m.M14 - m.M12, -m.M24 - m.M22, -m.M34 - m.M32, -m.M44 - m.M42);
                m_Top = MakePlane(m.M12 - m.M14, m.M22 - m.M24, m.M32 - m.M34, m.M42 - m.M44);
            }
        }

        public Plane Near { get { return m_Near; } }
        public Plane Far { get { return m_Far; } }
        public Plane Left { get { return m_Left; } }
        public Plane Right { get { return m_Right; } }
        public Plane Top { get { return m_Top; } }
        public Plane Bottom { get { return m_Bottom; } }

        private static Plane MakePlane(float a, float b, float c, float d)
        {
            Plane plane = new Plane(a, b, c, d);
            float inv = 1.0f / plane.Normal.Length();
            plane.Normal *= inv;
            plane.D *= inv;
            return plane;
        }

        private Plane[] Planes()
        {
            return new Plane[] { m_Near, m_Far, m_Left, m_Right, m_Top, m_Bottom };
        }

        /// <summary>Near corners then far corners, each top-left, top-right, bottom-right, bottom-left.</summary>
        public Vector3[] GetCorners()
        {
            return new Vector3[]
            {
                Corner(m_Near, m_Left, m_Top),
                Corner(m_Near, m_Right, m_Top),
                Corner(m_Near, m_Right, m_Bottom),
                Corner(m_Near, m_Left, m_Bottom),
                Corner(m_Far, m_Left, m_Top),
                Corner(m_Far, m_Right, m_Top),
                Corner(m_Far, m_Right, m_Bottom),
                Corner(m_Far, m_Left, m_Bottom),
            };
        }

        // The point on all three planes.
        private static Vector3 Corner(Plane p1, Plane p2, Plane p3)
        {
            Vector3 c23 = Vector3.Cross(p2.Normal, p3.Normal);
            Vector3 c31 = Vector3.Cross(p3.Normal, p1.Normal);
            Vector3 c12 = Vector3.Cross(p1.Normal, p2.Normal);
            float denominator = Vector3.Dot(p1.Normal, c23);
            return (c23 * p1.D + c31 * p2.D + c12 * p3.D) * (-1.0f / denominator);
        }

        /// <summary>False only when the sphere lies wholly outside one of the planes.</summary>
        public bool Intersects(BoundingSphere sphere)
        {
            foreach (Plane plane in Planes())
            {
                if (plane.Intersects(sphere) == PlaneIntersectionType.Front)
                    return false;
            }
            return true;
        }

        /// <summary>False only when the box lies wholly outside one of the planes.</summary>
        public bool Intersects(BoundingBox box)
        {
            foreach (Plane plane in Planes())
            {
                if (plane.Intersects(box) == PlaneIntersectionType.Front)
                    return false;
            }
            return true;
        }

        /// <summary>Distance along the ray to the frustum (0 when the ray starts inside), or null.</summary>
        public float? Intersects(Ray ray)
        {
            float near = 0.0f;
            float far = float.MaxValue;
            foreach (Plane plane in Planes())
            {
                float start = Vector3.Dot(plane.Normal, ray.Position) + plane.D;
                float along = Vector3.Dot(plane.Normal, ray.Direction);
                if (Math.Abs(along) < 1E-06f)
                {
                    if (start > 0.0f)
                        return null;
                    continue;
                }
                float t = -start / along;
                if (along < 0.0f)
                    near = Math.Max(near, t);
                else
                    far = Math.Min(far, t);
                if (near > far)
                    return null;
            }
            return near;
        }
    }
}
