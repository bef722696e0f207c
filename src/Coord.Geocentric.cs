/*
 * Converts coordinates for a geodetic library: it adds or strips a zone-number prefix on the Y
 * coordinate of Gauss projections, converts between geodetic (B, L, H) and Earth-centred Cartesian
 * (X, Y, Z), and routes Cartesian coordinates to a seven-parameter transformation routine chosen
 * by model. The static switches e2formula and helmertformula are shared process-wide and change
 * results for every later call. AddReelNumber and DeleteReelNumber overwrite par.Add as a side
 * effect and, when IsEncrypted is 1, decrypt par before use and re-encrypt it before returning.
 * XtoB takes its longitude from Atn0to360, so L lies in [0, 2π).
 */
using System;
using System.Runtime.CompilerServices;

namespace QUADATIA.CoordLib
{
    public partial class Coord
    {
        /// <summary>
        /// Selects the Cartesian transformation in XtoX for the Bursa and Modensky models: 0 picks
        /// XtoX_Bursa_Simple__, and any other value picks X2XBursa.
        /// </summary>
        public static int helmertformula = 0;
        /// <summary>
        /// Only the value 1 lets BtoX and XtoB use fixed eccentricity constants for three exact (a,
        /// f) pairs; any other value keeps the e² computed from f.
        /// </summary>
        public static int e2formula = 0;

        #region 加、减带号

        /// <summary>
        /// 加带号 
        /// </summary>
        /// <param name="nModel">投影模式</param>
        /// <param name="par"></param>
        /// <param name="dy"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddReelNumber(ProjectionEnum nModel, QUADATIAProjPars par, ref double dy)
        {
            if (IsEncrypted == 1)
                par.Decrypt(par.EncryptionPWD);//解密，使用单元信息

            bool bAdd = false;
            double m;
            int m_Add;
            switch (nModel)
            {
                case ProjectionEnum.Guas3:
                    {
                        bAdd = true;
                        // Lo is in radians and is turned into degrees, then divided by 3 and
                        // rounded. For example, 117° gives zone 39.
                        par.Add = (int)Math.Round(par.Lo * 180 / Math.PI / 3);
                        break;
                    }
                case ProjectionEnum.Guass6:
                    {
                        bAdd = true;
                        // Rounds Lo in degrees plus 3, then does integer division by 6, which
                        // truncates. For example, 117° gives 120/6 = 20, and 111° gives 114/6 =
                        // 19.
                        par.Add = (int)Math.Round(par.Lo * 180 / Math.PI + 3) / 6;
                        break;
                    }
                default:
                    break;
            }

            // Both the projection must be Gauss and the parameter flag bAdd must be set; otherwise
            // dy is left unchanged.
            if (bAdd && par.bAdd)
            {
                m_Add = par.Add;
                // The format pads |dy| to at least seven integer digits with three decimals, and
                // the zone digits are put in front. For example, zone 39 with dy 500000.123 gives
                // "39" + "0500000.123" = 390500000.123.
                m = Convert.ToDouble(m_Add.ToString() + Math.Abs(dy).ToString("##0000000.000"));
                dy = (dy < 0) ? -m : m;
            }

            if (IsEncrypted == 1)
                par.Encrypt(par.EncryptionPWD);
        }
        /// <summary>
        /// 减带号 
        /// </summary>
        /// <param name="nModel"></param>
        /// <param name="par"></param>
        /// <param name="dy"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteReelNumber(ProjectionEnum nModel, QUADATIAProjPars par, ref double dy)
        {
            if (IsEncrypted == 1)
                par.Decrypt(par.EncryptionPWD);

            bool bAdd = false;
            string smy;
            string smid;
            string sm;
            double m;
            int m_Add;
            switch (nModel)
            {
                case ProjectionEnum.Guas3:
                    {
                        bAdd = true;
                        par.Add = (int)Math.Round(par.Lo * 180 / Math.PI / 3);
                        break;
                    }
                case ProjectionEnum.Guass6:
                    {
                        bAdd = true;
                        par.Add = (int)Math.Round(par.Lo * 180 / Math.PI + 3) / 6;
                        break;
                    }
                default:
                    break;
            }

            // A zero zone skips stripping, so dy stays as given.
            if (bAdd && par.bAdd && par.Add != 0)
            {
                m = Math.Abs(dy);
                smy = m.ToString("##0000000.000");
                m_Add = par.Add;
                smid = m_Add.ToString();
                // Drops as many leading characters as the zone number has digits, without checking
                // that they equal the zone. For example, "390500000.123" with zone 39 loses "39"
                // and leaves 500000.123.
                sm = smy.Substring(smid.Length, smy.Length - smid.Length);
                dy = (dy < 0) ? -Convert.ToDouble(sm) : Convert.ToDouble(sm);
            }

            if (IsEncrypted == 1)
                par.Encrypt(par.EncryptionPWD);
        }

