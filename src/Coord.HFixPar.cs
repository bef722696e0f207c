/*
 * Fits the height difference Z − H of control points with a three-parameter model by least
 * squares. One routine fits a + b·r + c·r² in the distance r from the points' centroid, and the
 * other fits a + b·dx + c·dy with the last point as origin. Both run the same loop: build normal
 * equations with unit weights, invert them with GInvertUV, add the correction to the parameters,
 * and stop after ten passes or once the corrections are tiny. They return the parameters and
 * origin in a ZHDHFixPar and pass rms, sigma and the covariance D back through ref arguments.
 */
using System;
using System.Collections.Generic;
using Algorithm;

namespace QUADATIA.CoordLib
{
    public partial class Coord
    {
        #region 拟合高度异常

        public static ZHDHFixPar GetHFixParPolyCurve(QUADATIACalusH[] iXYHh, ref double rms, ref double sigma, ref Algorithm.Matrix D)
        {

            iXYHh = (QUADATIACalusH[])iXYHh.Clone();    //在副本上改写，不改动调用者的点
            int n = iXYHh.Length;
            Algorithm.Matrix A = new Algorithm.Matrix(n, 1);

            double x0 = 0, y0 = 0;

            double[] x = new double[3];

            for (int i = 0; i < iXYHh.Length; i++)
            {
                x0 += iXYHh[i].X;
                y0 += iXYHh[i].Y;
            }
            x0 /= n;
            y0 /= n;

            List<Matrix> A0 = new List<Matrix>();
            for (int i = 0; i < iXYHh.Length; i++)
            {
                // Overwrites X with the radial distance r from the centroid and Y with r², so the
                // design row reads [1, r, r²]; for example, a point at (x0+3, y0+4) becomes X = 5,
                // Y = 25.
                iXYHh[i].X = Math.Sqrt((iXYHh[i].X - x0) * (iXYHh[i].X - x0) + (iXYHh[i].Y - y0) * (iXYHh[i].Y - y0));
                iXYHh[i].Y = iXYHh[i].X * iXYHh[i].X;
            }

            x[0] = 0;
            x[1] = 0;
            x[2] = 0;

            Matrix Q = new Matrix(0, 0);
            double sum = 0;
            double sum0 = 0;

            // Every point gets the 1×1 weight 1, so the weighted and unweighted square sums match,
            // and sigma and rms differ only in their divisors.
            for (int i = 0; i < iXYHh.Length; i++)
            {
                Matrix P = new Matrix(1, 1);
                P.SetElement(0, 0, 1);
                A0.Add(P);
            }

            for (int s = 0; s < 10; s++)
            {
                Matrix A1 = new Matrix(3, 3);
                Matrix A2 = new Matrix(3, 1);
                Matrix A3 = new Matrix(3, 1);
                Matrix A4 = new Matrix(1, 3);
                Matrix A5 = new Matrix(1, 1);
                sum0 = 0;
                sum = 0;

                for (int k = 0; k < iXYHh.Length; k++)
                {
                    A4.SetElement(0, 0, 1);
                    A4.SetElement(0, 1, iXYHh[k].X);
                    A4.SetElement(0, 2, iXYHh[k].Y);
                    // The observation is the misclosure of Z − H against the current parameters,
                    // so each pass solves for a correction rather than for the parameters
                    // themselves.
                    A5.SetElement(0, 0, (iXYHh[k].Z - iXYHh[k].H) -
                        (A4[0, 0] * x[0] + A4[0, 1] * x[1] + A4[0, 2] * x[2]));

                    // sum0 gathers lᵀl, sum gathers lᵀPl, A1 the normal matrix AᵀPA, A2 the right
                    // side AᵀPl and A3 the unweighted Aᵀl.
                    sum0 += (A5.Transpose() * A5)[0, 0];
                    sum += (A5.Transpose() * A0[k] * A5)[0, 0];
                    A1 += A4.Transpose() * A0[k] * A4;
                    A2 += A4.Transpose() * A0[k] * A5;
                    A3 += A4.Transpose() * A5;
                }

                A1.Symmetric();
                Matrix normal = new Matrix(A1);
                Matrix ap = new Matrix();
                Matrix mu = new Matrix();
                Matrix mv = new Matrix();
                // If the generalized inverse fails, Q keeps its value from the previous pass,
                // which on the first pass is the empty 0×0 matrix.
                if (normal.GInvertUV(ap, mu, mv, mv.Eps))
                {
                    Q = ap;
                }

                A = Q * A2;

                // Subtracting the correction's share turns lᵀPl into the residual sum vᵀPv; for
                // example, vᵀPv = 0.02 with n = 5 gives sigma = √(0.02/2) = 0.1, while rms below
                // is √(0.02/5) ≈ 0.063. With exactly three points there is no redundancy, so sigma
                // is set to 0.
                sum -= (A2.Transpose() * A)[0, 0];
                if (n - 3 != 0)
                {
                    sum = Math.Sqrt(sum / (n - 3));
                }
                else
                {
                    sum = 0;
                }

                sum0 -= (A3.Transpose() * A)[0, 0];
                sum0 = Math.Sqrt(sum0 / n);

                // Parameter covariance: the inverse normal matrix scaled by sigma squared from
                // this pass.
                D = Q * (sum * sum);

                x[0] = x[0] + A[0, 0];
                x[1] = x[1] + A[1, 0];
                x[2] = x[2] + A[2, 0];

                // Stops once the constant term moves by at most 0.005 and both other terms by at
                // most 1e-7; otherwise the loop ends after ten passes and keeps the last values.
                if (Math.Abs(A[0, 0]) <= 0.005 && Math.Abs(A[1, 0]) <= 1e-7 && Math.Abs(A[2, 0]) <= 1e-7)
                {
                    break;
                }
            }

            rms = sum0;
            sigma = sum;

            ZHDHFixPar pIZHDHFitModel = default(ZHDHFixPar);

            pIZHDHFitModel.A = x[0];
            pIZHDHFitModel.B = x[1];
            pIZHDHFitModel.C = x[2];

            pIZHDHFitModel.X0 = x0;
            pIZHDHFitModel.Y0 = y0;

            return pIZHDHFitModel;
        }

