/*
 * Converts projected plane coordinates back to geodetic latitude and longitude for a range of map
 * projections, and also carries forward Gauss and Mercator formulas. The dispatcher xtoB prepares
 * the parameter block and the plane coordinates, then hands them to one per-projection inverse
 * routine. When IsEncrypted is 1, par is decrypted first and re-encrypted before each return.
 * Gauss_Btox reads the shared static expandmethod to decide how ellipsoid expansion parameters are
 * initialised, so that field must be set before calling it.
 */
using System;
namespace QUADATIA.CoordLib
{
    public partial class Coord
    {
        /// <summary>
        /// Shared by every caller of Gauss_Btox; while it stays unknow, Gauss_Btox initialises
        /// expansion the same way as for expand.
        /// </summary>
        public static ExpandMethod expandmethod = ExpandMethod.unknow;
        /// <summary>
        /// 坐标反算(改写CS前数据已加密)
        /// </summary>
        /// <param name="nModel">投影带计算方式</param>
        /// <param name="ea">地球椭球长半径</param>
        /// <param name="ef">地球椭球扁率</param>
        /// <param name="par">投影参数，除3度带外其余均包含离心率信息，needdata, EF, H, LenUnit, Lo, NF, PH, Scale, StdA, StdB, Add, Ko, Bo, B1, B2, CenterL, Bc</param>
        /// <param name="dx">平面 x坐标</param>
        /// <param name="dy">平面 y坐标</param>
        /// <param name="dh">高程</param>
        /// <param name="dB">B</param>
        /// <param name="dL">L</param>
        /// <param name="dH">H</param>
        /// <param name="bNorth">true:北方向, false:south南方向</param>
        /// <param name="bEast">true:东方向, false:west西方向</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void xtoB(ProjectionEnum nModel, double ea, double ef, QUADATIAProjPars par, double dx, double dy, double dh, ref double dB, ref double dL, ref double dH, bool bNorth, bool bEast)
        {
            // Decrypt must come first, because every later step reads fields of par.
            if (IsEncrypted == 1)
                par.Decrypt(par.EncryptionPWD);

            // The Hungarian case ignores ea, ef and par and only sets dB and dL, leaving dH as the
            // caller passed it. It must re-encrypt par itself because it returns early.
            if (nModel == ProjectionEnum.Hungarian)
            {
                dB = 0;
                dL = 0;
                FromGRS67toGaussstoEOVplane_false(dx, dy, ref dB, ref dL);
                if (IsEncrypted == 1)
                    par.Encrypt(par.EncryptionPWD);
                return;
            }

            // When Add is 0, the zone number is derived from Lo given in radians, and Lo is
            // snapped to that zone's central meridian.
            if (nModel == ProjectionEnum.Guas3)
            {
                if (par.Add == 0)
                {
                    // Example: Lo of 116.4° gives Round(38.8) = 39, so Lo becomes 117°.
                    par.Add = (int)Math.Round(par.Lo * 180 / Math.PI / 3);
                    par.Lo = par.Add * 3 * Math.PI / 180.0;
                }
            }
            else if (nModel == ProjectionEnum.Guass6)
            {
                if (par.Add == 0)
                {
                    par.Add = (int)Math.Round(par.Lo * 180 / Math.PI + 3) / 6;
                    par.Lo = (par.Add * 6 - 3) * Math.PI / 180.0;
                }
            }

            // The axes are flipped before the false offsets are removed, so for a south or west
            // axis NF and EF are subtracted from the negated value.
            if (!bNorth)
                dx = -dx;
            if (!bEast)
                dy = -dy;

            // Web Mercator receives NF and EF as arguments at its own call, so subtracting them
            // here too would apply them twice.
            if (nModel != ProjectionEnum.Web_Mecator)
            {
                dx -= par.NF;
                dy -= par.EF;
            }

            // These four models either take Ko as an argument or use no scale factor, so dividing
            // here would apply the scale twice.
            if (nModel != ProjectionEnum.Mecator_Oblique && nModel != ProjectionEnum.Mecator_Hotine_Oblique
                && nModel != ProjectionEnum.Lambert_1CCP && nModel != ProjectionEnum.Web_Mecator)
            {
                dx /= par.Ko;
                dy /= par.Ko;
            }

            if (nModel == ProjectionEnum.Guas3)
            {
                // The Gauss variants are the only branches that write dH; every other branch
                // leaves dH as the caller supplied it.
                Gauss_xtoB(ea, ef, par.PH, par.Bc, dx, dy, dh, par.Lo, ref dB, ref dL, ref dH);
            }
            else if (nModel == ProjectionEnum.Guass6)
            {
                Gauss_xtoB(ea, ef, par.PH, par.Bc, dx, dy, dh, par.Lo, ref dB, ref dL, ref dH);
            }
            else if (nModel == ProjectionEnum.Guass_Userdefine)
            {
                Gauss_xtoB(ea, ef, par.PH, par.Bc, dx, dy, dh, par.Lo, ref dB, ref dL, ref dH);
            }
            else if (nModel == ProjectionEnum.UTM)
            {
                // UTM and TM_South take no height argument.
                UTM_xtoB(ea, ef, par.PH, par.Bc, dx, dy, par.Lo, ref dB, ref dL);
            }
            else if (nModel == ProjectionEnum.TM_South)
            {
                UTM_South_xtoB(ea, ef, par.PH, par.Bc, dx, dy, par.Lo, ref dB, ref dL);
            }
            else if (nModel == ProjectionEnum.Lambert_1CCP)
            {
                Lambert_CC1SP_xtoB(ea, ef, par.Bo, par.Lo, par.Ko, dx, dy, ref dB, ref dL);
            }
            else if (nModel == ProjectionEnum.Lambert_2CCP)
            {
                Lambert_CC2SP_xtoB(ea, ef, par.Bo, par.Lo, par.B1, par.B2, dx, dy, ref dB, ref dL);
            }
            else if (nModel == ProjectionEnum.Mecator)
            {
                Mercator_xtoB(ea, ef, par.PH, par.Bc, dx, dy, par.Bo, par.Lo, ref dB, ref dL);
            }
            else if (nModel == ProjectionEnum.Oblique_Stereo)
            {
                // Oblique_Stereo and Double_Stereographic share this inverse routine.
                Stereo_Oblique_xtoB(ea, ef, par.Bo, par.Lo, par.Ko, dx, dy, ref dB, ref dL);
            }
            else if (nModel == ProjectionEnum.Mecator_Oblique)
            {
                Mecator_Oblique_xtoB(ea, ef, par.Bo, par.Lo, par.Ko, par.B1, par.B2, dx, dy, ref dB, ref dL);
            }
            else if (nModel == ProjectionEnum.Mecator_Hotine_Oblique)
            {
                Mecator_HotineOblique_xtoB(ea, ef, par.Bo, par.Lo, par.Ko, par.B1, par.B2, dx, dy, ref dB, ref dL);
            }
            else if (nModel == ProjectionEnum.Double_Stereographic)
            {
                Stereo_Oblique_xtoB(ea, ef, par.Bo, par.Lo, par.Ko, dx, dy, ref dB, ref dL);
            }
            else if (nModel == ProjectionEnum.CassiniSoldner)
            {
                // Cassini-Soldner is handled through an object built from the origin and the
                // ellipsoid rather than through a static routine.
                CassiniSoldner m = new CassiniSoldner(par.Bo, par.Lo, ef, ea);
                m.ReverseValue(dx, dy, ref dB, ref dL);
            }
            else if (nModel == ProjectionEnum.Web_Mecator)
            {
                // If nModel matches none of the branches, dB and dL keep whatever values they held
                // on entry.
                Web_Mecator_xtoB(0, par.Lo, par.NF, par.EF, ea, dx, dy, ref dB, ref dL);
            }

            if (IsEncrypted == 1)
                par.Encrypt(par.EncryptionPWD);
        }

