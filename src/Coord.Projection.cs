/*
 * Forward and inverse map projections on an ellipsoid given as semi-major axis a and inverse
 * flattening f, with angles in radians. x derives from latitude and y from longitude, before any
 * false origin or, where noted, scale. Static fields hold the current ellipsoid-expansion state:
 * InitExpandParameters fills it and ExpandDeltas reads it, so Gauss_xtoB initialises it before
 * using the deltas, and every caller shares it. The Gauss inverse inverts the forward routine by
 * Newton iteration, and the conformal projections recover latitude through LatFromT.
 * CassiniSoldner keeps its ellipsoid and origin in an instance instead.
 */
using System;
using System.Runtime.CompilerServices;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// 投影正反算
    /// </summary>
    public partial class Coord
    {
        #region 椭球扩展（投影面高程）

        /// <summary>
        /// Expansion state shared by every caller. expandA is the semi-major axis and expandF the
        /// flattening (the reciprocal of the f argument). The D fields hold the changes of axis,
        /// flattening and centre, and each InitExpandParameters call overwrites all seven.
        /// </summary>
        private static double expandA;
        private static double expandF;
        private static double expandDA;
        private static double expandDF;
        private static double expandDX;
        private static double expandDY;
        private static double expandDZ;

        /// <summary>
        /// 初始化椭球扩展参数：a长半轴，f扁率倒数，B0、L0测区中心（弧度），H0投影面高程（平移法为椭球中心沿法线的平移量）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitExpandParameters(double a, double f, double B0, double L0, double H0, ExpandMethod method)
        {
            // e2 = 1 − (1 − 1/f)²: with f = 298.257223563, 1/f ≈ 0.0033528 and e2 ≈ 0.0066944. W
            // is evaluated at B0.
            double e2 = 1 - (1 - 1 / f) * (1 - 1 / f);
            double W = Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(B0), 2));
            expandA = a;
            expandF = 1 / f;
            // All deltas are reset first, so switching method leaves no values from an earlier
            // call.
            expandDA = expandDF = expandDX = expandDY = expandDZ = 0;
            switch (method)
            {
                // (cosB0·cosL0, cosB0·sinL0, sinB0) is the unit normal at (B0, L0), so the centre
                // moves H0 metres along it.
                case ExpandMethod.translation:
                    //椭球中心沿(B0,L0)法线平移
                    expandDX = H0 * Math.Cos(B0) * Math.Cos(L0);
                    expandDY = H0 * Math.Cos(B0) * Math.Sin(L0);
                    expandDZ = H0 * Math.Sin(B0);
                    break;
                // With expandDA = H0, the flattening change follows from e2, W and the axis; it is
                // negative for positive H0.
                case ExpandMethod.morph:
                    //长半轴增加H0，扁率随之改变，使B0处椭球面升高H0
                    expandDA = H0;
                    expandDF = -H0 * e2 * W / ((W + 1) * (1 - expandF) * a);
                    break;
                // At B0 = 0, W = 1 and the axis grows by exactly H0; at higher latitudes W < 1 and
                // the axis grows by more.
                default:
                    //扁率不变，长半轴增大使B0处椭球面升高H0
                    expandDA = H0 / W;
                    break;
            }
        }

        /// <summary>
        /// 扩展后长半轴的改变量
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetExpandDeltaA()
        {
            return expandDA;
        }

        /// <summary>
        /// 扩展后扁率（1/f）的改变量
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetExpandDeltaInverseF()
        {
            return expandDF;
        }

        /// <summary>
        /// 点在扩展椭球上的纬度改变量（弧度）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetExpandDeltaB(double B, double L, double H)
        {
            return ExpandDeltas(B, L, H)[0];
        }

        /// <summary>
        /// 点在扩展椭球上的经度改变量（弧度）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetExpandDeltaL(double B, double L, double H)
        {
            return ExpandDeltas(B, L, H)[1];
        }

        /// <summary>
        /// 点在扩展椭球上的大地高改变量（米）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetExpandDeltaH(double B, double L, double H)
        {
            return ExpandDeltas(B, L, H)[2];
        }

        /// <summary>
        /// 标准莫洛金斯基微分公式：椭球中心、长半轴、扁率改变后点的B、L、H改变量
        /// </summary>
        private static double[] ExpandDeltas(double B, double L, double H)
        {
            // Molodensky differentials from the stored state. dB and dL come out in radians by
            // dividing metre terms by (M + H) and (N + H)·cosB, and dH comes out in metres. With
            // only expandDA set, dL is 0 and dH at the equator is −expandDA.
            double e2 = 2 * expandF - expandF * expandF;
            double sB = Math.Sin(B), cB = Math.Cos(B), sL = Math.Sin(L), cL = Math.Cos(L);
            double W = Math.Sqrt(1 - e2 * sB * sB);
            double N = expandA / W;
            double M = expandA * (1 - e2) / (W * W * W);
            double dB = (-expandDX * sB * cL - expandDY * sB * sL + expandDZ * cB
                + expandDA * N * e2 * sB * cB / expandA
                + expandDF * (M / (1 - expandF) + N * (1 - expandF)) * sB * cB) / (M + H);
            double dL = (-expandDX * sL + expandDY * cL) / ((N + H) * cB);
            double dH = expandDX * cB * cL + expandDY * cB * sL + expandDZ * sB
                - expandDA * expandA / N + expandDF * (1 - expandF) * N * sB * sB;
            // A new array on every call; each GetExpandDelta getter computes all three and keeps
            // one.
            return new double[] { dB, dL, dH };
        }

        #endregion

        #region 横轴墨卡托（高斯、UTM）

        /// <summary>
        /// 描述：高斯投影反算，H0不为0时按扩展方式还原B、L、H
        /// 参数说明：a为长半径，f为扁率倒数，H0、B0为扩展参数，L0为中央子午线经度，h为高程
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Gauss_xtoB(double a, double f, double H0, double B0, double x, double y, double h, double L0, ref double B, ref double L, ref double H)
        {
            if (H0 != 0)
            {
                // Translation is passed −H0, so the centre shifts opposite to the forward sense,
                // while the other methods take H0 as given. a and f are then replaced by the
                // expanded values, with f rebuilt as the reciprocal of the new flattening.
                InitExpandParameters(a, f, B0, L0, expandmethod == ExpandMethod.translation ? -H0 : H0, expandmethod);
                a += GetExpandDeltaA();
                f = 1.0 / (1.0 / f + GetExpandDeltaInverseF());
            }
            Gauss_xy2BL(a, f, x, y, L0, ref B, ref L);
            H = h;
            if (H0 != 0)
            {
                double Bs = B, Ls = L;
                // Five fixed passes re-evaluate the deltas at the current estimate and subtract
                // them from the values found on the expanded ellipsoid; there is no convergence
                // test.
                for (int i = 0; i < 5; i++)
                {
                    double[] d = ExpandDeltas(B, L, H);
                    B = Bs - d[0];
                    L = Ls - d[1];
                    H = h - d[2];
                }
            }
        }

        /// <summary>
        /// 高斯投影反算：以Gauss_BL2xy000正算迭代求解
        /// </summary>
        private static void Gauss_xy2BL(double a, double f, double x, double y, double L0, ref double B, ref double L)
        {
            double e2 = 1 - (1 - 1 / f) * (1 - 1 / f);
            // Starting guess: B as the northing over a, and L on the central meridian.
            B = x / a;
            L = L0;
            for (int i = 0; i < 50; i++)
            {
                double fx = 0, fy = 0;
                Gauss_BL2xy000(a, f, B, L, L0, ref fx, ref fy);
                double sB = Math.Sin(B), cB = Math.Cos(B), l = L - L0;
                double W = Math.Sqrt(1 - e2 * sB * sB);
                double N = a / W;
                double M = a * (1 - e2) / (W * W * W);
                // Approximate Jacobian of the forward map: ∂x/∂B ≈ M, ∂x/∂L ≈ N·sinB·cosB·l, ∂y/∂B
                // ≈ −M·sinB·l and ∂y/∂L ≈ N·cosB, with the 2×2 step solved by Cramer's rule. On
                // the central meridian (l = 0) the cross terms vanish, giving dB = (x − fx)/M and
                // dL = (y − fy)/(N·cosB).
                double j12 = N * sB * cB * l, j21 = -M * sB * l, j22 = N * cB;
                double det = M * j22 - j12 * j21;
                double dB = ((x - fx) * j22 - (y - fy) * j12) / det;
                double dL = ((y - fy) * M - (x - fx) * j21) / det;
                B += dB;
                L += dL;
                // Stops once both steps are under 1e-14 rad, or after 50 passes with the latest
                // estimate kept.
                if (Math.Abs(dB) < 1e-14 && Math.Abs(dL) < 1e-14)
                    break;
            }
        }

        /// <summary>
        /// 投影面高程h在纬度Bc处改正后的长半轴
        /// </summary>
        private static double ProjectionAxis(double a, double f, double h, double Bc)
        {
            double e2 = 1 - (1 - 1 / f) * (1 - 1 / f);
            // Raises a by h times W²/√(1 − e2) at Bc, and h = 0 returns a unchanged. Example: e2 =
            // 0.0066944, Bc = 0 and h = 100 give a + 100.34.
            return a + h * (1 - e2 * Math.Pow(Math.Sin(Bc), 2)) / Math.Sqrt(1 - e2);
        }

        /// <summary>
        /// UTM投影正算（原点纬度0，尺度比与加常数由Btox施加）
        /// 参数说明：a为长半径，f为扁率倒数，h、Bc用于改正长半径，L0为中央子午线经度
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UTM_Btox(double a, double f, double h, double Bc, double B, double L, double L0, ref double x, ref double y)
        {
            Gauss_BL2xy000(ProjectionAxis(a, f, h, Bc), f, B, L, L0, ref x, ref y);
        }

        /// <summary>
        /// UTM投影反算
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UTM_xtoB(double a, double f, double h, double Bc, double x, double y, double L0, ref double B, ref double L)
        {
            Gauss_xy2BL(ProjectionAxis(a, f, h, Bc), f, x, y, L0, ref B, ref L);
        }

        /// <summary>
        /// 南向横轴墨卡托投影正算：x向南、y向西
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UTM_South_Btox(double a, double f, double h, double Bc, double B, double L, double L0, ref double x, ref double y)
        {
            UTM_Btox(a, f, h, Bc, B, L, L0, ref x, ref y);
            // South-oriented: both axes change sign, and UTM_South_xtoB negates them back before
            // calling UTM_xtoB.
            x = -x;
            y = -y;
        }

        /// <summary>
        /// 南向横轴墨卡托投影反算
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UTM_South_xtoB(double a, double f, double h, double Bc, double x, double y, double L0, ref double B, ref double L)
        {
            UTM_xtoB(a, f, h, Bc, -x, -y, L0, ref B, ref L);
        }

        #endregion

        #region 墨卡托、兰伯特、赤平

        /// <summary>
        /// 等角纬度函数 t = tan(π/4 - B/2) / ((1 - e·sinB) / (1 + e·sinB))^(e/2)
        /// </summary>
        private static double ConformalT(double e, double B)
        {
            // Equals 1 at B = 0 and tends to 0 toward the north pole; Mercator, Lambert,
            // stereographic and EOV all raise or invert it.
            return Math.Tan(Math.PI / 4 - B / 2) / Math.Pow((1 - e * Math.Sin(B)) / (1 + e * Math.Sin(B)), e / 2);
        }

        /// <summary>
        /// 由t迭代求纬度
        /// </summary>
        private static double LatFromT(double e, double t)
        {
            // Spherical start, then fixed-point iteration on the inverse of ConformalT until two
            // estimates agree to 1e-15 rad or 50 passes are done. With e = 0 the first estimate is
            // exact, and t = 1 gives B = 0.
            double B = Math.PI / 2 - 2 * Math.Atan(t);
            for (int i = 0; i < 50; i++)
            {
                double Bi = Math.PI / 2 - 2 * Math.Atan(t * Math.Pow((1 - e * Math.Sin(B)) / (1 + e * Math.Sin(B)), e / 2));
                if (Math.Abs(Bi - B) < 1e-15)
                    return Bi;
                B = Bi;
            }
            return B;
        }

        /// <summary>
        /// Mercator投影反算(墨卡托投影)，Mercator_Btox的逆算
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Mercator_xtoB(double a, double f, double h, double Bc, double x, double y, double B0, double L0, ref double B, ref double L)
        {
            a = ProjectionAxis(a, f, h, Bc);
            double e = Math.Sqrt(1 - (1 - 1 / f) * (1 - 1 / f));
            // Radius of the parallel at B0; x and y are divided by it to recover ln(1/t) and the
            // longitude difference.
            double r = a * Math.Cos(B0) / Math.Sqrt(1 - Math.Pow(e * Math.Sin(B0), 2));
            if ((B0 == 0) || Math.Abs(B0) < 1e-12)
            {
                x += r * Math.Log(1 / ConformalT(e, B0)) / Math.Log(2.71828182845904);
            }
            // Undoes x = r·ln(1/t) by raising the base to −x/r, and LatFromT turns the resulting t
            // back into latitude.
            B = LatFromT(e, 1 / Math.Pow(2.71828182845904, x / r));
            L = L0 + y / r;
        }

        /// <summary>
        /// Web墨卡托投影正算，Web_Mecator_xtoB的逆算
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Web_Mecator_Btox(double B0, double L0, double FN, double FE, double R, double B, double L, ref double x, ref double y)
        {
            // Spherical Mercator of radius R: −ln tan(π/4 − B/2) equals ln tan(π/4 + B/2). B = 0
            // gives x = FN, and y grows linearly with L − L0.
            x = FN - R * Math.Log(Math.Tan(Math.PI / 4 - B / 2));
            y = FE + R * (L - L0);
        }

        /// <summary>
        /// 单标准纬线兰伯特正轴等角圆锥投影正算（EPSG 9801），k0为尺度比
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Lambert_CC1SP_Btox(double a, double f, double B0, double L0, double k0, double B, double L, ref double x, ref double y)
        {
            double e = 0, n = 0, aF = 0, r0 = 0;
            // One standard parallel: B0 is passed as the origin and as both parallels, so n = sin
            // B0 and k0 scales aF.
            LambertConst(a, f, B0, B0, B0, k0, ref e, ref n, ref aF, ref r0);
            Lambert_Btox(e, n, aF, r0, B, L, L0, ref x, ref y);
        }

        /// <summary>
        /// 单标准纬线兰伯特投影反算
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Lambert_CC1SP_xtoB(double a, double f, double B0, double L0, double k0, double x, double y, ref double B, ref double L)
        {
            double e = 0, n = 0, aF = 0, r0 = 0;
            LambertConst(a, f, B0, B0, B0, k0, ref e, ref n, ref aF, ref r0);
            Lambert_xtoB(e, n, aF, r0, x, y, L0, ref B, ref L);
        }

        /// <summary>
        /// 双标准纬线兰伯特正轴等角圆锥投影正算（EPSG 9802），B0原点纬度，B1、B2标准纬线
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Lambert_CC2SP_Btox(double a, double f, double B0, double L0, double B1, double B2, double B, double L, ref double x, ref double y)
        {
            double e = 0, n = 0, aF = 0, r0 = 0;
            // Two standard parallels: the scale factor is fixed at 1, and B0 only sets the origin
            // radius r0.
            LambertConst(a, f, B0, B1, B2, 1, ref e, ref n, ref aF, ref r0);
            Lambert_Btox(e, n, aF, r0, B, L, L0, ref x, ref y);
        }

        /// <summary>
        /// 双标准纬线兰伯特投影反算
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Lambert_CC2SP_xtoB(double a, double f, double B0, double L0, double B1, double B2, double x, double y, ref double B, ref double L)
        {
            double e = 0, n = 0, aF = 0, r0 = 0;
            LambertConst(a, f, B0, B1, B2, 1, ref e, ref n, ref aF, ref r0);
            Lambert_xtoB(e, n, aF, r0, x, y, L0, ref B, ref L);
        }

        private static double LambertM(double e, double B)
        {
            // Returns cosB/√(1 − e²·sin²B), the parallel radius divided by a.
            return Math.Cos(B) / Math.Sqrt(1 - e * e * Math.Sin(B) * Math.Sin(B));
        }

        /// <summary>
        /// 兰伯特圆锥常数：B1、B2标准纬线（相同时为单标准纬线，n = sinB1），k为尺度比，r0为原点纬度B0处的极距
        /// </summary>
        private static void LambertConst(double a, double f, double B0, double B1, double B2, double k, ref double e, ref double n, ref double aF, ref double r0)
        {
            e = Math.Sqrt(1 - (1 - 1 / f) * (1 - 1 / f));
            // With distinct parallels, n = (ln m1 − ln m2)/(ln t1 − ln t2), which keeps scale
            // equal on B1 and B2.
            if (B1 == B2)
                n = Math.Sin(B1);
            else
                n = (Math.Log(LambertM(e, B1)) - Math.Log(LambertM(e, B2))) / (Math.Log(ConformalT(e, B1)) - Math.Log(ConformalT(e, B2)));
            // aF makes the cone radius at B1 equal a·k·m1/n; r0 is the radius at the origin
            // latitude B0.
            aF = a * k * LambertM(e, B1) / (n * Math.Pow(ConformalT(e, B1), n));
            r0 = aF * Math.Pow(ConformalT(e, B0), n);
        }

        /// <summary>
        /// 兰伯特圆锥正算：n圆锥常数，aF为a·F·k，r0为原点处的极距
        /// </summary>
        private static void Lambert_Btox(double e, double n, double aF, double r0, double B, double L, double L0, ref double x, ref double y)
        {
            double r = aF * Math.Pow(ConformalT(e, B), n);
            double theta = n * (L - L0);
            // x grows northward from the origin: at B = B0 and L = L0, theta = 0 and r = r0, so x
            // = y = 0.
            x = r0 - r * Math.Cos(theta);
            y = r * Math.Sin(theta);
        }

        private static void Lambert_xtoB(double e, double n, double aF, double r0, double x, double y, double L0, ref double B, ref double L)
        {
            // s = sign(n) flips the radius and the atan2 arguments for a cone with negative n, so
            // theta and r match what the forward map produced.
            double s = Math.Sign(n);
            double r = s * Math.Sqrt(y * y + (r0 - x) * (r0 - x));
            double theta = Math.Atan2(s * y, s * (r0 - x));
            // (r/aF)^(1/n) undoes r = aF·t^n.
            B = LatFromT(e, Math.Pow(r / aF, 1 / n));
            L = theta / n + L0;
        }

        /// <summary>
        /// 斜轴（双）赤平投影正算（EPSG 9809），尺度比由Btox施加
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Stereo_Oblique_Btox(double a, double f, double B0, double L0, double k0, double B, double L, ref double x, ref double y)
        {
            double e = 0, R = 0, n = 0, c = 0, chi0 = 0;
            StereoConst(a, f, B0, ref e, ref R, ref n, ref c, ref chi0);
            // (1/t)² equals ((1 + sinB)/(1 − sinB))·((1 − e·sinB)/(1 + e·sinB))^e, so w and chi
            // give the conformal latitude on the sphere of radius R.
            double w = c * Math.Pow(1 / Math.Pow(ConformalT(e, B), 2), n);
            double chi = Math.Asin((w - 1) / (w + 1));
            double dl = n * (L - L0);
            // Stereographic projection of the conformal sphere about chi0 with distance scale 2R.
            // At the origin chi = chi0 and dl = 0, so q = 2 and x = y = 0.
            double q = 1 + Math.Sin(chi) * Math.Sin(chi0) + Math.Cos(chi) * Math.Cos(chi0) * Math.Cos(dl);
            y = 2 * R * Math.Cos(chi) * Math.Sin(dl) / q;
            x = 2 * R * (Math.Sin(chi) * Math.Cos(chi0) - Math.Cos(chi) * Math.Sin(chi0) * Math.Cos(dl)) / q;
        }

        /// <summary>
        /// 斜轴（双）赤平投影反算
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Stereo_Oblique_xtoB(double a, double f, double B0, double L0, double k0, double x, double y, ref double B, ref double L)
        {
            double e = 0, R = 0, n = 0, c = 0, chi0 = 0;
            StereoConst(a, f, B0, ref e, ref R, ref n, ref c, ref chi0);
            // g and h are distances from the origin along x used by the closed-form inverse. i and
            // j are angles whose sum j + 2i is the longitude difference on the sphere, divided by
            // n below.
            double g = 2 * R * Math.Tan(Math.PI / 4 - chi0 / 2);
            double h = 4 * R * Math.Tan(chi0) + g;
            double i = Math.Atan(y / (h + x));
            double j = Math.Atan(y / (g - x)) - i;
            double chi = chi0 + 2 * Math.Atan((x - y * Math.Tan(j / 2)) / (2 * R));
            L = (j + 2 * i) / n + L0;
            double w = (1 + Math.Sin(chi)) / (1 - Math.Sin(chi));
            // w/c equals (1/t)^(2n), so t = (w/c)^(−1/(2n)).
            B = LatFromT(e, Math.Pow(w / c, -0.5 / n));
        }

        private static void StereoConst(double a, double f, double B0, ref double e, ref double R, ref double n, ref double c, ref double chi0)
        {
            double e2 = 1 - (1 - 1 / f) * (1 - 1 / f);
            double s0 = Math.Sin(B0);
            e = Math.Sqrt(e2);
            // R is √(M·N) at B0. n and c fit the conformal sphere to the ellipsoid at B0, and chi0
            // is the origin's conformal latitude.
            R = a * Math.Sqrt(1 - e2) / (1 - e2 * s0 * s0);
            n = Math.Sqrt(1 + e2 * Math.Pow(Math.Cos(B0), 4) / (1 - e2));
            double w1 = Math.Pow(1 / Math.Pow(ConformalT(e, B0), 2), n);
            double sinChi = (w1 - 1) / (w1 + 1);
            c = (n + s0) * (1 - sinChi) / ((n - s0) * (1 + sinChi));
            chi0 = Math.Asin((c * w1 - 1) / (c * w1 + 1));
        }

        #endregion

        #region 斜轴墨卡托、匈牙利EOV

        /// <summary>
        /// 墨卡托斜轴投影正算，Mecator_Oblique_xtoB的逆算
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Mecator_Oblique_Btox(double a, double f, double B0, double L0, double Kc, double B1, double B2, double B, double L, ref double x, ref double y)
        {
            double e2, e, rc, z, rho, rhoi, Ix;

            e2 = 1.0 - Math.Pow((1.0 - 1.0 / f), 2);
            e = Math.Sqrt(e2);
            // For this one a, f pair, e and e2 take fixed values instead of being derived from f.
            if (a == 6377298.556 && f == 300.8017)
            {
                e = 0.081472981;
                e2 = 0.006637847;
            }
            // rc is the sphere constant and z the scaled radius; rho gives rhoi, and rhoi = rho
            // when rho < 1 keeps the square root argument non-negative.
            rc = Math.Sqrt(1.0 + e2 * Math.Pow(Math.Cos(B0), 4) / (1.0 - e2));
            z = a * rc * Kc * Math.Sqrt(1.0 - e2) / (1.0 - e2 * Math.Pow(Math.Sin(B0), 2));
            Ix = Math.Tan(Math.PI / 4.0 - B0 / 2) / Math.Pow((1.0 - e * Math.Sin(B0)) / (1.0 + e * Math.Sin(B0)), e / 2.0);
            rho = rc * Math.Sqrt(1.0 - e2) / (Math.Cos(B0) * Math.Sqrt(1.0 - e2 * Math.Pow(Math.Sin(B0), 2)));
            if (rho < 1.0)
                rhoi = rho;
            else
                rhoi = rho + Math.Sqrt(rho * rho - 1) * Math.Sign(B0);
            double t_I = rhoi * Math.Pow(Ix, rc);
            double fi = (rhoi - 1 / rhoi) / 2;
            // fd is the angle whose sine is sin B1 / rho, and Li is the spherical longitude of the
            // origin. uc is the u offset of the centre point, taken as 0 when rho < 1.
            double fd = Math.Asin(Math.Sin(B1) / rho);
            double Li = L0 - Math.Asin(fi * Math.Tan(fd)) / rc;
            double uc;
            if (rho < 1.0)
                uc = 0.0;
            else
                uc = z / rc * Math.Atan(Math.Sqrt(rho * rho - 1) / Math.Cos(B1)) * Math.Sign(B0);

            // q is t_I over the conformal function of B raised to rc; s and t are its
            // half-difference and half-sum with 1/q.
            double q = t_I / Math.Pow(ConformalT(e, B), rc);
            double s = (q - 1.0 / q) / 2.0;
            double t = (q + 1.0 / q) / 2.0;
            double vs = Math.Sin(rc * (L - Li));
            double us = (-vs * Math.Cos(fd) + s * Math.Sin(fd)) / t;
            // v and u are the coordinates on the oblique cylinder. u is then moved by |uc| with
            // the sign of B0, so it is measured from the centre point.
            double v = z * Math.Log((1.0 - us) / (1.0 + us)) / (2.0 * rc);
            double u = z / rc * Math.Atan((s * Math.Cos(fd) + vs * Math.Sin(fd)) / Math.Cos(rc * (L - Li))) - Math.Abs(uc) * Math.Sign(B0);
            // Rotates (u, v) by the angle B2 to give x and y.
            x = u * Math.Cos(B2) - v * Math.Sin(B2);
            y = u * Math.Sin(B2) + v * Math.Cos(B2);
        }

        private const double EOV_B0 = 47.0 + 10.0 / 60;             //高斯球切点纬度（度）
        private const double EOV_L0 = 19.0 + 2.0 / 60 + 54.8584 / 3600; //中央子午线（度）
        private const double EOV_Phi0 = 47.0 + 6.0 / 60;             //斜轴原点在高斯球上的纬度（度）

        /// <summary>
        /// 匈牙利EOV：GRS67椭球经高斯球投影至斜轴墨卡托平面（尺度0.99993，北加200000，东加650000）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FromGRS67toGaussstoEOVplane(double B, double L, ref double x, ref double y)
        {
            double e = 0, n = 0, k = 0, R = 0;
            EOVConst(ref e, ref n, ref k, ref R);
            double chi0 = EOV_Phi0 * Math.PI / 180;
            // Latitude on the Gauss sphere: at B = EOV_B0 this returns asin(sin B0 / n), the value
            // that k was built from in EOVConst.
            double chi = 2 * Math.Atan(k * Math.Pow(1 / ConformalT(e, B), n)) - Math.PI / 2;
            double lam = n * (L - EOV_L0 * Math.PI / 180);
            // Rotates the sphere so the point at EOV_Phi0 on the central meridian becomes the
            // oblique origin. A spherical Mercator with factor 0.99993 and the 200000 and 650000
            // offsets then follows.
            double phiP = Math.Asin(Math.Sin(chi) * Math.Cos(chi0) - Math.Cos(chi) * Math.Sin(chi0) * Math.Cos(lam));
            double lamP = Math.Asin(Math.Cos(chi) * Math.Sin(lam) / Math.Cos(phiP));
            x = 200000 + R * 0.99993 * Math.Log(Math.Tan(Math.PI / 4 + phiP / 2));
            y = 650000 + R * 0.99993 * lamP;
        }

        /// <summary>
        /// 匈牙利EOV反算
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FromGRS67toGaussstoEOVplane_false(double x, double y, ref double B, ref double L)
        {
            double e = 0, n = 0, k = 0, R = 0;
            EOVConst(ref e, ref n, ref k, ref R);
            double chi0 = EOV_Phi0 * Math.PI / 180;
            // Undoes the offsets and the spherical Mercator, then the rotation, then the
            // sphere-to-ellipsoid step with t = (tan(π/4 + chi/2)/k)^(−1/n).
            double phiP = 2 * Math.Atan(Math.Exp((x - 200000) / (R * 0.99993))) - Math.PI / 2;
            double lamP = (y - 650000) / (R * 0.99993);
            double chi = Math.Asin(Math.Cos(chi0) * Math.Sin(phiP) + Math.Sin(chi0) * Math.Cos(phiP) * Math.Cos(lamP));
            double lam = Math.Asin(Math.Cos(phiP) * Math.Sin(lamP) / Math.Cos(chi));
            L = EOV_L0 * Math.PI / 180 + lam / n;
            B = LatFromT(e, Math.Pow(Math.Tan(Math.PI / 4 + chi / 2) / k, -1 / n));
        }

        /// <summary>
        /// Recomputed on every call; a and f are fixed inside, so both EOV functions use only this
        /// ellipsoid.
        /// </summary>
        private static void EOVConst(ref double e, ref double n, ref double k, ref double R)
        {
            double a = 6378160, f = 298.247167427;
            double e2 = 1 - (1 - 1 / f) * (1 - 1 / f);
            double B0 = EOV_B0 * Math.PI / 180;
            e = Math.Sqrt(e2);
            n = Math.Sqrt(1 + e2 * Math.Pow(Math.Cos(B0), 4) / (1 - e2));
            double chi0 = Math.Asin(Math.Sin(B0) / n);
            k = Math.Tan(Math.PI / 4 + chi0 / 2) / Math.Pow(1 / ConformalT(e, B0), n);
            R = a * Math.Sqrt(1 - e2) / (1 - e2 * Math.Sin(B0) * Math.Sin(B0));
        }

        #endregion
    }

    /// <summary>
    /// 卡西尼投影（EPSG 9806）
    /// </summary>
    public class CassiniSoldner
    {
        /// <summary>
        /// The ellipsoid and origin are fixed at construction. m0 is the meridian arc to the origin
        /// latitude, removed in the forward map and added back in the inverse.
        /// </summary>
        private double b0, l0, a, e2, m0;

        /// <summary>
        /// B0、L0原点纬度、经度（弧度），f扁率倒数，a长半轴
        /// </summary>
        public CassiniSoldner(double B0, double L0, double f, double a)
        {
            this.b0 = B0;
            this.l0 = L0;
            this.a = a;
            this.e2 = 1 - (1 - 1 / f) * (1 - 1 / f);
            this.m0 = Arc(B0);
        }

        private double Arc(double B)
        {
            double e4 = e2 * e2, e6 = e4 * e2;
            // Meridian arc from the equator to B by a series in e2 up to e2³; Arc(0) = 0.
            return a * ((1 - e2 / 4 - 3 * e4 / 64 - 5 * e6 / 256) * B
                - (3 * e2 / 8 + 3 * e4 / 32 + 45 * e6 / 1024) * Math.Sin(2 * B)
                + (15 * e4 / 256 + 45 * e6 / 1024) * Math.Sin(4 * B)
                - 35 * e6 / 3072 * Math.Sin(6 * B));
        }

        /// <summary>
        /// 正算：B、L（弧度）至x（北）、y（东）
        /// </summary>
        public void TransformValue(double B, double L, ref double x, ref double y)
        {
            double A = (L - l0) * Math.Cos(B);
            double T = Math.Pow(Math.Tan(B), 2);
            double C = e2 * Math.Pow(Math.Cos(B), 2) / (1 - e2);
            double v = a / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(B), 2));
            // x is the arc from the origin latitude plus terms in A = (L − l0)·cosB; at B = b0 and
            // L = l0 this gives x = y = 0.
            x = Arc(B) - m0 + v * Math.Tan(B) * (A * A / 2 + (5 - T + 6 * C) * Math.Pow(A, 4) / 24);
            y = v * (A - T * Math.Pow(A, 3) / 6 - (8 - T + 8 * C) * T * Math.Pow(A, 5) / 120);
        }

        /// <summary>
        /// 反算：x（北）、y（东）至B、L（弧度）
        /// </summary>
        public void ReverseValue(double x, double y, ref double B, ref double L)
        {
            double e4 = e2 * e2, e6 = e4 * e2;
            // mu is the rectifying latitude for the arc m0 + x; the e1 series turns it into the
            // foot latitude B1.
            double mu = (m0 + x) / (a * (1 - e2 / 4 - 3 * e4 / 64 - 5 * e6 / 256));
            double e1 = (1 - Math.Sqrt(1 - e2)) / (1 + Math.Sqrt(1 - e2));
            double B1 = mu + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                + 151 * Math.Pow(e1, 3) / 96 * Math.Sin(6 * mu)
                + 1097 * Math.Pow(e1, 4) / 512 * Math.Sin(8 * mu);
            double T1 = Math.Pow(Math.Tan(B1), 2);
            double W2 = 1 - e2 * Math.Pow(Math.Sin(B1), 2);
            double v1 = a / Math.Sqrt(W2);
            double r1 = a * (1 - e2) / Math.Pow(W2, 1.5);
            // D = y/ν1; series in D then correct B1 and give the longitude difference over cos B1.
            double D = y / v1;
            B = B1 - v1 * Math.Tan(B1) / r1 * (D * D / 2 - (1 + 3 * T1) * Math.Pow(D, 4) / 24);
            L = l0 + (D - T1 * Math.Pow(D, 3) / 3 + (1 + 3 * T1) * T1 * Math.Pow(D, 5) / 15) / Math.Cos(B1);
        }
    }
}
