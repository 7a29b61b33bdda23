/*
 * Wraps an Android Matrix behind IMatrix. Every operation pre-multiplies, so each new transform
 * acts on points before the transforms already held.
 */
using System;
using Android.Graphics;
using XamSvg.Shared.Utils;

namespace XamSvg.Internals.Utils
{
    sealed class MatrixImpl : IMatrix, IDisposable
    {
        public Matrix Matrix = new Matrix();

        public MatrixImpl()
        {
            Matrix.Reset();
        }

        public void Concat(IMatrix matrix)
        {
            // Only another MatrixImpl can be concatenated, because any other IMatrix fails the
            // cast.
            Matrix.PreConcat(((MatrixImpl)matrix).Matrix);
        }

        public void SetValues(float r11, float r12, float r13, float r21, float r22, float r23)
        {
            // The six values fill the top two rows. The bottom row is fixed at 0, 0, 1, which
            // keeps the transform affine.
            Matrix.SetValues(new float[]
            {
                r11, r12, r13,
                r21, r22, r23,
                0f, 0f, 1f
            });
        }

        public void Translate(float tx, float ty)
        {
            Matrix.PreTranslate(tx, ty);
        }

        public void Scale(float sx, float sy)
        {
            Matrix.PreScale(sx, sy);
        }

        public void Skew(float v1, float v2)
        {
            Matrix.PreSkew(v1, v2);
        }

        public void Rotate(float angleDeg)
        {
            Matrix.PreRotate(angleDeg);
        }
        
        public PclPointF TransformPoint(PclPointF point)
        {
            float[] values = { point.X, point.Y };
            Matrix.MapPoints(values);
            return new PclPointF(values[0], values[1]);
        }

        /// <summary>
        /// Because each step pre-multiplies, points are first moved so that (cx, cy) sits at the
        /// origin, then rotated, then moved back. The result is a rotation about that centre.
        /// </summary>
        public void Rotate(float angleDeg, float cx, float cy)
        {
            Translate(cx, cy);
            Rotate(angleDeg);
            Translate(-cx, -cy);
        }

        public void Dispose()
        {
            Matrix.Dispose();
        }
    }
}
