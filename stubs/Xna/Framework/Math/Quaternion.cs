// Stands in for XNA 3.1: Microsoft.Xna.Framework.Quaternion.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>Rotation by angle (radians) about axis, which is taken as unit length.</summary>
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            double half = angle * 0.5;
            float s = (float)Math.Sin(half);
            float c = (float)Math.Cos(half);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, c);
        }

        /// <summary>Roll about Z, then pitch about X, then yaw about Y.</summary>
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            float sr = (float)Math.Sin(roll * 0.5);
            float cr = (float)Math.Cos(roll * 0.5);
            float sp = (float)Math.Sin(pitch * 0.5);
            float cp = (float)Math.Cos(pitch * 0.5);
            float sy = (float)Math.Sin(yaw * 0.5);
            float cy = (float)Math.Cos(yaw * 0.5);
            return new Quaternion(
                cy * sp * cr + sy * cp * sr,
                sy * cp * cr - cy * sp * sr,
                cy * cp * sr - sy * sp * cr,
                cy * cp * cr + sy * sp * sr);
        }

        /// <summary>The Hamilton product q1 q2: rotating by it applies q2 first, then q1.</summary>
        public static Quaternion operator *(Quaternion quaternion1, Quaternion quaternion2)
        {
            float x1 = quaternion1.X, y1 = quaternion1.Y, z1 = quaternion1.Z, w1 = quaternion1.W;
            float x2 = quaternion2.X, y2 = quaternion2.Y, z2 = quaternion2.Z, w2 = quaternion2.W;
            return new Quaternion(
                w1 * x2 + x1 * w2 + y1 * z2 - z1 * y2,
                w1 * y2 + y1 * w2 + z1 * x2 - x1 * z2,
                w1 * z2 + z1 * w2 + x1 * y2 - y1 * x2,
                w1 * w2 - x1 * x2 - y1 * y2 - z1 * z2);
        }
    }
}
