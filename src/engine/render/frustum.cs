/*
 * Builds six clipping planes from a view and projection matrix and culls spheres or boxes against
 * them. Set must run before either Test overload, because the planes start zeroed and are only
 * filled there. Set rebuilds all planes in place each time it is called, and the Test overloads
 * only read them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace fenvoTo.engine.render
{
    public class frustum
    {
        private BoundingFrustum m_Frustum;
        /// <summary>
        /// The Planes are value types, so Set writes their Normal and D fields directly into the
        /// array elements.
        /// </summary>
        private Plane[] m_Planes = new Plane[6];
        public static int FRUSTUM_IN = 1;
        public static int FRUSTUM_OUT = 2;

        public void Initialize()
        {
        }

        public void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Pulls each plane from sums or differences of columns of the combined matrix, since XNA
        /// multiplies row vectors by matrices. Each normal points toward the inside of the volume.
        /// </summary>
        public void Set(Matrix matView, Matrix matProj, Vector3 pos)
        {
            // View comes first, so the product maps world space to clip space in a single matrix.
            Matrix mProjViewMat = Matrix.Multiply(matView, matProj);

            // Column 4 plus column 1 bounds clip x at -w, which is the left side.
            m_Planes[0].Normal.X = mProjViewMat.M14 + mProjViewMat.M11;
            m_Planes[0].Normal.Y = mProjViewMat.M24 + mProjViewMat.M21;
            m_Planes[0].Normal.Z = mProjViewMat.M34 + mProjViewMat.M31;
            m_Planes[0].D        = mProjViewMat.M44 + mProjViewMat.M41;

            // Column 4 minus column 1 bounds clip x at +w, which is the right side.
            m_Planes[1].Normal.X = mProjViewMat.M14 - mProjViewMat.M11;
            m_Planes[1].Normal.Y = mProjViewMat.M24 - mProjViewMat.M21;
            m_Planes[1].Normal.Z = mProjViewMat.M34 - mProjViewMat.M31;
            m_Planes[1].D        = mProjViewMat.M44 - mProjViewMat.M41;

            // Column 4 minus column 2 bounds clip y at +w.
            m_Planes[2].Normal.X = mProjViewMat.M14 - mProjViewMat.M12;
            m_Planes[2].Normal.Y = mProjViewMat.M24 - mProjViewMat.M22;
            m_Planes[2].Normal.Z = mProjViewMat.M34 - mProjViewMat.M32;
            m_Planes[2].D        = mProjViewMat.M44 - mProjViewMat.M42;

            // Column 4 plus column 2 bounds clip y at -w.
            m_Planes[3].Normal.X = mProjViewMat.M14 + mProjViewMat.M12;
            m_Planes[3].Normal.Y = mProjViewMat.M24 + mProjViewMat.M22;
            m_Planes[3].Normal.Z = mProjViewMat.M34 + mProjViewMat.M32;
            m_Planes[3].D        = mProjViewMat.M44 + mProjViewMat.M42;

            // Column 3 on its own gives the z >= 0 near bound, which fits the 0..w depth range
            // used by XNA projections.
            m_Planes[4].Normal.X = mProjViewMat.M13;
            m_Planes[4].Normal.Y = mProjViewMat.M23;
            m_Planes[4].Normal.Z = mProjViewMat.M33;
            m_Planes[4].D        = mProjViewMat.M43;

            // Column 4 minus column 3 bounds clip z at w, which is the far side.
            m_Planes[5].Normal.X = mProjViewMat.M14 - mProjViewMat.M13;
            m_Planes[5].Normal.Y = mProjViewMat.M24 - mProjViewMat.M23;
            m_Planes[5].Normal.Z = mProjViewMat.M34 - mProjViewMat.M33;
            m_Planes[5].D        = mProjViewMat.M44 - mProjViewMat.M43;

            // After each normal is normalised, the extracted D is discarded and recomputed so that
            // every plane passes through pos. For example, a normal of (0,0,1) with pos at
            // (0,0,10) gives D = -10, so a point at z = 12 lies 2 units in front.
            for ( int i = 0; i < 6; i++ )
            {
                m_Planes[i].Normal.Normalize();
		        m_Planes[i].D = -Vector3.Dot( m_Planes[i].Normal, pos );
            }
	
        }

        /// <summary>
        /// Returns false when the sphere lies wholly behind the near plane, plane 0 or plane 1.
        /// Back means the signed centre distance is below -rad. Planes 2, 3 and 5 are never
        /// checked, so spheres that are only above, below or beyond the far side still pass.
        /// </summary>
        public bool Test( Vector3 point, float rad )
        {
	        BoundingSphere BoundingSphere;
	        BoundingSphere.Center = point;
	        BoundingSphere.Radius = rad;
            if (m_Planes[4].Intersects(BoundingSphere) == PlaneIntersectionType.Back)
		        return false;
	        if (m_Planes[0].Intersects(BoundingSphere) == PlaneIntersectionType.Back)
		        return false;
	        if (m_Planes[1].Intersects(BoundingSphere) == PlaneIntersectionType.Back)
		        return false;
	        return true;
        }


        /// <summary>
        /// Uses the same three planes and the same rule as the sphere overload, rejecting the box
        /// only when all of it lies behind one of them.
        /// </summary>
        public bool Test(BoundingBox bbox)
        {
            if ( m_Planes[4].Intersects ( bbox ) == PlaneIntersectionType.Back )
		        return false;
            if (m_Planes[0].Intersects ( bbox ) == PlaneIntersectionType.Back )
		        return false;
            if ( m_Planes[1].Intersects ( bbox ) == PlaneIntersectionType.Back )
		        return false;
	        return true;
        }
    }
}