        #endregion

        #region 拟合高度异常
        /// <summary>
        /// Same adjustment as GetHFixParPolyCurve but with a plane model a + b·dx + c·dy; an empty
        /// array throws at points[n - 1], because the last point is taken as the origin.
        /// </summary>
        private static ZHDHFixPar GenerateSplineFittingPar(QUADATIACalusH[] points, ref double rms, ref double sigma, ref Matrix D)
        {
            int n;
            Matrix A;
            double x0, y0;
            List<Matrix> A0 = new List<Matrix>();
            double[] x;
            double sum = 0;
            double sumP = 0;
            Matrix Q;

            points = (QUADATIACalusH[])points.Clone();    //在副本上平移，不改动调用者的点
            n = points.Length;
            // The last point becomes the origin with dx = dy = 0, so parameter A is the modelled Z
            // − H at that point.
            x0 = points[n - 1].X;
            y0 = points[n - 1].Y;

            for (int i = 0; i < n; i++)
            {
                points[i].X = points[i].X - x0;
                points[i].Y = points[i].Y - y0;
            }

            x = new double[3];
            x[0] = 0;
            x[1] = 0;
            x[2] = 0;

            A = new Matrix(n, 1);
            Q = new Matrix(0, 0);

            for (int i = 0; i < n; i++)
            {
                Matrix P = new Matrix(1, 1);
                P.SetElement(0, 0, 1);
                A0.Add(P);
            }

            for (int s = 0; s < 10; s++)
            {
                Matrix A1 = new Matrix(3, 3);
                Matrix A2 = new Matrix(3, 1);
                Matrix A3 = new Matrix(3, 1);
                Matrix A4 = new Matrix(1, 3);
                Matrix A5 = new Matrix(1, 1);
                sum = 0;
                sumP = 0;

                for (int j = 0; j < n; j++)
                {
                    A4.SetElement(0, 0, 1);
                    A4.SetElement(0, 1, points[j].X);
                    A4.SetElement(0, 2, points[j].Y);
                    A5.SetElement(0, 0, points[j].Z - points[j].H - (A4[0, 0] * x[0] +
                        A4[0, 1] * x[1] + A4[0, 2] * x[2]));

                    sum += (A5.Transpose() * A5)[0, 0];
                    sumP += (A5.Transpose() * A0[j] * A5)[0, 0];
                    A1 += A4.Transpose() * A0[j] * A4;
                    A2 += A4.Transpose() * A0[j] * A5;
                    A3 += A4.Transpose() * A5;
                }

                A1.Symmetric();
                Matrix normal = new Matrix(A1);
                Matrix ap = new Matrix();
                Matrix mu = new Matrix();
                Matrix mv = new Matrix();
                if (normal.GInvertUV(ap, mu, mv, mv.Eps))
                {
                    Q = ap;
                }

                A = Q * A2;

                // Here the names are swapped relative to GetHFixParPolyCurve: sumP becomes sigma
                // over n − 3, and sum becomes the rms over n.
                sumP -= (A2.Transpose() * A)[0, 0];
                if (n - 3 != 0)
                {
                    sumP = Math.Sqrt(sumP / (n - 3));
                }
                else
                {
                    sumP = 0;
                }

                sum -= (A3.Transpose() * A)[0, 0];
                sum = Math.Sqrt(sum / n);

                D = Q * (sumP * sumP);

                x[0] = x[0] + A[0, 0];
                x[1] = x[1] + A[1, 0];
                x[2] = x[2] + A[2, 0];

                if (Math.Abs(A[0, 0]) <= 0.005 && Math.Abs(A[1, 0]) <= 1e-7 && Math.Abs(A[2, 0]) <= 1e-7)
                {
                    break;
                }
            }

            rms = sum;
            sigma = sumP;

            ZHDHFixPar para = default(ZHDHFixPar);
            para.A = x[0];
            para.B = x[1];
            para.C = x[2];
            para.X0 = x0;
            para.Y0 = y0;

            return para;
        }

