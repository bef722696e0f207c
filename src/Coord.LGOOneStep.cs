using System;
using System.Runtime.CompilerServices;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// 坐标转换算法组件
    /// </summary>
    public partial class Coord
    {
        #region lgo 参数求解

        /// <summary>
        /// LGO一步法求解转换参数（与KorEight算法相同）
        /// </summary>
        /// <param name="pKoreaEightArray">同时具备原始坐标与假设坐标的已知点一步数学关系数组</param>
        /// <param name="nNum">已知点个数</param>
        /// <param name="Lat0">当地纬度</param>
        /// <param name="Lon0">当地经度</param>
        /// <param name="kPar">返回KorEight转换参数</param>
        /// <returns>成功返回true，失败返回false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetLGOOneStepPar(ZHDLGOCalusOneStep[] pKoreaEightArray, int nNum,
            double Lat0, double Lon0, ref QUADATIAKoreaEightPar kPar)
        {
            int j = 0;

            double t0 = 0;
            double t1 = 0;
            double t2 = 0;
            double t3 = 0;
            double t4 = 0;
            double t5 = 0;
            double t6 = 0;
            double t7 = 0;
            double t8 = 0;
            double t9 = 0;
            double t10 = 0;
            double t11 = 0;
            double t12 = 0;
            double t13 = 0;
            double t14 = 0;
            double t15 = 0;
            double t16 = 0;
            double t17 = 0;
            double t18 = 0;

            ZHDLGOCalusOneStep[] tPtArray;

            double[] Left, Right, TheFinaArray;

            if (0 == nNum) return false;

            if (1 == nNum)
            {
                //只有一个已知点，只求解平移量

                t1 = pKoreaEightArray[0].DX - pKoreaEightArray[0].SX;
                t2 = pKoreaEightArray[0].DY - pKoreaEightArray[0].SY;
                t3 = 0;
                t0 = 1;
                t4 = pKoreaEightArray[0].SX;
                t5 = pKoreaEightArray[0].SY;

                kPar.DX = t1;
                kPar.DY = t2;
                kPar.T = t3;
                kPar.K = t0;
                kPar.X0 = t4;
                kPar.Y0 = t5;
                kPar.Lat0 = Lat0;
                kPar.Lon0 = Lon0;
            }
            else if (2 == nNum)
            {
                //只有两个已知点，取平均平移量

                t1 = ((pKoreaEightArray[0].DX - pKoreaEightArray[0].SX) + (pKoreaEightArray[1].DX - pKoreaEightArray[1].SX)) / 2;
                t2 = ((pKoreaEightArray[0].DY - pKoreaEightArray[0].SY) + (pKoreaEightArray[1].DY - pKoreaEightArray[1].SY)) / 2;
                t3 = 0;
                t0 = 1;

                //从原始坐标系获取X0点和Y0点坐标

                t4 = ((pKoreaEightArray[0].SX + pKoreaEightArray[1].SX) / 2);
                t5 = ((pKoreaEightArray[0].SY + pKoreaEightArray[1].SY) / 2);

                kPar.DX = t1;
                kPar.DY = t2;
                kPar.T = t3;
                kPar.K = t0;
                kPar.X0 = t4;
                kPar.Y0 = t5;
                kPar.Lat0 = Lat0;
                kPar.Lon0 = Lon0;
            }
            else
            {
                tPtArray = new ZHDLGOCalusOneStep[nNum];

                //约化坐标系，生成约化的坐标原点

                for (j = 0; j < nNum; j++)
                {
                    t4 += pKoreaEightArray[j].SX;
                    t5 += pKoreaEightArray[j].SY;
                }

                t4 /= nNum;
                t5 /= nNum;

                kPar.X0 = t4;
                kPar.Y0 = t5;
                kPar.Lat0 = Lat0;
                kPar.Lon0 = Lon0;

                for (j = 0; j < nNum; j++)
                {
                    pKoreaEightArray[j].SX -= t4;
                    pKoreaEightArray[j].SY -= t5;
                    pKoreaEightArray[j].DX -= t4;
                    pKoreaEightArray[j].DY -= t5;
                }

                //求取重心

                for (j = 0; j < nNum; j++)
                {
                    t6 += pKoreaEightArray[j].SX;
                    t7 += pKoreaEightArray[j].SY;
                    t8 += pKoreaEightArray[j].DX;
                    t9 += pKoreaEightArray[j].DY;
                }

                t6 /= nNum;
                t7 /= nNum;
                t8 /= nNum;
                t9 /= nNum;

                for (j = 0; j < nNum; j++)
                {
                    tPtArray[j].SX = pKoreaEightArray[j].SX - t6;
                    tPtArray[j].SY = pKoreaEightArray[j].SY - t7;
                    tPtArray[j].DX = pKoreaEightArray[j].DX - t8;
                    tPtArray[j].DY = pKoreaEightArray[j].DY - t9;
                }

                for (j = 0; j < nNum; j++)
                {
                    t10 += tPtArray[j].DY * tPtArray[j].SX;
                    t11 += tPtArray[j].SY * tPtArray[j].DX;
                    t12 += tPtArray[j].SX * tPtArray[j].DX;
                    t13 += tPtArray[j].SY * tPtArray[j].DY;
                    t14 += tPtArray[j].SX * tPtArray[j].SX;
                    t15 += tPtArray[j].SY * tPtArray[j].SY;
                }

                t16 = t10 - t11;
                t17 = t12 + t13;
                t18 = t14 + t15;

                if (0 == t17 || 0 == t18)
                {
                    return false;
                }

                //求解旋转角与尺度比

                t3 = Math.Atan2(t16, t17);
                t0 = Math.Sqrt(t16 * t16 + t17 * t17) / t18;

                //求解平移参数

                Left = new double[nNum * 2 * 2];
                Right = new double[nNum * 2];
                TheFinaArray = new double[nNum * 2 * nNum * 2];

                for (j = 0; j < nNum; j++)
                {
                    Left[j * 4] = 1;
                    Left[j * 4 + 1] = 0;
                    Left[j * 4 + 2] = 0;
                    Left[j * 4 + 3] = 1;

                    Right[j * 2] = pKoreaEightArray[j].DX - pKoreaEightArray[j].SX * Math.Cos(t3) * t0 + pKoreaEightArray[j].SY * Math.Sin(t3) * t0;
                    Right[j * 2 + 1] = pKoreaEightArray[j].DY - pKoreaEightArray[j].SY * Math.Cos(t3) * t0 - pKoreaEightArray[j].SX * Math.Sin(t3) * t0;
                }

                //提取参数信息

                if (0 != LeastSquareSolve(Left, nNum * 2, 2, Right, TheFinaArray))
                {
                    kPar.DX = Right[0];
                    kPar.DY = Right[1];
                    kPar.T = t3;
                    kPar.K = t0;
                }
            }

            //校验参数有效性

            if (double.IsNaN(kPar.DX)
                || double.IsNaN(kPar.DY)
                || double.IsNaN(kPar.T)
                || double.IsNaN(kPar.K)
                || double.IsNaN(kPar.X0)
                || double.IsNaN(kPar.Y0)
                || double.IsNaN(kPar.Lat0)
                || double.IsNaN(kPar.Lon0))
            {
                kPar = new QUADATIAKoreaEightPar();
                return false;
            }

            return true;
        }

        /// <summary>
        /// LGO一步法求解七参数转换参数
        /// </summary>
        /// <param name="pOneStepSevenArray">同时具有原始坐标与假设坐标7参数一步法计算数组</param>
        /// <param name="OSSevenPar">返回LGO七参数</param>
        /// <returns>成功返回true，失败返回false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetLGOOneStepSevenPar(ZHDLGOCalusOneStepSeven[] pOneStepSevenArray,
            ref ZHDLGOOneStepSeven OSSevenPar)
        {
            int j;
            int num;
            QUADATIASevenPar tOneStepSevenPar = new QUADATIASevenPar();
            bool tResult;

            ZHDPT[] tSourcePT;
            ZHDPT[] tTargetPT;

            num = pOneStepSevenArray.GetLength(0);

            tResult = false;

            tTargetPT = new ZHDPT[num];
            tSourcePT = new ZHDPT[num];

            for (j = 0; j < num; j++)
            {
                tTargetPT[j].X = pOneStepSevenArray[j].X0;
                tTargetPT[j].Y = pOneStepSevenArray[j].Y0;
                tTargetPT[j].Z = pOneStepSevenArray[j].H;
                tSourcePT[j].X = pOneStepSevenArray[j].x;
                tSourcePT[j].Y = pOneStepSevenArray[j].y;
                tSourcePT[j].Z = pOneStepSevenArray[j].h;
            }

            tResult = GetSevenPar_Bursa(num, tSourcePT, tTargetPT, ref tOneStepSevenPar);

            OSSevenPar.DX = tOneStepSevenPar.DX;
            OSSevenPar.DY = tOneStepSevenPar.DY;
            OSSevenPar.DZ = tOneStepSevenPar.DZ;
            OSSevenPar.K = tOneStepSevenPar.K;
            OSSevenPar.WX = tOneStepSevenPar.WX;
            OSSevenPar.WY = tOneStepSevenPar.WY;
            OSSevenPar.WZ = tOneStepSevenPar.WZ;

            //校验参数有效性

            if (double.IsNaN(OSSevenPar.DX)
                || double.IsNaN(OSSevenPar.DY)
                || double.IsNaN(OSSevenPar.DZ)
                || double.IsNaN(OSSevenPar.WX)
                || double.IsNaN(OSSevenPar.WY)
                || double.IsNaN(OSSevenPar.WZ)
                || double.IsNaN(OSSevenPar.K))
            {
                tResult = false;
                OSSevenPar = new ZHDLGOOneStepSeven();
            }

            return tResult;
        }
        #endregion

    }
}