        #endregion

        #region 大地坐标（B L H)与空间直角坐标（X，Y，Z）之间的
        /// <summary>
        /// 空间大地坐标（B、L、H）(弧度、米）转为为空间直角坐标（X、Y、Z）（米）
        /// </summary>
        /// <param name="a">椭球长半径</param>
        /// <param name="f">椭球扁率倒数</param>
        /// <param name="B">纬度(弧度)</param>
        /// <param name="L">经度(弧度)</param>
        /// <param name="H">高程</param>
        /// <param name="m_X"></param>
        /// <param name="m_Y"></param>
        /// <param name="m_Z"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BtoX(double a, double f, double B, double L, double H, ref double m_X, ref double m_Y, ref double m_Z)
        {
            // First eccentricity squared from the inverse flattening f: 1 − (1 − 1/f)², which
            // equals 2/f − 1/f².
            double e1 = 1 - Math.Pow(1 - 1 / f, 2);
            if (e2formula == 1)
            {
                // Exact floating-point matches on a and f are needed here; any other pair falls
                // through to the computed value.
                if (a == 6378137 && f == 298.2572236)
                    e1 = 0.0066943799013;
                else if (a == 6378245 && f == 298.3)
                    e1 = 0.006693421622966;
                else if (a == 6378140 && f == 298.257)
                    e1 = 0.006693421622965862;
                else
                {
                    double r = a * ((f - 1) / f);
                    e1 = (a * a - r * r) / (a * a);//第一偏心率
                }
            }
            // N is the prime-vertical radius of curvature at latitude B.
            double N = a / Math.Sqrt(1 - e1 * Math.Pow(Math.Sin(B), 2));
            var h = (N + H) * Math.Cos(B);
            m_X = h * Math.Cos(L);
            m_Y = h * Math.Sin(L);
            // The Z term shrinks N by (1 − e²) because the ellipsoid is flattened at the poles.
            m_Z = (N * (1 - e1) + H) * Math.Sin(B);     //空间直角坐标系 米
        }
        /// <summary>
        /// 空间直角坐标（X、Y、Z）（米）转空间大地坐标（B、L、H）(弧度、米）
        /// </summary>
        /// <param name="A">椭球长半径</param>
        /// <param name="f">椭球扁率倒数</param>
        /// <param name="X">空间直角坐标系X(米)</param>
        /// <param name="Y">空间直角坐标系Y(米)</param>
        /// <param name="Z">空间直角坐标系Z(米)</param>
        /// <param name="B">纬度(弧度)</param>
        /// <param name="L">经度(弧度)</param>
        /// <param name="H">高程</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void XtoB(double A, double f, double X, double Y, double Z, ref double B, ref double L, ref double H)
        {
            // This is the distance from the polar axis in the equatorial plane.
            double mySqrt = Math.Pow(Math.Pow(X, 2) + Math.Pow(Y, 2), 0.5);
            double W = 0, r;

            double B2 = A - A / f;
            double e1 = (A * A - B2 * B2) / (A * A);
            //已知椭球系数
            if (e2formula == 1)
            {
                if (A == 6378137 && f == 298.2572236)
                    e1 = 0.0066943799013;
                else if (A == 6378245 && f == 298.3)
                    e1 = 0.006693421622966;
                else if (A == 6378140 && f == 298.257)
                    e1 = 0.006693421622965862;
                else
                {
                    double b = A * ((f - 1) / f);
                    e1 = (A * A - b * b) / (A * A);
                }
            }

            // Longitude comes from Atn0to360, so a point with X = 0 and Y < 0 gets 3π/2 and not
            // −π/2.
            L = Atn0to360(Y, X);
            B = 0;
            // Fixed-point iteration that starts from B = 0. Each pass recomputes N (held in W) at
            // the previous latitude, then sets B = atan2(Z + N·e²·sin B, p). It stops once
            // successive latitudes differ by no more than 1e-14 rad.
            do
            {
                r = B;
                W = A * Math.Pow(1 - e1 * Math.Pow(Math.Sin(B), 2), -0.5);
                B = Math.Atan2(Z + W * e1 * Math.Sin(r), mySqrt);
            } while (Math.Abs(B - r) > 0.00000000000001);
            W = A * Math.Pow(1 - e1 * Math.Pow(Math.Sin(B), 2), -0.5);
            // Height comes from p / cos B − N, using N evaluated at the converged latitude.
            H = mySqrt / Math.Cos(B) - W;
        }

        #endregion