        #endregion

    }

    #region 结构体

    /// <summary>
    /// 曲线拟合参数
    /// </summary>
    public struct ZHDHFixPar
    {
        public double A { set; get; }
        public double B { set; get; }
        public double C { set; get; }
        /// <summary>
        /// Neither fitting routine sets D, E or F, so they stay 0 from default.
        /// </summary>
        public double D { set; get; }
        public double E { set; get; }
        public double F { set; get; }
        public double X0 { set; get; }
        public double Y0 { set; get; }
        /// <summary>
        /// Encrypt and Decrypt leave this member unchanged.
        /// </summary>
        public int EncryptionPWD { set; get; }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="Factor">加密因子</param>
        public void Encrypt(int Factor)
        {
            // Multiplies each double member by Factor in place; for example, A = 2.5 with Factor 3
            // becomes 7.5. Being a struct method, calling it through a property getter such as
            // HFixPar changes only the returned copy.
            A *= Factor;
            B *= Factor;
            C *= Factor;
            D *= Factor;
            E *= Factor;
            F *= Factor;
            X0 *= Factor;
            Y0 *= Factor;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="Factor">解密因子</param>
        public void Decrypt(int Factor)
        {
            // Dividing by the same nonzero Factor restores the values up to floating-point
            // rounding; a Factor of 0 gives infinity or NaN.
            A /= Factor;
            B /= Factor;
            C /= Factor;
            D /= Factor;
            E /= Factor;
            F /= Factor;
            X0 /= Factor;
            Y0 /= Factor;
        }
    }

    /// <summary>
    /// 参考椭球模型参数
    /// </summary>
    public struct QUADATIARefEllipsoidModel
    {
        /// <summary>
        /// 曲线拟合参数
        /// </summary>
        public ZHDHFixPar HFixPar { set; get; }
        /// <summary>
        /// 参考椭球高程的RMS
        /// </summary>
        public double SigmaH { set; get; }

        /// <summary>
        /// 定位点位的精度指标（二维坐标分量中误差的和）
        /// </summary>
        public double SigmaXY { set; get; }

        /// <summary>
        /// 法方程系数
        /// </summary>
        public Algorithm.Matrix Dii { set; get; }
    }
    #endregion
}
