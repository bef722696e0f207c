/*
 * Estimates the parameters that carry planar source coordinates (SX, SY) onto destination
 * coordinates (DX, DY), and separately fits a seven-parameter transformation between paired 3D
 * points. GetLGOOneStepPar chooses its model by point count. For one or two points it fits a pure
 * shift. For three or more it fits a shift, rotation angle and scale about the mean source point,
 * D = origin + shift + K·R(T)·(S − origin). GetLGOOneStepSevenPar copies each record into source
 * and target point arrays and passes them to GetSevenPar_Bursa. Both methods reset their output to
 * its default value and return false when any resulting parameter is NaN.
 */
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

            double scale = 0;
            double shiftX = 0;
            double shiftY = 0;
            double rotation = 0;
            double x0 = 0;
            double y0 = 0;
            double meanSX = 0;
            double meanSY = 0;
            double meanDX = 0;
            double meanDY = 0;
            double sumDYSX = 0;
            double sumSYDX = 0;
            double sumSXDX = 0;
            double sumSYDY = 0;
            double sumSXSX = 0;
            double sumSYSY = 0;
            double numerator = 0;
            double denominator = 0;
            double squareSum = 0;

            ZHDLGOCalusOneStep[] centered;

            double[] Left, Right, work;

            // With no points there is nothing to fit, and kPar is left untouched.
            if (0 == nNum) return false;

            if (1 == nNum)
            {
                //只有一个已知点，只求解平移量

                shiftX = pKoreaEightArray[0].DX - pKoreaEightArray[0].SX;
                // The origin is the single source point, so with rotation 0 and scale 1 the model
                // reduces to D = S + shift; e.g. S=(100,200) and D=(103,198) give a shift of
                // (3,−2).
                shiftY = pKoreaEightArray[0].DY - pKoreaEightArray[0].SY;
                rotation = 0;
                scale = 1;
                x0 = pKoreaEightArray[0].SX;
                y0 = pKoreaEightArray[0].SY;

                kPar.DX = shiftX;
                kPar.DY = shiftY;
                kPar.T = rotation;
                kPar.K = scale;
                kPar.X0 = x0;
                kPar.Y0 = y0;
                kPar.Lat0 = Lat0;
                kPar.Lon0 = Lon0;
            }
            else if (2 == nNum)
            {
                //只有两个已知点，取平均平移量

                shiftX = ((pKoreaEightArray[0].DX - pKoreaEightArray[0].SX) + (pKoreaEightArray[1].DX - pKoreaEightArray[1].SX)) / 2;
                // The shift averages the two per-point differences; e.g. differences (2,0) and
                // (4,2) give (3,1). Rotation and scale between the points are not estimated.
                shiftY = ((pKoreaEightArray[0].DY - pKoreaEightArray[0].SY) + (pKoreaEightArray[1].DY - pKoreaEightArray[1].SY)) / 2;
                rotation = 0;
                scale = 1;

                //从原始坐标系获取X0点和Y0点坐标

                x0 = ((pKoreaEightArray[0].SX + pKoreaEightArray[1].SX) / 2);
                // The origin is the midpoint of the two source points.
                y0 = ((pKoreaEightArray[0].SY + pKoreaEightArray[1].SY) / 2);

                kPar.DX = shiftX;
                kPar.DY = shiftY;
                kPar.T = rotation;
                kPar.K = scale;
                kPar.X0 = x0;
                kPar.Y0 = y0;
                kPar.Lat0 = Lat0;
                kPar.Lon0 = Lon0;
            }
            else
            {
                // Holds each reduced point minus the centroid of the reduced coordinates, so the
                // sums below are taken about the centroids.
                centered = new ZHDLGOCalusOneStep[nNum];

                //约化坐标系，生成约化的坐标原点

                for (j = 0; j < nNum; j++)
                {
                    x0 += pKoreaEightArray[j].SX;
                    y0 += pKoreaEightArray[j].SY;
                }

                // The origin X0, Y0 is the mean source point. It is stored before the reduction,
                // so kPar keeps it in original coordinates.
                x0 /= nNum;
                y0 /= nNum;

                kPar.X0 = x0;
                kPar.Y0 = y0;
                kPar.Lat0 = Lat0;
                kPar.Lon0 = Lon0;

                for (j = 0; j < nNum; j++)
                {
                    // Source and destination are both reduced by the same source origin, so the
                    // fitted shift is relative to that origin. This rewrites the caller's array
                    // elements in place, and after the call they hold reduced coordinates.
                    pKoreaEightArray[j].SX -= x0;
                    pKoreaEightArray[j].SY -= y0;
                    pKoreaEightArray[j].DX -= x0;
                    pKoreaEightArray[j].DY -= y0;
                }

                //求取重心

                for (j = 0; j < nNum; j++)
                {
                    // After the reduction meanSX and meanSY are zero up to rounding, while meanDX
                    // and meanDY carry the offset between the destination and source centroids.
                    meanSX += pKoreaEightArray[j].SX;
                    meanSY += pKoreaEightArray[j].SY;
                    meanDX += pKoreaEightArray[j].DX;
                    meanDY += pKoreaEightArray[j].DY;
                }

                meanSX /= nNum;
                meanSY /= nNum;
                meanDX /= nNum;
                meanDY /= nNum;

                for (j = 0; j < nNum; j++)
                {
                    centered[j].SX = pKoreaEightArray[j].SX - meanSX;
                    centered[j].SY = pKoreaEightArray[j].SY - meanSY;
                    centered[j].DX = pKoreaEightArray[j].DX - meanDX;
                    centered[j].DY = pKoreaEightArray[j].DY - meanDY;
                }

                for (j = 0; j < nNum; j++)
                {
                    // The cross sum DY·SX − SY·DX measures rotation and the dot sum SX·DX + SY·DY
                    // measures alignment; e.g. for D = 2·S the numerator is 0 and the denominator
                    // is 2·squareSum.
                    sumDYSX += centered[j].DY * centered[j].SX;
                    sumSYDX += centered[j].SY * centered[j].DX;
                    sumSXDX += centered[j].SX * centered[j].DX;
                    sumSYDY += centered[j].SY * centered[j].DY;
                    sumSXSX += centered[j].SX * centered[j].SX;
                    sumSYSY += centered[j].SY * centered[j].SY;
                }

                numerator = sumDYSX - sumSYDX;
                denominator = sumSXDX + sumSYDY;
                squareSum = sumSXSX + sumSYSY;

                // A zero dot sum, or coinciding source points that make squareSum zero, returns
                // false at once. This skips the NaN check and leaves kPar's origin fields already
                // set.
                if (0 == denominator || 0 == squareSum)
                {
                    return false;
                }

                //求解旋转角与尺度比

                rotation = Math.Atan2(numerator, denominator);
                // The angle comes from atan2 of the cross and dot sums, and the scale is their
                // magnitude over the source spread; continuing D = 2·S, rotation is 0 and scale is
                // 2·squareSum/squareSum = 2.
                scale = Math.Sqrt(numerator * numerator + denominator * denominator) / squareSum;

                //求解平移参数

                Left = new double[nNum * 2 * 2];
                // Left stacks a 2×2 identity block per point (nNum·2 rows by 2 columns), and Right
                // holds each point's residual D − K·R(T)·S. The least-squares shift of this system
                // is therefore the mean residual.
                Right = new double[nNum * 2];
                work = new double[nNum * 2 * nNum * 2];

                for (j = 0; j < nNum; j++)
                {
                    Left[j * 4] = 1;
                    Left[j * 4 + 1] = 0;
                    Left[j * 4 + 2] = 0;
                    Left[j * 4 + 3] = 1;

                    // Rotation convention: x' = K(x·cosT − y·sinT) and y' = K(y·cosT + x·sinT),
                    // matching the sign of the cross sum used for T.
                    Right[j * 2] = pKoreaEightArray[j].DX - pKoreaEightArray[j].SX * Math.Cos(rotation) * scale + pKoreaEightArray[j].SY * Math.Sin(rotation) * scale;
                    Right[j * 2 + 1] = pKoreaEightArray[j].DY - pKoreaEightArray[j].SY * Math.Cos(rotation) * scale - pKoreaEightArray[j].SX * Math.Sin(rotation) * scale;
                }

                //提取参数信息

                if (0 != LeastSquareSolve(Left, nNum * 2, 2, Right, work))
                {
                    // The solution is read from the first two entries of Right. Shift, rotation
                    // and scale are written only when the solver returns nonzero; otherwise those
                    // fields keep whatever they held on entry.
                    kPar.DX = Right[0];
                    kPar.DY = Right[1];
                    kPar.T = rotation;
                    kPar.K = scale;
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
                // Any NaN discards the whole result, including the origin and the Lat0/Lon0 copied
                // from the arguments.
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

            // The point count comes from the array length, since this method takes no separate
            // count argument.
            num = pOneStepSevenArray.GetLength(0);

            tResult = false;

            tTargetPT = new ZHDPT[num];
            tSourcePT = new ZHDPT[num];

            for (j = 0; j < num; j++)
            {
                // Each record's X0, Y0, H is passed as the target point and its x, y, h as the
                // source point.
                tTargetPT[j].X = pOneStepSevenArray[j].X0;
                tTargetPT[j].Y = pOneStepSevenArray[j].Y0;
                tTargetPT[j].Z = pOneStepSevenArray[j].H;
                tSourcePT[j].X = pOneStepSevenArray[j].x;
                tSourcePT[j].Y = pOneStepSevenArray[j].y;
                tSourcePT[j].Z = pOneStepSevenArray[j].h;
            }

            tResult = GetSevenPar_Bursa(num, tSourcePT, tTargetPT, ref tOneStepSevenPar);

            // The parameters are copied out whatever tResult is; only the NaN check below can
            // clear them.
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
                // A NaN in any parameter forces false even if the Bursa fit reported success, and
                // OSSevenPar is reset to its default.
                tResult = false;
                OSSevenPar = new ZHDLGOOneStepSeven();
            }

            return tResult;
        }
        #endregion

    }
}
