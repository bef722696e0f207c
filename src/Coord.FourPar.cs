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
            double a, f;

            double x = 0.0, y = 0.0, z = 0.0, r = 0.0, aa = 0.0, ab = 0.0, ac = 0.0, ad = 0.0, ae = 0.0, af = 0.0, ag, ah, ai;
            int i;
            double[] DA;
            double[] DL;
            double[] DATA;
            int hang, lie;

            if (nNum < 2)
            {
                return false;
            }

            QUADATIACalusFour[] pArrayFour = new QUADATIACalusFour[nNum];

            #region 1.计算平均值，中心点


            for (i = 0; i < nNum; i++)
            {
                x += pFourArray[i].SX;
                y += pFourArray[i].DX;
                z += pFourArray[i].DY;
                r += pFourArray[i].SY;
            }

            x /= nNum;
            y /= nNum;
            z /= nNum;
            r /= nNum;

            #endregion

            #region 2.计算近似值

            for (i = 0; i < nNum; i++)
            {
                pArrayFour[i].DX = pFourArray[i].DX - y;
                pArrayFour[i].DY = pFourArray[i].DY - z;
                pArrayFour[i].SX = pFourArray[i].SX - x;
                pArrayFour[i].SY = pFourArray[i].SY - r;
            }
            #endregion

            #region 3.计算初值列向量

            for (i = 0; i < nNum; i++)
            {
                aa += pArrayFour[i].DY * pArrayFour[i].SX;
                ab += pArrayFour[i].SY * pArrayFour[i].DX;
                ac += pArrayFour[i].SX * pArrayFour[i].DX;
                ad += pArrayFour[i].SY * pArrayFour[i].DY;
                ae += pArrayFour[i].SX * pArrayFour[i].SX;
                af += pArrayFour[i].SY * pArrayFour[i].SY;
            }
            ag = aa - ab;
            ah = ac + ad;
            ai = ae + af;
            if (ah == 0 || ai == 0)
            {
                return false;
            }
            a = Math.Atan2(ag, ah);
            f = Math.Sqrt(ag * ag + ah * ah) / ai;
            #endregion

            #region 4.平差计算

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
                DL[i * 2] = pFourArray[i].DX - pFourArray[i].SX * Math.Cos(a) * f + pFourArray[i].SY * Math.Sin(a) * f;
                DL[i * 2 + 1] = pFourArray[i].DY - pFourArray[i].SY * Math.Cos(a) * f - pFourArray[i].SX * Math.Sin(a) * f;
            }
            if (LeastSquareSolve(DA, hang, lie, DL, DATA) != 0)
            {
                fPar.DX = DL[0];
                fPar.DY = DL[1];
                fPar.T = a;
                fPar.K = f;
            }

            #endregion

            if (IsZero(fPar.DX) || IsZero(fPar.DY) || IsZero(fPar.T) || IsZero(fPar.K))
            {
                fPar = new QUADATIAFourPar();
                return false;
            }
            return true;
        }
    }
}