        /// <summary>
        /// 描述：高斯投影正算
        /// 参考：88教程书P110
        /// 参数说明：a为长半径，f为扁率倒数，L0为中央子午线经度
        /// m_x为x轴坐标，单位米，m_y为y轴方向，单位米，B、L为测区内的纬度和经度
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Gauss_BL2xy000(double a, double f, double B, double L, double L0, ref double m_x, ref double m_y)
        {
            // f is used as inverse flattening: e2 = 1-(1-1/f)² = 2/f - 1/f². Example: f = 298.257
            // gives e2 ≈ 0.00669.
            double e2 = 1 - (1 - 1 / f) * (1 - 1 / f);
            // x is the second eccentricity squared times cos²B, used in the higher-order terms.
            // All angles are in radians because Math.Cos and Math.Tan are used.
            double x = e2 / (1 - e2) * Math.Pow(Math.Cos(B), 2);
            double l = L - L0;
            double N = a / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(B), 2));
            double n = Math.Cos(B) * l;
            double t = Math.Tan(B);
            // C to G are series coefficients in powers of e2 up to e2⁴, used for the meridian arc
            // length X from the equator to B.
            double C = 1.0 + 3.0 / 4.0 * e2 + 45.0 / 64.0 * Math.Pow(e2, 2) + 175.0 / 256.0 * Math.Pow(e2, 3) + 11025.0 / 16384.0 * Math.Pow(e2, 4);
            double D = -1.0 / 2.0 * (3.0 / 4.0 * e2 + 15.0 / 16.0 * Math.Pow(e2, 2) + 525.0 / 512.0 * Math.Pow(e2, 3) + 2205.0 / 2048.0 * Math.Pow(e2, 4));
            double E = 1.0 / 4.0 * (15.0 / 64.0 * Math.Pow(e2, 2) + 105.0 / 256.0 * Math.Pow(e2, 3) + 2205.0 / 4096.0 * Math.Pow(e2, 4));
            double F = -1.0 / 6.0 * (35.0 / 512 * Math.Pow(e2, 3) + 315.0 / 2048 * Math.Pow(e2, 4));
            double G = 315.0 / 131072 * Math.Pow(e2, 4);
            double X = a * (1 - e2) * (C * B + D * Math.Sin(2 * B) + E * Math.Sin(4 * B) + F * Math.Sin(6 * B) + G * Math.Sin(8 * B));
            m_x = X + 1.0 / 2.0 * N * t * Math.Pow(n, 2) + 1.0 / 24.0 * (5 - Math.Pow(t, 2) + 9 * x + 4 * Math.Pow(x, 2)) * N * t * Math.Pow(n, 4) + 1.0 / 720.0 * (61 - 58 * Math.Pow(t, 2) + Math.Pow(t, 4)) * N * t * Math.Pow(n, 6);
            m_y = N * n + 1.0 / 6.0 * (1 - Math.Pow(t, 2) + x) * N * Math.Pow(n, 3) + 1.0 / 120.0 * (5 - 18 * Math.Pow(t, 2) + Math.Pow(t, 4) + 14 * x - 58 * x * Math.Pow(t, 2)) * N * Math.Pow(n, 5);
        }

        /// <summary>
        /// 描述：高斯投影正算，H0不为0时先按扩展方式改正椭球参数及B、L、H
        /// 参考：88教程书P110
        /// 参数说明：a为长半径，f为扁率倒数，H0、B0为扩展参数，L0为中央子午线经度
        /// m_x为x轴坐标，单位米，m_y为y轴方向，单位米，B、L为测区内的纬度和经度，H为高程
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Gauss_Btox(double a, double f, double H0, double B0, double B, double L, ref double H, double L0, ref double m_x, ref double m_y)
        {
            double e2 = 1 - (1 - 1 / f) * (1 - 1 / f);
            if (e2formula == 1)
                e2 = (a * a - (a * ((f - 1.0) / f)) * (a * ((f - 1.0) / f))) / (a * a);
            // Expansion is used only when H0 is nonzero; otherwise the ellipsoid and B, L, H are
            // used as given.
            if (H0 != 0)
            {
                switch (expandmethod)
                {
                    case ExpandMethod.unknow:
                        InitExpandParameters(a, f, B0, L0, H0, expandmethod);
                        break;
                    case ExpandMethod.translation:
                        // Only the translation method passes the height with its sign reversed.
                        InitExpandParameters(a, f, B0, L0, -H0, expandmethod);
                        break;
                    case ExpandMethod.expand:
                        InitExpandParameters(a, f, B0, L0, H0, expandmethod);
                        break;
                    case ExpandMethod.morph:
                        InitExpandParameters(a, f, B0, L0, H0, expandmethod);
                        break;
                    default:
                        break;
                }
                // InitExpandParameters must run before these getters, which return the deltas for
                // the ellipsoid and the point.
                a += GetExpandDeltaA();
                double flattening = 1.0 / f;
                flattening += GetExpandDeltaInverseF();
                f = 1.0 / flattening;
                // e2 is recomputed from the adjusted a and f whatever e2formula is.
                e2 = (a * a - (a * ((f - 1.0)/f)) * (a * ((f - 1.0)/f))) / (a * a);
                // All three deltas are computed from the unshifted B, L, H before any of them is
                // applied.
                double dB = GetExpandDeltaB(B, L, H);
                double dL = GetExpandDeltaL(B, L, H);
                double dH = GetExpandDeltaH(B, L, H);
                B += dB;
                L += dL;
                // H is a ref parameter, so the caller sees the shifted height. B and L change only
                // locally.
                H = H + dH;
            }
            double A = 1.0 + 3.0 / 4.0 * e2 + 45.0 / 64.0 * Math.Pow(e2, 2) + 175.0 / 256.0 * Math.Pow(e2, 3) + 11025.0 / 16384.0 * Math.Pow(e2, 4);
            double B0e = -1.0 / 2.0 * (3.0 / 4.0 * e2 + 15.0 / 16.0 * Math.Pow(e2, 2) + 525.0 / 512.0 * Math.Pow(e2, 3) + 2205.0 / 2048.0 * Math.Pow(e2, 4));
            double C = 1.0 / 4.0 * (15.0 / 64.0 * Math.Pow(e2, 2) + 105.0 / 256.0 * Math.Pow(e2, 3) + 2205.0 / 4096.0 * Math.Pow(e2, 4));
            double D1 = -1.0 / 6.0 * (35.0 / 512 * Math.Pow(e2, 3) + 315.0 / 2048.0 * Math.Pow(e2, 4));
            double E = 315.0 / 131072 * Math.Pow(e2, 4);
            double l = L - L0;
            double T = Math.Tan(B);
            double n = l * Math.Cos(B);
            double x = e2 / (1 - e2) * Math.Pow(Math.Cos(B), 2);
            double N = a / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(B), 2));
            // This is the same meridian-arc series and Gauss expansion as Gauss_BL2xy000,
            // evaluated on the possibly adjusted ellipsoid and point.
            double X = a * (1 - e2) * (A * B + B0e * Math.Sin(2 * B) + C * Math.Sin(4 * B) + D1 * Math.Sin(6 * B) + E * Math.Sin(8 * B));
            m_x = X + 1.0 / 2.0 * N * T * Math.Pow(n, 2) + 1.0 / 24.0 * (5 - Math.Pow(T, 2) + 9 * x + 4 * Math.Pow(x, 2)) * N * T * Math.Pow(n, 4) + 1.0 / 720.0 * (61 - 58 * Math.Pow(T, 2) + Math.Pow(T, 4)) * N * T * Math.Pow(n, 6);
            m_y = N * n + 1.0 / 6.0 * (1 - Math.Pow(T, 2) + x) * N * Math.Pow(n, 3) + 1.0 / 120.0 * (5 - 18 * Math.Pow(T, 2) + Math.Pow(T, 4) + 14 * x - 58 * x * Math.Pow(T, 2)) * N * Math.Pow(n, 5);
        }

        /// <summary>
        /// Mercator投影(墨卡托投影)
        /// 参数说明：
        /// m_x为x轴坐标，单位米，m_y为y轴方向，单位米，B、L为测区内的纬度L0为中央子午线经度,a为长半径，f为扁率倒数，h、Bc用于改正长半径，B0为原点纬度
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Mercator_Btox(double a, double f, double h, double Bc, double B, double L, double B0, double L0, ref double m_x, ref double m_y)
        {
            double e2 = 1 - (1 - 1 / f) * (1 - 1 / f);
            // a is enlarged for height h using the factor evaluated at latitude Bc. e2 comes from
            // the unadjusted f.
            a += h * (1 - e2 * Math.Pow(Math.Sin(Bc), 2)) / Math.Sqrt(1 - e2);
            double e = Math.Sqrt(1 - (1 - 1 / f) * (1 - 1 / f));
            // r is the radius of the parallel at B0, N(B0)·cosB0, and scales both axes.
            double r = a * Math.Cos(B0) / Math.Sqrt(1 - Math.Pow(e * Math.Sin(B0), 2));
            double q0 = Math.Tan(Math.PI / 4 + B0 / 2) * Math.Pow((1 - e * Math.Sin(B0)) / (1 + e * Math.Sin(B0)), e / 2);
            // Dividing by Math.Log(2.71828182845904) turns this into a natural log, giving the
            // isometric latitude q0 of B0.
            q0 = Math.Log(q0) / Math.Log(2.71828182845904);
            double x0 = -r * q0;
            double q = Math.Tan(Math.PI / 4 + B / 2) * Math.Pow((1 - e * Math.Sin(B)) / (1 + e * Math.Sin(B)), e / 2);
            q = Math.Log(q) / Math.Log(2.71828182845904);

            // When B0 is 0, q0 = ln(1) = 0, so x0 is 0 and both branches give r·q measured from
            // the equator.
            if ((B0 == 0) || Math.Abs(B0) < 1e-12)
            {
                m_x = r * q + x0;
            }
            else
            {
                m_x = r * q;
            }

            // Easting is r times the longitude difference in radians. Example: r = 6378137 and
            // L-L0 = 0.01 give 63781.37 m.
            m_y = r * (L - L0);
        }
    }
}
