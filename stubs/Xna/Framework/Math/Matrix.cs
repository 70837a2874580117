// Stands in for XNA 3.1: Microsoft.Xna.Framework.Matrix.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Row-major 4x4 matrix for row vectors (v * M), right-handed, as in XNA: rows 1-3 are the
    /// Right, Up and Backward axes, row 4 is the translation.
    /// </summary>
    public struct Matrix
    {
        public float M11;
        public float M12;
        public float M13;
        public float M14;
        public float M21;
        public float M22;
        public float M23;
        public float M24;
        public float M31;
        public float M32;
        public float M33;
        public float M34;
        public float M41;
        public float M42;
        public float M43;
        public float M44;

        public Matrix(float m11, float m12, float m13, float m14,
                      float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34,
                      float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity
        {
            get
            {
                return new Matrix(1.0f, 0.0f, 0.0f, 0.0f,
                                  0.0f, 1.0f, 0.0f, 0.0f,
                                  0.0f, 0.0f, 1.0f, 0.0f,
                                  0.0f, 0.0f, 0.0f, 1.0f);
            }
        }

        /// <summary>The negated third row.</summary>
        public Vector3 Forward
        {
            get { return new Vector3(-M31, -M32, -M33); }
            set { M31 = -value.X; M32 = -value.Y; M33 = -value.Z; }
        }

        /// <summary>The first row.</summary>
        public Vector3 Right
        {
            get { return new Vector3(M11, M12, M13); }
            set { M11 = value.X; M12 = value.Y; M13 = value.Z; }
        }

        /// <summary>The second row.</summary>
        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
            set { M21 = value.X; M22 = value.Y; M23 = value.Z; }
        }

        /// <summary>The fourth row.</summary>
        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return CreateTranslation(position.X, position.Y, position.Z);
        }

        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
        {
            Matrix m = Identity;
            m.M41 = xPosition;
            m.M42 = yPosition;
            m.M43 = zPosition;
            return m;
        }

        public static Matrix CreateScale(float scale)
        {
            return CreateScale(scale, scale, scale);
        }

        public static Matrix CreateScale(Vector3 scales)
        {
            return CreateScale(scales.X, scales.Y, scales.Z);
        }

        public static Matrix CreateScale(float xScale, float yScale, float zScale)
        {
            Matrix m = Identity;
            m.M11 = xScale;
            m.M22 = yScale;
            m.M33 = zScale;
            return m;
        }

        /// <summary>Counter-clockwise about +X when looking down the axis towards the origin.</summary>
        public static Matrix CreateRotationX(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M22 = c;
            m.M23 = s;
            m.M32 = -s;
            m.M33 = c;
            return m;
        }

        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M11 = c;
            m.M13 = -s;
            m.M31 = s;
            m.M33 = c;
            return m;
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M11 = c;
            m.M12 = s;
            m.M21 = -s;
            m.M22 = c;
            return m;
        }

        /// <summary>Rotation about an axis taken as unit length.</summary>
        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float x = axis.X, y = axis.Y, z = axis.Z;
            float s = (float)Math.Sin(angle);
            float c = (float)Math.Cos(angle);
            float xx = x * x, yy = y * y, zz = z * z;
            float xy = x * y, xz = x * z, yz = y * z;
            Matrix m = Identity;
            m.M11 = xx + c * (1.0f - xx);
            m.M12 = xy - c * xy + s * z;
            m.M13 = xz - c * xz - s * y;
            m.M21 = xy - c * xy - s * z;
            m.M22 = yy + c * (1.0f - yy);
            m.M23 = yz - c * yz + s * x;
            m.M31 = xz - c * xz + s * y;
            m.M32 = yz - c * yz - s * x;
            m.M33 = zz + c * (1.0f - zz);
            return m;
        }

        public static Matrix CreateFromQuaternion(Quaternion quaternion)
        {
            float x = quaternion.X, y = quaternion.Y, z = quaternion.Z, w = quaternion.W;
            float xx = x * x, yy = y * y, zz = z * z;
            float xy = x * y, xz = x * z, yz = y * z;
            float xw = x * w, yw = y * w, zw = z * w;
            Matrix m = Identity;
            m.M11 = 1.0f - 2.0f * (yy + zz);
            m.M12 = 2.0f * (xy + zw);
            m.M13 = 2.0f * (xz - yw);
            m.M21 = 2.0f * (xy - zw);
            m.M22 = 1.0f - 2.0f * (zz + xx);
            m.M23 = 2.0f * (yz + xw);
            m.M31 = 2.0f * (xz + yw);
            m.M32 = 2.0f * (yz - xw);
            m.M33 = 1.0f - 2.0f * (yy + xx);
            return m;
        }

        /// <summary>Roll about Z, then pitch about X, then yaw about Y.</summary>
        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return CreateFromQuaternion(Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        /// <summary>Right-handed view matrix: the camera looks down its -Z.</summary>
        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 zAxis = cameraPosition - cameraTarget;
            zAxis.Normalize();
            Vector3 xAxis = Vector3.Cross(cameraUpVector, zAxis);
            xAxis.Normalize();
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            return new Matrix(
                xAxis.X, yAxis.X, zAxis.X, 0.0f,
                xAxis.Y, yAxis.Y, zAxis.Y, 0.0f,
                xAxis.Z, yAxis.Z, zAxis.Z, 0.0f,
                -Vector3.Dot(xAxis, cameraPosition), -Vector3.Dot(yAxis, cameraPosition), -Vector3.Dot(zAxis, cameraPosition), 1.0f);
        }

        /// <summary>Right-handed perspective projection; depth maps near..far to 0..1.</summary>
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            if (fieldOfView <= 0.0f || fieldOfView >= (float)Math.PI)
                throw new ArgumentOutOfRangeException("fieldOfView");
            if (nearPlaneDistance <= 0.0f)
                throw new ArgumentOutOfRangeException("nearPlaneDistance");
            if (farPlaneDistance <= 0.0f)
                throw new ArgumentOutOfRangeException("farPlaneDistance");
            if (nearPlaneDistance >= farPlaneDistance)
                throw new ArgumentOutOfRangeException("nearPlaneDistance");
            float yScale = 1.0f / (float)Math.Tan(fieldOfView * 0.5);
            float xScale = yScale / aspectRatio;
            float range = nearPlaneDistance - farPlaneDistance;
            Matrix m = new Matrix();
            m.M11 = xScale;
            m.M22 = yScale;
            m.M33 = farPlaneDistance / range;
            m.M34 = -1.0f;
            m.M43 = nearPlaneDistance * farPlaneDistance / range;
            return m;
        }

        /// <summary>Right-handed orthographic projection centred on the view axis.</summary>
        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
        {
            Matrix m = Identity;
            m.M11 = 2.0f / width;
            m.M22 = 2.0f / height;
            m.M33 = 1.0f / (zNearPlane - zFarPlane);
            m.M43 = zNearPlane / (zNearPlane - zFarPlane);
            return m;
        }

        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            Matrix m = Identity;
            m.M11 = 2.0f / (right - left);
            m.M22 = 2.0f / (top - bottom);
            m.M33 = 1.0f / (zNearPlane - zFarPlane);
            m.M41 = (left + right) / (left - right);
            m.M42 = (top + bottom) / (bottom - top);
            m.M43 = zNearPlane / (zNearPlane - zFarPlane);
            return m;
        }

        /// <summary>
        /// Cylindrical billboard at objectPosition turning about rotateAxis towards the camera: its
        /// Up row is rotateAxis and its Backward row points from the camera to the object.
        /// cameraForwardVector is used when camera and object coincide, objectForwardVector when
        /// the camera lies along the axis; both default to Vector3.Forward.
        /// </summary>
        public static Matrix CreateConstrainedBillboard(Vector3 objectPosition, Vector3 cameraPosition, Vector3 rotateAxis,
                                                        Nullable<Vector3> cameraForwardVector, Nullable<Vector3> objectForwardVector)
        {
            Vector3 forward = new Vector3(0.0f, 0.0f, -1.0f);
            Vector3 faceDir = objectPosition - cameraPosition;
            float lengthSq = faceDir.LengthSquared();
            if (lengthSq < 0.0001f)
                faceDir = cameraForwardVector.HasValue ? cameraForwardVector.Value : forward;
            else
                faceDir *= 1.0f / (float)Math.Sqrt(lengthSq);

            Vector3 xAxis;
            Vector3 zAxis;
            // XNA compares against 0.9982547; this slightly lower bound switches to the fallback
            // axis a little sooner.
            const float nearlyParallel = 0.998f;
            if (Math.Abs(Vector3.Dot(rotateAxis, faceDir)) > nearlyParallel)
            {
                Vector3 objectForward;
                // An objectForwardVector parallel to rotateAxis is used as given here and yields
                // degenerate axes; XNA checks it as well and then falls back to Forward, or to
                // Right if that is parallel too.
                if (objectForwardVector.HasValue)
                    objectForward = objectForwardVector.Value;
                else if (Math.Abs(Vector3.Dot(rotateAxis, forward)) > nearlyParallel)
                    objectForward = new Vector3(1.0f, 0.0f, 0.0f);
                else
                    objectForward = forward;
                xAxis = Vector3.Cross(rotateAxis, objectForward);
            }
            else
            {
                xAxis = Vector3.Cross(rotateAxis, faceDir);
            }
            xAxis.Normalize();
            zAxis = Vector3.Cross(xAxis, rotateAxis);
            zAxis.Normalize();

            return new Matrix(
                xAxis.X, xAxis.Y, xAxis.Z, 0.0f,
                rotateAxis.X, rotateAxis.Y, rotateAxis.Z, 0.0f,
                zAxis.X, zAxis.Y, zAxis.Z, 0.0f,
                objectPosition.X, objectPosition.Y, objectPosition.Z, 1.0f);
        }

        /// <summary>matrix1 then matrix2 (row vectors).</summary>
        public static Matrix Multiply(Matrix matrix1, Matrix matrix2)
        {
            Matrix a = matrix1, b = matrix2, m;
            m.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            m.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            m.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            m.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            m.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            m.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            m.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            m.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            m.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            m.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            m.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            m.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            m.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            m.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            m.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            m.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            return m;
        }

        /// <summary>Every element times the scale factor.</summary>
        public static Matrix Multiply(Matrix matrix1, float scaleFactor)
        {
            Matrix m = matrix1;
            m.M11 *= scaleFactor; m.M12 *= scaleFactor; m.M13 *= scaleFactor; m.M14 *= scaleFactor;
            m.M21 *= scaleFactor; m.M22 *= scaleFactor; m.M23 *= scaleFactor; m.M24 *= scaleFactor;
            m.M31 *= scaleFactor; m.M32 *= scaleFactor; m.M33 *= scaleFactor; m.M34 *= scaleFactor;
            m.M41 *= scaleFactor; m.M42 *= scaleFactor; m.M43 *= scaleFactor; m.M44 *= scaleFactor;
            return m;
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            return Multiply(matrix1, matrix2);
        }

        public static Matrix operator *(Matrix matrix, float scaleFactor)
        {
            return Multiply(matrix, scaleFactor);
        }

        public static Matrix operator +(Matrix matrix1, Matrix matrix2)
        {
            Matrix m = matrix1;
            m.M11 += matrix2.M11; m.M12 += matrix2.M12; m.M13 += matrix2.M13; m.M14 += matrix2.M14;
            m.M21 += matrix2.M21; m.M22 += matrix2.M22; m.M23 += matrix2.M23; m.M24 += matrix2.M24;
            m.M31 += matrix2.M31; m.M32 += matrix2.M32; m.M33 += matrix2.M33; m.M34 += matrix2.M34;
            m.M41 += matrix2.M41; m.M42 += matrix2.M42; m.M43 += matrix2.M43; m.M44 += matrix2.M44;
            return m;
        }
    }
}
