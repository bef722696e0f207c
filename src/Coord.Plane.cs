/*
 * Plane similarity transforms and polynomial corrections, each with a forward and an inverse.
 * Every four-parameter variant reduces to RotateScale or RotateScale_false. The variants differ
 * only in the rotation centre, the translation passed and whether K is a factor or parts per
 * million, and the inverses need K nonzero. The polynomial routines evaluate shifts with one
 * shared term ordering and invert them by fixed-point iteration on the forward function.
 */
using System;
using System.Runtime.CompilerServices;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// 平面转换
    /// </summary>
    public partial class Coord
    {
        /// <summary>
        /// 绕(x0,y0)旋转t、缩放k后平移(dx,dy)
        /// </summary>
        private static void RotateScale(double x0, double y0, double dx, double dy, double t, double k, ref double x, ref double y)
        {
            // Rotates by t radians (turning x toward y) and scales by k about (x0, y0), then
            // shifts. Example: centre 0, no shift, t = π/2 and k = 2 map (1, 0) to (0, 2).
            double u = x - x0, v = y - y0;
            x = x0 + dx + k * (u * Math.Cos(t) - v * Math.Sin(t));
            y = y0 + dy + k * (v * Math.Cos(t) + u * Math.Sin(t));
        }

        /// <summary>
        /// RotateScale的逆变换
        /// </summary>
        private static void RotateScale_false(double x0, double y0, double dx, double dy, double t, double k, ref double x, ref double y)
        {
            // Removes the shift, divides by k, then rotates by −t. With the parameters above, (0,
            // 2) returns to (1, 0).
            double u = (x - x0 - dx) / k, v = (y - y0 - dy) / k;
            x = x0 + u * Math.Cos(t) + v * Math.Sin(t);
            y = y0 + v * Math.Cos(t) - u * Math.Sin(t);
        }

        /// <summary>
        /// 四参数转换：x' = DX + K·(x·cosT - y·sinT)，y' = DY + K·(y·cosT + x·sinT)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void xtox(QUADATIAFourPar fPar, ref double x, ref double y)
        {
            RotateScale(0, 0, fPar.DX, fPar.DY, fPar.T, fPar.K, ref x, ref y);
        }

        /// <summary>
        /// 四参数反转换
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void xtox_false(QUADATIAFourPar fPar, ref double x, ref double y)
        {
            RotateScale_false(0, 0, fPar.DX, fPar.DY, fPar.T, fPar.K, ref x, ref y);
        }

        /// <summary>
        /// 四参数转换（尺度K以ppm计）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void xtox_JD(QUADATIAFourPar fPar, ref double x, ref double y)
        {
            // K is in parts per million: K = 30 gives a factor of 1.00003.
            RotateScale(0, 0, fPar.DX, fPar.DY, fPar.T, 1 + fPar.K * 1e-6, ref x, ref y);
        }

        /// <summary>
        /// 四参数反转换（尺度K以ppm计）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void xtox_JD_false(QUADATIAFourPar fPar, ref double x, ref double y)
        {
            RotateScale_false(0, 0, fPar.DX, fPar.DY, fPar.T, 1 + fPar.K * 1e-6, ref x, ref y);
        }

        /// <summary>
        /// TGO平面转换：绕X0、Y0旋转缩放后平移DX、DY
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TGO_xtox(ZHDTGOFourPar tPar, ref double x, ref double y)
        {
            RotateScale(tPar.X0, tPar.Y0, tPar.DX, tPar.DY, tPar.T, tPar.K, ref x, ref y);
        }

        /// <summary>
        /// TGO平面反转换
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TGO_xtox_false(ZHDTGOFourPar tPar, ref double x, ref double y)
        {
            RotateScale_false(tPar.X0, tPar.Y0, tPar.DX, tPar.DY, tPar.T, tPar.K, ref x, ref y);
        }

        /// <summary>
        /// 自由平面转换：x' = DX + K·R(T)·(x + X0)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Free_xtox(QUADATIAFreeFourPar fPar, ref double x, ref double y)
        {
            // Centre (−X0, −Y0) and shift (DX + X0, DY + Y0) collapse to x' = DX + K·R(T)·(x +
            // X0). X0 and Y0 are therefore added to the point before rotation rather than acting
            // as a pivot.
            RotateScale(-fPar.X0, -fPar.Y0, fPar.DX + fPar.X0, fPar.DY + fPar.Y0, fPar.T, fPar.K, ref x, ref y);
        }

        /// <summary>
        /// 自由平面反转换
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Free_xtox_false(QUADATIAFreeFourPar fPar, ref double x, ref double y)
        {
            RotateScale_false(-fPar.X0, -fPar.Y0, fPar.DX + fPar.X0, fPar.DY + fPar.Y0, fPar.T, fPar.K, ref x, ref y);
        }

        /// <summary>
        /// LGO一步法平面转换：绕X0、Y0旋转缩放后平移DX、DY
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void xtox_LGOOneStep(QUADATIAKoreaEightPar kPar, ref double x, ref double y)
        {
            RotateScale(kPar.X0, kPar.Y0, kPar.DX, kPar.DY, kPar.T, kPar.K, ref x, ref y);
        }

        /// <summary>
        /// LGO一步法平面反转换
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void xtox_LGOOneStep_false(QUADATIAKoreaEightPar kPar, ref double x, ref double y)
        {
            RotateScale_false(kPar.X0, kPar.Y0, kPar.DX, kPar.DY, kPar.T, kPar.K, ref x, ref y);
        }
    }

    /// <summary>
    /// 多元回归方程参数：ΔB、ΔL（秒）与ΔH（米）为U = K·(B - B0)、V = K·(L - L0)的多项式（B、L、B0、L0以度计），
    /// 系数按1, U, V, U², UV, V², U³, U²V, ...排列
    /// </summary>
    public class QUADATIAPolyRegPar
    {
        public double B0 = 0;
        public double L0 = 0;
        public double K = 1;
        /// <summary>
        /// The empty default arrays give zero shifts, so an unfilled parameter object leaves
        /// coordinates unchanged.
        /// </summary>
        public double[] A = new double[0];  //ΔB系数
        public double[] B = new double[0];  //ΔL系数
        public double[] C = new double[0];  //ΔH系数
    }

    /// <summary>
    /// 平面多项式拟合参数：Δx、Δy为u = (x - X0) / Scale、v = (y - Y0) / Scale的多项式，系数排列同QUADATIAPolyRegPar
    /// </summary>
    public class QUADATIAPolyFitPar
    {
        public double X0 = 0;
        public double Y0 = 0;
        public double Scale = 1;
        public double[] A = new double[0];  //Δx系数
        public double[] B = new double[0];  //Δy系数
    }

    /// <summary>
    /// 多项式转换（多元回归方程、平面多项式拟合）
    /// </summary>
    public static class Malaysian
    {
        /// <summary>
        /// Sums c[k]·u^(d−i)·v^i by total degree d, with i from 0 to d, and stops when c runs out;
        /// four coefficients mean 1, u, v, u². An empty array returns 0. Math.Pow(0, 0) is 1, so
        /// the constant term survives at u = v = 0.
        /// </summary>
        private static double Poly(double[] c, double u, double v)
        {
            double sum = 0;
            int k = 0;
            for (int d = 0; k < c.Length; d++)
                for (int i = 0; i <= d && k < c.Length; i++, k++)
                    sum += c[k] * Math.Pow(u, d - i) * Math.Pow(v, i);
            return sum;
        }

        /// <summary>
        /// 多元回归方程正算，B、L为弧度
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CalPolyRegForward(ref double B, ref double L, ref double H, QUADATIAPolyRegPar par)
        {
            // Offsets are taken in degrees from B0, L0 and multiplied by K; the polynomials return
            // arcseconds for B and L and metres for H.
            double u = par.K * (B * 180 / Math.PI - par.B0);
            double v = par.K * (L * 180 / Math.PI - par.L0);
            double dB = Poly(par.A, u, v), dL = Poly(par.B, u, v), dH = Poly(par.C, u, v);
            // Arcseconds to radians: divide by 3600 for degrees, then multiply by π/180.
            B += dB / 3600 * Math.PI / 180;
            L += dL / 3600 * Math.PI / 180;
            H += dH;
        }

        /// <summary>
        /// 多元回归方程反算：迭代正算至收敛
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CalPolyRegBackward(ref double B, ref double L, ref double H, QUADATIAPolyRegPar par)
        {
            // Fixed-point inversion: each pass adds the gap between the target and the forward
            // image of the current estimate. This converges when the shifts vary slowly over the
            // area. After 50 passes the last estimate is kept with no signal.
            double tB = B, tL = L, tH = H;
            for (int i = 0; i < 50; i++)
            {
                double b = B, l = L, h = H;
                CalPolyRegForward(ref b, ref l, ref h, par);
                B += tB - b;
                L += tL - l;
                H += tH - h;
                // The test uses the residual measured before this pass's correction was added.
                // 1e-14 rad is well under a micrometre on the ground; 1e-8 applies to metres.
                if (Math.Abs(tB - b) < 1e-14 && Math.Abs(tL - l) < 1e-14 && Math.Abs(tH - h) < 1e-8)
                    break;
            }
        }

        /// <summary>
        /// 平面多项式拟合正算
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CalPolyFitForward(ref double x, ref double y, QUADATIAPolyFitPar par)
        {
            // Offsets from X0, Y0 are divided by Scale before powers are taken, so Scale must not
            // be 0.
            double u = (x - par.X0) / par.Scale, v = (y - par.Y0) / par.Scale;
            double dx = Poly(par.A, u, v), dy = Poly(par.B, u, v);
            x += dx;
            y += dy;
        }

        /// <summary>
        /// 平面多项式拟合反算：迭代正算至收敛
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CalPolyFitBackward(ref double x, ref double y, QUADATIAPolyFitPar par)
        {
            // Same fixed-point scheme as CalPolyRegBackward, with a 1e-8 tolerance in the units of
            // x and y.
            double tx = x, ty = y;
            for (int i = 0; i < 50; i++)
            {
                double fx = x, fy = y;
                CalPolyFitForward(ref fx, ref fy, par);
                x += tx - fx;
                y += ty - fy;
                if (Math.Abs(tx - fx) < 1e-8 && Math.Abs(ty - fy) < 1e-8)
                    break;
            }
        }
    }
}
