/*
 * Plain stand-in for Managed DirectX 9 (Microsoft.DirectX): the vector and matrix types the plug-ins
 * call, computed for real, with the stream and exception types they name. It draws nothing.
 */
using System;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly Vector3 Empty = new Vector3();

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public void Normalize()
        {
            float l = Length();
            if (l != 0)
            {
                X /= l;
                Y /= l;
                Z /= l;
            }
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static Vector3 Subtract(Vector3 a, Vector3 b)
        {
            return a - b;
        }

        public static Vector3 Scale(Vector3 v, float s)
        {
            return new Vector3(v.X * s, v.Y * s, v.Z * s);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 operator -(Vector3 v)
        {
            return new Vector3(-v.X, -v.Y, -v.Z);
        }
    }

    /// <summary>
    /// Row-major 4x4 matrix acting on row vectors (v * M), translation in the fourth row.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get
            {
                Matrix m = new Matrix();
                m.M11 = m.M22 = m.M33 = m.M44 = 1;
                return m;
            }
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        public static Matrix Translation(Vector3 v)
        {
            return Translation(v.X, v.Y, v.Z);
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M11 = x;
            m.M22 = y;
            m.M33 = z;
            return m;
        }

        private static Matrix RotationZ(float angle)
        {
            Matrix m = Identity;
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            m.M11 = c;
            m.M12 = s;
            m.M21 = -s;
            m.M22 = c;
            return m;
        }

        /// <summary>
        /// Scaling about scalingCenter along axes turned by scalingRotation, then rotation about
        /// rotationCenter, then translation; all in the XY plane.
        /// </summary>
        public static Matrix Transformation2D(Vector2 scalingCenter, float scalingRotation, Vector2 scaling,
            Vector2 rotationCenter, float rotation, Vector2 translation)
        {
            return Translation(-scalingCenter.X, -scalingCenter.Y, 0) * RotationZ(-scalingRotation)
                * Scaling(scaling.X, scaling.Y, 1) * RotationZ(scalingRotation)
                * Translation(scalingCenter.X, scalingCenter.Y, 0)
                * Translation(-rotationCenter.X, -rotationCenter.Y, 0) * RotationZ(rotation)
                * Translation(rotationCenter.X + translation.X, rotationCenter.Y + translation.Y, 0);
        }

        private float this[int r, int c]
        {
            get
            {
                switch (r * 4 + c)
                {
                    case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
                    case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
                    case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
                    case 12: return M41; case 13: return M42; case 14: return M43; default: return M44;
                }
            }
            set
            {
                switch (r * 4 + c)
                {
                    case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
                    case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
                    case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
                    case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; default: M44 = value; break;
                }
            }
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix m = new Matrix();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                {
                    float s = 0;
                    for (int k = 0; k < 4; k++)
                        s += a[r, k] * b[k, c];
                    m[r, c] = s;
                }
            return m;
        }
    }

    /// <summary>
    /// Locked memory of a resource; InternalDataPointer is the first byte.
    /// </summary>
    public class GraphicsStream
    {
        /// <summary>
        /// Unlike the Managed DirectX GraphicsStream, which is a System.IO.Stream with Read, Write
        /// and Seek over the locked data, this stub only keeps the pointer it was given and exposes
        /// it unchanged through InternalDataPointer.
        /// </summary>
        private IntPtr data;

        public GraphicsStream(IntPtr data)
        {
            this.data = data;
        }

        public unsafe void* InternalDataPointer
        {
            get { return (void*)data; }
        }
    }

    public class DirectXException : Exception
    {
        public DirectXException(string message) : base(message)
        {
        }
    }
}
