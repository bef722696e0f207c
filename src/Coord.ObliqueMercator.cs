/*
 * Converts between geodetic latitude and longitude and the plane coordinates of an oblique
 * Mercator projection, in both directions, and also inverts a spherical Mercator. All angles are
 * in radians, and each method returns its results through ref parameters. The oblique methods
 * share one setup. From a, f, B0, Kc and B1 they derive rc, z, a constant (t_I or H) and a shifted
 * central longitude, then map through hyperbolic and circular functions, while B2 rotates the
 * plane axes. When B1 is within 1e-6 of π/2, the Hotine methods use a conformal-sphere formula
 * instead.
 */
using System;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// 坐标变换类中各常用算法的集合1.0.0
    /// </summary>
    public partial class Coord
    {
        /// <summary>
        /// 路线坐标转大地坐标
        /// </summary>
        /// <param name="x">里程</param>
        /// <param name="y">偏移量</param>
        /// <param name="a">椭球体长轴半径</param>
        /// <param name="f">椭球体扁率倒数</param>
        /// <param name="L">待求经度</param>
        public static void Mecator_Oblique_xtoB(double a, double f, double B0, double L0, double Kc, double B1, double B2, double x, double y, ref double B, ref double L)  //墨卡托斜轴
        {

            double e2, e, rc, z, rho, rhoi, Ix;

            // e2 = 1 − (1 − 1/f)² = 2/f − 1/f²; for f = 298.257223563 this gives about 0.0066944.
            e2 = 1.0 - Math.Pow((1.0 - 1.0 / f), 2);  //e2为椭球第一偏心率的平方
            e = Math.Sqrt(e2);
            // For this single exact a and f pair, fixed rounded values replace the computed e and
            // e2; the test is exact double equality, so any other value keeps the computed pair.
            if (a == 6377298.556 && f == 300.8017)
            {
                e = 0.081472981;
                e2 = 0.006637847;
            }
            // rc = sqrt(1 + e2·cos⁴B0/(1 − e2)); at B0 = 0 it reduces to 1/sqrt(1 − e2).
            rc = Math.Sqrt(1.0 + e2 * Math.Pow(Math.Cos(B0), 4) / (1.0 - e2));
            // z is the radius at B0 scaled by Kc and rc; every later angle-to-distance step
            // multiplies or divides by z/rc.
            z = a * rc * Kc * Math.Sqrt(1.0 - e2) / (1.0 - e2 * Math.Pow(Math.Sin(B0), 2));

            Ix = Math.Tan(Math.PI / 4.0 - B0 / 2) / Math.Pow((1.0 - e * Math.Sin(B0)) / (1.0 + e * Math.Sin(B0)), e / 2.0);

            // At B0 = 0, rho = rc·sqrt(1 − e2)/1 = 1, so the else branch below runs and gives rhoi
            // = 1 + 0 = 1; at B0 = ±π/2, cos(B0) in the denominator is zero.
            rho = rc * Math.Sqrt(1.0 - e2) / (Math.Cos(B0) * Math.Sqrt(1.0 - e2 * Math.Pow(Math.Sin(B0), 2)));
            // Below 1, sqrt(rho² − 1) would be NaN, so rho is kept as is; otherwise Math.Sign(B0)
            // picks the root for the hemisphere of B0, and at B0 = 0 Sign is 0.
            if (rho < 1.0)
              rhoi = rho;
            else
              rhoi = rho + Math.Sqrt(rho * rho - 1) * Math.Sign(B0);
            double t_I = rhoi * Math.Pow(Ix, rc);
            // fi = (rhoi − 1/rhoi)/2 is sinh(ln rhoi); with rhoi = 1 it is 0, so Li equals L0.
            double fi = (rhoi - 1 / rhoi) / 2;
            // Asin needs |sin(B1)/rho| ≤ 1, otherwise fd and every result become NaN.
            double fd = Math.Asin(Math.Sin(B1) / rho);
            double Li = L0 - Math.Asin(fi * Math.Tan(fd)) / rc;
            double uc;
            // uc is a distance along u that is added below with the sign of B0; it is zero
            // whenever rho < 1.
            if (rho < 1.0)
                uc = 0.0;
            else
                uc = z / rc * Math.Atan(Math.Sqrt(rho * rho - 1) / Math.Cos(B1)) * Math.Sign(B0);

            //  第二步
            double v = y * Math.Cos(B2) - x * Math.Sin(B2);
            double u = x * Math.Cos(B2) + y * Math.Sin(B2) + Math.Abs(uc) * Math.Sign(B0);
            // The constant is e to 14 decimals, so c is close to exp(−rc·v/z); s and ci are its
            // hyperbolic sine and cosine, and v = 0 gives c = 1, s = 0, ci = 1.
            double c = Math.Pow(2.71828182845904, -1.0 * rc * v / z);
            double s = (c - 1.0 / c) / 2.0;
            double ci = (c + 1.0 / c) / 2.0;
            double vs = Math.Sin(rc * u / z);

            double si = (vs * Math.Cos(fd) + s * Math.Sin(fd)) / ci;

            // M needs |si| < 1; chi = π/2 − 2·atan(M) then turns it into a conformal latitude.
            double M = Math.Pow(t_I / Math.Sqrt((1.0 + si) / (1.0 - si)), 1.0 / rc);

            double chi = Math.PI / 2.0 - 2.0 * Math.Atan(M);
            // Series from conformal latitude chi to geodetic latitude, with coefficients in powers
            // of e2 such as 1/2, 5/24, 1/12 and 13/360 for sin 2chi; terms beyond e2⁴ are dropped.
            B = chi
                + Math.Sin(2.0 * chi) * (0.5 * e2 + 0.20833333333333334 * Math.Pow(e2, 2) + 0.08333333333333333 * Math.Pow(e2, 3) + 0.03611111111111111 * Math.Pow(e2, 4))
                + Math.Sin(4.0 * chi) * (0.14583333333333334 * Math.Pow(e2, 2) + 0.12083333333333333 * Math.Pow(e2, 3) + 0.07039930555555556 * Math.Pow(e2, 4))
                + Math.Sin(6.0 * chi) * (0.058333333333333334 * Math.Pow(e2, 3) + 0.07232142857142858 * Math.Pow(e2, 4))
                + Math.Sin(8.0 * chi) * (0.026531498015873015 * Math.Pow(e2, 4));

            // 第三步
            L = Li - Math.Atan((s * Math.Cos(fd) - vs * Math.Sin(fd)) / Math.Cos(rc * u / z)) / rc;
        }

        /// <summary>
        /// Forward conversion from geodetic B, L to oblique Mercator x, y, with the same setup as
        /// Mecator_HotineOblique_xtoB, whose u and v undo the B2 rotation applied here.
        /// </summary>
        public static void Mecator_HotineOblique_Btox(double a, double f, double B0, double L0, double Kc,
            double B1, double B2, double B, double L, ref double x, ref double y)  //墨卡托-霍梯纳斜轴
        {
            double e2, e, x1, y1;

            e2 = 1.0 - Math.Pow((1.0 - 1.0 / f), 2);  //e2为椭球第一偏心率的平方
            e = Math.Sqrt(e2);
            // Only when e2formula is 1: the fixed pair for this ellipsoid is used, or else e2 is
            // taken from the semi-minor axis rb = a(1 − 1/f), which equals the formula above up to
            // rounding.
            if (e2formula == 1)
            {
                if (a == 6377298.556 && f == 300.8017)
                {
                    e = 0.081472981;
                    e2 = 0.006637847;
                }
                else
                {
                    double rb = a * ((f - 1.0) / f);  //椭球短半轴
                    e2 = (a * a - rb * rb) / (a * a);
                }
            }

            // B1 within 1e-6 rad of π/2 takes the conformal-sphere route, where Kc and B2 are not
            // read.
            if (Math.Abs(B1 - Math.PI / 2) < 0.000001)
            {
                // e is re-derived so that it matches whichever e2 was set above.
                e = Math.Sqrt(e2);
                double R = a * Math.Sqrt(1.0 - e2) / (1.0 - e2 * Math.Pow(Math.Sin(B0), 2));
                double alpha = Math.Sqrt(1.0 + e2 * Math.Pow(Math.Cos(B0), 4) / (1.0 - e2));
                double b0 = Math.Asin(Math.Sin(B0) / alpha);
                // K makes the sphere latitude for B = B0 come out as b0, so S at B0 gives b = b0.
                double K = Math.Log(Math.Tan(Math.PI / 4.0 + b0 / 2.0)) - alpha * Math.Log(Math.Tan(Math.PI / 4.0 + B0 / 2.0))
                    + alpha * e / 2.0 * Math.Log((1.0 + e * Math.Sin(B0)) / (1.0 - e * Math.Sin(B0)));
                double S = alpha * Math.Log(Math.Tan(Math.PI / 4.0 + B / 2.0))
                    - alpha * e / 2.0 * Math.Log((1.0 + e * Math.Sin(B)) / (1.0 - e * Math.Sin(B))) + K;
                // 2·(atan(e^S) − π/4) inverts S = ln tan(π/4 + b/2).
                double b = 2.0 * (Math.Atan(Math.Pow(Math.E, S)) - Math.PI / 4.0);
                double l = alpha * (L - L0);
                // lb and bb are the longitude and latitude on the sphere rotated about b0; at b =
                // b0 and l = 0 both are 0, so the origin maps to x = y = 0.
                double lb = Math.Atan(Math.Sin(l) / (Math.Sin(b0) * Math.Tan(b) + Math.Cos(b0) * Math.Cos(l)));
                double bb = Math.Asin(Math.Cos(b0) * Math.Sin(b) - Math.Sin(b0) * Math.Cos(b) * Math.Cos(l));
                y = R * lb;
                // x is the spherical Mercator northing R·atanh(sin bb) of the rotated latitude,
                // and y is the arc length R·lb.
                x = R / 2.0 * Math.Log((1.0 + Math.Sin(bb)) / (1.0 - Math.Sin(bb)));
            }
            else
            {
                double rc = Math.Sqrt(1.0 + e2 * Math.Pow(Math.Cos(B0), 4) / (1.0 - e2));
                double z = a * rc * Kc * Math.Sqrt(1.0 - e2) / (1.0 - e2 * Math.Pow(Math.Sin(B0), 2));
                double Iz = Math.Tan(Math.PI / 4.0 - B0 / 2.0) / Math.Pow((1.0 - e * Math.Sin(B0)) / (1.0 + e * Math.Sin(B0)), e / 2.0);
                double rho = rc * Math.Sqrt(1.0 - e2) / (Math.Cos(B0) * Math.Sqrt(1.0 - e2 * Math.Pow(Math.Sin(B0), 2)));
                double fd;

                // fd here holds what Mecator_Oblique_xtoB calls rhoi, and cc holds its fd.
                if (rho < 1.0)
                    fd = rho;
                else
                    fd = rho + Math.Sqrt(rho * rho - 1) * Math.Sign(B0);

                double H = fd * Math.Pow(Iz, rc);
                double cj = (fd - 1 / fd) / 2;
                double cc = Math.Asin(Math.Sin(B1) / rho);
                double L0i = L0 - Math.Asin(cj * Math.Tan(cc)) / rc;
                double Ix = Math.Tan(Math.PI / 4.0 - B / 2.0) / Math.Pow((1.0 - e * Math.Sin(B)) / (1.0 + e * Math.Sin(B)), e / 2.0);
                // q relates the isometric term Ix^rc of B to H; s and t are (q − 1/q)/2 and (q +
                // 1/q)/2, the sinh and cosh of ln q.
                double q = H / Math.Pow(Ix, rc);
                double s = (q - 1.0 / q) / 2.0;
                double t = (q + 1.0 / q) / 2.0;
                double l = Math.Sin(rc * (L - L0i));
                double f1 = (-1.0 * l * Math.Cos(cc) + s * Math.Sin(cc)) / t;
                // z/(2rc)·ln((1 − f1)/(1 + f1)) equals −(z/rc)·atanh(f1), so f1 = 0 gives y1 = 0.
                y1 = z * Math.Log((1.0 - f1) / (1.0 + f1)) / (2.0 * rc);
                x1 = z / rc * Math.Atan((s * Math.Cos(cc) + l * Math.Sin(cc)) / Math.Cos(rc * (L - L0i)));

                // Rotates (x1, y1) by B2; B2 = 0 leaves x = x1 and y = y1.
                y = y1 * Math.Cos(B2) + x1 * Math.Sin(B2);
                x = x1 * Math.Cos(B2) - y1 * Math.Sin(B2);
            }
            return;
        }

        public static void Mecator_HotineOblique_xtoB(double a, double f, double B0, double L0, double Kc,
            double B1, double B2, double x, double y, ref double B, ref double L)  //墨卡托-霍梯纳斜轴
        {
            double e2, e;

            e2 = 1.0 - Math.Pow((1.0 - 1.0 / f), 2);  //e2为椭球第一偏心率的平方
            e = Math.Sqrt(e2);
            if (e2formula == 1 && a == 6377298.556 && f == 300.8017)
            {
                e = 0.081472981;
                e2 = 0.006637847;
            }

            // Inverts the forward sphere route: lb and bb come from the plane, then b and l from
            // the reverse rotation about b0.
            if (Math.Abs(B1 - Math.PI / 2) < 0.000001)
            {
                double R = a * Math.Sqrt(1.0 - e2) / (1.0 - e2 * Math.Pow(Math.Sin(B0), 2));
                double alpha = Math.Sqrt(1.0 + e2 * Math.Pow(Math.Cos(B0), 4) / (1.0 - e2));
                double b0 = Math.Asin(Math.Sin(B0) / alpha);
                double K = Math.Log(Math.Tan(Math.PI / 4.0 + b0 / 2.0)) - alpha * Math.Log(Math.Tan(Math.PI / 4.0 + B0 / 2.0))
                    + alpha * e / 2.0 * Math.Log((1.0 + e * Math.Sin(B0)) / (1.0 - e * Math.Sin(B0)));
                double lb = y / R;
                double bb = 2.0 * (Math.Atan(Math.Exp(x / R)) - Math.PI / 4.0);
                double b = Math.Asin(Math.Cos(b0) * Math.Sin(bb) + Math.Sin(b0) * Math.Cos(bb) * Math.Cos(lb));
                double l = Math.Atan(Math.Sin(lb) / (Math.Cos(b0) * Math.Cos(lb) - Math.Sin(b0) * Math.Tan(bb)));
                L = L0 + l / alpha;
                B = b;

                // Fixed-point iteration starting at B = b; it has no iteration cap and stops only
                // when two successive values differ by at most 1e-14 rad.
                double Bi;
                do
                {
                    Bi = B;
                    double S = (Math.Log(Math.Tan(Math.PI / 4.0 + b / 2.0)) - K) / alpha
                        + e * Math.Log(Math.Tan(Math.PI / 4.0 + Math.Asin(e * Math.Sin(Bi)) / 2.0));
                    B = 2.0 * Math.Atan(Math.Exp(S)) - Math.PI / 2.0;
                } while (Math.Abs(B - Bi) > 1e-14);
            }

            else
            {
                double rc = Math.Sqrt(1.0 + e2 * Math.Pow(Math.Cos(B0), 4) / (1.0 - e2));
                double z = a * rc * Kc * Math.Sqrt(1.0 - e2) / (1.0 - e2 * Math.Pow(Math.Sin(B0), 2));
                double Iz = Math.Tan(Math.PI / 4.0 - B0 / 2.0) / Math.Pow((1.0 - e * Math.Sin(B0)) / (1.0 + e * Math.Sin(B0)), e / 2.0);

                double rho = rc * Math.Sqrt(1.0 - e2) / (Math.Cos(B0) * Math.Sqrt(1.0 - e2 * Math.Pow(Math.Sin(B0), 2)));
                double fd;
                if (rho < 1.0)
                   fd = rho;
                else
                   fd = rho + Math.Sqrt(rho * rho - 1) * Math.Sign(B0);

                double H = fd * Math.Pow(Iz, rc);
                double cj = (fd - 1 / fd) / 2.0;
                double c = Math.Asin(Math.Sin(B1) / rho);
                double L0i = L0 - Math.Asin(cj * Math.Tan(c)) / rc;

                // u and v undo the B2 rotation of the forward method and recover its x1 and y1.
                double v = y * Math.Cos(B2) - x * Math.Sin(B2);
                double u = x * Math.Cos(B2) + y * Math.Sin(B2);
                double q = Math.Pow(2.71828182845904, -1.0 * rc * v / z);
                double s = (q - 1.0 / q) / 2.0;
                double t = (q + 1.0 / q) / 2.0;
                double vs = Math.Sin(rc * u / z);
                double us = (vs * Math.Cos(c) + s * Math.Sin(c)) / t;
                double M = Math.Pow(H / Math.Sqrt((1.0 + us) / (1.0 - us)), 1.0 / rc);

                double chi = Math.PI / 2.0 - 2.0 * Math.Atan(M);
                // Same conformal-to-geodetic series as in Mecator_Oblique_xtoB.
                B = chi
                    + Math.Sin(2.0 * chi) * (0.5 * e2 + 0.20833333333333334 * Math.Pow(e2, 2) + 0.08333333333333333 * Math.Pow(e2, 3) + 0.03611111111111111 * Math.Pow(e2, 4))
                    + Math.Sin(4.0 * chi) * (0.14583333333333334 * Math.Pow(e2, 2) + 0.12083333333333333 * Math.Pow(e2, 3) + 0.07039930555555556 * Math.Pow(e2, 4))
                    + Math.Sin(6.0 * chi) * (0.058333333333333334 * Math.Pow(e2, 3) + 0.07232142857142858 * Math.Pow(e2, 4))
                    + Math.Sin(8.0 * chi) * (0.026531498015873015 * Math.Pow(e2, 4));

                L = L0i - Math.Atan((s * Math.Cos(c) - vs * Math.Sin(c)) / Math.Cos(rc * u / z)) / rc;
            }
        }
          

        /// <summary>
        /// Inverse spherical Mercator on radius R, where x is the northing and y the easting,
        /// offset by FN and FE; B0 is not read.
        /// </summary>
        public static void Web_Mecator_xtoB(double B0, double L0, double FN, double FE, double R, double x, double y, ref double B, ref double L)     //墨卡托投影
        {            
            double a;
            //纵向推算纬度（第一步）
            a = (FN - x) / R;
                // π/2 − 2·atan(exp((FN − x)/R)); x = FN gives B = π/2 − 2·π/4 = 0.
                B = Math.PI / 2 - 2 * (Math.Atan(Math.Exp(a)));

            //横向推算经度（第二步）
            L = (y - FE) / R + L0;
            // L is not wrapped into any range.
            return;
        }


       
        };
}
