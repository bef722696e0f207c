/*
 * Estimates a four-parameter plane transform (translation DX, DY, rotation T, scale K) that maps
 * source points SX, SY onto destination points DX, DY. Rotation and scale come in closed form from
 * coordinates centred on their means. Translation is then solved by LeastSquareSolve on the
 * residuals left after rotating and scaling each source point. fPar is written only when that
 * solve returns non-zero, and is reset if any parameter is zero.
 */
using System;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// 逆算坐标系转换参数
    /// </summary>
    public partial class Coord
    {

        /// <summary>
        /// 逆算坐标系转换参数  fPar
        /// </summary>
        /// <param name="pFourArray">输入,四参数算法的需要大地坐标系坐标数组</param>
        /// <param name="nNum">输入,点数</param>
        /// <param name="fPar">输出,坐标系转换参数</param>
        public static bool GetFourPar(QUADATIACalusFour[] pFourArray, int nNum, ref QUADATIAFourPar fPar)
        {
            double rotation, scale;

            double meanSX = 0.0, meanDX = 0.0, meanDY = 0.0, meanSY = 0.0, sumDYSX = 0.0, sumSYDX = 0.0, sumSXDX = 0.0, sumSYDY = 0.0, sumSXSX = 0.0, sumSYSY = 0.0, numerator, denominator, squareSum;
            int i;
            double[] DA;
            double[] DL;
            double[] DATA;
            int hang, lie;

            // At least two point pairs are required, and only the first nNum entries of pFourArray
            // are read.
            if (nNum < 2)
            {
                return false;
            }

            QUADATIACalusFour[] centered = new QUADATIACalusFour[nNum];

            #region 1.计算平均值，中心点


            for (i = 0; i < nNum; i++)
            {
                meanSX += pFourArray[i].SX;
                meanDX += pFourArray[i].DX;
                meanDY += pFourArray[i].DY;
                meanSY += pFourArray[i].SY;
            }

            meanSX /= nNum;
            meanDX /= nNum;
            meanDY /= nNum;
            meanSY /= nNum;

            #endregion

            #region 2.计算近似值

            // Centring removes the translation, so the sums below depend only on rotation and
            // scale.
            for (i = 0; i < nNum; i++)
            {
                centered[i].DX = pFourArray[i].DX - meanDX;
                centered[i].DY = pFourArray[i].DY - meanDY;
                centered[i].SX = pFourArray[i].SX - meanSX;
                centered[i].SY = pFourArray[i].SY - meanSY;
            }
            #endregion

            #region 3.计算初值列向量

            for (i = 0; i < nNum; i++)
            {
                sumDYSX += centered[i].DY * centered[i].SX;
                sumSYDX += centered[i].SY * centered[i].DX;
                sumSXDX += centered[i].SX * centered[i].DX;
                sumSYDY += centered[i].SY * centered[i].DY;
                sumSXSX += centered[i].SX * centered[i].SX;
                sumSYSY += centered[i].SY * centered[i].SY;
            }
            // numerator gathers cross terms and denominator dot terms; for example sources
            // (1,0),(-1,0) and targets (1,1),(-1,-1) give numerator 2, denominator 2 and squareSum
            // 2, so rotation = atan2(2,2) = π/4 and scale = √8/2 = √2.
            numerator = sumDYSX - sumSYDX;
            denominator = sumSXDX + sumSYDY;
            squareSum = sumSXSX + sumSYSY;
            // A zero dot sum, as for an exact quarter-turn, or all sources at their mean, ends the
            // fit with false.
            if (denominator == 0 || squareSum == 0)
            {
                return false;
            }
            rotation = Math.Atan2(numerator, denominator);
            scale = Math.Sqrt(numerator * numerator + denominator * denominator) / squareSum;
            #endregion

            #region 4.平差计算

            // Each point gives two equations whose only unknowns are the two translations, so its
            // 2x2 block of DA is the identity and its DL entries are the uncentred residuals.
            hang = nNum * 2;
            lie = 2;
            DA = new double[hang * lie];//误差方程系数阵
            DL = new double[hang];//误差方程常数项
            DATA = new double[hang * hang];
            for (i = 0; i < nNum; i++)
            {
                DA[i * 4] = 1;
                DA[i * 4 + 1] = 0;
                DA[i * 4 + 2] = 0;
                DA[i * 4 + 3] = 1;
                DL[i * 2] = pFourArray[i].DX - pFourArray[i].SX * Math.Cos(rotation) * scale + pFourArray[i].SY * Math.Sin(rotation) * scale;
                DL[i * 2 + 1] = pFourArray[i].DY - pFourArray[i].SY * Math.Cos(rotation) * scale - pFourArray[i].SX * Math.Sin(rotation) * scale;
            }
            // The translation is read from the first two entries of DL after the call; on a zero
            // return fPar keeps what it held on entry.
            if (LeastSquareSolve(DA, hang, lie, DL, DATA) != 0)
            {
                fPar.DX = DL[0];
                fPar.DY = DL[1];
                fPar.T = rotation;
                fPar.K = scale;
            }

            #endregion

            // A zero from IsZero on any parameter, including a zero rotation, resets fPar and
            // returns false.
            if (IsZero(fPar.DX) || IsZero(fPar.DY) || IsZero(fPar.T) || IsZero(fPar.K))
            {
                fPar = new QUADATIAFourPar();
                return false;
            }
            return true;
        }
    }
}
