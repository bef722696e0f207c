/*
 * Evaluates height-anomaly models at a point and fits the constant model to sample points.
 * HeightFix moves the coordinates to the parameter origin X0, Y0 and then picks the formula by
 * model. ConstantFit builds a parameter object whose A and origin follow the same conventions,
 * including the sign flip controlled by processingmode.
 */
using System;
using System.Runtime.CompilerServices;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// 高程异常计算
    /// </summary>
    public partial class Coord
    {
        ///<summary>
        /// 拟合模型在x、y处的高程异常（一步法为到X0、Y0距离r的A + B·r + C·r²）
        ///</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double HeightFix(HFixEnum Model, ZHDHFixPar par, double x, double y)
        {
            if (IsEncrypted == 1)
            {
                par.Decrypt(par.EncryptionPWD);
            }
            // The shift happens before every model, so Pane, Curve and OneStep coefficients refer
            // to offsets from X0, Y0; the constant model does not use x and y.
            x -= par.X0;
            y -= par.Y0;
            switch (Model)
            {
                case HFixEnum.Constant:
                    // Mirrors ConstantFit: with processingmode nonzero, ConstantFit stores −mean
                    // and this line returns −A. A fitted mean of 2.5 therefore comes back as 2.5
                    // in either mode.
                    return processingmode != 0 ? -par.A : par.A;
                case HFixEnum.Pane:
                    return par.A + par.B * x + par.C * y;
                case HFixEnum.Curve:
                    return par.A + par.B * x + par.C * y + par.D * x * x + par.E * y * y + par.F * x * y;
                case HFixEnum.OneStep:
                    double r = Math.Sqrt(x * x + y * y);
                    return par.A + par.B * r + par.C * r * r;
                default:
                    return 0;
            }
        }

        ///<summary>
        /// 经纬度拟合面在B、L（弧度）处的高程异常：B - X0、L - Y0的六参数曲面
        ///</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double HeightFix_JD(HFixEnum Model, ZHDHFixPar par, double B, double L)
        {
            // B and L fill the x and y slots of the Curve surface, so X0, Y0 and the coefficients
            // must be in radians.
            return HeightFix(HFixEnum.Curve, par, B, L);
        }

        ///<summary>
        /// TGO高程异常：-(H0 + Kb·1e-6·(x - N0) + Kl·1e-6·(y - E0))
        ///</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double TGOHeightFix(ZHDTGOHFixPar par, double x, double y)
        {
            // Kb and Kl are scaled by 1e-6 per metre of offset. Example: H0 = 1, Kb = 2, x − N0 =
            // 1000 and Kl = 0 give −(1 + 0.002) = −1.002.
            return -(par.H0 + par.Kb * 1e-6 * (x - par.N0) + par.Kl * 1e-6 * (y - par.E0));
        }

        ///<summary>
        /// 自由高程异常：H0 + Kb·(B - B0) + Kl·(L - L0)，B、L为弧度
        ///</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double FourParHeightFix(QUADATIAFreeHFixPar par, double B, double L)
        {
            // No unit scaling here: Kb and Kl act per radian of B − B0 and L − L0.
            return par.H0 + par.Kb * (B - par.B0) + par.Kl * (L - par.L0);
        }

        /// <summary>
        /// 常数拟合（原点取末点，处理模式非0时拟合H - Z）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ZHDHFixPar ConstantFit(QUADATIACalusH[] pXYZArray, ref double rms, ref double sigma, ref Algorithm.Matrix D)
        {
            int n = pXYZArray.Length;
            double mean = 0;
            for (int i = 0; i < n; i++)
                mean += pXYZArray[i].Z - pXYZArray[i].H;
            // At least one point is needed: an empty array gives a NaN mean here and then throws
            // at pXYZArray[n − 1].
            mean /= n;
            double vv = 0;
            for (int i = 0; i < n; i++)
                vv += Math.Pow(pXYZArray[i].Z - pXYZArray[i].H - mean, 2);
            // rms divides by n and sigma by n − 1 (sigma is 0 for a single point); D holds
            // sigma²/n. Example: Z − H values of 1, 2, 3 give mean 2, vv 2, rms 0.8165, sigma 1
            // and D 1/3.
            rms = Math.Sqrt(vv / n);
            sigma = n - 1 != 0 ? Math.Sqrt(vv / (n - 1)) : 0;
            D = new Algorithm.Matrix(1, 1);
            D.SetElement(0, 0, sigma * sigma / n);
            ZHDHFixPar par = new ZHDHFixPar();
            par.A = processingmode != 0 ? -mean : mean;
            par.X0 = pXYZArray[n - 1].X;
            par.Y0 = pXYZArray[n - 1].Y;
            return par;
        }
    }
}
