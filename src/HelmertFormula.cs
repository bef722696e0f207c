/*
 * Estimates Bursa seven parameters from common point pairs. InverseTransformSeven starts from the
 * linear Bursa solution and refines it by repeated linearised least-squares corrections, using
 * Apply to run X2XBursa over all source points and forward differences for the Jacobian.
 * GetSevenPar_Modensky instead solves on points shifted by the source centroid and folds that
 * shift back into the translations.
 */
using System;
using System.Runtime.CompilerServices;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// 严密旋转模型（X2XBursa）的七参数求解
    /// </summary>
    public static class HelmertFormula
    {
        /// <summary>
        /// 公共点对
        /// </summary>
        public class PointPairs
        {
            public ZHDPT[] Source;
            /// <summary>
            /// Pairs are matched by index and the arrays are held by reference, not copied;
            /// InverseTransformSeven uses only the first min(Source.Length, Target.Length) pairs.
            /// </summary>
            public ZHDPT[] Target;

            public PointPairs(ZHDPT[] source, ZHDPT[] target)
            {
                Source = source;
                Target = target;
            }
        }

        /// <summary>
        /// 以线性布尔莎解为初值迭代最小二乘，求X2XBursa所用七参数（角度为弧度，K为ppm）；点数不足或无解时参数为NaN
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static QUADATIASevenPar InverseTransformSeven(PointPairs pairs)
        {
            int n = Math.Min(pairs.Source.Length, pairs.Target.Length);
            QUADATIASevenPar par = new QUADATIASevenPar(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);
            // If the linear solution fails, par is returned as that call left it, starting from
            // all NaN.
            if (!Coord.GetSevenPar_Bursa(n, pairs.Source, pairs.Target, ref par))
                return par;

            double[] p = { par.DX, par.DY, par.DZ, par.WX, par.WY, par.WZ, par.K };
            // Forward-difference steps: 1e-3 for the translations and K, 1e-8 for the rotations in
            // radians; they also set the convergence thresholds.
            double[] step = { 1e-3, 1e-3, 1e-3, 1e-8, 1e-8, 1e-8, 1e-3 };
            for (int iter = 0; iter < 20; iter++)
            {
                double[] f0 = Apply(p, pairs.Source, n);
                // Jacobian stored row-major, 3n rows by 7 columns, entry (i, j) at i * 7 + j; l
                // holds residuals, target minus current result, as X, Y, Z per point.
                double[] a = new double[3 * n * 7];
                double[] l = new double[3 * n];
                for (int i = 0; i < n; i++)
                {
                    l[i * 3] = pairs.Target[i].X - f0[i * 3];
                    l[i * 3 + 1] = pairs.Target[i].Y - f0[i * 3 + 1];
                    l[i * 3 + 2] = pairs.Target[i].Z - f0[i * 3 + 2];
                }
                for (int j = 0; j < 7; j++)
                {
                    // Perturbs one parameter, recomputes every point and restores it, so each
                    // iteration runs Apply eight times.
                    p[j] += step[j];
                    double[] fj = Apply(p, pairs.Source, n);
                    p[j] -= step[j];
                    for (int i = 0; i < 3 * n; i++)
                        a[i * 7 + j] = (fj[i] - f0[i]) / step[j];
                }
                // Scratch holds (3n)² doubles; the seven corrections are then read from the first
                // entries of l, and a zero return yields all-NaN parameters.
                if (Coord.LeastSquareSolve(a, 3 * n, 7, l, new double[9 * n * n]) == 0)
                    return new QUADATIASevenPar(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);

                bool converged = true;
                for (int j = 0; j < 7; j++)
                {
                    p[j] += l[j];
                    // Converged only when every correction is below 1e-4 of its step, 1e-7 for
                    // translations and K and 1e-12 rad for rotations; corrections are applied
                    // first, and after 20 iterations the current values are returned even if not
                    // converged.
                    converged &= Math.Abs(l[j]) < step[j] * 1e-4;
                }
                if (converged)
                    break;
            }
            return new QUADATIASevenPar(p[0], p[1], p[2], p[3], p[4], p[5], p[6]);
        }

        private static double[] Apply(double[] p, ZHDPT[] source, int n)
        {
            QUADATIASevenPar par = new QUADATIASevenPar(p[0], p[1], p[2], p[3], p[4], p[5], p[6]);
            double[] result = new double[3 * n];
            for (int i = 0; i < n; i++)
            {
                double X = source[i].X, Y = source[i].Y, Z = source[i].Z;
                Coord.X2XBursa(par, ref X, ref Y, ref Z);
                result[i * 3] = X;
                result[i * 3 + 1] = Y;
                result[i * 3 + 2] = Z;
            }
            return result;
        }
    }

    public partial class Coord
    {
        /// <summary>
        /// 莫洛金斯基七参数：以源点重心为中心求解，换算为XtoX所用的布尔莎参数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetSevenPar_Modensky(int nNum, ZHDPT[] pXYZSArray, ZHDPT[] pXYZDArray, ref QUADATIASevenPar fPar)
        {
            // Fewer than three points, or a failed centred solve, return false and leave fPar
            // unchanged.
            if (nNum < 3)
            {
                return false;
            }

            ZHDPT c = new ZHDPT();
            for (int i = 0; i < nNum; i++)
            {
                // Source centroid; both point sets are shifted by this same centroid, so the
                // solved translation is relative to it.
                c.X += pXYZSArray[i].X / nNum;
                c.Y += pXYZSArray[i].Y / nNum;
                c.Z += pXYZSArray[i].Z / nNum;
            }
            ZHDPT[] source = new ZHDPT[nNum];
            ZHDPT[] target = new ZHDPT[nNum];
            for (int i = 0; i < nNum; i++)
            {
                source[i].X = pXYZSArray[i].X - c.X;
                source[i].Y = pXYZSArray[i].Y - c.Y;
                source[i].Z = pXYZSArray[i].Z - c.Z;
                target[i].X = pXYZDArray[i].X - c.X;
                target[i].Y = pXYZDArray[i].Y - c.Y;
                target[i].Z = pXYZDArray[i].Z - c.Z;
            }

            QUADATIASevenPar p = new QUADATIASevenPar();
            if (!GetSevenPar_Bursa(nNum, source, target, ref p))
            {
                return false;
            }
            // Moves the origin back from c: the scale part k·c and the rotation part of c are
            // subtracted from each translation; e.g. K = 2 ppm and c.X = 2,000,000 m take 4 m off
            // DX.
            double k = p.K * 0.000001;
            fPar = new QUADATIASevenPar(
                p.DX - k * c.X - (p.WZ * c.Y - p.WY * c.Z),
                p.DY - k * c.Y - (-p.WZ * c.X + p.WX * c.Z),
                p.DZ - k * c.Z - (p.WY * c.X - p.WX * c.Y),
                p.WX, p.WY, p.WZ, p.K);
            return true;
        }
    }
}
