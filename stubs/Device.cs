// Stand-in for the host's graphics device wrapper and its native OpenGL device: the device is two
// settable fields; Transform4 does real 4x4 arithmetic.
using System;

namespace DxWrapper.Gx
{
    public static unsafe class Device
    {
        public static SpaceClaim.Renderer Renderer;
        public static void* Native;
    }
}

namespace DxWrapper
{
    public class Surface
    {
    }

    // The fields lie in row order, so a pointer to A00 indexes them as row * 4 + column.
    public unsafe struct Transform4
    {
        public Double A00, A01, A02, A03, A10, A11, A12, A13, A20, A21, A22, A23, A30, A31, A32, A33;

        public static Transform4 Scale(Double x, Double y, Double z) =>
            new Transform4 { A00 = x, A11 = y, A22 = z, A33 = 1 };

        public static Transform4 operator *(Transform4 a, Transform4 b)
        {
            var r = new Transform4();
            Double* p = &a.A00, q = &b.A00, s = &r.A00;
            for (var i = 0; i < 16; i++)
                for (var k = 0; k < 4; k++)
                    s[i] += p[i / 4 * 4 + k] * q[k * 4 + i % 4];
            return r;
        }

        // Gauss-Jordan elimination with partial pivoting, in place.
        public void Invert()
        {
            var m = new Double[4, 8];
            fixed (Double* a = &A00)
            {
                for (var i = 0; i < 16; i++)
                    m[i / 4, i % 4] = a[i];
                for (var c = 0; c < 4; c++)
                    m[c, c + 4] = 1;
                for (var c = 0; c < 4; c++)
                {
                    var p = c;
                    for (var r = c + 1; r < 4; r++)
                        if (Math.Abs(m[r, c]) > Math.Abs(m[p, c]))
                            p = r;
                    for (var j = 0; j < 8; j++)
                        (m[c, j], m[p, j]) = (m[p, j], m[c, j]);
                    var d = m[c, c];
                    for (var j = 0; j < 8; j++)
                        m[c, j] /= d;
                    for (var r = 0; r < 4; r++)
                    {
                        var f = r == c ? 0 : m[r, c];
                        for (var j = 0; j < 8; j++)
                            m[r, j] -= f * m[c, j];
                    }
                }
                for (var i = 0; i < 16; i++)
                    a[i] = m[i / 4, i % 4 + 4];
            }
        }
    }
}

namespace Ogl
{
    public struct CNativeDevice
    {
    }
}