        #region 四大象限反正切求值
        /// <summary>
        /// 定义一个四大象限反正切求值函数。函数的值域为[0,360度)
        /// </summary>
        /// <param name="Y"></param>
        /// <param name="X"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double Atn0to360(double Y, double X)
        {
            // Each branch maps one region of the plane to [0, 2π). For example, Y = −1 and X = 1
            // give 2π − π/4 = 7π/4. The origin returns 0.
            double A = 0.0;
            if (X > 0)
            {
                if (Y > 0) A = Math.Atan(Y / X); //+0*PI
            }
            else if (X < 0)
            {
                // Both Y signs use the same expression. This gives (π/2, π] for Y ≥ 0 and (π,
                // 3π/2) for Y < 0.
                if (Y >= 0) A = Math.PI + Math.Atan(Y / X);
                else if (Y < 0) A = Math.PI + Math.Atan(Y / X);

            }
            else if (X == 0)
            {
                if (Y == 0) A = 0.0;
                else if (Y != 0)
                {
                    if (Y > 0)
                        A = Math.PI / 2;
                }
            }
            // The X = 0, Y < 0 case is only set here, after the first chain of conditions.
            if (X == 0)
            {
                if (Y < 0)
                    A = 3 * Math.PI / 2;
            }
            if (X > 0)
            {
                if (Y < 0)
                    A = 2 * Math.PI + Math.Atan(Y / X);
                else if (Y == 0)
                    A = 0;
            }
            return A;
        }
        /// <summary>
        /// 定义一个四大象限反正切求值函数。函数的值域为(-180度，180度]
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double Atn180to180(double Y, double X)
        {
            // First builds an angle in [0, 2π) as Atn0to360 does. Then angles above π are folded
            // into the negative half.
            double A = 0.0;
            if (X > 0)
            {
                if (Y > 0) A = Math.Atan(Y / X);
                else if (Y < 0) A = 2 * Math.PI + Math.Atan(Y / X);
            }
            else if (X < 0)
            {
                if (Y > 0) A = Math.PI + Math.Atan(Y / X);
                else if (Y < 0) A = Math.PI + Math.Atan(Y / X);
                else if (Y == 0) A = Math.PI;
            }
            else if (X == 0)
            {
                if (Y > 0)
                    A = Math.PI / 2;
                else if (Y < 0)
                    A = 3 * Math.PI / 2;
            }
            // For example, Y = −1 and X = −1 first give 5π/4, which becomes −3π/4. The value π
            // itself, from X < 0 and Y = 0, is kept.
            if (A > Math.PI)
                A = -(2 * Math.PI - A);
            return A;
        }

        /// <summary>
        /// 定义一个四大象限反正切求值函数。函数的值域为[-90度，90),即第一，四象限
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double Atn90to90(double Y, double X)
        {
            // For X ≠ 0 the result is atan(Y/X) in (−π/2, π/2), so points in quadrants II and III
            // fold onto IV and I. For example, Y = 1 and X = −1 give −π/4. X = 0 gives ±π/2 by the
            // sign of Y, and the origin gives 0.
            double A = 0.0;
            if (X == 0)
            {
                if (Y > 0)
                    A = Math.PI / 2;
                if (Y < 0)
                    A = -Math.PI / 2;
            }
            else
                A = Math.Atan(Y / X);
            return A;
        }

        #endregion
        #region 布尔莎等转换计算
        /// <summary>
        /// 通用7参转换，旧方法：计算的值是用布沙模型得到的七参转换方法代替
        /// </summary>
        /// <param name="nModel">转换模型</param>
        /// <param name="sPar"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="Z"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void XtoX(ConvertEnum nModel, QUADATIASevenPar sPar, ref double X, ref double Y, ref double Z)
        {
            // X, Y and Z are changed in place. The None and PolynomialRegression models, and any
            // enum value not listed, leave them unchanged.
            switch (nModel)
            {
                case ConvertEnum.Bursa:
                    {
                        if (helmertformula == 0)
                            XtoX_Bursa_Simple__(sPar, ref X, ref Y, ref Z);
                        else
                            X2XBursa(sPar, ref X, ref Y, ref Z);
                        break;
                    }
                // Modensky is routed through the same helmertformula choice as Bursa.
                case ConvertEnum.Modensky:
                    {
                        if (helmertformula == 0)
                            XtoX_Bursa_Simple__(sPar, ref X, ref Y, ref Z);
                        else
                            X2XBursa(sPar, ref X, ref Y, ref Z);
                        break;
                    }
                case ConvertEnum.MolodenskiBadekas:
                    XtoX_MolodenskiBadekas(sPar, ref X, ref Y, ref Z);
                    break;
                case ConvertEnum.Onetouch:
                    // Onetouch runs X2XBursa_Inverse and ignores helmertformula.
                    X2XBursa_Inverse(sPar, ref X, ref Y, ref Z);
                    break;
                case ConvertEnum.None:
                    break;
                case ConvertEnum.PolynomialRegression:
                    break;
            }
        }
        #endregion
    }

}
